/*
 * Checks the sound-effect pool and the music player inside a running Game. Most tests go through
 * the real battle or menu scene. Others build a separate pool with silent clips and call
 * LanlerixSfx.Play2D or Play directly. Heard polls for a few frames, because cues are triggered by
 * gameplay, and then looks up the voice playing a clip by its id prefix. Time is stepped with
 * Game.Run or EngineHost.Step, since volumes, cooldowns and crossfades change over time.
 */
using System.Linq;
using Lanlerix.Audio;
using Lanlerix.Combat;
using Lanlerix.Example;
using Lanlerix.Movement;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

namespace Lanlerix.Tests
{
    public class AudioTests
    {
        static AudioSource[] Voices => LanlerixSfx.Instance.GetComponentsInChildren<AudioSource>();

        /// <summary>
        /// A prefix match, so variants such as id_2 are found under their bank's id.
        /// </summary>
        static AudioSource Playing(string id) => Voices.FirstOrDefault(s => s.isPlaying && s.clip.name.StartsWith(id));

        static AudioSource Heard(string id)
        {
            // Polls for up to 20 frames, because a cue can start a few frames after its trigger;
            // it gives null if nothing starts.
            for (int f = 0; f < 20 && Playing(id) == null; f++) EngineHost.Step(Game.Frame);
            return Playing(id);
        }

        // A pool of its own, so the voice count can be set before Awake.
        static void Pool(int voices, params string[] ids)
        {
            var go = new GameObject("Sfx");
            // The object is kept inactive while the component is added and filled, so the voice
            // count and banks are set before its Awake runs on SetActive(true).
            go.SetActive(false);
            var sfx = go.AddComponent<LanlerixSfx>();
            sfx.voices = voices;
            foreach (var id in ids)
                sfx.banks.Add(new LanlerixSfx.Bank { id = id, clips = new[] { Art.Silence(id), Art.Silence(id + "_2") } });
            go.SetActive(true);
        }

        /// <summary>
        /// Music sources sit on the music object itself, not on its children.
        /// </summary>
        static AudioSource[] Music => LanlerixMusic.Instance.GetComponents<AudioSource>();

        [Fact]
        public void HeroPunchJumpAndStepsAreHeard()
        {
            using var game = new Game();
            var player = game.Battle();
            game.Run(1f);
            game.HoldMouse(MouseButton.Left, Game.Frame);
            // The swing is heard flat, with spatialBlend 0. The punch is fully 3D and placed at
            // the hit, between 1 and 2.5 units along z.
            Assert.Equal(0f, Heard("swing").spatialBlend);
            var hit = Heard("punch_light");
            Assert.Equal(1f, hit.spatialBlend);
            Assert.InRange(hit.transform.position.z, 1f, 2.5f);

            game.Run(1f);
            game.Press(Key.Space);
            Assert.NotNull(Heard("cloth"));
            game.Run(1.5f);

            var start = player.transform.position;
            int steps = 0;
            EngineHost.SetKey(Key.D, true);
            for (int f = 0; f < 90; f++)
            {
                EngineHost.Step(Game.Frame);
                // A step counts only on the frame its clip starts, when time is 0, so one step
                // heard over several frames counts once.
                steps += Voices.Count(s => s.isPlaying && s.clip.name.StartsWith("footstep") && s.time == 0f);
            }
            float walked = (player.transform.position - start).magnitude;
            // About one step per 1.9 units walked, with one extra allowed; for example, 5.7 units
            // give 3 or 4 steps.
            Assert.InRange(steps, (int)(walked / 1.9f), (int)(walked / 1.9f) + 1);
        }

        [Fact]
        public void SoftLandingsSoundLikeAStepAndHardOnesLand()
        {
            using var game = new Game();
            var player = game.Battle();
            game.Run(1f);
            var landed = player.GetComponent<ZhdanMovement>().onLand;
            // The landing event is raised directly with a speed: 3 gives a snow footstep and no
            // land sound, while 12 gives the land sound.
            landed.Invoke(3f);
            Assert.NotNull(Playing("footstep_snow"));
            Assert.Null(Playing("land"));
            landed.Invoke(12f);
            Assert.NotNull(Playing("land"));
        }

        [Fact]
        public void FireLoopFollowsTheFuel()
        {
            using var game = new Game();
            var player = game.Battle();
            var fuel = player.GetComponent<ZhdanFuel>();
            var fire = player.GetComponents<AudioSource>().Single(s => s.clip.name == "fire_loop");
            game.Run(1f);
            Assert.True(fire.isPlaying && fire.loop);
            // Full fuel gives volume 0.35 and pitch 1.15; half fuel, after a second to take
            // effect, gives 0.215 and 1.025.
            Assert.Equal(0.35f, fire.volume, 2);
            Assert.Equal(1.15f, fire.pitch, 2);

            fuel.Set(fuel.maxFuel * 0.5f);
            game.Run(1f);
            Assert.Equal(0.215f, fire.volume, 3);
            Assert.Equal(1.025f, fire.pitch, 2);
        }

