#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// Base class for screens that contain a menu of options. The user can
    /// move up and down (wrapping around) to select an entry, Enter chooses it
    /// and Escape cancels back out of the screen.
    /// </summary>
    public abstract class MenuScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// The entries of the menu, top to bottom.
        /// </summary>
        public readonly List<MenuEntry> menuEntries = new List<MenuEntry>();

        int selectedEntry = 0;
        string menuTitle;

        /// <summary>
        /// Where the title is centred, as a fraction of the viewport (0..1 on each axis).
        /// </summary>
        protected Vector2 positionTitle;

        /// <summary>
        /// Where the first entry is centred, as a fraction of the viewport (0..1 on each axis).
        /// </summary>
        protected Vector2 positionEntry;

        /// <summary>
        /// Pixels (at 1280 wide) added to positionEntry, e.g. (0, 180) puts the entries 180
        /// pixels below the centre.
        /// </summary>
        protected Vector2 offsetEntry;

        /// <summary>
        /// False hides the title (a subclass that draws its own heading).
        /// </summary>
        protected bool menuTitleVisible;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the list of menu entries, so derived classes can add
        /// or change the menu contents.
        /// </summary>
        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;

            positionTitle = new Vector2(0.5f, 0.25f);
            positionEntry = new Vector2(0.5f, 0.45f);
            offsetEntry = Vector2.Zero;
            menuTitleVisible = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            if (menuEntries.Count == 0)
                return;

            // Move to the previous menu entry?
            if (input.IsMenuUp(ControllingPlayer))
            {
                selectedEntry--;

                if (selectedEntry < 0)
                    selectedEntry = menuEntries.Count - 1;

                PlayCue("Menu_Move");
            }

            // Move to the next menu entry?
            if (input.IsMenuDown(ControllingPlayer))
            {
                selectedEntry++;

                if (selectedEntry >= menuEntries.Count)
                    selectedEntry = 0;

                PlayCue("Menu_Move");
            }

            // Accept or cancel the menu? We pass in our ControllingPlayer, which may
            // either be null (to accept input from any player) or a specific index.
            // If we pass a null controlling player, the InputState helper returns to
            // us which player actually provided the input. We pass that through to
            // OnSelectEntry and OnCancel, so they can tell which player triggered them.
            PlayerIndex playerIndex;

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                PlayCue("Menu_Select");
                OnSelectEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }

        /// <summary>
        /// Handler for when the user has chosen a menu entry.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            menuEntries[entryIndex].OnSelectEntry(playerIndex);
        }

        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }

        /// <summary>
        /// Helper overload makes it easy to use OnCancel as a MenuEntry event handler.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }

        /// <summary>
        /// Index of the highlighted entry; a subclass may move the highlight.
        /// </summary>
        protected int SelectedEntry
        {
            get { return selectedEntry; }
            set { selectedEntry = (int)MathHelper.Clamp(value, 0, Math.Max(menuEntries.Count - 1, 0)); }
        }

        /// <summary>
        /// Plays a menu sound from the sound bank.
        /// </summary>
        protected void PlayCue(string name)
        {
            ScreenManager.AudioObjects.soundBank.PlayCue(name);
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Update each nested MenuEntry object.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntries[i].Update(this, isSelected, gameTime);
            }
        }

        /// <summary>
        /// Draws the menu: the title (unless hidden) and the entries, which slide in
        /// from the left while the screen transitions on and out to the right.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

            // Layout authored at 1280 pixels wide.
            float scale = viewport.Width / 1280.0f;

            Vector2 position = viewportSize * positionEntry + offsetEntry * scale;

            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            if (ScreenState == ScreenState.TransitionOn)
                position.X -= transitionOffset * 256 * scale;
            else
                position.X += transitionOffset * 512 * scale;

            spriteBatch.Begin();

            // Draw each menu entry in turn.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                bool isSelected = IsActive && (i == selectedEntry);

                menuEntry.Draw(this, position, isSelected, gameTime, scale);

                position.Y += menuEntry.GetHeight(this) * scale;
            }

            // Draw the menu title.
            if (menuTitleVisible)
            {
                SpriteFont titleFont = ScreenManager.fontMed;
                Vector2 titlePosition = viewportSize * positionTitle;
                Vector2 titleOrigin = titleFont.MeasureString(menuTitle) / 2;
                Color titleColor = new Color(0, 255, 255) * (TransitionAlpha / 255.0f);
                float titleScale = 1.25f * scale;

                titlePosition.Y -= transitionOffset * 100 * scale;

                spriteBatch.DrawString(titleFont, menuTitle, titlePosition, titleColor, 0,
                                       titleOrigin, titleScale, SpriteEffects.None, 0);
            }

            spriteBatch.End();
        }

        #endregion
    }
}
