/*
 * Holds the state of an avatar shooter's gameplay screen, as one part of a partial class derived
 * from GameScreen. It fixes the tuning values (orbit radii, camera distances, pauses, level
 * counts, entity limits) as constants, and declares the fields that hold content handles, models,
 * particle systems, bonuses, timers, UI text, input snapshots and avatar animation data. Only a
 * few fields get values here: the start state, the game mode, some random generators, message and
 * feedback objects, input states, vibration and volume. The constructor sets only the screen
 * transition times. LoadContent loads no assets; it just raises a loading flag and resets its step
 * counter.
 */
#region Using Statements
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CustomAvatarAnimation;
#endregion



#region namespace AvatarOrbitroid
namespace AvatarOrbitroid
{
    /// <summary>
    /// This screen implements the actual game logic. 
    /// </summary>
    partial class GameplayScreen : GameScreen
    {
        #region Game Constants
        //########################### GAME CONSTANTS #####################################
        const float PlayerOrbit_Far		= 1900f;
        /// <summary>
        /// Works out to 1900 + 340 = 2240, so the "Near" orbit is 340 larger than the "Far" one,
        /// and changing PlayerOrbit_Far moves both values.
        /// </summary>
        const float PlayerOrbit_Near	= PlayerOrbit_Far + 340f;
        /// <summary>
        /// The maximum, 0.2, is four times this minimum of 0.05; PlayerMoveVelFactor starts at this
        /// minimum.
        /// </summary>
        const float PlayerMoveVelMin	= 0.05f;
        const float PlayerMoveVelMax	= 0.2f;
        const double PlayerMsBlink		= 300;
        
        const double collisionAlertBlinkInterval = 350; //msec blink frequency
        const double playerCollisionAlertMinDistance = 1000;

        /// <summary>
        /// 6000 ms is 6 seconds, one second longer than the 5 second game over pause below.
        /// </summary>
        const double endLevelPause_ms   = 6000;
        const double gameOverPause_ms	= 5000;

        const string	prefixMeshNameZollaDestructible	 = "Zolla_";

        #endregion

        #region Game Colors

        //########################### GAME COLORS #####################################
        Color levelMsgColor				 = new Color(0,255,255);
        /// <summary>
        /// Red 255, green 200, blue 0, against the base message colour's red 0, green 255, blue
        /// 255, so the highlight differs clearly in the red and blue channels.
        /// </summary>
        Color levelMsgColorHiLight		 = new Color(255,200,0);

        #endregion

        #region Player constants

        //########################### PLAYER CONSTANTS #####################################
        const int	PlayerBonusTimeForExtraTime		= 5;
        /// <summary>
        /// Distance under which a mine kills the player; it is smaller than
        /// playerCollisionAlertMinDistance (1000), so the alert always shows before the lethal
        /// range is reached.
        /// </summary>
        const float PlayerMinDistanceMinaToDie		= 900;

        #endregion

        #region Scene constants

        //########################### SCENE CONSTANTS #####################################
        const float cameraDistance_Near					= 3000;
        /// <summary>
        /// Together with the near value of 3000 this gives an 800 unit camera range, and both
        /// values are above the 2240 computed for PlayerOrbit_Near.
        /// </summary>
        const float cameraDistance_Far					= 3800;
        const int SkudHitsForBonus						= 10;
        const float SkyBoxA_rotVel						= 0.00001f;
        /// <summary>
        /// Layer B's rate is 2.6 times layer A's 0.00001, so the two sky layers turn at different
        /// speeds; their angle fields start at zero.
        /// </summary>
        const float SkyBoxB_rotVel						= 0.000026f;
        /// <summary>
        /// Equals maxSatellitesKiller plus maxSatellitesTarget, 6 + 6 = 12; if either of those
        /// changes, this total no longer matches their sum unless it is changed too.
        /// </summary>
        const int maxSatellites							= 12;
        const int maxSatellitesKiller					= 6;
        const int maxSatellitesTarget					= 6;