        [Fact]
        public void PoolHasAtLeastFourVoicesHandedOutInTurnAndStealsTheOldest()
        {
            using var game = new Game();
            // One voice is asked for, yet four exist, so the pool has a minimum of four.
            Pool(1, "a", "b", "c", "d", "e");
            var voices = Voices;
            Assert.Equal(4, voices.Length);
            // Successive calls hand out the voices in order.
            Assert.Equal(voices, new[] { "a", "b", "c", "d" }.Select(id => LanlerixSfx.Play2D(id)));

            // With all four busy, the fifth call takes the first voice, the oldest, and switches
            // it to the new clip.
            var stolen = LanlerixSfx.Play2D("e");
            Assert.Same(voices[0], stolen);
            Assert.StartsWith("e", stolen.clip.name);
            Assert.True(voices.All(v => v.isPlaying));

            game.Run(1f);
            // Hand-out continues in turn after the voice just taken, with the second voice and
            // then the third, rather than starting over.
            Assert.Same(voices[1], LanlerixSfx.Play2D("a"));
            Assert.Same(voices[2], LanlerixSfx.Play2D("b"));
        }

        [Fact]
        public void EachBankWaitsItsCooldownInRealTime()
        {
            using var game = new Game();
            Pool(8, "a", "b");
            // With game time frozen, the cooldown still runs because it counts real time, which
            // Step advances.
            Time.timeScale = 0f;
            Assert.NotNull(LanlerixSfx.Play2D("a"));
            // The same bank is refused at once, while another bank has its own cooldown and an
            // unknown id gives null.
            Assert.Null(LanlerixSfx.Play2D("a"));
            Assert.NotNull(LanlerixSfx.Play2D("b"));
            Assert.Null(LanlerixSfx.Play2D("nope"));
            EngineHost.Step(0.02f);
            // Refused after 0.02 s and accepted after 0.04 s, so the cooldown in this setup ends
            // between the two.
            Assert.Null(LanlerixSfx.Play2D("a"));
            EngineHost.Step(0.02f);
            Assert.NotNull(LanlerixSfx.Play2D("a"));
        }

        [Fact]
        public void VariantsNeverRepeatAndOnlyWorldCuesAreSpatial()
        {
            using var game = new Game();
            Pool(8, "a");
            string last = null;
            for (int i = 0; i < 20; i++)
            {
                // Stepping 0.05 s keeps each call past the cooldown; with two variants, never
                // repeating means they alternate.
                EngineHost.Step(0.05f);
                var s = LanlerixSfx.Play2D("a");
                Assert.NotEqual(last, s.clip.name);
                Assert.Equal(0f, s.spatialBlend);
                last = s.clip.name;
            }
            EngineHost.Step(0.05f);
            var world = LanlerixSfx.Play("a", new Vector3(1f, 2f, 3f));
            Assert.Equal(1f, world.spatialBlend);
            Assert.Equal(new Vector3(1f, 2f, 3f), world.transform.position);
        }

        [Fact]
        public void MusicIgnoresAnUnknownIdAndTheTrackAlreadyPlaying()
        {
            using var game = new Game();
            game.Load(Lanlerix.Game.MainMenu.SceneName);
            game.Run(1f);
            var menu = Music.Single(s => s.isPlaying);
            float at = menu.time;
            // Neither call may replace the source that is playing, and its time keeps growing, so
            // the menu track is not restarted.
            LanlerixMusic.Play("battle");
            LanlerixMusic.Play("menu");
            game.Run(0.5f);
            Assert.Same(menu, Music.Single(s => s.isPlaying));
            Assert.True(menu.time > at);
        }

        [Fact]
        public void BattleTrackIsQuietUntilTheWaveAndCrossfadesToTheNextTrack()
        {
            using var game = new Game();
            game.Battle();
            game.Run(2f);
            var battle = Music.Single(s => s.isPlaying);
            Assert.Equal("battle", battle.clip.name);
            // Before the wave, the battle track plays at 0.3 of its 0.4 volume, which is 0.12;
            // once combat starts, it rises to the full 0.4.
            Assert.Equal(0.4f * 0.3f, battle.volume, 3);
            game.Run(3f);
            Assert.True(LanlerixMusic.Combat);
            Assert.Equal(0.4f, battle.volume, 3);

            LanlerixMusic.Play("boss");
            game.Run(0.3f);
            // Exactly one other source must exist, the incoming track.
            var boss = Music.Single(s => s != battle);
            Assert.Equal("boss", boss.clip.name);
            Assert.True(boss.isPlaying && battle.isPlaying);
            // After 0.3 s of crossfade the boss track is rising through 0.1–0.2 and the battle
            // track falling through 0.2–0.3; a second later the boss is at full volume and the
            // battle track has stopped.
            Assert.InRange(boss.volume, 0.1f, 0.2f);
            Assert.InRange(battle.volume, 0.2f, 0.3f);
            game.Run(1f);
            Assert.Equal(0.4f, boss.volume, 3);
            Assert.False(battle.isPlaying);
        }
    }
}
