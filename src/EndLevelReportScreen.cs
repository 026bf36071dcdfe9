/*
 * Shows a popup report after a level, with the level number, score, score bonus and number of
 * perfects, and a single OK entry. When its content loads it pauses the shared music cue. It
 * resumes the cue on unload or when OK is chosen. The ScreenManager.music paused flag is the
 * shared state between these steps, so the cue is resumed only if it is marked paused. Draw dims
 * what lies behind, lets the base menu draw its entry, then writes a centred title and two columns
 * (cyan labels, green values) inside a 95% safe area, scaled by viewport width against 1280
 * pixels.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// Screen that display an end level report (scores, detailed scores,....),.
    /// </summary>
    internal class EndLevelReportScreen : MenuScreen
    {
        #region Fields

        float time;

        double levelScore;
        double levelScoreBonus;
        int levelNumPerfects;

        int currentLevel;

        SpriteBatch spriteBatch;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor. Initializes this screen.
        /// </summary>
        public EndLevelReportScreen(double level_score, double level_score_bonus, int level_num_perfects, int current_level)
            : base("END LEVEL REPORT")
        {
            IsPopup = true;

            MenuEntry okMenuEntry = new MenuEntry("OK");
            // The OK entry has two handlers, run in the order they are added: the inherited
            // OnCancel first, then OnCancelEvent, which turns the overall fade drawing back on and
            // resumes the music.
            okMenuEntry.Selected += OnCancel;
            okMenuEntry.Selected += OnCancelEvent;
            MenuEntries.Add(okMenuEntry);

            positionTitle = new Vector2(0.5f, 0.5f);
            positionEntry = new Vector2(0.5f, 0.5f);
            offsetEntry = new Vector2(0, 180);

            // The base title is hidden because Draw writes its own "LEVEL nn REPORT" line in its
            // place.
            menuTitleVisible = false;

            levelScore = level_score;
            levelScoreBonus = level_score_bonus;
            levelNumPerfects = level_num_perfects;

            currentLevel = current_level;
        }

        public override void LoadContent()
        {
            spriteBatch = new SpriteBatch(ScreenManager.GraphicsDevice);

            // The flag is set together with the pause, so UnloadContent and OnCancelEvent resume
            // only a cue that is marked paused, and a cue that is already paused is left alone.
            if (ScreenManager.music.paused == false)
            {
                ScreenManager.music.paused = true;
                ScreenManager.music.cue.Pause();
            }
        }

        public override void UnloadContent()
        {
            // OnCancelEvent clears the flag after resuming, so choosing OK and then unloading
            // resumes the cue once, not twice.
            if (ScreenManager.music.paused == true)
            {
                ScreenManager.music.paused = false;
                ScreenManager.music.cue.Resume();
            }

            // Releases the SpriteBatch created in LoadContent.
            Dispose(true);
        }

        /// <summary>
        /// Dispose of SpriteBatch resources on Dispose().
        /// </summary>
        /// <param name="disposing">True if disposing, false if finalizing.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The field is set to null after disposal, so a second call does nothing.
            if (disposing && spriteBatch != null)
            {
                spriteBatch.Dispose();
                spriteBatch = null;
            }
        }
        #endregion

        #region Handle Input

        /// <summary>
        /// Event handler for when the Cancel menu entry is selected.
        /// </summary>
        void OnCancelEvent(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.fadeInOutOverall.DrawingEnabled = true;

            if (ScreenManager.music.paused == true)
            {
                ScreenManager.music.cue.Resume();
                ScreenManager.music.paused = false;
            }
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the associated menu
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // Integer arithmetic: a full TransitionAlpha of 255 gives 255 * 2 / 3 = 170, so the
            // screens behind stay partly visible.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            base.Draw(gameTime);

            Rectangle safeArea = Utils.GetSafeArea(ScreenManager.GraphicsDevice, 95.0f);

            // Sizes and vertical offsets are laid out for a 1280-wide screen; a 1920-wide viewport
            // gives scale 1.5.
            float scale = ScreenManager.GraphicsDevice.Viewport.Width / 1280.0f;

            Color fontColor;
            Vector2 fontPosition;

            Color fadeColor = new Color(0, 0, 0, TransitionAlpha);


            SpriteFont font;

            font = ScreenManager.fontMed;


            // Game title top center:
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

            String tmp;
            // "D2" pads to two digits, so level 3 gives "LEVEL 03 REPORT".
            tmp = "LEVEL " + currentLevel.ToString("D2") + " REPORT";

            fontPosition.X = safeArea.Center.X;
            fontPosition.Y = safeArea.Top + 220 * scale;

            fontColor = new Color(255, 255, 255, TransitionAlpha);
            // Using half the measured size as the origin centres the title on fontPosition.
            spriteBatch.DrawString(font, tmp, fontPosition, fontColor, 0.0f, font.MeasureString(tmp) / 2, scale, SpriteEffects.None, 0);

            // Menu entries:
            fontColor = new Color(0, 255, 255, TransitionAlpha);
            fontPosition.X = safeArea.Left + 350;
            tmp = "SCORE";
            fontPosition.Y = safeArea.Top + 300 * scale;
            // The origin (0, half height) left-aligns each label and centres it vertically on its
            // row. The rows sit at 300, 360 and 420 scaled pixels below the safe area top.
            spriteBatch.DrawString(font, tmp, fontPosition, fontColor, 0.0f, new Vector2(0, font.MeasureString(tmp).Y / 2), scale, SpriteEffects.None, 0);
            tmp = "SCORE BONUS";
            fontPosition.Y = safeArea.Top + 360 * scale;
            spriteBatch.DrawString(font, tmp, fontPosition, fontColor, 0.0f, new Vector2(0, font.MeasureString(tmp).Y / 2), scale, SpriteEffects.None, 0);
            tmp = "PERFECTS";
            fontPosition.Y = safeArea.Top + 420 * scale;
            spriteBatch.DrawString(font, tmp, fontPosition, fontColor, 0.0f, new Vector2(0, font.MeasureString(tmp).Y / 2), scale, SpriteEffects.None, 0);

            fontColor = new Color(0, 255, 0, TransitionAlpha);
            fontPosition.X = safeArea.Left + 750;
            // "#,0" rounds to a whole number with group separators, e.g. 1234567.4 becomes
            // "1,234,567" under a culture that groups with commas.
            tmp = levelScore.ToString("#,0");
            fontPosition.Y = safeArea.Top + 300 * scale;
            spriteBatch.DrawString(font, tmp, fontPosition, fontColor, 0.0f, new Vector2(0, font.MeasureString(tmp).Y / 2), scale, SpriteEffects.None, 0);
            tmp = levelScoreBonus.ToString("#,0");
            fontPosition.Y = safeArea.Top + 360 * scale;
            spriteBatch.DrawString(font, tmp, fontPosition, fontColor, 0.0f, new Vector2(0, font.MeasureString(tmp).Y / 2), scale, SpriteEffects.None, 0);
            tmp = levelNumPerfects.ToString();
            fontPosition.Y = safeArea.Top + 420 * scale;
            spriteBatch.DrawString(font, tmp, fontPosition, fontColor, 0.0f, new Vector2(0, font.MeasureString(tmp).Y / 2), scale, SpriteEffects.None, 0);            

            spriteBatch.End();
        }

        #endregion
    }
}
