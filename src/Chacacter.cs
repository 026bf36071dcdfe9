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
    /// The player's guns. PowerGun is the normal gun (Shot_01, or Shot_02 while the weapon
    /// power-up is held); UltraGun is the gun of the huge Jetboy during the combo (Shot_03).
    /// </summary>
    public enum eFireType
    {
        PowerGun,
        UltraGun,
    }

    /// <summary>
    /// The states of the player. Alive is the same value as Play: the collision tests ask for
    /// Alive, the rest of the game sets and tests Play.
    /// </summary>
    public enum ePlayerState
    {
        Play,
        Alive = Play,
        /// <summary>Respawn or continue: blinking, not hittable, moving back to the orbit.</summary>
        Invulnerability,
        /// <summary>Not hittable and not blinking (combo transformation, level end).</summary>
        InvulnerabilityNoBlink,
        /// <summary>Just killed: hidden while the explosion plays.</summary>
        KilledPause,
    }

//// The main character: the Jetboy orbiting the planetoid, its gun and its numbers (score, lives,
//// bombs, multiplier...). It is a BaseModel for the camera (Camera.TargetObject) and holds one
//// model per look: the normal and the huge Jetboy.
internal class Chacacter : BaseModel
{
    #region Constants

    /// <summary>
    /// Bombs are shown with the textures if_bomb_00..03, so the count stays within 0..3.
    /// </summary>
    const int maxBombs = 3;

    /// <summary>
    /// Lives and multiplier are shown with two digits.
    /// </summary>
    const int maxTwoDigits = 99;

    /// <summary>
    /// Speed of a shot in units per millisecond: 83 units per 60 Hz frame, less than the length
    /// of a shot (the shot models are 84 long at the scales they are fired), so a shot can not
    /// jump over a target between two collision tests.
    /// </summary>
    const float shotVelocity = 5.0f;

    /// <summary>
    /// Shortest flight of a shot, for a player that is very close to the planet centre.
    /// </summary>
    const float shotRangeMin = 500.0f;

    /// <summary>
    /// The three shot models, in the order given to SetFire.
    /// </summary>
    const int shotNormal  = 0;
    const int shotPowerup = 1;
    const int shotUltra   = 2;
    const int shotKinds   = 3;

    #endregion

    #region Fields

    // One model per look, indexed by ModelTypeIndex (eModelType order).
    BaseModel[] models;
    int modelTypeIndex;

    // The game's sound bank. The shot cues (Jetboy_Shot_01, _01_powerup, _Huge) are started and
    // stopped by GameplayScreen.HandleInput as the fire button is held, so none is played here.
    SoundBank soundBank;

    // Orbit: the player stands at planetCenter + (its backward axis) * orbitRay, so its forward
    // axis (-Z) always points at the planet centre.
    Vector3 planetCenter;
    float orbitRay;
    // orientation follows orientationTarget (moved by RotateAngleX/Y) with the motion blend.
    Quaternion orientation;
    Quaternion orientationTarget;

    /// <summary>
    /// Time constant in milliseconds with which the orbit follows the stick: each update moves
    /// ms / MotionBlendAmount of the way to the steered orientation (0 follows at once).
    /// </summary>
    public float MotionBlendAmount;

    /// <summary>
    /// True from a RotateAngleX/Y call until the next UpdateMovement: the stick moved the player.
    /// </summary>
    public bool press_move;

    /// <summary>
    /// True from FireShot to FireReset: the fire button is held (the shots are collision-tested
    /// only then).
    /// </summary>
    public bool press_fire;

    // Numbers
    int score;
    int life;
    int bomb;
    int multiplier;
    bool weaponPowerup;

    /// <summary>Continues left.</summary>
    public int Continue;

    /// <summary>Perfect flocks collected toward the combo (index of texIfCombo).</summary>
    public int comboCounter;

    /// <summary>Charge toward the next giga bomb, kept by the bonuses that fill it.</summary>
    public int BombRecharger;

    /// <summary>Points scored in the current level (every increase of Score).</summary>
    public double partialScore;

    /// <summary>Points of the current level that came from collected bonuses.</summary>
    public double partialScoreBonus;

    /// <summary>Perfect flocks of the current level.</summary>
    public int partialNumPerfect;

