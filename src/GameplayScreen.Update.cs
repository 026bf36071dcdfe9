/*
 * Runs one frame of gameplay. It advances the player, planetoid, debris, camera, jumpgate, boss,
 * enemy flocks, bonuses, messages and interface, and turns explosion timers reported by those
 * objects into particles. Several integer state machines share fields and gate one another: the
 * boss sub-phase (levelSubPhase) starts endLevelState, endLevelState starts the jumpgate, the
 * jumpgate starts its light, and PlayerIncomingSequenceActive holds back several steps. Most
 * animation rates are per millisecond of frame time, but the end-of-level descent moves a fixed
 * amount per frame. UpdateCombo runs near the end of each active frame and drives the combo
 * counter and the player's two-model transformation, with its light flash.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

using CustomAvatarAnimation;


namespace AvatarOrbitroid
{
    /// <summary>
    /// This screen implements the actual game logic.
    /// </summary>
    partial class GameplayScreen : GameScreen
    {
        #region Update


        /// <summary>
        /// Updates the state of the game. This method checks the GameScreen.IsActive
        /// property, so the game will stop updating when the pause menu is active,
        /// or if you tab away to a different application.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                        bool coveredByOtherScreen)
        {
            // Called before any early return, so the base screen logic still runs while content is
            // loading, after dispose, and while the screen is inactive.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

        
            // cosi' ci mette meno a comparire la schermata del gioco quando si passa da MainMenu a Gameplay
            if (loadingContent)
                return;



            // Once disposed, everything below is skipped, including the inactive-screen branch.
            if (disposed) return;


            // Shared loop index, reused by several loops below.
            int count;

            // While the screen is inactive, only two things happen: the background sound of each
            // active flock fades at rate 0.0003 per call, and vibration is reset. No object, timer
            // or state machine advances, so play is frozen while the sound fades.
            if (IsActive == false)
            {
                for (count = 0; count < UfosFlockEnemy.Length; count++)
                {
                    if (UfosFlockEnemy[count].Active() == true)
                    {
                        UfosFlockEnemy[count].SoundBackgroundFadeOff(gameTime, 0.0003f);
                    }
                }
                ResetVibration(ScreenManager.playerIndex);
                return;
            }

            // Frame time in milliseconds; every rate below is per millisecond. At 60 fps this is
            // about 16.67.
            float elapsedTimeMs = (float)gameTime.ElapsedGameTime.TotalMilliseconds;



            // player
            UpdatePlayer(gameTime);

            // Only animation 0 is advanced. Its bone transforms are copied into
            // currentBoneTransforms after the update, so the field holds this frame's pose.
            customAnimations[0].Update(gameTime.ElapsedGameTime, false);
            currentBoneTransforms = customAnimations[0].BoneTransforms;




            // planetoide
            Planetoide.RotationMatrix =
                Matrix.CreateRotationX(MathHelper.ToRadians(planetoideData.rot.X += elapsedTimeMs * planetoideData.rotVel.X))
                * Matrix.CreateRotationY(MathHelper.ToRadians(planetoideData.rot.Y += elapsedTimeMs * planetoideData.rotVel.Y))
                * Matrix.CreateRotationZ(MathHelper.ToRadians(planetoideData.rot.Z += elapsedTimeMs * planetoideData.rotVel.Z));



            // The rotation above adds rotVel times the frame time to planetoideData.rot in every
            // phase, in degrees. For example, rotVel.Y of 0.01 at 16.67 ms adds about 0.167
            // degrees per frame. Only Tutorial and Attack also run UpdatePlanetoide.
            if (levelPhase == eLevelPhase.Tutorial || levelPhase == eLevelPhase.Attack)
                UpdatePlanetoide(gameTime);


            // Must follow the planetoid rotation, so the mantle copies this frame's matrix rather
            // than the previous one.
            PlanetoideMantle.RotationMatrix = Planetoide.RotationMatrix;
            PlanetoideMantle.Update();


            UpdatePlanetoideCore(gameTime);




            // detriti
            for (count = 0; count < planetoideDetriti.Length; count++)
            {
                // Every debris group is updated, but particles come only from active groups. Each
                // rubble that has a model and a positive explosion timer adds one medium explosion
                // and two point particles on every frame the timer runs, so the particle count
                // grows with the number of frames.
                planetoideDetriti[count].Update(gameTime);

                if (planetoideDetriti[count].Active == true)
                {
                    // Particles
                    for (int t = 0; t < planetoideDetriti[count].GetNumRubbles(); t++)
                    {
                        // The model is checked for null before its timer is read.
                        if (planetoideDetriti[count].GetBaseModel(t) != null)
                            if (planetoideDetriti[count].GetTimerExplosion(t) > System.TimeSpan.Zero)
                            {
                                particlesExplosionMed2.AddParticle(planetoideDetriti[count].GetBaseModel(t).Position, new Vector3(0, 0, 0), planetoideDetriti[count].GetBaseModel(t).RotationMatrix);

                                for (int p = 0; p < 2; p++)
                                {
                                    particlesPoint03.AddParticle(planetoideDetriti[count].GetBaseModel(t).Position, new Vector3(0, 0, 0), planetoideDetriti[count].GetBaseModel(t).RotationMatrix);
                                }
                            }
                    }
                }
            }




            // update camera and player
            Camera.RotationMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(cameraOffsetRotationX))
                                        * Matrix.CreateRotationY(MathHelper.ToRadians(cameraOffsetRotationY))
                                        * Player.RotationMatrix;

            // The camera rotation above applies the X offset, then the Y offset, both in degrees,
            // and then the player's rotation, so the camera follows the player's orientation with
            // a fixed tilt.
            Camera.TargetObject = Player;

            // Relies on the declaration order of eLevelPhase: every phase after Tutorial updates
            // the camera distance, as long as cameraUpdateDistance is set.
            if (levelPhase > eLevelPhase.Tutorial && cameraUpdateDistance)
                UpdateCameraDistance(gameTime);




            UpdateSkud(gameTime);


            UpdateSatellites(gameTime);



            // Jumpgate angles accumulate in radians with no degree conversion, unlike the
            // planetoid. Its rotation velocity grows during the end sequence.
            if (Jumpgate.Active == true)
            {
                Jumpgate.Update();
                Jumpgate.RotationMatrix = Matrix.CreateRotationZ(Jumpgate._rotationZ += elapsedTimeMs * Jumpgate._velocity_rotation.Z)
                                            * Matrix.CreateRotationX(Jumpgate._rotationX += elapsedTimeMs * Jumpgate._velocity_rotation.X);
            }


            // Jumpgate sequence. States 0 and above 4 do nothing. State 1 activates and shows the
            // gate. State 2 fades it in. State 3 fades it out, shrinks it and starts the jumpgate
            // light. State 4 hides it and stays there.
            switch (Jumpgate.State)
            {
                case 1:
                    Jumpgate.Active = true;
                    Jumpgate.Visible = true;
                    Jumpgate.State++;
                    break;

                case 2:
                    // A lerp with a per-frame amount approaches its target exponentially and never
                    // lands on it exactly. With an amount of 16.67/800, about 0.021, each frame
                    // closes about 2% of the remaining gap.
                    Jumpgate.alpha = MathHelper.Lerp(Jumpgate.alpha, 1, elapsedTimeMs / (1000 * 0.80f));

                    // Math.Round to one decimal equals 1 once alpha reaches about 0.95. The gate
                    // also needs the end sequence to be at step 2 or later and OrbitRay to be at
                    // or below 0. OrbitRay drops by 10 each frame during the end sequence, so this
                    // waits for the player's descent.
                    if (System.Math.Round(Jumpgate.alpha, 1) == 1 && endLevelState >= 2 && Player.OrbitRay <= 0)
                        Jumpgate.State++;
                    break;

                case 3:
                    Jumpgate.alpha = MathHelper.Lerp(Jumpgate.alpha, 0, elapsedTimeMs / (1000 * 0.6f));
                    Jumpgate.Scale = MathHelper.Lerp(Jumpgate.Scale, 0.01f, elapsedTimeMs / (1000 * 0.5f));
                    // The light is triggered only if it is still idle, so this fires once.
                    if (Jumpgate.alpha < 0.3f && JumpgateLight.State == 0)
                        JumpgateLight.State = 1;

                    // Rounds to 0 once alpha falls below about 0.05.
                    if (System.Math.Round(Jumpgate.alpha, 1) == 0)
                        Jumpgate.State++;
                    break;

                case 4:
                    Jumpgate.Active = false;
                    Jumpgate.Visible = false;
                    break;
            }


            // Each frame of the end sequence adds spin. At 16.67 ms, X rises by about 0.0000067
            // and Z by 0.00005 radians per ms.
            if (endLevelState >= 2)
            {
                if (Jumpgate.Active == true)
                    Jumpgate._velocity_rotation += new Vector3(elapsedTimeMs * (1.0f / 2500000.0f), 0, elapsedTimeMs * 0.000003f);

                        // Despite the indentation, this line and the switch below depend only on
                        // endLevelState, not on Jumpgate.Active.
                        JumpgateLight.RotationMatrix = Player.RotationMatrix;

                        // The light is moved to state 1 by jumpgate state 3. State 1 activates it.
                        // State 2 fades it in fast (amount elapsed/100) and grows its scale toward
                        // 7 (amount elapsed/250), moving on once the scale passes 6, because the
                        // lerp never reaches 7. State 3 fades it out and stays.
                        switch (JumpgateLight.State)
                        {                          
                            case 1:
                                JumpgateLight.Active = true;
                                JumpgateLight.Visible = true;
                                JumpgateLight.State++;
                                break;

                            case 2:
                                JumpgateLight.alpha = MathHelper.Lerp(JumpgateLight.alpha, 1, elapsedTimeMs / (1000 * 0.1f));
                                JumpgateLight.Scale = MathHelper.Lerp(JumpgateLight.Scale, 7, elapsedTimeMs / (1000 * 0.25f));

                                if (JumpgateLight.Scale > 6)
                                    JumpgateLight.State++;
                                break;

                            case 3:
                                JumpgateLight.alpha = MathHelper.Lerp(JumpgateLight.alpha, 0, elapsedTimeMs / (1000 * 0.5f));
                                break;
                        }   
            }


            

            // A bossIndex of -1 means the level has no boss, and the whole boss block is skipped.
            if (levelPhase == eLevelPhase.Boss && levelParameters.bossIndex != -1)
            {
                boss[levelParameters.bossIndex].Update(gameTime);


                // Update Explosions
                for (int t = 0; t < boss[levelParameters.bossIndex].GetParts(); t++)
                {
                    // For each boss part that has a model, each mesh is asked for its explosion
                    // timer. The call also outputs the mesh position and world matrix used to
                    // place the particles. A positive timer adds one large explosion and two point
                    // particles per frame.
                    if (boss[levelParameters.bossIndex].GetBaseModelPart(t) != null)
                        for (int t1 = 0; t1 < boss[levelParameters.bossIndex].GetBaseModelPart(t).GetModel().Meshes.Count; t1++)
                            if (boss[levelParameters.bossIndex].GetTimerExplosionForMesh(t, t1, out Vector3 bp, out Matrix world_mtx, gameTime) > System.TimeSpan.Zero)
                            {
                                particlesExplosionLarge.AddParticle(bp, new Vector3(0, 0, 0), world_mtx);

                                for (int p = 0; p < 2; p++)
                                {
                                    particlesPoint04.AddParticle(bp , new Vector3(0, 0, 0), world_mtx);
                                }
                            }
                }

                // Boss Explosion
                if (boss[levelParameters.bossIndex].GetTimerExplosionFinal() > System.TimeSpan.Zero)
                {
                    // The final explosion is centred on part 0. Its point particles get random
                    // velocity components and random yaw, pitch and roll, each in [0, 1).
                    particlesExplosionLarge.AddParticle(boss[levelParameters.bossIndex].GetBaseModelPart(0).Position, new Vector3(0, 0, 0), boss[levelParameters.bossIndex].GetBaseModelPart(0).RotationMatrix);

                    for (int p=0;p<2;p++)
                    {
                        particlesPoint05.AddParticle(boss[levelParameters.bossIndex].GetBaseModelPart(0).Position, new Vector3((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble()),
                                                                                                                    Matrix.CreateFromYawPitchRoll((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble()));
                    }


                    // Only the first frame of the final explosion starts the boss light. Later
                    // frames find it already past 0.
                    if (BossLight.State == 0)
                        BossLight.State = 1;
                }



                // Reapplied every frame after the kill: an invulnerability of int.MaxValue ms
                // never runs out, and the no-blink state keeps the player fully shown.
                if (boss[levelParameters.bossIndex].killed == true && PlayerIncomingSequenceActive == false)
                {
                    Player.InvulnerabilityMilliseconds = int.MaxValue;
                    Player.State = ePlayerState.InvulnerabilityNoBlink;
                }



                // Boss sub-phases. Phase 0 waits for the boss to go inactive and awards the kill.
                // Phase 1 ends the level or the run, depending on mode. Phase 2 is terminal.
                switch (levelSubPhase)
                {
                    case 0:
                        // score for kill boss
                        if (boss[levelParameters.bossIndex].active == false)
                        {
                            // The reward scales with the multiplier. For example, a multiplier of
                            // 3 gives 30000 points.
                            int score = 10000 * Player.Multiplier;
                            Player.Score += score;

                            // The world matrix anchors the message at the planetoid mantle's
                            // rotation and position.
                            msg = new Message(graphicsDevice, score.ToString() + " pts.", 3500, fontMed, new Vector2(200f, 200f), PlanetoideMantle.RotationMatrix
                                                                    * Matrix.CreateTranslation(PlanetoideMantle.Position));

                            listMessage.Add(msg);

                            levelSubPhase++;
                        }
                        break;

                    case 1:
                        switch (GameMode)
                        {
                            case eGameMode.ArcadeMode:
                            case eGameMode.ForwardMode:
                                // Called every frame of this sub-phase. When the incoming sequence
                                // reports inactive after the call, endLevelState 1 starts the
                                // end-of-level sequence.
                                PlayerForceIncoming(elapsedTimeMs);

                                if (PlayerIncomingSequenceActive == false)
                                {
                                    endLevelState = 1;
                                    levelSubPhase++;
                                }
                                break;

                            case eGameMode.OneShotMode:
                                // One-shot mode ends with game over instead of a level transition.
                                SetGameOver();
                                levelSubPhase++;
                                break;
                        }
                        break;

                    case 2:
                        break;
                }


                // While the light is on, its scale lerps toward 2 every frame (amount
                // elapsed/250). State 1 shows it and stops the music once. State 2 fades it in and
                // moves on once the scale passes 1.5. State 3 fades it out and stays.
                if (BossLight.State > 0)
                {
                    BossLight.Update();
                    BossLight.RotationMatrix = Player.RotationMatrix;
                    BossLight.Scale = MathHelper.Lerp(BossLight.Scale, 2, elapsedTimeMs / (1000 * 0.25f));

                    switch (BossLight.State)
                    {
                        case 1:
                            BossLight.Active = true;
                            BossLight.Visible = true;
                            ScreenManager.music.Stop();
                            BossLight.State++;
                            break;

                        case 2:
                            BossLight.alpha = MathHelper.Lerp(BossLight.alpha, 1, elapsedTimeMs / (1000 * 0.1f));

                            if (BossLight.Scale > 1.5f)
                                BossLight.State++;
                            break;

                        case 3:
                            BossLight.alpha = MathHelper.Lerp(BossLight.alpha, 0, elapsedTimeMs / (1000 * 0.5f));
                            break;
                    }
                }
            }




            UpdateBarriera(gameTime);



            // Skybox layers spin about Z. The accumulated angles are in radians and grow without
            // wrapping.
            SkyBox_LayerA.RotationMatrix = Matrix.CreateRotationZ(SkyBoxA_rot += elapsedTimeMs * SkyBoxA_rotVel);
            SkyBox_LayerB.RotationMatrix = Matrix.CreateRotationZ(SkyBoxB_rot += elapsedTimeMs * SkyBoxB_rotVel);




            UpdateMirino(gameTime);


            UpdateParticlesManager(gameTime);



            // Each flock is updated with the player's position, whether or not it is active. Mines
            // with a running explosion timer add a large explosion each frame. Active flocks add a
            // small explosion for each ufo that is active, killed and has a running timer.
            for (count = 0; count < UfosFlockEnemy.Length; count++)
            {
                UfosFlockEnemy[count].Update(gameTime, Player.Position, Player);                       


                // explode mine
                for (int t = 0; t < UfosFlockEnemy[count].mines.arrayMineData.Length; t++)
                {
                    if (UfosFlockEnemy[count].mines.arrayMineData[t].explosion.timer > System.TimeSpan.Zero)
                        particlesExplosionLarge.AddParticle(UfosFlockEnemy[count].mines.arrayMineData[t].mine.Position, new Vector3(0, 0, 0), UfosFlockEnemy[count].mines.arrayMineData[t].mine.RotationMatrix);
                }


                // explode ufos
                if (UfosFlockEnemy[count].Active() == true)
                {
                    for (int t = 0; t < UfosFlockEnemy[count].GetNumUfos(); t++)
                    {
                        if (UfosFlockEnemy[count].GetBaseModel(t).Active == true && UfosFlockEnemy[count].Killed(t) == true)
                            if (UfosFlockEnemy[count].TimerExplosion(t) > System.TimeSpan.Zero)
                                particlesExplosionSmall.AddParticle(UfosFlockEnemy[count].GetBaseModel(t).Position, new Vector3(0, 0, 0), UfosFlockEnemy[count].GetBaseModel(t).RotationMatrix);
                    }
                }
            }


            // Bonus objects are updated every frame, with no active check here.
            for (int t = 0; t < bonusUfoMina.Length; t++) bonusUfoMina[t].Update(gameTime);

            for (int t = 0; t < bonusRubble.Length; t++) bonusRubble[t].Update(gameTime);


            bonusUfoPerfect.Update(gameTime);
            bonusUfoPowerUp.Update(gameTime);


            UpdateFallObjects(gameTime);        // update torpedoes of enemy ufos





            UpdateMessage(gameTime);


            UpdateInterface(gameTime);



            // End-of-level sequence. State 0 is normal play and has no case. Each frame runs one
            // case, and most cases move on by at most one step.
            switch (endLevelState)
            {
                case 1:
                    // Waits for the incoming sequence, then restores full player opacity before
                    // the jumpgate starts.
                    if (PlayerIncomingSequenceActive == false)
                    {
                        Player.alpha = 1.0f;
                        endLevelState++;
                    }
                    break;

                case 2:     
                    // Sets the jumpgate to state 1 on every frame spent in this state. The
                    // jumpgate switch above reads it on the next frame.
                    Jumpgate.State = 1;

                    // Both crosshair models lose 0.001 alpha per ms. From 1 they reach 0 in about
                    // 1000 ms, about 60 frames at 16.67 ms.
                    mirino.model[0].alpha -= elapsedTimeMs * 0.001f;
                    mirino.model[1].alpha -= elapsedTimeMs * 0.001f;

                    if (mirino.model[0].alpha <= 0.0f && mirino.model[1].alpha <= 0.0f)
                    {
                        // Clamped at 0 after the overshoot of the last step.
                        mirino.model[0].alpha = 0.0f;
                        mirino.model[1].alpha = 0.0f;

                        // Runs once, as this state advances: the music starts fading and the
                        // jumpgate cue plays.
                        ScreenManager.music.StartFadeOut(0.001f);
                        audio.soundBank.PlayCue("Jumpgate");
                        endLevelState++;
                    }
                    break;

                case 3:
                        // Identity world matrix with offset (0, -200) and the highlight colour.
                        // The message is added once, then the state moves on.
                        msg = new Message(graphicsDevice, "LEVEL COMPLETED", 3000, fontMed, new Vector2(0, -200), Matrix.Identity);
                        msg.Color = levelMsgColorHiLight;

                        listMessage.Add(msg);

                        endLevelState++;
                    break;

                case 4:
                    // The player fades only once OrbitRay is below 1500. At 0.0005 per ms, alpha
                    // goes from 1 to 0 in about 2000 ms.
                    if (Player.OrbitRay < 1500)
                    {
                        if (Player.alpha > 0)
                        {
                            Player.alpha -= elapsedTimeMs * 0.0005f;
                        }
                        else
                        {
                            // A step can leave alpha just below 0. The next frame sets it to
                            // exactly 0, which the exit check below needs.
                            Player.alpha = 0;
                        }
                    }

                    // OrbitRay falls by 10 per frame, so the length of this step depends on the
                    // frame count, not on elapsed time.
                    if (Player.OrbitRay < -1000 && Player.alpha == 0)
                        endLevelState++;
                    break;
                    

                case 5:
                    // Runs once: the report screen is pushed with the level's partial scores, and
                    // the overall fade-out starts.
                    ScreenManager.AddScreen(
                                new EndLevelReportScreen(Player.partialScore, Player.partialScoreBonus, Player.partialNumPerfect, currentLevel),
                                ScreenManager.playerIndex);

                    ScreenManager.fadeInOutOverall.Start(eFadeType.Out, 0.0003f, new Vector3(0, 0, 0));

                    endLevelState++;
                    break;

                case 6:
                    // Stays true only if every active flock reports that its background fade has
                    // finished. Flocks whose fade is done have all their sounds stopped.
                    bool flocksSoundBackgroundStopped = true;

                    for (count = 0; count < UfosFlockEnemy.Length; count++)
                    {
                        if (UfosFlockEnemy[count].Active() == true)
                        {
                            if (UfosFlockEnemy[count].SoundBackgroundFadeOff(gameTime, 0.00005f) == true)
                                flocksSoundBackgroundStopped = false;
                            else
                                UfosFlockEnemy[count].StopAllSounds();
                        }
                    }


                    // Each frame at 16.67 ms keeps about 96% of the volume. From 1 it falls below
                    // 0.005, where Round to two decimals gives 0, after about 124 frames, roughly
                    // 2 s.
                    masterVolumeSounds = MathHelper.Lerp(masterVolumeSounds, 0.0f, elapsedTimeMs / (400.0f));

                    // Clamp the values, to make sure they are in range
                    masterVolumeSounds = MathHelper.Clamp(masterVolumeSounds, 0.0f, 1.0f);

                    // Apply new values
                    soundCategory.SetVolume(masterVolumeSounds);
                    

                    // All four must hold in the same frame: screen fade finished, flock sounds
                    // stopped, volume near 0 and music stopped. Then the save screen is pushed
                    // once.
                    if (ScreenManager.fadeInOutOverall.End() == true &&
                        flocksSoundBackgroundStopped == true &&
                            System.Math.Round(masterVolumeSounds, 2) == 0 &&
                                ScreenManager.music.Stopped() == true)
                    {
                        soundCategory.Stop(AudioStopOptions.AsAuthored);
                        

                        ScreenManager.AddScreen(new SaveGameMenuScreen(Player.Score, currentLevel, MaxLevels), ScreenManager.playerIndex);

                        endLevelState++;
                    }
                    break;

                case 7:
                    // Holds the sequence for one frame before the level decision.
                    endLevelState++;
                    break;

                case 8:
                    // Below MaxLevels the next level is currentLevel + 1. At MaxLevels or above,
                    // the run ends with credits, or with game over in OneShotMode.
                    if (currentLevel < MaxLevels)
                    {
                        // The fade-in starts before StartLevel. The next level starts directly in
                        // the Attack phase.
                        ScreenManager.fadeInOutOverall.Start(eFadeType.In, 0.0003f, new Vector3(0, 0, 0));

                        int newLevel = currentLevel;
                        if (newLevel < MaxLevels) newLevel++;

                        StartLevel(newLevel, eLevelPhase.Attack);
                    }
                    else
                    {
                        TransitionPosition = 1;

                        if (GameMode != eGameMode.OneShotMode)
                        {
                            // no fadein
                            LoadingScreen.Load(ScreenManager, false, null, new CreditsMenuScreen());
                        }
                        else
                        {
                            SetGameOver();
                        }
                    }
                    break;
            }


            // Frame-based descent for every state from 2 on: OrbitRay drops by 10 each frame. The
            // camera closes in by 5 per frame until it is at or below 100, so it can end slightly
            // below, for example 103 becomes 98.
            if (endLevelState >= 2)
            {
                Player.OrbitRay -= 10;

                if (Camera.OrbitDistance > 100)
                    Camera.OrbitDistance -= 5;
            }


 
            // Overall game state. StartIntro waits out a pause, then switches to Play. Continue
            // counts down, then sets game over. GameOver waits, fades out the sound and returns to
            // the main menu.
            switch (GameState)
            {
                case eGameState.StartIntro:
                    if (restartIntroPauseTimer > System.TimeSpan.Zero)
                    {
                        // The timer is allowed to go below zero on the last step. The next frame
                        // clamps it to zero and switches to Play.
                        restartIntroPauseTimer -= gameTime.ElapsedGameTime;
                    }
                    else
                    {
                        restartIntroPauseTimer = System.TimeSpan.Zero;
                        GameState = eGameState.Play;
                    }
                    break;


                case eGameState.Continue:
                    // The countdown runs 1000 ms past zero before game over. For example, a 10 s
                    // countdown ends after about 11 s.
                    if (timerContinueCountDown > TimeSpan.FromMilliseconds(-1000))
                    {
                        timerContinueCountDown -= gameTime.ElapsedGameTime;
                    }
                    else
                    {
                        timerContinueCountDown = System.TimeSpan.Zero;
                        SetGameOver();
                    }

                    break;

                case eGameState.GameOver:
                    if (timerGameOver > System.TimeSpan.Zero)
                    {
                        timerGameOver -= gameTime.ElapsedGameTime;
                    }
                    else
                    {
                        // Same exponential sound fade as end-of-level state 6, about 2 s from full
                        // volume at 60 fps.
                        masterVolumeSounds = MathHelper.Lerp(masterVolumeSounds, 0.0f, elapsedTimeMs / (400.0f));

                        // Clamp the values, to make sure they are in range
                        masterVolumeSounds = MathHelper.Clamp(masterVolumeSounds, 0.0f, 1.0f);

                        // Apply new values
                        soundCategory.SetVolume(masterVolumeSounds);

                        // Waits for near-silence and stopped music, then stops the sound category
                        // and loads the main menu.
                        if (System.Math.Round(masterVolumeSounds, 2) == 0 && ScreenManager.music.Stopped() == true)
                        {
                            soundCategory.Stop(AudioStopOptions.AsAuthored);
                            timerGameOver = System.TimeSpan.Zero;

                            LoadingScreen.Load(ScreenManager, false, null, null, new MainMenuScreen());
                        }
                    }
                    break;
            }


    

            // Runs after the end-of-level and game-state machines, so it sees their changes from
            // this frame.
            UpdateCombo(gameTime);


            // The high score follows the live score during play.
            if (this.Player.Score >= this.HiScore)
            {
                this.HiScore = this.Player.Score;
            }

            // Updated last, so a fade started earlier in this frame advances in the same frame.
            ScreenManager.fadeInOutOverall.Update(gameTime);

        }
    




        /// <summary>
        /// Combo state machine. Load slowly drains the combo counter. TransformationIn swaps the
        /// player to model 1 behind a fade and a light flash. Activated counts down the combo
        /// duration. TransformationOut swaps back to model 0. Unload drains the counter every 700
        /// ms, then returns to Load. Entry into TransformationIn is not set in this method.
        /// </summary>
        public void UpdateCombo(GameTime gameTime)
        {
            float elapsedTimeMs = (float)gameTime.ElapsedGameTime.TotalMilliseconds;


            switch (comboState)
            {
                case eComboState.Load:
                    // Each time the timer runs out, it restarts at comboStepDuration_msec and the
                    // counter drops by one, never below 0. For example, with a 1000 ms step, a
                    // counter of 3 reaches 0 after about 3 s.
                    if (comboTimer_ms > System.TimeSpan.Zero)
                    {
                        comboTimer_ms -= gameTime.ElapsedGameTime;
                    }
                    else
                    {
                        comboTimer_ms = System.TimeSpan.FromMilliseconds(comboStepDuration_msec);

                        if (Player.comboCounter > 0)
                            Player.comboCounter--;
                    }
                    break;


                case eComboState.TransformationIn:
                    switch (jetboyHugeTransformState)
                    {
                        case 0:
                            // Waits for the incoming sequence. Resetting the light to 0 starts its
                            // flash in the light switch below on this same frame.
                            if (PlayerIncomingSequenceActive == false)
                            {
                                JetboyHugeLight.State = 0;

                                // The player is invulnerable for as long as the transformation and
                                // combo last. Unload clears this.
                                Player.InvulnerabilityMilliseconds = int.MaxValue;
                                Player.State = ePlayerState.InvulnerabilityNoBlink;

                                audio.soundBank.PlayCue("Jetboy_Huge_Transformation_In");

                                jetboyHugeTransformState++;
                            }
                            break;

                        case 1:
                            // Fades out at 0.003 per ms: from 1 to 0 in about 333 ms, about 20
                            // frames.
                            Player.alpha -= elapsedTimeMs * 0.003f;

                            if (Player.alpha <= 0)
                            {
                                Player.alpha = 0;
                                jetboyHugeTransformState++;
                            }
                            break;

                        case 2:
                            // The model swap happens while the player is fully transparent. The
                            // balls restart invisible and small.
                            Player.ModelTypeIndex = 1;

                            JetboyHugeBalls.alpha = 0;
                            JetboyHugeBalls.Scale = 0.1f;

                            jetboyHugeTransformState++;
                            break;

                        case 3:
                            // The player fades back in over about 333 ms. The balls fade in over
                            // 1000 ms and grow from 0.1 to 1 in about 180 ms. Each value is
                            // clamped to exactly 1, so the equality test below can pass.
                            if (Player.alpha < 1)
                                Player.alpha += elapsedTimeMs * 0.003f;
                            else Player.alpha = 1.0f;

                            if (JetboyHugeBalls.alpha < 1)
                                JetboyHugeBalls.alpha += 0.001f * elapsedTimeMs;
                            else JetboyHugeBalls.alpha = 1;

                            if (JetboyHugeBalls.Scale < 1)
                                JetboyHugeBalls.Scale += 0.005f * elapsedTimeMs;
                            else JetboyHugeBalls.Scale = 1;

                            // Also waits for the light flash to end. The flash takes about 333 ms
                            // to fade in plus about 1000 ms to fade out.
                            if (JetboyHugeBalls.alpha == 1 && JetboyHugeBalls.Scale == 1 && Player.alpha == 1 && JetboyHugeLight.Active == false)
                                jetboyHugeTransformState++;
                            break;

                        case 4:
                            // The combo duration timer is set once, as the state switches to
                            // Activated.
                            comboTimer_ms = System.TimeSpan.FromMilliseconds(comboDuration_msec);
                            comboState = eComboState.Activated;
                            break;
                    }



                    // The flash runs alongside the steps above. State 0 resets it visible at alpha
                    // 0 and scale 0.3. State 1 fades it in at 0.003 per ms, about 333 ms, while
                    // the scale grows 0.004 per ms to about 1.6. State 2 fades it out at 0.001 per
                    // ms. State 3 switches it off and stays.
                    switch (JetboyHugeLight.State)
                    {
                        case 0:
                            JetboyHugeLight.alpha = 0;
                            JetboyHugeLight.Scale = 0.3f;
                            JetboyHugeLight.Active = true;
                            JetboyHugeLight.State++;
                            break;

                        case 1:
                            JetboyHugeLight.Scale += (elapsedTimeMs) * 0.004f;
                            if (JetboyHugeLight.alpha < 1) JetboyHugeLight.alpha += elapsedTimeMs * 0.003f;
                            else
                            {
                                JetboyHugeLight.alpha = 1.0f;
                                JetboyHugeLight.State++;
                            }
                            break;

                        case 2:
                            if (JetboyHugeLight.alpha > 0)
                                JetboyHugeLight.alpha -= elapsedTimeMs * 0.001f;
                            else
                            {
                                JetboyHugeLight.alpha = 0;
                                JetboyHugeLight.State++;
                            }
                            break;

                        case 3:
                            JetboyHugeLight.Active = false;
                            break;
                    }
                    break;


                case eComboState.TransformationOut:
                    switch (jetboyHugeTransformState)
                    {
                        case 0:
                            // Unlike TransformationIn, there is no wait for the incoming sequence.
                            // The flash restarts at once.
                            JetboyHugeLight.State = 0;

                            audio.soundBank.PlayCue("Jetboy_Huge_Transformation_Out");

                            jetboyHugeTransformState++;
                            break;

                        case 1:
                            Player.alpha -= elapsedTimeMs * 0.003f;

                            if (Player.alpha <= 0)
                            {
                                Player.alpha = 0;
                                jetboyHugeTransformState++;
                            }
                            break;

                        case 2:
                            // The player returns to model 0 while fully transparent.
                            Player.ModelTypeIndex = 0;
                            jetboyHugeTransformState++;
                            break;

                        case 3:
                            if (Player.alpha < 1)
                                Player.alpha += elapsedTimeMs * 0.003f;
                            else Player.alpha = 1.0f;

                            if (JetboyHugeBalls.alpha > 0)
                                JetboyHugeBalls.alpha -= 0.001f * elapsedTimeMs;
                            else JetboyHugeBalls.alpha = 0;

                            // The balls shrink at 0.0005 per ms with no clamp. Scale is not part
                            // of the exit test, only alpha is.
                            if (JetboyHugeBalls.Scale > 0.1f)
                                JetboyHugeBalls.Scale -= 0.0005f * elapsedTimeMs;

                            if (JetboyHugeBalls.alpha == 0 && Player.alpha == 1 && JetboyHugeLight.Active == false)
                                jetboyHugeTransformState++;
                            break;

                        case 4:
                            // The inner step is left at 4. Only the Activated expiry below resets
                            // it to 0, for the out transformation.
                            comboState = eComboState.Unload;
                            break;
                    }


                    // Same flash sequence as in TransformationIn.
                    switch (JetboyHugeLight.State)
                    {
                        case 0:
                            JetboyHugeLight.alpha = 0;
                            JetboyHugeLight.Scale = 0.3f;
                            JetboyHugeLight.Active = true;
                            JetboyHugeLight.State++;
                            break;

                        case 1:
                            JetboyHugeLight.Scale += (elapsedTimeMs) * 0.004f;
                            if (JetboyHugeLight.alpha < 1) JetboyHugeLight.alpha += elapsedTimeMs * 0.003f;
                            else
                            {
                                JetboyHugeLight.alpha = 1.0f;
                                JetboyHugeLight.State++;
                            }
                            break;

                        case 2:
                            if (JetboyHugeLight.alpha > 0)
                                JetboyHugeLight.alpha -= elapsedTimeMs * 0.001f;
                            else
                            {
                                JetboyHugeLight.alpha = 0;
                                JetboyHugeLight.State++;
                            }
                            break;

                        case 3:
                            JetboyHugeLight.Active = false;
                            break;
                    }
                    break;


                case eComboState.Activated:
                    if (comboTimer_ms > System.TimeSpan.Zero)
                    {
                        comboTimer_ms -= gameTime.ElapsedGameTime;
                    }
                    else
                    {
                        // The timer has run out, so Unload's first active frame decrements the
                        // counter at once.
                        comboState = eComboState.TransformationOut;
                        jetboyHugeTransformState = 0;
                    }
                    break;


                case eComboState.Unload:
                    // The Unload steps wait for the incoming sequence to end.
                    if (PlayerIncomingSequenceActive == false)
                    {
                        if (comboTimer_ms > System.TimeSpan.Zero)
                        {
                            comboTimer_ms -= gameTime.ElapsedGameTime;
                        }
                        else
                        {
                            if (Player.comboCounter > 0)
                                Player.comboCounter--;

                            // After the immediate first drop, the counter falls by one every 700
                            // ms. For example, 5 reaches 0 after about 2.8 s.
                            comboTimer_ms = System.TimeSpan.FromMilliseconds(700);

                            // The return to Load also needs the balls fully faded. Zeroing the
                            // timer makes Load restart it at the step duration on its first frame.
                            if (Player.comboCounter == 0 && JetboyHugeBalls.alpha == 0)
                            {
                                comboTimer_ms = System.TimeSpan.Zero;

                                comboState = eComboState.Load;
                                Player.comboCounter = 0;
                            }
                        }

                        // Reapplied on every Unload frame once the incoming sequence is over. It
                        // ends the indefinite invulnerability set during the transformation.
                        Player.InvulnerabilityMilliseconds = 0;
                        Player.State = ePlayerState.Play;
                    }
                    break;
            }
        }


        #endregion
    }
}