        /// <summary>
        /// These public constants are copied into any code that reads them at compile time, so
        /// changing a value takes effect in that code only after it is rebuilt.
        /// </summary>
        public const int	MaxLevels							= 8;
        /// <summary>
        /// Expressed in minutes, unlike the millisecond constants around it: 5 minutes is 300,000
        /// ms.
        /// </summary>
        public const int	levelTimeBaseDuration_min			= 5;
        public const int	RestartIntroPause_msec				= 3000;
        /// <summary>
        /// Step and total combo durations are both 15,000 ms, 15 seconds each.
        /// </summary>
        public const int	comboStepDuration_msec				= 15000;
        public const int	comboDuration_msec					= 15000;
        const int	ufoPowerupEnergy					= 15;
        const int	maxFallObject						= 32;
        const int	maxParticlesManagers				= 8;
        const float AvatarScale							= 200.0f;

        #endregion

        #region Resources
        //########################### RESOURCES #####################################
        ContentManager Content;

        Game mainGame;

        GraphicsDevice graphicsDevice;

        AudioObjects audio;


        Cue[] cueSound;

        SpriteBatch spriteBatch;
        
        SpriteFont fontSmall;
        SpriteFont fontMed;
        SpriteFont fontCalibriSmall;
        SpriteFont fontCalibriMed;
        SpriteFont fontCalibriBig;

        #endregion

        #region Mesh and Scene state

        //########################### MESH AND SCENE STATE #####################################

        Camera Camera;

        /// <summary>
        /// Public so that code outside this class can reach the bounding sphere and box renderers.
        /// </summary>
        public BoundingSphereRenderer bsr;
        public BoundingBoxRenderer bbr;

        Collisions Collision;

        Chacacter Player;
        /// <summary>
        /// A double millisecond count, unlike the TimeSpan fields used for the player's blink and
        /// killed pause timers.
        /// </summary>
        double PlayerInvulnerability_msec;

        TimeSpan PlayerBlink;
        TimeSpan PlayerKilledPause;

        TimeSpan timerPlayerJetUpdate;

        bool PlayerIncomingSequenceActive;

        BaseModel JetboyHugeBalls;
        BaseModel JetboyHugeLight;
        BaseModel JetboyCollisionAlert;
        BaseModel JetboyBomb;
        BaseModel JetboyJet;
        BaseModel JetboyHugeJet;

        int jetboyHugeTransformState;

        float cameraOffsetRotationX;
        float cameraOffsetRotationY;
        bool cameraUpdateDistance;


        //MESHES//

        BaseModel Planetoide, PlanetoideMantle, PlanetoideCore;
        BaseModel Skud;
        BaseModel SkudUnlock;
        BaseModel SkudState;

        Texture2D texCoreEnergyBox;
        Texture2D texCoreEnergyBar;

        BaseModel Barriera;
        
        BaseModel[] BarrieraFeedback;
        NormalMapEffectParam barrieraNmep;


        TimeSpan CoreDetritiTimer_ms;
        TimeSpan CoreBonusTimer_ms;
        float planetoideCoreEnergy;
        /// <summary>
        /// Field initializers such as this one run before the constructor body, so the generator
        /// exists before TransitionOnTime is set.
        /// </summary>
        Random CoreRand = new Random();

        TimeSpan zollaFlashHitTimer;
        /// <summary>
        /// Starts at Explosion_Zolla_01.
        /// </summary>
        Sounds zollaExplosionSoundIndex = Sounds.Explosion_Zolla_01;

        Bonus[] coreBonus;
        Rubbles[] coreDetriti;
        BaseModel CoreLight;

        BaseModel Target;
        int skudHitCounter;

        int skudCellSequenceCounter;
        int skudCellSequenceNum;

        SkudMeshData[] skudMeshData;

        TimeSpan timerMantleExplosion;
        float MantleShininess;
        
        BaseModel SkyBox_LayerA;
        BaseModel SkyBox_LayerB;

        float SkyBoxA_rot;
        float SkyBoxB_rot;


        Vector3 skud_state_glow_color;

        /// <summary>
        /// Lies on the Y axis, 1500 units above the origin.
        /// </summary>
        Vector3 lightPosition = new Vector3(0f, 1500f, 0f);


        SatelliteData[] satelliteData;
        

        PlanetoideData planetoideData;


