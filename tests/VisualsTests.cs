/*
 * Checks that hero actions reach the visual components: Animator layer 0 for movement, layer 1 for
 * attacks, the fist and arm rigs, the fire particle root and the fire light. Input is set through
 * EngineHost key and mouse state and Game helpers, and each assertion reads component state after
 * a known number of Game.Frame steps. The Frame helper presses a key for exactly one step, so
 * actions such as jump, dash, slide and slam are triggered by one press. Attack clip timing is
 * also checked as a pure function, through ZhdanAnimator.NormalizedTime.
 */
using System.Linq;
using Lanlerix.Animation;
using Lanlerix.Combat;
using Lanlerix.Movement;
using Lanlerix.Vfx;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

namespace Lanlerix.Tests
{
    public class VisualsTests
    {
        /// <summary>
        /// IsName matches the current state on the given layer; callers pass literal names such as
        /// "Jab_L" or the ZhdanAnimator state constants.
        /// </summary>
        static bool Plays(Animator animator, int layer, string state) =>
            animator.GetCurrentAnimatorStateInfo(layer).IsName(state);

        /// <summary>
        /// The key is down for exactly one step and released after it.
        /// </summary>
        static void Frame(Key key)
        {
            EngineHost.SetKey(key, true);
            EngineHost.Step(Game.Frame);
            EngineHost.SetKey(key, false);
        }

        [Fact]
        public void APunchAndARunDriveTheAnimatorFistsArmsFireAndLight()
        {
            using var game = new Game();
            var hero = game.Battle();
            var animator = hero.GetComponentInChildren<Animator>();
            var fists = hero.GetComponentInChildren<ZhdanFistsView>();
            var arms = hero.GetComponentInChildren<ZhdanArmsView>();
            // After 0.3 s of idling the lamp range must be under 21, so the later peak above 24
            // can only come from the punch.
            var lamp = hero.GetComponent<ZhdanFireLight>().Lamp;
            var sparks = hero.GetComponent<ZhdanFireVfx>().FxRoot.Find("HitSparks").GetComponent<ParticleSystem>();
            game.Run(0.3f);
            Assert.True(lamp.range < 21f);

            float reach = 0f, range = 0f;
            // A one-frame left click puts layer 1 into Jab_L at once; the loop then records, over
            // eight frames, how far the left fist moves forward of its rest z and the largest lamp
            // range.
            game.HoldMouse(MouseButton.Left, Game.Frame);
            Assert.True(Plays(animator, 1, "Jab_L"));
            for (int i = 0; i < 8; i++)
            {
                EngineHost.Step(Game.Frame);
                reach = Mathf.Max(reach, fists.leftFist.localPosition.z - fists.leftRest.z);
                range = Mathf.Max(range, lamp.range);
            }
            Assert.True(reach > 0.2f);
            Assert.True(range > 24f);
            // By the end of those eight frames HitSparks must hold more than 10 live particles.
            Assert.True(sparks.particleCount > 10);
            // The arm rig keeps bone lengths fixed in world space even mid-punch: upperLength and
            // fistInset multiplied by scale must match the bone-to-bone distances within 0.001.
            Assert.Equal(arms.upperLength * arms.scale, Vector3.Distance(arms.upperLeft.position, arms.forearmLeft.position), 0.001f);
            Assert.Equal(arms.fistInset * arms.scale, Vector3.Distance(arms.fistLeft.position, fists.leftFist.position), 0.001f);

            // Once the jab is over the upper layer weight is exactly 0; holding S for 0.4 s then
            // gives Locomotion with Speed equal to runSpeed to one decimal place.
            game.Run(0.5f);
            Assert.Equal(0f, animator.GetLayerWeight(1));
            game.Hold(Key.S, 0.4f);
            Assert.True(Plays(animator, 0, ZhdanAnimator.Locomotion));
            Assert.Equal(hero.GetComponent<ZhdanMovement>().runSpeed, animator.GetFloat("Speed"), 1);
            // A one-frame Space switches layer 0 to Air with VSpeed already above 5 in that same
            // frame.
            Frame(Key.Space);
            Assert.True(Plays(animator, 0, ZhdanAnimator.Air));
            Assert.True(animator.GetFloat("VSpeed") > 5f);
        }

