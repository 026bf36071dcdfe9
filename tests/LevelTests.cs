using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarOrbitroid.Tests
{
    /// <summary>
    /// Each level's setup, the level flow from the waves to the next level
    /// or the credits, and the continue and game over, through a started GameplayScreen. Long
    /// waits (mantle fade, pauses, the player's dive) are cut short by setting their state.
    /// </summary>
    public class LevelTests
    {
        static T Get<T>(object o, string field) { return GameHarness.Get<T>(o, field); }

        static object Call(GameplayScreen gs, string method, params object[] args)
        {
            return typeof(GameplayScreen).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(gs, args);
        }

        /// <summary>Sets a private enum field by the name of its value.</summary>
        static void SetEnum(object o, string field, string value)
        {
            GameHarness.Set(o, field, Enum.Parse(Get<object>(o, field).GetType(), value));
        }

        static bool Says(GameplayScreen gs, string text)
        {
            return Get<List<Message>>(gs, "listMessage").Any(m => Get<string>(m, "text") == text);
        }

        /// <summary>
        /// Starts a game and skips the intro: in play at once, the player's way in over, free of
        /// the UFOs (whose fire would kill it now and then).
        /// </summary>
        static GameplayScreen Play(GameHarness h)
        {
            GameplayScreen gs = h.ToGameplay();
            SetEnum(gs, "GameState", "Play");
            Get<Chacacter>(gs, "Player").InvulnerabilityMilliseconds = 0;
            GameHarness.Quiet(gs);
            h.StepUntil(() => !Get<bool>(gs, "PlayerIncomingSequenceActive"), 30, "player in play");
            return gs;
        }

        [Fact]
        public void LevelSetupBuildsEveryLevelAndDropsTheOneBefore()
        {
            using (var h = new GameHarness())
            {
                GameplayScreen gs = h.ToGameplay();
                var stoppedCues = new List<Cue>();
                for (int level = 1; level <= GameplayScreen.MaxLevels; level++)
                {
                    BaseModel oldPlanetoide = Get<BaseModel>(gs, "Planetoide");
                    Ufos[] oldFlocks = Get<Ufos[]>(gs, "UfosFlockEnemy");
                    List<Cue> cues = oldFlocks.Select(f => Get<Cue>(f, "cueBackground")).Where(c => c != null).ToList();
                    BaseModel mantle = Get<BaseModel>(gs, "PlanetoideMantle");
                    mantle.alpha = 0.3f;

                    // As the end of a level does it: the level and its attack plan; then the core
                    // phase's plan, and the attack plan again so the new flocks come on stage.
                    Call(gs, "StartLevel", level, eLevelPhase.Attack);
                    // (A cue's state is its sound's, which the next flocks' cues share: look now.)
                    Assert.All(cues, c => Assert.True(c.IsDisposed || c.IsStopped));
                    new LevelSetup().LevelPhaseSetup(level, eLevelPhase.Core, Get<Ufos[]>(gs, "UfosFlockEnemy"));
                    new LevelSetup().LevelPhaseSetup(level, eLevelPhase.Attack, Get<Ufos[]>(gs, "UfosFlockEnemy"));
                    h.Step(5);

                    Assert.Equal(level, Get<int>(gs, "currentLevel"));
                    Assert.True(Says(gs, "LEVEL " + level.ToString("D2")));
                    Assert.NotSame(oldPlanetoide, Get<BaseModel>(gs, "Planetoide"));
                    Assert.NotSame(oldFlocks, Get<Ufos[]>(gs, "UfosFlockEnemy"));
                    Assert.DoesNotContain(Get<Ufos[]>(gs, "UfosFlockEnemy"), f => oldFlocks.Contains(f));
                    stoppedCues.AddRange(cues);
                    Assert.Equal(1f, mantle.alpha);
                    Assert.Contains(Get<Ufos[]>(gs, "UfosFlockEnemy"), f => f.start);
                }
                Assert.NotEmpty(stoppedCues);
            }
        }

        [Fact]
        public void ClearedWavesOpenTheCoreWhoseFallEndsTheLevel()
        {
            // The score is saved in a folder of the test's own.
            string saves = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "orbitroid-level-tests")).FullName;
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saves);
            try
            {
                using (var h = new GameHarness())
                {
                    GameplayScreen gs = Play(h);
                    Chacacter player = Get<Chacacter>(gs, "Player");
                    Music music = gs.ScreenManager.music;
                    Ufos[] flocks = Get<Ufos[]>(gs, "UfosFlockEnemy");

                    // The last wave counted down: waves cleared, the core shows, the mantle fades.
                    object parameters = Get<object>(gs, "levelParameters");
                    GameHarness.Set(parameters, "UfoWaves", 0);
                    GameHarness.Set(gs, "levelParameters", parameters);
                    h.Step();
                    Assert.True(Says(gs, "WAVES CLEARED!"));
                    Assert.True(Get<BaseModel>(gs, "PlanetoideCore").Visible);
                    Assert.Equal(1, gs.levelSubPhase);
                    h.StepUntil(() => music.cue.Name == "Music_Orbitroid_Core_01" && music.cue.IsPlaying, 300, "core music");
                    BaseModel mantle = Get<BaseModel>(gs, "PlanetoideMantle");
                    Assert.InRange(mantle.alpha, 0.5f, 0.99f);
                    mantle.alpha = 0.01f;
                    h.StepUntil(() => gs.levelPhase == eLevelPhase.Core, 10, "core phase");
                    Assert.False(mantle.Visible);
                    Assert.All(new[] { 2, 3, 4, 5, 6 }, i => Assert.False(flocks[i].start, "attack plan stopped"));

                    // The core shot down: its bonus, the pause, "CORE DESTROYED!".
                    GameHarness.Set(gs, "planetoideCoreEnergy", 1f);
                    h.Hold(Keys.Q);
                    h.StepUntil(() => gs.levelSubPhase >= 1, 60, "core hit");
                    h.Release(Keys.Q);
                    h.StepUntil(() => gs.levelSubPhase == 4, 60, "core gone");
                    Assert.True(Says(gs, "8000 pts."));
                    GameHarness.Set(gs, "endLevelTimer", TimeSpan.FromMilliseconds(3010));
                    h.Step(2);
                    Assert.True(Says(gs, "CORE DESTROYED!"));
                    GameHarness.Set(gs, "endLevelTimer", TimeSpan.Zero);

                    // The jumpgate, "LEVEL COMPLETED", the dive (cut short), the report.
                    h.StepUntil(() => Get<int>(gs, "endLevelState") >= 2, 10, "end of level");
                    h.StepUntil(() => Says(gs, "LEVEL COMPLETED"), 90, "level completed");
                    Assert.True(Get<BaseModel>(gs, "Jumpgate").Visible);
                    player.OrbitRay = -1000f;
                    player.alpha = 0f;
                    h.StepUntil(() => h.Top is EndLevelReportScreen, 10, "end-level report");

                    // The report read for a while (the flocks' sounds fade meanwhile), then OK:
                    // the fades and the music end, the save screen, OK, level 2.
                    h.Step(200);
                    h.Press(Keys.Enter);
                    h.StepUntil(() => h.Top is SaveGameMenuScreen, 300, "save screen");
                    Assert.True(music.Stopped());
                    Assert.Contains("<topScore>" + player.Score + "</topScore>", File.ReadAllText(Path.Combine(saves, "AvatarOrbitroid", "save.xml")));
                    h.Press(Keys.Enter);
                    h.StepUntil(() => Get<int>(gs, "currentLevel") == 2, 30, "level 2");
                    Assert.Same(gs, h.Top);
                    Assert.True(Says(gs, "LEVEL 02"));
                    Assert.Equal(eLevelPhase.Attack, gs.levelPhase);
                    Assert.Equal("Music_Orbitroid_02", music.cue.Name);
                    Assert.True(music.cue.IsPlaying);
                    // The jumpgate that shrank away is whole and closed again, its light unlit.
                    BaseModel gate = Get<BaseModel>(gs, "Jumpgate"), light = Get<BaseModel>(gs, "JumpgateLight");
                    Assert.Equal(new object[] { 0, false, 1f, 0, false }, new object[] { gate.State, gate.Visible, gate.Scale, light.State, light.Visible });
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
                Directory.Delete(saves, true);
            }
        }

        [Fact]
        public void AfterTheLastLevelComeTheCredits()
        {
            using (var h = new GameHarness())
            {
                GameplayScreen gs = Play(h);
                GameHarness.Set(gs, "currentLevel", GameplayScreen.MaxLevels);
                GameHarness.Set(gs, "endLevelState", 8);
                h.StepUntil(() => h.Top is CreditsMenuScreen, 120, "credits");
                Assert.DoesNotContain(h.Screens.GetScreens(), s => s is GameplayScreen);
            }
        }

        [Theory]
        [InlineData("ArcadeMode")]
        [InlineData("OneShotMode")]
        public void TheGameEndsInGameOverAndTheMainMenu(string mode)
        {
            using (var h = new GameHarness())
            {
                GameplayScreen gs = Play(h);
                Chacacter player = Get<Chacacter>(gs, "Player");
                SetEnum(gs, "GameMode", mode);
                if (mode == "OneShotMode")
                {
                    // One shot: the level's core destroyed ends the game.
                    gs.levelPhase = eLevelPhase.Core;
                    gs.levelSubPhase = 6;
                    h.Step();
                }
                else
                {
                    // No life left: a hit opens the continue countdown; E continues.
                    player.Life = 0;
                    Call(gs, "PlayerDeathSetup");
                    h.Step();
                    Assert.Equal("Continue", Get<object>(gs, "GameState").ToString());
                    h.Press(Keys.E);
                    Assert.Equal("Play", Get<object>(gs, "GameState").ToString());
                    Assert.Equal(new[] { 3, 2 }, new[] { player.Life, player.Continue });

                    // The next time Escape skips the countdown.
                    player.OrbitRay = 1900f;
                    player.InvulnerabilityMilliseconds = 0;
                    h.StepUntil(() => player.State == ePlayerState.Play, 10, "back in play");
                    player.Life = 0;
                    Call(gs, "PlayerDeathSetup");
                    h.Step(10);
                    Assert.Equal("Continue", Get<object>(gs, "GameState").ToString());
                    h.Press(Keys.Escape);
                    Assert.DoesNotContain(h.Screens.GetScreens(), s => s is PauseMenuScreen);
                    h.StepUntil(() => Get<object>(gs, "GameState").ToString() == "GameOver", 70, "countdown over");
                }
                Assert.Equal("GameOver", Get<object>(gs, "GameState").ToString());
                Assert.True(Says(gs, "GAME OVER"));
                h.Step(30);
                Assert.True(Says(gs, "GAME OVER"));
                GameHarness.Set(gs, "timerGameOver", TimeSpan.Zero);
                h.StepUntil(() => h.Top is MainMenuScreen, 400, "main menu");
                Assert.DoesNotContain(h.Screens.GetScreens(), s => s is GameplayScreen);
            }
        }
    }
}
