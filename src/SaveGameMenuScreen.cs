#region Using Statements
using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// Shown after the end level report: saves the score when it beats the top score
    /// (file save.xml in the user's application data folder, AvatarOrbitroid), shows the
    /// result, and closes with its OK entry.
    /// </summary>
    class SaveGameMenuScreen : MenuScreen
    {
        #region Fields

        int score;
        int level;
        int levels;

        bool newTopScore;
        bool saveFailed;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="score">The player's score.</param>
        /// <param name="level">The level just completed.</param>
        /// <param name="levels">The number of levels of the game.</param>
        public SaveGameMenuScreen(int score, int level, int levels)
            : base("SAVE GAME")
        {
            IsPopup = true;

            this.score = score;
            this.level = level;
            this.levels = levels;

            MenuEntry okMenuEntry = new MenuEntry("OK");
            okMenuEntry.Selected += OnCancel;
            MenuEntries.Add(okMenuEntry);

            positionTitle = new Vector2(0.5f, 0.3f);
            positionEntry = new Vector2(0.5f, 0.5f);
            offsetEntry = new Vector2(0, 120);
        }

        /// <summary>
        /// Saves the score if it is the new top score.
        /// </summary>
        public override void LoadContent()
        {
            int stored = LoadTopScore();

            if (score > stored)
            {
                newTopScore = true;

                try
                {
                    Save(score, level);
                }
                catch (Exception exception)
                {
                    if (!(exception is IOException || exception is UnauthorizedAccessException))
                        throw;

                    saveFailed = true;
                }
            }

            if (score > ScreenManager.topScore)
                ScreenManager.topScore = score;
        }

        #endregion

        #region Save file

        /// <summary>
        /// The save file: ApplicationData/AvatarOrbitroid/save.xml. DoNotVerify: a folder that
        /// does not exist yet is still named (Save creates it) instead of "" (a relative path).
        /// </summary>
        static string SaveFilePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
                                                              Environment.SpecialFolderOption.DoNotVerify),
                                    "AvatarOrbitroid", "save.xml");
            }
        }

        /// <summary>
        /// Reads the top score from the save file; 0 if there is none (or it can't be read).
        /// </summary>
        public static int LoadTopScore()
        {
            try
            {
                if (!File.Exists(SaveFilePath))
                    return 0;

                XElement topScore = XDocument.Load(SaveFilePath).Root.Element("topScore");

                int value;
                if (topScore != null && int.TryParse(topScore.Value, out value) && value > 0)
                    return value;
            }
            catch (Exception exception)
            {
                if (!(exception is IOException || exception is UnauthorizedAccessException ||
                      exception is System.Xml.XmlException))
                    throw;
            }

            return 0;
        }

        /// <summary>
        /// Writes the top score and the level it was reached at.
        /// </summary>
        static void Save(int top_score, int top_level)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SaveFilePath));

            new XDocument(
                new XElement("save",
                    new XElement("topScore", top_score),
                    new XElement("level", top_level))).Save(SaveFilePath);
        }

        #endregion

        #region Draw

        /// <summary>
        /// Darkens the screen beneath, draws the menu and the saved result.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            base.Draw(gameTime);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.fontMed;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            float scale = viewport.Width / 1280.0f;
            float alpha = TransitionAlpha / 255.0f;

            string[] lines =
            {
                "LEVEL " + level.ToString("D2") + " OF " + levels.ToString("D2") + " COMPLETED",
                "SCORE " + score.ToString("#,0"),
                saveFailed ? "THE SCORE COULD NOT BE SAVED"
                    : newTopScore ? "NEW TOP SCORE SAVED!"
                    : "TOP SCORE " + ScreenManager.topScore.ToString("#,0"),
            };
            Color[] colors = { Color.White, new Color(0, 255, 0), Color.Yellow };

            Vector2 position = new Vector2(viewport.Width / 2, viewport.Height * 0.4f);

            spriteBatch.Begin();
            for (int i = 0; i < lines.Length; i++)
            {
                spriteBatch.DrawString(font, lines[i], position, colors[i] * alpha, 0,
                                       font.MeasureString(lines[i]) / 2, scale, SpriteEffects.None, 0);
                position.Y += font.LineSpacing * scale * 1.2f;
            }
            spriteBatch.End();
        }

        #endregion
    }
}