        PlanetoideMeshData[] planetoideMeshData;

        Rubbles[] planetoideDetriti;

        Ufos[] UfosFlockEnemy;

        List<BaseModel> objectShotObstacles;

        /// <summary>
        /// Both matrix arrays are declared in one statement and stay null until assigned.
        /// </summary>
        Matrix[] transforms_target, transforms_planetoide;

        LevelParameters levelParameters;

        int currentLevel;
        LevelSetup levelSetup;

        TimeSpan endLevelTimer;
        int endLevelState;

        TimeSpan restartIntroPauseTimer;

        public int HiScore;

        #endregion

        #region Player Interface
        //########################### PLAYER INTERFACE #####################################
        public Texture2D texIfTime;
        public Texture2D[] texIfBomb;
        public Texture2D texIfMultiply;
        public Texture2D texIfLife;
        public Texture2D[] texIfCombo;
        public Texture2D texCell;
        Texture2D texButtonA;

        TimeSpan comboReadyButtonBlinkTimer;
        TimeSpan comboUpdateBlinkTimer;
        TimeSpan comboUpdateNotifyTimer;
        TimeSpan invulnerabilityBlinkTimer;

        TimeSpan comboTimer_ms;
        eComboState comboState;
        #endregion

        #region Falling Object

        TimeSpan fallObjectTimer_ms;
        FallObject[] FallObject;
        Random fallObjectRnd = new Random();
        #endregion

        #region Particle effects

        structParticlesManager[] ParticlesManager;

        #endregion

        #region State of the game

        //########################### STATE OF THE GAME #####################################
        bool drawUserInterface  = false;


        /// <summary>
        /// Every new screen starts in StartIntro, so the first Update runs level setup before play.
        /// </summary>
        eGameState GameState	= eGameState.StartIntro;

        /// <summary>
        /// Arcade is the mode every new screen starts in.
        /// </summary>
        eGameMode GameMode		= eGameMode.ArcadeMode;

        BloomPostprocess.BloomComponent bloom;
        int bloomSettingsIndex = 6;
        float glow_thickness = 1500f;
        bool bDisplayInfos = false;

        /// <summary>
        /// Fase del livello attuale
        /// </summary>
        public eLevelPhase levelPhase;
        /// <summary>
        /// valore numerico interno di advance nel livello
        /// </summary>
        public int levelSubPhase = 0;

        Boss[] boss;
        #endregion

        #region Ufo Boss!

        BaseModel BossLight;
        #endregion

        #region Jumpgate

        BaseModel Jumpgate;
        BaseModel JumpgateLight;
        #endregion

        #region Targets Mirino

        Mirino mirino;
        #endregion
        
        #region Debug!

        int frame_rate_count				= 0;
        int frame_rate						= 0;
        float frame_rate_float				= 0;
        TimeSpan frame_rate_time			= TimeSpan.Zero;

        #endregion

        #region Cartoon Particle Effects

        ParticleSystem particlesPlayerFireFeedback;
        ParticleSystem particlesPlayerJet;
        ParticleSystem particlesExplosionMed;
        ParticleSystem particlesExplosionMed2;
        ParticleSystem particlesExplosionSmall;
        ParticleSystem particlesExplosionBig;
        ParticleSystem particlesExplosionZolla;
        ParticleSystem particlesExplosionLarge;
        ParticleSystem particlesSkudFeedback;
        ParticleSystem particlesDetriti;
        ParticleSystem particlesPlayerFireHugeBall;
        ParticleSystem particlesFireMed;
        ParticleSystem particlesPoint01;
        ParticleSystem particlesPoint02;
        ParticleSystem particlesPoint03;
        ParticleSystem particlesPoint04;
        ParticleSystem particlesPoint05;
        ParticleSystem particlesPoint06;
        ParticleSystem particlesPoint07;

        #endregion

        #region Bonus

        Bonus bonusUfoPerfect;
        Bonus bonusUfoPowerUp;
        Bonus[] bonusUfoMina;
        Bonus[] bonusSkud;

        Bonus[] bonusRubble;

        #endregion

        #region Timer

        //########################### TIMERS ETC #####################################
        TimeSpan timerContinueCountDown;
        TimeSpan timerGameOver;

