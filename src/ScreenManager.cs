#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// The screen manager is a component which manages one or more GameScreen
    /// instances. It maintains a stack of screens, calls their Update and Draw
    /// methods at the appropriate times, and automatically routes input to the
    /// topmost active screen. It also holds what the screens share: fonts, a
    /// SpriteBatch, the audio objects and the music, the overall fade, the player,
    /// the start level and the top score.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        #region Fields

        List<GameScreen> screens = new List<GameScreen>();
        List<GameScreen> screensToUpdate = new List<GameScreen>();

        InputState input = new InputState();

        SpriteBatch spriteBatch;
        SpriteFont font;
        Texture2D blankTexture;

        bool isInitialized;

        AudioObjects audioObjects;

        /// <summary>
        /// Medium font (Fonts/Digitall), shared by the screens.
        /// </summary>
        public SpriteFont fontMed;

        /// <summary>
        /// The music player; updated every frame.
        /// </summary>
        public Music music;

        /// <summary>
        /// General purpose fade in / out, drawn over the topmost covering screen (under
        /// popups) while DrawingEnabled is set. The gameplay screen replaces it with its own.
        /// </summary>
        public FadeInOut fadeInOutOverall;

        /// <summary>
        /// The player who started the game.
        /// </summary>
        public PlayerIndex playerIndex;

        /// <summary>
        /// Start level of the one-shot and forward modes (1 .. 8).
        /// </summary>
        public int levelStart;

        /// <summary>
        /// Highest saved score; read from the save file at start, raised by SaveGameMenuScreen.
        /// </summary>
        public int topScore;

        #endregion

        #region Properties

        /// <summary>
        /// A default SpriteBatch shared by all the screens. This saves
        /// each screen having to bother creating their own local instance.
        /// </summary>
        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        /// <summary>
        /// The menu font (Fonts/MenuFont) shared by all the screens.
        /// </summary>
        public SpriteFont Font
        {
            get { return font; }
        }

        /// <summary>
        /// The XACT objects (engine, wave bank, sound bank).
        /// </summary>
        public AudioObjects AudioObjects
        {
            get { return audioObjects; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Constructs a new screen manager component. The graphics device manager is the
        /// game's; the device itself is read through GraphicsDevice.
        /// </summary>
        public ScreenManager(Game game, GraphicsDeviceManager graphics, AudioObjects audio)
            : base(game)
        {
            audioObjects = audio;

            music = new Music(audio);

            playerIndex = PlayerIndex.One;
            levelStart = 1;
            topScore = SaveGameMenuScreen.LoadTopScore();
        }

        /// <summary>
        /// Initializes the screen manager component.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            isInitialized = true;
        }

        /// <summary>
        /// Load your graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            // Load content belonging to the screen manager.
            ContentManager content = Game.Content;

            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = content.Load<SpriteFont>("Fonts/MenuFont");
            fontMed = content.Load<SpriteFont>("Fonts/Digitall");
            blankTexture = content.Load<Texture2D>("Textures/blank");

            fadeInOutOverall = new FadeInOut(content, GraphicsDevice);

            // Tell each of the screens to load their content.
            foreach (GameScreen screen in screens)
            {
                screen.LoadContent();
            }
        }

        /// <summary>
        /// Unload your graphics content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Tell each of the screens to unload their content.
            foreach (GameScreen screen in screens)
            {
                screen.UnloadContent();
                screen.Release();
            }
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Allows each screen to run logic; updates the audio engine and the music first.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            audioObjects.audioEngine.Update();
            music.Update((float)gameTime.ElapsedGameTime.TotalMilliseconds);

            // Read the keyboard and gamepad.
            input.Update();

            // Make a copy of the master screen list, to avoid confusion if
            // the process of updating one screen adds or removes others.
            screensToUpdate.Clear();

            foreach (GameScreen screen in screens)
                screensToUpdate.Add(screen);

            bool otherScreenHasFocus = !Game.IsActive;
            bool coveredByOtherScreen = false;

            // Loop as long as there are screens waiting to be updated.
            while (screensToUpdate.Count > 0)
            {
                // Pop the topmost screen off the waiting list.
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];

                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                // Update the screen.
                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                if (screen.ScreenState == ScreenState.TransitionOn ||
                    screen.ScreenState == ScreenState.Active)
                {
                    // If this is the first active screen we came across,
                    // give it a chance to handle input.
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input, gameTime);

                        otherScreenHasFocus = true;
                    }

                    // If this is an active non-popup, inform any subsequent
                    // screens that they are covered by it.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
        }

        /// <summary>
        /// Tells each screen to draw itself, bottom to top; the overall fade goes over
        /// the topmost covering screen, so popups stay readable above it.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            int topCovering = -1;

            for (int i = 0; i < screens.Count; i++)
            {
                if (screens[i].ScreenState != ScreenState.Hidden && !screens[i].IsPopup)
                    topCovering = i;
            }

            if (topCovering < 0)
                DrawFadeOverall();

            for (int i = 0; i < screens.Count; i++)
            {
                GameScreen screen = screens[i];

                if (screen.ScreenState != ScreenState.Hidden)
                    screen.Draw(gameTime);

                if (i == topCovering)
                    DrawFadeOverall();
            }
        }

        /// <summary>
        /// Draws the overall fade, if any.
        /// </summary>
        void DrawFadeOverall()
        {
            if (fadeInOutOverall != null)
                fadeInOutOverall.Draw(spriteBatch);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a new screen to the screen manager.
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.IsExiting = false;

            // If we have a graphics device, tell the screen to load content.
            if (isInitialized)
            {
                screen.LoadContent();
            }

            screens.Add(screen);
        }

        /// <summary>
        /// Removes a screen from the screen manager. You should normally
        /// use GameScreen.ExitScreen instead of calling this directly, so
        /// the screen can gradually transition off rather than just being
        /// instantly removed.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            // If we have a graphics device, tell the screen to unload content.
            if (isInitialized)
            {
                screen.UnloadContent();
                screen.Release();
            }

            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }

        /// <summary>
        /// Expose an array holding all the screens. We return a copy rather
        /// than the real master list, because screens should only ever be added
        /// or removed using the AddScreen and RemoveScreen methods.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }

        /// <summary>
        /// Helper draws a translucent black fullscreen sprite, used for fading
        /// screens in and out, and for darkening the background behind popups.
        /// </summary>
        /// <param name="alpha">0 (nothing) .. 255 (black).</param>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin();

            spriteBatch.Draw(blankTexture,
                             new Rectangle(0, 0, viewport.Width, viewport.Height),
                             Color.Black * (MathHelper.Clamp(alpha, 0, 255) / 255.0f));

            spriteBatch.End();
        }

        #endregion
    }
}
