/*
 * Exercises the hero's fuel in the battle scene. Hits go through PlayerTarget.Damage, whose result
 * says whether the hit landed, and the fuel value, the fuel events and the wave phase are read
 * after Game runs frames.
 */
using Lanlerix.Combat;
using Lanlerix.Enemies;
using Lanlerix.Game;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Lanlerix.Tests
{
    public class FuelTests
    {
        [Fact]
        public void GraceStopsStackingWaterDrainsDoublyAndADashDodgesEvenInGrace()
        {
            using var game = new Game();
            var fuel = game.Battle().GetComponent<ZhdanFuel>();
            var from = new Vector3(0f, 0f, 2f);
            Assert.True(PlayerTarget.Damage(10f, false, from, 0f));
            // A second hit at the same instant falls inside the grace window, so it returns false
            // and fuel stays at 90.
            Assert.False(PlayerTarget.Damage(10f, false, from, 0f));
            Assert.Equal(90f, fuel.Fuel);

            game.Run(0.3f);
            // After 0.3 s the grace is over, and a water hit of 10 drains 20, taking fuel from 90
            // to 70.
            Assert.True(PlayerTarget.Damage(10f, true, from, 0f));
            Assert.Equal(70f, fuel.Fuel);

            game.Press(Key.LeftShift);
            // The dash started two frames earlier makes this hit miss, and the dodge label is
            // drawn instead.
            Assert.False(PlayerTarget.Damage(10f, false, from, 0f));
            game.Run(Game.Frame);
            Assert.Equal(70f, fuel.Fuel);
            Assert.True(game.Shows("уклонился!"));
        }

        [Fact]
        public void EmptyFuelMeansGameOverAndTheFuelIsClampedWithOnEmptyRaisedOnce()
        {
            using var game = new Game();
            var fuel = game.Battle().GetComponent<ZhdanFuel>();
            int empties = 0, changes = 0;
            fuel.onEmpty.AddListener(() => empties++);
            fuel.onChanged.AddListener(_ => changes++);
            // At the full 100 the add is clamped and raises no change event.
            fuel.Add(50f);
            Assert.Equal(100f, fuel.Fuel);
            Assert.Equal(0, changes);

            fuel.Set(-5f);
            fuel.Drain(10f);
            Assert.Equal(0f, fuel.Fuel);
            Assert.Equal(1, empties);
            Assert.Equal(1, changes);
            // Running frames turns the empty event into game over and counts one death. Emptying
            // again raises onEmpty a second time but adds no death.
            game.Run(0.1f);
            Assert.Equal(WaveDirector.Phase.GameOver, WaveDirector.Instance.CurrentPhase);
            Assert.Equal(1, GameProgress.Current.deaths);

            fuel.Set(20f);
            fuel.Drain(30f);
            Assert.Equal(2, empties);
            Assert.Equal(1, GameProgress.Current.deaths);
        }
    }
}
