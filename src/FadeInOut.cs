#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// Direction of a fade: In uncovers the screen, Out covers it with the colour.
    /// </summary>
    public enum eFadeType
    {
        In,
        Out,
    }

    /// <summary>
    /// A full-screen fade to or from a colour. Out goes from clear to the colour and
    /// holds it when done; In goes from the colour to clear.
    /// </summary>
    public class FadeInOut
    {
        #region Fields

        Texture2D texture;
        GraphicsDevice graphicsDevice;

        eFadeType fadeType;
        float speed;
        float alpha;
        Color color;
        bool active;

        #endregion

        #region Properties

        /// <summary>
        /// True while a fade runs.
        /// </summary>
        public bool Active
        {
            get { return active; }
        }

        /// <summary>
        /// False hides the fade (it keeps running); the pause menu hides it.
        /// </summary>
        public bool DrawingEnabled { get; set; }

        #endregion

        #region Initialization

        /// <summary>
        /// Creates an idle fade; the blank texture comes from the given content manager.
        /// </summary>
        public FadeInOut(ContentManager content, GraphicsDevice graphics_device)
        {
            texture = content.Load<Texture2D>("Textures/blank");
            graphicsDevice = graphics_device;

            fadeType = eFadeType.In;
            speed = 0.0f;
            alpha = 0.0f;
            color = Color.Black;
            active = false;

            DrawingEnabled = true;
        }

        #endregion

        #region Fade

        /// <summary>
        /// Starts a fade.
        /// </summary>
        /// <param name="type">In: from the colour to clear; Out: from clear to the colour.</param>
        /// <param name="fade_speed">Alpha change per millisecond (0.0003 takes about 3.3 s).</param>
        /// <param name="fade_color">The colour, each component 0..1.</param>
        public void Start(eFadeType type, float fade_speed, Vector3 fade_color)
        {
            fadeType = type;
            speed = fade_speed;
            color = new Color(fade_color);
            alpha = (type == eFadeType.In) ? 1.0f : 0.0f;
            active = true;
        }

        /// <summary>
        /// Advances a running fade by the elapsed time.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (!active)
                return;

            float step = speed * (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            if (fadeType == eFadeType.In)
            {
                alpha -= step;
                if (alpha <= 0.0f)
                {
                    alpha = 0.0f;
                    active = false;
                }
            }
            else
            {
                alpha += step;
                if (alpha >= 1.0f)
                {
                    alpha = 1.0f;
                    active = false;
                }
            }
        }

        /// <summary>
        /// True once the last fade has finished (or none was started).
        /// </summary>
        public bool End()
        {
            return !active;
        }

        /// <summary>
        /// Draws the fade over the whole viewport.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            // The texture goes with the content manager that loaded it: once that is
            // unloaded there is nothing left to draw with.
            if (!DrawingEnabled || alpha <= 0.0f || texture.IsDisposed)
                return;

            Viewport viewport = graphicsDevice.Viewport;

            spriteBatch.Begin();
            spriteBatch.Draw(texture, new Rectangle(0, 0, viewport.Width, viewport.Height), color * alpha);
            spriteBatch.End();
        }

        #endregion
    }
}