    /// <summary>
    /// Change flags: true from the change until the next Update(GameTime), so GameplayScreen's
    /// UpdatePlayer, which reads them just before Player.Update, sees each change once. The
    /// setters raise them (one more life, one more bomb, a higher multiplier, the power-up
    /// gained); a bonus may also raise them itself.
    /// </summary>
    public bool changedLives;
    public bool changedBombs;
    public bool changedMultiplier;
    public bool changedPowerup;

    /// <summary>
    /// The state of the player; GameplayScreen moves it between the states.
    /// </summary>
    public new ePlayerState State;

    /// <summary>
    /// Invulnerability left in milliseconds, counted down to exactly 0 by Update.
    /// GameplayScreen ends the invulnerable states when it reads 0.
    /// </summary>
    public double InvulnerabilityMilliseconds;

    // Fire
    ShotData[] shots;
    int shotsPerKind;
    eFireType fireType;
    double fireFrequency;       // milliseconds between two shots
    double fireTimer;           // milliseconds before the next shot may leave
    float fireMuzzleOffset;
    float fireScale;
    float fireSpread;
    float fireSpinVelocity;
    float fireScaleVelocity;
    int fireHitPower;

    Collisions fireCollisionTest;

    Random r;

    #endregion

    #region Initialization

    // Constructor of the character.
    // <param name="game">The game object.</param>
    // <param name="content_manager">The content manager used to load the models.</param>
    // <param name="model_names">The models of the looks: normal first, then huge.</param>
    // <param name="bounding_sphere_renderer">Renderer of the bounding spheres (may be null).</param>
    // <param name="bounding_box_renderer">Renderer of the bounding boxes (may be null).</param>
    // <param name="sound_bank">The sound bank of the game.</param>
    public Chacacter(Game game, ContentManager content_manager, string[] model_names,
                     BoundingSphereRenderer bounding_sphere_renderer,
                     BoundingBoxRenderer bounding_box_renderer,
                     SoundBank sound_bank)
        : base()
    {
        models = new BaseModel[model_names.Length];
        for (int i = 0; i < models.Length; i++)
        {
            models[i] = new BaseModel(game, content_manager, model_names[i], bounding_sphere_renderer, bounding_box_renderer, null);
            models[i].CollisionType = CollisionType.None;
            models[i].Active = true;
            models[i].Visible = true;
            models[i].DrawBounding = false;
        }
        modelTypeIndex = (int)eModelType.Jetboy;

        soundBank = sound_bank;

        Position = Vector3.Zero;
        RotationMatrix = Matrix.Identity;
        Scale = 1.0f;
        alpha = 1.0f;
        Active = true;
        Visible = true;
        CollisionType = CollisionType.None;

        orientation = Quaternion.Identity;
        orientationTarget = Quaternion.Identity;
        MotionBlendAmount = 0.0f;

        multiplier = 1;
        State = ePlayerState.Play;

        fireCollisionTest = new Collisions();
        r = new Random();
    }

    // Creates the shots: num_shots of each of the three shot models.
    // <param name="game">The game object.</param>
    // <param name="content_manager">The content manager used to load the models.</param>
    // <param name="graphics_device">The graphics device (the shots are drawn by DrawFire).</param>
    // <param name="shot_normal">Model of the normal shot.</param>
    // <param name="shot_powerup">Model of the shot with the weapon power-up.</param>
    // <param name="shot_ultra">Model of the ultra gun shot.</param>
    // <param name="num_shots">Shots of each model that can fly at the same time.</param>
    public void SetFire(Game game, ContentManager content_manager, GraphicsDevice graphics_device,
                        string shot_normal, string shot_powerup, string shot_ultra, int num_shots,
                        BoundingSphereRenderer bounding_sphere_renderer,
                        BoundingBoxRenderer bounding_box_renderer)
    {
        DisposeShots();

        string[] names = { shot_normal, shot_powerup, shot_ultra };

        shotsPerKind = num_shots;
        shots = new ShotData[shotKinds * num_shots];
        for (int i = 0; i < shots.Length; i++)
        {
            shots[i].model = new BaseModel(game, content_manager, names[i / num_shots], bounding_sphere_renderer, bounding_box_renderer, null);
            shots[i].model.CollisionType = CollisionType.BoundingSphere;
            shots[i].model.BoundingSphereRadiusAdjust = 1.0f;
            shots[i].model.DrawBounding = false;
            shots[i].model.Active = false;
            shots[i].model.Visible = false;
            shots[i].model.alpha = 1.0f;
        }

        // Until the first FireSetUp: the normal gun.
        FireSetUp(eFireType.PowerGun, 120, 90, 0.2f, 0f, 0.01f, 0f, 5);
        FireReset();
    }

