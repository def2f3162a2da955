/*
 * Drives whole battles and scene changes through the Game harness and EngineHost, then asserts on
 * drawn text, Time.timeScale, the WaveDirector phase, the loaded scene and GameProgress.Current.
 * Each test builds a disposable Game and seeds progress where needed. It starts a battle or loads
 * a scene, then advances simulated time with Run, Step, Press, HoldMouse and Click.
 * GameProgress.Current is shared state, so some tests reset its flags partway through to replay a
 * flow a second time.
 */
using System.Linq;
using Lanlerix.Combat;
using Lanlerix.Enemies;
using Lanlerix.Game;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

namespace Lanlerix.Tests
{
    public class BattleFlowTests
    {
        /// <summary>
        /// A nonzero death count gives the first banner even with wave 0, a nonzero wave alone
        /// gives the second, and zero for both gives the third.
        /// </summary>
        [Theory]
        [InlineData(2, 0, "Смерть 2. Ждан вернулся")]
        [InlineData(0, 3, "Ждан вернулся")]
        [InlineData(0, 0, "Отомсти им, Ждан")]
        public void StartBannerDependsOnDeathsAndWave(int deaths, int wave, string banner)
        {
            using var game = new Game();
            // Seeded before Battle so the battle starts with this death count already in progress.
            GameProgress.Current.deaths = deaths;
            game.Battle(wave);
            game.Run(0.5f);
            Assert.Contains(EngineHost.Drawn, s => s.text == banner);
        }

        [Fact]
        public void TutorialHintsAdvanceByTheirActionsOrTimeOut()
        {
            using var game = new Game();
            game.Battle();
            Assert.True(game.Shows("— удары"));
            // Shift is not the first hint's action, so after 0.6 s the same hint still shows.
            game.Press(Key.LeftShift);
            game.Run(0.6f);
            Assert.True(game.Shows("— удары"));
            // One frame of left click completes the first hint, and 0.3 s later the next hint is
            // up.
            game.HoldMouse(MouseButton.Left, Game.Frame);
            game.Run(0.3f);
            Assert.True(game.Shows("«Кувалда»"));
            // Holding the right button for half a second is the action that moves on to the dash
            // hint.
            game.HoldMouse(MouseButton.Right, 0.5f);
            Assert.True(game.Shows("— дэш"));
            game.Press(Key.LeftShift);
            game.Run(0.5f);
            Assert.True(game.Shows("— удар оземь"));
            // Space, then Ctrl 0.15 s later, takes the tutorial past the slam hint.
            game.Press(Key.Space);
            game.Run(0.15f);
            game.Press(Key.LeftCtrl);
            Assert.True(game.Shows("Красное на снегу"));
            // With no more input this hint still shows at 6.8 s and has given way by 7.2 s; the
            // next one is gone 7.2 s after that, and tutorialDone is then set.
            game.Run(6.8f);
            Assert.True(game.Shows("Красное на снегу"));
            game.Run(0.4f);
            Assert.True(game.Shows("Топливо — это жизнь"));
            game.Run(7.2f);
            Assert.False(game.Shows("Топливо — это жизнь"));
            Assert.True(GameProgress.Current.tutorialDone);

            // Clearing the flag replays the tutorial, and with no input the first hint times out
            // between 13.8 and 14.2 s.
            GameProgress.Current.tutorialDone = false;
            game.Battle();
            game.Run(13.8f);
            Assert.True(game.Shows("— удары"));
            game.Run(0.4f);
            Assert.True(game.Shows("«Кувалда»"));
        }