        [Fact]
        public void HeatAndLightFollowTheFuelAndGoDarkOnlyGraduallyWhenItRunsOut()
        {
            using var game = new Game();
            var hero = game.Battle();
            var fuel = hero.GetComponent<ZhdanFuel>();
            var fire = hero.GetComponent<ZhdanFireVfx>();
            var light = hero.GetComponent<ZhdanFireLight>();

            // Each pair is a fuel amount and the light fraction k expected for it; heat is
            // lerp(minHeat, 1, amount/100), so 25 fuel gives minHeat + 0.25·(1 − minHeat), while
            // the light at 25 fuel lerps with k = 0.5, not 0.25.
            foreach (var (amount, k) in new[] { (100f, 1f), (25f, 0.5f) })
            {
                fuel.Set(amount);
                game.Run(1f);
                Assert.Equal(Mathf.Lerp(fire.minHeat, 1f, amount / 100f), fire.Heat, 3);
                float i = Mathf.Lerp(light.minIntensity, light.maxIntensity, k);
                // Intensity only has to fall within ±23% of the lerped value, while range must be
                // within 2% of maxRange.
                Assert.InRange(light.Lamp.intensity, i * 0.77f, i * 1.23f);
                Assert.Equal(Mathf.Lerp(light.minRange, light.maxRange, k), light.Lamp.range, 0.02f * light.maxRange);
            }

            // heatOverride 0 drops heat to minHeat in one frame, yet the lamp stays enabled above
            // 10 intensity and goes out only within the next 8 s.
            fire.heatOverride = 0f;
            EngineHost.Step(Game.Frame);
            Assert.Equal(fire.minHeat, fire.Heat, 3);
            Assert.True(light.Lamp.intensity > 10f && light.Lamp.enabled);
            game.Run(8f);
            Assert.False(light.Lamp.enabled);

            // -1 hands heat back to the fuel; refilling to 100 makes heat follow Fuel01 again and
            // relights the lamp above minIntensity.
            fire.heatOverride = -1f;
            fuel.Set(100f);
            game.Run(1f);
            Assert.Equal(Mathf.Lerp(fire.minHeat, 1f, fuel.Fuel01), fire.Heat, 3);
            Assert.True(light.Lamp.enabled && light.Lamp.intensity > light.minIntensity);
        }

        [Fact]
        public void TheAnimatorPlaysTheMoveStateAndHoldsTheHeavyAtItsChargeOnTheUpperLayer()
        {
            using var game = new Game();
            var hero = game.Battle();
            var animator = hero.GetComponentInChildren<Animator>();
            var combat = hero.GetComponent<ZhdanCombat>();

            // A one-frame LeftShift enters Dash with LocoRate above 2; 0.6 s later layer 0 is back
            // in Locomotion and LocoRate is exactly 1.
            Frame(Key.LeftShift);
            Assert.True(Plays(animator, 0, ZhdanAnimator.Dash));
            Assert.True(animator.GetFloat("LocoRate") > 2f);
            game.Run(0.6f);
            Assert.True(Plays(animator, 0, ZhdanAnimator.Locomotion));
            Assert.Equal(1f, animator.GetFloat("LocoRate"));

            // With S held across the one-frame LeftCtrl press the state is Slide; after
            // teleporting 5 units up and one step, the same key gives Slam.
            EngineHost.SetKey(Key.S, true);
            Frame(Key.LeftCtrl);
            EngineHost.SetKey(Key.S, false);
            Assert.True(Plays(animator, 0, ZhdanAnimator.Slide));
            hero.GetComponent<ZhdanMovement>().Teleport(new Vector3(0f, 5f, 0f), 0f);
            EngineHost.Step(Game.Frame);
            Frame(Key.LeftCtrl);
            Assert.True(Plays(animator, 0, ZhdanAnimator.Slam));

            // After 0.5 s of right mouse, Heavy is held at normalized time 0.3 × Charge01 with
            // layer 1 at full weight, so the pose tracks the charge.
            EngineHost.SetMouseButton(MouseButton.Right, true);
            game.Run(0.5f);
            Assert.True(Plays(animator, 1, "Heavy"));
            Assert.Equal(0.3f * combat.Charge01, animator.GetCurrentAnimatorStateInfo(1).normalizedTime, 3);
            Assert.Equal(1f, animator.GetLayerWeight(1));
            EngineHost.SetMouseButton(MouseButton.Right, false);
            // After release, step until CurrentAttack is None or 120 frames pass; one frame later
            // Heavy sits at time 1 and the layer weight is between 0.1 and 0.9, so it fades out,
            // reaching 0 within 0.2 s.
            for (int i = 0; i < 120 && combat.CurrentAttack != AttackKind.None; i++) EngineHost.Step(Game.Frame);
            EngineHost.Step(Game.Frame);
            Assert.True(Plays(animator, 1, "Heavy"));
            Assert.Equal(1f, animator.GetCurrentAnimatorStateInfo(1).normalizedTime, 3);
            Assert.InRange(animator.GetLayerWeight(1), 0.1f, 0.9f);
            game.Run(0.2f);
            Assert.Equal(0f, animator.GetLayerWeight(1));

            // Worked values with the third argument 0.5 and the fourth 0: Heavy windup gives 0.3,
            // matching the charge pose above; Light1 gives 0.15, 0.4 and 0.75 for windup, active
            // and recovery, rising phase by phase.
            Assert.Equal(0.3f, ZhdanAnimator.NormalizedTime(AttackKind.Heavy, AttackPhase.Windup, 0.5f, 0f));
            Assert.Equal(0.15f, ZhdanAnimator.NormalizedTime(AttackKind.Light1, AttackPhase.Windup, 0.5f, 0f), 4);
            Assert.Equal(0.4f, ZhdanAnimator.NormalizedTime(AttackKind.Light1, AttackPhase.Active, 0.5f, 0f), 4);
            Assert.Equal(0.75f, ZhdanAnimator.NormalizedTime(AttackKind.Light1, AttackPhase.Recovery, 0.5f, 0f), 4);
        }

