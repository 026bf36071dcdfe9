/*
 * Renders the Skud phase and its bonuses, runs timed particle emitters, resolves one bomb against
 * every kind of target, and handles level start, game over, rubble bonuses, the player's outward
 * orbit pull and the avatar renderer. ParticlesManagerStart writes a slot's timers, position and
 * rotation, and UpdateParticlesManager spends those timers each frame, emitting one particle per
 * call while a slot's duration lasts. JetboyBombCheckCollisionAndDestroy walks satellites, UFO
 * flocks, planetoid debris, falling objects, mines and the boss part in turn. For each hit it adds
 * score scaled by Player.Multiplier and pushes a floating Message into listMessage, through the
 * shared msg field. Debris hits go on to RubbleBonusStart, which takes the first free bonusRubble
 * slot. TryToLoadUserAvatar and LoadRandomAvatar both call UnloadAvatar first, so at most one
 * AvatarRenderer is held at a time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace AvatarOrbitroid
{
    internal partial class GameplayScreen : GameScreen
    {
        //##############################################################        
        //############################################################## DRAW


        public void DrawSkud(float aspect_ratio, Matrix view, Matrix projection, GameTime gameTime)
        {
            int i;
            // The Skud model and its blinking state overlay are drawn only in the Skud phase,
            // while the bonuses at the end of the method are drawn in every phase.
            if (levelPhase == eLevelPhase.Skud)
            { 
                if (Skud.Active)
                {
                    // The loop bound comes from the model's mesh count, but Skud.Meshes,
                    // skudMeshData and the SkudUnlock model are all read at the same index i, so
                    // each must hold at least that many entries.
                    for (i = 0; i < Skud.GetModel().Meshes.Count; i++)
                    {
                        // Meshes whose name contains "Cell_Seq_" use ordinary alpha blending
                        // (SourceAlpha over InverseSourceAlpha) at their own per-mesh alpha, so
                        // they fade over what lies behind them. All other meshes are drawn
                        // additively (SourceAlpha plus One) at alpha 1, which only brightens the
                        // background.
                        if (Skud.Meshes[i].Name.Contains("Cell_Seq_"))
                        {
                            graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                            graphicsDevice.RenderState.AlphaBlendEnable = true;
                            graphicsDevice.RenderState.AlphaTestEnable = true;
                            graphicsDevice.RenderState.DepthBufferWriteEnable = true;
                            graphicsDevice.RenderState.DepthBufferEnable = true;
                            graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                            graphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                            Skud.DrawMesh(aspect_ratio, view, projection, i, skudMeshData[i].color, Skud.Meshes[i].Alpha);
                            // After each draw the device goes back to opaque defaults: blending
                            // and alpha test off, One/Zero blend, depth test and depth writes on.
                            // The next draw call, here or elsewhere, therefore starts from opaque
                            // state and not from this mesh's blend mode.
                            graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                            graphicsDevice.RenderState.AlphaBlendEnable = false;
                            graphicsDevice.RenderState.AlphaTestEnable = false;
                            graphicsDevice.RenderState.SourceBlend = Blend.One;
                            graphicsDevice.RenderState.DestinationBlend = Blend.Zero;
                            graphicsDevice.RenderState.DepthBufferWriteEnable = true;
                            graphicsDevice.RenderState.DepthBufferEnable = true;
                        }
                        else
                        {
                            graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                            graphicsDevice.RenderState.AlphaBlendEnable = true;
                            graphicsDevice.RenderState.AlphaTestEnable = true;
                            graphicsDevice.RenderState.DepthBufferWriteEnable = true;
                            graphicsDevice.RenderState.DepthBufferEnable = true;
                            graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                            graphicsDevice.RenderState.DestinationBlend = Blend.One;
                            Skud.DrawMesh(aspect_ratio, view, projection, i, skudMeshData[i].color, 1.0f);
                            graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                            graphicsDevice.RenderState.AlphaBlendEnable = false;
                            graphicsDevice.RenderState.AlphaTestEnable = false;
                            graphicsDevice.RenderState.SourceBlend = Blend.One;
                            graphicsDevice.RenderState.DestinationBlend = Blend.Zero;
                            graphicsDevice.RenderState.DepthBufferWriteEnable = true;
                            graphicsDevice.RenderState.DepthBufferEnable = true;
                        }
                        // While SkudUnlock.State is above zero, the unlock overlay mesh with the
                        // same index is drawn additively right after each Skud mesh. It takes the
                        // Skud mesh's color and the overlay's single alpha.
                        if (SkudUnlock.State > 0)
                        {
                            graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                            graphicsDevice.RenderState.AlphaBlendEnable = true;
                            graphicsDevice.RenderState.AlphaTestEnable = true;
                            graphicsDevice.RenderState.DepthBufferWriteEnable = true;
                            graphicsDevice.RenderState.DepthBufferEnable = true;
                            graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                            graphicsDevice.RenderState.DestinationBlend = Blend.One;
                            SkudUnlock.DrawMesh(aspect_ratio, view, projection, i, skudMeshData[i].color, SkudUnlock.alpha);
                            graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                            graphicsDevice.RenderState.AlphaBlendEnable = false;
                            graphicsDevice.RenderState.AlphaTestEnable = false;
                            graphicsDevice.RenderState.SourceBlend = Blend.One;
                            graphicsDevice.RenderState.DestinationBlend = Blend.Zero;
                            graphicsDevice.RenderState.DepthBufferWriteEnable = true;
                            graphicsDevice.RenderState.DepthBufferEnable = true;
                        }
                    }
                }

                // DRAW BLINKING STATE
                if (levelSubPhase < 2)
                {
                    // The overlay runs only in sub-phases 0 and 1, and StartLevel resets the
                    // sub-phase to 0. Copying the planetoid's rotation keeps the state overlay
                    // turning with the planetoid.
                    SkudState.RotationMatrix = Planetoide.RotationMatrix;
                    graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                    graphicsDevice.RenderState.AlphaBlendEnable = true;
                    graphicsDevice.RenderState.AlphaTestEnable = true;
                    // Depth writes are off so the additive glow does not hide surfaces drawn after
                    // it. The depth test stays on, so geometry already drawn in front still covers
                    // the glow.
                    graphicsDevice.RenderState.DepthBufferWriteEnable = false;
                    graphicsDevice.RenderState.DepthBufferEnable = true;
                    graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                    graphicsDevice.RenderState.DestinationBlend = Blend.One;
                    // The render state is set once outside this loop because every mesh of the
                    // overlay shares the same glow color and alpha.
                    for (i = 0; i < SkudState.GetModel().Meshes.Count; i++)
                    {
                        SkudState.DrawMesh(aspect_ratio, view, projection, i, skud_state_glow_color, SkudState.alpha);
                    }
                    graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                    graphicsDevice.RenderState.AlphaBlendEnable = false;
                    graphicsDevice.RenderState.AlphaTestEnable = false;
                    graphicsDevice.RenderState.SourceBlend = Blend.One;
                    graphicsDevice.RenderState.DestinationBlend = Blend.Zero;
                    graphicsDevice.RenderState.DepthBufferWriteEnable = true;
                    graphicsDevice.RenderState.DepthBufferEnable = true;
                }
            }

            // BONUSES
            for (i = 0; i < bonusSkud.Length; i++)
            {
                // Every element of bonusSkud is drawn with the shared light position, so no slot
                // may be null.
                bonusSkud[i].Draw(view, projection, lightPosition);
            }
        }


        //##############################################################        
        //############################################################## UPDATE

        private void UpdateParticlesManager(GameTime gameTime)
        {
            // Only the slots that eParticlesManager names are updated. The cooldown keeps counting
            // down after it goes negative, which keeps it at or below zero so
            // ParticlesManagerStart accepts the next start.
            for (int i = 0; i < (int)eParticlesManager.max; i++)
            {
                // The cooldown is reduced on every call, even for slots that are not emitting, so
                // a slot becomes startable again once its interval has passed.
                ParticlesManager[i].timerNext -= gameTime.ElapsedGameTime;
                if (ParticlesManager[i].timerDuration > TimeSpan.Zero)
                {
                    ParticlesManager[i].timerDuration -= gameTime.ElapsedGameTime;
                    // A particle is added on every update while the duration is positive, so the
                    // emission rate follows the update rate. At 60 updates per second, a 500 ms
                    // duration gives about 30 particles, each started at the stored position with
                    // velocity (0, 10, 0) and the stored rotation.
                    ParticlesManager[i].particleSystem.AddParticle(ParticlesManager[i].position, new Vector3(0f, 10f, 0f), ParticlesManager[i].matrixRotation);
                }
            }
        }

        /// <summary>
        /// A start request is dropped while the slot's cooldown is still positive, even if its
        /// emission has already ended. For example, with next_time_interval_msec 1000, a second
        /// call within the following second changes nothing.
        /// </summary>
        public void ParticlesManagerStart(eParticlesManager index, Vector3 position, Matrix rotation_matrix, ParticleSystem particle_system, double duration_msec, double next_time_interval_msec)
        {
            if (ParticlesManager[(int)index].timerNext > TimeSpan.Zero)
            {
                return;
            }
            ParticlesManager[(int)index].Active = true;
            ParticlesManager[(int)index].particleSystem = particle_system;
            ParticlesManager[(int)index].timerDuration = TimeSpan.FromMilliseconds(duration_msec);
            ParticlesManager[(int)index].position = position;
            ParticlesManager[(int)index].timerNext = TimeSpan.FromMilliseconds(next_time_interval_msec);
            // The base rotation pitches by a quarter turn and is then multiplied by the caller's
            // matrix. Under XNA's row-vector convention the pitch is applied first and the
            // caller's orientation after it.
            ParticlesManager[(int)index].matrixRotation = Matrix.CreateFromYawPitchRoll(0f, MathHelper.PiOver2, 0f);
            ParticlesManager[(int)index].matrixRotation *= rotation_matrix;
        }

        /// <summary>
        /// Every active target whose bounding sphere overlaps JetboyBomb is checked in one call, so
        /// a single bomb can destroy or damage many targets at once. Each hit adds to Player.Score
        /// and shows the amount as a floating message at the target.
        /// </summary>
        private void JetboyBombCheckCollisionAndDestroy()
        {
            // SATELLITES
            for (int i = maxSatellitesKiller; i < maxSatellites; i++)
            {
                // Satellites from maxSatellitesKiller up to maxSatellites get a 500 ms explosion
                // timer. The lower indices in the next loop get 1000 ms, and both groups score the
                // same.
                if (satelliteData[i].baseModel.Active)
                {
                    if (Collision.Check_BS_BS(satelliteData[i].baseModel, JetboyBomb))
                    {
                        satelliteData[i].baseModel.Active = false;
                        satelliteData[i].baseModel.Visible = false;
                        satelliteData[i].energy = 0;
                        satelliteData[i].timerExplosion = TimeSpan.FromMilliseconds(500d);
                        // Score is the base value times the current multiplier, so with Multiplier
                        // 3 a satellite is worth 1500.
                        int score = 500 * Player.Multiplier;
                        Player.Score += score;
                        // The message lasts 2500 ms and is placed by the satellite's rotation
                        // followed by a translation to its position. The msg field is only a
                        // scratch reference, and listMessage keeps each new Message.
                        msg = new Message(graphicsDevice, score.ToString(), 2500.0, fontSmall, new Vector2(0f, 0f), satelliteData[i].baseModel.RotationMatrix * Matrix.CreateTranslation(satelliteData[i].baseModel.Position));
                        listMessage.Add(msg);
                    }
                }
            }
            // SECOND TEMPLATE
            for (int i = 0; i < maxSatellitesKiller; i++)
            {
                if (satelliteData[i].baseModel.Active)
                {
                    if (Collision.Check_BS_BS(satelliteData[i].baseModel, JetboyBomb))
                    {
                        satelliteData[i].baseModel.Active = false;
                        satelliteData[i].baseModel.Visible = false;
                        satelliteData[i].energy = 0;
                        satelliteData[i].timerExplosion = TimeSpan.FromMilliseconds(1000d);
                        int score = 500 * Player.Multiplier;
                        Player.Score += score;
                        msg = new Message(graphicsDevice, score.ToString(), 2500.0, fontSmall, new Vector2(0f, 0f), satelliteData[i].baseModel.RotationMatrix * Matrix.CreateTranslation(satelliteData[i].baseModel.Position));
                        listMessage.Add(msg);
                    }
                }
            }

            // FLOCK UFOs
            for (int i = 0; i < UfosFlockEnemy.Length; i++)
            {
                if (UfosFlockEnemy[i].Active())
                {
                    for (int ii = 0; ii < UfosFlockEnemy[i].GetNumUfos(); ii++)
                    {
                        if (UfosFlockEnemy[i].GetBaseModel(ii).Active)
                        {
                            // UFOs already marked killed are skipped, so a UFO still flagged
                            // active is not hit or scored twice.
                            if (!UfosFlockEnemy[i].Killed(ii))
                            {
                                if (Collision.Check_BS_BS(UfosFlockEnemy[i].ufoData[ii].baseModel, JetboyBomb))
                                {
                                    UfosFlockEnemy[i].ufoData[ii].energy = 0;
                                    bool flockPerfect;
                                    UfosFlockEnemy[i].UfoHit(ii, out flockPerfect);
                                    // decremento numero di flotte attive x level
                                    if ((UfosFlockEnemy[i].UfoToKill() == 0) && (i > 0))
                                    {
                                        // When this hit leaves the flock with nothing left to
                                        // kill, one wave is counted off, with a floor of zero, and
                                        // the wave notice is shown for 2.5. Flock 0 is excluded by
                                        // the index test, so clearing it never reduces UfoWaves.
                                        if (levelParameters.UfoWaves > 0)
                                        {
                                            levelParameters.UfoWaves--;
                                            interfaceNotifyWaves.Start(2.5f);
                                        }
                                    }
                                    // The reward scales with the flock's original energy and not
                                    // with the single UFO. For example, original energy 5 and
                                    // Multiplier 2 give 10 × 5 × 2 = 100.
                                    int score = 10 * UfosFlockEnemy[i].GetOriginalFlockEnergy() * Player.Multiplier;
                                    Player.Score += score;
                                    msg = new Message(graphicsDevice, score.ToString(), 2500.0, fontSmall, new Vector2(0f, 0f), UfosFlockEnemy[i].ufoData[ii].baseModel.RotationMatrix * Matrix.CreateTranslation(UfosFlockEnemy[i].ufoData[ii].baseModel.Position));
                                    listMessage.Add(msg);
                                }
                            }
                        }
                    }
                }
            }

            // PLANETOID DETRITI
            for (int i = 0; i < planetoideDetriti.Length; i++)
            {
                // Every debris group is scanned, and each rubble piece is checked on its own
                // active flag.
                for (int ii = 0; ii < planetoideDetriti[i].GetNumRubbles(); ii++)
                {
                    if (planetoideDetriti[i].GetBaseModel(ii).Active)
                    {
                        if (Collision.Check_BS_BS(planetoideDetriti[i].GetBaseModel(ii), JetboyBomb))
                        {
                            planetoideDetriti[i].rubbleData[ii].energy = 0;
                            planetoideDetriti[i].Hit(ii, Player);

                            int score;
                            // Debris whose asset name contains "Detriti_a" is worth 150 per
                            // multiplier and any other debris 100. With Multiplier 4 that is 600
                            // or 400.
                            if (planetoideDetriti[i].GetBaseModel(ii).GetAssetName().Contains("Detriti_a"))
                            { 
                                score = 150 * Player.Multiplier; 
                            }
                            else
                            { 
                                score = 100 * Player.Multiplier; 
                            }

                            Player.Score += score;
                            msg = new Message(graphicsDevice, score.ToString(), 2000.0, fontSmall, new Vector2(0f, 0f), planetoideDetriti[i].rubbleData[ii].model.RotationMatrix * Matrix.CreateTranslation(planetoideDetriti[i].rubbleData[ii].model.Position));
                            listMessage.Add(msg);

                            // The hit piece's data is handed on so a free bonus slot can spawn
                            // pickups from its position, velocity and rotation.
                            RubbleBonusStart(ref planetoideDetriti[i].rubbleData, ii);
                        }
                    }
                }
            }

            // FALLING OBJECT
            for (int i = 0; i < FallObject.Length; i++)
            {
                // FallObject slots may be null, and those are skipped along with inactive ones.
                if (FallObject[i] != null)
                {
                    if (FallObject[i].active)
                    {
                        if (Collision.Check_BS_BS(FallObject[i].GetBaseModel(), JetboyBomb))
                        {
                            FallObject[i].energy = 0;
                            FallObject[i].Hit(Player);

                            // A falling object is worth 800 per multiplier, the highest fixed
                            // value in this method.
                            int score = 800 * Player.Multiplier;
                            Player.Score += score;
                            msg = new Message(graphicsDevice, score.ToString(), 2500.0, fontSmall, new Vector2(0f, 0f), FallObject[i].GetBaseModel().RotationMatrix * Matrix.CreateTranslation(FallObject[i].GetBaseModel().Position));
                            listMessage.Add(msg);
                        }
                    }
                }
            }

            // FLOCK UFOs MINES
            for (int i = 0; i < UfosFlockEnemy.Length; i++)
            {
                // Mines are checked for every flock, including flocks that are no longer active,
                // because this loop does not test the flock's Active().
                for (int ii = 0; ii < UfosFlockEnemy[i].mines.arrayMineData.Length; ii++)
                {
                    if (UfosFlockEnemy[i].mines.arrayMineData[ii].mine.Active)
                    {
                        if (Collision.Check_BS_BS(UfosFlockEnemy[i].mines.arrayMineData[ii].mine, JetboyBomb))
                        {
                            UfosFlockEnemy[i].mines.Hit(ii);
                            int score = 200 * Player.Multiplier;
                            Player.Score += score;
                            msg = new Message(graphicsDevice, score.ToString(), 2500.0, fontSmall, new Vector2(0f, 0f), UfosFlockEnemy[i].mines.arrayMineData[ii].mine.RotationMatrix * Matrix.CreateTranslation(UfosFlockEnemy[i].mines.arrayMineData[ii].mine.Position));
                            listMessage.Add(msg);
                        }
                    }
                }
            }

            // BOSS
            if (levelParameters.bossIndex != -1)
            {
                // A bossIndex of -1 means the level has no boss, so the boss part is never tested.
                int index = levelParameters.bossIndex;
                // Only boss part 2 is tested against the bomb, and only when that part uses
                // bounding-sphere collision.
                int boss_model_part = 2;
                if (boss[index].GetBaseModelPart(boss_model_part).CollisionType == CollisionType.BoundingSphere)
                {
                    // The test inside does not depend on the mesh index, so the loop ends after
                    // the first hit: a bomb overlapping the part applies the hit and the score
                    // once per call, however many meshes the part has.
                    for (int mesh = 0; mesh < boss[index].GetBaseModelPart(boss_model_part).GetModel().Meshes.Count; mesh++)
                    {
                        if (Collision.Check_BS_BS(boss[index].GetBaseModelPart(boss_model_part), JetboyBomb))
                        {
                            Boolean boss_active = false;
                            // Damage is the player's fire power times 50. Hit reports through
                            // boss_active whether the boss is still active afterwards.
                            boss[index].Hit(boss_model_part, ref boss_active, Player.FireHitPower * 50, Player);
                            // This 100 per multiplier is added on every hit with no message of its
                            // own.
                            Player.Score += 100 * Player.Multiplier;
                            if (boss_active)
                            {
                                // The message is placed at the center of the first mesh flagged in
                                // MeshCollide. If no mesh is flagged, it stays at the origin
                                // before the part's rotation is applied.
                                Vector3 position = Vector3.Zero;
                                int score = 500 * Player.Multiplier;
                                for (int m = 0; m < boss[index].GetBaseModelPart(boss_model_part).CollisionData.MeshCollide.Length; m++)
                                {
                                    if (boss[index].GetBaseModelPart(boss_model_part).CollisionData.MeshCollide[m])
                                    {
                                        position = boss[index].GetBaseModelPart(boss_model_part).GetBoundingSphere(m).Center;
                                        break;
                                    }
                                }
                                msg = new Message(graphicsDevice, score.ToString(), 2000.0, fontSmall, new Vector2(0f, 0f), boss[index].GetBaseModelPart(boss_model_part).RotationMatrix * Matrix.CreateTranslation(position));
                                listMessage.Add(msg);
                            }
                            break;
                        }
                    }
                }
            }
        }

        private int GetPlanetoideMeshNameMin()
        {
            // Only meshes that are still active and flagged destructible are considered, and the
            // last two characters of each name are read as a number. The minimum starts at mesh
            // count + 1, and the mesh with the lowest number below that is returned. For example,
            // with 40 meshes a name ending "07" beats one ending "12", while one ending "99" is
            // skipped.
            int minIndex = -1;
            // The search is skipped entirely when planetoidData reports no destructible pieces
            // left.
            if (planetoideData.zolleToKill > 0)
            {
                Int32 minValue = Planetoide.GetModel().Meshes.Count + 1;
                for (int i = 0; i < Planetoide.GetModel().Meshes.Count; i++)
                {
                    if ((Planetoide.Meshes[i].Active) && (planetoideMeshData[i].ZollaDestructible))
                    {
                        string name = Planetoide.Meshes[i].Name;
                        // Each name must have at least two characters, or Substring throws.
                        string value = name.Substring(name.Length - 2, 2);
                        // Only the first of the two characters is tested, so a name ending "x7" is
                        // skipped while one ending "07" is read.
                        if (Char.IsDigit(value[0]))
                        {
                            Int32 scannedVal = System.Convert.ToInt16(value);
                            if (scannedVal < minValue)
                            {
                                minValue = scannedVal;
                                minIndex = i;
                            }
                        }
                    }
                }
            }
            // -1 when nothing is left to destroy or when no name qualifies. Callers must handle
            // -1.
            return minIndex;
        }

        /// <summary>
        /// Destructible meshes are counted by the name prefix alone. Active state and the
        /// ZollaDestructible flag are not read, so the count covers every mesh with that prefix.
        /// </summary>
        private int GetPlanetoideZolleToKill()
        {
            int zollaToKill = 0;
            for (int i = 0; i < Planetoide.GetModel().Meshes.Count; i++)
            {
                if (Planetoide.Meshes[i].Name.Contains(prefixMeshNameZollaDestructible))
                {
                    zollaToKill++;
                }
            }
            return zollaToKill;
        }

        private void SetGameOver()
        {
            // The state change and the countdown go together: gameOverPause_ms sets how long the
            // game-over state lasts before whatever reads timerGameOver acts.
            GameState = eGameState.GameOver;
            timerGameOver = TimeSpan.FromMilliseconds(gameOverPause_ms);
            // The music fades at a rate of 0.002 per step instead of stopping at once.
            ScreenManager.music.StartFadeOut(0.002f);

            // A duration of Int32.MaxValue milliseconds, about 24.8 days, keeps the message on
            // screen for the rest of the session.
            msg = new Message(graphicsDevice, "GAME OVER", Int32.MaxValue, fontMed, new Vector2(0f, -200f), Matrix.Identity);
            msg.Color = levelMsgColor;
            listMessage.Add(msg);
        }

        private void StartLevel(int level, eLevelPhase level_phase)
        {
            // The phase and sub-phase are set before LevelSetup, and sub-phase 0 is what makes
            // DrawSkud show the blinking state overlay again.
            levelPhase = level_phase;
            levelSubPhase = 0;
            LevelSetup(level);
            // Phase setup and the level message both read currentLevel and not the level argument.
            levelSetup.LevelPhaseSetup(currentLevel, levelPhase, UfosFlockEnemy);
            // "D2" pads the number to two digits, so level 3 shows as "LEVEL 03". Both messages
            // last as long as the player's invulnerability, and "GET READY!" also blinks every
            // PlayerMsBlink.
            msg = new Message(graphicsDevice, "LEVEL " + currentLevel.ToString("D2"), PlayerInvulnerability_msec, fontMed, new Vector2(0f, -160f), Matrix.Identity);
            msg.Color = levelMsgColor;
            listMessage.Add(msg);
            msg = new Message(graphicsDevice, "GET READY!", PlayerInvulnerability_msec, PlayerMsBlink, fontMed, new Vector2(0f, -200f), Matrix.Identity);
            msg.Color = levelMsgColorHiLight;
            listMessage.Add(msg);

            // The intro state and its pause timer are set together, so the intro always starts
            // with a full RestartIntroPause_msec.
            GameState = eGameState.StartIntro;
            restartIntroPauseTimer = TimeSpan.FromMilliseconds(RestartIntroPause_msec);

            // The assignment stores 1.0 in masterVolumeSounds and passes the same value to the
            // sound category, which restores full volume after a game-over fade.
            soundCategory.SetVolume(masterVolumeSounds = 1.0f);
            // The combo system restarts in its Load state with all of its timers cleared.
            comboTimer_ms = TimeSpan.Zero;
            comboState = eComboState.Load;
            comboUpdateBlinkTimer = TimeSpan.Zero;
            comboUpdateNotifyTimer = TimeSpan.Zero;

            // Only the stored vibration values are cleared here. The pad itself is not told,
            // unlike in ResetVibration.
            padVibrationLeftMotor = 0f;
            padVibrationRightMotor = 0f;
            padVibration = false;
            
            // Music is chosen only when music is active. Levels 1, 4 and 7 use track 01, levels 2,
            // 5 and 8 use track 02, and levels 3 and 6 use track 04. Any other level starts no new
            // track.
            if (ScreenManager.music.active)
            {
                switch (currentLevel)
                {
                    case 1:
                        ScreenManager.music.Play("Music_Orbitroid_01");
                        break;
                    case 2:
                        ScreenManager.music.Play("Music_Orbitroid_02");
                        break;
                    case 3:
                        ScreenManager.music.Play("Music_Orbitroid_04");
                        break;
                    case 4:
                        ScreenManager.music.Play("Music_Orbitroid_01");
                        break;
                    case 5:
                        ScreenManager.music.Play("Music_Orbitroid_02");
                        break;
                    case 6:
                        ScreenManager.music.Play("Music_Orbitroid_04");
                        break;
                    case 7:
                        ScreenManager.music.Play("Music_Orbitroid_01");
                        break;
                    case 8:
                        ScreenManager.music.Play("Music_Orbitroid_02");
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Only the first inactive bonusRubble slot is used. If every slot is busy, the hit spawns
        /// no bonus.
        /// </summary>
        public void RubbleBonusStart(ref Rubbles.RubbleData[] rubbleData, int index)
        {
            for (int i = 0; i < bonusRubble.Length; i++)
            {
                if (bonusRubble[i].Active == false)
                {
                    int random01 = 0;
                    int random02 = 0;
                    int random03 = 0;
                    Random[] rndGen;
                    int[] rndNum;
                    rndGen = new Random[3];
                    rndNum = new int[3];
                    rndGen[0] = new Random();
                    rndGen[1] = new Random();
                    rndGen[2] = new Random();
                    // Next with these bounds returns 1 to 29999, 1 to 30999 and 1 to 31999,
                    // because the upper bound is exclusive.
                    rndNum[0] = rndGen[0].Next(1, 30000);
                    rndNum[1] = rndGen[1].Next(1, 31000);
                    rndNum[2] = rndGen[2].Next(1, 32000);
                    // random01 becomes 1 only for values 5001 to 5999, which is 999 of 29999
                    // values, about 3.3 percent.
                    if ((rndNum[0] > 5000) && (rndNum[0] < 6000))
                    {
                        random01 = 1;
                    }
                    // random02 becomes 1 only for values 30001 to 30499, which is 499 of 30999
                    // values, about 1.6 percent.
                    if ((rndNum[1] > 30000) && (rndNum[1] < 30500))
                    {
                        random02 = 1;
                    }
                    if ((rndNum[2] > 5000) && (rndNum[2] < 6000))
                    {
                        random03 = 1;
                    }

                    int count = 1;
                    int type;
                    // This test matches the asset name exactly. "Detriti_a" gives type 2 with 6, 9
                    // or 12 pieces for a combo of 0 to 3, 4 to 7, or 8 and up. Other debris gives
                    // type 1 with 5, 7 or 10. A negative comboCounter matches no range and leaves
                    // count at 1.
                    if (rubbleData[index].model.GetAssetName() == "Detriti_a")
                    {
                        type = 2;
                        if ((Player.comboCounter >= 0) && (Player.comboCounter <= 3))
                        {
                            count = 6;
                        }
                        if ((Player.comboCounter >= 4) && (Player.comboCounter <= 7))
                        {
                            count = 9;
                        }
                        if ((Player.comboCounter >= 8))
                        {
                            count = 12;
                        }
                    }
                    else
                    {
                        type = 1;
                        if ((Player.comboCounter >= 0) && (Player.comboCounter <= 3))
                        {
                            count = 5;
                        }
                        if ((Player.comboCounter >= 4) && (Player.comboCounter <= 7))
                        {
                            count = 7;
                        }
                        if ((Player.comboCounter >= 8))
                        {
                            count = 10;
                        }
                    }
                    random03 = 0;
                    // The bonus starts at the rubble's position, heading along its normalized
                    // velocity and using its rotation. For example, a "Detriti_a" piece hit at
                    // combo 5 gets count 9 and type 2.
                    bonusRubble[i].Start(rubbleData[index].model.Position, Vector3.Normalize(rubbleData[index].model.Velocity), rubbleData[index].model.RotationMatrix, 0.35f, 0.2f, count, type, random01, random02, random03, 0, Player);
                    // Leaving the loop here makes each call fill exactly one slot.
                    break;
                }
            }
        }

        private void PlayerForceIncoming(float time)
        {
            if ((Player.State != ePlayerState.Invulnerability) && (PlayerIncomingSequenceActive))
            {
                // Each call moves the orbit radius toward PlayerOrbit_Far by the fraction time /
                // 500 of the remaining gap, so it closes in steadily but slows near the end. For
                // example, with time 16 the gap shrinks by 3.2 percent per call, so a gap of 10
                // becomes 9.68.
                Player.OrbitRay = MathHelper.Lerp(Player.OrbitRay, PlayerOrbit_Far, time / 500f);
                // The sequence ends only when the radius rounds to PlayerOrbit_Far at one
                // decimal. It has no effect while the player is invulnerable or when no sequence
                // is active.
                if (Math.Round(Player.OrbitRay, 1) == PlayerOrbit_Far)
                {
                    Player.State = ePlayerState.Play;
                    PlayerIncomingSequenceActive = false;
                }
            }
        }


        //##############################################################        
        //############################################################## INPUT

        private void ResetVibration(PlayerIndex player_index)
        {
            // The fields are cleared and zero is sent to both motors right away, so the pad for
            // player_index stops shaking at once.
            padVibration = false;
            padVibrationLeftMotor = 0f;
            padVibrationRightMotor = 0f;
            GamePad.SetVibration(player_index, padVibrationLeftMotor, padVibrationRightMotor);
        }


        //##############################################################
        //############################################################## PRIVATE FUNCTIONS



        private void LoadAvatar(GameTime gameTime)
        {
            // Every call first drops any current renderer inside TryToLoadUserAvatar. When no
            // gamer is signed in, nothing is loaded until total game time passes 3 seconds. After
            // that, each call replaces the renderer with a new random avatar.
            bool avatarAssigned = TryToLoadUserAvatar();
            if (avatarAssigned == false)
            {
                if ((gameTime.TotalGameTime.TotalSeconds > 3) && (avatarAssigned == false))
                {
                    LoadRandomAvatar();
                }
            }
        }

        private bool TryToLoadUserAvatar()
        {
            UnloadAvatar();
            // SignedInGamers returns null for an index with no signed-in gamer, which is the only
            // case where this method returns false.
            if (Gamer.SignedInGamers[ScreenManager.playerIndex] != null)
            {
                avatarDescription = Gamer.SignedInGamers[ScreenManager.playerIndex].Avatar;

                // Is the description valid? We can render it if so, but if it was
                // previously obtained offline, we cannot, and a random one would
                // be a better choice.
                if (avatarDescription.IsValid)
                {
                    avatarRenderer = new AvatarRenderer(avatarDescription);
                    // The renderer takes the camera's projection so the avatar lines up with the
                    // scene.
                    avatarRenderer.Projection = Camera.GetProjection();
                }
                else
                {
                    LoadRandomAvatar();
                }
                // The method returns true whenever a gamer is signed in, including when an invalid
                // description was replaced by a random avatar, so LoadAvatar does not load
                // another.
                return true;
            }
            return false;
        }

        private void LoadRandomAvatar()
        { 
            // Any previous renderer is disposed first so replacing the avatar does not leave a
            // renderer behind.
            UnloadAvatar();
            avatarDescription = AvatarDescription.CreateRandom();
            avatarRenderer = new AvatarRenderer(avatarDescription);
            avatarRenderer.Projection = Camera.GetProjection();
        }

        private void UnloadAvatar()
        {
            // The field is nulled after Dispose, so a second call does nothing and the other
            // loaders can call this unconditionally.
            if (avatarRenderer != null)
            {
                avatarRenderer.Dispose();
                avatarRenderer = null;
            }
        }

    }
}
