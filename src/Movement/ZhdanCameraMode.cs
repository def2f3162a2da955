using UnityEngine;
using UnityEngine.Rendering;

namespace Lanlerix.Movement
{
    /// <summary>
    /// Two camera modes: first person (camera in the head) and third person (over the shoulder,
    /// camera on a spring arm). V switches between them. The camera is a child of CameraPivot:
    /// the mouse orbits the pivot, this component moves the camera backwards along the
    /// pivot axis — to -distance (shoulder shot) or back to 0 (first person). Between the
    /// two arm lengths the offset smoothly animates, without cutting.
    ///
    /// The character model: in first person the body only casts a shadow, so it doesn't
    /// block the view, and the first-person hands are visible; in third person the
    /// whole body appears, and the hands go back to the animated skeleton.
    /// </summary>
    [DefaultExecutionOrder(40)]
    [DisallowMultipleComponent]
    public class ZhdanCameraMode : MonoBehaviour
    {
        [Header("Камера от третьего лица")]
        [Tooltip("Расстояние за спиной, м")]
        public float distance = 3.8f;
        [Tooltip("Сдвиг за плечо: x — вправо, y — вверх, м")]
        public Vector2 shoulderOffset = new Vector2(0.55f, 0.35f);
        [Tooltip("Радиус проверки столкновения камеры со стенами, м")]
        public float collisionRadius = 0.25f;
        [Tooltip("Ближе этого к голове камера не подходит, м")]
        public float minDistance = 0.6f;
        [Tooltip("Во что камера упирается")]
        public LayerMask collisionMask = ~0;
        [Tooltip("Время переключения вида, с")]
        public float switchTime = 0.25f;
        [Tooltip("Скорость, с которой камера отъезжает обратно после стены, м/с")]
        public float recoverSpeed = 8f;

        [Header("Тело")]
        [Tooltip("Рендереры тела: в первом лице только тень, в третьем видны")]
        public Renderer[] bodyRenderers = new Renderer[0];
        [Tooltip("Рендереры только для третьего лица (оранжевый контур героя)")]
        public Renderer[] thirdPersonOnly = new Renderer[0];
        [Tooltip("Рендереры только для первого лица (руки в кадре). В третьем лице руки — у анимированного тела")]
        public Renderer[] firstPersonOnly = new Renderer[0];

        [Header("Кулаки / вьюмодель")]
        [Tooltip("Корень вьюмодели (кулаки). Пусто — не трогаем")]
        public Transform viewModel;
        [Tooltip("Родитель вьюмодели в первом лице (камера)")]
        public Transform viewModelFirstPersonParent;
        [Tooltip("Родитель вьюмодели в третьем лице (точка у груди тела)")]
        public Transform viewModelThirdPersonParent;

        [Tooltip("Сейчас вид от третьего лица")]
        public bool thirdPerson;

        public ZhdanInput input;

        [Tooltip("Шарнир взгляда (CameraPivot) — вокруг него крутится камера")]
        public Transform cameraPivot;
        public ZhdanCameraFx cameraFx;

        static readonly RaycastHit[] hits = new RaycastHit[16];

        float blend;                       // 0 - first person, 1 - third
        float camDistance;
        bool bodyShown;
        bool initialized;

        /// <summary>1 — fully third person; between 0 and 1 — transition.</summary>
        public float Blend => blend;
        public Vector3 CurrentOffset { get; private set; }

        void Awake()
        {
            Init();
        }

        /// <summary>
        /// Initialization: resolving references to the input, the camera effects and the pivot. Lives in
        /// Awake, and also under the first Apply — Apply may
        /// be called by someone from outside without Awake (through GetComponent).
        /// </summary>
        void Init()
        {
            // The flag is set before any work, so a second call from Awake or Apply returns at
            // once and never re-resolves references.
            if (initialized) return;
            initialized = true;

            if (input == null) input = GetComponent<ZhdanInput>();
            if (cameraFx == null) cameraFx = GetComponentInChildren<ZhdanCameraFx>();
            if (cameraPivot == null && cameraFx != null) cameraPivot = cameraFx.transform.parent;

            // The starting blend matches the serialized view, so a scene saved in third person
            // opens with no transition.
            blend = thirdPerson ? 1f : 0f;
            camDistance = distance;
            // Forced because bodyShown starts false, and the early-out would otherwise skip the
            // first-person setup.
            ApplyVisibility(thirdPerson, true);
        }

        void LateUpdate()
        {
            bool toggled = input != null && input.CameraTogglePressed();
            Apply(toggled, Time.deltaTime);
        }

