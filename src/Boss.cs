#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace AvatarOrbitroid
{
//// A boss made of parts (one model each) turning around the planetoid center. Parts with energy
//// can be destroyed; when all of them are, the boss is killed, explodes, and then goes inactive.
internal class Boss
{
    #region Constants

    /// <summary>Explosion flash of a mesh that was hit.</summary>
    const double meshHitExplosionMsec = 200.0;

    /// <summary>Explosion of every mesh of a destroyed part.</summary>
    const double partExplosionMsec = 1000.0;

    /// <summary>Final explosion of the killed boss; the boss goes inactive when it ends.</summary>
    const double finalExplosionMsec = 3000.0;

    /// <summary>Spin of part i about Y is (i + 1) times this, radians per millisecond, alternating in sign.</summary>
    const float  partSpinVelocity = 0.0002f;

    #endregion

    #region Fields

    /// <summary>True from Start until the final explosion has ended.</summary>
    public bool active;

    /// <summary>True once every part with energy has been destroyed.</summary>
    public bool killed;

    BaseModel[] parts;
    int[] partEnergyStart;
    int[] partEnergy;
    TimeSpan[][] timerMeshExplosion;
    TimeSpan timerExplosionFinal;
    float[] partAngle;

    GraphicsDevice graphicsDevice;

    // Renderer of a sphere which represents the overall bounding sphere of this entity:
    BoundingSphereRenderer bsr;

    SoundBank soundBank;

    #endregion

    #region Constructor and Dispose

    // Constructor of a boss.
    // <param name="game">The game object.</param>
    // <param name="content_manager">The content manager used to load content.</param>
    // <param name="graphics_device">The reference to the graphics device used for this entity.</param>
    // <param name="part_asset_names">Model of each part (e.g. "Boss_01"); a null name leaves the part null.</param>
    // <param name="part_energy">Energy of each part; 0 makes the part indestructible armour.</param>
    // <param name="bounding_sphere_renderer">Reference to a renderer of a sphere which represents the overall bounding sphere of this entity.</param>
    // <param name="sound_bank">Sound bank ("Boss_Explosion").</param>
    public Boss(Game game, ContentManager content_manager, GraphicsDevice graphics_device,
                string[] part_asset_names, int[] part_energy,
                BoundingSphereRenderer bounding_sphere_renderer, SoundBank sound_bank)
    {
        graphicsDevice = graphics_device;
        bsr = bounding_sphere_renderer;
        soundBank = sound_bank;

        int n = part_asset_names.Length;
        parts = new BaseModel[n];
        partEnergyStart = new int[n];
        partEnergy = new int[n];
        timerMeshExplosion = new TimeSpan[n][];
        partAngle = new float[n];

        for (int i = 0; i < n; i++)
        {
            partEnergyStart[i] = (i < part_energy.Length) ? part_energy[i] : 0;

            if (part_asset_names[i] == null)
            {
                timerMeshExplosion[i] = new TimeSpan[0];
                continue;
            }

            parts[i] = new BaseModel(game, content_manager, part_asset_names[i], bsr, null, null);
            parts[i].Active = false;
            parts[i].Visible = false;
            parts[i].alpha = 1.0f;
            parts[i].DrawBounding = false;
            // Collisions tests models whatever Active says, so a part collides only while alive.
            parts[i].CollisionType = CollisionType.None;

            timerMeshExplosion[i] = new TimeSpan[parts[i].GetModel().Meshes.Count];
        }

        active = false;
        killed = false;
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
            if (parts != null)
            {
                for (int i = 0; i < parts.Length; i++)
                {
                    if (parts[i] != null)
                    {
                        parts[i].Dispose();
                        parts[i] = null;
                    }
                }
                parts = null;
            }
            bsr = null;
            soundBank = null;
        }
    }

    #endregion

    #region Start, Hit and queries

    /////////////////////////////////////
    // Start the boss: every part shown at the planetoid center with full energy.
    public void Start()
    {
        active = true;
        killed = false;
        timerExplosionFinal = TimeSpan.Zero;

        for (int i = 0; i < parts.Length; i++)
        {
            partEnergy[i] = partEnergyStart[i];
            partAngle[i] = 0.0f;

            for (int m = 0; m < timerMeshExplosion[i].Length; m++)
            {
                timerMeshExplosion[i][m] = TimeSpan.Zero;
            }

            if (parts[i] != null)
            {
                parts[i].Active = true;
                parts[i].Visible = true;
                parts[i].CollisionType = CollisionType.BoundingSphere;
                parts[i].alpha = 1.0f;
                parts[i].Position = Vector3.Zero;
                parts[i].RotationMatrix = Matrix.Identity;
                parts[i].Update();
            }
        }
    }

    /////////////////////////////////////
    // Number of parts (some may be null).
    public int GetParts()
    {
        return parts.Length;
    }

    /////////////////////////////////////
    // Model of a part, or null.
    public BaseModel GetBaseModelPart(int index)
    {
        return parts[index];
    }

    /////////////////////////////////////
    // Hit on a part: its energy drops by power (armour parts, energy 0, take no damage), the
    // meshes flagged in its CollisionData flash, and at zero the part is destroyed. When no
    // destructible part is left the boss is killed.
    // <param name="boss_active">Set to true while the boss is still fighting after the hit.</param>
    public void Hit(int part, ref bool boss_active, int power, Chacacter player)
    {
        if (!active || killed || parts[part] == null || !parts[part].Active)
        {
            boss_active = active && !killed;
            return;
        }

        bool[] meshCollide = parts[part].CollisionData.MeshCollide;
        for (int m = 0; m < timerMeshExplosion[part].Length; m++)
        {
            if (meshCollide != null && m < meshCollide.Length && meshCollide[m])
            {
                timerMeshExplosion[part][m] = TimeSpan.FromMilliseconds(meshHitExplosionMsec);
            }
        }

        if (partEnergy[part] > 0)
        {
            partEnergy[part] -= power;

            if (partEnergy[part] <= 0)
            {
                partEnergy[part] = 0;
                parts[part].Active = false;
                parts[part].Visible = false;
                parts[part].CollisionType = CollisionType.None;
                for (int m = 0; m < timerMeshExplosion[part].Length; m++)
                {
                    timerMeshExplosion[part][m] = TimeSpan.FromMilliseconds(partExplosionMsec);
                }

                if (soundBank != null) { soundBank.PlayCue("Boss_Explosion"); }

                if (NoDestructiblePartLeft())
                {
                    killed = true;
                    timerExplosionFinal = TimeSpan.FromMilliseconds(finalExplosionMsec);
                }
            }
        }

        boss_active = active && !killed;
    }

    bool NoDestructiblePartLeft()
    {
        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i] != null && partEnergyStart[i] > 0 && partEnergy[i] > 0) { return false; }
        }
        return true;
    }

    /////////////////////////////////////
    // Explosion time left on a mesh of a part; counts it down by the frame's time. position is the
    // mesh's bounding sphere center and world its explosion frame.
    public TimeSpan GetTimerExplosionForMesh(int part, int mesh, out Vector3 position, out Matrix world, GameTime gameTime)
    {
        position = Vector3.Zero;
        world = Matrix.Identity;

        if (parts[part] == null || mesh >= timerMeshExplosion[part].Length) { return TimeSpan.Zero; }

        position = parts[part].GetBoundingSphere(mesh).Center;
        world = parts[part].RotationMatrix * Matrix.CreateTranslation(position);

        if (timerMeshExplosion[part][mesh] > TimeSpan.Zero)
        {
            timerMeshExplosion[part][mesh] -= gameTime.ElapsedGameTime;
            if (timerMeshExplosion[part][mesh] < TimeSpan.Zero)
            {
                timerMeshExplosion[part][mesh] = TimeSpan.Zero;
            }
        }

        return timerMeshExplosion[part][mesh];
    }

    /////////////////////////////////////
    // Time left of the final explosion (zero until the boss is killed).
    public TimeSpan GetTimerExplosionFinal()
    {
        return timerExplosionFinal;
    }

    #endregion

    #region Update and Draw

    /////////////////////////////////////
    // Update the boss.
    // <param name="gameTime">Time passed since the last call to Update.</param>
    public void Update(GameTime gameTime)
    {
        if (!active) { return; }

        float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i] == null) { continue; }

            float sign = (i % 2 == 0) ? 1.0f : -1.0f;
            partAngle[i] += sign * time * partSpinVelocity * (i + 1);
            parts[i].RotationMatrix = Matrix.CreateRotationY(partAngle[i]);
            parts[i].Update();
        }

        if (killed)
        {
            // The remaining parts fade out during the final explosion.
            timerExplosionFinal -= gameTime.ElapsedGameTime;
            float alpha = (float)MathHelper.Clamp((float)(timerExplosionFinal.TotalMilliseconds / finalExplosionMsec), 0.0f, 1.0f);

            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i] != null) { parts[i].alpha = alpha; }
            }

            if (timerExplosionFinal <= TimeSpan.Zero)
            {
                timerExplosionFinal = TimeSpan.Zero;
                active = false;
                for (int i = 0; i < parts.Length; i++)
                {
                    if (parts[i] != null)
                    {
                        parts[i].Active = false;
                        parts[i].Visible = false;
                        parts[i].CollisionType = CollisionType.None;
                    }
                }
            }
        }
    }

    /////////////////////////////////////
    // Render the boss.
    // <param name="view">View matrix.</param>
    // <param name="projection">Projection matrix.</param>
    // <param name="light_pos">Position of the light.</param>
    // <param name="gameTime">Time passed since the last call to Update.</param>
    public void Draw(Matrix view, Matrix projection, Vector3 light_pos, GameTime gameTime)
    {
        if (!active) { return; }

        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i] == null || !parts[i].Visible) { continue; }

            Matrix o_bone_transforms;
            NormalMapEffectParam eff;

            eff.view              = view;
            eff.projection        = projection;
            eff.lightColor        = new Vector4(1.0f, 0.5f, 0.3f, 1.0f);
            eff.lightPosition     = light_pos;
            eff.shininess         = 1.3f;
            eff.specularPower     = 6.0f;
            eff.ambientLightColor = new Vector4(0.4f, 0.4f, 0.4f, 1.0f);
            eff.outAlpha          = parts[i].alpha;

            NormalMap.Draw(parts[i], eff, out o_bone_transforms, graphicsDevice, bsr);
        }
    }

    #endregion
}

}
