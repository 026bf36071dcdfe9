/*
 * Manages a pool of up to ten debris models thrown out from a point. Start activates the first
 * num_rubbles pieces, scatters them around the position along two directions turned by the given
 * rotation, and gives each one a speed, a spin and an energy that depends on its index. Update
 * moves and spins active pieces through a per-piece state machine: fly until far enough from the
 * origin, fade out, then reset. Hit drains energy with the player's fire power and removes a
 * piece. CollisionTest finds the first active piece touching a model. Hitable becomes true only
 * after a 900 ms grace period that follows each Start.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

#endregion

namespace AvatarOrbitroid
{
//// Asteroids explosion manager (creating visual effect of flame, and propagating damage).
internal class Rubbles
{
    /// <summary>
    /// Recomputed on every Update as true while any piece is active or visible; Update's piece loop
    /// and Draw return early when it is false.
    /// </summary>
    public bool Active;

    // Structure which defines parameters of an explosion:
    public RubbleData[] rubbleData;
    
    GraphicsDevice graphicsDevice;

    // Renderer of a sphere which represents the overall bounding sphere of this entity:
    BoundingSphereRenderer bsr;
    
    /// <summary>
    /// Distance from a piece's origin beyond which the piece starts fading out.
    /// </summary>
    float distanceBeyondInactive;

    const int   maxRubbles = 10;    // Max fireworks.

    /// <summary>
    /// Start sets timer_hit_active to this value and Update counts it down; Hitable is true only
    /// once it is exactly zero.
    /// </summary>
    const float hitable_after_msec = 900.0f;
    TimeSpan    timer_hit_active;

    /// <summary>
    /// Number of pieces used by the last Start. Update, Draw and CollisionTest only look at indices
    /// below it.
    /// </summary>
    int numRubbles;

    // Random generator:
    Random r;

    // Collision tester:
    Collisions fireCollisionTest;

    // Constructor of the explosion (send game and spaceship to components which are created).
    // <param name="game">The game object.</param>
    // <param name="content_manager">The content manager used to load content.</param>
    // <param name="graphics_device">The reference to the graphics device used for this entity.</param>
    // <param name="bounding_sphere_renderer">Reference to a renderer of a sphere which represents the overall bounding sphere of this entity.</param>
    // <param name="distance_beyond_inactive">Distance to move beyond which the entities become inactive.</param>
    public Rubbles(Game game, ContentManager content_manager,
                       GraphicsDevice graphics_device,
                       BoundingSphereRenderer bounding_sphere_renderer,
                       float distance_beyond_inactive)
    {
        Active = false;

        graphicsDevice = graphics_device;
        
        bsr = bounding_sphere_renderer;
        
        // Each slot gets its own BaseModel instance, even where several slots load the same asset
        // name, so pieces move and fade independently.
        rubbleData = new RubbleData[maxRubbles];
        
        rubbleData[0].model = new BaseModel(game, content_manager, "Detriti_a_01", bsr, null, null);
        rubbleData[1].model = new BaseModel(game, content_manager, "Detriti_b_01", bsr, null, null);
        rubbleData[2].model = new BaseModel(game, content_manager, "Detriti_c_01", bsr, null, null);
        rubbleData[3].model = new BaseModel(game, content_manager, "Detriti_c_01", bsr, null, null);
        rubbleData[4].model = new BaseModel(game, content_manager, "Detriti_d_01", bsr, null, null);
        rubbleData[5].model = new BaseModel(game, content_manager, "Detriti_d_01", bsr, null, null);
        rubbleData[6].model = new BaseModel(game, content_manager, "Detriti_d_01", bsr, null, null);
        rubbleData[7].model = new BaseModel(game, content_manager, "Detriti_e_01", bsr, null, null);
        rubbleData[8].model = new BaseModel(game, content_manager, "Detriti_e_01", bsr, null, null);
        rubbleData[9].model = new BaseModel(game, content_manager, "Detriti_e_01", bsr, null, null);
        
        // Every piece starts inactive and hidden, at state 0 with full alpha, until Start enables
        // it.
        for (int i=0; i<rubbleData.Length; i++)
        {
            rubbleData[i].model.Active  = false;
            rubbleData[i].model.Visible = false;
            rubbleData[i].model.State = 0;
            rubbleData[i].model.alpha = 1.0f;
            rubbleData[i].model.BoundingSphereRadiusAdjust = 1.0f;
            rubbleData[i].model.DrawBounding = false;
        }

        distanceBeyondInactive = distance_beyond_inactive;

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
            // rubbleData is set to null below, so a second Dispose skips the model loop.
            if (rubbleData != null)
            {
                for (int i=0; i<rubbleData.Length; i++)
                {
                    if (rubbleData[i].model != null)
                    {
                        rubbleData[i].model.Dispose();
                        rubbleData[i].model = null;
                    }
                }
                rubbleData = null;
            }
            
            bsr = null;
            
            r = null;

            fireCollisionTest = null;
        }
    }
        
    /////////////////////////////////////
    // Update the entity.
    // <param name="gameTime">Time passed since the last call to Update.</param>
    public void Update(GameTime gameTime)
    {
        // Runs before the Active check, so the grace period keeps elapsing. The clamp to zero
        // happens one Update after the countdown passes zero: with 16 ms frames, 900 ms reaches
        // -12 after 57 updates and becomes zero on the 58th.
        if (timer_hit_active > TimeSpan.Zero)
        {
            timer_hit_active -= gameTime.ElapsedGameTime;
        }
        else
        {
            timer_hit_active = TimeSpan.Zero;
        }
        
        // If explosion is inactive, exit.
        if (Active == false) { return; }
        
        // First reset the activity flag:
        Active = false;
        
        // Velocities and spin rates are per millisecond, so movement is scaled by the frame's
        // elapsed milliseconds.
        float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

        // change project based on fire states:
        for (int i=0; i<numRubbles; i++)
        {
            if (rubbleData[i].model.Active == true)
            {
                rubbleData[i].model.Update();

                // Angles accumulate time times rate: piece 1 spins at 0.001 radians per
                // millisecond, so a 16 ms frame adds 0.016 radians on X and Z.
                rubbleData[i].model._rotationX += time * rubbleData[i].model._velocity_rotation.X;
                rubbleData[i].model._rotationY += time * rubbleData[i].model._velocity_rotation.Y;
                rubbleData[i].model._rotationZ += time * rubbleData[i].model._velocity_rotation.Z;
                rubbleData[i].model.RotationMatrix = Matrix.CreateRotationX(rubbleData[i].model._rotationX) *
                                      Matrix.CreateRotationY(rubbleData[i].model._rotationY) *
                                      Matrix.CreateRotationZ(rubbleData[i].model._rotationZ);
                
                rubbleData[i].model.Position += time * rubbleData[i].model.Velocity;
                
                switch (rubbleData[i].model.State)
                {
                    case 0:
                        // State 0 flies until the piece is farther from its spawn origin than
                        // distanceBeyondInactive, then moves to fading.
                        if (Vector3.Distance(rubbleData[i].model.Position, rubbleData[i].origin) > distanceBeyondInactive)
                        {
                            rubbleData[i].model.State++;
                        }
                        break;
                    case 1:
                        if (rubbleData[i].model.alpha > 0.0f)
                        {
                            // Alpha drops 0.001 per millisecond, so a piece fades from 1.0 in
                            // about one second. It can dip just below zero for one frame before
                            // the else branch clamps it and advances the state.
                            rubbleData[i].model.alpha -= time * 0.001f;
                        }
                        else
                        {
                            rubbleData[i].model.alpha = 0.0f;
                            rubbleData[i].model.State++;
                        }
                        break;
                    case 2:
                        // State 2 clears the model's active and visible fields and restores alpha
                        // and state so the slot is ready for the next Start.
                        rubbleData[i].model.active = false;
                        rubbleData[i].model.visible = false;
                        rubbleData[i].model.alpha = 1.0f;
                        rubbleData[i].model.State = 0;
                        break;
                    default:
                        break;
                }
            }

            // Counts down only while positive, so it can end slightly below zero. Start resets it
            // to zero.
            if (rubbleData[i].timerExplosion > TimeSpan.Zero)
            {
                rubbleData[i].timerExplosion -= gameTime.ElapsedGameTime;
            }
            
            if (rubbleData[i].model != null)
            {
                if (rubbleData[i].model.Active == true || rubbleData[i].model.Visible == true)
                {
                    Active = true;
                }
            }
        }
    }

    /////////////////////////////////////
    // Render the entity.
    // <param name="view">View matrix.</param>
    // <param name="projection">Projection matrix.</param>
    // <param name="light_pos">Position of the light.</param>
    public void Draw(Matrix view, Matrix projection, Vector3 light_pos)
    {
        // If entity is inactive, exit.
        if (Active == false) { return; }
        
        for (int i=numRubbles-1; i>=0; i--)   // si rendono prima i piccoli e poi i grossi....
        {
            if (rubbleData[i].model.Visible)
            {
                Matrix o_bone_transforms;

                NormalMapEffectParam eff;

                eff.view           = view;
                eff.projection     = projection;
                eff.lightColor     = new Vector4(0.2f, 0.78f, 1.0f, 1.0f);
                eff.lightPosition  = light_pos;
                eff.shininess      = 1.3f;
                eff.specularPower  = 6.0f;
                eff.ambientLightColor = new Vector4(0.4f, 0.4f, 0.4f, 1.0f);
                // Output alpha follows the piece's fade, so pieces in state 1 are drawn
                // increasingly transparent.
                eff.outAlpha       = rubbleData[i].model.alpha;
                
                NormalMap.Draw(rubbleData[i].model, eff, out o_bone_transforms, graphicsDevice, bsr);
            }
        }
    }

    /////////////////////////////////////
    // Start the rubbles.
    public void Start(Vector3 position, Vector3 direction, Matrix rotation_matrix,
                      float velocity_factor, float velocity_factor_radial, bool random_mode,
                      int num_rubbles, float scale)
    {
        Active = true;

        // Every Start restarts the grace period during which Hitable is false.
        timer_hit_active = TimeSpan.FromMilliseconds(hitable_after_msec);
        
        // Clamps the count to the pool size: asking for 15 gives 10. Zero or a negative count
        // activates nothing, and the next Update sets Active back to false.
        if (num_rubbles > rubbleData.Length)
        {
            num_rubbles = rubbleData.Length;
        }
        numRubbles = num_rubbles;
        
        for (int i=0; i<numRubbles; i++)
        {
            rubbleData[i].model.Active  = true;
            rubbleData[i].model.Visible = true;
            rubbleData[i].model.alpha   = 1.0f;
            rubbleData[i].model.State = 0;
            rubbleData[i].model.Scale = scale;
            
            Vector3 spiral_x, spiral_y;

            if (random_mode)
            {
                // r.Next's upper bound is exclusive, so random yaw is 0 to 179 degrees and random
                // pitch is 0 to 359 degrees.
                spiral_x = Vector3.Normalize(Vector3.Transform(Vector3.Left, Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(r.Next(0, 180)), 0.0f, 0.0f) * rotation_matrix));
                spiral_y = Vector3.Normalize(Vector3.Transform(Vector3.Up,   Matrix.CreateFromYawPitchRoll(0.0f, MathHelper.ToRadians(r.Next(0, 360)), 0.0f) * rotation_matrix));
            }
            else
            {
                // Without random mode the angles step by index: piece 3 gets yaw 108 and pitch 210
                // degrees.
                spiral_x = Vector3.Normalize(Vector3.Transform(Vector3.Left, Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(i * 36), 0.0f, 0.0f) * rotation_matrix));
                spiral_y = Vector3.Normalize(Vector3.Transform(Vector3.Up,   Matrix.CreateFromYawPitchRoll(0.0f, MathHelper.ToRadians(i * 70), 0.0f) * rotation_matrix));            
            }
            
            // Offsets along each axis are whole numbers from -20 to 19, so pieces start scattered
            // around the position rather than stacked.
            Vector3 adjust_wrt_velocity_left = spiral_x * r.Next(-20, 20);
            Vector3 adjust_wrt_velocity_up   = spiral_y * r.Next(-20, 20);
            
            // The origin is the unscattered spawn point that the state 0 distance test measures
            // from.
            rubbleData[i].origin = position;
            rubbleData[i].model.Position = position + adjust_wrt_velocity_left + adjust_wrt_velocity_up;

            // Spin grows with index on X and Z: 0.0005 radians per millisecond for piece 0 up to
            // 0.005 for piece 9.
            rubbleData[i].model._velocity_rotation = new Vector3((i + 1) / 2000.0f, 0.0f, (i + 1) / 2000.0f);

            rubbleData[i].timerExplosion = TimeSpan.Zero;

            // Energy by index: 40, 20, 10, 5, 2.
            if (i == 0)
            {
                rubbleData[i].energy = 40;
                // Every index branch computes the same velocity, direction plus the two spiral
                // axes times velocity_factor_radial; only the energy differs by index.
                rubbleData[i].model.Velocity = direction + (spiral_x + spiral_y) * velocity_factor_radial;
            }


            if (i == 1)
            {
                rubbleData[i].energy = 20;
                rubbleData[i].model.Velocity = direction * 1.0f + (spiral_x + spiral_y) * velocity_factor_radial;
            }


            if (i == 2 || i == 3)
            {
                rubbleData[i].energy = 10;
                rubbleData[i].model.Velocity = direction * 1.0f + (spiral_x + spiral_y) * velocity_factor_radial;
            }


            if (i == 4 || i == 5 || i == 6)
            {
                rubbleData[i].energy = 5;
                rubbleData[i].model.Velocity = direction * 1.0f + (spiral_x + spiral_y) * velocity_factor_radial;
            }


            if (i == 7 || i == 8 || i == 9)
            {
                rubbleData[i].energy = 2;
                rubbleData[i].model.Velocity = direction * 1.0f + (spiral_x + spiral_y) * velocity_factor_radial;
            }

            // After normalising, velocity_factor alone sets the speed and velocity_factor_radial
            // only tilts the direction. For example, direction (0,0,-1) with a spiral sum of
            // (1,0,0) and radial factor 1 gives a 45 degree spread.
            rubbleData[i].model.Velocity = Vector3.Normalize(rubbleData[i].model.Velocity);
            
            rubbleData[i].model.Velocity *= velocity_factor;
        }
    }

    /////////////////////////////////////
    // Get number of rubbles.
    public int GetNumRubbles()
    {
        return numRubbles;
    }

    /////////////////////////////////////
    // Get base model.
    public BaseModel GetBaseModel(int index)
    {
        return rubbleData[index].model;
    }

    /////////////////////////////////////
    // Get hitable state.
    public bool Hitable()
    {
        // False throughout the grace period after Start, including the one extra Update the clamp
        // needs.
        return timer_hit_active == TimeSpan.Zero;
    }

    /////////////////////////////////////
    // Get energy.
    public int GetEnergy(int index)
    {
        return rubbleData[index].energy;
    }

    /////////////////////////////////////
    // Get explosion timer.
    public TimeSpan GetTimerExplosion(int index)
    {
        return rubbleData[index].timerExplosion;
    }

    /////////////////////////////////////
    // Hit explosion.
    public void Hit(int index, Chacacter player)
    {
        // Pieces that are already inactive ignore further hits.
        if (rubbleData[index].model.Active)
        {
            if (rubbleData[index].energy > 0)
            {
                // Energy can go below zero here; the piece is removed only by the next hit after
                // its energy is at or below zero. With a hit power of 2, energy 5 goes to 3, 1,
                // then -1, and the fourth hit zeroes it and hides the piece.
                rubbleData[index].energy -= player.FireHitPower;
            }
            else
            {
                rubbleData[index].energy = 0;

                rubbleData[index].model.Active = false;
                rubbleData[index].model.Visible = false;                
            }
        }
    }


    /////////////////////////////////////////
    // Fires vs asteroids collisions (rubbles...) test:
    public bool CollisionTest(BaseModel model_test, ref BaseModel shot_collide)
    {
        // Returns on the first overlapping active piece in index order; when no piece overlaps,
        // shot_collide is set to null.
        for (int i=0; i<numRubbles; i++)
        {
            if (rubbleData[i].model.Active == true)
            {
                if (fireCollisionTest.Check_BS_BS(rubbleData[i].model, model_test))
                {
                    shot_collide = rubbleData[i].model;
                    return true;
                }
            }
            
        }

        shot_collide = null;

        return false;
    }

    // Structure which defines parameters of an explosion:
    public struct RubbleData
    {
        /// <summary>
        /// RubbleData is a struct held in an array, so writes through rubbleData[i] change the
        /// stored element; copying an element into a local and changing the copy would leave the
        /// array untouched.
        /// </summary>
        public BaseModel  model;
        public Vector3    origin;
        public int        energy;
        public TimeSpan   timerExplosion;
    }
}

}
