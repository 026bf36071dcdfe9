// Stand-in for the XNA Game Studio 3.1 graphics members that MonoGame 3.8 no longer has
// (GraphicsDevice.RenderState, SpriteBlendMode, SaveStateMode, ShaderProfile and the minimum
// shader profiles of GraphicsDeviceManager). Each member hands on to MonoGame's state objects.
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode { None, AlphaBlend, Additive }

    public enum SaveStateMode { None, SaveState }

    public enum ShaderProfile { PS_1_1, PS_1_2, PS_1_3, PS_1_4, PS_2_0, PS_2_A, PS_2_B, PS_3_0, VS_1_1, VS_2_0, VS_2_A, VS_3_0 }

    /// <summary>
    /// The XNA 3.1 render state of a device. Every setter builds the matching MonoGame
    /// BlendState, DepthStencilState or RasterizerState and sets it on the device.
    /// </summary>
    public sealed class RenderState
    {
        static readonly ConditionalWeakTable<GraphicsDevice, RenderState> states = new ConditionalWeakTable<GraphicsDevice, RenderState>();

        readonly GraphicsDevice device;
        bool alphaBlendEnable;
        Blend sourceBlend = Blend.One;
        Blend destinationBlend = Blend.Zero;
        bool depthBufferEnable = true;
        bool depthBufferWriteEnable = true;

        RenderState(GraphicsDevice device)
        {
            this.device = device;
        }

        internal static RenderState Of(GraphicsDevice device)
        {
            return states.GetValue(device, d => new RenderState(d));
        }

        public bool AlphaBlendEnable { get { return alphaBlendEnable; } set { alphaBlendEnable = value; ApplyBlend(); } }
        public Blend SourceBlend { get { return sourceBlend; } set { sourceBlend = value; ApplyBlend(); } }
        public Blend DestinationBlend { get { return destinationBlend; } set { destinationBlend = value; ApplyBlend(); } }

        /// <summary>
        /// MonoGame has no fixed-function alpha test; the built-in effects test alpha themselves.
        /// </summary>
        public bool AlphaTestEnable { get; set; }

        public bool DepthBufferEnable { get { return depthBufferEnable; } set { depthBufferEnable = value; ApplyDepth(); } }
        public bool DepthBufferWriteEnable { get { return depthBufferWriteEnable; } set { depthBufferWriteEnable = value; ApplyDepth(); } }

        public CullMode CullMode
        {
            get { return device.RasterizerState.CullMode; }
            set
            {
                if (device.RasterizerState.CullMode == value) return;
                device.RasterizerState = new RasterizerState { CullMode = value };
            }
        }

        void ApplyBlend()
        {
            device.BlendState = !alphaBlendEnable ? BlendState.Opaque : new BlendState
            {
                ColorSourceBlend = sourceBlend,
                AlphaSourceBlend = sourceBlend,
                ColorDestinationBlend = destinationBlend,
                AlphaDestinationBlend = destinationBlend,
            };
        }

        void ApplyDepth()
        {
            device.DepthStencilState = !depthBufferEnable ? DepthStencilState.None
                : depthBufferWriteEnable ? DepthStencilState.Default : DepthStencilState.DepthRead;
        }
    }

    public static class Xna31GraphicsExtensions
    {
        extension(GraphicsDevice device)
        {
            public RenderState RenderState => Microsoft.Xna.Framework.Graphics.RenderState.Of(device);
        }

        extension(SpriteBatch spriteBatch)
        {
            /// <summary>
            /// XNA 3.1's Begin. MonoGame's SpriteBatch has no SaveState: it leaves its own states
            /// set after End, and the 3D drawing sets the states it needs before it draws.
            /// </summary>
            public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
            {
                BlendState blend = blendMode == SpriteBlendMode.Additive ? BlendState.Additive
                    : blendMode == SpriteBlendMode.None ? BlendState.Opaque : BlendState.NonPremultiplied;
                spriteBatch.Begin(sortMode, blend);
            }
        }
    }
}

namespace Microsoft.Xna.Framework
{
    public static class Xna31GraphicsDeviceManagerExtensions
    {
        extension(GraphicsDeviceManager graphics)
        {
            /// <summary>
            /// Shader model 3 is MonoGame's HiDef profile. Like XNA, the device then takes a
            /// multisample count the display offers instead of MonoGame's 32.
            /// </summary>
            public ShaderProfile MinimumVertexShaderProfile
            {
                get { return graphics.GraphicsProfile == GraphicsProfile.HiDef ? ShaderProfile.VS_3_0 : ShaderProfile.VS_2_0; }
                set { RequireProfile(graphics, value >= ShaderProfile.VS_3_0); }
            }

            public ShaderProfile MinimumPixelShaderProfile
            {
                get { return graphics.GraphicsProfile == GraphicsProfile.HiDef ? ShaderProfile.PS_3_0 : ShaderProfile.PS_2_0; }
                set { RequireProfile(graphics, value == ShaderProfile.PS_3_0); }
            }
        }

        const int MaxMultiSampleCount = 4;

        static void RequireProfile(GraphicsDeviceManager graphics, bool hiDef)
        {
            graphics.GraphicsProfile = hiDef ? GraphicsProfile.HiDef : GraphicsProfile.Reach;
            graphics.PreparingDeviceSettings -= CapMultiSampling;
            graphics.PreparingDeviceSettings += CapMultiSampling;
        }

        static void CapMultiSampling(object sender, PreparingDeviceSettingsEventArgs e)
        {
            PresentationParameters pp = e.GraphicsDeviceInformation.PresentationParameters;
            pp.MultiSampleCount = Math.Min(pp.MultiSampleCount, MaxMultiSampleCount);
        }
    }
}