        [Fact]
        public void TheChargePullsTheRightFistBackAndTheArmsStretchTowardFarFists()
        {
            using var game = new Game();
            var hero = game.Battle();
            var fists = hero.GetComponentInChildren<ZhdanFistsView>();
            var arms = hero.GetComponentInChildren<ZhdanArmsView>();
            var combat = hero.GetComponent<ZhdanCombat>();

            // One second of right mouse charges fully: Charge01 is 1, the right fist sits 0.28
            // behind its rest z, and the left fist stays exactly at rest.
            EngineHost.SetMouseButton(MouseButton.Right, true);
            game.Run(1f);
            Assert.Equal(1f, combat.Charge01);
            Assert.Equal(fists.rightRest.z - 0.28f, fists.rightFist.localPosition.z, 2);
            Assert.Equal(fists.leftRest, fists.leftFist.localPosition);
            EngineHost.SetMouseButton(MouseButton.Right, false);
            game.Run(1f);

            // The shoulder offset is in the arm rig's local space; negating x gives the left
            // shoulder, where the upper-left bone must sit.
            var cam = arms.transform;
            var shoulder = cam.TransformPoint(new Vector3(-arms.shoulder.x, arms.shoulder.y, arms.shoulder.z));
            Assert.True(Vector3.Distance(shoulder, arms.upperLeft.position) < 0.001f);
            Assert.Equal(arms.forearmLength * arms.scale, Vector3.Distance(arms.forearmLeft.position, fists.leftFist.position), 0.001f);

            // With the fists view disabled nothing resets leftFist, so the fist placed 2 units
            // forward stays there through the step and the arm has to reach for it.
            fists.enabled = false;
            fists.leftFist.localPosition = new Vector3(-0.2f, -0.2f, 2f);
            EngineHost.Step(Game.Frame);
            // An out-of-reach fist pulls the arm to 99.5% of its full scaled length, and the upper
            // bone leaves the shoulder by more than 0.5 forward toward the fist.
            float full = (arms.upperLength + arms.forearmLength) * arms.scale * 0.995f;
            Assert.Equal(full, Vector3.Distance(arms.upperLeft.position, fists.leftFist.position), 0.001f);
            Assert.True(arms.upperLeft.position.z > shoulder.z + 0.5f);
        }

        [Fact]
        public void TheFireRootHoldsEverySystemOnce()
        {
            using var game = new Game();
            var fire = game.Battle().GetComponent<ZhdanFireVfx>();
            // Build runs again on a hero Battle has already set up; the checks below prove a
            // single FireFX root and each system once.
            fire.Build();

            var root = fire.FxRoot;
            Assert.Equal("FireFX", root.name);
            // The root has no parent, so it does not inherit the hero's transform.
            Assert.Null(root.parent);
            Assert.Single(Object.FindObjectsByType<Transform>(), t => t.name == "FireFX");
            var names = new[] { "BodyFlames", "FistFlames", "Embers", "Smoke", "HitBurst", "HitTongues", "HitFire", "HitSparks", "HitSmoke", "SlamRing", "Scorch" };
            var systems = root.GetComponentsInChildren<ParticleSystem>();
            // Assert.Equal on sequences also compares order, so the particle systems must come in
            // exactly this order, each a direct child of the root and already playing.
            Assert.Equal(names, systems.Select(p => p.name));
            Assert.All(systems, p => Assert.True(p.transform.parent == root && p.isPlaying, p.name));
            // TrailL is a TrailRenderer child and is not among the particle systems.
            Assert.NotNull(root.Find("TrailL").GetComponent<TrailRenderer>());
        }
    }
}