    // Release of resources: the models of the looks and of the shots.
    public override void Dispose()
    {
        DisposeShots();

        if (models != null)
        {
            for (int i = 0; i < models.Length; i++)
            {
                if (models[i] != null)
                {
                    models[i].Dispose();
                    models[i] = null;
                }
            }
            models = null;
        }

        soundBank = null;
        fireCollisionTest = null;
        r = null;

        base.Dispose();
    }

    void DisposeShots()
    {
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
    }

    #endregion

    #region Numbers

    /// <summary>
    /// The score. Every increase also counts in partialScore.
    /// </summary>
    public int Score
    {
        get { return score; }
        set
        {
            if (value > score)
            {
                partialScore += value - score;
            }
            score = Math.Max(0, value);
        }
    }

    /// <summary>
    /// Lives left (0..99). One more life raises changedLives; a refill such as the continue's
    /// Life = 3 does not.
    /// </summary>
    public int Life
    {
        get { return life; }
        set
        {
            int v = MathHelper.Clamp(value, 0, maxTwoDigits);
            if (v == life + 1)
            {
                changedLives = true;
            }
            life = v;
        }
    }

    /// <summary>
    /// Giga bombs left (0..3). One more bomb raises changedBombs; the load's Bomb = 3 does not.
    /// </summary>
    public int Bomb
    {
        get { return bomb; }
        set
        {
            int v = MathHelper.Clamp(value, 0, maxBombs);
            if (v == bomb + 1)
            {
                changedBombs = true;
            }
            bomb = v;
        }
    }

    /// <summary>
    /// Score multiplier (1..99). A higher value raises changedMultiplier.
    /// </summary>
    public int Multiplier
    {
        get { return multiplier; }
        set
        {
            int v = MathHelper.Clamp(value, 1, maxTwoDigits);
            if (v > multiplier)
            {
                changedMultiplier = true;
            }
            multiplier = v;
        }
    }

    /// <summary>
    /// The weapon power-up (Shot_02). Gaining it raises changedPowerup.
    /// </summary>
    public bool WeaponPowerup
    {
        get { return weaponPowerup; }
        set
        {
            if (value && !weaponPowerup)
            {
                changedPowerup = true;
            }
            weaponPowerup = value;
        }
    }

    /// <summary>
    /// Damage of one shot of the current gun (set by FireSetUp).
    /// </summary>
    public int FireHitPower
    {
        get { return fireHitPower; }
    }

    #endregion

    #region Orbit

    /// <summary>
    /// Distance from the planet centre.
    /// </summary>
    public float OrbitRay
    {
        get { return orbitRay; }
        set
        {
            orbitRay = value;
            UpdatePosition();
        }
    }

    /// <summary>
    /// Which model is drawn: 0 the normal Jetboy, 1 the huge one (eModelType).
    /// </summary>
    public int ModelTypeIndex
    {
        get { return modelTypeIndex; }
        set { modelTypeIndex = MathHelper.Clamp(value, 0, models.Length - 1); }
    }

    /////////////////////////////////////
    // Sets the planet to orbit and the orbit radius.
    // <param name="planet_center">Centre of the planet.</param>
    // <param name="orbit_ray">Distance from the centre.</param>
    public void SetPlanetTarget(Vector3 planet_center, float orbit_ray)
    {
        planetCenter = planet_center;
        orbitRay = orbit_ray;
        UpdatePosition();
    }

