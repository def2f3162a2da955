/*
 * Checks the upgrade cards shown after a cleared wave, and the Upgrades pool they are drawn from.
 * Cards are found by matching drawn labels to definition titles, and picks go into
 * GameProgress.Current.upgrades. A pick changes the hero's stats, and the wave break stays held
 * until a pick is made.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlerix.Combat;
using Lanlerix.Enemies;
using Lanlerix.Game;
using Lanlerix.Movement;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Lanlerix.Tests
{
    public class UpgradeTests
    {
        [Fact]
        public void ClearedWaveOffersThreeCardsAndTheClickedOneIsAppliedSavedAndAppliedAgainOnRestart()
        {
            using var game = new Game();
            var player = game.Battle();
            var before = Snapshot(player);
            game.ClearWave();
            Assert.True(game.Shows("ОГОНЬ РАСТЁТ"));
            var cards = Cards();
            Assert.Equal(3, cards.Distinct().Count());

            // Picks are locked for a moment after the cards appear, so the test waits 1.5 s before
            // clicking the second card.
            game.Run(1.5f);
            game.Click(cards[1].title);
            Assert.False(game.Shows("ОГОНЬ РАСТЁТ"));
            Assert.Equal(new[] { cards[1].id }, GameProgress.Current.upgrades);
            var after = Snapshot(player);
            Assert.NotEqual(before, after);

            game.Restart();
            Assert.Equal(new[] { cards[1].id }, GameProgress.Current.upgrades);
            // After Restart, the saved pick is applied again when the saved wave is loaded, giving
            // the same stat string.
            Assert.Equal(after, Snapshot(game.Battle(GameProgress.Current.wave)));
        }

        [Fact]
        public void PickDuringTheLockIsIgnoredAndAKeyTakesItsCardAfterwards()
        {
            using var game = new Game();
            game.Battle();
            game.ClearWave();
            var cards = Cards();
            // The key press and the second that follows fall inside the lock, so nothing is taken
            // and the break stays held. Half a second later, the third key takes the third card
            // and releases the break.
            game.Press(Key.Digit1);
            game.Run(1f);
            Assert.True(game.Shows("ОГОНЬ РАСТЁТ"));
            Assert.Empty(GameProgress.Current.upgrades);
            Assert.True(WaveDirector.Instance.holdBreak);

            game.Run(0.5f);
            game.Press(Key.Digit3);
            Assert.Equal(new[] { cards[2].id }, GameProgress.Current.upgrades);
            Assert.False(WaveDirector.Instance.holdBreak);
        }

        [Fact]
        public void OfferGivesDistinctPicksFewerWhenThePoolIsSmallAndNoneAtMax()
        {
            using var game = new Game();
            for (int i = 0; i < 20; i++)
                Assert.Equal(3, Upgrades.Offer(3).Select(d => d.id).Distinct().Count());

            var taken = GameProgress.Current.upgrades;
            // Every upgrade from the third on is maxed and the first is left one short of its max.
            // That leaves two eligible upgrades, so asking for three yields just those two.
            foreach (var d in Upgrades.All.Skip(2)) taken.AddRange(Enumerable.Repeat(d.id, d.max));
            taken.AddRange(Enumerable.Repeat(Upgrades.All[0].id, Upgrades.All[0].max - 1));
            var few = Upgrades.Offer(3).Select(d => d.id).OrderBy(id => id);
            Assert.Equal(new[] { Upgrades.All[0].id, Upgrades.All[1].id }.OrderBy(id => id), few);

            // Once the first two reach their max as well, nothing is offered.
            taken.Add(Upgrades.All[0].id);
            taken.AddRange(Enumerable.Repeat(Upgrades.All[1].id, Upgrades.All[1].max));
            Assert.Empty(Upgrades.Offer(3));
        }

        [Fact]
        public void WithEveryUpgradeAtMaxNoCardsComeAndTheBreakIsNotHeld()
        {
            using var game = new Game();
            foreach (var d in Upgrades.All) GameProgress.Current.upgrades.AddRange(Enumerable.Repeat(d.id, d.max));
            game.Battle();
            game.ClearWave();
            Assert.False(game.Shows("ОГОНЬ РАСТЁТ"));
            // Without cards the break is not held, so 5.1 s later the next wave is already being
            // fought.
            game.Run(5.1f);
            Assert.Equal(WaveDirector.Phase.Fighting, WaveDirector.Instance.CurrentPhase);
        }

        [Fact]
        public void SavedUpgradesApplyOnceFromBaseValuesAfterTheBalance()
        {
            using var game = new Game();
            GameProgress.Current.upgrades.AddRange(new[] { "heavy_hand", "heavy_hand", "greedy_fire", "thick_ash", "tempered" });
            // Two battle loads give the same stats, so the five saved picks are applied once onto
            // base values. This gives light damage 14.4 from 10, fuel per kill 19.2 from 12, max
            // fuel 130 and a damage multiplier of 0.8.
            for (int i = 0; i < 2; i++)
            {
                var player = game.Battle();
                var combat = player.GetComponent<ZhdanCombat>();
                Assert.Equal(10f * 1.44f, combat.light1.damage, 3);
                Assert.Equal(12f * 1.6f, combat.fuelPerKill, 3);
                Assert.Equal(130f, player.GetComponent<ZhdanFuel>().maxFuel);
                Assert.Equal(0.8f, PlayerTarget.damageMultiplier, 3);
            }
        }

        /// <summary>
        /// Joins the stats that upgrades change into one string, so before and after can be
        /// compared in a single assert.
        /// </summary>
        static string Snapshot(GameObject p)
        {
            var c = p.GetComponent<ZhdanCombat>();
            return string.Join(" ", c.light1.damage, c.fuelPerKill, c.slamWaveRadius, p.GetComponent<ZhdanMovement>().staminaCharges,
                p.GetComponent<ZhdanFuel>().maxFuel, PlayerTarget.igniteAll, PlayerTarget.killBlastDamage, PlayerTarget.damageMultiplier,
                WaveDirector.Instance.fuelDecayMultiplier);
        }

        /// <summary>
        /// Draw order decides card order, so cards[1] is the second matching label drawn.
        /// </summary>
        static List<Upgrades.Def> Cards() =>
            EngineHost.Drawn.SelectMany(s => Upgrades.All.Where(d => d.title == s.text)).ToList();
    }
}
