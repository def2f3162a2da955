/*
 * Checks TrainingDummy's response to hits: health and label text, hit tint, knockback, death and
 * respawn, and the anchored variant's return home. Tint reads _BaseColor from a fresh
 * MaterialPropertyBlock filled from the body renderer, so it only sees colours set through a
 * property block.
 */
using System.Linq;
using Lanlerix.Combat;
using UnityEngine;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

namespace Lanlerix.Tests
{
    public class DummyTests
    {
        static Color Tint(TrainingDummy dummy)
        {
            var block = new MaterialPropertyBlock();
            dummy.body.GetPropertyBlock(block);
            return block.GetColor("_BaseColor");
        }

        [Fact]
        public void APunchHurtsTheDummyFlashesItAndKnocksItBack()
        {
            using var game = new Game();
            game.Battle();
            var dummy = Game.Find<TrainingDummy>();
            var home = dummy.transform.position;
            Assert.Equal(dummy.baseColor, Tint(dummy));

            game.HoldMouse(MouseButton.Left, Game.Frame);
            // Waits up to ten frames for the first hit, then one more before reading health.
            for (int i = 0; i < 10 && dummy.HitCount == 0; i++) EngineHost.Step(Game.Frame);
            EngineHost.Step(Game.Frame);
            Assert.Equal(dummy.maxHealth - 10f, dummy.Health);
            // The label shows current/max and the last damage. The tint clears within 0.5 s and
            // the damage suffix by 1 s.
            Assert.Equal("90/100  −10", dummy.label.text);
            Assert.Equal(dummy.hitColor, Tint(dummy));
            Assert.True(dummy.GetComponent<Rigidbody>().linearVelocity.z > 1f);

            game.Run(0.5f);
            Assert.Equal(dummy.baseColor, Tint(dummy));
            Assert.True(dummy.transform.position.z > home.z + 0.2f);
            game.Run(0.5f);
            Assert.Equal("90/100", dummy.label.text);
        }

        [Fact]
        public void AKilledDummyIgnoresHitsAndGetsUpAtHomeAfterTheRespawnDelay()
        {
            using var game = new Game();
            game.Battle();
            var dummy = Game.Find<TrainingDummy>();
            var home = dummy.transform.position;
            var blow = new HitInfo { damage = 500f, knockback = new Vector3(0f, 2f, 8f) };

            // Negative damage deals nothing.
            Assert.Equal(0f, dummy.TakeHit(new HitInfo { damage = -20f }).damageDealt);
            var result = dummy.TakeHit(blow);
            Assert.True(result.killed);
            // Damage dealt is capped at the health that was left, maxHealth here, not the blow's
            // 500.
            Assert.Equal(dummy.maxHealth, result.damageDealt);
            Assert.False(dummy.GetComponent<Collider>().enabled);
            Assert.False(dummy.body.enabled);
            Assert.True(dummy.GetComponent<Rigidbody>().isKinematic);
            Assert.Equal("—", dummy.label.text);

            // A dead dummy returns a default result; of the three TakeHit calls, HitCount records
            // two.
            Assert.Equal(default, dummy.TakeHit(blow));
            Assert.Equal(2, dummy.HitCount);

            // Respawn falls between respawnDelay - 0.2 and + 0.2 s after the kill.
            game.Run(dummy.respawnDelay - 0.2f);
            Assert.False(dummy.IsAlive);
            game.Run(0.4f);
            Assert.Equal(dummy.maxHealth, dummy.Health);
            Assert.True(Vector3.Distance(home, dummy.transform.position) < 0.01f);
            Assert.True(dummy.GetComponent<Collider>().enabled && dummy.body.enabled);
            Assert.False(dummy.GetComponent<Rigidbody>().isKinematic);
        }

        [Fact]
        public void AnAnchoredDummyStaysInPlaceAndOneFallenOutOfTheWorldComesHome()
        {
            using var game = new Game();
            game.Battle();
            // Single fails unless the battle has exactly one anchored dummy.
            var dummy = Object.FindObjectsByType<TrainingDummy>().Single(d => d.anchored);
            var home = dummy.transform.position;

            dummy.TakeHit(new HitInfo { damage = 5f, knockback = new Vector3(0f, 3f, 10f) });
            game.Run(0.3f);
            Assert.True(Vector3.Distance(home, dummy.transform.position) < 0.01f);

            // Dropped below killY, it is back home with full health after one frame.
            dummy.transform.position = new Vector3(0f, dummy.killY - 1f, 0f);
            EngineHost.Step(Game.Frame);
            Assert.True(Vector3.Distance(home, dummy.transform.position) < 0.01f);
            Assert.Equal(dummy.maxHealth, dummy.Health);
        }
    }
}
