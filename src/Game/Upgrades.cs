// Lanlerix. Дары: улучшения героя на выбор

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Z = Lanlerix.Movement.ZhdanMovement;
using C = Lanlerix.Combat.ZhdanCombat;
using F = Lanlerix.Combat.ZhdanFuel;
using P = Lanlerix.Enemies.PlayerTarget;
using W = Lanlerix.Enemies.WaveDirector;
using S = Lanlerix.Combat.StrikeSettings;

namespace Lanlerix.Game
{
    /// <summary>
    /// A catalogue of hero upgrades. Offer draws a random choice from those not yet maxed, Take
    /// records the id in progress, saves and applies it, and ApplyAll replays every recorded id on
    /// a player after loading.
    /// </summary>
    public static class Upgrades
    {
        public class Def
        {
            public string id;
            public string title;
            public string text;
            public Action<GameObject> apply;
            /// <summary>
            /// How many times the upgrade can be taken. Offer stops offering it after that many.
            /// </summary>
            public int max = 1;
        }

        /// <summary>
        /// Multiplying effects compound with each take: heavy_hand three times gives 1.2³ ≈ 1.73,
        /// wide_heat twice gives 1.96, and tempered twice gives 0.64. Some effects change static
        /// fields or the wave director instead of the player object.
        /// </summary>
        public static readonly List<Def> All = new List<Def>
        {
            new Def { id = "heavy_hand", title = "Тяжёлая рука", text = "Все удары бьют на 20% сильнее", max = 3,
                apply = p => Combat(p, c => { ForStrikes(c, s => s.damage *= 1.2f, () => c.heavyMaxDamage *= 1.2f); }) },
            new Def { id = "greedy_fire", title = "Жадный огонь", text = "Убийства дают на 60% больше топлива", max = 2,
                apply = p => Combat(p, c => c.fuelPerKill *= 1.6f) },
            new Def { id = "arsonist", title = "Поджигатель", text = "Любой удар поджигает врага",
                apply = p => P.igniteAll = true },
            new Def { id = "second_wind", title = "Второе дыхание", text = "Ещё один заряд дэша", max = 2,
                apply = p => { var m = p.GetComponent<Z>(); if (m != null) { m.staminaCharges++; m.RefundStamina(1f); } } },
            new Def { id = "wide_heat", title = "Широкий жар", text = "Удар оземь накрывает на 40% шире", max = 2,
                apply = p => Combat(p, c => { c.slamWaveRadius *= 1.4f; c.slamWaveMaxRadius *= 1.4f; }) },
            new Def { id = "thick_ash", title = "Толстая зола", text = "Топлива больше на 30", max = 3,
                apply = p => { var f = p.GetComponent<F>(); if (f != null) { f.maxFuel += 30f; f.Add(30f); } } },
            new Def { id = "slow_burn", title = "Медленное тление", text = "В бою огонь прогорает на 40% медленнее",
                apply = p => { var d = W.Instance; if (d != null) d.fuelDecayMultiplier *= 0.6f; } },
            new Def { id = "wrath", title = "Вспышка гнева", text = "Убитый враг взрывается огнём и бьёт соседей",
                apply = p => P.killBlastDamage = 30f },
            new Def { id = "tempered", title = "Закалка", text = "Удары врагов гасят огонь на 20% слабее", max = 2,
                apply = p => P.damageMultiplier *= 0.8f },
        };

        /// <summary>
        /// Returns null for an unknown id; ApplyAll skips those.
        /// </summary>
        public static Def Get(string id) => All.FirstOrDefault(d => d.id == id);

        public static int Count(string id)
        {
            int n = 0;
            // Each take adds one entry, so counting the duplicates gives how many times an id was
            // taken.
            foreach (var u in GameProgress.Current.upgrades) if (u == id) n++;
            return n;
        }

        public static List<Def> Offer(int n = 3)
        {
            // исчерпанные не предлагают: нечем улучшать, так нечего и выбирать
            var pool = All.Where(d => Count(d.id) < d.max).ToList();
            var picked = new List<Def>();
            // Draws without replacement. When fewer than n upgrades remain, all of them are
            // returned, for example 2 for n = 3. When every upgrade is maxed, the list is empty.
            while (picked.Count < n && pool.Count > 0)
            {
                int i = UnityEngine.Random.Range(0, pool.Count);
                picked.Add(pool[i]);
                pool.RemoveAt(i);
            }
            return picked;
        }

        public static void Take(Def d, GameObject player)
        {
            // The id is recorded and saved before the effect runs. A Def with no apply is still
            // recorded.
            GameProgress.Current.upgrades.Add(d.id);
            GameProgress.Save();
            d.apply?.Invoke(player);
        }

        // после загрузки: заново применить все взятые дары
        public static void ApplyAll(GameObject player)
        {
            foreach (var id in GameProgress.Current.upgrades)
                Get(id)?.apply?.Invoke(player);
        }

        /// <summary>
        /// Does nothing when the player has no combat component.
        /// </summary>
        static void Combat(GameObject p, Action<C> a) { var c = p.GetComponent<C>(); if (c != null) a(c); }

        static void ForStrikes(C c, Action<S> strike, Action extra)
        {
            // Null strike slots are skipped. The slam wave's damage and maximum damage are scaled
            // here on every call, separately from the strike callback, and extra runs last.
            foreach (var s in new[] { c.light1, c.light2, c.light3, c.heavy, c.dashStrike, c.uppercut })
                if (s != null) strike(s);
            c.slamWaveDamage *= 1.2f;
            c.slamWaveMaxDamage *= 1.2f;
            extra();
        }
    }
}
