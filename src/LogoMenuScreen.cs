#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// The first screen: shows the logo for a while (or until a key or button is
    /// pressed), then opens the main menu and leaves.
    /// </summary>
    class LogoMenuScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// How long the logo stays once it has faded in.
        /// </summary>
        static readonly TimeSpan LogoDuration = TimeSpan.FromSeconds(2.5);

        ContentManager content;
        Texture2D texLogo;

        TimeSpan timer;
        bool done;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public LogoMenuScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Loads the logo.
        /// </summary>
        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            texLogo = content.Load<Texture2D>("Textures/logo");

            timer = TimeSpan.Zero;
            done = false;
        }

        /// <summary>
        /// Unloads the logo.
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
        }

        #endregion

        #region Update, Input and Draw

        /// <summary>
        /// Counts the time the logo has been shown.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (ScreenState == ScreenState.Active)
            {
                timer += gameTime.ElapsedGameTime;

                if (timer >= LogoDuration)
                    GoToMainMenu();
            }
        }

        /// <summary>
        /// Any newly pressed key or pad button skips the logo.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            for (int i = 0; i < InputState.MaxInputs; i++)
            {
                foreach (Keys key in input.CurrentKeyboardStates[i].GetPressedKeys())
                {
                    if (input.LastKeyboardStates[i].IsKeyUp(key))
                    {
                        GoToMainMenu();
                        return;
                    }
                }

                GamePadState pad = input.CurrentGamePadStates[i];
                GamePadState lastPad = input.LastGamePadStates[i];

                if ((pad.IsButtonDown(Buttons.A) && lastPad.IsButtonUp(Buttons.A)) ||
                    (pad.IsButtonDown(Buttons.B) && lastPad.IsButtonUp(Buttons.B)) ||
                    (pad.IsButtonDown(Buttons.Start) && lastPad.IsButtonUp(Buttons.Start)) ||
                    (pad.IsButtonDown(Buttons.Back) && lastPad.IsButtonUp(Buttons.Back)))
                {
                    GoToMainMenu();
                    return;
                }
            }
        }

        /// <summary>
        /// Opens the main menu (once) and lets the logo fade out.
        /// </summary>
        void GoToMainMenu()
        {
            if (done)
                return;

            done = true;
            ScreenManager.AddScreen(new MainMenuScreen(), ControllingPlayer);
            ExitScreen();
        }

        /// <summary>
        /// Draws the logo centred, scaled down to fit the viewport if it is larger.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            float scale = Math.Min(1.0f, Math.Min((float)viewport.Width / texLogo.Width,
                                                  (float)viewport.Height / texLogo.Height));

            Vector2 center = new Vector2(viewport.Width, viewport.Height) / 2;
            Vector2 origin = new Vector2(texLogo.Width, texLogo.Height) / 2;

            spriteBatch.Begin();
            spriteBatch.Draw(texLogo, center, null, Color.White * (TransitionAlpha / 255.0f), 0,
                             origin, scale, SpriteEffects.None, 0);
            spriteBatch.End();
        }

        #endregion
    }
}
