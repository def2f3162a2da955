using UnityEngine;
using UnityEngine.Events;

namespace Lanlerix.Combat
{
    /// <summary>
    /// Fuel — the hero's health: the fire itself. The fire shrinks and gutters until there is
    /// nothing left. It does not regenerate by itself; it is topped up through <see cref="Add"/>.
    /// </summary>
    [DisallowMultipleComponent]
    public class ZhdanFuel : MonoBehaviour
    {
        /// <summary>
        /// Fuel is clamped to 0..maxFuel on every write, so values outside that range never stay
        /// stored.
        /// </summary>
        public float maxFuel = 100f;
        [Tooltip("Топливо на старте")] public float startFuel = 100f;

        [Tooltip("Огонь сам прогорает, ед./с. 0 — не прогорает")]
        public float decayPerSecond;

        [Tooltip("Множитель урона от воды (style bible: вода бьёт больнее всего)")]
        public float waterDamageMultiplier = 2f;

        [Tooltip("Аргумент — новое значение топлива")] public UnityEvent<float> onChanged = new UnityEvent<float>();
        public UnityEvent onEmpty = new UnityEvent();

        float fuel;
        /// <summary>Awake идёт только у активного объекта. Топливо может понадобиться раньше,
        /// поэтому инициализируемся лениво в любом случае.</summary>
        bool initialized;

        public float Fuel { get { Init(); return fuel; } }
        public float Fuel01 => maxFuel > 0f ? Fuel / maxFuel : 0f;
        public bool IsEmpty => Fuel <= 0f;

        void Awake() => Init();

        void Init()
        {
            if (initialized) return;
            initialized = true;
            fuel = Mathf.Clamp(startFuel, 0f, maxFuel);
        }

        /// <summary>
        /// Decay uses scaled time, so the fire stops burning down while Time.timeScale is 0.
        /// </summary>
        void Update() { if (decayPerSecond > 0f) Drain(decayPerSecond * Time.deltaTime); }

        public void Add(float amount)
        {
            if (amount <= 0f) return;
            Set(Fuel + amount);
        }

        public void Drain(float amount, bool water = false)
        {
            if (amount <= 0f) return;
            // Water multiplies the loss: Drain(10, water: true) with the multiplier at 2 removes
            // 20.
            Set(Fuel - amount * (water ? waterDamageMultiplier : 1f));
        }

        public void Set(float value)
        {
            Init();
            float before = fuel;
            fuel = Mathf.Clamp(value, 0f, maxFuel);
            // Adding at full fuel or draining at empty changes nothing after clamping, so no event
            // fires.
            if (Mathf.Approximately(before, fuel)) return;
            onChanged.Invoke(fuel);
            // onEmpty fires only on the step from above zero to zero, so draining an empty fire
            // never repeats it.
            if (fuel <= 0f && before > 0f) onEmpty.Invoke();
        }
    }
}
