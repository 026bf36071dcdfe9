// The XNA bloom post-process (bright-pass, two blur passes and a combine, each a custom pixel
// shader) can't be built here: MonoGame's effect compiler needs a Windows shader compiler. This
// component keeps the bloom's interface and does what MonoGame's built-in pieces allow without
// redirecting the scene: the frame is left as drawn (a pass-through), and the dynamic bloom that
// StartDynamic starts (the giga bomb's flash) is drawn as a full-screen additive white flash whose
// strength follows the ramp.
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace BloomPostprocess
{
    /// <summary>
    /// The bloom component: Settings (a BloomSettings preset) and a dynamic ramp of the bloom
    /// intensity that brightens the whole screen for a while (see the note at the top of the file).
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        #region Fields
        /// <summary>
        /// Step of the dynamic ramp: 0 idle, 1 rising, 2 holding, 3 falling. It goes back to 0
        /// when the ramp ends.
        /// </summary>
        public int dynamicState;

        BloomSettings settings = BloomSettings.PresetSettings[0];

        /// <summary>Intensity at which the flash covers the screen with full white.</summary>
        const float fullFlashIntensity = 10f;

        float dynamicPeak;
        float dynamicSpeedIn;
        float dynamicHoldMs;
        float dynamicSpeedOut;
        /// <summary>Position on the ramp, 0 (settings' intensity) to 1 (peak).</summary>
        float dynamicLevel;

        SpriteBatch spriteBatch;
        Texture2D white;
        #endregion

        #region Properties
        public BloomSettings Settings
        {
            get { return settings; }
            set { settings = value ?? BloomSettings.PresetSettings[0]; }
        }
        #endregion

        #region Construction
        public BloomComponent(Game game)
            : base(game)
        {
        }
        #endregion

        #region Dynamic bloom
        /// <summary>
        /// Starts a timed ramp of the bloom intensity from the settings' value up to
        /// <paramref name="peak_intensity"/> at <paramref name="speed_in"/> of the way per
        /// millisecond, held for <paramref name="hold_ms"/> milliseconds, then back down at
        /// <paramref name="speed_out"/> per millisecond; dynamicState is 0 again at the end. While a
        /// ramp runs, a new one starts over only when <paramref name="restart"/> is set.
        /// </summary>
        public void StartDynamic(float peak_intensity, float speed_in, float hold_ms, float speed_out, bool restart)
        {
            if (dynamicState != 0 && !restart)
                return;

            dynamicPeak = peak_intensity;
            dynamicSpeedIn = speed_in;
            dynamicHoldMs = hold_ms;
            dynamicSpeedOut = speed_out;
            dynamicLevel = 0f;
            dynamicState = 1;
        }

        /// <summary>
        /// Steps the dynamic ramp by the elapsed milliseconds.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            switch (dynamicState)
            {
                case 1:
                    dynamicLevel += ms * dynamicSpeedIn;
                    if (dynamicSpeedIn <= 0f || dynamicLevel >= 1f)
                    {
                        dynamicLevel = 1f;
                        dynamicState = 2;
                    }
                    break;
                case 2:
                    dynamicHoldMs -= ms;
                    if (dynamicHoldMs <= 0f)
                        dynamicState = 3;
                    break;
                case 3:
                    dynamicLevel -= ms * dynamicSpeedOut;
                    if (dynamicSpeedOut <= 0f || dynamicLevel <= 0f)
                    {
                        dynamicLevel = 0f;
                        dynamicState = 0;
                    }
                    break;
            }

            base.Update(gameTime);
        }
        #endregion

        #region Draw
        /// <summary>
        /// Draws the flash of a running ramp over the frame: white, added with the strength the
        /// ramp has reached above the settings' intensity (full white at 10).
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (dynamicState != 0 && dynamicLevel > 0f)
            {
                float intensity = MathHelper.Lerp(settings.BloomIntensity, dynamicPeak, dynamicLevel);
                float strength = MathHelper.Clamp((intensity - settings.BloomIntensity) / fullFlashIntensity, 0f, 1f);

                if (strength > 0f)
                {
                    if (spriteBatch == null)
                    {
                        spriteBatch = new SpriteBatch(GraphicsDevice);
                        white = new Texture2D(GraphicsDevice, 1, 1);
                        white.SetData(new[] { Color.White });
                    }

                    Viewport viewport = GraphicsDevice.Viewport;
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                    spriteBatch.Draw(white, new Rectangle(viewport.X, viewport.Y, viewport.Width, viewport.Height),
                                     new Color(new Vector4(1f, 1f, 1f, strength)));
                    spriteBatch.End();
                }
            }

            base.Draw(gameTime);
        }
        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (spriteBatch != null) { spriteBatch.Dispose(); spriteBatch = null; }
                if (white != null) { white.Dispose(); white = null; }
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