        /// <summary>
        /// Switches the view (when togglePressed) and updates the transition, the camera offset and the model.
        /// </summary>
        public void Apply(bool togglePressed, float dt)
        {
            Init();

            if (togglePressed) thirdPerson = !thirdPerson;

            float target = thirdPerson ? 1f : 0f;
            // Blend advances by dt/switchTime per call: with 0.25 s and 60 fps a full switch takes
            // 15 frames. A switchTime of zero or less snaps instantly.
            blend = switchTime > 0f ? Mathf.MoveTowards(blend, target, dt / switchTime) : target;
            // The eased value drives the arm length. The raw blend drives body visibility.
            float t = Mathf.SmoothStep(0f, 1f, blend);

            // shows the body not only at the end of the transition but also while the camera is moving
            ApplyVisibility(blend > 0.35f, false);

            // The camera offset: backwards along the pivot axis and over the shoulder, scaled by blend
            Vector3 desired = Vector3.zero;
            // At t near zero, or without a pivot, the offset is zero and camDistance resets to 0.
            // On the next switch the arm then grows from the head at no more than recoverSpeed.
            if (t > 0.0001f && cameraPivot != null)
            {
                // With t = 1 and the defaults this gives (0.55, 0.35, -3.8), a length of about
                // 3.86 m.
                Vector3 local = new Vector3(shoulderOffset.x, shoulderOffset.y, -distance) * t;
                float fullDistance = local.magnitude;

                // Where to look from: from the pivot backwards along the target offset direction.
                // If a wall gets in the way, we stop it a little in front, but not less than minDistance.
                float targetDistance = fullDistance;

                Vector3 pivot = cameraPivot.position;
                Vector3 direction = cameraPivot.TransformDirection(local / Mathf.Max(fullDistance, 0.0001f));

                // The buffer is static and shared by all instances and holds at most 16 hits, so
                // extra hits are dropped. The results are unordered, so the loop takes the
                // minimum.
                int hitCount = Physics.SphereCastNonAlloc(pivot, collisionRadius, direction,
                    hits, fullDistance, collisionMask, QueryTriggerInteraction.Ignore);

                for (int i = 0; i < hitCount; i++)
                {
                    // the player's own colliders are not a wall, any other must be taken into account
                    if (hits[i].collider.transform.IsChildOf(transform)) continue;
                    // A sphere that already overlaps at the start reports distance 0. Such hits
                    // are skipped, so they never pull the camera in.
                    if (hits[i].distance <= 0f) continue;
                    targetDistance = Mathf.Min(targetDistance, hits[i].distance);
                }

                // The floor is capped at fullDistance. Early in a transition, when the arm is only
                // 0.3 m, the camera stays at 0.3 m instead of jumping out to minDistance.
                targetDistance = Mathf.Max(Mathf.Min(minDistance, fullDistance), targetDistance);

                // The wall pushes forward instantly (otherwise the camera clips into geometry for a
                // second), the return is gradual (no jerking)
                if (targetDistance < camDistance)
                    camDistance = targetDistance;
                else
                    camDistance = Mathf.MoveTowards(camDistance, targetDistance, recoverSpeed * dt);

                // Still never farther than we want to be — the blend itself is unaffected by walls
                camDistance = Mathf.Min(camDistance, fullDistance);

                // This keeps the shoulder direction in pivot space and only shortens the length.
                desired = local / Mathf.Max(fullDistance, 0.0001f) * camDistance;
            }
            else
                camDistance = 0f; // third person is not visible - the first person (like before)

            CurrentOffset = desired;

            // When camera effects exist, they own the camera's local position and add their own
            // motion on top of this base.
            if (cameraFx != null)
            {
                cameraFx.baseLocalOffset = desired;
            }
            else if (cameraPivot != null && cameraPivot.childCount > 0)
            {
                // Without camera effects, the pivot's first child is assumed to be the camera.
                cameraPivot.GetChild(0).localPosition = desired;
            }
        }

        void ApplyVisibility(bool showBody, bool force)
        {
            // Renderers and parenting are touched only when the state flips, not every frame.
            if (!force && showBody == bodyShown) return;
            bodyShown = showBody;

            foreach (var r in bodyRenderers)
            {
                if (r == null) continue;
                // in the first person the body stays, but only as a shadow — the head and torso don't block the view
                r.shadowCastingMode = showBody ? ShadowCastingMode.On : ShadowCastingMode.ShadowsOnly;
            }
            foreach (var r in thirdPersonOnly)
            {
                if (r != null) r.enabled = showBody;
            }
            if (firstPersonOnly != null)
            {
                foreach (var r in firstPersonOnly)
                {
                    if (r != null) r.enabled = !showBody;
                }
            }
            if (viewModel != null)
            {
                var parent = showBody ? viewModelThirdPersonParent : viewModelFirstPersonParent;
                // worldPositionStays is false, so the view model keeps its local pose relative to
                // the new parent.
                if (parent != null && viewModel.parent != parent)
                    viewModel.SetParent(parent, false);
            }
        }
    }
}
