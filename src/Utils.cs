#region Using Statements
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// Small helpers shared by the game's objects.
    /// </summary>
    public static class Utils
    {
        #region Types
        /// <summary>
        /// How a group of models is drawn: with their own materials (BaseModel.Draw) or lit by a
        /// NormalMapEffectParam (NormalMap.Draw).
        /// </summary>
        public enum eDrawMethod
        {
            Basic,
            NormalMap,
        }
        #endregion

        #region Safe area
        /// <summary>
        /// The part of the viewport a TV shows for sure: a rectangle centred in the viewport whose
        /// width and height are <paramref name="percent"/> per cent of the viewport's. With 95 on
        /// a 1280x720 viewport: X 32, Y 18, 1216 x 684.
        /// </summary>
        public static Rectangle GetSafeArea(GraphicsDevice device, float percent)
        {
            Viewport viewport = device.Viewport;
            float factor = MathHelper.Clamp(percent, 0f, 100f) / 100f;
            int width = (int)(viewport.Width * factor);
            int height = (int)(viewport.Height * factor);
            return new Rectangle(viewport.X + (viewport.Width - width) / 2,
                                 viewport.Y + (viewport.Height - height) / 2,
                                 width, height);
        }
        #endregion

        #region Device states (internal)
        static readonly ConditionalWeakTable<GraphicsDevice, Dictionary<long, BlendState>> blendStates =
            new ConditionalWeakTable<GraphicsDevice, Dictionary<long, BlendState>>();

        /// <summary>
        /// The blend state for an XNA source/destination pair, for colours that the built-in
        /// effects already multiply by alpha: a SourceAlpha source becomes One, so SourceAlpha/One
        /// stays additive and SourceAlpha/InverseSourceAlpha stays an ordinary alpha blend.
        /// One state object per pair and device.
        /// </summary>
        internal static BlendState GetPremultipliedBlend(GraphicsDevice device, Blend source, Blend destination)
        {
            Dictionary<long, BlendState> states = blendStates.GetValue(device, d => new Dictionary<long, BlendState>());
            long key = ((long)source << 32) | (uint)destination;
            BlendState state;
            if (!states.TryGetValue(key, out state))
            {
                Blend src = source == Blend.SourceAlpha ? Blend.One : source;
                state = new BlendState
                {
                    ColorSourceBlend = src,
                    AlphaSourceBlend = src,
                    ColorDestinationBlend = destination,
                    AlphaDestinationBlend = destination,
                };
                states.Add(key, state);
            }
            return state;
        }

        /// <summary>
        /// Sets the blend and depth states for drawing a model with the given opacity. The device's
        /// XNA render state (RenderState stand-in) says what the game asked for; it is applied
        /// again here because a SpriteBatch drawn since then leaves its own states. When the game
        /// asked for no blending but the model is see-through, it is alpha blended and does not
        /// write depth.
        /// </summary>
        internal static void ApplyModelStates(GraphicsDevice device, float alpha)
        {
            RenderState renderState = device.RenderState;
            bool forcedBlend = false;

            if (renderState.AlphaBlendEnable)
                device.BlendState = GetPremultipliedBlend(device, renderState.SourceBlend, renderState.DestinationBlend);
            else if (alpha < 1f)
            {
                device.BlendState = BlendState.AlphaBlend;
                forcedBlend = true;
            }
            else
                device.BlendState = BlendState.Opaque;

            if (!renderState.DepthBufferEnable)
                device.DepthStencilState = DepthStencilState.None;
            else if (renderState.DepthBufferWriteEnable && !forcedBlend)
                device.DepthStencilState = DepthStencilState.Default;
            else
                device.DepthStencilState = DepthStencilState.DepthRead;
        }
        #endregion
    }
}
