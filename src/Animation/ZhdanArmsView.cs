/*
 * Places the first-person arm pieces every LateUpdate with an analytic two-bone IK, reaching from
 * a camera-relative shoulder to each fist target. Solve computes the shoulder, then the elbow by
 * the law of cosines, with the bend plane taken from elbowHint. Place then orients each piece
 * along its segment with a roll. Start runs once to put every arm renderer on a separate rendering
 * layer and darken bright sleeve materials through property blocks. The left and right arms share
 * one code path mirrored by a side sign of -1 or +1.
 */
using UnityEngine;

namespace Lanlerix.Animation
{
    /// <summary>
    /// Руки от первого лица решаются двухзвенным IK: плечо задано в осях
    /// камеры, цели — кулаки. Локоть сгибается в сторону elbowHint, кулак
    /// и часть предплечья поворачиваются вокруг оси руки.
    /// </summary>
    // Позже ZhdanFistsView: цели кулаков уже сдвинуты в этом кадре.
    [DefaultExecutionOrder(70)]
    public class ZhdanArmsView : MonoBehaviour
    {
        /// <summary>
        /// Solve skips a whole arm while its target is null.
        /// </summary>
        [Header("Цели (кулаки из ZhdanFistsView)")]
        public Transform leftTarget;
        public Transform rightTarget;

        [Header("Куски рук")]
        public Transform upperLeft, forearmLeft, fistLeft;
        public Transform upperRight, forearmRight, fistRight;

        [Header("Размеры")]
        [Tooltip("Плечо относительно камеры (для левой руки x берётся со знаком минус), м")]
        public Vector3 shoulder = new Vector3(0.21f, -0.38f, -0.02f);
        [Tooltip("Длина плеча и предплечья модели, м (из build_characters: Ждан upper 0.31, fore 0.29)")]
        public float upperLength = 0.31f;
        public float forearmLength = 0.29f;
        /// <summary>
        /// Multiplies both segment lengths in the solver. With the defaults the arm reaches 0.3875
        /// + 0.3625 = 0.75 m.
        /// </summary>
        [Tooltip("Масштаб рук в кадре: по доке руки Ждана «несоразмерно большие»")]
        public float scale = 1.25f;
        [Tooltip("Дополнительный масштаб кулака")]
        public float fistScale = 1.2f;
        /// <summary>
        /// Scaled by scale as well. With the defaults the fist sits 0.0375 m back along the forearm
        /// from the target.
        /// </summary>
        [Tooltip("Насколько кулак заходит в предплечье, м (закрывает стык)")]
        public float fistInset = 0.03f;
        /// <summary>
        /// Applied to the x and z scale of the upper arm and forearm only. Length along y stays at
        /// scale.
        /// </summary>
        [Tooltip("Толщина рук относительно длины: руки-кувалды")]
        public float thickness = 1.5f;

        [Header("Сгиб и поворот")]
        [Tooltip("Куда смотрит локоть, в осях камеры (x — наружу)")]
        public Vector3 elbowHint = new Vector3(0.8f, -1f, -0.2f);

        [Tooltip("Поворот кулака вокруг предплечья, °: 0 — большой палец сверху, 90 — ладонью вниз")]
        public float fistRoll = 60f;
        [Tooltip("Разворот самой модели кулака вокруг предплечья, °: 180 — пальцами к себе, костяшками к врагу")]
        public float fistFlip = 180f;
        [Tooltip("Доля поворота кулака, которую повторяет предплечье")]
        [Range(0f, 1f)] public float forearmRollShare = 0.5f;

        [Tooltip("Насколько светлая ткань рукавов темнее своей: 1 — как есть, 0,3 — в копоти")]
        [Range(0.1f, 1f)] public float sleeveSoot = 0.3f;

        /// <summary>
        /// Assigned to every mesh renderer of the arm pieces in Start. It replaces their whole
        /// rendering layer mask.
        /// </summary>
        public const uint ArmsRenderingLayer = 2u;

        void Start()
        {
            // Все куски рук рисуются на своём слое рендеринга.
            Transform[] all = { upperLeft, forearmLeft, fistLeft,
                                upperRight, forearmRight, fistRight };
            foreach (Transform t in all)
            {
                if (t == null) continue;
                foreach (Renderer r in t.GetComponentsInChildren<Renderer>(true))
                    if (r is MeshRenderer || r is SkinnedMeshRenderer)
                        r.renderingLayerMask = ArmsRenderingLayer;
            }

            // Рукава темнее: светлые материалы плеч затемняются на sleeveSoot,
            // тёмные и Unlit остаются как есть.
            var block = new MaterialPropertyBlock();
            // Only the upper-arm pieces count as sleeves. Forearms and fists keep their colours.
            foreach (Transform t in new[] { upperLeft, upperRight })
            {
                if (t == null) continue;
                foreach (Renderer r in t.GetComponentsInChildren<Renderer>(true))
                {
                    Material[] mats = r.sharedMaterials;
                    for (int i = 0; i < mats.Length; i++)
                    {
                        // Materials without _BaseColor and null slots are skipped, as are Unlit
                        // shaders below.
                        if (mats[i] == null || !mats[i].HasProperty("_BaseColor")) continue;
                        if (mats[i].shader.name.Contains("Unlit")) continue;
                        Color c = mats[i].GetColor("_BaseColor");
                        // Only colours whose brightest channel is at least 0.45 are darkened. With
                        // soot 0.3 a base of (0.9, 0.8, 0.6) becomes (0.27, 0.24, 0.18), and alpha
                        // stays.
                        if (c.maxColorComponent < 0.45f) continue;
                        // A per-index property block changes the colour for this renderer only,
                        // leaving the shared material asset unchanged.
                        r.GetPropertyBlock(block, i);
                        block.SetColor("_BaseColor",
                            new Color(c.r * sleeveSoot, c.g * sleeveSoot,
                                      c.b * sleeveSoot, c.a));
                        r.SetPropertyBlock(block, i);
                    }
                }
            }
        }

