// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;

namespace UnityEngine
{
    /// <summary>What a CharacterController's Move ran into; no flag set means nothing above it.</summary>
    [Flags]
    public enum CollisionFlags { Above = 1 }

    /// <summary>Taken by the queries; there are no trigger colliders here, so it changes nothing.</summary>
    public enum QueryTriggerInteraction { Ignore }

    /// <summary>One result of a ray or sphere cast.</summary>
    public struct RaycastHit
    {
        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            this.collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Vector3 point { get; }
        public Vector3 normal { get; }
        public float distance { get; }
        public Collider collider { get; }
    }

    /// <summary>What OnControllerColliderHit receives for each collider a Move touched.</summary>
    public class ControllerColliderHit
    {
        internal ControllerColliderHit(Vector3 normal) { this.normal = normal; }

        public Vector3 normal { get; }
    }
}
