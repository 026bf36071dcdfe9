/*
 * Builds the gameplay screen's assets and game objects in small numbered steps, one step for each
 * call to LoadingContent, and draws a "Loading NNN%" readout between steps. The shared counter
 * loadingContentStep picks the step, goes up by one after each call, and clears loadingContent
 * once it passes 78. Steps must run in ascending order, because later ones use the game, graphics
 * device, content manager, fonts and objects that earlier ones set up. Particle systems and the
 * bloom filter are added to the game's component list during loading. UnloadContent releases the
 * screen's content and takes those components out again, and Release disposes the screen through
 * the dispose pattern.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BloomPostprocess;
using CustomAvatarAnimation;

namespace AvatarOrbitroid
{
    #region GAMEPLAY SCREEN

    /// <summary>
    /// This screen implements the actual game logic.
    /// </summary>
    internal partial class GameplayScreen : GameScreen
    {
        #region LOADING CONTENT

        /// <summary>
        /// Loads the content for this screen one step per call, drawing the
        /// loading progress while it goes. The content is held by a
        /// ContentManager owned by this screen.
        /// </summary>
        private void LoadingContent()
        {
            // The readout needs fontMed, loaded in step 2, and spriteBatch, created in step 3, so
            // it is drawn only from step 4 on; the first three calls load without drawing
            // anything.
            if (loadingContentStep > 3)
            {
                const string message = "Loading ";
                // Integer percentage of 77 steps. Step 4 gives 400 / 77 = 5 and step 38 gives 49.
                // Step 78 gives 7800 / 77 = 101, which the clamp below brings back to 100.
                int percent_loading = loadingContentStep * 100 / 77;
                if (percent_loading > 100)
                    percent_loading = 100;

                const string message_percent = "100%";
                // The "D3" format pads to three digits, so step 4 shows "005%" and step 38 shows
                // "049%".
                string message_percent_loading = percent_loading.ToString("D3") + "%";

                // Center the text in the viewport.
                Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
                Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

                // Draw the text.
                Vector2 len_message = fontMed.MeasureString(message);
                // The position is centered on the widest string, "Loading 100%", not on the
                // current text, so the start point stays put while the number changes. Example: in
                // a 1280 by 720 viewport, a 300 by 40 text gives (1280 - 300) / 2 = 490 and (720 -
                // 40) / 2 = 340.
                Vector2 textPosition = (viewportSize - fontMed.MeasureString(message + message_percent)) / 2;
                // The alpha follows the screen's TransitionAlpha, so the loading text fades in and
                // out with the screen transition.
                Color color = new Color(255, 255, 255, TransitionAlpha);

                // SaveStateMode.SaveState makes End restore the device states that Begin changed,
                // so the rest of the frame's 3D rendering does not inherit sprite states.
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                spriteBatch.DrawString(fontMed, message, textPosition, color);
                // The number is drawn just after the measured width of "Loading ", on the same
                // baseline as the word.
                spriteBatch.DrawString(fontMed, message_percent_loading, new Vector2(textPosition.X + len_message.X, textPosition.Y), color);
                spriteBatch.End();
            }

            // Only one case runs per call. The increment after the switch selects the next case on
            // the following call.
            switch (loadingContentStep)
            {
                case 1:
                    //This holds all the content for the gameplay screen
                    if (Content == null)
                    {
                        // The manager is rooted at "Content" and uses the game's services. Every
                        // asset loaded below goes through it, so the single Unload in
                        // UnloadContent releases them all. An existing manager is kept and not
                        // replaced.
                        Content = new ContentManager(ScreenManager.Game.Services, "Content");
                    }

                    break;

                case 2:
                    // Load fonts
                    fontSmall = Content.Load<SpriteFont>("Fonts/ZeroesTwo_Small");
                    // fontMed is the font the progress readout measures and draws with, so it must
                    // be in place before step 4.
                    fontMed = Content.Load<SpriteFont>("Fonts/Digitall");
                    fontCalibriSmall = Content.Load<SpriteFont>("Fonts/Calibri_Small");
                    fontCalibriMed = Content.Load<SpriteFont>("Fonts/Calibri_Med");
                    fontCalibriBig = Content.Load<SpriteFont>("Fonts/Calibri_Big");

                    break;

                // The game, device, sprite batch and audio references stored here are used by
                // nearly every later step: mainGame for components and models, graphicsDevice for
                // the camera and bonuses, and audio for the sound bank. This step must therefore
                // come first.
                case 3:
                    // Setup Draw Order
                    ScreenManager.DrawOrder = -500;

                    // Reference to Main game
                    mainGame = ScreenManager.Game;

                    // Graphics device
                    graphicsDevice = ScreenManager.GraphicsDevice;

                    // Set up the sprite batch
                    spriteBatch = new SpriteBatch(graphicsDevice);

                    // Audio object
                    audio = ScreenManager.AudioObjects;

                    break;

                // The cue array has one slot for each Sounds value below Sounds.max, indexed by
                // casting the enum to int. The sound category is taken from the audio engine by
                // the name "Default".
                case 4:
                    // Initialization
                    cueSound = new Cue[(int)Sounds.max];
                    // Cues are created later, so every slot starts as null; the explicit
                    // assignments only repeat the array defaults.
                    cueSound[(int)Sounds.Jetboy_Shot_01] = null;
                    cueSound[(int)Sounds.Jetboy_Shot_02] = null;
                    cueSound[(int)Sounds.Jetboy_Shot_01_powerup] = null;
                    cueSound[(int)Sounds.Jetboy_Shot_02_powerup] = null;
                    cueSound[(int)Sounds.Jetboy_Shot_Huge] = null;
                    cueSound[(int)Sounds.Ambience_01] = null;
                    cueSound[(int)Sounds.Jetboy_Bomb_Unavailable] = null;

                    // Initialize the sound categories.
                    soundCategory = ScreenManager.AudioObjects.audioEngine.GetCategory("Default");

                    break;

                case 5:
                    // Bloom filter
                    bloom = new BloomComponent(mainGame);
                    // Adding bloom to the game's component list lets the game update and draw it
                    // next to the screens. UnloadContent finds it again by its type name and
                    // removes it.
                    mainGame.Components.Add(bloom);
                    // bloomSettingsIndex must be a valid index into BloomSettings.PresetSettings.
                    bloom.Settings = BloomSettings.PresetSettings[bloomSettingsIndex];
                    bloom.Visible = true;

                    break;

                // Each ParticleSystem is built from an effect asset path through this screen's
                // Content. Steps 6 to 14 only create the nineteen systems; steps 15 to 21 then set
                // their draw order and register them.
                case 6:
                    // Particles - Player - Fire - Feedback
                    particlesPlayerFireFeedback = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Player_Fire_Feedback");

                    // Particles - Player - Jet
                    particlesPlayerJet = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Player_Jet");

                    break;

                case 7:
                    // Particles - Skud
                    particlesSkudFeedback = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Skud_Feedback");

                    break;

                case 8:
                    // Particles - Explosion - Medium
                    particlesExplosionMed = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Explosion_Med");
                    particlesExplosionMed2 = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Explosion_Med_2");

                    break;

                case 9:
                    // Particles - Explosion - Small
                    particlesExplosionSmall = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Explosion_Small");

                    // Particles - Explosion - Big
                    particlesExplosionBig = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Explosion_Big");

                    break;

                case 10:
                    // Particles - Explosion - Zolla
                    particlesExplosionZolla = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Explosion_Zolla");

                    // Particles - Explosion - Large
                    particlesExplosionLarge = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Explosion_Large");

                    // Particles - Detriti
                    particlesDetriti = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Detriti");

                    break;

                case 11:
                    // Particles - Player Hug - Fire
                    particlesPlayerFireHugeBall = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Player_Fire_HugeBall");

                    // Particles - Fire - Medium
                    particlesFireMed = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Fire_Med");

                    break;

                case 12:
                    // Particles - Point - 01
                    particlesPoint01 = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Point_01");

                    // Particles - Point - 02
                    particlesPoint02 = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Point_02");

                    break;

                case 13:
                    // Particles - Point - 03
                    particlesPoint03 = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Point_03");

                    // Particles - Point - 04
                    particlesPoint04 = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Point_04");

                    break;

                case 14:
                    // Particles - Point - 05
                    particlesPoint05 = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Point_05");

                    // Particles - Point - 06
                    particlesPoint06 = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Point_06");

                    // Particles - Point - 07
                    particlesPoint07 = new ParticleSystem(mainGame, Content, "ParticleEffects/Particles_Point_07");

                    break;

                // Draw order is set before the systems join the component list. The game draws
                // drawable components in ascending DrawOrder, so at -100 the particles draw after
                // the ScreenManager at -500 and before components left at the default of 0.
                case 15:
                    // Setup Draw Order
                    particlesPlayerJet.DrawOrder = -100;
                    particlesPlayerFireFeedback.DrawOrder = -100;
                    particlesSkudFeedback.DrawOrder = -100;
                    particlesExplosionMed.DrawOrder = -100;
                    particlesExplosionMed2.DrawOrder = -100;
                    particlesExplosionSmall.DrawOrder = -100;
                    particlesExplosionBig.DrawOrder = -100;
                    particlesExplosionZolla.DrawOrder = -100;
                    particlesExplosionLarge.DrawOrder = -100;
                    particlesDetriti.DrawOrder = -100;
                    particlesPlayerFireHugeBall.DrawOrder = -100;
                    particlesFireMed.DrawOrder = -100;
                    particlesPoint01.DrawOrder = -100;
                    particlesPoint02.DrawOrder = -100;
                    particlesPoint03.DrawOrder = -100;
                    particlesPoint04.DrawOrder = -100;
                    particlesPoint05.DrawOrder = -100;
                    particlesPoint06.DrawOrder = -100;
                    particlesPoint07.DrawOrder = -100;

                    break;

                // Each of steps 16 to 21 registers three or four systems. Together they add all
                // nineteen systems created in steps 6 to 14; a system left out here would never be
                // updated or drawn by the game.
                case 16:
                    // Add Particles - Player - Fire - Feedback
                    mainGame.Components.Add(particlesPlayerFireFeedback);

                    // Add Particles - Skud
                    mainGame.Components.Add(particlesSkudFeedback);

                    // Add Particles - Explosion - Medium
                    mainGame.Components.Add(particlesExplosionMed);

                    break;

                case 17:
                    // Add Particles - Explosion - Medium
                    mainGame.Components.Add(particlesExplosionMed2);

                    // Add Particles - Explosion - Small
                    mainGame.Components.Add(particlesExplosionSmall);

                    // Add Particles - Explosion - Big
                    mainGame.Components.Add(particlesExplosionBig);

                    break;

                case 18:
                    // Add Particles - Explosion - Zolla
                    mainGame.Components.Add(particlesExplosionZolla);

                    // Add Particles - Explosion - Large
                    mainGame.Components.Add(particlesExplosionLarge);

                    // Add Particles - Jet
                    mainGame.Components.Add(particlesPlayerJet);

                    break;

                case 19:
                    // Add Particles - Detriti
                    mainGame.Components.Add(particlesDetriti);

                    // Add Particles - Player Hug - Fire
                    mainGame.Components.Add(particlesPlayerFireHugeBall);

                    // Add Particles - Fire - Medium
                    mainGame.Components.Add(particlesFireMed);

                    break;

                case 20:
                    // Add Particles - Point - 01
                    mainGame.Components.Add(particlesPoint01);

                    // Add Particles - Point - 02
                    mainGame.Components.Add(particlesPoint02);

                    // Add Particles - Point - 03
                    mainGame.Components.Add(particlesPoint03);

                    break;

                case 21:
                    // Add Particles - Point - 04
                    mainGame.Components.Add(particlesPoint04);

                    // Add Particles - Point - 05
                    mainGame.Components.Add(particlesPoint05);

                    // Add Particles - Point - 06
                    mainGame.Components.Add(particlesPoint06);

                    // Add Particles - Point - 07
                    mainGame.Components.Add(particlesPoint07);

                    break;

                case 22:
                    // Setup Camera
                    Camera = new Camera(graphicsDevice.Viewport);
                    // The camera is sized from the device viewport, so graphicsDevice from step 3
                    // must already be set. Its target, position and field of view are finished in
                    // step 76, once the player exists.
                    Camera.Add("Cam1", new Vector3(0.0f, 2000.0f, -4500.0f), new Vector3(0, 0, 1), MathHelper.PiOver4, 1f, 100000.0f);
                    Camera.Type = CameraType.Orbit;

                    break;

                case 23:
                    // Debug objects
                    bsr = null;
                    // bsr and bbr are null from here on, and they are passed to every BaseModel,
                    // Bonus and Rubbles constructor in the later steps.
                    bbr = null;

                    // Collision system
                    Collision = new Collisions();

                    // Get HiScore
                    HiScore = ScreenManager.topScore;

                    // Initialize the general purpose fade in / out
                    ScreenManager.fadeInOutOverall = new FadeInOut(Content, graphicsDevice);

                    // Managers
                    ParticlesManager = new structParticlesManager[maxParticlesManagers];
                    // Every manager slot starts inactive, with zero timers and an identity
                    // rotation.
                    for (int i = 0; i < maxParticlesManagers; i++)
                    {
                        ParticlesManager[i].Active = false;
                        ParticlesManager[i].timerDuration = TimeSpan.Zero;
                        ParticlesManager[i].timerNext = TimeSpan.Zero;
                        ParticlesManager[i].matrixRotation = Matrix.Identity;
                    }

                    // Level setup
                    levelSetup = new LevelSetup();

                    // Satellites
                    satelliteData = new SatelliteData[maxSatellites];

                    // Setup custom avatar animations.
                    customAnimations = new CustomAvatarAnimationPlayer[1];
                    // satelliteData, allocated just above with maxSatellites slots, is filled in
                    // step 64.
                    customExpression = new AvatarExpression();

                    // Steer.
                    CustomAvatarAnimationData custom_steer = Content.Load<CustomAvatarAnimationData>("Models/Steer");
                    // The player is built from the loaded asset's name, length and keyframes and
                    // sits in the only slot of customAnimations. A speed of 1.0 plays it at the
                    // asset's own rate.
                    customAnimations[0] = new CustomAvatarAnimationPlayer(custom_steer.Name, custom_steer.Length, custom_steer.Keyframes);
                    customAnimations[0].Speed = 1.0;

                    // Dummy
                    dummy = new BaseModel(mainGame, Content, "dummy", bsr, null, null);
                    // The dummy model takes part in collisions through its bounding sphere, while
                    // motoAvatar below is set to CollisionType.None.
                    dummy.CollisionType = CollisionType.BoundingSphere;

                    // Moto Avatar
                    motoAvatar = new BaseModel(mainGame, Content, "Moto_Avatar", bsr, bbr, null);
                    motoAvatar.CollisionType = CollisionType.None;

                    break;

                case 24:
                    // Main character
                    {
                        string[] diff_models = { "Jetboy", "Jetboy_huge" };

                        // The character is built from the two model names and the sound bank of
                        // the audio object stored in step 3.
                        Player = new Chacacter(mainGame, Content, diff_models, bsr, bbr, audio.soundBank);

                        diff_models[0] = null;
                        diff_models[1] = null;
                        diff_models = null;
                    }

                    break;

                case 25:
                    // Jetboy Balls
                    JetboyHugeBalls = new BaseModel(mainGame, Content, "Jetboy_huge_balls", bsr, bbr, null);
                    // The ball, light, alert, Skud state and target models are set to
                    // CollisionType.None. The dummy, jump gates and satellites use BoundingSphere
                    // instead.
                    JetboyHugeBalls.CollisionType = CollisionType.None;

                    break;

                case 26:
                    // Jetboy Light
                    JetboyHugeLight = new BaseModel(mainGame, Content, "Jetboy_huge_light", bsr, bbr, null);
                    JetboyHugeLight.CollisionType = CollisionType.None;

                    break;

                case 27:
                    // Jetboy Alert Mantle Collision
                    JetboyCollisionAlert = new BaseModel(mainGame, Content, "Jetboy_collision_alert", bsr, bbr, null);
                    JetboyCollisionAlert.CollisionType = CollisionType.None;

                    break;

                // Steps 28 to 31 set no CollisionType, so these models keep whatever their
                // constructor assigns. The mantle and core get theirs in step 76.
                case 28:
                    // Jetboy Bomb
                    JetboyBomb = new BaseModel(mainGame, Content, "Jetboy_bomb", bsr, bbr, null);

                    break;

                case 29:
                    // Jeboy Jet
                    JetboyJet = new BaseModel(mainGame, Content, "Jetboy_jet", bsr, bbr, null);

                    break;

                case 30:
                    // Low attitude Jet
                    JetboyHugeJet = new BaseModel(mainGame, Content, "Jetboy_huge_jet", bsr, bbr, null);

                    break;

                case 31:
                    // Setup planetoide
                    PlanetoideMantle = new BaseModel(mainGame, Content, "Planetoide_mantle", bsr, bbr, null);

                    break;

                case 32:
                    // Planetoide Core
                    PlanetoideCore = new BaseModel(mainGame, Content, "Planetoide_core", bsr, bbr, null);

                    // Texture - Core modulo energy - Box
                    texCoreEnergyBox = Content.Load<Texture2D>(@"Textures\core_energy_box");

                    // Texture - Core modulo energy - Bar
                    texCoreEnergyBar = Content.Load<Texture2D>(@"Textures\core_energy_bar");

                    break;

                case 33:
                    // Core light
                    CoreLight = new BaseModel(mainGame, Content, "Core_light", bsr, bbr, null);
                    // CoreLight, and in steps 38 and 39 the jump gate and its light, are placed at
                    // the origin.
                    CoreLight.Position = Vector3.Zero;
                    CoreLight.CollisionType = CollisionType.None;

                    break;

                case 34:
                    // Skud state
                    SkudState = new BaseModel(mainGame, Content, "Skud_state", bsr, bbr, null);
                    SkudState.CollisionType = CollisionType.None;

                    break;

                case 35:
                    // Target
                    Target = new BaseModel(mainGame, Content, "Target", bsr, bbr, null);
                    Target.Scale = 1.0f;
                    Target.CollisionType = CollisionType.None;

                    break;

                case 36:
                    // Mirino
                    mirino.model = new BaseModel[2];
                    mirino.rotation = new float[2];
                    mirino.center = new Vector2[2];
                    mirino.model[0] = new BaseModel(mainGame, Content, "Mirino_a", bsr, bbr, null);

                    break;

                case 37:
                    // Mirino - B
                    mirino.model[1] = new BaseModel(mainGame, Content, "Mirino_b", bsr, bbr, null);

                    break;

                case 38:
                    // Jump gate
                    Jumpgate = new BaseModel(mainGame, Content, "Jumpgate", bsr, bbr, null);
                    Jumpgate.Position = Vector3.Zero;
                    Jumpgate.CollisionType = CollisionType.BoundingSphere;

                    break;

                case 39:
                    // Jump gate - Light
                    JumpgateLight = new BaseModel(mainGame, Content, "Jumpgate_Light", bsr, bbr, null);
                    JumpgateLight.Position = Vector3.Zero;
                    JumpgateLight.CollisionType = CollisionType.BoundingSphere;

                    break;

                case 40:
                    // Messages
                    texIfBomb = new Texture2D[4];
                    // The combo array has 11 slots, 0 through 10, filled in steps 47 to 57.
                    texIfCombo = new Texture2D[11];

                    // Texture - Message - Time
                    texIfTime = Content.Load<Texture2D>(@"Textures\if_time");

                    break;

                case 41:
                    // Texture - Message - Life
                    texIfLife = Content.Load<Texture2D>(@"Textures\if_life");

                    break;

                case 42:
                    // Texture - Message - Multiply
                    texIfMultiply = Content.Load<Texture2D>(@"Textures\if_multiply");

                    break;

                case 43:
                    // Texture - Message - Bomb
                    texIfBomb[0] = Content.Load<Texture2D>(@"Textures\if_bomb_00");

                    break;

                case 44:
                    // Texture - Message - Bomb
                    texIfBomb[1] = Content.Load<Texture2D>(@"Textures\if_bomb_01");

                    break;

                case 45:
                    // Texture - Message - Bomb
                    texIfBomb[2] = Content.Load<Texture2D>(@"Textures\if_bomb_02");

                    break;

                case 46:
                    // Texture - Message - Bomb
                    texIfBomb[3] = Content.Load<Texture2D>(@"Textures\if_bomb_03");

                    break;

                case 47:
                    // Texture - Message - Combo
                    texIfCombo[0] = Content.Load<Texture2D>(@"Textures\if_combo_00");

                    break;

                case 48:
                    // Texture - Message - Combo
                    texIfCombo[1] = Content.Load<Texture2D>(@"Textures\if_combo_01");

                    break;

                case 49:
                    // Texture - Message - Combo
                    texIfCombo[2] = Content.Load<Texture2D>(@"Textures\if_combo_02");

                    break;

                case 50:
                    // Texture - Message - Combo
                    texIfCombo[3] = Content.Load<Texture2D>(@"Textures\if_combo_03");

                    break;

                case 51:
                    // Texture - Message - Combo
                    texIfCombo[4] = Content.Load<Texture2D>(@"Textures\if_combo_04");

                    break;

                case 52:
                    // Texture - Message - Combo
                    texIfCombo[5] = Content.Load<Texture2D>(@"Textures\if_combo_05");

                    break;

                case 53:
                    // Texture - Message - Combo
                    texIfCombo[6] = Content.Load<Texture2D>(@"Textures\if_combo_06");

                    break;

                case 54:
                    // Texture - Message - Combo
                    texIfCombo[7] = Content.Load<Texture2D>(@"Textures\if_combo_07");

                    break;

                case 55:
                    // Texture - Message - Combo
                    texIfCombo[8] = Content.Load<Texture2D>(@"Textures\if_combo_08");

                    break;

                case 56:
                    // Texture - Message - Combo
                    texIfCombo[9] = Content.Load<Texture2D>(@"Textures\if_combo_09");

                    break;

                case 57:
                    // Texture - Message - Combo
                    texIfCombo[10] = Content.Load<Texture2D>(@"Textures\if_combo_10");

                    break;

                case 58:
                    // Texture - Button - A
                    texButtonA = Content.Load<Texture2D>(@"Textures\button_a");

                    // Texture - Cell
                    texCell = Content.Load<Texture2D>(@"Textures\if_cell");

                    break;

                case 59:
                    // Bosses
                    boss = new Boss[4];

                    // Boss - Light
                    BossLight = null;

                    break;

                case 60:
                    // Boss 00
                    boss[0] = null;

                    break;

                case 61:
                    // Boss 01
                    boss[1] = null;

                    break;

                case 62:
                    // Boss 02
                    boss[2] = null;

                    break;

                case 63:
                    // Boss 03
                    boss[3] = null;

                    break;

                case 64:
                    // Satellite Setup
                    for (int i = 0; i < maxSatellites; i++)
                    {
                        // A parameterless BaseModel is made first for every slot, and the switch
                        // then replaces it. Only indices 0 to 11 have a case, so a slot at index
                        // 12 or above would keep the parameterless model.
                        satelliteData[i].baseModel = new BaseModel();

                        // Indices 0 to 5 load "Satellite_Killer_01" and indices 6 to 11 load
                        // "Satellite_Target_01". Each slot gets its own BaseModel; for example, a
                        // maxSatellites of 12 gives six of each.
                        switch (i)
                        {
                            case 0:
                                satelliteData[i].baseModel = new BaseModel(mainGame, Content, "Satellite_Killer_01", bsr, bbr, null);
                                break;

                            case 1:
                                satelliteData[i].baseModel = new BaseModel(mainGame, Content, "Satellite_Killer_01", bsr, bbr, null);
                                break;

                            case 2:
                                satelliteData[i].baseModel = new BaseModel(mainGame, Content, "Satellite_Killer_01", bsr, bbr, null);
                                break;

                            case 3:
                                satelliteData[i].baseModel = new BaseModel(mainGame, Content, "Satellite_Killer_01", bsr, bbr, null);
                                break;

                            case 4:
                                satelliteData[i].baseModel = new BaseModel(mainGame, Content, "Satellite_Killer_01", bsr, bbr, null);
                                break;

                            case 5:
                                satelliteData[i].baseModel = new BaseModel(mainGame, Content, "Satellite_Killer_01", bsr, bbr, null);
                                break;

                            case 6:
                                satelliteData[i].baseModel = new BaseModel(mainGame, Content, "Satellite_Target_01", bsr, bbr, null);
                                break;

                            case 7:
                                satelliteData[i].baseModel = new BaseModel(mainGame, Content, "Satellite_Target_01", bsr, bbr, null);
                                break;

                            case 8:
                                satelliteData[i].baseModel = new BaseModel(mainGame, Content, "Satellite_Target_01", bsr, bbr, null);
                                break;

                            case 9:
                                satelliteData[i].baseModel = new BaseModel(mainGame, Content, "Satellite_Target_01", bsr, bbr, null);
                                break;

                            case 10:
                                satelliteData[i].baseModel = new BaseModel(mainGame, Content, "Satellite_Target_01", bsr, bbr, null);
                                break;

                            case 11:
                                satelliteData[i].baseModel = new BaseModel(mainGame, Content, "Satellite_Target_01", bsr, bbr, null);
                                break;
                        }

                        // Every satellite starts at scale 1, inactive, unrotated and colliding by
                        // bounding sphere, and each gets its own Bonus.
                        satelliteData[i].baseModel.Scale = 1.0f;
                        satelliteData[i].baseModel.Active = false;
                        satelliteData[i].baseModel._quaternion = Quaternion.Identity;
                        satelliteData[i].baseModel.CollisionType = CollisionType.BoundingSphere;
                        satelliteData[i].bonus = new Bonus(mainGame, Content, graphicsDevice, bsr, audio.soundBank);
                    }

                    break;

                case 66:
                    // Bonus - UFO - Perfect
                    bonusUfoPerfect = new Bonus(mainGame, Content, graphicsDevice, bsr, audio.soundBank);

                    break;

                case 67:
                    // Bonus - UFO - Power Up
                    bonusUfoPowerUp = new Bonus(mainGame, Content, graphicsDevice, bsr, audio.soundBank);

                    break;

                case 68:
                    // Bonus - UFO - Mina
                    bonusUfoMina = new Bonus[16];
                    // The pools built in steps 68 to 72 have fixed sizes of 16, 8, 24, 64 and 8.
                    // Each loop runs to the array's Length and fills every slot with a new object,
                    // so no slot stays null.
                    for (int i = 0; i < bonusUfoMina.Length; i++)
                        bonusUfoMina[i] = new Bonus(mainGame, Content, graphicsDevice, bsr, audio.soundBank);

                    break;

                case 69:
                    // Bonus - Skud
                    bonusSkud = new Bonus[8];
                    for (int i = 0; i < bonusSkud.Length; i++)
                        bonusSkud[i] = new Bonus(mainGame, Content, graphicsDevice, bsr, audio.soundBank);

                    break;

                case 70:
                    // Bonus - Rubble
                    bonusRubble = new Bonus[24];
                    for (int i = 0; i < bonusRubble.Length; i++)
                        bonusRubble[i] = new Bonus(mainGame, Content, graphicsDevice, bsr, audio.soundBank);

                    break;

                case 71:
                    // CoreBonus
                    CoreBonusTimer_ms = TimeSpan.Zero;
                    CoreDetritiTimer_ms = TimeSpan.Zero;
                    coreBonus = new Bonus[64];
                    for (int i = 0; i < coreBonus.Length; i++)
                        coreBonus[i] = new Bonus(mainGame, Content, graphicsDevice, bsr, audio.soundBank);

                    break;

                case 72:
                    // Core detriti
                    coreDetriti = new Rubbles[8];
                    for (int i = 0; i < coreDetriti.Length; i++)
                        coreDetriti[i] = new Rubbles(mainGame, Content, graphicsDevice, bsr, 2000.0f);

                    break;

                case 73:
                    // Level start
                    {
                        int levelStart = 1;
                        // The mode comes from the text of entry 1 of a newly constructed
                        // MainMenuScreen, not from a menu screen already on screen. It therefore
                        // depends on what the MainMenuScreen constructor puts in menuEntries[1].
                        MainMenuScreen mainMenu = new MainMenuScreen();
                        // Arcade mode starts at level 1. One-shot and forward modes start at
                        // ScreenManager.levelStart. If the text matches no case, GameMode keeps
                        // its previous value and levelStart stays 1.
                        switch (mainMenu.menuEntries[1].Text)
                        {
                            case "ARCADE MODE":
                                GameMode = eGameMode.ArcadeMode;
                                levelStart = 1;
                                break;

                            case "ONE SHOT MODE":
                                GameMode = eGameMode.OneShotMode;
                                levelStart = ScreenManager.levelStart;
                                break;

                            case "FORWARD MODE":
                                GameMode = eGameMode.ForwardMode;
                                levelStart = ScreenManager.levelStart;
                                break;
                        }

                        mainMenu = null;
                        // The ScreenManager's music is stopped before StartLevel begins the chosen
                        // level in its Attack phase.
                        ScreenManager.music.Stop();
                        StartLevel(levelStart, eLevelPhase.Attack);
                    }

                    break;

                case 74:
                    // Jetboy setup
                    Player.SetFire(mainGame, Content, graphicsDevice, "Shot_01", "Shot_02", "Shot_03", 24, bsr, bbr);

                    // Motion Blend
                    Player.MotionBlendAmount = 250.0f;
                    // Planetoide.Position is read here, after StartLevel ran in step 73. The
                    // player is aimed at it with the PlayerOrbit_Far distance.
                    Player.SetPlanetTarget(Planetoide.Position, PlayerOrbit_Far);

                    // Setup player lives and continues
                    Player.Life = 3;
                    // Lives, bombs and continues each start at 3, and the combo counter starts at
                    // 0.
                    Player.Bomb = 3;
                    Player.Continue = 3;
                    Player.Scale = 1.0f;
                    Player.comboCounter = 0;

                    break;

                case 75:
                    // Setup main character
                    {
                        // For each mesh of the loaded model, the matching entry in
                        // JetboyHugeBalls.Meshes gets its parent bone's transform, so it starts in
                        // the modeled pose with no rotation or spin. The loop bound comes from
                        // GetModel().Meshes while the writes go to JetboyHugeBalls.Meshes, so both
                        // lists must have the same count and order.
                        for (int j = 0; j < JetboyHugeBalls.GetModel().Meshes.Count; j++)
                        {
                            JetboyHugeBalls.Meshes[j].Transform = JetboyHugeBalls.GetModel().Bones[JetboyHugeBalls.GetModel().Meshes[j].ParentBone.Index].Transform;
                            JetboyHugeBalls.Meshes[j].Rotation = Vector3.Zero;
                            JetboyHugeBalls.Meshes[j].RotationVelocity = Vector3.Zero;
                        }
                    }

                    break;

                case 76:
                    // Setup planetoide
                    {
                        // Setup mantle
                        PlanetoideMantle.CollisionType = CollisionType.BoundingSphere;
                        PlanetoideMantle.BoundingSphereRadiusAdjust = 1.0f;

                        // Setup mantle explosion
                        timerMantleExplosion = TimeSpan.Zero;

                        // Setup core
                        MantleShininess = 0.3f;
                        // The core, like the mantle above, collides by bounding sphere with a
                        // radius adjust of 1.0. MantleShininess starts at 0.3.
                        PlanetoideCore.CollisionType = CollisionType.BoundingSphere;
                        PlanetoideCore.BoundingSphereRadiusAdjust = 1.0f;
                    }

                    // Finalize Camera Setup
                    Camera.Position = Player.Position;
                    // The camera starts at the player's position and follows Player as its target,
                    // with motion blend off and a field of view of 0.77. cameraUpdateDistance
                    // starts false.
                    Camera.TargetObject = Player;
                    Camera.MotionBlend = false;
                    Camera.FieldOfView = 0.77f;
                    cameraUpdateDistance = false;

                    // Setup  randomizer
                    rnd = new Random();

                    // Show the user interface
                    drawUserInterface = true;

                    // Initialize UI Variables
                    UIborderFactor.X = 35;
                    // The UI border values are fixed numbers set here; the empty texts and the -1
                    // counters below give the UI its starting state.
                    UIborderFactor.Y = 26;
                    UIborderFactor.Width = 1;
                    UIborderFactor.Height = 20;

                    textUIScore = "";
                    textUIWaves = "";
                    textUIHiScore = "";
                    textUIMultiplier = "";
                    textUILives = "";

                    numUIWaves = -1;
                    numUIScore = -1;
                    numUIHiScore = -1;
                    numUIMultiplier = -1;
                    numUILives = -1;

                    // The origin is half the measured size of "00" in fontCalibriBig, the center
                    // of a two-character text. A wave number drawn with this origin is centered on
                    // its position.
                    originUITextWaves = fontCalibriBig.MeasureString("00") / 2;

                    // Setup safe area
                    safeArea = Utils.GetSafeArea(graphicsDevice, 95.0f);

                    break;

                case 77:
                    // Mark as not disposed
                    disposed = false;

                    break;

                // ResetElapsedTime makes the next update report no elapsed time for the loading
                // period, so a fixed-step game does not run catch-up updates for the time spent
                // loading.
                case 78:
                    // For running the game at full speed.
                    ScreenManager.Game.ResetElapsedTime();

                    break;
            }

            // After step 78 the counter becomes 79, and the test below clears loadingContent. The
            // readout at that call showed the clamped 100%.
            loadingContentStep++;

            if (loadingContentStep > 78)
                loadingContent = false;
        }

        /// <summary>
        /// Unloads graphics content for this screen.
        /// </summary>
        public override void UnloadContent()
        {
            // Unload the content of this screen
            Content.Unload();

            // Remove particle systems and bloom filter
            bool found;
            // Components are matched by a substring of their ToString() text, which is the full
            // type name for types that don't override it. After each RemoveAt the later indices
            // shift down, so the scan breaks and starts over. The loop ends when a full pass
            // removes nothing, so every matching particle system and bloom filter is removed and
            // all other components stay.
            do
            {
                found = false;
                for (int i = 0; i < mainGame.Components.Count; i++)
                    if (mainGame.Components[i].ToString().Contains("Orbitroid.ParticleSystem") || mainGame.Components[i].ToString().Contains("BloomPostprocess.BloomComponent"))
                    {
                        mainGame.Components.RemoveAt(i);
                        found = true;
                        break;
                    }
            } while (found);

        }

        /// <summary>
        /// Performs the actual work of releasing objects used.
        /// </summary>
        public override void Release()
        {
            //Explicitly unload content 
            Dispose(true);

            // SuppressFinalize tells the runtime not to run this object's finalizer, since
            // Dispose(true) has already done the release work.
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    #endregion
}