        void LateUpdate()
        {
            // Left and right use side -1 and +1 to mirror the shoulder, elbow hint and roll.
            Solve(-1f, leftTarget, upperLeft, forearmLeft, fistLeft);
            Solve(+1f, rightTarget, upperRight, forearmRight, fistRight);
        }

        void Solve(float side, Transform target,
                   Transform upper, Transform fore, Transform fist)
        {
            if (target == null) return;
            Transform body = transform;
            float L1 = upperLength * scale;
            float L2 = forearmLength * scale;

            Vector3 S = body.TransformPoint(new Vector3(side * Mathf.Abs(shoulder.x),
                                                         shoulder.y, shoulder.z));
            Vector3 T = target.position;

            // Цель дальше вытянутой руки: плечо подтягивается к ней.
            Vector3 d = T - S;
            float reachCap = (L1 + L2) * 0.995f;
            // A target beyond 99.5% of full reach drags the shoulder toward it. The arm never
            // locks fully straight, where the elbow direction would be undefined.
            if (d.magnitude > reachCap) { S = T - d.normalized * reachCap; d = T - S; }

            // Слишком близкая цель: расстояние не меньше разницы звеньев,
            // иначе треугольник плечо–локоть–кулак не решается.
            float dist = Mathf.Max(d.magnitude, Mathf.Abs(L1 - L2) + 0.01f);
            Vector3 dir = d / Mathf.Max(d.magnitude, 1e-4f);

            // The law of cosines gives the angle at the shoulder between the target direction and
            // the upper arm. The clamp protects Acos-range rounding at the limits.
            float cos1 = Mathf.Clamp((L1 * L1 + dist * dist - L2 * L2)
                                     / (2f * L1 * dist), -1f, 1f);
            float sin1 = Mathf.Sqrt(1f - cos1 * cos1);

            // Локоть сгибают в сторону «elbowHint», проекцией на плоскость,
            // поперечную руке; если hint вдоль руки — сгиб вниз.
            Vector3 wantBend = body.TransformDirection(
                new Vector3(side * elbowHint.x, elbowHint.y, elbowHint.z));
            Vector3 bend = Vector3.ProjectOnPlane(wantBend, dir);
            if (bend.sqrMagnitude < 1e-6f)
                bend = Vector3.ProjectOnPlane(-body.up, dir);
            bend.Normalize();

            // The elbow is L1 along the upper arm, split into a part toward the target and a part
            // toward the bend direction.
            Vector3 elbow = S + dir * (L1 * cos1) + bend * (L1 * sin1);

            Vector3 hint = body.up;
            // Opposite signs per side mirror the roll. With the defaults the left forearm rolls
            // +30° and the right -30°.
            float rollFore = -side * fistRoll * forearmRollShare;
            // The flip is added on top of the mirrored roll: left gets 60 - 180 = -120° and right
            // gets -60 + 180 = 120°.
            float rollFist = -side * fistRoll + side * fistFlip;

            var sc = new Vector3(scale * thickness, scale, scale * thickness);
            Place(upper, S, elbow - S, hint, 0f, sc);
            Place(fore, elbow, T - elbow, hint, rollFore, sc);
            // The fist is pulled back along the forearm by the inset so it overlaps the forearm
            // end, and it is oriented along the same direction.
            Place(fist, T - SafeNormalized(T - elbow) * (fistInset * scale), T - elbow,
                  hint, rollFist, Vector3.one * scale * fistScale);
        }

        /// <summary>
        /// Falls back to world forward for a near-zero vector, so a fist on the elbow still gets a
        /// defined direction.
        /// </summary>
        static Vector3 SafeNormalized(Vector3 v) => v.sqrMagnitude > 1e-8f ? v.normalized : Vector3.forward;

        /// <summary>
        /// Ставит кусок руки: его ось −Y идёт по dir, перёд повёрнут к hint,
        /// сверху добавляется roll градусов вокруг dir.
        /// </summary>
        static void Place(Transform t, Vector3 pos, Vector3 dir,
                          Vector3 hint, float roll, Vector3 scale)
        {
            if (t == null) return;
            Vector3 f = dir.sqrMagnitude > 1e-8f ? dir.normalized : Vector3.forward;

            // Maps the piece's local down axis onto the segment direction. The twist below fixes
            // the remaining roll around that axis.
            Quaternion along = Quaternion.FromToRotation(Vector3.down, f);
            Vector3 front = along * Vector3.forward;
            Vector3 want = Vector3.ProjectOnPlane(hint, f);
            // The twist turns the piece's forward toward the hint, projected across the segment.
            // If the hint is parallel to the segment, no twist is applied.
            float twist = want.sqrMagnitude > 1e-6f ? Vector3.SignedAngle(front, want, f) : 0f;
            t.SetPositionAndRotation(pos, Quaternion.AngleAxis(twist + roll, f) * along);
            t.localScale = scale;
        }
    }
}