        [Fact]
        public void EscPausesTimeAndThePauseMenuButtonsWork()
        {
            using var game = new Game();
            game.Battle();
            // Taken before pausing so its phase can be checked after five seconds of paused
            // frames.
            var director = WaveDirector.Instance;
            game.Press(Key.Escape);
            Assert.True(game.Shows("ПАУЗА"));
            game.Run(5f);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(WaveDirector.Phase.Intro, director.CurrentPhase);

            game.Click("Продолжить");
            Assert.False(game.Shows("ПАУЗА"));
            Assert.Equal(1f, Time.timeScale);

            game.Press(Key.Escape);
            // Esc from the settings screen goes back to the pause menu, and time stays stopped.
            game.Click("Настройки");
            Assert.True(game.Shows("Готово"));
            game.Press(Key.Escape);
            Assert.True(game.Shows("ПАУЗА"));
            Assert.Equal(0f, Time.timeScale);

            // Leaving for the main menu puts timeScale back to 1 even though the pause had set it
            // to 0.
            game.Click("В главное меню");
            Assert.Equal("MainMenu", Game.Scene);
            Assert.Equal(1f, Time.timeScale);

            game.Battle();
            game.Press(Key.Escape);
            game.Click("Выход");
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void IntroComicPlaysWhenUnseenWithoutExecutionAndNeverReplays()
        {
            // Only the village and afterlife scenes are passed, so this build has no execution
            // scene and the comic plays.
            using var game = new Game(GameFlow.VillageScene, GameFlow.AfterlifeScene);
            game.Load(GameFlow.VillageScene);
            game.Run(0.1f);
            Assert.True(game.Shows("1/2"));
            // A Space press 0.1 s after load does not turn the page; one 0.3 s later does.
            game.Press(Key.Space);
            Assert.True(game.Shows("1/2"));
            game.Run(0.3f);
            game.Press(Key.Space);
            Assert.True(game.Shows("2/2"));
            // After the last page the director stays in Waiting until a click moves it to Intro.
            game.Run(2f);
            Assert.Equal(WaveDirector.Phase.Waiting, WaveDirector.Instance.CurrentPhase);
            game.HoldMouse(MouseButton.Left, Game.Frame);
            Assert.Equal(WaveDirector.Phase.Intro, WaveDirector.Instance.CurrentPhase);

            // With the comic unseen again, Esc skips it and the director is in Intro at once.
            GameProgress.Current.introSeen = false;
            game.Load(GameFlow.VillageScene);
            game.Run(0.1f);
            game.Press(Key.Escape);
            Assert.False(game.Shows("1/2"));
            Assert.Equal(WaveDirector.Phase.Intro, WaveDirector.Instance.CurrentPhase);

            // After Restart the comic does not reappear on the next village load.
            game.Restart();
            game.Load(GameFlow.VillageScene);
            game.Run(0.1f);
            Assert.False(game.Shows("1/2"));
            Assert.Equal(WaveDirector.Phase.Intro, WaveDirector.Instance.CurrentPhase);
        }

        [Fact]
        public void ComicIsLeftOutWhenExecutionIsInTheBuild()
        {
            using var game = new Game();
            game.Load(GameFlow.VillageScene);
            game.Run(0.1f);
            Assert.False(game.Shows("1/2"));
            Assert.Equal(WaveDirector.Phase.Intro, WaveDirector.Instance.CurrentPhase);
        }

        [Fact]
        public void DeathFadesToLimboAndVictoryFadesToHell()
        {
            using var game = new Game();
            // Draining far more than a full tank kills the player at once.
            game.Battle().GetComponent<ZhdanFuel>().Drain(1000f);
            game.Run(0.5f);
            Assert.Single(EngineHost.Drawn, s => s.text == "ОГОНЬ ПОГАС");
            // The restart prompt is not shown yet half a second after death, but R still starts
            // the transition.
            Assert.False(game.Shows("R — заново"));
            Assert.Equal(1, GameProgress.Current.deaths);
            game.Press(Key.R);
            game.Run(2.3f);
            // 2.3 s after R a full-screen overlay with red and blue at 1 and alpha over 0.5 is
            // drawn while the village is still loaded; 0.3 s later the afterlife scene is in.
            Assert.Contains(EngineHost.Drawn, s => s.rect.width == Screen.width && s.color.r == 1f && s.color.b == 1f && s.color.a > 0.5f);
            Assert.Equal(GameFlow.VillageScene, Game.Scene);
            game.Run(0.3f);
            Assert.Equal(GameFlow.AfterlifeScene, Game.Scene);
            game.Run(0.1f);
            // After a death hellCrowd is hidden; the victory below must show it.
            Assert.False(Game.Find<Afterlife>().hellCrowd.activeSelf);

            // Steps up to 600 frames until wave 5 has spawned an enemy, then kills the first one
            // outright.
            game.Battle(5);
            for (int i = 0; i < 600 && !Enemy.All.Any(); i++) EngineHost.Step(Game.Frame);
            game.Run(Game.Frame);
            Enemy.All[0].TakeHit(new HitInfo { damage = 1000f });
            game.Run(0.5f);
            Assert.True(game.Shows("ПАЛАЧ КОРНЕЙ МЁРТВ"));
            // 3.6 s after the defeat text the afterlife scene has been loaded.
            game.Run(3.6f);
            Assert.Equal(GameFlow.AfterlifeScene, Game.Scene);
            game.Run(0.1f);
            Assert.True(Game.Find<Afterlife>().hellCrowd.activeSelf);
        }

        [Fact]
        public void KillsAreCountedOnceAcrossAWaveClearAndADeath()
        {
            using var game = new Game();
            var player = game.Battle();
            // Five kills count at once. After 1.6 s and the Digit1 press, two more kills and a
            // death must leave seven, so no kill is counted twice.
            Kill(5);
            Assert.Equal(5, GameProgress.Current.kills);
            game.Run(1.6f);
            game.Press(Key.Digit1);
            Kill(2);
            player.GetComponent<ZhdanFuel>().Drain(1000f);
            game.Run(0.1f);
            Assert.Equal(7, GameProgress.Current.kills);
        }

        /// <summary>
        /// Kills n enemies, hitting only those in the snapshot taken before the last frame step, so
        /// each enemy has had at least one frame since it was first seen. Runs at most 3000 passes.
        /// Example: n = 5 with three enemies in the snapshot: three die, n is 2, and later
        /// snapshots supply the last two.
        /// </summary>
        static void Kill(int n)
        {
            // Empty at first, so the first pass only takes a snapshot and steps.
            var started = new Enemy[0];
            for (int i = 0; i < 3000 && n > 0; i++)
            {
                foreach (var e in started)
                    if (n-- > 0) e.TakeHit(new HitInfo { damage = 1000f });
                started = Enemy.All.ToArray();
                EngineHost.Step(Game.Frame);
            }
        }
    }
}
