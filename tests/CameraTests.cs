/*
 * Checks first-person look, the third-person arm and camera shake on the battle hero. It feeds
 * mouse, gamepad stick and key input through Game and EngineHost, then reads the camera transform,
 * its pivot parent, the hero transform and ZhdanCameraMode. Pitch turns a local euler x angle into
 * a signed degree value so tilts above the horizon compare as negatives.
 */
using Lanlerix.Movement;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

namespace Lanlerix.Tests
{
    public class CameraTests
    {
        /// <summary>
        /// Mathf.DeltaAngle from 0 maps 0..360 into -180..180, e.g. 355 becomes -5.
        /// </summary>
        static float Pitch(Transform t) => Mathf.DeltaAngle(0f, t.localEulerAngles.x);

        [Fact]
        public void MouseAndStickLookAroundVSwitchesToThirdPersonAndAPunchKicksTheCamera()
        {
            using var game = new Game();
            var hero = game.Battle();
            var input = hero.GetComponent<ZhdanInput>();
            var mode = hero.GetComponent<ZhdanCameraMode>();
            var cam = hero.GetComponentInChildren<Camera>().transform;
            var pivot = cam.parent;

            // A one-frame punch tilts the camera up (negative pitch), and within the next 15
            // frames its local position moves more than 5 mm off rest.
            game.HoldMouse(MouseButton.Left, Game.Frame);
            Assert.True(Pitch(cam) < -0.5f);
            float shake = 0f;
            for (int i = 0; i < 15; i++)
            {
                EngineHost.Step(Game.Frame);
                shake = Mathf.Max(shake, cam.localPosition.magnitude);
            }
            Assert.True(shake > 0.005f);

            // Mouse yaw turns the hero body, mouse pitch turns only the pivot, and a 5000-unit
            // look is clamped to -85.
            game.Look(100f, 0f);
            Assert.Equal(100f * input.mouseSensitivity, hero.transform.eulerAngles.y, 2);
            game.Look(0f, 50f);
            Assert.Equal(-50f * input.mouseSensitivity, Pitch(pivot), 2);
            Assert.Equal(0f, Pitch(hero.transform), 3);
            game.Look(0f, 5000f);
            Assert.Equal(-85f, Pitch(pivot), 2);

            // Half a second of stick down raises pitch from -85 by gamepadLookSpeed per second.
            // One frame of stick right adds gamepadLookSpeed times one frame of yaw.
            EngineHost.SetGamepadStick(false, new Vector2(0f, -1f));
            game.Run(0.5f);
            EngineHost.SetGamepadStick(false, new Vector2(1f, 0f));
            EngineHost.Step(Game.Frame);
            EngineHost.SetGamepadStick(false, Vector2.zero);
            Assert.Equal(100f * input.mouseSensitivity + input.gamepadLookSpeed * Game.Frame, hero.transform.eulerAngles.y, 2);
            Assert.Equal(-85f + input.gamepadLookSpeed * 0.5f, Pitch(pivot), 0);

            // V blends rather than snaps: one frame in, Blend is strictly between 0 and 1, and
            // after 0.5 s it is 1. The offset length then equals the arm built from shoulderOffset
            // and distance.
            game.Press(Key.V);
            Assert.InRange(mode.Blend, 0.01f, 0.99f);
            game.Run(0.5f);
            Assert.Equal(1f, mode.Blend);
            var arm = new Vector3(mode.shoulderOffset.x, mode.shoulderOffset.y, -mode.distance);
            Assert.Equal(arm.magnitude, mode.CurrentOffset.magnitude, 2);
            Assert.Equal(mode.CurrentOffset.z, cam.localPosition.z, 2);

            game.Press(Key.V);
            game.Run(0.5f);
            Assert.Equal(0f, mode.Blend);
            Assert.Equal(Vector3.zero, mode.CurrentOffset);
        }

        [Fact]
        public void AWallBehindThePlayerShortensTheArmAtOnceAndItGrowsBackGradually()
        {
            using var game = new Game();
            var hero = game.Battle();
            var mode = hero.GetComponent<ZhdanCameraMode>();
            // Set directly and given 0.5 s so the full arm length is read as the reference.
            mode.thirdPerson = true;
            game.Run(0.5f);
            float full = mode.CurrentOffset.magnitude;

            // Teleported here facing 90°, the arm is cut within a single frame to between
            // minDistance and 1.
            hero.GetComponent<ZhdanMovement>().Teleport(new Vector3(-8.3f, 0f, 10f), 90f);
            EngineHost.Step(Game.Frame);
            Assert.InRange(mode.CurrentOffset.magnitude, mode.minDistance - 0.01f, 1f);

            // At a clearer spot the arm grows by at most recoverSpeed per second, so after one
            // frame it is at most 1 + recoverSpeed·Frame. Half a second later it is back to full
            // length.
            hero.GetComponent<ZhdanMovement>().Teleport(new Vector3(-4f, 0f, 10f), 90f);
            EngineHost.Step(Game.Frame);
            Assert.InRange(mode.CurrentOffset.magnitude, 0.7f, 1f + mode.recoverSpeed * Game.Frame);
            game.Run(0.5f);
            Assert.Equal(full, mode.CurrentOffset.magnitude, 2);
        }

        [Fact]
        public void ShakeAndPunchMoveTheCameraWithinTheirLimitsAndSettleBack()
        {
            using var game = new Game();
            var fx = game.Battle().GetComponentInChildren<ZhdanCameraFx>();
            var cam = fx.transform;

            // A negative shake amount leaves the camera at rest.
            fx.AddShake(-1f);
            EngineHost.Step(Game.Frame);
            Assert.Equal(Vector3.zero, cam.localPosition);

            float most = 0f;
            fx.AddShake(5f);
            for (int i = 0; i < 10; i++)
            {
                EngineHost.Step(Game.Frame);
                most = Mathf.Max(most, cam.localPosition.magnitude);
            }
            // Shake 5 over ten frames must reach 5 cm but stay under 1.42 times maxShake.
            Assert.InRange(most, 0.05f, fx.maxShake * 1.42f);

            // Punch euler angles show at once as -10° pitch and 4° roll. Position and rotation
            // both settle back to rest within 1.5 s.
            fx.Punch(new Vector3(-10f, 0f, 4f));
            EngineHost.Step(Game.Frame);
            Assert.Equal(-10f, Pitch(cam), 1);
            Assert.Equal(4f, Mathf.DeltaAngle(0f, cam.localEulerAngles.z), 1);

            game.Run(1.5f);
            Assert.True(cam.localPosition.magnitude < 0.001f);
            Assert.True(Quaternion.Angle(cam.localRotation, Quaternion.identity) < 0.05f);
        }
    }
}
