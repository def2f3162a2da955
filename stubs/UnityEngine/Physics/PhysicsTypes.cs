// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;

namespace UnityEngine
{
    /// <summary>Which sides of a CharacterController touched something during the last Move.</summary>
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    /// <summary>Whether a query sees trigger colliders; UseGlobal follows Physics.queriesHitTriggers.</summary>
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    /// <summary>One result of a ray or sphere cast.</summary>
    public struct RaycastHit
    {
        Collider m_Collider;
        Vector3 m_Point;
        Vector3 m_Normal;
        float m_Distance;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
        }

        public Vector3 point { get => m_Point; set => m_Point = value; }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
    }

    /// <summary>What OnControllerColliderHit receives for each collider a Move touched.</summary>
    public class ControllerColliderHit
    {
        internal CharacterController m_Controller;
        internal Collider m_Collider;
        internal Vector3 m_Point, m_Normal, m_MoveDirection;
        internal float m_MoveLength;

        public CharacterController controller => m_Controller;
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public GameObject gameObject => m_Collider != null ? m_Collider.gameObject : null;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
        public Vector3 moveDirection => m_MoveDirection;
        public float moveLength => m_MoveLength;
    }
}
