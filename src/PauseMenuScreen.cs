#region Using Statements
using Microsoft.Xna.Framework;
#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// The pause menu comes up over the top of the game,
    /// giving the player options to resume or quit.
    /// </summary>
    class PauseMenuScreen : MenuScreen
    {
        #region Fields

        /// <summary>
        /// True if this screen paused the music.
        /// </summary>
        bool musicPaused;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public PauseMenuScreen()
            : base("PAUSED")
        {
            // Flag that there is no need for the game to transition
            // off when the pause menu is on top of it.
            IsPopup = true;

            // Create our menu entries.
            MenuEntry resumeGameMenuEntry = new MenuEntry("RESUME GAME");
            MenuEntry quitGameMenuEntry = new MenuEntry("QUIT GAME");

            // Hook up menu event handlers.
            resumeGameMenuEntry.Selected += OnCancel;
            quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;

            // Add entries to the menu.
            MenuEntries.Add(resumeGameMenuEntry);
            MenuEntries.Add(quitGameMenuEntry);
        }

        /// <summary>
        /// Pauses the music while the menu is up.
        /// </summary>
        public override void LoadContent()
        {
            Music music = ScreenManager.music;

            if (music.paused == false && music.cue != null && music.cue.IsPlaying)
            {
                music.paused = true;
                music.cue.Pause();
                musicPaused = true;
            }
        }

        /// <summary>
        /// Resumes the music (unless it was stopped to quit) and shows the overall fade again.
        /// </summary>
        public override void UnloadContent()
        {
            Music music = ScreenManager.music;

            if (musicPaused && music.paused)
            {
                music.paused = false;
                music.cue.Resume();
            }

            musicPaused = false;

            ScreenManager.fadeInOutOverall.DrawingEnabled = true;
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Quit game: stops the music and goes back to the main menu.
        /// </summary>
        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.music.Stop();

            LoadingScreen.Load(ScreenManager, false, null, new MainMenuScreen());
        }

        #endregion

        #region Draw

        /// <summary>
        /// Darkens the game beneath, then draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            base.Draw(gameTime);
        }

        #endregion
    }
}
