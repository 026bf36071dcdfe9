using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AvatarOrbitroid.Tests
{
    /// <summary>
    /// Runs the real game and steps it frame by frame with a fixed frame time, as Game.Tick does:
    /// the framework's events first (FrameworkDispatcher hands the sounds that ended back to
    /// MonoGame's pool), then every game component is updated, then the screens are drawn (the
    /// particles and the bloom only when asked: a software renderer draws them slowly). Keys are
    /// pressed through MonoGame's own keyboard list.
    /// </summary>
    sealed class GameHarness : IDisposable
    {
        public const double FrameMs = 1000.0 / 60.0;

        public readonly GameStateManagementGame Game;
        public readonly ScreenManager Screens;
        TimeSpan total;
        public bool DrawAll;

        /// <summary>The keys down, as the platform sets them for Keyboard.GetState.</summary>
        readonly List<Keys> keyboard;

        /// <summary>
        /// One game serves every test of the run: MonoGame allows one Game per process at a time,
        /// and disposing one can hang in Mesa's software renderer. Each test starts it again as
        /// the program starts: the logo screen alone, the start level and top score read anew.
        /// </summary>
        static GameStateManagementGame shared;

        public GameHarness()
        {
            bool first = shared == null;
            if (first)
            {
                shared = new GameStateManagementGame();
                shared.RunOneFrame();
            }
            Game = shared;
            keyboard = (List<Keys>)typeof(Keyboard)
                .GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            keyboard.Clear();
            Screens = Game.Components.OfType<ScreenManager>().Single();
            if (!first)
            {
                Set(Game, "_shouldExit", false);
                Screens.music.Stop();
                Screens.music = new Music(Screens.AudioObjects);
                foreach (string category in new[] { "Default", "Music" })
                {
                    Screens.AudioObjects.audioEngine.GetCategory(category).Stop(AudioStopOptions.Immediate);
                    Screens.AudioObjects.audioEngine.GetCategory(category).SetVolume(1.0f);
                }
                Screens.playerIndex = PlayerIndex.One;
                Screens.levelStart = 1;
                Screens.topScore = SaveGameMenuScreen.LoadTopScore();
                Screens.fadeInOutOverall = new FadeInOut(Game.Content, Game.GraphicsDevice);
                Screens.AddScreen(new LogoMenuScreen(), null);
            }
        }

        public GameScreen Top { get { return Screens.GetScreens().Last(); } }

        public void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                TimeSpan elapsed = TimeSpan.FromMilliseconds(FrameMs);
                total += elapsed;
                GameTime gameTime = new GameTime(total, elapsed);
                FrameworkDispatcher.Update();
                foreach (IUpdateable component in Game.Components.OfType<IUpdateable>().OrderBy(c => c.UpdateOrder).ToList())
                    if (component.Enabled) component.Update(gameTime);
                Game.GraphicsDevice.Clear(Color.Black);
                foreach (IDrawable component in Game.Components.OfType<IDrawable>().OrderBy(c => c.DrawOrder).ToList())
                    if (component.Visible && (DrawAll || component == Screens)) component.Draw(gameTime);
            }
        }

        /// <summary>Steps until the condition holds; fails after the given frames.</summary>
        public void StepUntil(Func<bool> condition, int maxFrames, string what)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                Step();
            Assert.True(condition(), "not reached: " + what);
        }

        public void Hold(Keys key) { if (!keyboard.Contains(key)) keyboard.Add(key); }
        public void Release(Keys key) { keyboard.Remove(key); }

        /// <summary>Presses and releases a key, a few frames each.</summary>
        public void Press(Keys key)
        {
            Hold(key);
            Step(3);
            Release(key);
            Step(3);
        }

        /// <summary>From the start: the logo, then the main menu.</summary>
        public MainMenuScreen ToMainMenu()
        {
            StepUntil(() => Top is MainMenuScreen && Top.ScreenState == ScreenState.Active, 600, "main menu");
            return (MainMenuScreen)Top;
        }

        /// <summary>Starts a game from the main menu and steps until the level plays.</summary>
        public GameplayScreen ToGameplay()
        {
            ToMainMenu();
            Press(Keys.Enter);
            StepUntil(() => Top is GameplayScreen && !Get<bool>(Top, "loadingContent"), 1200, "gameplay loaded");
            return (GameplayScreen)Top;
        }

        /// <summary>
        /// Switches off, for a test of something else, what the game's randomness would bring in
        /// its way: the UFOs' fire and their shots in flight, the satellites, and the flocks,
        /// whose random circles could cross the player's line of fire: they fly out beyond the
        /// player's orbit and the giga bomb's reach.
        /// </summary>
        public static void Quiet(GameplayScreen gs)
        {
            foreach (object sat in Get<Array>(gs, "satelliteData")) Get<BaseModel>(sat, "baseModel").Active = false;
            foreach (Ufos flock in Get<Ufos[]>(gs, "UfosFlockEnemy"))
            {
                flock.WeaponEquipmentFire = false;
                foreach (object shot in Get<Array>(flock, "shots")) Get<BaseModel>(shot, "model").Active = false;
                flock.OrbitRay = 5000f;
                Set(flock, "orbitCurrent", 5000f);
            }
        }

        /// <summary>
        /// Stops a flock on stage with all its UFOs at one point of the line from the planetoid
        /// to the given point, on the given orbit (or its own): the player's shots (fired at the
        /// planetoid centre) meet them.
        /// </summary>
        public static void Freeze(Ufos flock, Vector3 toward, float orbit = 0f)
        {
            Vector3 d = Vector3.Normalize(toward);
            flock.IntervalFactorBetweenUfo = 0f;
            if (orbit > 0f) { flock.OrbitRay = orbit; Set(flock, "orbitCurrent", orbit); }
            Set(flock, "angularVelocity", Vector2.Zero);
            Set(flock, "angleOrbit", MathHelper.ToDegrees((float)Math.Acos(d.Y)));
            Set(flock, "anglePlane", MathHelper.ToDegrees((float)Math.Atan2(d.X, d.Z)));
        }

        public static T Get<T>(object target, string field)
        {
            return (T)Field(target, field).GetValue(target);
        }

        public static void Set(object target, string field, object value)
        {
            Field(target, field).SetValue(target, value);
        }

        static FieldInfo Field(object target, string field)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) return f;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>Removes every screen, as leaving the game would (unloading their content).</summary>
        public void Dispose()
        {
            keyboard.Clear();
            foreach (GameScreen screen in Screens.GetScreens())
                Screens.RemoveScreen(screen);
        }
    }
}
