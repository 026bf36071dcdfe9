using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
#if WINDOWS_PHONE
using Microsoft.Devices.Sensors;
#endif

namespace AvatarOrbitroid
{
    /// <summary>
    /// Sample showing how to manage different game states, with transitions
    /// between menu screens, a loading screen, the game itself, and a pause
    /// menu. This main game class is extremely simple: all the interesting
    /// stuff happens in the ScreenManager component.
    /// </summary>
    public class GameStateManagementGame : Microsoft.Xna.Framework.Game
    {
        AudioObjects audio;

        public GraphicsDeviceManager graphics;
        ScreenManager screenManager;

        public GameStateManagementGame()
        {
            Content.RootDirectory = "Content";
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferMultiSampling = true;
            graphics.MinimumVertexShaderProfile = Microsoft.Xna.Framework.Graphics.ShaderProfile.VS_3_0;
            graphics.MinimumPixelShaderProfile = Microsoft.Xna.Framework.Graphics.ShaderProfile.PS_3_0;
            graphics.IsFullScreen = true;
            IsFixedTimeStep = false;

            // Create a new Audio Engine
            audio.audioEngine = new AudioEngine("Content/Audio/Orbitroid.xgs");

            // Create a new WaveBank
            audio.waveBank = new WaveBank(audio.audioEngine, "Content/Audio/Wave Bank.xwb");

            // Create a new SoundBank
            audio.soundBank = new SoundBank(audio.audioEngine, "Content/Audio/Sound Bank.xsb");


            // Create the screen manager component.
            Components.Add(new GamerServicesComponent(this));

            screenManager = new ScreenManager(this, graphics, audio);

            Components.Add(screenManager);

            // Activate the first screens.
            screenManager.AddScreen(new LogoMenuScreen(), null);
        }

        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.Clear(Color.Black);

            // The real drawing happens inside the screen manager component.
            base.Draw(gameTime);
        }
    }
}
