#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// A pop-up text: centred on the screen point of a world position (the translation of the
    /// world matrix given; the screen centre for Matrix.Identity) plus an offset in pixels, shown
    /// for a time, optionally blinking, with a black drop shadow. Its clock runs in Draw; once the
    /// time is up it is no longer active and draws nothing.
    /// </summary>
    public class Message
    {
        #region Fields
        /// <summary>Colour of the text; white unless set.</summary>
        public Color Color = Color.White;
        /// <summary>True until the duration has passed.</summary>
        public bool active = true;

        GraphicsDevice graphicsDevice;
        string text;
        double duration_ms;
        double blink_ms;
        double elapsed_ms;
        SpriteFont font;
        Vector2 offset;
        Matrix world;
        bool screenCentre;
        #endregion

        #region Construction
        /// <summary>
        /// A message shown for <paramref name="duration_ms"/> milliseconds without blinking.
        /// </summary>
        public Message(GraphicsDevice device, string text, double duration_ms, SpriteFont font, Vector2 offset, Matrix world)
            : this(device, text, duration_ms, 0.0, font, offset, world)
        {
        }

        /// <summary>
        /// A message shown for <paramref name="duration_ms"/> milliseconds that is shown and
        /// hidden in turn every <paramref name="blink_ms"/> milliseconds (no blinking for 0).
        /// </summary>
        public Message(GraphicsDevice device, string text, double duration_ms, double blink_ms, SpriteFont font, Vector2 offset, Matrix world)
        {
            graphicsDevice = device;
            this.text = text ?? string.Empty;
            this.duration_ms = duration_ms;
            this.blink_ms = blink_ms;
            this.font = font;
            this.offset = offset;
            this.world = world;
            screenCentre = world == Matrix.Identity;
        }
        #endregion

        #region Draw
        /// <summary>
        /// Advances the message's clock and draws it with the sprite batch (between its own Begin
        /// and End), projecting its world position with the view and projection given.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Matrix view, Matrix projection, GameTime gameTime)
        {
            if (!active)
                return;

            elapsed_ms += gameTime.ElapsedGameTime.TotalMilliseconds;
            if (elapsed_ms >= duration_ms)
            {
                active = false;
                return;
            }

            // Shown during the even blink periods, hidden during the odd ones.
            if (blink_ms > 0.0 && ((long)(elapsed_ms / blink_ms) % 2) == 1)
                return;

            Viewport viewport = graphicsDevice.Viewport;
            Vector2 position;
            if (screenCentre)
                position = new Vector2(viewport.X + viewport.Width * 0.5f, viewport.Y + viewport.Height * 0.5f);
            else
            {
                Vector3 projected = viewport.Project(Vector3.Zero, projection, view, world);
                // Behind the camera (or past the far plane): nothing to show this frame.
                if (projected.Z < 0f || projected.Z > 1f)
                    return;
                position = new Vector2(projected.X, projected.Y);
            }
            position += offset;

            Vector2 origin = font.MeasureString(text) / 2f;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            spriteBatch.DrawString(font, text, position + Vector2.One, new Color(0, 0, 0, (int)Color.A), 0f, origin, 1f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, position, Color, 0f, origin, 1f, SpriteEffects.None, 0f);
            spriteBatch.End();
        }
        #endregion
    }
}
