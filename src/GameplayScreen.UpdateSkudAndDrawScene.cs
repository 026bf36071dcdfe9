/*
 * Advances the boss shield ("Skud") each frame and draws the planetoid, its core, the satellites,
 * the barrier, the skybox and the aim model. In the Boss phase, UpdateSkud keeps levelSubPhase at
 * 0 while any shield cell mesh is visible. Once none are visible, it awards points, fades and
 * grows the shield, and then hands the level to the Attack phase. A separate counter,
 * SkudUnlock.State, runs the "cells unlocked" overlay animation. Each draw method that turns on
 * blending sets it up before its draw and then resets blending off, One/Zero blend factors and
 * depth writes on.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CustomAvatarAnimation;

namespace AvatarOrbitroid
{
    internal partial class GameplayScreen : GameScreen
    {
        // Funcs
        #region Update Skud
        private void UpdateSkud(GameTime gameTime)
        {
            // Frame time in milliseconds, used below as the numerator of Lerp factors, so each
            // ease depends on frame length. For example, at 16 ms, msec / 400 = 0.04, so a value
            // moves 4% of its remaining distance to the target each frame.
            float msec = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Skud updates every frame, but the unlock overlay updates only while its animation
            // counter is above 0.
            Skud.Update();
            if (SkudUnlock.State > 0)
            {
                SkudUnlock.Update();
            }

            #region Skud Boss
            // levelSubPhase steps from 0 to 1 to 2, and each step happens only once its condition
            // is met.
            if (this.levelPhase == eLevelPhase.Boss)
            {
                switch (this.levelSubPhase)
                {
                    case 0:
                        // Any visible mesh among all of Skud's meshes keeps the fight in sub-phase
                        // 0. The break stops the scan at the first visible mesh.
                        bool noCellMeshVisible = true;

                        for (int i = 0; i < Skud.GetModel().Meshes.Count; i++)
                        {
                            if (Skud.GetMeshVisible(i) == true)
                            {
                                noCellMeshVisible = false; break;
                            }
                        }

                        if (noCellMeshVisible == false)
                        {
                            for (int i = 0; i < Skud.GetModel().Meshes.Count; i++)
                            {
                                // Locked cells become killable and turn green only once
                                // skudCellSequenceCounter has reached skudCellSequenceNum. The
                                // colour eases toward green by msec / 400 each frame.
                                if (this.skudCellSequenceCounter == this.skudCellSequenceNum && Skud.GetMeshName(i).Contains("Cell_Locked_") == true)
                                {
                                    this.skudMeshData[i].killable = true;
                                    this.skudMeshData[i].color = Vector3.Lerp(this.skudMeshData[i].color, new Vector3(0f, 1f, 0f), msec / 400f);
                                }

                                // A sequence cell flagged reActive fades back in at 0.001 alpha
                                // per millisecond, so it takes about 1000 ms from 0 to 1. It is
                                // then clamped to 1 and made active, and the flag is cleared so
                                // this runs only once per re-activation.
                                if (Skud.Meshes[i].Name.Contains("Cell_Seq_") == true)
                                {
                                    if (this.skudMeshData[i].reActive == true)
                                    {
                                        if (Skud.Meshes[i].Alpha < 1f)
                                        {
                                            Skud.Meshes[i].Alpha += msec * 0.001f;
                                        }
                                        else
                                        {
                                            Skud.Meshes[i].Alpha = 1f;
                                            Skud.SetMeshActive(i, true);

                                            this.skudMeshData[i].reActive = false;
                                        }
                                    }
                                }
                            }

                            // The glow thickness eases toward 15 while cells remain.
                            this.glow_thickness = MathHelper.Lerp(this.glow_thickness, 15f, msec / 600f);
                        }
                        else
                        {
                            // No cell is visible, so the shield is switched off and the player
                            // scores 1000 × Multiplier. For example, a multiplier of 3 gives 3000.
                            Skud.Active = false;
                            int points = (1000 * this.Player.Multiplier);
                            this.Player.Score += points;

                            // The points message is placed with Skud's rotation and position, so
                            // it appears at the shield. The next message uses the identity matrix
                            // and a fixed offset.
                            msg = new Message(this.graphicsDevice, points.ToString() + " pts.",
                                3000, this.fontMed, new Vector2(200f, 200f), Skud.RotationMatrix * Matrix.CreateTranslation(Skud.Position));
                            this.listMessage.Add(msg);

                            msg = new Message(this.graphicsDevice, "SHIELD DESTROYED",
                                2000, GameplayScreen.PlayerMsBlink, this.fontMed, new Vector2(0f, -200f), Matrix.Identity);
                            msg.Color = this.levelMsgColor; this.listMessage.Add(msg);

                            this.audio.soundBank.PlayCue("Skud_Shield_Destroyed");

                            // Advancing the sub-phase makes this reward branch run only once.
                            this.levelSubPhase++;
                        }
                        break;
                    case 1:
                        // The shield fades out and grows towards twice its size.
                        this.SkudState.alpha = MathHelper.Lerp(this.SkudState.alpha, 0f, msec / 900f);
                        this.SkudState.Scale = MathHelper.Lerp(this.SkudState.Scale, 2f, msec / 800f);

                        // Lerp only approaches 0, so alpha is treated as zero once it rounds to 0
                        // at three decimals, that is, below 0.0005.
                        if (Math.Round(this.SkudState.alpha, 3) == 0d)
                        {
                            // Turns on camera distance updating as the shield disappears, before
                            // the rush-attack prompt.
                            this.cameraUpdateDistance = true;

                            msg = new Message(this.graphicsDevice, "GO FOR RUSH ATTACK", 
                                4000, GameplayScreen.PlayerMsBlink, this.fontMed, new Vector2(0f, -200f), Matrix.Identity);
                            msg.Color = this.levelMsgColor; this.listMessage.Add(msg);

                            this.levelSubPhase++;
                        }
                        break;
                    case 2:
                        // Sub-phase 2 lasts one frame: it switches to Attack, resets the sub-phase
                        // for the new phase and lets levelSetup configure it.
                        this.levelPhase = eLevelPhase.Attack;
                        this.levelSubPhase = 0;
                        levelSetup.LevelPhaseSetup(this.currentLevel, this.levelPhase, this.UfosFlockEnemy);
                        break;
                }
            }
            #endregion

            #region Skud Cells
            // The overlay counter runs 0 (idle, waiting for the trigger), 1 (one-time setup), 2
            // (fade in and shrink), 3 (fade out), 4 (hide and return to 0).
            switch (SkudUnlock.State)
            {
                case 0:
                    // The trigger needs a positive sequence count, the Boss phase, a visible
                    // overlay and a completed sequence. State 4 clears Visible, so the trigger
                    // stays off until Visible is set again.
                    if (skudCellSequenceNum > 0 && this.levelPhase == eLevelPhase.Boss && SkudUnlock.Visible && this.skudCellSequenceCounter == this.skudCellSequenceNum)
                    {
                        SkudUnlock.State += 1;
                    }
                    break;
                case 1:
                    msg = new Message(this.graphicsDevice, "CELLS UNLOCKED",
                            2000, GameplayScreen.PlayerMsBlink, this.fontMed, new Vector2(0f, -200f), Matrix.Identity);
                    msg.Color = this.levelMsgColor; this.listMessage.Add(msg);
                    // The overlay starts 2.5 times too large and fully transparent, so state 2 can
                    // animate it into place.
                    SkudUnlock.Scale = 2.5f; SkudUnlock.alpha = 0f;
                    this.audio.soundBank.PlayCue("Skud_Cells_Unlock");
                    SkudUnlock.State += 1;
                    break;
                case 2:
                    // Scale eases twice as fast as alpha, since its divisor is 200 against 400, so
                    // the overlay reaches size 1 before it is fully opaque.
                    SkudUnlock.alpha = MathHelper.Lerp(SkudUnlock.alpha, 1f, msec / 400f);
                    SkudUnlock.Scale = MathHelper.Lerp(SkudUnlock.Scale, 1f, msec / 200f);
                    // Rounding to one decimal lets alpha of 0.95 or more count as reaching 1.
                    if (Math.Round(SkudUnlock.alpha, 1) == 1)
                    {
                        SkudUnlock.State += 1;
                    }
                    break;
                case 3:
                    SkudUnlock.alpha = MathHelper.Lerp(SkudUnlock.alpha, 0f, msec / 100f);
                    SkudUnlock.Scale = MathHelper.Lerp(SkudUnlock.Scale, 1f, msec / 100f);
                    // The overlay ends only when both alpha rounds to 0, below 0.05, and scale
                    // rounds to 1, within 0.05.
                    if (Math.Round(SkudUnlock.alpha, 1) == 0f && Math.Round(SkudUnlock.Scale, 1) == 1f)
                    {
                        SkudUnlock.State += 1;
                    }
                    break;
                case 4:
                    SkudUnlock.Visible = false;
                    SkudUnlock.Active = false;
                    SkudUnlock.State = 0;
                    break;
            }
            // Bonus items update every frame in every phase and every overlay state.
            for (int i = 0; i < this.bonusSkud.Length; i++)
            { this.bonusSkud[i].Update(gameTime); }
            #endregion

            // Each angle is stored in degrees and grows by msec × velocity on its axis. For
            // example, a velocity of 0.09 at 16 ms adds 1.44 degrees. The += updates the stored
            // field and passes the new value into the rotation, applied in X, Y, Z order.
            Skud.RotationMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(this.Skud._rotationX += (msec * this.Skud._velocity_rotation.X)))
                * Matrix.CreateRotationY(MathHelper.ToRadians(this.Skud._rotationY += (msec * this.Skud._velocity_rotation.Y)))
                * Matrix.CreateRotationZ(MathHelper.ToRadians(this.Skud._rotationZ += (msec * this.Skud._velocity_rotation.Z)));

            // The overlay takes Skud's rotation so the two models stay aligned.
            SkudUnlock.RotationMatrix = Skud.RotationMatrix;
        }
        #endregion

        #region Draw Funcs

        // Skybox
        public void DrawSkybox(float aspect_ratio, Matrix view, Matrix projection)
        {
            // Skybox Layer A
                SkyBox_LayerA.Draw(this.graphicsDevice.Viewport.AspectRatio, view, projection);

                // Setup Layer B
                this.graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                // Layer B is blended over layer A with standard alpha blending, using SourceAlpha
                // and InverseSourceAlpha.
                this.graphicsDevice.RenderState.AlphaBlendEnable = true;
                this.graphicsDevice.RenderState.AlphaTestEnable = true;
                this.graphicsDevice.RenderState.DepthBufferWriteEnable = true;
                this.graphicsDevice.RenderState.DepthBufferEnable = true;
                this.graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                this.graphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                // Skybox Layer B
                SkyBox_LayerB.Draw(this.graphicsDevice.Viewport.AspectRatio, view, projection);

                // Setup Scene
                this.graphicsDevice.RenderState.AlphaBlendEnable = false;
                // Opaque settings are restored for the rest of the scene, and DepthBufferEnable
                // stays on.
                this.graphicsDevice.RenderState.AlphaTestEnable = false;
                this.graphicsDevice.RenderState.SourceBlend = Blend.One;
                this.graphicsDevice.RenderState.DestinationBlend = Blend.Zero;
                this.graphicsDevice.RenderState.DepthBufferWriteEnable = true;

        }

        // Planetoide
        void DrawPlanetoide(Matrix view, Matrix projection, GameTime gameTime)
        {
            float msec = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // A single parameter set is reused for every mesh in both passes below, so any value
            // changed for one mesh carries over until it is set again.
            NormalMapEffectParam nmep;

            nmep.view = view;
            nmep.projection = projection;
            Matrix world = Matrix.Identity;
            nmep.lightPosition = this.lightPosition;
            nmep.lightColor = this.planetoideData.lightColor;
            nmep.ambientLightColor = this.planetoideData.ambientLightColor;
            nmep.shininess = this.planetoideData.shininess;
            nmep.specularPower = this.planetoideData.specularPower;

            // The hit timer counts down by frame time. On the first frame it is found below zero,
            // it is clamped back to zero.
            if (zollaFlashHitTimer >= System.TimeSpan.Zero)
                zollaFlashHitTimer -= gameTime.ElapsedGameTime;
            else
                zollaFlashHitTimer = System.TimeSpan.Zero;

                // The first pass draws only fully opaque, visible meshes. It also places the
                // target marker on the chosen mesh.
                for (int i = 0; i < this.Planetoide.GetModel().Meshes.Count; i++)
                {
                    nmep.outAlpha = this.Planetoide.Meshes[i].Alpha;

                    if (this.Planetoide.Meshes[i].Alpha == 1f && this.Planetoide.Meshes[i].Visible == true)
                    {
                        // A mesh that collided flashes white, with white light and ambient colour
                        // and shininess 6, only while the hit timer is between 20 and 100 ms.
                        if (this.Planetoide.CollisionData.MeshCollide[i] == true && (zollaFlashHitTimer >= System.TimeSpan.FromMilliseconds(20) && zollaFlashHitTimer <= System.TimeSpan.FromMilliseconds(100)))
                        {
                            nmep.lightColor = new Vector4(1f, 1f, 1f, 1f); nmep.ambientLightColor = new Vector4(1f, 1f, 1f, 1f);
                            nmep.shininess = 6f;
                        }
                        else
                        {
                            // Restoring the planetoid's own lighting here is needed because the
                            // flash values would otherwise stay in nmep for every later mesh.
                            nmep.lightPosition = this.lightPosition;
                            nmep.lightColor = this.planetoideData.lightColor;
                            nmep.ambientLightColor = this.planetoideData.ambientLightColor;
                            nmep.shininess = this.planetoideData.shininess;
                            nmep.specularPower = this.planetoideData.specularPower;
                        }

                        // DrawMesh writes the mesh world matrix into world, which the target
                        // placement below reads. If this mesh was not drawn, world keeps its last
                        // value.
                        NormalMap.DrawMesh(this.Planetoide, i, nmep, out world, this.bsr);
                    }

                    // The marker is placed only while zolleToKill is above 0 and meshIndexTarget
                    // names this mesh.
                    if (this.planetoideData.zolleToKill > 0 && this.planetoideData.meshIndexTarget != -1 && this.planetoideData.meshIndexTarget == i)
                    {
                        // The marker sits 220 units from the planetoid's position, along the
                        // world-transformed forward direction of the target mesh.
                        Vector3 meshNormal = Vector3.Normalize(Vector3.Transform(Vector3.Forward, world));
                        meshNormal *= 220f;

                        // The rotation chains the marker's first transform, its own
                        // yaw/pitch/roll, the planetoid transform at index i + 1, and the
                        // planetoid's rotation.
                        this.Target.RotationMatrix = (this.transforms_target[0] *
                            Matrix.CreateFromYawPitchRoll(Target._rotationY, Target._rotationX, Target._rotationZ)) *
                            this.transforms_planetoide[i + 1] * this.Planetoide.RotationMatrix;

                        this.Target.Position = this.Planetoide.Position + meshNormal;

                        // Yaw and pitch stay at 0, while roll grows by 0.0015 radians per
                        // millisecond, about 1.5 radians per second.
                        this.Target._rotationX = 0f; this.Target._rotationY = 0f;
                        this.Target._rotationZ += msec * 0.0015f;
                    }
                }


                // Disegno secondo passaggio per le parti trasparenti
                for (int i = 0; i < this.Planetoide.GetModel().Meshes.Count; i++)
                {
                    nmep.outAlpha = this.Planetoide.Meshes[i].Alpha;
                    // Meshes with alpha below 1 are drawn after all the opaque ones, so they blend
                    // over what is already drawn. This pass does not check Visible.
                    if (this.Planetoide.Meshes[i].Alpha < 1f)
                    {
                        NormalMap.DrawMesh(this.Planetoide, i, nmep, out world, this.bsr);
                    }
                }

                #region Draw 2D
                // The marker label and timer run only in the Attack phase while zolleToKill is
                // above 0.
                if (this.levelPhase == eLevelPhase.Attack && this.planetoideData.zolleToKill > 0)
                {
                    {
                        this.graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                        this.graphicsDevice.RenderState.AlphaBlendEnable = true;
                        this.graphicsDevice.RenderState.AlphaTestEnable = true;
                        this.graphicsDevice.RenderState.DepthBufferWriteEnable = false;
                        this.graphicsDevice.RenderState.DepthBufferEnable = true;
                        this.graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                        this.graphicsDevice.RenderState.DestinationBlend = Blend.One;

                        double milli = 800f;
                        // Target.timer counts down and reloads to 800 ms whenever it reaches zero
                        // or below.
                        this.Target.timer -= gameTime.ElapsedGameTime;
                        if (this.Target.timer.TotalMilliseconds <= 0)
                        {
                            this.Target.timer = System.TimeSpan.FromMilliseconds(milli);
                        }

                        this.graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                        this.graphicsDevice.RenderState.AlphaBlendEnable = false;
                        this.graphicsDevice.RenderState.AlphaTestEnable = false;
                        this.graphicsDevice.RenderState.SourceBlend = Blend.One;
                        this.graphicsDevice.RenderState.DestinationBlend = Blend.Zero;
                        this.graphicsDevice.RenderState.DepthBufferWriteEnable = true;
                        this.graphicsDevice.RenderState.DepthBufferEnable = true;

                        // The "BONUS HERE" label shows only when the level has UFO waves.
                        if (this.levelPhase == eLevelPhase.Attack && this.levelParameters.UfoWaves > 0)
                        {
                            Matrix transform = this.Target.RotationMatrix * Matrix.CreateTranslation(this.Target.Position);
                            textTarget = "> BONUS HERE <";

                            Vector2 hint_pos = new Vector2(1f, 1f);
                            // Projects the marker's origin to screen space, and the label is
                            // raised 25 pixels above it.
                            Vector3 vec = this.graphicsDevice.Viewport.Project(Vector3.Zero, projection, view, transform);
                            Vector2 target_projected = new Vector2(vec.X, vec.Y - 25f);
                            // Half the text size is used as the draw origin, so the string is
                            // centred on the point.
                            Vector2 fontSz = this.fontSmall.MeasureString(textTarget) / 2;

                            // SaveState makes End restore the device render state after the sprite
                            // draw.
                            this.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
                            {
                                // A black copy offset by one pixel is drawn first, under the green
                                // text, as a drop shadow.
                                this.spriteBatch.DrawString(this.fontSmall, textTarget, target_projected + hint_pos, Color.Black, 0f,
                                    fontSz, 1f, SpriteEffects.None, 0f);
                                this.spriteBatch.DrawString(this.fontSmall, textTarget, target_projected, Color.LightGreen, 0f,
                                    fontSz, 1f, SpriteEffects.None, 0f);
                                this.spriteBatch.End();
                            }
                        }
                    }
                }
                #endregion

        }

        // Core
        void DrawPlanetoideCore(Matrix view, Matrix projection, GameTime gameTime, Vector3 light_position)
        {
            // Frame time in milliseconds, used as the Lerp numerator for the shininess pulse
            // below.
            float msec = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            if (this.PlanetoideCore.Visible == true)
            {
                NormalMapEffectParam nmep;
                nmep.view = view;
                nmep.projection = projection;
                nmep.lightColor = new Vector4(0.8f, 0.6f, 1f, 1f);
                nmep.ambientLightColor = new Vector4(1f, 0.6f, 0.8f, 1f);
                nmep.lightPosition = light_position;
                nmep.shininess = this.MantleShininess;
                nmep.specularPower = 8f;
                // nmep.shininess is read before the pulse below updates MantleShininess, so the
                // drawn value lags by one frame.
                nmep.outAlpha = this.PlanetoideCore.alpha;
                // State flips the pulse: state 0 eases shininess toward 10 and switches above 9,
                // and state 1 eases it toward 1 and switches below 2. Shininess therefore swings
                // between about 2 and 9.
                if (this.PlanetoideCore.State == 0)
                {
                    // Anim
                    this.MantleShininess = MathHelper.Lerp(this.MantleShininess, 10f, msec / 200f);
                    if (this.MantleShininess > 9f)
                        this.PlanetoideCore.State = 1;
                }
                else
                {
                    // Anim
                    this.MantleShininess = MathHelper.Lerp(this.MantleShininess, 1f, msec / 400f);
                    if (this.MantleShininess < 2f)
                        this.PlanetoideCore.State = 0;
                }

                // The core's world matrix is written into planetoideData.world.
                NormalMap.Draw(this.PlanetoideCore, nmep, out this.planetoideData.world, this.graphicsDevice, this.bsr);

                // Random.Next(-1, 1) returns -1 or 0 because its upper bound is exclusive. Each
                // component is therefore NextDouble() times -1 or 0, which lies in (-1, 0].
                particlesFireMed.AddParticle(this.PlanetoideCore.Position, new Vector3((float)rnd.NextDouble() * rnd.Next(-1, 1),
                    (float)rnd.NextDouble() * rnd.Next(-1, 1), (float)rnd.NextDouble() * rnd.Next(-1, 1)),
                    Matrix.CreateFromYawPitchRoll((float)rnd.NextDouble() * rnd.Next(-1,1), (float)rnd.NextDouble() * rnd.Next(-1,1), (float)rnd.NextDouble() * rnd.Next(-1,1)));


                #region core colore scudo + render
                // The energy box is scaled by viewport width relative to 1280, but the bar's
                // destination rectangle is not scaled.
                float scale = this.graphicsDevice.Viewport.Width / 1280f;
                this.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
                {
                    Matrix transform = this.PlanetoideCore.RotationMatrix * Matrix.CreateTranslation(this.PlanetoideCore.Position);                    
                    Vector3 vec = this.graphicsDevice.Viewport.Project(Vector3.Zero, projection, view, transform);
                    // The energy gauge is placed 150 pixels above the core's projected centre.
                    Vector2 pos = new Vector2(vec.X, vec.Y-150f);
                    // Bar width = energy × texture width / coreEnergy. For example, 50 of 100 with
                    // a 200-pixel texture gives 100 pixels.
                    Rectangle bar = new Rectangle((int)pos.X, (int)pos.Y,
                        (int)(this.planetoideCoreEnergy * this.texCoreEnergyBar.Width / this.levelParameters.coreEnergy), this.texCoreEnergyBar.Height);

                    // The source rectangle is cut to the same width, so the bar texture is cropped
                    // rather than squeezed.
                    Rectangle source = new Rectangle(0, 0,
                        (int)(this.planetoideCoreEnergy * this.texCoreEnergyBar.Width / this.levelParameters.coreEnergy),
                        this.texCoreEnergyBar.Height);
                    this.spriteBatch.Draw(this.texCoreEnergyBox, pos, null, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                    this.spriteBatch.Draw(this.texCoreEnergyBar, bar, source, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                }
                this.spriteBatch.End();
                #endregion
            }

            if (this.CoreLight.Visible == true)
            {
                // The core light uses additive blending (SourceAlpha, One) with depth writes off,
                // so the glow adds light and blocks nothing drawn later.
                this.graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                this.graphicsDevice.RenderState.AlphaBlendEnable = true;
                this.graphicsDevice.RenderState.AlphaTestEnable = true;
                this.graphicsDevice.RenderState.DepthBufferWriteEnable = false;
                this.graphicsDevice.RenderState.DepthBufferEnable = true;
                this.graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                this.graphicsDevice.RenderState.DestinationBlend = Blend.One;

                this.CoreLight.Draw(this.graphicsDevice.Viewport.AspectRatio, view, projection);

                // Opaque blending and depth writes are restored after the glow.
                this.graphicsDevice.RenderState.AlphaBlendEnable = false;
                this.graphicsDevice.RenderState.AlphaTestEnable = false;
                this.graphicsDevice.RenderState.SourceBlend = Blend.One;
                this.graphicsDevice.RenderState.DestinationBlend = Blend.Zero;
                this.graphicsDevice.RenderState.DepthBufferWriteEnable = true;
            }


            #region core detriti
            // Debris and bonus items are drawn on every call, whether or not the core is visible.
            for (int i = 0; i < this.coreDetriti.Length; i++)
            {
                this.coreDetriti[i].Draw(view, projection, light_position);
            }
            #endregion

            #region core bonus
            for (int i = 0; i < this.coreBonus.Length; i++)
            {
                this.coreBonus[i].Draw(view, projection, light_position);
            }
            #endregion
        }

        /// <summary>
        /// Draws each satellite slot up to maxSatellites. A satellite's base model is drawn only
        /// when Active, with fixed white light and grey ambient light.
        /// </summary>
        public void DrawSatellites(Matrix view, Matrix projection)
        {
            Matrix world;
            for (int numSat = 0; numSat < GameplayScreen.maxSatellites; numSat++)
            {
                if (this.satelliteData[numSat].baseModel.Active)
                {
                    NormalMapEffectParam nmep;
                    nmep.view = view;
                    nmep.projection = projection;
                    nmep.lightColor = new Vector4(1f, 1f, 1f, 1f);
                    nmep.lightPosition = this.lightPosition;
                    nmep.shininess = 0.3f;
                    nmep.specularPower = 6f;
                    nmep.ambientLightColor = new Vector4(0.4f, 0.4f, 0.4f, 1f);
                    // Transparency for the whole satellite comes from its first mesh.
                    nmep.outAlpha = this.satelliteData[numSat].baseModel.Meshes[0].Alpha;
                    NormalMap.Draw(this.satelliteData[numSat].baseModel, nmep, out world, this.graphicsDevice, this.bsr);
                }
                // draw sat bonus
                this.satelliteData[numSat].bonus.Draw(view, projection, this.lightPosition);
            }
        }

        // Barriera
        public void DrawBarriera(float aspect_ratio, Matrix view, Matrix projection, Vector3 light_position, GameTime gameTime)
        {
            // Returns without drawing if there is no barrier or it is hidden.
            if (this.Barriera == null) return;
            if (!this.Barriera.Visible) return;

            // Transformation Matrix
            NormalMapEffectParam nmep;
            nmep.view = view;
            nmep.projection = projection;
            // Light colour and material values come from barrieraNmep, but the light position
            // comes from the caller.
            nmep.lightColor = this.barrieraNmep.lightColor;
            nmep.lightPosition = light_position;
            nmep.shininess = this.barrieraNmep.shininess;
            nmep.specularPower = this.barrieraNmep.specularPower;
            nmep.ambientLightColor = this.barrieraNmep.ambientLightColor;
            nmep.outAlpha = this.Barriera.alpha;

            Matrix world;
            NormalMap.Draw(this.Barriera, nmep, out world, this.graphicsDevice, this.bsr);
        }

        //Mirino
        public void DrawMirino(float aspect_ratio, Matrix view, Matrix projection, GameTime gameTime)
        {
            // The aim models are alpha blended with depth writes left on, so they still write
            // depth.
            this.graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            this.graphicsDevice.RenderState.AlphaBlendEnable = true;
            this.graphicsDevice.RenderState.AlphaTestEnable = true;
            this.graphicsDevice.RenderState.DepthBufferWriteEnable = true;
            this.graphicsDevice.RenderState.DepthBufferEnable = true;
            this.graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            this.graphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            // Disegna i 2 model del mirino
            this.mirino.model[0].Draw(aspect_ratio, view, projection);
            this.mirino.model[1].Draw(aspect_ratio, view, projection);

            // Setup Scene
            this.graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            // Opaque defaults are restored after both aim models are drawn.
            this.graphicsDevice.RenderState.AlphaBlendEnable = false;
            this.graphicsDevice.RenderState.AlphaTestEnable = false;
            this.graphicsDevice.RenderState.SourceBlend = Blend.One;
            this.graphicsDevice.RenderState.DestinationBlend = Blend.Zero;
            this.graphicsDevice.RenderState.DepthBufferWriteEnable = true;
            this.graphicsDevice.RenderState.DepthBufferEnable = true;

        }

        #endregion
    }
}