        #endregion

        #region Audio and Sounds

        AudioCategory soundCategory;

        #endregion

        #region Message System

        //########################### ALTRO ETC #####################################

        string textTarget;
        string text;  //string dinamica del testo
        Message msg;

        Random rnd;

        // the anticipation in mseconds
        float steer_from_milliseconds;


        string textUIScore;
        string textUIWaves;
        string textUIHiScore;
        string textUIMultiplier;
        string textUILives;

        int numUIWaves;
        int numUIScore;
        int numUIHiScore;
        int numUIMultiplier;
        int numUILives;
        /// <summary>
        /// Created inline, like the three InterfaceFeedback objects below, so they are non-null
        /// from construction, and each feedback field gets its own instance.
        /// </summary>
        List<Message> listMessage = new List<Message>();

        InterfaceFeedback interfaceNotifyMultiplier = new InterfaceFeedback();
        InterfaceFeedback interfaceNotifyLives = new InterfaceFeedback();
        InterfaceFeedback interfaceNotifyWaves = new InterfaceFeedback();

        #endregion

        #region Display variable

        Vector2 originUITextWaves;

        #endregion

        #region Avatar

        AvatarRenderer avatarRenderer;
        AvatarDescription avatarDescription;
        CustomAvatarAnimationPlayer[] customAnimations;
        /// <summary>
        /// A new AvatarExpression built with its default values.
        /// </summary>
        AvatarExpression customExpression = new AvatarExpression();

        IList<Matrix> currentBoneTransforms;

        BaseModel dummy;

        #endregion
        
        #region Various
        /// <summary>
        /// A field initializer may read a const, so this starts at PlayerMoveVelMin, 0.05, the
        /// bottom of the 0.05 to 0.2 speed range.
        /// </summary>
        float PlayerMoveVelFactor = PlayerMoveVelMin;
        double PlayerFireFreq = 20;

        BaseModel motoAvatar;
        BaseModel fire_shot_collide;
        BaseModel fire_enemy_shot_collide;

        Rectangle UIborderFactor;
        Rectangle safeArea;

        int levelTimerLastSeconds;
        #endregion

        #region Game Logic

        bool disposed		= false;

        bool loadingContent			= false;
        int loadingContentStep      = 0;


        // variabili per gestire il padActive (ovvero la connessione del gamepad solo quando 
        // viene premuto il pulsante START)
        KeyboardState currKeyboardState = new KeyboardState();
        KeyboardState prevKeyboardState = new KeyboardState();
        /// <summary>
        /// A default GamePadState reports no connection and no pressed buttons, and a default
        /// KeyboardState has no keys down, so before the first poll nothing reads as held.
        /// </summary>
        GamePadState currGamePadState = new GamePadState();
        GamePadState prevGamePadState = new GamePadState();

        /// <summary>
        /// XNA motor speeds run from 0 (off) to 1 (full); both start at 0 and the padVibration
        /// switch starts false.
        /// </summary>
        float padVibrationLeftMotor = 0.0f;
        float padVibrationRightMotor = 0.0f;
        bool padVibration = false;

        /// <summary>
        /// 1.0 is full volume on XNA's 0 to 1 scale.
        /// </summary>
        float masterVolumeSounds = 1.0f;

        #endregion

        #region Elements for object sampling

        List<BaseModel> listModel = new List<BaseModel>();

        #endregion

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public GameplayScreen()
        {
            // The screen takes 1.5 seconds to transition in and a tenth of a second to transition
            // out; the 0.1f float is widened to double for TimeSpan.FromSeconds.
            TransitionOnTime	= TimeSpan.FromSeconds(1.5);
            TransitionOffTime	= TimeSpan.FromSeconds(0.1f);

        }

        /// <summary>
        /// Loads nothing itself; it only arms the loading state, and can be called again to restart
        /// it.
        /// </summary>
        public override void LoadContent()
        {
            loadingContent = true;
            // Resetting the step to 0 means a second call starts loading over from the first step
            // rather than resuming where a previous run stopped.
            loadingContentStep = 0;
        }
        #endregion







    }
    #endregion

}//namespace