    /////////////////////////////////////
    // Steers sideways around the planet: positive degrees move the player to its right.
    public void RotateAngleX(float angle)
    {
        Quaternion step = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(angle));
        // The step is a rotation in the player's own frame, applied before its orientation.
        orientationTarget = Quaternion.Normalize(Quaternion.Concatenate(step, orientationTarget));
        press_move = true;
    }

    /////////////////////////////////////
    // Steers up and down around the planet: negative degrees move the player up.
    public void RotateAngleY(float angle)
    {
        Quaternion step = Quaternion.CreateFromAxisAngle(Vector3.Right, MathHelper.ToRadians(angle));
        orientationTarget = Quaternion.Normalize(Quaternion.Concatenate(step, orientationTarget));
        press_move = true;
    }

    /////////////////////////////////////
    // Moves the player toward the steered orientation and recomputes Position and RotationMatrix.
    public void UpdateMovement(GameTime gameTime)
    {
        float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

        float amount = 1.0f;
        if (MotionBlendAmount > 0.0f)
        {
            amount = MathHelper.Clamp(time / MotionBlendAmount, 0.0f, 1.0f);
        }
        orientation = Quaternion.Normalize(Quaternion.Slerp(orientation, orientationTarget, amount));

        UpdatePosition();

        press_move = false;
    }

    void UpdatePosition()
    {
        RotationMatrix = Matrix.CreateFromQuaternion(orientation);
        Position = planetCenter + Vector3.Transform(Vector3.Backward, orientation) * orbitRay;
    }

    #endregion

    #region Update and Draw

    /////////////////////////////////////
    // Update the character: clears the change flags, counts the invulnerability down and moves
    // the models with the player.
    public void Update(GameTime gameTime)
    {
        double time = gameTime.ElapsedGameTime.TotalMilliseconds;

        changedLives = false;
        changedBombs = false;
        changedMultiplier = false;
        changedPowerup = false;

        if (InvulnerabilityMilliseconds > 0)
        {
            InvulnerabilityMilliseconds -= time;
        }
        if (InvulnerabilityMilliseconds < 0)
        {
            InvulnerabilityMilliseconds = 0;
        }

        for (int i = 0; i < models.Length; i++)
        {
            models[i].Position = Position;
            models[i].RotationMatrix = RotationMatrix;
            models[i].Scale = Scale;
            models[i].alpha = alpha;
            models[i].Update();
        }
    }

    /////////////////////////////////////
    // Render the model of the current look.
    public override void Draw(float aspect_ratio, Matrix view, Matrix projection)
    {
        if (models == null || !Visible || alpha <= 0.0f) { return; }

        BaseModel model = models[modelTypeIndex];
        model.Position = Position;
        model.RotationMatrix = RotationMatrix;
        model.Scale = Scale;
        model.alpha = alpha;
        model.Draw(aspect_ratio, view, projection);
    }

    #endregion

    #region Fire

    /////////////////////////////////////
    // Sets the gun; called on every frame the fire button is held. The shots already flying keep
    // their own look.
    // <param name="fire_type">PowerGun (Shot_01, Shot_02 with the power-up) or UltraGun (Shot_03).</param>
    // <param name="frequency">Milliseconds between two shots.</param>
    // <param name="muzzle_offset">Units ahead of the player where a shot appears.</param>
    // <param name="scale">Scale of the shot model.</param>
    // <param name="spread">Largest random deviation of a shot from the player's forward axis, radians.</param>
    // <param name="spin_velocity">Spin of a shot around its flight axis, radians per millisecond.</param>
    // <param name="scale_velocity">Growth of a shot, in starting scales per second.</param>
    // <param name="hit_power">Damage of one shot (FireHitPower).</param>
    public void FireSetUp(eFireType fire_type, double frequency, int muzzle_offset, float scale,
                          float spread, float spin_velocity, float scale_velocity, int hit_power)
    {
        fireType = fire_type;
        fireFrequency = frequency;
        fireMuzzleOffset = muzzle_offset;
        fireScale = scale;
        fireSpread = spread;
        fireSpinVelocity = spin_velocity;
        fireScaleVelocity = scale_velocity;
        fireHitPower = hit_power;
    }

    /////////////////////////////////////
    // Fire button held: a shot leaves when the gun is ready (every fireFrequency ms).
    public void FireShot()
    {
        press_fire = true;

        if (shots == null || fireTimer > 0) { return; }

        int kind;
        if (fireType == eFireType.UltraGun)
            kind = shotUltra;
        else if (weaponPowerup)
            kind = shotPowerup;
        else
            kind = shotNormal;

        // First free shot of this kind; with none free the gun waits.
        for (int i = kind * shotsPerKind; i < (kind + 1) * shotsPerKind; i++)
        {
            if (shots[i].model.Active == false)
            {
                Launch(i);
                // The remainder carries over, so a gun faster than the frame rate keeps its
                // rate on average; a long stall does not pile up shots.
                fireTimer += fireFrequency;
                if (fireTimer < 0) fireTimer = 0;
                break;
            }
        }
    }

    void Launch(int i)
    {
        // The shot leaves along the player's forward axis (toward the planet centre), turned
        // by a random deviation of up to fireSpread.
        Matrix deviation = Matrix.Identity;
        if (fireSpread > 0.0f)
        {
            deviation = Matrix.CreateRotationX((float)(r.NextDouble() * 2.0 - 1.0) * fireSpread) *
                        Matrix.CreateRotationY((float)(r.NextDouble() * 2.0 - 1.0) * fireSpread);
        }
        Matrix rotation = deviation * RotationMatrix;
        Vector3 direction = Vector3.Normalize(Vector3.Transform(Vector3.Forward, rotation));

        BaseModel shot = shots[i].model;
        shot.Position = Position + Vector3.Normalize(Vector3.Transform(Vector3.Forward, RotationMatrix)) * fireMuzzleOffset;
        shot.Velocity = direction * shotVelocity;
        shot.RotationMatrix = rotation;
        shot.Scale = fireScale;
        shot.alpha = 1.0f;
        shot.Active = true;
        shot.Visible = true;
        shot.Update();

        shots[i].rotation = rotation;
        shots[i].spin = 0.0f;
        shots[i].spinVelocity = fireSpinVelocity;
        shots[i].startScale = fireScale;
        shots[i].scaleVelocity = fireScaleVelocity;
        shots[i].travelled = 0.0f;
        // The shot flies down to the planet centre, unless it hits something first.
        shots[i].range = Math.Max(shotRangeMin, Vector3.Distance(shot.Position, planetCenter));
    }

    /////////////////////////////////////
    // Fire button released: the gun is ready again at once on the next press.
    public void FireReset()
    {
        press_fire = false;
        fireTimer = 0;
    }

    /////////////////////////////////////
    // Moves the shots; a shot ends at the end of its range.
    public void UpdateFire(GameTime gameTime)
    {
        if (shots == null) { return; }

        float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

        if (fireTimer > 0)
        {
            fireTimer -= time;
        }

        for (int i = 0; i < shots.Length; i++)
        {
            BaseModel shot = shots[i].model;
            if (shot.Active == false) { continue; }

            // Velocity is in units per millisecond.
            shot.Position += shot.Velocity * time;
            shots[i].travelled += shotVelocity * time;

            shots[i].spin += shots[i].spinVelocity * time;
            shot.RotationMatrix = Matrix.CreateRotationZ(shots[i].spin) * shots[i].rotation;

            shot.Scale += shots[i].startScale * shots[i].scaleVelocity * time / 1000.0f;

            if (shots[i].travelled >= shots[i].range)
            {
                shot.Active = false;
                shot.Visible = false;
            }
            else
            {
                shot.Update();
            }
        }
    }

    /////////////////////////////////////
    // Render the flying shots (additive, without writing depth).
    public void DrawFire(float aspect_ratio, Matrix view, Matrix projection, GraphicsDevice graphics_device)
    {
        if (shots == null) { return; }

        graphics_device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        graphics_device.RenderState.AlphaBlendEnable = true;
        graphics_device.RenderState.AlphaTestEnable = true;
        graphics_device.RenderState.DepthBufferWriteEnable = false;
        graphics_device.RenderState.DepthBufferEnable = true;
        graphics_device.RenderState.SourceBlend = Blend.SourceAlpha;
        graphics_device.RenderState.DestinationBlend = Blend.One;

        for (int i = 0; i < shots.Length; i++)
        {
            if (shots[i].model.Visible)
            {
                shots[i].model.Draw(aspect_ratio, view, projection);
            }
        }

        graphics_device.RenderState.AlphaBlendEnable = false;
        graphics_device.RenderState.AlphaTestEnable = false;
        graphics_device.RenderState.SourceBlend = Blend.One;
        graphics_device.RenderState.DestinationBlend = Blend.Zero;
        graphics_device.RenderState.DepthBufferWriteEnable = true;
    }

    /////////////////////////////////////////
    // Shots vs model collision test. The first flying shot that touches model_test ends there and
    // is handed back in shot_collide (its Position, Velocity and RotationMatrix tell where and
    // how it hit); shot_collide is null when no shot touches it. The model's CollisionData tells
    // which of its meshes were touched.
    public bool FireCollisionTest(BaseModel model_test, ref BaseModel shot_collide)
    {
        if (shots != null && model_test != null)
        {
            for (int i = 0; i < shots.Length; i++)
            {
                if (shots[i].model.Active == true)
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
        }

        shot_collide = null;

        return false;
    }

    // A shot: its model (Active while it flies) and its flight.
    struct ShotData
    {
        public BaseModel model;
        public Matrix    rotation;      // orientation at launch, without the spin
        public float     spin;
        public float     spinVelocity;
        public float     startScale;
        public float     scaleVelocity;
        public float     travelled;
        public float     range;
    }

    #endregion
}

}
