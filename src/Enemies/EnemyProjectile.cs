/*
 * Moves an enemy projectile under its own gravity and sweeps a sphere along each frame's motion to
 * find the nearest thing it hits. The owner's colliders and every enemy are ignored. Impact then
 * handles the hit in one of three ways. A bucket, meaning a positive splashRadius, bursts and
 * damages the player if hit or nearby. Any other projectile damages the player on a direct hit, or
 * sticks into whatever it struck. Launch sets the starting velocity; without it the projectile
 * starts at rest.
 */
using Lanlerix.Audio;
using UnityEngine;

namespace Lanlerix.Enemies
{
    /// <summary>Снаряд врага. С радиусом брызг — ведро: при падении разбивается и обливает всех в радиусе.</summary>
    public class EnemyProjectile : MonoBehaviour
    {
        /// <summary>
        /// Gravity here is in units per second squared. Life is the number of seconds before an
        /// unhit projectile destroys itself.
        /// </summary>
        public float damage = 10f, radius = 0.15f, gravity = 2f, knockback = 3f, life = 4f;
        public bool water;
        [Tooltip("Ведро: при падении бьёт водой всех в этом радиусе")]
        public float splashRadius;
        public Material splashMaterial;
        public GameObject owner;

        Vector3 velocity;
        /// <summary>
        /// Set on impact so Update stops moving a projectile that has landed, burst or stuck.
        /// </summary>
        bool done;
        float age;

        public void Launch(Vector3 v) => velocity = v;

        void Update()
        {
            if (done) return;
            float dt = Time.deltaTime;
            age += dt;
            if (age > life) { Destroy(gameObject); return; }

            velocity.y -= gravity * dt;
            Vector3 move = velocity * dt;
            float dist = move.magnitude;

            if (dist > 1e-5f)
            {
                // Results go into a shared buffer of 8, so any further hits in one sweep are
                // dropped.
                int count = Physics.SphereCastNonAlloc(transform.position, radius, move / dist, hits, dist, ~0, QueryTriggerInteraction.Ignore);
                RaycastHit hit = default;
                float best = float.MaxValue;
                for (int i = 0; i < count; i++)
                {
                    var col = hits[i].collider;
                    if (owner != null && col.transform.IsChildOf(owner.transform)) continue;
                    if (col.GetComponentInParent<Enemy>() != null) continue;
                    if (hits[i].distance >= best) continue;
                    best = hits[i].distance;
                    hit = hits[i];
                }
                if (best < float.MaxValue)
                {
                    // Advances to the contact distance along the travel direction, so the
                    // projectile stops at the surface.
                    transform.position += move / dist * best;
                    Impact(hit);
                    return;
                }
                transform.position += move;
                transform.rotation = Quaternion.LookRotation(move / dist);
            }
        }

        void Impact(RaycastHit hit)
        {
            done = true;
            // A hit point of exactly zero falls back to the projectile's own position.
            var p = hit.point == Vector3.zero ? transform.position : hit.point;
            bool player = PlayerTarget.Is(hit.collider);

            if (splashRadius > 0f)
            {
                // Besides a direct hit, the player is damaged when they stand within splashRadius
                // of the burst point. The source is placed one unit back along the flight path.
                if (player || (PlayerTarget.Position - p).sqrMagnitude < splashRadius * splashRadius)
                    PlayerTarget.Damage(damage, water, p - velocity.normalized, knockback, 2f);
                LanlerixSfx.Play("splash", p);
                LanlerixSfx.Play("metal_clank", p, 0.6f);
                Splash(p);
                Destroy(gameObject);
                return;
            }

            if (player)
            {
                // A direct hit uses a source two units back along the flight path.
                PlayerTarget.Damage(damage, water, p - velocity.normalized * 2f, knockback);
                LanlerixSfx.Play("blade", p, 0.9f);
                Destroy(gameObject);
                return;
            }

            LanlerixSfx.Play("wood_hit", p, 0.7f, 1.2f);
            // Parenting keeps a stuck projectile attached to the object it struck, even if that
            // object moves, until it is destroyed 6 s later.
            transform.SetParent(hit.collider.transform, true);
            Destroy(gameObject, 6f);
        }

        void Splash(Vector3 p)
        {
            var go = new GameObject("Splash");
            go.transform.position = p + Vector3.up * 0.1f;
            var ps = go.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.duration = 0.2f; main.loop = false;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 0.9f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(2.5f, 6f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.06f, 0.16f);
            main.gravityModifier = 1.6f;
            main.startColor = (Color)new Color32(242, 240, 234, 255);
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            // Destroy as the stop action removes the splash object once its particles have died.
            main.stopAction = ParticleSystemStopAction.Destroy;
            var em = ps.emission; em.rateOverTime = 0f;
            em.SetBursts(new[] { new ParticleSystem.Burst(0f, 60) });
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Hemisphere;
            shape.radius = 0.4f;
            var r = go.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = splashMaterial;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            ps.Play();
        }

        /// <summary>
        /// Static, so every projectile shares the same buffer.
        /// </summary>
        static readonly RaycastHit[] hits = new RaycastHit[8];
    }
}
