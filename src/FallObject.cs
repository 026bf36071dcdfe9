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
/// Kinds of falling object. FallZolla: a plate falling onto the planetoid. FallMine: a mine whose
/// explosion is deadly around it. StruttureUfoInvasor: an invader structure that knocks off the
/// planetoid plate it lands on (the game reads the mesh index from Update).
/// </summary>
public enum eFallObjectType
{
    FallZolla,
    FallMine,
    StruttureUfoInvasor
}

//// An object falling from far out towards the planetoid (at the origin). It fades in on the way,
//// crosses the player's orbit, and explodes when it is shot down, when it reaches the force field
//// (the game zeroes its energy and calls Hit) or when it lands on the planetoid.
internal class FallObject
{
    #region Constants

    /// <summary>Distance from the planetoid center the objects start falling from.</summary>
    const float startDistance = 6000.0f;

    /// <summary>Explosion time (GetTimerExplosion) of a destroyed or landed object.</summary>
    const double explosionMsec = 500.0;

    /// <summary>How long the blast of a FallMine kills what touches it (FireCollisionTest).</summary>
    const double mineBlastMsec = 300.0;

    /// <summary>Radius of the blast of a FallMine.</summary>
    const float mineBlastRadius = 600.0f;

    #endregion

    #region Fields

    /// <summary>True while the object is falling; Start only reuses inactive objects.</summary>
    public bool active;

    /// <summary>Energy left: each player shot takes FireHitPower; at zero the object blows up.</summary>
    public int energy;

    /// <summary>
    /// Set by the first Update after the object blew up (not by the Hit itself): right after the
    /// hit that empties the energy, energy is 0 and Killed still false, so the game pays the
    /// score exactly once.
    /// </summary>
    public bool Killed;

    /// <summary>Orientation of the explosion: its Forward is the direction of the fall.</summary>
    public Matrix explosionRotationMatrix;

    eFallObjectType objectType;

    int originalEnergy;

    BaseModel model;

    // The planetoid whose meshes the object lands on:
    BaseModel planetoide;

    GraphicsDevice graphicsDevice;

    // Renderer of a sphere which represents the overall bounding sphere of this entity:
    BoundingSphereRenderer bsr;

    SoundBank soundBank;

    TimeSpan timerExplosion;
    TimeSpan timerBlast;
    bool exploded;

    // Radians per millisecond about X, Y and Z:
    Vector3 rotationVelocity;

    // Blast of a FallMine, tested by FireCollisionTest:
    BaseModel blast;

    Random r;

    Collisions collisionTest;

    #endregion

    #region Constructor and Dispose

