#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace AvatarOrbitroid
{
//// A burst of bonus pieces (points, multiplier, bomb charge, lives, power-up). Start throws the
//// pieces out like rubble; after a short spread they are drawn to the player (magnet) and
//// collected on contact, each applying its effect to the player.
internal class Bonus
{
    #region Constants

    /// <summary>Pieces a single Start can throw out; larger requests are clamped.</summary>
    const int   maxPieces = 48;

    /// <summary>Pieces fly out freely this long before the magnet pulls them.</summary>
    const float spreadMsec = 700.0f;

    /// <summary>Uncollected pieces fade out and vanish after this long.</summary>
    const float lifeMsec = 10000.0f;

    /// <summary>The last part of the life in which a piece fades out.</summary>
    const float fadeMsec = 1000.0f;

    /// <summary>Magnet acceleration toward the player, units per ms per ms.</summary>
    const float magnetAcceleration = 0.004f;

    /// <summary>Highest speed the magnet gives a piece, units per ms (the player moves at 0.2).</summary>
    const float magnetMaxSpeed = 1.2f;

    /// <summary>A piece closer than this to the player is collected.</summary>
    const float collectDistance = 150.0f;

    /// <summary>Points of one points piece at value class 0 (times value class + 1, times the multiplier).</summary>
    const int   pointsPerPiece = 50;

    /// <summary>Bomb-charge pieces needed for one bomb.</summary>
    const int   bombRechargeFull = 10;

    /// <summary>Most bombs the player can hold (the HUD has images for 0 to 3).</summary>
    const int   maxBombs = 3;

    /// <summary>Highest multiplier and lives (the HUD shows two digits).</summary>
    const int   maxTwoDigits = 99;

    #endregion

    #region Fields

    /// <summary>
    /// True from Start until the last piece has been collected or has faded out. Update and Draw
    /// do nothing when it is false.
    /// </summary>
    public bool Active;

    enum ePieceType { Points, Multiplier, BombCharge, Life, PowerUp }

    struct PieceData
    {
        public ePieceType type;
        public bool       active;
        public Vector3    position;
        public Vector3    velocity;
        public float      age;
        public float      alpha;
        public float      spin;
    }

    PieceData[] pieces;
    int numPieces;

    /// <summary>Value class of the points pieces of the current burst.</summary>
    int pointsValue;

    GraphicsDevice graphicsDevice;

    // Renderer of a sphere which represents the overall bounding sphere of this entity:
    BoundingSphereRenderer bsr;

    SoundBank soundBank;

    /// <summary>One model drawn once for every visible piece.</summary>
    BaseModel model;

    Chacacter player;

    Random r;

    #endregion

    #region Constructor and Dispose

    // Constructor of a bonus.
    // <param name="game">The game object.</param>
    // <param name="content_manager">The content manager used to load content.</param>
    // <param name="graphics_device">The reference to the graphics device used for this entity.</param>
    // <param name="bounding_sphere_renderer">Reference to a renderer of a sphere which represents the overall bounding sphere of this entity.</param>
    // <param name="sound_bank">Sound bank ("Bonus_Take").</param>
    public Bonus(Game game, ContentManager content_manager, GraphicsDevice graphics_device,
                 BoundingSphereRenderer bounding_sphere_renderer, SoundBank sound_bank)
    {
        Active = false;

        graphicsDevice = graphics_device;
        bsr = bounding_sphere_renderer;
        soundBank = sound_bank;

        model = new BaseModel(game, content_manager, "Bonus_01", bsr, null, null);
        model.Active = false;
        model.Visible = false;
        model.DrawBounding = false;

        pieces = new PieceData[maxPieces];

        r = new Random();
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
            if (model != null)
            {
                model.Dispose();
                model = null;
            }
            pieces = null;
            bsr = null;
            soundBank = null;
            player = null;
            r = null;
        }
    }

    #endregion

    #region Start

    /////////////////////////////////////
    // Start the bonus.
    // <param name="position">Where the pieces appear.</param>
    // <param name="direction">Main direction the pieces fly out in (need not be normalized).</param>
    // <param name="rotation_matrix">Orientation the radial spread is taken around.</param>
    // <param name="velocity_factor">Speed of the pieces while they spread, units per ms.</param>
    // <param name="velocity_factor_radial">How much the pieces spread sideways from direction.</param>
    // <param name="num_points">Points pieces.</param>
    // <param name="points_value">Value class of the points pieces: each is worth 50 * (value + 1) * Multiplier.</param>
    // <param name="num_bomb_charges">Bomb-charge pieces: 10 collected make a bomb.</param>
    // <param name="num_lives">Extra-life pieces.</param>
    // <param name="num_multipliers">Multiplier pieces: +1 multiplier each.</param>
    // <param name="num_powerups">Power-up pieces: weapon power-up.</param>
    // <param name="player">The player the pieces fly to.</param>
    public void Start(Vector3 position, Vector3 direction, Matrix rotation_matrix,
                      float velocity_factor, float velocity_factor_radial,
                      int num_points, int points_value, int num_bomb_charges, int num_lives,
                      int num_multipliers, int num_powerups, Chacacter player_ref)
    {
        player = player_ref;
        pointsValue = Math.Max(0, points_value);

        numPieces = 0;
        AddPieces(ePieceType.PowerUp, num_powerups);
        AddPieces(ePieceType.Life, num_lives);
        AddPieces(ePieceType.Multiplier, num_multipliers);
        AddPieces(ePieceType.BombCharge, num_bomb_charges);
        AddPieces(ePieceType.Points, num_points);

        if (numPieces == 0) { return; }

        Active = true;

        for (int i = 0; i < numPieces; i++)
        {
            // Same spread as the rubbles: a random yaw and pitch around rotation_matrix.
            Vector3 spiral_x = Vector3.Normalize(Vector3.Transform(Vector3.Left, Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(r.Next(0, 360)), 0.0f, 0.0f) * rotation_matrix));
            Vector3 spiral_y = Vector3.Normalize(Vector3.Transform(Vector3.Up,   Matrix.CreateFromYawPitchRoll(0.0f, MathHelper.ToRadians(r.Next(0, 360)), 0.0f) * rotation_matrix));

            Vector3 v = direction + (spiral_x + spiral_y) * velocity_factor_radial;
            if (v.LengthSquared() < 0.000001f)
            {
                v = spiral_x;
            }

            pieces[i].active   = true;
            pieces[i].position = position;
            pieces[i].velocity = Vector3.Normalize(v) * velocity_factor;
            pieces[i].age      = 0.0f;
            pieces[i].alpha    = 1.0f;
            pieces[i].spin     = (float)r.NextDouble() * MathHelper.TwoPi;
        }
    }

    // Appends count pieces of a type, up to maxPieces.
    void AddPieces(ePieceType type, int count)
    {
        for (int i = 0; i < count && numPieces < pieces.Length; i++)
        {
            pieces[numPieces].type = type;
            numPieces++;
        }
    }

    #endregion

    #region Update

    /////////////////////////////////////
    // Update the pieces.
    // <param name="gameTime">Time passed since the last call to Update.</param>
    public void Update(GameTime gameTime)
    {
        if (Active == false) { return; }

        Active = false;

        float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
        bool taken = false;

        for (int i = 0; i < numPieces; i++)
        {
            if (!pieces[i].active) { continue; }

            pieces[i].age += time;
            pieces[i].spin += time * 0.004f;

            if (pieces[i].age > spreadMsec && player != null)
            {
                // Magnet: accelerate toward the player, keeping the speed under magnetMaxSpeed.
                Vector3 toPlayer = player.Position - pieces[i].position;
                if (toPlayer.LengthSquared() > 0.0f)
                {
                    pieces[i].velocity += Vector3.Normalize(toPlayer) * magnetAcceleration * time;
                    if (pieces[i].velocity.Length() > magnetMaxSpeed)
                    {
                        pieces[i].velocity = Vector3.Normalize(pieces[i].velocity) * magnetMaxSpeed;
                    }
                }
            }

            pieces[i].position += pieces[i].velocity * time;

            if (player != null && Vector3.Distance(pieces[i].position, player.Position) < collectDistance)
            {
                Collect(pieces[i].type);
                pieces[i].active = false;
                taken = true;
                continue;
            }

            if (pieces[i].age > lifeMsec - fadeMsec)
            {
                pieces[i].alpha = MathHelper.Clamp((lifeMsec - pieces[i].age) / fadeMsec, 0.0f, 1.0f);
                if (pieces[i].alpha <= 0.0f)
                {
                    pieces[i].active = false;
                    continue;
                }
            }

            Active = true;
        }

        if (taken && soundBank != null)
        {
            soundBank.PlayCue("Bonus_Take");
        }
    }

    // Applies one collected piece to the player and raises its change flag.
    void Collect(ePieceType type)
    {
        switch (type)
        {
            case ePieceType.Points:
                int points = pointsPerPiece * (pointsValue + 1) * player.Multiplier;
                player.Score += points;
                player.partialScoreBonus += points;
                break;

            case ePieceType.Multiplier:
                if (player.Multiplier < maxTwoDigits)
                {
                    player.Multiplier++;
                    player.changedMultiplier = true;
                }
                break;

            case ePieceType.BombCharge:
                player.BombRecharger++;
                if (player.BombRecharger >= bombRechargeFull)
                {
                    player.BombRecharger = 0;
                    if (player.Bomb < maxBombs)
                    {
                        player.Bomb++;
                        player.changedBombs = true;
                    }
                }
                break;

            case ePieceType.Life:
                if (player.Life < maxTwoDigits)
                {
                    player.Life++;
                    player.changedLives = true;
                }
                break;

            case ePieceType.PowerUp:
                if (!player.WeaponPowerup)
                {
                    player.WeaponPowerup = true;
                    player.changedPowerup = true;
                }
                break;
        }
    }

    #endregion

    #region Draw

    /////////////////////////////////////
    // Render the pieces, each type with its own light color and size.
    // <param name="view">View matrix.</param>
    // <param name="projection">Projection matrix.</param>
    // <param name="light_pos">Position of the light.</param>
    public void Draw(Matrix view, Matrix projection, Vector3 light_pos)
    {
        if (Active == false) { return; }

        for (int i = 0; i < numPieces; i++)
        {
            if (!pieces[i].active) { continue; }

            Vector4 color;
            float scale;
            switch (pieces[i].type)
            {
                case ePieceType.Multiplier: color = new Vector4(1.0f, 0.6f, 0.1f, 1.0f); scale = 1.5f; break;
                case ePieceType.BombCharge: color = new Vector4(1.0f, 0.2f, 0.2f, 1.0f); scale = 1.2f; break;
                case ePieceType.Life:       color = new Vector4(0.1f, 1.0f, 0.2f, 1.0f); scale = 2.0f; break;
                case ePieceType.PowerUp:    color = new Vector4(1.0f, 1.0f, 0.2f, 1.0f); scale = 2.5f; break;
                default:                    color = new Vector4(0.2f, 0.78f, 1.0f, 1.0f); scale = 1.0f; break;
            }

            model.Position       = pieces[i].position;
            model.RotationMatrix = Matrix.CreateRotationY(pieces[i].spin) * Matrix.CreateRotationX(pieces[i].spin * 0.5f);
            model.Scale          = scale;
            model.alpha          = pieces[i].alpha;
            model.Active         = true;
            model.Visible        = true;
            model.Update();

            Matrix o_bone_transforms;
            NormalMapEffectParam eff;

            eff.view              = view;
            eff.projection        = projection;
            eff.lightColor        = color;
            eff.lightPosition     = light_pos;
            eff.shininess         = 1.3f;
            eff.specularPower     = 6.0f;
            eff.ambientLightColor = new Vector4(0.4f, 0.4f, 0.4f, 1.0f);
            eff.outAlpha          = pieces[i].alpha;

            NormalMap.Draw(model, eff, out o_bone_transforms, graphicsDevice, bsr);
        }
    }

    #endregion
}

}
