#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// The main menu: start game, game mode, start level, credits, exit. The chosen mode
    /// is kept across instances, so a fresh MainMenuScreen shows it in entry 1 (the
    /// gameplay screen reads it from there).
    /// </summary>
    class MainMenuScreen : MenuScreen
    {
        #region Fields

        /// <summary>
        /// Texts of the game mode entry; GameplayScreen compares against them.
        /// </summary>
        static readonly string[] gameModeTexts = { "ARCADE MODE", "ONE SHOT MODE", "FORWARD MODE" };

        /// <summary>
        /// The chosen game mode (index into gameModeTexts), kept for the session.
        /// </summary>
        static int gameMode = 0;

        const int EntryStartGame = 0;
        const int EntryGameMode = 1;
        const int EntryLevel = 2;
        const int EntryCredits = 3;
        const int EntryExit = 4;

        MenuEntry gameModeMenuEntry;
        MenuEntry levelMenuEntry;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public MainMenuScreen()
            : base("AVATAR ORBITROID")
        {
            // Create our menu entries.
            MenuEntry startGameMenuEntry = new MenuEntry("START GAME");
            gameModeMenuEntry = new MenuEntry(gameModeTexts[gameMode]);
            levelMenuEntry = new MenuEntry(string.Empty);
            MenuEntry creditsMenuEntry = new MenuEntry("CREDITS");
            MenuEntry exitMenuEntry = new MenuEntry("EXIT");

            // Hook up menu event handlers.
            startGameMenuEntry.Selected += StartGameMenuEntrySelected;
            gameModeMenuEntry.Selected += GameModeMenuEntrySelected;
            levelMenuEntry.Selected += LevelMenuEntrySelected;
            creditsMenuEntry.Selected += CreditsMenuEntrySelected;
            exitMenuEntry.Selected += ExitMenuEntrySelected;

            // Add entries to the menu (the order is read by GameplayScreen).
            MenuEntries.Add(startGameMenuEntry);
            MenuEntries.Add(gameModeMenuEntry);
            MenuEntries.Add(levelMenuEntry);
            MenuEntries.Add(creditsMenuEntry);
            MenuEntries.Add(exitMenuEntry);
        }

        /// <summary>
        /// Shows the start level and starts the menu music.
        /// </summary>
        public override void LoadContent()
        {
            SetLevelText();

            Music music = ScreenManager.music;

            if (music.active)
            {
                if (music.Stopped())
                    music.Play("Music_Menu");
                else if (music.cue.Name != "Music_Menu")
                    music.StartFadeOutAndPlay(0.001f, "Music_Menu");
            }
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Left and Right also change the game mode and the start level.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            base.HandleInput(input, gameTime);

            PlayerIndex playerIndex;
            int direction = 0;

            if (input.IsNewKeyPress(Keys.Left, ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Buttons.DPadLeft, ControllingPlayer, out playerIndex))
                direction = -1;
            else if (input.IsNewKeyPress(Keys.Right, ControllingPlayer, out playerIndex) ||
                     input.IsNewButtonPress(Buttons.DPadRight, ControllingPlayer, out playerIndex))
                direction = 1;

            if (direction == 0)
                return;

            if (SelectedEntry == EntryGameMode)
                ChangeGameMode(direction);
            else if (SelectedEntry == EntryLevel)
                ChangeLevel(direction);
            else
                return;

            PlayCue("Menu_Move");
        }

        /// <summary>
        /// Start game: the loading screen hands over to the gameplay screen.
        /// </summary>
        void StartGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.playerIndex = e.PlayerIndex;

            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen());
        }

        /// <summary>
        /// Cycles ARCADE MODE / ONE SHOT MODE / FORWARD MODE.
        /// </summary>
        void GameModeMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ChangeGameMode(1);
        }

        /// <summary>
        /// Cycles the start level 1 .. GameplayScreen.MaxLevels (one-shot and forward modes).
        /// </summary>
        void LevelMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ChangeLevel(1);
        }

        /// <summary>
        /// Shows the credits over the menu.
        /// </summary>
        void CreditsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new CreditsMenuScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// Exits the game.
        /// </summary>
        void ExitMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.Game.Exit();
        }

        /// <summary>
        /// Cancel moves the highlight to EXIT; selecting it quits.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            if (SelectedEntry != EntryExit)
            {
                SelectedEntry = EntryExit;
                PlayCue("Menu_Move");
            }
        }

        #endregion

        #region Entries

        void ChangeGameMode(int direction)
        {
            gameMode = (gameMode + direction + gameModeTexts.Length) % gameModeTexts.Length;
            gameModeMenuEntry.Text = gameModeTexts[gameMode];
            SetLevelText();
        }

        void ChangeLevel(int direction)
        {
            // Arcade mode always starts from level 1.
            if (gameMode == 0)
                return;

            ScreenManager.levelStart = (ScreenManager.levelStart - 1 + direction + GameplayScreen.MaxLevels) % GameplayScreen.MaxLevels + 1;
            SetLevelText();
        }

        /// <summary>
        /// "LEVEL NN": the start level, always 01 in arcade mode.
        /// </summary>
        void SetLevelText()
        {
            int level = (gameMode == 0) ? 1 : MathHelper.Clamp(ScreenManager.levelStart, 1, GameplayScreen.MaxLevels);

            levelMenuEntry.Text = "LEVEL " + level.ToString("D2");
        }

        #endregion
    }
}