    // Constructor of a falling object.
    // <param name="game">The game object.</param>
    // <param name="content_manager">The content manager used to load content.</param>
    // <param name="graphics_device">The reference to the graphics device used for this entity.</param>
    // <param name="asset_name">Model asset name (levelParameters.fallObjectAssetName, e.g. "FallObject_01").</param>
    // <param name="object_type">Kind of object.</param>
    // <param name="object_energy">Energy at each Start (levelParameters.fallObjectEnergy).</param>
    // <param name="planetoide_model">The planetoid the object falls onto.</param>
    // <param name="bounding_sphere_renderer">Reference to a renderer of a sphere which represents the overall bounding sphere of this entity.</param>
    // <param name="sound_bank">Sound bank ("FallObject_Explosion").</param>
    public FallObject(Game game, ContentManager content_manager, GraphicsDevice graphics_device,
                      string asset_name, eFallObjectType object_type, int object_energy,
                      BaseModel planetoide_model, BoundingSphereRenderer bounding_sphere_renderer,
                      SoundBank sound_bank)
    {
        graphicsDevice = graphics_device;
        bsr = bounding_sphere_renderer;
        soundBank = sound_bank;
        planetoide = planetoide_model;
        objectType = object_type;
        originalEnergy = object_energy;

        model = new BaseModel(game, content_manager, asset_name, bsr, null, null);
        model.Active = false;
        model.Visible = false;
        model.alpha = 0.0f;
        model.DrawBounding = false;
        // Collisions tests models whatever Active says, so the object collides only while falling.
        model.CollisionType = CollisionType.None;

        // The blast sphere is a non-drawn copy of the model, scaled to mineBlastRadius in Explode.
        blast = new BaseModel(game, content_manager, asset_name, bsr, null, null);
        blast.Active = false;
        blast.Visible = false;
        blast.CollisionType = CollisionType.BoundingSphere;

        active = false;
        Killed = false;
        energy = 0;
        explosionRotationMatrix = Matrix.Identity;

        r = new Random(GetHashCode());

        collisionTest = new Collisions();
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
            if (model != null) { model.Dispose(); model = null; }
            if (blast != null) { blast.Dispose(); blast = null; }
            planetoide = null;
            bsr = null;
            soundBank = null;
            r = null;
            collisionTest = null;
        }
    }

    #endregion

    #region Start, Hit and queries

    /////////////////////////////////////
    // Launch the object from a random point startDistance away, straight at the planetoid.
    // <param name="velocity">Fall speed, units per millisecond.</param>
    // <param name="rotation_velocity">Tumble speed, radians per millisecond.</param>
    public void Start(float velocity, float rotation_velocity)
    {
        // A uniformly random direction on the sphere.
        float z = (float)(r.NextDouble() * 2.0 - 1.0);
        float a = (float)(r.NextDouble() * MathHelper.TwoPi);
        float s = (float)Math.Sqrt(1.0f - z * z);
        Vector3 from = new Vector3(s * (float)Math.Cos(a), s * (float)Math.Sin(a), z);

        active = true;
        Killed = false;
        exploded = false;
        energy = originalEnergy;
        timerExplosion = TimeSpan.Zero;
        timerBlast = TimeSpan.Zero;
        blast.Active = false;

        model.Active = true;
        model.Visible = true;
        model.CollisionType = CollisionType.BoundingSphere;
        model.alpha = 0.0f;
        model.Scale = 1.0f;
        model.Position = from * startDistance;
        model.Velocity = -from * velocity;
        model._rotationX = 0.0f;
        model._rotationY = 0.0f;
        model._rotationZ = 0.0f;
        model.RotationMatrix = Matrix.Identity;

        rotationVelocity = new Vector3(rotation_velocity, rotation_velocity * 0.5f, rotation_velocity * 0.25f);

        explosionRotationMatrix = Matrix.CreateWorld(Vector3.Zero, -from, Math.Abs(from.Y) < 0.99f ? Vector3.Up : Vector3.Right);
    }

    /////////////////////////////////////
    // Hit by the player: energy drops by FireHitPower, and the hit that empties it (or any hit
    // after the game has set energy to 0) blows the object up.
    public void Hit(Chacacter player)
    {
        if (!active) { return; }

        if (energy > 0)
        {
            energy -= player.FireHitPower;
        }
        if (energy <= 0)
        {
            energy = 0;
            Explode();
        }
    }

    /////////////////////////////////////
    // Get explosion timer.
    public TimeSpan GetTimerExplosion()
    {
        return timerExplosion;
    }

    /////////////////////////////////////
    // Get object type.
    public eFallObjectType GetObjectType()
    {
        return objectType;
    }

    /////////////////////////////////////
    // Get base model.
    public BaseModel GetBaseModel()
    {
        return model;
    }

    /////////////////////////////////////
    // The blast of an exploding FallMine vs model_test (the player): true while the blast lasts
    // and touches it; shot_collide is the blast. Other kinds have no blast. Bounding spheres are
    // used whatever collision_type says.
    public bool FireCollisionTest(BaseModel model_test, CollisionType collision_type, ref BaseModel shot_collide)
    {
        if (blast.Active && collisionTest.Check_BS_BS(blast, model_test))
        {
            shot_collide = blast;
            return true;
        }

        shot_collide = null;
        return false;
    }

    // Blows the object up where it is.
    void Explode()
    {
        active = false;
        exploded = true;
        model.Visible = false;
        model.CollisionType = CollisionType.None;
        timerExplosion = TimeSpan.FromMilliseconds(explosionMsec);

        if (objectType == eFallObjectType.FallMine)
        {
            blast.Position = model.Position;
            blast.RotationMatrix = model.RotationMatrix;
            // Scale the model's sphere up to the blast radius.
            float radius = model.GetBoundingSphere().Radius;
            blast.Scale = (radius > 0.0f) ? model.Scale * mineBlastRadius / radius : 1.0f;
            blast.Active = true;
            blast.Update();
            timerBlast = TimeSpan.FromMilliseconds(mineBlastMsec);
        }

        if (soundBank != null) { soundBank.PlayCue("FallObject_Explosion"); }
    }

    #endregion

    #region Update

    /////////////////////////////////////
    // Update the object.
    // <param name="gameTime">Time passed since the last call to Update.</param>
    // <param name="mesh_index">Planetoid mesh the object landed on this frame, else -1.</param>
    public void Update(GameTime gameTime, out int mesh_index)
    {
        mesh_index = -1;

        float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

        if (exploded)
        {
            // Killed is raised one update after the explosion.
            Killed = true;

            if (timerExplosion > TimeSpan.Zero)
            {
                timerExplosion -= gameTime.ElapsedGameTime;
            }
            if (timerExplosion <= TimeSpan.Zero)
            {
                timerExplosion = TimeSpan.Zero;
                model.Active = false;
            }

            if (timerBlast > TimeSpan.Zero)
            {
                timerBlast -= gameTime.ElapsedGameTime;
                if (timerBlast <= TimeSpan.Zero)
                {
                    blast.Active = false;
                }
            }
        }

        if (!active) { return; }

        model.Position += model.Velocity * time;

        model._rotationX += time * rotationVelocity.X;
        model._rotationY += time * rotationVelocity.Y;
        model._rotationZ += time * rotationVelocity.Z;
        model.RotationMatrix = Matrix.CreateRotationX(model._rotationX) *
                               Matrix.CreateRotationY(model._rotationY) *
                               Matrix.CreateRotationZ(model._rotationZ);

        // Fades in on the way down: transparent at the start, opaque at the planetoid.
        float surface = (planetoide != null) ? planetoide.GetBoundingSphere().Radius : 0.0f;
        float distance = model.Position.Length();
        model.alpha = MathHelper.Clamp(1.0f - (distance - surface) / (startDistance - surface), 0.0f, 1.0f);

        model.Update();

        // Landing: the first active planetoid mesh touched (a plate, or the body under it), else
        // past the centre. The model's sphere encloses the meshes loosely: it is no landing test.
        if (planetoide != null && planetoide.GetModel() != null)
        {
            BoundingSphere bs = model.GetBoundingSphere();

            for (int m = 0; m < planetoide.GetModel().Meshes.Count; m++)
            {
                if (planetoide.GetMeshActive(m) && planetoide.GetBoundingSphere(m).Intersects(bs))
                {
                    mesh_index = m;
                    break;
                }
            }
        }

        if (mesh_index != -1 || Vector3.Dot(model.Position, model.Velocity) >= 0.0f)
        {
            energy = 0;
            Explode();
        }
    }

    #endregion

    #region Draw

    /////////////////////////////////////
    // Render the object.
    // <param name="view">View matrix.</param>
    // <param name="projection">Projection matrix.</param>
    // <param name="light_pos">Position of the light.</param>
    public void Draw(Matrix view, Matrix projection, Vector3 light_pos)
    {
        if (!active || !model.Visible) { return; }

        Matrix o_bone_transforms;
        NormalMapEffectParam eff;

        eff.view              = view;
        eff.projection        = projection;
        eff.lightColor        = (objectType == eFallObjectType.FallMine) ? new Vector4(1.0f, 0.3f, 0.2f, 1.0f) : new Vector4(0.2f, 0.78f, 1.0f, 1.0f);
        eff.lightPosition     = light_pos;
        eff.shininess         = 1.3f;
        eff.specularPower     = 6.0f;
        eff.ambientLightColor = new Vector4(0.4f, 0.4f, 0.4f, 1.0f);
        eff.outAlpha          = model.alpha;

        NormalMap.Draw(model, eff, out o_bone_transforms, graphicsDevice, bsr);
    }

    #endregion
}

}
