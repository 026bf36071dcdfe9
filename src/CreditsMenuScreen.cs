#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// The credits: a few lines of text and a BACK entry. Opened from the main menu it
    /// simply closes; opened at the end of the game (alone) it goes back to the main menu.
    /// </summary>
    class CreditsMenuScreen : MenuScreen
    {
        #region Fields

        static readonly string[] creditsLines =
        {
            "AVATAR ORBITROID",
            "",
            "A 3D ARCADE SHOOTER",
            "WRITTEN FOR XNA GAME STUDIO 3.1",
            "RUNNING ON MONOGAME",
            "",
            "THANKS FOR PLAYING!",
        };

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public CreditsMenuScreen()
            : base("CREDITS")
        {
            MenuEntry backMenuEntry = new MenuEntry("BACK");
            backMenuEntry.Selected += OnCancel;
            MenuEntries.Add(backMenuEntry);

            positionTitle = new Vector2(0.5f, 0.15f);
            positionEntry = new Vector2(0.5f, 0.8f);
        }

        /// <summary>
        /// Plays the menu music if nothing is playing (at the end of the game).
        /// </summary>
        public override void LoadContent()
        {
            if (ScreenManager.music.active && ScreenManager.music.Stopped())
                ScreenManager.music.Play("Music_Menu");
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Leaves the credits: back to the screen beneath, or to a new main menu when
        /// there is none.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            foreach (GameScreen screen in ScreenManager.GetScreens())
            {
                if (screen != this && !screen.IsExiting)
                {
                    ExitScreen();
                    return;
                }
            }

            LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new MainMenuScreen());
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the credits text, then the title and the entry.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            float scale = viewport.Width / 1280.0f;
            Color color = Color.White * (TransitionAlpha / 255.0f);

            Vector2 position = new Vector2(viewport.Width / 2, viewport.Height * 0.3f);

            spriteBatch.Begin();
            foreach (string line in creditsLines)
            {
                Vector2 origin = new Vector2(font.MeasureString(line).X / 2, 0);
                spriteBatch.DrawString(font, line, position, color, 0, origin, scale, SpriteEffects.None, 0);
                position.Y += font.LineSpacing * scale;
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }

        #endregion
    }
}
