/*
 * Drives the game's screen flow end to end: logo, main menu, loading, gameplay, pause, saving, the
 * end-level report, credits and music. Each test owns a GameHarness in a using block. It presses
 * keys and steps frames, then reads private state by reflection through GameHarness.Get. The
 * chosen game mode lives in a static field of MainMenuScreen and outlives a test, so tests that
 * change it restore it in a finally block with ResetGameMode. Frame counts in the asserts assume
 * the harness's fixed frame length, where 0.5 s is 30 frames.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarOrbitroid.Tests
{
    public class ScreenTests
    {
        /// <summary>
        /// Index of the highlighted entry. These tests count 0 as the first entry and 4 as EXIT.
        /// </summary>
        static int Selected(MenuScreen menu)
        {
            return GameHarness.Get<int>(menu, "selectedEntry");
        }

        /// <summary>The main menu's game mode is static: put it back to ARCADE MODE.</summary>
        static void ResetGameMode()
        {
            // The target is null because the field is static. Without this reset, a later test
            // that counts Enter presses from ARCADE MODE would land on the wrong mode.
            typeof(MainMenuScreen).GetField("gameMode", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
        }

        static string[] Messages(GameplayScreen gs)
        {
            // The list is read as a non-generic IEnumerable, so Cast<object> is needed before each
            // entry's private text field can be projected.
            return GameHarness.Get<System.Collections.IEnumerable>(gs, "listMessage").Cast<object>()
                .Select(m => GameHarness.Get<string>(m, "text")).ToArray();
        }

        static Vector3 PlanetoidRotation(GameplayScreen gs)
        {
            // A Vector3 snapshot. Comparing two reads shows whether gameplay updated in between.
            return GameHarness.Get<GameplayScreen.PlanetoideData>(gs, "planetoideData").rot;
        }

        [Fact]
        public void StartShowsTheLogoFullScreenThenTheMainMenuWithItsMusic()
        {
            using (var h = new GameHarness())
            {
                // A fresh harness starts at 1280 by 720, full screen, with the logo as its only
                // screen.
                Assert.Equal(1280, h.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                Assert.Equal(720, h.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
                Assert.True(h.Game.graphics.IsFullScreen);
                Assert.IsType<LogoMenuScreen>(Assert.Single(h.Screens.GetScreens()));

                // The logo transitions on over its TransitionOnTime (0.5 s = 30 frames): 1 -> 0.
                h.Step(15);
                Assert.Equal(ScreenState.TransitionOn, h.Top.ScreenState);
                Assert.InRange(h.Top.TransitionPosition, 0.45f, 0.55f);
                // 15 + 16 = 31 frames covers the 30-frame transition with one frame to spare.
                h.Step(16);
                Assert.Equal(ScreenState.Active, h.Top.ScreenState);
                Assert.Equal(0f, h.Top.TransitionPosition);

                // It stays 2.5 s, then hands over to the main menu.
                h.Step(140);
                Assert.IsType<LogoMenuScreen>(h.Top);
                // 140 frames is about 2.33 s, short of the 2.5 s stay, so ToMainMenu steps the
                // rest.
                h.ToMainMenu();
                Assert.IsType<MainMenuScreen>(Assert.Single(h.Screens.GetScreens()));
                Assert.Equal("Music_Menu", h.Screens.music.cue.Name);
                Assert.True(h.Screens.music.cue.IsPlaying);
            }
        }

        [Fact]
        public void MainMenuCyclesModeAndStartLevelOpensCreditsAndExits()
        {
            using (var h = new GameHarness())
            {
                try
                {
                    MainMenuScreen menu = h.ToMainMenu();
                    // Moves from entry 0 to the mode entry, index 1.
                    h.Press(Keys.Down);
                    string[] modes = { "ONE SHOT MODE", "FORWARD MODE", "ARCADE MODE" };
                    // From ARCADE MODE, each Enter advances one mode, so three presses come full
                    // circle back to ARCADE MODE.
                    foreach (string mode in modes)
                    {
                        h.Press(Keys.Enter);
                        Assert.Equal(mode, menu.menuEntries[1].Text);
                        // GameplayScreen reads the mode from a fresh menu.
                        Assert.Equal(mode, new MainMenuScreen().menuEntries[1].Text);
                    }

                    // Arcade mode always starts at level 1: the level entry does nothing.
                    h.Press(Keys.Down);
                    h.Press(Keys.Enter);
                    Assert.Equal(1, h.Screens.levelStart);
                    Assert.Equal("LEVEL 01", menu.menuEntries[2].Text);

                    // One shot mode: the level entry cycles 1 .. 8 and wraps.
                    h.Press(Keys.Up);
                    h.Press(Keys.Enter);
                    h.Press(Keys.Down);
                    h.Press(Keys.Enter);
                    Assert.Equal(2, h.Screens.levelStart);
                    Assert.Equal("LEVEL 02", menu.menuEntries[2].Text);
                    // From level 2, six presses reach 8 and the seventh wraps to 1.
                    for (int i = 0; i < 7; i++)
                        h.Press(Keys.Enter);
                    Assert.Equal(1, h.Screens.levelStart);

                    // Up from the first entry wraps to EXIT; CREDITS opens the credits, Escape
                    // comes back.
                    h.Press(Keys.Up);
                    // From the level entry (2): 1, 0, then wrap to 4. The next Up lands on CREDITS
                    // (3).
                    h.Press(Keys.Up);
                    h.Press(Keys.Up);
                    Assert.Equal(4, Selected(menu));
                    h.Press(Keys.Up);
                    h.Press(Keys.Enter);
                    // StepUntil steps until the condition holds, failing after the given number of
                    // frames with the label as its message.
                    h.StepUntil(() => h.Top is CreditsMenuScreen && h.Top.ScreenState == ScreenState.Active, 60, "credits");
                    h.Press(Keys.Escape);
                    h.StepUntil(() => h.Top == menu && menu.ScreenState == ScreenState.Active, 60, "back to the menu");
                    Assert.Single(h.Screens.GetScreens());

                    // Escape on the main menu moves to EXIT; EXIT asks the game to quit.
                    h.Press(Keys.Escape);
                    Assert.Equal(4, Selected(menu));
                    // The game's private exit flag. It stays false until EXIT is confirmed.
                    Assert.False(GameHarness.Get<bool>(h.Game, "_shouldExit"));
                    h.Press(Keys.Enter);
                    Assert.True(GameHarness.Get<bool>(h.Game, "_shouldExit"));
                }
                finally
                {
                    ResetGameMode();
                }
            }
        }

        [Theory]
        [InlineData(1, "OneShotMode", 3)]   // one shot mode starts at the chosen level
        [InlineData(3, "ArcadeMode", 1)]    // back to arcade: level 1, whatever levelStart says
        public void StartGameLoadsStepByStepThenStartsTheChosenLevel(int modePresses, string mode, int level)
        {
            using (var h = new GameHarness())
            {
                try
                {
                    h.ToMainMenu();
                    // Down and Enter pick ONE SHOT MODE so the level can be changed. Down and two
                    // Enters set level 3. Up returns to the mode entry.
                    h.Press(Keys.Down);
                    h.Press(Keys.Enter);
                    h.Press(Keys.Down);
                    h.Press(Keys.Enter);
                    h.Press(Keys.Enter);
                    h.Press(Keys.Up);
                    // One press gives no extra Enters, so the mode stays ONE SHOT. Three presses
                    // give two more, FORWARD then ARCADE. levelStart stays 3 either way.
                    for (int i = 1; i < modePresses; i++)
                        h.Press(Keys.Enter);
                    // Up selects the first entry, which starts the game.
                    h.Press(Keys.Up);
                    Assert.Equal(3, h.Screens.levelStart);

                    // The loading screen waits for the menu to go, then hands over.
                    h.Press(Keys.Enter);
                    // The loading screen is pushed over a menu that is still transitioning off.
                    Assert.IsType<LoadingScreen>(h.Top);
                    Assert.Contains(h.Screens.GetScreens(), s => s is MainMenuScreen);
                    h.StepUntil(() => h.Top is GameplayScreen, 120, "gameplay screen");
                    var gs = (GameplayScreen)Assert.Single(h.Screens.GetScreens());

                    // One loading step ("Loading NNN%") per drawn frame.
                    Assert.True(GameHarness.Get<bool>(gs, "loadingContent"));
                    // The step counter rises by exactly one per drawn frame, so ten frames add
                    // ten.
                    int step = GameHarness.Get<int>(gs, "loadingContentStep");
                    h.Step(10);
                    Assert.Equal(step + 10, GameHarness.Get<int>(gs, "loadingContentStep"));
                    h.StepUntil(() => !GameHarness.Get<bool>(gs, "loadingContent"), 100, "loaded");

                    // The mode is compared by its enum name.
                    Assert.Equal(mode, GameHarness.Get<object>(gs, "GameMode").ToString());
                    Assert.Equal(level, GameHarness.Get<int>(gs, "currentLevel"));
                    // "LEVEL 0" + level matches only single-digit levels, which the 1 to 8 range
                    // guarantees.
                    Assert.Contains("LEVEL 0" + level, Messages(gs));
                    Assert.Contains("GET READY!", Messages(gs));
                }
                finally
                {
                    ResetGameMode();
                }
            }
        }

        [Fact]
        public void EscapePausesTheGameResumeGoesOnQuitReturnsToTheMenu()
        {
            using (var h = new GameHarness())
            {
                GameplayScreen gs = h.ToGameplay();
                Music music = h.Screens.music;
                // Waits for the opening fade so gameplay runs undisturbed before pausing.
                h.StepUntil(() => !h.Screens.fadeInOutOverall.Active, 300, "fade over");
                Assert.True(music.cue.IsPlaying);

                h.Press(Keys.Escape);
                Assert.IsType<PauseMenuScreen>(h.Top);
                Assert.True(music.paused);
                // The planetoid rotation is unchanged after 30 paused frames, which shows gameplay
                // updates are frozen.
                Vector3 rotation = PlanetoidRotation(gs);
                h.Step(30);
                Assert.Equal(rotation, PlanetoidRotation(gs));

                // RESUME GAME
                h.Press(Keys.Enter);
                h.StepUntil(() => h.Top == gs, 60, "pause menu closed");
                Assert.False(music.paused);
                Assert.True(music.cue.IsPlaying);
                h.Step(5);
                // Five frames after resuming, the rotation has moved again.
                Assert.NotEqual(rotation, PlanetoidRotation(gs));

                // QUIT GAME
                h.Press(Keys.Escape);
                h.Press(Keys.Down);
                h.Press(Keys.Enter);
                h.StepUntil(() => h.Top is MainMenuScreen && h.Top.ScreenState == ScreenState.Active, 120, "main menu");
                Assert.Single(h.Screens.GetScreens());
                // The same Music object is reused and switched back to the menu cue.
                Assert.Equal("Music_Menu", music.cue.Name);
                Assert.True(music.cue.IsPlaying);
            }
        }

        [Fact]
        public void TopScoreIsSavedWhenHigherAndReadBackByTheNextGame()
        {
            string saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string dir = Path.Combine(Path.GetTempPath(), "orbitroid-save-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            try
            {
                using (var h = new GameHarness())
                {
                    // No save file: 0.
                    Assert.Equal(0, h.Screens.topScore);
                    h.ToMainMenu();

                    // 5000 is saved first. 3000 is lower, so the top score stays 5000.
                    foreach (int score in new[] { 5000, 3000 })
                    {
                        h.Screens.AddScreen(new SaveGameMenuScreen(score, 2, 8), PlayerIndex.One);
                        // Gives the save screen time to transition on before Enter is pressed.
                        h.Step(30);
                        Assert.IsType<SaveGameMenuScreen>(h.Top);
                        h.Press(Keys.Enter);
                        h.StepUntil(() => h.Top is MainMenuScreen, 60, "save screen closed");
                        Assert.Equal(5000, h.Screens.topScore);
                    }
                    Assert.True(File.Exists(Path.Combine(dir, "AvatarOrbitroid", "save.xml")));

                    // The next game's screen manager reads it back; the gameplay shows it.
                    Assert.Equal(5000, new ScreenManager(h.Game, h.Game.graphics, h.Screens.AudioObjects).topScore);
                    Assert.Equal(5000, h.ToGameplay().HiScore);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void EndLevelReportPausesTheMusicOverTheGameAndClosesWithOk()
        {
            using (var h = new GameHarness())
            {
                GameplayScreen gs = h.ToGameplay();
                Music music = h.Screens.music;

                var report = new EndLevelReportScreen(12345.6, 500, 3, 1);
                h.Screens.AddScreen(report, PlayerIndex.One);
                h.StepUntil(() => report.ScreenState == ScreenState.Active, 40, "report shown");
                Assert.Same(report, h.Top);
                // The report overlays gameplay without hiding it.
                Assert.NotEqual(ScreenState.Hidden, gs.ScreenState);
                // Both the Music flag and the underlying cue report paused.
                Assert.True(music.paused);
                Assert.True(music.cue.IsPaused);

                h.Press(Keys.Enter);
                h.StepUntil(() => h.Top == gs, 60, "report closed");
                Assert.False(music.paused);
                Assert.True(music.cue.IsPlaying);
            }
        }

        [Fact]
        public void CreditsLoadedAloneSkipANullScreenAndLeadBackToTheMainMenu()
        {
            using (var h = new GameHarness())
            {
                h.ToMainMenu();
                // Stopping the music first shows that the credits start the menu music themselves.
                h.Screens.music.Stop();

                // As after the last level; the null is skipped.
                LoadingScreen.Load(h.Screens, false, null, null, new CreditsMenuScreen());
                h.StepUntil(() => h.Top is CreditsMenuScreen && h.Top.ScreenState == ScreenState.Active, 120, "credits");
                Assert.Single(h.Screens.GetScreens());
                Assert.Equal("Music_Menu", h.Screens.music.cue.Name);
                Assert.True(h.Screens.music.cue.IsPlaying);

                h.Press(Keys.Escape);
                h.StepUntil(() => h.Top is MainMenuScreen && h.Top.ScreenState == ScreenState.Active, 120, "main menu");
                Assert.Single(h.Screens.GetScreens());
            }
        }

        [Fact]
        public void MusicKeepsAPlayingCueSwitchesAfterAFadeAndStopsAfterAFadeOut()
        {
            using (var h = new GameHarness())
            {
                h.ToMainMenu();
                Music music = h.Screens.music;
                Cue menu = music.cue;

                // Every cue the game plays must resolve in the sound bank.
                foreach (string name in new[] { "Music_Orbitroid_01", "Music_Orbitroid_02", "Music_Orbitroid_04",
                    "Music_Orbitroid_Core_01", "Music_Orbitroid_Core_02", "Music_Orbitroid_Boss", "Menu_Move", "Menu_Select" })
                    Assert.NotNull(h.Screens.AudioObjects.soundBank.GetCue(name));

                // Play with another name while a cue is playing keeps the current cue.
                music.Play("Music_Orbitroid_01");
                Assert.Same(menu, music.cue);

                // 0.001 per ms: the fade takes 60 frames, then the new track starts.
                music.StartFadeOutAndPlay(0.001f, "Music_Orbitroid_Boss");
                // Halfway through the 60-frame fade, the old cue is still current and audible.
                h.Step(30);
                Assert.Same(menu, music.cue);
                Assert.True(menu.IsPlaying);
                h.StepUntil(() => music.cue.Name == "Music_Orbitroid_Boss" && music.cue.IsPlaying, 60, "boss track");
                Assert.True(menu.IsStopped);

                // Same rate: not stopped at 30 frames, stopped before 90.
                music.StartFadeOut(0.001f);
                h.Step(30);
                Assert.False(music.Stopped());
                h.StepUntil(() => music.Stopped(), 60, "faded out");

                // FadeOutAndStop fades frame by frame too, before it stops.
                music.Play("Music_Orbitroid_01");
                // The first argument is one frame's milliseconds, so the fade advances per frame
                // as with Update.
                music.FadeOutAndStop((float)GameHarness.FrameMs, 0.001f);
                h.Step(30);
                Assert.True(music.cue.IsPlaying);
                h.StepUntil(() => music.Stopped(), 60, "faded out and stopped");

                // A queued track that starts because the old one ended by itself is not faded out.
                music.Play("Music_Orbitroid_01");
                music.StartFadeOutAndPlay(0.001f, "Music_Orbitroid_02");
                // Ending the cue at once makes the queued track start without a fade. 90 frames
                // leaves ample margin.
                music.cue.Stop(AudioStopOptions.Immediate);
                h.Step(90);
                Assert.Equal("Music_Orbitroid_02", music.cue.Name);
                Assert.True(music.cue.IsPlaying);

                // A fade out with no music played yet ends quietly.
                Music fresh = new Music(h.Screens.AudioObjects);
                Assert.True(fresh.Stopped());
                fresh.StartFadeOut(0.001f);
                for (int i = 0; i < 70; i++)
                    fresh.Update((float)GameHarness.FrameMs);
            }
        }
    }
}
