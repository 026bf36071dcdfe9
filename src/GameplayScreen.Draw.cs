/*
 * Renders one frame of the gameplay screen in a fixed order, and also runs some per-frame game
 * logic inside the draw call. Draw either hands the frame to LoadingContent, or updates the camera
 * and passes its view and projection to every particle system and model. It then draws the opaque
 * scene parts with depth writes on, followed by the glowing parts with additive blending and depth
 * writes off. After that it runs the collision tests, draws the user interface and applies the
 * transition fade. All these steps share one render state, so each additive block restores the
 * opaque defaults afterwards, and GetBaseModel looks up a loaded model by asset name.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using CustomAvatarAnimation;



namespace AvatarOrbitroid
{
    partial class GameplayScreen : GameScreen
    {
        #region Draw
        /// <summary>
        /// Draws the gameplay screen.
        /// </summary>
        /// 
        public override void Draw(GameTime gameTime)
        {
            // Milliseconds since the previous frame; only the JetboyHugeBalls spin further down
            // uses it.
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // While content is still loading, LoadingContent takes the whole frame and nothing
            // below runs, including the camera update and the collision tests.
            if (this.loadingContent == true)
            {
                LoadingContent();
                return;
            }


          
            
            {
                // Each Draw call adds one frame and its elapsed time to the totals; once more than
                // a second has built up, the rate is computed and both totals restart. Example: 61
                // frames over 1.016 s give (61 + 0.5) / 1.016 ≈ 60.5, which the int cast cuts to
                // 60.
                frame_rate_count++;
                frame_rate_time += gameTime.ElapsedGameTime;
                if (frame_rate_time.TotalSeconds > 1.0)
                {
                    frame_rate = (int)((frame_rate_count + 0.5f) / (float)frame_rate_time.TotalSeconds);
                    frame_rate_time = TimeSpan.Zero;
                    frame_rate_count = 0;
                }
            }
     
            // Opaque defaults: back faces culled, depth test and depth writes on, no blending. The
            // additive blocks below change these and set them back afterwards, so the opaque draws
            // that follow them see this state again.
            graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            graphicsDevice.RenderState.DepthBufferWriteEnable = true;                       
            graphicsDevice.RenderState.DepthBufferEnable = true;
            graphicsDevice.RenderState.AlphaBlendEnable = false;
            graphicsDevice.RenderState.AlphaTestEnable = false;
            graphicsDevice.RenderState.SourceBlend = Blend.One;
            graphicsDevice.RenderState.DestinationBlend = Blend.Zero;


            // The camera is advanced here in Draw, and its matrices are read only after the
            // update, so the whole frame uses one consistent view and projection.
            Camera.Update(gameTime);
            Matrix view = Camera.GetView();
            Matrix projection = Camera.GetProjection();

           
            DrawSkybox( graphicsDevice.Viewport.AspectRatio, view, projection);

            // Each particle system gets this frame's view and projection; particlesExplosionBig
            // receives new particles further down only after its camera has been set.
            particlesPlayerFireFeedback.SetCamera(view, projection);
            particlesSkudFeedback.SetCamera(view, projection);
            particlesExplosionMed.SetCamera(view, projection);
            particlesExplosionMed2.SetCamera(view, projection);
            particlesExplosionSmall.SetCamera(view, projection);
            particlesExplosionBig.SetCamera(view, projection);
            particlesPlayerJet.SetCamera(view, projection);
            particlesDetriti.SetCamera(view, projection);

            particlesExplosionZolla.SetCamera(view, projection);
            particlesExplosionLarge.SetCamera(view, projection);

            particlesPlayerFireHugeBall.SetCamera(view, projection);
            particlesFireMed.SetCamera(view, projection);

            particlesPoint01.SetCamera(view, projection);
            particlesPoint02.SetCamera(view, projection);
            particlesPoint03.SetCamera(view, projection);
            particlesPoint04.SetCamera(view, projection);
            particlesPoint05.SetCamera(view, projection);
            particlesPoint06.SetCamera(view, projection);
            particlesPoint07.SetCamera(view, projection);


      
            // normalParam is declared without new, so as a struct every field must be assigned
            // before it is passed whole; outAlpha is the last one, set just before the mantle
            // draw.
            NormalMapEffectParam normalParam;
            normalParam.view = view;
            normalParam.projection = projection;

            normalParam.lightPosition = lightPosition;

            // White light and a 0.4 grey ambient term, both with alpha 1.
            normalParam.lightColor = new Vector4(1.0f, 1.0f, 1.0f, 1);
           
            normalParam.ambientLightColor = new Vector4(0.4f, 0.4f, 0.4f, 1);

            normalParam.shininess = 0.3f;
            normalParam.specularPower = 6;

            // The core is drawn before the mantle, and the mantle takes its transparency from
            // PlanetoideMantle.alpha through outAlpha.
            DrawPlanetoideCore(view, projection, gameTime, lightPosition);

            normalParam.outAlpha = PlanetoideMantle.alpha;
            // Through its out parameter, NormalMap.Draw writes the world matrix it used for the
            // mantle into planetoideData.world; nothing is drawn or written while the mantle is
            // not Visible.
            if (PlanetoideMantle.Visible)
                NormalMap.Draw(PlanetoideMantle, normalParam, out planetoideData.world, graphicsDevice, bsr);
            
            // While the mantle explosion timer is positive, each frame adds three zero-velocity
            // big-explosion particles at the core and subtracts the frame time. Time sets the
            // burst length, but the frame rate sets the particle count: 0.5 s at 60 fps is about
            // 30 frames, so about 90 particles.
            if (timerMantleExplosion > TimeSpan.Zero)
            {
                for (int i = 0; i < 3; i++)
                    particlesExplosionBig.AddParticle(
                    PlanetoideCore.Position,
                    new Vector3(0.0f, 0.0f, 0.0f),
                    PlanetoideCore.RotationMatrix);

                timerMantleExplosion -= gameTime.ElapsedGameTime;
            }

            DrawSatellites(view, projection);
                   
            DrawBarriera(graphicsDevice.Viewport.AspectRatio, view, projection, normalParam.lightPosition, gameTime);

            // The avatar and its vehicle are drawn only when the player is not in KilledPause, has
            // alpha above zero and an avatar renderer exists; the two ifs nest without braces
            // between them.
            if (Player.State != ePlayerState.KilledPause && Player.alpha > 0)
            if (avatarRenderer != null)
            {
                dummy.visible = false;
                dummy.Draw(this.ScreenManager.GraphicsDevice.Viewport.AspectRatio, view, projection);
                
                avatarRenderer.View = this.Camera.GetView();
                avatarRenderer.Projection = this.Camera.GetProjection();
                // XNA multiplies row vectors, so the avatar is first turned with the player, then
                // scaled by AvatarScale and moved to the player's position. It is then shifted by
                // (0, -150, -200) taken into the player's frame: 150 units down and 200 along the
                // player's local Forward, since Forward is -Z.
                avatarRenderer.World =
                    Player.RotationMatrix *
                    Matrix.CreateScale(AvatarScale) *
                    Matrix.CreateTranslation(Player.Position) *
                    Matrix.CreateTranslation(Vector3.Transform(new Vector3(0, -150, -200), Player.RotationMatrix));                
                
                // The pose comes from currentBoneTransforms and customExpression, which this
                // method only reads.
                avatarRenderer.Draw(currentBoneTransforms, customExpression);

                // The vehicle copies the player's rotation and position every frame, without the
                // avatar's offset or scale.
                motoAvatar.RotationMatrix = Player.RotationMatrix;
                motoAvatar.Position = Player.Position;

                motoAvatar.Draw(graphicsDevice.Viewport.AspectRatio, view, projection);
            }

            // DrawPlanetoide runs only in the Attack and Inactive phases, while the core and
            // mantle above are drawn in every phase.
            if (levelPhase == eLevelPhase.Attack || levelPhase == eLevelPhase.Inactive)
            {
                DrawPlanetoide(view, projection, gameTime);
            }


            // visualize frame rate
            if (bDisplayInfos)
            {
                // With SaveStateMode.SaveState, End puts back the device state, so the depth and
                // cull settings needed by the 3D draws that follow survive this sprite batch.
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

                spriteBatch.DrawString(fontSmall, frame_rate.ToString(), 
                    new Vector2(UIborderFactor.X, 80), Color.LightSalmon);
                // Second debug line shows the playing position of customAnimations[0] in
                // milliseconds, so that list must hold at least one animation whenever
                // bDisplayInfos is on.
                spriteBatch.DrawString(fontSmall, customAnimations[0].CurrentPosition.TotalMilliseconds.ToString(),
                    new Vector2(UIborderFactor.X, 160), Color.LightSalmon);

                spriteBatch.End();
            }


            // Debris and flock enemies get normalParam.lightPosition, which holds the same value
            // as lightPosition.
            for (int i = 0; i < planetoideDetriti.Length; i++)
                planetoideDetriti[i].Draw(view, projection, normalParam.lightPosition);

            for (int i = 0; i < UfosFlockEnemy.Length; i++)
               UfosFlockEnemy[i].Draw(view, projection, normalParam.lightPosition);

            // Only the first flock is checked, so UfosFlockEnemy must have at least one element;
            // the first model of that flock fixes where the label goes.
            if (UfosFlockEnemy[0].Active())
            {
                BaseModel bm = UfosFlockEnemy[0].GetBaseModel(0);
                // World matrix of that model: its rotation, then translation to its position, with
                // no scale.
                Matrix world = bm.RotationMatrix * Matrix.CreateTranslation(bm.Position);

                string text = "POWER-UP";

                // Despite its name, origin is the one-pixel offset of the drop shadow; the real
                // draw origin is size.
                Vector2 origin = new Vector2(1, 1);

                Viewport viewport = this.graphicsDevice.Viewport;
                // Projecting Vector3.Zero through the model's world matrix gives the screen
                // position of the model's origin, with X and Y in viewport pixels.
                Vector3 projectedPosition = viewport.Project(Vector3.Zero, projection, view, world);

                // 35 pixels lower on screen, since screen Y grows downward.
                Vector2 position = new Vector2(projectedPosition.X, projectedPosition.Y + 35);
                
                // Half the measured size becomes the draw origin, which centres the text on
                // position; text 80 by 20 pixels gets origin (40, 10).
                Vector2 size = fontSmall.MeasureString(text);
                size = size / 2;

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

                // The shadow is drawn first: a black copy one pixel right and down, then the
                // orange text on top at the exact position; Deferred sorting keeps that order.
                spriteBatch.DrawString(fontSmall,
                    text,
                    position + origin,
                    Color.Black, 0, size, 1,
                    SpriteEffects.None, 0);

                spriteBatch.DrawString(fontSmall,
                    text,
                    position,
                    Color.Orange, 0, size, 1,
                    SpriteEffects.None, 0);
                
               spriteBatch.End();

            }

            for (int i = 0; i < bonusUfoMina.Length; i++)
            {
                bonusUfoMina[i].Draw(view, projection, lightPosition);
            }

            for (int i = 0; i < bonusRubble.Length; i++)
            {
                bonusRubble[i].Draw(view, projection, lightPosition);
            }

            bonusUfoPerfect.Draw(view, projection, lightPosition);
            bonusUfoPowerUp.Draw(view, projection, lightPosition);

            DrawSkud(graphicsDevice.Viewport.AspectRatio, view, projection, gameTime);


            //shield collision
            if (levelParameters.barrieraFeedback)
                for (int i = 0; i < BarrieraFeedback.Length; i++)
                    if (BarrieraFeedback[i].State > 0)
                    {
                        // Only when barrieraFeedback is on and an element's State is above zero.
                        // Additive pass: the source is scaled by its alpha and added to the frame,
                        // and depth is tested but not written, so the glow never blocks anything
                        // drawn after it. The lines after the draw restore the opaque defaults;
                        // CullMode and DepthBufferEnable were not changed.
                        graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                        graphicsDevice.RenderState.AlphaBlendEnable = true;
                        graphicsDevice.RenderState.AlphaTestEnable = true;
                        graphicsDevice.RenderState.DepthBufferWriteEnable = false;
                        graphicsDevice.RenderState.DepthBufferEnable = true;
                        graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                        graphicsDevice.RenderState.DestinationBlend = Blend.One;
                        BarrieraFeedback[i].Draw(graphicsDevice.Viewport.AspectRatio, view, projection);
                        graphicsDevice.RenderState.AlphaBlendEnable = false;
                        graphicsDevice.RenderState.AlphaTestEnable = false;
                        graphicsDevice.RenderState.SourceBlend = Blend.One;
                        graphicsDevice.RenderState.DestinationBlend = Blend.Zero;
                        graphicsDevice.RenderState.DepthBufferWriteEnable = true;
                    }

            // The loop runs to maxSatellites instead of satelliteData.Length, so the array must
            // hold at least that many entries.
            for (int i = 0; i < maxSatellites; i++)
            {
                satelliteData[i].bonus.Draw(view, projection, lightPosition);
            }

            if (levelPhase == eLevelPhase.Boss)
            {
                // A bossIndex of -1 skips the boss draw; any other value indexes boss directly.
                if (levelParameters.bossIndex != -1)
                    boss[levelParameters.bossIndex].Draw(view, projection, normalParam.lightPosition, gameTime);

                if (BossLight.Visible)
                {
                    // Same additive setup and restore as the shield feedback.
                    graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                    graphicsDevice.RenderState.AlphaBlendEnable = true;
                    graphicsDevice.RenderState.AlphaTestEnable = true;
                    graphicsDevice.RenderState.DepthBufferWriteEnable = false;
                    graphicsDevice.RenderState.DepthBufferEnable = true;
                    graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                    graphicsDevice.RenderState.DestinationBlend = Blend.One;
                    BossLight.Draw(graphicsDevice.Viewport.AspectRatio, view, projection);
                    graphicsDevice.RenderState.AlphaBlendEnable = false;
                    graphicsDevice.RenderState.AlphaTestEnable = false;
                    graphicsDevice.RenderState.SourceBlend = Blend.One;
                    graphicsDevice.RenderState.DestinationBlend = Blend.Zero;
                    graphicsDevice.RenderState.DepthBufferWriteEnable = true;
                }
            }

            // Jumpgate Close will be drawn after planetoide

            if (JumpgateLight.Visible)
            {
                // JumpgateLight and Jumpgate each wrap their draw in the same additive setup and
                // restore.
                graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                graphicsDevice.RenderState.AlphaBlendEnable = true;
                graphicsDevice.RenderState.AlphaTestEnable = true;
                graphicsDevice.RenderState.DepthBufferWriteEnable = false;
                graphicsDevice.RenderState.DepthBufferEnable = true;
                graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                graphicsDevice.RenderState.DestinationBlend = Blend.One;
                JumpgateLight.Draw(graphicsDevice.Viewport.AspectRatio, view, projection);
                graphicsDevice.RenderState.AlphaBlendEnable = false;
                graphicsDevice.RenderState.AlphaTestEnable = false;
                graphicsDevice.RenderState.SourceBlend = Blend.One;
                graphicsDevice.RenderState.DestinationBlend = Blend.Zero;
                graphicsDevice.RenderState.DepthBufferWriteEnable = true;
            }
            if (Jumpgate.Visible)
            {
                graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                graphicsDevice.RenderState.AlphaBlendEnable = true;
                graphicsDevice.RenderState.AlphaTestEnable = true;
                graphicsDevice.RenderState.DepthBufferWriteEnable = false;
                graphicsDevice.RenderState.DepthBufferEnable = true;
                graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                graphicsDevice.RenderState.DestinationBlend = Blend.One;
                Jumpgate.Draw(graphicsDevice.Viewport.AspectRatio, view, projection);
                graphicsDevice.RenderState.AlphaBlendEnable = false;
                graphicsDevice.RenderState.AlphaTestEnable = false;
                graphicsDevice.RenderState.SourceBlend = Blend.One;
                graphicsDevice.RenderState.DestinationBlend = Blend.Zero;
                graphicsDevice.RenderState.DepthBufferWriteEnable = true;
            }



            // FRONT

            for (int i = 0; i < this.FallObject.Length; i++)
                if (this.FallObject[i] != null)
                    this.FallObject[i].Draw(view, projection, lightPosition);

            Player.DrawFire(graphicsDevice.Viewport.AspectRatio, view, projection, graphicsDevice);


            

            // The combo parts are drawn while the combo is Activated or in either transformation,
            // and only while the player is not in KilledPause.
            if (comboState == eComboState.Activated ||
                comboState == eComboState.TransformationIn ||
                comboState == eComboState.TransformationOut)
            {
                if (this.Player.State != ePlayerState.KilledPause)
                {
                    // Update sprite
                    {
                        // The ball cluster follows the player and sits 80 units ahead along the
                        // player's rotated Forward; Normalize keeps that distance at 80 even if
                        // the rotation matrix carries scale.
                        JetboyHugeBalls.RotationMatrix = Player.RotationMatrix;
                        JetboyHugeBalls.Position = Player.Position;
                        JetboyHugeBalls.Position += Vector3.Normalize(Vector3.Transform(Vector3.Forward, Player.RotationMatrix)) * 80;

                        for (int meshNum = 0; meshNum < JetboyHugeBalls.GetModel().Meshes.Count; meshNum++)
                        {
                            // Each mesh is animated through its parent bone, which gets the Y
                            // rotation first, then the mesh scale, then the mesh's own transform.
                            int meshParentId = JetboyHugeBalls.GetModel().Meshes[meshNum].ParentBone.Index;

                            JetboyHugeBalls.GetModel().Bones[meshParentId].Transform =
                               Matrix.CreateRotationY(JetboyHugeBalls.Meshes[meshNum].Rotation.Y) *
                                   Matrix.CreateScale(JetboyHugeBalls.Meshes[meshNum].Scale) *
                                   JetboyHugeBalls.Meshes[meshNum].Transform;


                            // The spin grows by 0.002 radians per millisecond, about 2 radians per
                            // second, or about 0.033 radians per 16.7 ms frame. The bone above was
                            // built before this increase, so the new angle shows on the next
                            // frame.
                            JetboyHugeBalls.Meshes[meshNum].Rotation.Y += elapsedTime * 0.002f;

                            // The bone's new transform is copied into transforms at the same bone
                            // index.
                            JetboyHugeBalls.transforms[meshParentId] = JetboyHugeBalls.GetModel().Bones[meshParentId].Transform;

                            //shoot huge jetboy car
                            if (comboState == eComboState.Activated && Player.press_fire)
                            {
                                // While the combo is Activated and fire is pressed, each mesh
                                // emits one huge-ball particle per frame from its bounding sphere
                                // centre, moving 900 units along -Z turned by the player's
                                // rotation.
                                Vector3 offset = JetboyHugeBalls.GetBoundingSphere(meshNum).Center;

                                particlesPlayerFireHugeBall.AddParticle(
                                    offset,
                                    new Vector3(0.0f, 0.0f, -900),
                                    Player.RotationMatrix);

                            }
                        }

                        // Update runs only after every bone transform for this frame has been set.
                        JetboyHugeBalls.Update();
                        {

                            // Only view and projection are set again, and every other normalParam
                            // field, outAlpha included, keeps the value used for the mantle. The
                            // world matrix handed back is not used.
                            normalParam.view = view;
                            normalParam.projection = projection;

                            Matrix worldNormal;
                            NormalMap.Draw(JetboyHugeBalls, normalParam, out worldNormal, graphicsDevice, bsr);
                        }
                    }

                    // Update light

                    if (JetboyHugeLight.Active)
                    {
                        // Update runs before the light is moved onto the player; the new position
                        // and rotation are in place by the time Draw is called.
                        JetboyHugeLight.Update();
                        JetboyHugeLight.Position = Player.Position;
                        JetboyHugeLight.RotationMatrix = Player.RotationMatrix;


                        // Same additive setup and restore as the other glow passes.
                        graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                        graphicsDevice.RenderState.AlphaBlendEnable = true;
                        graphicsDevice.RenderState.AlphaTestEnable = true;
                        graphicsDevice.RenderState.DepthBufferWriteEnable = false;
                        graphicsDevice.RenderState.DepthBufferEnable = true;
                        graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                        graphicsDevice.RenderState.DestinationBlend = Blend.One;
                        JetboyHugeLight.Draw(graphicsDevice.Viewport.AspectRatio, view, projection);
                        graphicsDevice.RenderState.AlphaBlendEnable = false;
                        graphicsDevice.RenderState.AlphaTestEnable = false;
                        graphicsDevice.RenderState.SourceBlend = Blend.One;
                        graphicsDevice.RenderState.DestinationBlend = Blend.Zero;
                        graphicsDevice.RenderState.DepthBufferWriteEnable = true;
                    }
                }
         }


            // Draw bomb
            if (JetboyBomb.Visible)
            {
                // The bomb uses the same additive setup and restore.
                graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                graphicsDevice.RenderState.AlphaBlendEnable = true;
                graphicsDevice.RenderState.AlphaTestEnable = true;
                graphicsDevice.RenderState.DepthBufferWriteEnable = false;
                graphicsDevice.RenderState.DepthBufferEnable = true;
                graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                graphicsDevice.RenderState.DestinationBlend = Blend.One;
                JetboyBomb.Draw(graphicsDevice.Viewport.AspectRatio, view, projection);
                graphicsDevice.RenderState.AlphaBlendEnable = false;
                graphicsDevice.RenderState.AlphaTestEnable = false;
                graphicsDevice.RenderState.SourceBlend = Blend.One;
                graphicsDevice.RenderState.DestinationBlend = Blend.Zero;
                graphicsDevice.RenderState.DepthBufferWriteEnable = true;
            }

            if (this.Player.State != ePlayerState.KilledPause)
            {
                // Draw player jetboy
                if (JetboyCollisionAlert.Active && endLevelState == 0)
                {
                    // The collision alert is drawn only while it is active and endLevelState is 0.
                    graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                    graphicsDevice.RenderState.AlphaBlendEnable = true;
                    graphicsDevice.RenderState.AlphaTestEnable = true;
                    graphicsDevice.RenderState.DepthBufferWriteEnable = false;
                    graphicsDevice.RenderState.DepthBufferEnable = true;
                    graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                    graphicsDevice.RenderState.DestinationBlend = Blend.One;
                    JetboyCollisionAlert.Draw(graphicsDevice.Viewport.AspectRatio, view, projection);
                    graphicsDevice.RenderState.AlphaBlendEnable = false;
                    graphicsDevice.RenderState.AlphaTestEnable = false;
                    graphicsDevice.RenderState.SourceBlend = Blend.One;
                    graphicsDevice.RenderState.DestinationBlend = Blend.Zero;
                    graphicsDevice.RenderState.DepthBufferWriteEnable = true;
                }

                if (this.Player.alpha > 0)
                {
                    graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                    graphicsDevice.RenderState.AlphaBlendEnable = true;
                    graphicsDevice.RenderState.AlphaTestEnable = true;
                    graphicsDevice.RenderState.DepthBufferWriteEnable = false;
                    graphicsDevice.RenderState.DepthBufferEnable = true;
                    graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                    graphicsDevice.RenderState.DestinationBlend = Blend.One;

                    // Both jet models take the player's alpha, but only one is drawn: JetboyJet
                    // for the Jetboy model type, JetboyHugeJet for any other.
                    JetboyJet.alpha = Player.alpha;
                    JetboyHugeJet.alpha = Player.alpha;

                    if (this.Player.ModelTypeIndex == (int)eModelType.Jetboy)
                        JetboyJet.Draw(graphicsDevice.Viewport.AspectRatio, view, projection);
                    else
                        JetboyHugeJet.Draw(graphicsDevice.Viewport.AspectRatio, view, projection);
                    // This restore also resets CullMode and DepthBufferEnable, which brings back
                    // the full opaque state from the top of Draw.
                    graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                    graphicsDevice.RenderState.AlphaBlendEnable = false;
                    graphicsDevice.RenderState.AlphaTestEnable = false;
                    graphicsDevice.RenderState.SourceBlend = Blend.One;
                    graphicsDevice.RenderState.DestinationBlend = Blend.Zero;
                    graphicsDevice.RenderState.DepthBufferWriteEnable = true;
                    graphicsDevice.RenderState.DepthBufferEnable = true;
                }
            }

            if (this.Player.State != ePlayerState.KilledPause && endLevelState == 0)
            {
                // DrawMirino is skipped in KilledPause and once endLevelState is nonzero.
                DrawMirino(graphicsDevice.Viewport.AspectRatio, view, projection, gameTime);
            }

            for (int i = 0; i < listMessage.Count; i++)
            {
                // Messages are drawn in list order with the shared sprite batch and this frame's
                // matrices.
                listMessage[i].Draw(spriteBatch, view, projection, gameTime);
            }
          
            // The collision tests run inside Draw, once per call, after every model has been
            // placed and drawn for this frame: player fire first, then the player, then the rest.
            CollisionTestFirePlayer(gameTime);
            CollisionTestPlayer(gameTime);
            CollisionTest(gameTime);

            // The interface is drawn after the scene and the collision tests, and only the
            // transition fade comes after it.
            DrawUserInterface(graphicsDevice.Viewport.AspectRatio, view, projection, gameTime);

            // If the game is transitioning on or off, fade it out to black.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);


        }
        #endregion

        /// <summary>
        /// Returns the first model in listModel, in list order, whose asset name equals asset_name
        /// by exact, case-sensitive string comparison. When nothing matches, Find returns the
        /// default value of BaseModel, so callers must handle that result.
        /// </summary>
        private BaseModel GetBaseModel(string asset_name)
        {
            return listModel.Find(
            delegate(BaseModel o)
            {
                return o.GetAssetName() == asset_name;
            });
        }       

    }
}
