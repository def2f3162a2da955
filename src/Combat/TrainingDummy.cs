/*
 * Training target implementing IDamageable: TakeHit subtracts health, sets the Rigidbody's
 * velocity unless anchored, and at zero health Die hides the dummy and disables its colliders;
 * Update then counts down respawnDelay and Respawn restores health, pose and physics. Init is lazy
 * and runs once, and it is called from Awake, Health, TakeHit and Update, so a hit arriving before
 * Awake still finds cached components and full health. The TextMesh label shows health, plus the
 * last damage for 0.8 s, and the body flashes hitColor for 0.12 s through a MaterialPropertyBlock.
 */
using UnityEngine;

namespace Lanlerix.Combat
{
    /// <summary>
    /// Манекен для удара: здоровье, отбрасывание, вспышка при попадании, смерть и вставание.
    /// Закреплённый манекен (anchored) — «мешок»: стоит на месте.
    /// </summary>
    public class TrainingDummy : MonoBehaviour, IDamageable
    {
        public float maxHealth = 100f;
        [Tooltip("Множитель отбрасывания (лёгкий/тяжёлый противник)")]
        public float knockbackMultiplier = 1f;
        [Tooltip("Закреплён (мешок) — не отлетает от ударов")]
        public bool anchored;
        [Tooltip("Через сколько секунд после смерти встаёт")]
        public float respawnDelay = 2.5f;
        [Tooltip("Ниже этой высоты — вернуть на место")]
        public float killY = -30f;

        [Header("Вид")]
        public Renderer body;
        public TextMesh label;
        public Color baseColor = new Color32(180, 178, 172, 255);
        [Tooltip("Цвет вспышки при ударе (кровь из style bible)")]
        public Color hitColor = new Color32(163, 18, 28, 255);

        float hp;
        bool initialized;
        Rigidbody rb;
        Collider[] colliders;
        Renderer[] renderers;
        Vector3 homePos;
        Quaternion homeRot;
        float flashTimer;
        float deadTimer;
        float lastDamageShown;
        float lastDamageTimer;
        MaterialPropertyBlock mpb;
        /// <summary>
        /// Set only when Die switched a dynamic body to kinematic, so that Respawn gives back
        /// physics only in that case and leaves bodies that were kinematic from the start
        /// unchanged.
        /// </summary>
        bool wasDynamic;

        public float Health { get { Init(); return hp; } }
        public bool IsAlive => Health > 0f;
        public int HitCount { get; private set; }
        public HitInfo LastHit { get; private set; }
        public float TotalDamage { get; private set; }

        void Awake() => Init();

        void Init()
        {
            if (initialized) return;
            initialized = true;
            hp = maxHealth;
            rb = GetComponent<Rigidbody>();
            colliders = GetComponentsInChildren<Collider>();
            renderers = GetComponentsInChildren<Renderer>();
            // The home pose is captured on the first Init. Respawn, whether after death or after
            // falling below killY, returns the dummy there.
            homePos = transform.position;
            homeRot = transform.rotation;
            UpdateLabel();
        }

        public HitResult TakeHit(in HitInfo hit)
        {
            Init();
            // A dead dummy ignores hits and returns default, meaning zero damage and not killed.
            if (hp <= 0f) return default;

            // Damage dealt is clamped to the range 0 to hp: 30 damage at 20 hp deals 20, and
            // negative damage deals 0 but still counts as a hit and triggers the flash.
            float dealt = Mathf.Min(hp, Mathf.Max(0f, hit.damage));
            hp -= dealt;
            HitCount++;
            TotalDamage += dealt;
            LastHit = hit;
            flashTimer = 0.12f;
            lastDamageShown = dealt;
            lastDamageTimer = 0.8f;

            // Закреплённый (мешок) не отбрасывается
            if (!anchored && rb != null && !rb.isKinematic)
                rb.linearVelocity = hit.knockback * knockbackMultiplier;

            bool killed = hp <= 0f;
            if (killed) Die();
            UpdateLabel();
            return new HitResult { damageDealt = dealt, killed = killed };
        }

        void Die()
        {
            deadTimer = respawnDelay;
            foreach (var c in colliders)
                if (c != null) c.enabled = false;
            foreach (var r in renderers)
                if (r != null && r != labelRenderer) r.enabled = false;
            if (rb != null && !rb.isKinematic)
            {
                rb.linearVelocity = Vector3.zero;
                rb.isKinematic = true;   // лежит неподвижно, пока не встанет
                wasDynamic = true;
            }
        }

        MeshRenderer labelRenderer => label != null ? label.GetComponent<MeshRenderer>() : null;

        void Respawn()
        {
            hp = maxHealth;
            transform.SetPositionAndRotation(homePos, homeRot);
            foreach (var c in colliders)
                if (c != null) c.enabled = true;
            foreach (var r in renderers)
                if (r != null) r.enabled = true;
            if (rb != null)
            {
                // Only a body that Die made kinematic is returned to physics. Its velocities are
                // then zeroed so it doesn't keep moving after the teleport.
                if (wasDynamic)
                {
                    rb.isKinematic = false;
                    wasDynamic = false;
                }
                if (!rb.isKinematic)
                {
                    rb.linearVelocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }
            }
            UpdateLabel();
        }

        void Update()
        {
            Init();
            // The killY fall check runs only while alive, because a dead dummy is already waiting
            // for its own respawn.
            if (hp <= 0f)
            {
                deadTimer -= Time.deltaTime;
                if (deadTimer <= 0f) Respawn();
            }
            else if (transform.position.y < killY)
            {
                Respawn();
            }

            if (lastDamageTimer > 0f)
            {
                lastDamageTimer -= Time.deltaTime;
                // When the damage readout expires, the label is rebuilt without the number.
                if (lastDamageTimer <= 0f) UpdateLabel();
            }

            if (body != null)
            {
                flashTimer -= Time.deltaTime;
                // One property block is reused. Both _BaseColor and _Color are set so shaders
                // using either property name show the flash.
                mpb ??= new MaterialPropertyBlock();
                Color c = flashTimer > 0f ? hitColor : baseColor;
                body.GetPropertyBlock(mpb);
                mpb.SetColor("_BaseColor", c);
                mpb.SetColor("_Color", c);
                body.SetPropertyBlock(mpb);
            }
        }

        void UpdateLabel()
        {
            if (label == null) return;
            if (hp <= 0f) { label.text = "—"; return; }
            // Damage and health are shown rounded to whole numbers, for example "80/100  −20".
            string dmg = lastDamageTimer > 0f ? $"  −{lastDamageShown:0}" : "";
            label.text = $"{hp:0}/{maxHealth:0}{dmg}";
        }
    }
}
