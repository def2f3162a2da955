/*
 * Checks the hero's movement in the battle scene in two ways. One feeds devices through EngineHost
 * frame by frame. The other teleports the hero to a chosen spot and calls ZhdanMovement.Simulate
 * directly with a MovementInput and a time step, which gives exact frame counts for the buffer,
 * coyote, stamina and wall-jump cases.
 */
using Lanlerix.Movement;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

namespace Lanlerix.Tests
{
    public class MovementTests
    {
        static void Pad(GamepadButton button)
        {
            EngineHost.SetGamepadButton(button, true);
            EngineHost.Step(Game.Frame);
            EngineHost.SetGamepadButton(button, false);
            EngineHost.Step(Game.Frame);
        }

        [Fact]
        public void KeyboardRunsJumpsSlamsDashesAndSlidesAndTheGamepadRunsJumpsAndDashes()
        {
            using var game = new Game();
            var hero = game.Battle();
            var move = hero.GetComponent<ZhdanMovement>();

            // Half a second of holding S moves the hero past z = -2.5 and brings horizontal speed
            // up to runSpeed.
            game.Hold(Key.S, 0.5f);
            Assert.True(hero.transform.position.z < -2.5f);
            Assert.Equal(move.runSpeed, move.HorizontalSpeed, 1);

            game.Press(Key.Space);
            Assert.True(move.Velocity.y > move.jumpSpeed - 2f);
            game.Run(0.2f);
            Assert.True(hero.transform.position.y > 1.2f);
            // Ctrl in the air slams. By the time Press returns, the hero is grounded with the
            // bounce window open, and a jump in that window launches above the base bounce speed.
            game.Press(Key.LeftCtrl);
            Assert.True(move.IsGrounded);
            Assert.True(move.SlamBounceTimeLeft > 0f);
            EngineHost.SetKey(Key.Space, true);
            EngineHost.Step(Game.Frame);
            EngineHost.SetKey(Key.Space, false);
            Assert.True(move.Velocity.y + move.gravity * Game.Frame > move.slamBounceBaseSpeed);
            game.Run(1.5f);

            game.Press(Key.LeftShift);
            Assert.True(move.IsDashing);
            Assert.Equal(move.staminaCharges - 1f, move.Stamina, 1);
            game.Run(0.5f);

            // Holding S while tapping and then holding Ctrl on the ground starts a slide faster
            // than running. Releasing both keys ends the slide within half a second.
            EngineHost.SetKey(Key.S, true);
            game.Press(Key.LeftCtrl);
            EngineHost.SetKey(Key.LeftCtrl, true);
            game.Run(0.2f);
            Assert.True(move.IsSliding);
            Assert.True(move.HorizontalSpeed > move.runSpeed);
            EngineHost.SetKey(Key.LeftCtrl, false);
            EngineHost.SetKey(Key.S, false);
            game.Run(0.5f);
            Assert.False(move.IsSliding);

            // With the first two devices switched off, the gamepad stick and buttons move the
            // hero, make it jump and make it dash.
            EngineHost.SetDevices(false, false, true);
            var from = hero.transform.position;
            EngineHost.SetGamepadStick(true, new Vector2(1f, 0f));
            game.Run(0.5f);
            Assert.True(hero.transform.position.x - from.x > 2.5f);
            Pad(GamepadButton.South);
            Assert.True(move.Velocity.y > move.jumpSpeed - 2f);
            game.Run(1f);
            Pad(GamepadButton.RightShoulder);
            Assert.True(move.IsDashing);
        }

        [Fact]
        public void JumpBufferFiresOnLandingOnlyWhenPressedWithinItsTime()
        {
            using var game = new Game();
            var move = game.Battle().GetComponent<ZhdanMovement>();
            int landing = 0;
            move.Teleport(new Vector3(0f, 3f, -3f), 180f);
            // Counts the frames of a fall from y = 3 to the ground, so the jump press below can be
            // placed a known number of frames before landing.
            while (!move.IsGrounded) { move.Simulate(new MovementInput(), Game.Frame); landing++; }

            // A press 6 frames (0.1 s) before landing is buffered and fires, while one 15 frames
            // (0.25 s) before is dropped. The test judges this by upward speed above 5 three
            // frames after landing.
            foreach (var (early, jumps) in new[] { (6, true), (15, false) })
            {
                move.Teleport(new Vector3(0f, 3f, -3f), 180f);
                for (int i = 0; i < landing + 3; i++)
                    move.Simulate(new MovementInput { jumpPressed = i == landing - early }, Game.Frame);
                Assert.Equal(jumps, move.Velocity.y > 5f);
            }
        }

