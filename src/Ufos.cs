#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace AvatarOrbitroid
{
/// <summary>
/// Weapon of a UFO flock. Linear: each UFO fires one shot at the player's position. Radial: each
/// UFO fires rings of shots around itself (see Ufos.SetFireRadial).
/// </summary>
public enum eFireEnemyType
{
    Linear,
    Radial
}

//// A flock of UFOs orbiting the planetoid (at the origin) on a great circle, with its shots and
//// mines. LevelSetup configures it and schedules it with Start; the flock then appears, orbits
//// for a while, leaves, and repeats until its repetitions run out or StopRepetitions is called.
internal class Ufos
{
    #region Constants

    /// <summary>Size of the shot pool. SetFire's max_shots is clamped to it.</summary>
    const int    maxShots = 64;

    /// <summary>Size of the mine pool. Every flock has one, armed or not.</summary>
    const int    maxMines = 8;

    /// <summary>Time a UFO takes to fade in when the flock appears and to fade out when it leaves.</summary>
    const float  fadeMsec = 1000.0f;

    /// <summary>Shots disappear this long after being fired.</summary>
    const double shotLifeMsec = 4000.0;

    /// <summary>
    /// Shot speed in units per millisecond for each unit of SetFire's shot_velocity: 0.01 gives
    /// 0.5 units/ms, so a shot crosses the ~800 units between a UFO and the player in 1.6 s.
    /// </summary>
    const float  shotVelocityScale = 50.0f;

    /// <summary>
    /// Hits a mine takes before it blows up: one, as the giga bomb hits each mine it reaches once
    /// and must clear it.
    /// </summary>
    const int    mineEnergy = 1;

    /// <summary>How long a mine blowing up by its fuse is deadly (explosion.active).</summary>
    const double mineBlastMsec = 300.0;

    /// <summary>How long a mine explosion lasts (explosion.timer, read for the particles).</summary>
    const double mineExplosionMsec = 600.0;

    /// <summary>Energy of each UFO until SetEnergy changes it.</summary>
    const int    defaultEnergy = 10;

    /// <summary>UFOs spin about their own axis at this rate, radians per millisecond.</summary>
    const float  ufoSpinVelocity = 0.003f;

    #endregion

    #region Fields

    /// <summary>
    /// Radius of the flock's orbit around the planetoid center. The flock eases toward a new value
    /// instead of jumping.
    /// </summary>
    public float OrbitRay;

    /// <summary>Linear or radial fire; used when WeaponEquipmentFire is set.</summary>
    public eFireEnemyType FireType;

    /// <summary>The flock fires (see SetFire, SetFireRadial).</summary>
    public bool WeaponEquipmentFire;

    /// <summary>The flock drops mines (see SetMine).</summary>
    public bool WeaponEquipmentMine;

    /// <summary>How long a killed UFO explodes (TimerExplosion) before it goes inactive.</summary>
    public double ExplosionDurationMsec;

    /// <summary>Gap in degrees, along the orbit, between one UFO and the next.</summary>
    public float IntervalFactorBetweenUfo;

    /// <summary>How the UFO models are drawn; NormalMap uses the SetNormalMapParam lighting.</summary>
    public Utils.eDrawMethod FlockDrawMethod;

    /// <summary>
    /// True from Start until the last repetition has ended (or StopRepetitions stopped the
    /// schedule), including the waits before and between repetitions.
    /// </summary>
    public bool start;

    /// <summary>One entry per UFO of the flock.</summary>
    public UfoData[] ufoData;

    /// <summary>The flock's mines.</summary>
    public UfoMines mines;

    GraphicsDevice graphicsDevice;

    // Renderer of a sphere which represents the overall bounding sphere of this entity:
    BoundingSphereRenderer bsr;

    SoundBank soundBank;
    Cue cueBackground;
    float backgroundVolume;

    ShotData[] shots;
    int numShotsMax;
    float shotScale;
    float shotVelocity;

    // Fire timing (SetFire):
    double fireDelayMsec;
    double fireIntervalMsec;
    double fireStaggerMsec;

    // Radial fire (SetFireRadial):
    int   radialShots;
    float radialSpin;
    bool  radialRandomTilt;
    int   radialRings;
    bool  radialAllUfos;
    float radialAngle;

    // Mines (SetMine):
    double mineDropIntervalMsec;
    double mineFuseMsec;
    float  mineDriftVelocity;
    TimeSpan timerMineDrop;
    int    nextMineUfo;

    // Normal map lighting (SetNormalMapParam):
    Vector4 nmLightColor;
    Vector4 nmAmbientLightColor;
    float   nmShininess;
    float   nmSpecularPower;

    // Schedule (Start):
    enum eFlockState { Idle, Waiting, OnStage, Leaving }
    eFlockState flockState;
    TimeSpan timerState;
    double delayMsec;
    double durationMsec;
    double pauseMsec;
    int    repetitions;
    int    repetitionsDone;
    bool   firstRun;
    Vector2 angularVelocity;
    float  velocityFactor;
    float  ufoScale;

    // Orbit (degrees):
    float angleOrbit;
    float anglePlane;
    float orbitCurrent;

    // Energy and kills of the current repetition:
    int originalEnergy;
    int ufoToKill;
    int ufoKilled;

    // The player seen by the last Update (for FireHitPower):
    Chacacter player;

    Random r;

    Collisions fireCollisionTest;

    #endregion

    #region Constructor and Dispose

    // Constructor of a flock.
    // <param name="game">The game object.</param>
    // <param name="content_manager">The content manager used to load content.</param>
    // <param name="graphics_device">The reference to the graphics device used for this entity.</param>
    // <param name="model_name">Asset name of the UFO model (e.g. "Ufo_01").</param>
    // <param name="num_ufos">Number of UFOs in the flock (at least 1; flock 0, the power-up flock, has 1).</param>
    // <param name="bounding_sphere_renderer">Reference to a renderer of a sphere which represents the overall bounding sphere of this entity.</param>
    // <param name="sound_bank">Sound bank of the cues the flock plays.</param>
    public Ufos(Game game, ContentManager content_manager,
                GraphicsDevice graphics_device, string model_name, int num_ufos,
                BoundingSphereRenderer bounding_sphere_renderer, SoundBank sound_bank)
    {
        graphicsDevice = graphics_device;
        bsr = bounding_sphere_renderer;
        soundBank = sound_bank;

        if (num_ufos < 1) { num_ufos = 1; }

        ufoData = new UfoData[num_ufos];
        for (int i = 0; i < ufoData.Length; i++)
        {
            ufoData[i].baseModel = new BaseModel(game, content_manager, model_name, bsr, null, null);
            ufoData[i].baseModel.Active = false;
            ufoData[i].baseModel.Visible = false;
            ufoData[i].baseModel.alpha = 0.0f;
            ufoData[i].baseModel.BoundingSphereRadiusAdjust = 1.0f;
            ufoData[i].baseModel.DrawBounding = false;
            // Collisions tests models whatever Active says, so a UFO collides only while alive.
            ufoData[i].baseModel.CollisionType = CollisionType.None;
        }

        shots = new ShotData[maxShots];
        for (int i = 0; i < shots.Length; i++)
        {
            shots[i].model = new BaseModel(game, content_manager, "Ufo_shot", bsr, null, null);
            shots[i].model.Active = false;
            shots[i].model.Visible = false;
            shots[i].model.DrawBounding = false;
            shots[i].model.CollisionType = CollisionType.BoundingSphere;
        }

        mines = new UfoMines(game, content_manager, maxMines, bsr, sound_bank);

        // Defaults until LevelSetup changes them.
        OrbitRay = 1000.0f;
        orbitCurrent = OrbitRay;
        FireType = eFireEnemyType.Linear;
        WeaponEquipmentFire = false;
        WeaponEquipmentMine = false;
        ExplosionDurationMsec = 300.0;
        IntervalFactorBetweenUfo = 8.0f;
        FlockDrawMethod = Utils.eDrawMethod.Basic;
        originalEnergy = defaultEnergy;

        SetFire(1000, 2000, 100, 20, 1.0f, 0.01f);
        SetFireRadial(10, 0.1f, false, 1, true);
        SetMine(1000, 5000, 0.001f);
        SetNormalMapParam(new Vector4(0.2f, 0.6f, 1.0f, 1.0f), new Vector4(0.4f, 0.4f, 0.4f, 1.0f), 2.0f, 6.0f);

        start = false;
        flockState = eFlockState.Idle;

        r = new Random();

        fireCollisionTest = new Collisions();
    }

    // Release of resources.
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    // Release of resources.
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            StopAllSounds();

            if (ufoData != null)
            {
                for (int i = 0; i < ufoData.Length; i++)
                {
                    if (ufoData[i].baseModel != null)
                    {
                        ufoData[i].baseModel.Dispose();
                        ufoData[i].baseModel = null;
                    }
                }
                ufoData = null;
            }

            if (shots != null)
            {
                for (int i = 0; i < shots.Length; i++)
                {
                    if (shots[i].model != null)
                    {
                        shots[i].model.Dispose();
                        shots[i].model = null;
                    }
                }
                shots = null;
            }

            if (mines != null)
            {
                mines.Dispose();
                mines = null;
            }

            bsr = null;
            soundBank = null;
            player = null;
            r = null;
            fireCollisionTest = null;
        }
    }

    #endregion

    #region Setup

    /////////////////////////////////////
    // Schedule the flock.
    // <param name="delay_msec">Wait before the first appearance.</param>
    // <param name="duration_msec">How long each appearance lasts before the flock leaves (UFOs not killed by then escape).</param>
    // <param name="pause_msec">Wait between the end of one appearance and the next.</param>
    // <param name="num_repetitions">Number of appearances (int.MaxValue, short.MaxValue or 1000: until StopRepetitions).</param>
    // <param name="angular_velocity">X: degrees per millisecond along the orbit; Y: degrees per millisecond the orbit plane turns about the Y axis.</param>
    // <param name="velocity_factor">Multiplies angular_velocity (1 = as given).</param>
    // <param name="scale">Scale of the UFO models.</param>
    public void Start(double delay_msec, double duration_msec, double pause_msec, int num_repetitions,
                      Vector2 angular_velocity, float velocity_factor, float scale)
    {
        start = true;

        delayMsec = delay_msec;
        durationMsec = duration_msec;
        pauseMsec = pause_msec;
        repetitions = num_repetitions;
        repetitionsDone = 0;
        firstRun = true;
        angularVelocity = angular_velocity;
        velocityFactor = velocity_factor;
        ufoScale = scale;

        // A flock already on stage finishes its appearance first; the new schedule's delay then
        // runs from the end of it.
        if (flockState == eFlockState.Idle || flockState == eFlockState.Waiting)
        {
            flockState = eFlockState.Waiting;
            timerState = TimeSpan.FromMilliseconds(delayMsec);
        }
    }

    /////////////////////////////////////
    // No more appearances: a flock on stage finishes the current one, a waiting flock stops now.
    public void StopRepetitions()
    {
        repetitions = 0;

        if (flockState == eFlockState.Waiting)
        {
            flockState = eFlockState.Idle;
        }
        if (flockState == eFlockState.Idle)
        {
            start = false;
        }
    }

    /////////////////////////////////////
    // Fire settings.
    // <param name="fire_delay_msec">Wait, from the flock's appearance, before a UFO's first shot (1 = at once).</param>
    // <param name="fire_interval_msec">Time between two shots (or rings) of the same UFO.</param>
    // <param name="fire_stagger_msec">UFO i fires i * fire_stagger_msec later than the first UFO.</param>
    // <param name="max_shots">Shots of the flock alive at once (clamped to 64).</param>
    // <param name="shot_scale">Scale of the shot models.</param>
    // <param name="shot_velocity">Shot speed; times 50 gives units per millisecond.</param>
    public void SetFire(double fire_delay_msec, double fire_interval_msec, double fire_stagger_msec,
                        float max_shots, float shot_scale, float shot_velocity)
    {
        fireDelayMsec = fire_delay_msec;
        fireIntervalMsec = fire_interval_msec;
        fireStaggerMsec = fire_stagger_msec;
        numShotsMax = (int)MathHelper.Clamp(max_shots, 1, maxShots);
        shotScale = shot_scale;
        shotVelocity = shot_velocity;
    }

    /////////////////////////////////////
    // Radial fire settings (FireType Radial).
    // <param name="num_shots">Shots in each ring.</param>
    // <param name="spin">Radians the ring pattern turns from one ring to the next (spiral).</param>
    // <param name="random_tilt">Each volley tilts its rings by a random angle about the UFO's heading.</param>
    // <param name="num_rings">Rings per volley, tilted 180/num_rings degrees apart about the UFO's heading.</param>
    // <param name="all_ufos">Every UFO fires rings (false: only the first one still alive).</param>
    public void SetFireRadial(int num_shots, float spin, bool random_tilt, int num_rings, bool all_ufos)
    {
        radialShots = Math.Max(1, num_shots);
        radialSpin = spin;
        radialRandomTilt = random_tilt;
        radialRings = Math.Max(1, num_rings);
        radialAllUfos = all_ufos;
    }

    /////////////////////////////////////
    // Mine settings (WeaponEquipmentMine).
    // <param name="drop_interval_msec">Time between two mines dropped by the flock.</param>
    // <param name="fuse_msec">A mine not shot down blows up by itself this long after being dropped.</param>
    // <param name="drift_velocity">Units per millisecond a mine drifts toward the player.</param>
    public void SetMine(double drop_interval_msec, double fuse_msec, float drift_velocity)
    {
        mineDropIntervalMsec = drop_interval_msec;
        mineFuseMsec = fuse_msec;
        mineDriftVelocity = drift_velocity;
    }

    /////////////////////////////////////
    // Energy of every UFO of the flock at each appearance.
    public void SetEnergy(int energy)
    {
        originalEnergy = energy;
    }

    /////////////////////////////////////
    // Lighting for FlockDrawMethod NormalMap.
    public void SetNormalMapParam(Vector4 light_color, Vector4 ambient_light_color, float shininess, float specular_power)
    {
        nmLightColor = light_color;
        nmAmbientLightColor = ambient_light_color;
        nmShininess = shininess;
        nmSpecularPower = specular_power;
    }

    #endregion

    #region Queries

    /////////////////////////////////////
    // True while the flock is on stage or any of its UFO explosions, shots or mines is still alive.
    public bool Active()
    {
        if (flockState == eFlockState.OnStage || flockState == eFlockState.Leaving) { return true; }

        if (ufoData == null) { return false; }

        for (int i = 0; i < ufoData.Length; i++)
        {
            if (ufoData[i].baseModel.Active) { return true; }
        }
        for (int i = 0; i < shots.Length; i++)
        {
            if (shots[i].model.Active) { return true; }
        }
        return mines.AnyActive();
    }

    /////////////////////////////////////
    // Get number of UFOs.
    public int GetNumUfos()
    {
        return ufoData.Length;
    }

    /////////////////////////////////////
    // Get base model.
    public BaseModel GetBaseModel(int index)
    {
        return ufoData[index].baseModel;
    }

    /////////////////////////////////////
    // True once the UFO has been killed in the current appearance.
    public bool Killed(int index)
    {
        return ufoData[index].killed;
    }

    /////////////////////////////////////
    // UFOs of the current appearance not killed yet (escaped ones count as not killed).
    public int UfoToKill()
    {
        return ufoToKill;
    }

    /////////////////////////////////////
    // Energy each UFO starts an appearance with.
    public int GetOriginalFlockEnergy()
    {
        return originalEnergy;
    }

    /////////////////////////////////////
    // Explosion time left of a killed UFO.
    public TimeSpan TimerExplosion(int index)
    {
        return ufoData[index].timerExplosion;
    }

    #endregion

    #region Hits and collisions

    /////////////////////////////////////
    // A shot (or the bomb) hits UFO index: its energy drops by the player's FireHitPower, and at
    // zero or below it is killed and explodes.
    // <param name="flock_perfect">True when this hit killed the last UFO and none of the appearance escaped.</param>
    public void UfoHit(int index, out bool flock_perfect)
    {
        flock_perfect = false;

        if (ufoData[index].baseModel.Active == false || ufoData[index].killed) { return; }

        int power = (player != null) ? player.FireHitPower : 1;
        ufoData[index].energy -= power;

        if (ufoData[index].energy <= 0)
        {
            ufoData[index].energy = 0;
            ufoData[index].killed = true;
            ufoData[index].baseModel.Visible = false;
            ufoData[index].baseModel.CollisionType = CollisionType.None;
            ufoData[index].timerExplosion = TimeSpan.FromMilliseconds(ExplosionDurationMsec);

            ufoToKill--;
            ufoKilled++;

            if (soundBank != null) { soundBank.PlayCue("Ufo_Explosion"); }

            if (ufoKilled == ufoData.Length)
            {
                flock_perfect = true;
            }
        }
    }

    /////////////////////////////////////
    // Shots vs model_test (the player). The first shot touching it is removed and returned in
    // shot_collide. Bounding spheres are used whatever collision_type says.
    public bool FireCollisionTest(BaseModel model_test, CollisionType collision_type, ref BaseModel shot_collide)
    {
        for (int i = 0; i < shots.Length; i++)
        {
            if (shots[i].model.Active)
            {
                if (fireCollisionTest.Check_BS_BS(shots[i].model, model_test))
                {
                    shots[i].model.Active = false;
                    shots[i].model.Visible = false;
                    shot_collide = shots[i].model;
                    return true;
                }
            }
        }

        shot_collide = null;
        return false;
    }

    #endregion

    #region Sound

    /////////////////////////////////////
    // Fades the flock's background sound by speed per millisecond and stops it at zero. Returns
    // true while it is still fading, false once it is silent.
    public bool SoundBackgroundFadeOff(GameTime gameTime, float speed)
    {
        if (cueBackground == null) { return false; }

        backgroundVolume -= speed * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
        if (backgroundVolume > 0.0f) { return true; }

        backgroundVolume = 0.0f;
        StopAllSounds();
        return false;
    }

    /////////////////////////////////////
    // Stops the flock's sounds at once.
    public void StopAllSounds()
    {
        if (cueBackground != null)
        {
            if (!cueBackground.IsDisposed && !cueBackground.IsStopped)
            {
                cueBackground.Stop(AudioStopOptions.Immediate);
            }
            cueBackground = null;
        }
        backgroundVolume = 0.0f;
    }

    #endregion

    #region Update

    /////////////////////////////////////
    // Update the flock.
    // <param name="gameTime">Time passed since the last call to Update.</param>
    // <param name="player_position">Target of linear shots and drifting mines.</param>
    // <param name="player">The player (its FireHitPower is used by UfoHit).</param>
    public void Update(GameTime gameTime, Vector3 player_position, Chacacter player_ref)
    {
        player = player_ref;

        float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

        UpdateSchedule(gameTime);

        bool onStage = (flockState == eFlockState.OnStage || flockState == eFlockState.Leaving);

        if (onStage)
        {
            UpdateOrbit(gameTime, time);

            if (flockState == eFlockState.OnStage)
            {
                if (WeaponEquipmentFire) { UpdateFire(gameTime, player_position); }
                if (WeaponEquipmentMine) { UpdateMineDrop(gameTime); }
            }
        }
        else
        {
            // Explosions of UFOs killed just before the flock left still run out.
            for (int i = 0; i < ufoData.Length; i++)
            {
                UpdateExplosion(i, gameTime);
            }
        }

        UpdateShots(gameTime, time);

        mines.Update(gameTime, player_position);
    }

    // Waits, appearances and leaving.
    void UpdateSchedule(GameTime gameTime)
    {
        switch (flockState)
        {
            case eFlockState.Idle:
                break;

            case eFlockState.Waiting:
                timerState -= gameTime.ElapsedGameTime;
                if (timerState <= TimeSpan.Zero)
                {
                    BeginAppearance();
                }
                break;

            case eFlockState.OnStage:
                timerState -= gameTime.ElapsedGameTime;
                if (timerState <= TimeSpan.Zero)
                {
                    flockState = eFlockState.Leaving;
                }
                if (AnyUfoActive() == false)
                {
                    EndAppearance();
                }
                break;

            case eFlockState.Leaving:
                if (AnyUfoActive() == false)
                {
                    EndAppearance();
                }
                break;
        }
    }

    // A new appearance: every UFO alive, transparent, at full energy, on a random great circle.
    void BeginAppearance()
    {
        flockState = eFlockState.OnStage;
        timerState = TimeSpan.FromMilliseconds(durationMsec);
        firstRun = false;
        repetitionsDone++;

        angleOrbit = (float)r.NextDouble() * 360.0f;
        anglePlane = (float)r.NextDouble() * 360.0f;
        orbitCurrent = OrbitRay;

        ufoToKill = ufoData.Length;
        ufoKilled = 0;

        for (int i = 0; i < ufoData.Length; i++)
        {
            ufoData[i].energy = originalEnergy;
            ufoData[i].killed = false;
            ufoData[i].timerExplosion = TimeSpan.Zero;
            ufoData[i].timerFire = TimeSpan.FromMilliseconds(fireDelayMsec + i * fireStaggerMsec);
            ufoData[i].baseModel.Active = true;
            ufoData[i].baseModel.Visible = true;
            ufoData[i].baseModel.CollisionType = CollisionType.BoundingSphere;
            ufoData[i].baseModel.alpha = 0.0f;
            ufoData[i].baseModel.Scale = ufoScale;
            ufoData[i].baseModel._rotationY = (float)r.NextDouble() * MathHelper.TwoPi;
        }

        timerMineDrop = TimeSpan.FromMilliseconds(mineDropIntervalMsec);

        PlaceUfos();

        StopAllSounds();
        if (soundBank != null)
        {
            cueBackground = soundBank.GetCue("Ufo_Flock_Background");
            cueBackground.Play();
            backgroundVolume = 1.0f;
        }
    }

    // The appearance is over: wait for the next one or stop.
    void EndAppearance()
    {
        StopAllSounds();

        if (start && repetitionsDone < repetitions)
        {
            flockState = eFlockState.Waiting;
            timerState = TimeSpan.FromMilliseconds(firstRun ? delayMsec : pauseMsec);
        }
        else
        {
            flockState = eFlockState.Idle;
            start = false;
        }
    }

    bool AnyUfoActive()
    {
        for (int i = 0; i < ufoData.Length; i++)
        {
            if (ufoData[i].baseModel.Active) { return true; }
        }
        return false;
    }

    // Moves the flock along its orbit, fades UFOs in or out, runs explosions.
    void UpdateOrbit(GameTime gameTime, float time)
    {
        angleOrbit += time * angularVelocity.X * velocityFactor;
        anglePlane += time * angularVelocity.Y * velocityFactor;
        angleOrbit %= 360.0f;
        anglePlane %= 360.0f;

        // A new OrbitRay is reached in about a second.
        orbitCurrent = MathHelper.Lerp(orbitCurrent, OrbitRay, MathHelper.Clamp(time / 1000.0f, 0.0f, 1.0f));

        PlaceUfos();

        for (int i = 0; i < ufoData.Length; i++)
        {
            BaseModel m = ufoData[i].baseModel;

            if (m.Active && !ufoData[i].killed)
            {
                m._rotationY += time * ufoSpinVelocity;

                if (flockState == eFlockState.OnStage)
                {
                    m.alpha = Math.Min(1.0f, m.alpha + time / fadeMsec);
                }
                else
                {
                    // Leaving: a UFO that fades out completely has escaped.
                    m.alpha -= time / fadeMsec;
                    if (m.alpha <= 0.0f)
                    {
                        m.alpha = 0.0f;
                        m.Active = false;
                        m.Visible = false;
                        m.CollisionType = CollisionType.None;
                    }
                }
            }

            UpdateExplosion(i, gameTime);

            if (m.Active) { m.Update(); }
        }
    }

    // Positions and orientations from the orbit angles: UFO i trails the first one by
    // i * IntervalFactorBetweenUfo degrees.
    void PlaceUfos()
    {
        Matrix plane = Matrix.CreateRotationY(MathHelper.ToRadians(anglePlane));

        for (int i = 0; i < ufoData.Length; i++)
        {
            float a = MathHelper.ToRadians(angleOrbit - i * IntervalFactorBetweenUfo);
            Matrix orbit = Matrix.CreateRotationX(a) * plane;

            Vector3 position = Vector3.Transform(new Vector3(0.0f, orbitCurrent, 0.0f), orbit);
            Vector3 up = Vector3.Normalize(position);
            Vector3 forward = Vector3.TransformNormal(Vector3.Backward, orbit);
            if (angularVelocity.X * velocityFactor < 0.0f) { forward = -forward; }

            BaseModel m = ufoData[i].baseModel;
            if (!ufoData[i].killed)
            {
                m.Velocity = forward;
                m.Position = position;
                m.RotationMatrix = Matrix.CreateRotationY(m._rotationY) * Matrix.CreateWorld(Vector3.Zero, forward, up);
            }
        }
    }

    // Explosion countdown of a killed UFO; at its end the UFO goes inactive.
    void UpdateExplosion(int i, GameTime gameTime)
    {
        if (ufoData[i].killed && ufoData[i].baseModel.Active)
        {
            ufoData[i].timerExplosion -= gameTime.ElapsedGameTime;
            if (ufoData[i].timerExplosion <= TimeSpan.Zero)
            {
                ufoData[i].timerExplosion = TimeSpan.Zero;
                ufoData[i].baseModel.Active = false;
                ufoData[i].baseModel.Visible = false;
            }
        }
    }

    // Fire timers of the living UFOs.
    void UpdateFire(GameTime gameTime, Vector3 player_position)
    {
        bool fired = false;
        int firstAlive = -1;

        for (int i = 0; i < ufoData.Length; i++)
        {
            if (!ufoData[i].baseModel.Active || ufoData[i].killed) { continue; }

            if (firstAlive == -1) { firstAlive = i; }

            ufoData[i].timerFire -= gameTime.ElapsedGameTime;
            if (ufoData[i].timerFire > TimeSpan.Zero) { continue; }

            ufoData[i].timerFire = TimeSpan.FromMilliseconds(fireIntervalMsec);

            if (FireType == eFireEnemyType.Linear)
            {
                Vector3 direction = player_position - ufoData[i].baseModel.Position;
                if (direction.LengthSquared() > 0.0f)
                {
                    fired |= FireShot(ufoData[i].baseModel.Position, Vector3.Normalize(direction));
                }
            }
            else
            {
                if (radialAllUfos || i == firstAlive)
                {
                    fired |= FireRings(ufoData[i].baseModel);
                }
            }
        }

        if (FireType == eFireEnemyType.Radial && fired)
        {
            radialAngle += radialSpin;
        }

        if (fired && soundBank != null)
        {
            soundBank.PlayCue("Ufo_Shot");
        }
    }

    // One volley of radial fire: radialRings rings of radialShots shots around the UFO.
    bool FireRings(BaseModel ufo)
    {
        bool fired = false;

        Vector3 up = Vector3.Normalize(ufo.Position);
        Vector3 forward = Vector3.Normalize(ufo.Velocity);
        Vector3 right = Vector3.Cross(forward, up);

        float tiltBase = radialRandomTilt ? (float)r.NextDouble() * MathHelper.Pi : 0.0f;

        for (int k = 0; k < radialRings; k++)
        {
            // Ring k lies in the plane of forward and b: ring 0 (no random tilt) is tangent to
            // the orbit sphere, the others are tilted about the heading.
            float tilt = tiltBase + k * MathHelper.Pi / radialRings;
            Vector3 b = right * (float)Math.Cos(tilt) + up * (float)Math.Sin(tilt);

            for (int s = 0; s < radialShots; s++)
            {
                float phi = MathHelper.TwoPi * s / radialShots + radialAngle;
                Vector3 direction = forward * (float)Math.Cos(phi) + b * (float)Math.Sin(phi);
                fired |= FireShot(ufo.Position, direction);
            }
        }

        return fired;
    }

    // Takes a free shot slot (within the max_shots alive) and launches it.
    bool FireShot(Vector3 position, Vector3 direction)
    {
        int alive = 0;
        int free = -1;
        for (int i = 0; i < shots.Length; i++)
        {
            if (shots[i].model.Active) { alive++; }
            else if (free == -1) { free = i; }
        }

        if (free == -1 || alive >= numShotsMax) { return false; }

        shots[free].model.Active = true;
        shots[free].model.Visible = true;
        shots[free].model.alpha = 1.0f;
        shots[free].model.Scale = shotScale;
        shots[free].model.Position = position;
        shots[free].model.Velocity = direction * shotVelocity * shotVelocityScale;
        shots[free].model.RotationMatrix = Matrix.CreateWorld(Vector3.Zero, direction, Math.Abs(direction.Y) < 0.99f ? Vector3.Up : Vector3.Right);
        shots[free].life = TimeSpan.FromMilliseconds(shotLifeMsec);

        return true;
    }

    // Shots fly straight until their life runs out.
    void UpdateShots(GameTime gameTime, float time)
    {
        for (int i = 0; i < shots.Length; i++)
        {
            if (!shots[i].model.Active) { continue; }

            shots[i].model.Position += time * shots[i].model.Velocity;
            shots[i].life -= gameTime.ElapsedGameTime;
            if (shots[i].life <= TimeSpan.Zero)
            {
                shots[i].model.Active = false;
                shots[i].model.Visible = false;
            }
            else
            {
                shots[i].model.Update();
            }
        }
    }

    // Drops a mine from the living UFOs in turn every mine_drop_interval.
    void UpdateMineDrop(GameTime gameTime)
    {
        timerMineDrop -= gameTime.ElapsedGameTime;
        if (timerMineDrop > TimeSpan.Zero) { return; }

        timerMineDrop = TimeSpan.FromMilliseconds(mineDropIntervalMsec);

        for (int n = 0; n < ufoData.Length; n++)
        {
            int i = (nextMineUfo + n) % ufoData.Length;
            if (ufoData[i].baseModel.Active && !ufoData[i].killed)
            {
                mines.Drop(ufoData[i].baseModel.Position, ufoData[i].baseModel.RotationMatrix, mineFuseMsec, mineDriftVelocity);
                nextMineUfo = i + 1;
                break;
            }
        }
    }

    #endregion

    #region Draw

    /////////////////////////////////////
    // Render the flock, its shots and its mines.
    // <param name="view">View matrix.</param>
    // <param name="projection">Projection matrix.</param>
    // <param name="light_pos">Position of the light.</param>
    public void Draw(Matrix view, Matrix projection, Vector3 light_pos)
    {
        if (Active() == false) { return; }

        float aspect = graphicsDevice.Viewport.AspectRatio;

        for (int i = 0; i < ufoData.Length; i++)
        {
            BaseModel m = ufoData[i].baseModel;
            if (!m.Visible) { continue; }

            if (FlockDrawMethod == Utils.eDrawMethod.NormalMap)
            {
                Matrix o_bone_transforms;
                NormalMapEffectParam eff;

                eff.view              = view;
                eff.projection        = projection;
                eff.lightColor        = nmLightColor;
                eff.lightPosition     = light_pos;
                eff.shininess         = nmShininess;
                eff.specularPower     = nmSpecularPower;
                eff.ambientLightColor = nmAmbientLightColor;
                eff.outAlpha          = m.alpha;

                NormalMap.Draw(m, eff, out o_bone_transforms, graphicsDevice, bsr);
            }
            else
            {
                m.Draw(aspect, view, projection);
            }
        }

        for (int i = 0; i < shots.Length; i++)
        {
            if (shots[i].model.Visible)
            {
                shots[i].model.Draw(aspect, view, projection);
            }
        }

        mines.Draw(aspect, view, projection);
    }

    #endregion

    #region Types

    // One UFO of the flock.
    public struct UfoData
    {
        public BaseModel baseModel;
        public int       energy;
        public bool      killed;
        public TimeSpan  timerExplosion;
        public TimeSpan  timerFire;
    }

    // One enemy shot.
    struct ShotData
    {
        public BaseModel model;
        public TimeSpan  life;
    }

    // Explosion of a mine: deadly while active, drawn (particles) while timer runs.
    public struct MineExplosion
    {
        public bool     active;
        public TimeSpan timer;
    }

    // One mine.
    public struct MineData
    {
        public BaseModel     mine;
        public MineExplosion explosion;
        public int           energy;
        public TimeSpan      fuse;
        public float         drift;
    }

    //// The mines of a flock: dropped from the UFOs, they drift toward the player and blow up when
    //// shot down or when their fuse runs out; a fuse explosion kills the player if close (the game
    //// tests the distance while explosion.active), a mine shot down (or bombed) is harmless.
    public class UfoMines
    {
        public MineData[] arrayMineData;

        SoundBank soundBank;

        public UfoMines(Game game, ContentManager content_manager, int num_mines,
                        BoundingSphereRenderer bounding_sphere_renderer, SoundBank sound_bank)
        {
            soundBank = sound_bank;

            arrayMineData = new MineData[num_mines];
            for (int i = 0; i < arrayMineData.Length; i++)
            {
                arrayMineData[i].mine = new BaseModel(game, content_manager, "Ufo_mine", bounding_sphere_renderer, null, null);
                arrayMineData[i].mine.Active = false;
                arrayMineData[i].mine.Visible = false;
                arrayMineData[i].mine.alpha = 1.0f;
                arrayMineData[i].mine.DrawBounding = false;
                arrayMineData[i].mine.CollisionType = CollisionType.None;
            }
        }

        public void Dispose()
        {
            if (arrayMineData != null)
            {
                for (int i = 0; i < arrayMineData.Length; i++)
                {
                    if (arrayMineData[i].mine != null)
                    {
                        arrayMineData[i].mine.Dispose();
                        arrayMineData[i].mine = null;
                    }
                }
                arrayMineData = null;
            }
            soundBank = null;
        }

        /////////////////////////////////////
        // A hit (shot or bomb): the mine loses one energy point and blows up, harmless, at zero.
        public void Hit(int index)
        {
            if (!arrayMineData[index].mine.Active) { return; }

            arrayMineData[index].energy--;
            if (arrayMineData[index].energy <= 0)
            {
                Explode(index, false);
            }
        }

        internal bool AnyActive()
        {
            for (int i = 0; i < arrayMineData.Length; i++)
            {
                if (arrayMineData[i].mine.Active || arrayMineData[i].explosion.timer > TimeSpan.Zero) { return true; }
            }
            return false;
        }

        // Puts a mine in a free slot; none is dropped when all are busy.
        internal void Drop(Vector3 position, Matrix rotation, double fuse_msec, float drift_velocity)
        {
            for (int i = 0; i < arrayMineData.Length; i++)
            {
                if (!arrayMineData[i].mine.Active && arrayMineData[i].explosion.timer <= TimeSpan.Zero)
                {
                    arrayMineData[i].mine.Active = true;
                    arrayMineData[i].mine.Visible = true;
                    arrayMineData[i].mine.CollisionType = CollisionType.BoundingSphere;
                    arrayMineData[i].mine.Position = position;
                    arrayMineData[i].mine.RotationMatrix = rotation;
                    arrayMineData[i].energy = mineEnergy;
                    arrayMineData[i].fuse = TimeSpan.FromMilliseconds(fuse_msec);
                    arrayMineData[i].drift = drift_velocity;
                    arrayMineData[i].explosion.active = false;
                    arrayMineData[i].explosion.timer = TimeSpan.Zero;
                    return;
                }
            }
        }

        void Explode(int index, bool deadly)
        {
            arrayMineData[index].energy = 0;
            arrayMineData[index].mine.Active = false;
            arrayMineData[index].mine.Visible = false;
            arrayMineData[index].mine.CollisionType = CollisionType.None;
            arrayMineData[index].explosion.active = deadly;
            arrayMineData[index].explosion.timer = TimeSpan.FromMilliseconds(mineExplosionMsec);

            if (soundBank != null) { soundBank.PlayCue("Mine_Explosion"); }
        }

        internal void Update(GameTime gameTime, Vector3 player_position)
        {
            float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            for (int i = 0; i < arrayMineData.Length; i++)
            {
                if (arrayMineData[i].mine.Active)
                {
                    Vector3 toPlayer = player_position - arrayMineData[i].mine.Position;
                    if (toPlayer.LengthSquared() > 1.0f)
                    {
                        arrayMineData[i].mine.Position += Vector3.Normalize(toPlayer) * arrayMineData[i].drift * time;
                    }
                    arrayMineData[i].mine.RotationMatrix = Matrix.CreateRotationY(time * 0.002f) * arrayMineData[i].mine.RotationMatrix;
                    arrayMineData[i].mine.Update();

                    arrayMineData[i].fuse -= gameTime.ElapsedGameTime;
                    if (arrayMineData[i].fuse <= TimeSpan.Zero)
                    {
                        Explode(i, true);
                    }
                }
                else if (arrayMineData[i].explosion.timer > TimeSpan.Zero)
                {
                    arrayMineData[i].explosion.timer -= gameTime.ElapsedGameTime;

                    // Deadly only in the first mineBlastMsec of the explosion.
                    if (arrayMineData[i].explosion.timer <= TimeSpan.FromMilliseconds(mineExplosionMsec - mineBlastMsec))
                    {
                        arrayMineData[i].explosion.active = false;
                    }
                    if (arrayMineData[i].explosion.timer <= TimeSpan.Zero)
                    {
                        arrayMineData[i].explosion.timer = TimeSpan.Zero;
                        arrayMineData[i].explosion.active = false;
                    }
                }
            }
        }

        internal void Draw(float aspect, Matrix view, Matrix projection)
        {
            for (int i = 0; i < arrayMineData.Length; i++)
            {
                if (arrayMineData[i].mine.Visible)
                {
                    arrayMineData[i].mine.Draw(aspect, view, projection);
                }
            }
        }
    }

    #endregion
}

}
