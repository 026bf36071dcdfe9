/*
 * Declares the data shapes the gameplay screen works with: collision records, level phases,
 * satellite, shield, planetoid and particle slot records, per-level tuning values, and the
 * enumerations that name game modes, states and sound cues. Almost all of it is plain data with no
 * behaviour of its own. The exceptions are CollisionData.Reset, which clears part of a collision
 * record, and InterfaceFeedback, which drives a repeating scale pulse through a Start call
 * followed by an Update call each frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;

namespace AvatarOrbitroid
{
    /// <summary>
    /// Holds the outcome of a collision test: whether a hit happened, the position and velocity
    /// recorded before it, and the model and per-mesh flags involved.
    /// </summary>
    public struct CollisionData
    {
        public const int MaxCollideMeshes = 64;
        public bool bCollisionDetected;
        public Vector3 posBeforeCollide;
        public Vector3 velBeforeCollide;
        public BaseModel LastobjCollide;
        public int[] LastobjCollideMeshIndex;
        public bool[] MeshCollide;

        /// <summary>
        /// Clears only the hit flag and the stored position and velocity; LastobjCollide,
        /// LastobjCollideMeshIndex and MeshCollide keep whatever they held, so callers that read
        /// them after a Reset see the previous collision's values.
        /// </summary>
        public void Reset()
        {
            bCollisionDetected = false;
            posBeforeCollide = Vector3.Zero;
            velBeforeCollide = Vector3.Zero;
        }
    }

    /// <summary>
    /// Fase del livello. The order matters: phases after Tutorial move the camera distance,
    /// phases after Attack fade the barrier.
    /// </summary>
    public enum eLevelPhase
    {
        Initialization,
        Tutorial,
        Search,
        Skud,
        Attack,
        Core,
        Boss,
        Ending,
        Inactive,
        /// <summary>
        /// Because the phase rules compare positions in this list, countDown and onGame, placed
        /// after Inactive, count as later than both Tutorial and Attack.
        /// </summary>
        countDown,
        onGame
    }

    /// <summary>
    /// This screen implements the actual game logic.
    /// </summary>
    partial class GameplayScreen : GameScreen
    {
        /// <summary>
        /// Killers take the values 0 to 5 and targets take 6 to 11, so a value below 6 is a killer
        /// and subtracting 6 from a target gives its index among the targets, for example
        /// SatelliteTarget03 is 8, and 8 - 6 = 2.
        /// </summary>
        public enum eSatellites
        {
            SatelliteKiller01,
            SatelliteKiller02,
            SatelliteKiller03,
            SatelliteKiller04,
            SatelliteKiller05,
            SatelliteKiller06,
            SatelliteTarget01,
            SatelliteTarget02,
            SatelliteTarget03,
            SatelliteTarget04,
            SatelliteTarget05,
            SatelliteTarget06,
        }

        public enum eSatelliteType { Killer, Target };

        /// <summary>
        /// Per-satellite record pairing the model with its killer or target role, orbit settings,
        /// energy, bonus and explosion timer.
        /// </summary>
        struct SatelliteData
        {
            public BaseModel baseModel;
            public eSatelliteType type;
            public Vector2 addVel;
            public float orbit;
            public bool orbitChangeable;
            public bool toggleSpin;
            public bool orbitReverseAxes;
            public int energy;
            public Bonus bonus;
            public TimeSpan timerExplosion;
        }

        public struct SkudMeshData
        {
            public Vector3 color;
            public bool killable;
            public bool reActive;
        }

        public struct PlanetoideData
        {
            public float shininess;
            public float specularPower;
            public Vector4 lightColor;
            public Vector4 ambientLightColor;

            public Vector3 rot;
            public Vector3 rotVel;
            public Vector3 rotVelStart;

            public Matrix world;

            public int meshIndexTarget;
            public int zolleToKill;
        }

        public struct PlanetoideMeshData
        {
            public float energy;
            public TimeSpan timerParticles;
            public Vector3 impactPosition;
            public Matrix impactRotationMatrix;

            public bool ZollaDestructible;
        }

        /// <summary>
        /// One particle slot: the system it drives, whether it is running, its duration and
        /// next-emission timers, and where and how it is oriented.
        /// </summary>
        public struct structParticlesManager
        {
            public bool Active;
            public ParticleSystem particleSystem;
            public TimeSpan timerDuration;
            public TimeSpan timerNext;
            public Vector3 position;
            public Matrix matrixRotation;
        }

        public enum eParticlesManager
        {
            PlayerFireFeedback = 0,
            CoreExplosion,

            /// <summary>
            /// max takes the value 2, the number of entries before it, so it can serve as the slot
            /// count as long as new entries are added above it.
            /// </summary>
            max
        }

        struct Mirino
        {
            public BaseModel[] model;
            public Vector2[] center;
            public float[] rotation;
        }

        public enum eFallObjectTypeLevParam
        {
            Fall,
            FallMine,
            Mix,
            None,
        }

        public struct LevelParameters
        {
            // waves
            public int UfoWaves;

            // planetoide
            public Vector3 planetoideRotationVelocity;
            public float planetoideRubblesVelocityFactor;
            public float planetoideRubblesVelocityFactorRadial;
            public int planetoideRubblesMaxPerZolla;
            public float planetoideZollaEnergy; // resistenza della zolla
            public float planetoideRubblesScale; // scala pezzi particelle
 
            // barriera
            public Vector3 barrieraMeshRotationVelocity;
            public bool barrieraFeedback;

            // core
            public Vector3 coreRotationVelocity;
            public double coreRubbleEvery_ms;
            public double coreBonusEvery_ms;

            public float coreEnergy;
            public float coreEmissionVelocityFactor;
            public float coreEmissionVelocityFactorRadial;
            public float coreRubblesScale; // scala pezzi particelle

            // skudMesh
            public Vector3 skudCellDestroyedIncrement;

            // BossScreen
            public int bossIndex;

            // FallingObject
            public eFallObjectTypeLevParam fallObjectType;
            public string fallObjectAssetName;
            public int fallObjectRndFactor;
            public int fallObjectEnergy;
            public float fallObjectVelocity;
            public int fallObjectEvery_ms;
        }

        enum eComboState
        {
            Load,
            Ready,
            TransformationIn,
            TransformationOut,
            Activated,
            Unload
        }

        enum eGameMode
        {
            ArcadeMode,
            OneShotMode,
            ForwardMode,
        }

        enum eGameState
        {
            StartIntro,
            Play,
            Pause,
            Continue,
            GameOver
        }

        enum Sounds
        {
            Jetboy_Shot_01,
            Jetboy_Shot_01_powerup,
            Jetboy_Shot_02,
            Jetboy_Shot_02_powerup,
            Jetboy_Shot_Huge,
            Explosion_Zolla_01,
            Explosion_Zolla_02,
            Explosion_Zolla_03,
            Explosion_Zolla_04,
            Explosion_Zolla_05,
            Explosion_Zolla_06,
            Explosion_Zolla_07,
            Ambience_01,
            Jetboy_Bomb_Unavailable,

            /// <summary>
            /// max takes the value 14, the number of cues listed before it; the same holds only
            /// while new cues are inserted above max.
            /// </summary>
            max,
        }

        /// <summary>
        /// Pulses a scale factor from 1.0 up to a chosen maximum several times, then switches
        /// itself off; scaleAdd is what a caller multiplies a drawn element by.
        /// </summary>
        public class InterfaceFeedback
        {
            public float scaleAdd;
            public int counter;
            public bool active;
            float scaleAddMax;

            public InterfaceFeedback()
            {
                active = false;
                scaleAdd = 1.0f;
                counter = 0;

                scaleAddMax = 2.0f;
               
            }

            /// <summary>
            /// Ignored while a pulse is already running, so repeated triggers neither restart it
            /// nor change its maximum mid-pulse.
            /// </summary>
            public void Start(float scale_add_max)
            {
                if (!active)
                {
                    active = true;
                    scaleAdd = 1.0f;
                    counter = 0;
                    scaleAddMax = scale_add_max;
                }
            }

            /// <summary>
            /// Does nothing unless Start has been called; each call advances the pulse by the real
            /// frame time, so its speed is independent of the frame rate.
            /// </summary>
            public void Update(GameTime gameTime)
            {
                float elapsedTimeMs = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

                if (active)
                {
                    const float addConstant = 0.006f;
                    // The scale can overshoot the maximum by up to one frame's increment, because
                    // the check happens before the addition. At 16 ms frames the step is 0.096, so
                    // 1.0 reaches 2.056 after 11 frames and is reset on the 12th.
                    if (scaleAdd < scaleAddMax)
                    {
                        scaleAdd += elapsedTimeMs * addConstant;
                    }
                    else
                    {
                        counter++;
                        scaleAdd = 1.0f;
                        // The counter is checked after it is incremented, so the element completes
                        // four ramps: it stops on the fourth reset, when counter becomes 4.
                        if (counter > 3)
                        {
                            active = false;
                        }
                    }
                }
            }
        }
    };
}