        [Fact]
        public void CoyoteTimeAllowsAJumpJustAfterRunningOffAnEdgeButNotLater()
        {
            using var game = new Game();
            var move = game.Battle().GetComponent<ZhdanMovement>();
            var run = new MovementInput { move = Vector2.up };

            foreach (var (late, jumps) in new[] { (0.05f, true), (0.25f, false) })
            {
                move.Teleport(new Vector3(-11f, 4f, 10f), 90f);
                // Runs toward +x until the hero leaves the ground past x = -10, for at most 60
                // frames.
                for (int i = 0; i < 60 && (move.IsGrounded || move.transform.position.x < -10f); i++) move.Simulate(run, Game.Frame);
                Assert.False(move.IsGrounded);
                // Whole frames are stepped, so 0.05 s is about 3 frames and 0.25 s about 15. Only
                // the shorter delay is inside coyote time.
                for (float t = 0f; t < late; t += Game.Frame) move.Simulate(run, Game.Frame);
                move.Simulate(new MovementInput { move = Vector2.up, jumpPressed = true }, Game.Frame);
                Assert.Equal(jumps, move.Velocity.y > 10f);
            }
        }

        [Fact]
        public void DashSpendsAChargeRefillsAtTheRegenRateAndIsRefusedWithoutStamina()
        {
            using var game = new Game();
            var move = game.Battle().GetComponent<ZhdanMovement>();
            var dash = new MovementInput { dashPressed = true };
            var none = new MovementInput();
            move.Teleport(new Vector3(0f, 0f, -3f), 180f);

            for (int i = 0; i < move.staminaCharges; i++)
            {
                float before = move.Stamina;
                move.Simulate(dash, 0.01f);
                Assert.True(move.IsDashing);
                float spent = move.Stamina;
                // The 0.01 s step can regain a little stamina, so the value may sit up to 0.01
                // above the old stamina minus dashCost. During the dash itself no stamina is
                // regained.
                Assert.InRange(spent, before - move.dashCost, before - move.dashCost + 0.01f);
                while (move.IsDashing) move.Simulate(none, 0.01f);
                Assert.Equal(spent, move.Stamina);
            }
            Assert.True(move.Stamina < move.dashCost);
            move.Simulate(dash, 0.01f);
            Assert.False(move.IsDashing);

            float left = move.Stamina;
            // 50 steps of 0.01 s make 0.5 s, so stamina grows by half the regen rate. 500 more
            // steps refill it to staminaCharges and no further.
            for (int i = 0; i < 50; i++) move.Simulate(none, 0.01f);
            Assert.Equal(left + 0.5f * move.staminaRegenPerSecond, move.Stamina, 3);
            for (int i = 0; i < 500; i++) move.Simulate(none, 0.01f);
            Assert.Equal(move.staminaCharges, move.Stamina, 3);
        }

        [Fact]
        public void WallJumpPushesAwayFromTheWallUntilTheWallJumpsRunOut()
        {
            using var game = new Game();
            var move = game.Battle().GetComponent<ZhdanMovement>();
            move.Teleport(new Vector3(-8f, 3f, 10f), 90f);

            for (int i = 0; i <= move.maxWallJumps; i++)
            {
                // Each round throws the hero toward -x into a wall for 8 frames, then jumps. The
                // first maxWallJumps jumps push back along +x and up, and the extra one does
                // nothing.
                move.SetVelocity(new Vector3(-20f, 0f, 0f));
                for (int j = 0; j < 8; j++) move.Simulate(new MovementInput(), Game.Frame);
                Assert.False(move.IsGrounded);
                move.Simulate(new MovementInput { jumpPressed = true }, Game.Frame);
                bool jumped = i < move.maxWallJumps;
                Assert.Equal(jumped, move.Velocity.x > move.wallJumpAwaySpeed - 1f);
                Assert.Equal(jumped, move.Velocity.y > move.wallJumpUpSpeed - 1f);
            }
            Assert.Equal(0, move.WallJumpsLeft);
        }
    }
}
