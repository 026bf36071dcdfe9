/*
 * Resolves one frame of shooting and contact for the player. CollisionTestFirePlayer tests the
 * player's shot against targets in a fixed order, and that order depends on levelPhase. In most
 * branches a handled hit returns at once, so later targets are only tested when earlier ones
 * report nothing. Hits update shared state such as Player.Score (always scaled by
 * Player.Multiplier), listMessage, particles and sound cues. CollisionTestPlayer checks whether
 * the player, stood in for by the dummy model, touches anything deadly; the first such contact
 * calls PlayerDeathSetup. CollisionTest makes falling objects blow up when they touch Barriera.
 */
using System;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace AvatarOrbitroid
{
    partial class GameplayScreen : GameScreen
    {
        /// <summary>
        /// Collision testing for player's shot 
        /// </summary>
        void CollisionTestFirePlayer(GameTime gameTime)
        {
            // exit if fire button is not pressed
            if (!Player.press_fire) return;

            // In the Search phase the Skud cells come before every other target. Once the shot
            // touches the Skud model, this block ends the whole call, whether or not any cell was
            // handled.
            if (levelPhase == eLevelPhase.Search)
            {
                // ufo cells
                bool seqWrong = false;
                // seqWrong is set once and never cleared inside the loop. After a wrong sequence
                // cell, every later killable cell touched by the same shot is still hidden, but it
                // scores nothing and gives no bonus. The loop reads per-mesh hit flags from
                // Skud.CollisionData.MeshCollide after this whole-model test.
                if (Player.FireCollisionTest(Skud, ref fire_shot_collide))
                {
                    // scan all the cells for collision with shot
                    for (int i = 0; i < Skud.GetModel().Meshes.Count; i++)
                    {
                        // One shot can touch several cells, and each active, touched mesh is
                        // handled in turn. Inactive meshes are skipped, so a cell already
                        // destroyed cannot be hit again.
                        if ((Skud.GetMeshActive(i) == true) && (Skud.CollisionData.MeshCollide[i] == true))
                        {
                            // A non-killable cell is not removed or scored, but it still gets the
                            // spark burst at the end of this block.
                            if (skudMeshData[i].killable == true)
                            {
                                // The same mesh index is switched off in both Skud and SkudUnlock,
                                // so the two models keep the same set of cells.
                                Skud.SetMeshActive(i, false);
                                Skud.SetMeshVisible(i, false);
                                SkudUnlock.SetMeshActive(i, false);
                                SkudUnlock.SetMeshVisible(i, false);

                                // sequence cell
                                if (Skud.Meshes[i].Name.Contains("Cell_Seq_"))
                                {
                                    string cellName = Skud.Meshes[i].Name;
                                    // The last two characters of the mesh name give the sequence
                                    // number. For example, a name ending in "07" gives 7. If the
                                    // first of the two is not a digit, the cell is destroyed
                                    // without any sequence check.
                                    string cellIndex = cellName.Substring(cellName.Length - 2, 2);

                                    if (Char.IsDigit(cellIndex[0]))
                                    {
                                        int value = Convert.ToInt16(cellIndex);
                                        // Sequence cells must be hit in ascending order starting
                                        // from 1. With the counter at 0 only cell 01 is right;
                                        // after it, only 02 is right. Hitting 03 while the counter
                                        // is 1 resets everything.
                                        if (value == (skudCellSequenceCounter + 1))
                                        {
                                            skudCellSequenceCounter++;
                                            audio.soundBank.PlayCue("Skud_Seq_Right");
                                        }
                                        else
                                        {
                                            // A wrong hit sets the counter back to 0 and brings
                                            // back every hidden sequence cell, including the one
                                            // just hidden above.
                                            seqWrong = true;
                                            // reactivate cell
                                            skudCellSequenceCounter = 0;
                                            for (int j = 0; j < Skud.GetModel().Meshes.Count; j++)
                                            {
                                                // Restored cells become visible with Alpha 0 and are
                                                // marked reActive. GetMeshActive stays false here,
                                                // so this method cannot hit them again until
                                                // something else reactivates them.
                                                if ((Skud.Meshes[j].Name.Contains("Cell_Seq_")) && (Skud.GetMeshVisible(j) == false))
                                                {
                                                    Skud.Meshes[j].Alpha = 0f;
                                                    Skud.SetMeshVisible(j, true);
                                                    skudMeshData[j].reActive = true;
                                                }
                                            }
                                            audio.soundBank.PlayCue("Skud_Seq_Wrong");
                                        }
                                    }
                                }

                                // destroy ufo cell only if sequenzce is right
                                if (seqWrong == false)
                                {
                                    // score
                                    int score = 50 * Player.Multiplier;
                                    // Each destroyed cell scores 50 times the multiplier. For
                                    // example, multiplier 3 gives 150.
                                    Player.Score += score;
                                    if (fire_shot_collide != null)
                                    {
                                        // The message is placed at the shot's world transform: its
                                        // rotation first, then a translation to the shot position.
                                        msg = new Message(graphicsDevice, score.ToString() + " pts.", 2500.0, fontSmall, new Vector2(0.0f, 0.0f), fire_shot_collide.RotationMatrix * Matrix.CreateTranslation(fire_shot_collide.Position));
                                        listMessage.Add(msg);

                                        // update skud velocity rotation after hit
                                        Skud._velocity_rotation.X += levelParameters.skudCellDestroyedIncrement.X;
                                        // Each scored cell adds the level's increment to the Skud
                                        // spin, so it turns faster as cells fall. SkudUnlock gets
                                        // the same Vector3 value, so both spin in step.
                                        Skud._velocity_rotation.Y += levelParameters.skudCellDestroyedIncrement.Y;
                                        Skud._velocity_rotation.Z += levelParameters.skudCellDestroyedIncrement.Z;

                                        SkudUnlock._velocity_rotation = Skud._velocity_rotation;
                                    }

                                    // increment skud state glow color
                                    Vector3 newCol = new Vector3(1.0f, 0.0f, 0.0f);
                                    // The glow moves toward red by a fixed fraction for each
                                    // scored cell. That fraction depends on the total mesh count,
                                    // not on how many cells remain. For example, 40 meshes give
                                    // 0.2, so each cell closes 20% of the remaining gap.
                                    skud_state_glow_color = Vector3.Lerp(skud_state_glow_color, newCol , Skud.GetModel().Meshes.Count * 0.005f);

                                    // setup a particle system to represent the spark
                                    if (fire_shot_collide != null)
                                    {
                                        // This Skud-specific burst is started on top of the
                                        // generic spark started at the end of the loop body.
                                        ParticlesManagerStart(eParticlesManager.PlayerFireFeedback, fire_shot_collide.Position, fire_shot_collide.RotationMatrix, particlesSkudFeedback, 350, 100 );

                                        // bonus every 10 hit
                                        skudHitCounter++;
                                        // The counter is compared with exact equality and reset to
                                        // 0 on a match, so a bonus fires once every
                                        // SkudHitsForBonus scored cells.
                                        if (skudHitCounter == SkudHitsForBonus)
                                        {
                                            skudHitCounter = 0;
                                            // The first inactive slot in bonusSkud is used. If all
                                            // slots are active, no bonus appears, but the hit
                                            // counter has already been reset.
                                            for (int k = 0; k < bonusSkud.Length; k++)
                                            {
                                                if (bonusSkud[k].Active == false)
                                                {
                                                    // The bonus starts 500 units from the shot along the
                                                    // player-to-Planetoide direction. Its direction is
                                                    // reversed, so it heads back toward the player's
                                                    // side.
                                                    bonusSkud[k].Start(fire_shot_collide.Position + Vector3.Normalize(Planetoide.Position - Player.Position) * 500f,
                                                                      Vector3.Normalize(Planetoide.Position - Player.Position) * -1.0f, fire_shot_collide.RotationMatrix,
                                                                      0.4f, 0.2f, 32, 6, 0, 0, 0, 0, Player);
                                                    break;
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                            // setup a particle system to represent the spark
                            if (fire_shot_collide != null)
                                ParticlesManagerStart(eParticlesManager.PlayerFireFeedback, fire_shot_collide.Position, fire_shot_collide.RotationMatrix, particlesPlayerFireFeedback, 50, 250 );
                        }
                    }
                    return;
                }
            }

            // collision with satellite
            for (int i = maxSatellitesKiller; i < maxSatellites; i++)
            {
                // Only indices from maxSatellitesKiller upward can be shot. The lower indices are
                // the killer satellites, which CollisionTestPlayer tests for contact.
                if (satelliteData[i].baseModel.active == true)
                {
                    if (Player.FireCollisionTest(satelliteData[i].baseModel, ref fire_shot_collide))
                    {
                        // Each hit subtracts FireHitPower. For example, energy 10 and power 4 give
                        // 6, then 2, then -2; the third hit destroys the satellite, and its energy
                        // is clamped to 0.
                        satelliteData[i].energy = satelliteData[i].energy - Player.FireHitPower;
                        if (satelliteData[i].energy <= 0)
                        {
                            satelliteData[i].baseModel.Active = false;
                            satelliteData[i].baseModel.Visible = false;
                            satelliteData[i].energy = 0;

                            // bonus and score when satellite is destroyed
                            satelliteData[i].bonus.Start(satelliteData[i].baseModel.Position + Vector3.Normalize(Planetoide.Position - Player.Position) * 600.0f,
                                              Vector3.Normalize(Planetoide.Position - Player.Position) * -2.0f, satelliteData[i].baseModel.RotationMatrix,
                                              0.4f, 0.5f, 16, 0, 0, 0, 0, 0, Player);
                            // A destroyed satellite gives 500 times the multiplier, on top of the
                            // bonus started just above.
                            int score = 500 * Player.Multiplier;
                            Player.Score += score;

                            // score message feedback
                            if (fire_shot_collide != null)
                            {
                                msg = new Message(graphicsDevice, score.ToString(), 2500.0, fontSmall, new Vector2(0f, 0f), fire_shot_collide.RotationMatrix * Matrix.CreateTranslation(fire_shot_collide.Position));
                                listMessage.Add(msg);
                            }

                            // The 500 ms explosion timer is set here and run down by other code in
                            // this class.
                            satelliteData[i].timerExplosion = TimeSpan.FromMilliseconds(500);
                            audio.soundBank.PlayCue("Explosion_Satellite_Target");
                        }

                        // setup a particle system to represent the spark
                        if (fire_shot_collide != null)
                            ParticlesManagerStart(eParticlesManager.PlayerFireFeedback, fire_shot_collide.Position, fire_shot_collide.RotationMatrix, particlesPlayerFireFeedback, 100, 50 );
                        // Any satellite hit ends the call, whether or not the satellite was
                        // destroyed.
                        return;
                    }
                }
            }

            // ufos
            for (int i = 0; i < UfosFlockEnemy.Length; i++)
            {
                // Inside an active flock, ufos that are inactive or already killed are skipped, so
                // a dead ufo cannot be scored twice.
                if (UfosFlockEnemy[i].Active() == true)
                {
                    for (int j = 0; j < UfosFlockEnemy[i].GetNumUfos(); j++)
                    {
                        if ((UfosFlockEnemy[i].GetBaseModel(j).Active == true) && (UfosFlockEnemy[i].Killed(j) == false))
                        {
                            if (Player.FireCollisionTest(UfosFlockEnemy[i].GetBaseModel(j), ref fire_shot_collide))
                            {
                                // hit ufo
                                bool flockPerfect;
                                // The hit may or may not kill this ufo, so Killed is asked again
                                // afterwards. The flockPerfect flag set here drives both the
                                // perfect bonus and the combo below.
                                UfosFlockEnemy[i].UfoHit(j, out flockPerfect);

                                // score if this Ufo get killed
                                if (UfosFlockEnemy[i].Killed(j) == true)
                                {
                                    // The kill score scales with the flock's original energy. For
                                    // example, with energy 3 and multiplier 2, the score is
                                    // 10 * 3 * 2 = 60.
                                    int score = 10 * UfosFlockEnemy[i].GetOriginalFlockEnergy() * Player.Multiplier;
                                    Player.Score += score;

                                    if (fire_shot_collide != null)
                                    {
                                        msg = new Message(graphicsDevice, score.ToString(), 2500.0, fontSmall, new Vector2(0f, 0f), fire_shot_collide.RotationMatrix * Matrix.CreateTranslation(fire_shot_collide.Position));
                                        listMessage.Add(msg);
                                    }
                                }

                                // update wave counter
                                if ((UfosFlockEnemy[i].UfoToKill() == 0) && (i != 0) && (levelParameters.UfoWaves > 0))
                                {
                                    // Flock 0 never counts toward waves. The greater-than-zero
                                    // guard keeps UfoWaves from going negative.
                                    levelParameters.UfoWaves--;
                                    interfaceNotifyWaves.Start(2.5f);
                                }

                                // ufo flock perfect score
                                if (flockPerfect == true)
                                {
                                    // For example, multiplier 2 gives a perfect bonus of 2000,
                                    // added on top of any kill score.
                                    int perfectScore = 1000 * Player.Multiplier;
                                    Player.Score += perfectScore;

                                    if (fire_shot_collide != null)
                                    {
                                        // Both messages use the same transform and offset. The
                                        // leading spaces in the second one push the points past
                                        // the "PERFECT!" text, so together they read as one line
                                        // in two colours.
                                        msg = new Message(graphicsDevice, "PERFECT! ", 3000.0, 600, fontMed, new Vector2(150.0f, 0f), fire_shot_collide.RotationMatrix * Matrix.CreateTranslation(fire_shot_collide.Position));
                                        msg.Color = levelMsgColorHiLight;
                                        listMessage.Add(msg);

                                        msg = new Message(graphicsDevice, "                       " + perfectScore.ToString() + " pts.", 3000.0, 600, fontMed, new Vector2(150.0f, 0f), fire_shot_collide.RotationMatrix * Matrix.CreateTranslation(fire_shot_collide.Position));
                                        msg.Color = new Color(0, 240, 0);
                                        listMessage.Add(msg);
                                    }
                                    Player.partialNumPerfect++;

                                    audio.soundBank.PlayCue("Ufo_Perfect");
                                }

                                // combo
                                if (comboState == eComboState.Load)
                                {
                                    // Only a perfect flock raises the combo. Any hit while
                                    // loading still refreshes the 15 second combo timer.
                                    if (flockPerfect == true)
                                    {
                                        // Each perfect flock raises comboCounter by one. Once it
                                        // equals the last index of texIfCombo, the combo becomes
                                        // Ready. For example, 5 textures need 4 steps from 0.
                                        Player.comboCounter++;
                                        if (Player.comboCounter == (texIfCombo.Length - 1))  // last combo 
                                        {
                                            comboState = eComboState.Ready;
                                        }

                                        // A perfect flock also restarts the 3000 ms notification
                                        // timer, so the combo step is shown again.
                                        comboTimer_ms = TimeSpan.FromMilliseconds(comboStepDuration_msec);
                                        comboUpdateNotifyTimer = TimeSpan.FromMilliseconds(3000);
                                    }
                                    else
                                    {
                                        comboTimer_ms = TimeSpan.FromMilliseconds(comboStepDuration_msec);
                                    }
                                }

                                // bonus
                                if (i == 0)
                                {
                                    // Killing any ufo in flock 0 restarts the single
                                    // bonusUfoPowerUp, 200 units from the shot toward the
                                    // Planetoide.
                                    if (UfosFlockEnemy[i].Killed(j) == true)
                                    {
                                        bonusUfoPowerUp.Start(fire_shot_collide.Position + Vector3.Normalize(Planetoide.Position - Player.Position) * 200f,
                                                              Vector3.Normalize(Planetoide.Position - Player.Position) * -1.0f, fire_shot_collide.RotationMatrix,
                                                              0.3f, 0.2f, 0, 0, 0, 0, 0, 1, Player);
                                    }
                                }

                                // setup a particle system to represent the spark
                                if (fire_shot_collide != null)
                                    ParticlesManagerStart(eParticlesManager.PlayerFireFeedback, fire_shot_collide.Position, fire_shot_collide.RotationMatrix, particlesPlayerFireFeedback, 100, 50 );
                                // Any ufo hit ends the call, killed or not.
                                return;
                            }
                        }
                    }
                }
            }

            // rubbles index 0 skud + pianetoide
            for (int i = 0; i < planetoideDetriti.Length; i++)
            {
                // A rubble set is only tested while its own Hitable() is true, and each piece only
                // while it is visible.
                for (int j = 0; j < planetoideDetriti[i].GetNumRubbles(); j++)
                {
                    if ((planetoideDetriti[i].GetBaseModel(j).Visible == true) && (planetoideDetriti[i].Hitable() == true))
                    {
                        if (Player.FireCollisionTest(planetoideDetriti[i].GetBaseModel(j), ref fire_shot_collide))
                        {
                            planetoideDetriti[i].Hit(j, Player);
                            // Score is only given when this hit leaves the piece without energy
                            // while it is still visible.
                            if ((planetoideDetriti[i].GetEnergy(j) <= 0) && (planetoideDetriti[i].GetBaseModel(j).Visible == true))
                            {
                                // score if skud small rubble is destroyed
                                int score;
                                // Pieces whose asset name contains "Detriti_a" score 150 times the
                                // multiplier, and all others 100 times. For example, multiplier 2
                                // gives 300 or 200.
                                if (planetoideDetriti[i].GetBaseModel(j).GetAssetName().Contains("Detriti_a"))
                                {
                                    score = 150 * Player.Multiplier;
                                }
                                else
                                {
                                    score = 100 * Player.Multiplier;
                                }
                                Player.Score += score;

                                // score message feedback
                                if (fire_shot_collide != null)
                                {
                                    msg = new Message(graphicsDevice, score.ToString(), 2000.0, fontSmall, new Vector2(0f, 0f), fire_shot_collide.RotationMatrix * Matrix.CreateTranslation(fire_shot_collide.Position));
                                    listMessage.Add(msg);
                                }

                                // Planetoid rubble starts its explosion timer and also a bonus
                                // through RubbleBonusStart. The array is passed by ref, so that
                                // method works on the stored rubble data.
                                planetoideDetriti[i].rubbleData[j].timerExplosion = TimeSpan.FromMilliseconds(500);
                                RubbleBonusStart(ref planetoideDetriti[i].rubbleData, j);
                                audio.soundBank.PlayCue("Rubble_Explosion_01");
                            }

                            // setup a particle system to represent the spark
                            if (fire_shot_collide != null)
                                ParticlesManagerStart(eParticlesManager.PlayerFireFeedback, fire_shot_collide.Position, fire_shot_collide.RotationMatrix, particlesPlayerFireFeedback, 100, 50 );
                            return;
                        }
                    }
                }
            }

            // Core rubble is only shootable in the Core phase. It uses the same scoring as
            // planetoid rubble.
            if (levelPhase == eLevelPhase.Core)
            {
                // core rubbles
                for (int i = 0; i < coreDetriti.Length; i++)
                {
                    for (int j = 0; j < coreDetriti[i].GetNumRubbles(); j++)
                    {
                        if ((coreDetriti[i].GetBaseModel(j).Visible == true) && (coreDetriti[i].Hitable() == true))
                        {
                            if (Player.FireCollisionTest(coreDetriti[i].GetBaseModel(j), ref fire_shot_collide))
                            {
                                coreDetriti[i].Hit(j, Player);
                                if ((coreDetriti[i].GetEnergy(j) <= 0) && (coreDetriti[i].GetBaseModel(j).Visible == true))
                                {
                                    // score if skud small rubble is destroyed
                                    int score;
                                    if (coreDetriti[i].GetBaseModel(j).GetAssetName().Contains("Detriti_a"))
                                    {
                                        score = 150 * Player.Multiplier;
                                    }
                                    else
                                    {
                                        score = 100 * Player.Multiplier;
                                    }
                                    Player.Score += score;

                                    // score message feedback
                                    if (fire_shot_collide != null)
                                    {
                                        msg = new Message(graphicsDevice, score.ToString(), 2000.0, fontSmall, new Vector2(0f, 0f), fire_shot_collide.RotationMatrix * Matrix.CreateTranslation(fire_shot_collide.Position));
                                        listMessage.Add(msg);
                                    }

                                    // Unlike planetoid rubble, a destroyed core rubble piece
                                    // starts no bonus.
                                    coreDetriti[i].rubbleData[j].timerExplosion = TimeSpan.FromMilliseconds(500);
                                    audio.soundBank.PlayCue("Rubble_Explosion_01");
                                }
                                // setup a particle system to represent the spark
                                if (fire_shot_collide != null)
                                    ParticlesManagerStart(eParticlesManager.PlayerFireFeedback, fire_shot_collide.Position, fire_shot_collide.RotationMatrix, particlesPlayerFireFeedback, 100, 50 );
                                return;
                            }
                        }
                    }
                }
            }


            // In the Attack phase the Planetoide zolla are tested. If the model is hit but no mesh
            // qualifies, the call goes on to the later targets.
            if (levelPhase == eLevelPhase.Attack)
            {
                // planetoide
                if (Player.FireCollisionTest(Planetoide, ref fire_shot_collide))
                {
                    // scan all the zolla for collision with shot
                    for (int i = 0; i < Planetoide.GetModel().Meshes.Count; i++)
                    {
                        // A mesh only counts if it is active, marked destructible and touched by
                        // this shot.
                        if ((Planetoide.GetMeshActive(i) == true) && (planetoideMeshData[i].ZollaDestructible == true) && (Planetoide.CollisionData.MeshCollide[i] == true))
                        {
                            // The current target zolla takes full FireHitPower, and any other
                            // zolla takes one twentieth. For example, power 10 removes 10 from the
                            // target and 0.5 from the others.
                            if (i == planetoideData.meshIndexTarget)
                            {
                                planetoideMeshData[i].energy -= Player.FireHitPower;
                            }
                            else
                            {
                                planetoideMeshData[i].energy -= Player.FireHitPower / 20.0f;
                            }

                            // setup the wait time to flashing
                            if (zollaFlashHitTimer <= TimeSpan.Zero)
                            {
                                // The flash timer is only set once it has run out, so hits in
                                // quick succession do not keep stretching it.
                                zollaFlashHitTimer = TimeSpan.FromMilliseconds(100);
                            }

                            if (planetoideMeshData[i].energy <= 0)
                            {
                                // The destroyed zolla is switched off and pushed opposite to the
                                // shot's direction of travel, at a speed of 4.
                                Planetoide.SetMeshActive(i, false);
                                planetoideMeshData[i].energy = 0;
                                Planetoide.SetMeshVelocity(i, Vector3.Normalize(fire_shot_collide.Velocity) * -4.0f);

                                // score
                                int score = 500 * Player.Multiplier;
                                Player.Score += score;

                                // score message feedback
                                if (fire_shot_collide != null)
                                {
                                    msg = new Message(graphicsDevice, score.ToString(), 2500.0, fontSmall, new Vector2(0f, 0f), fire_shot_collide.RotationMatrix * Matrix.CreateTranslation(fire_shot_collide.Position));
                                    listMessage.Add(msg);
                                }

                                // setup explosion info
                                planetoideMeshData[i].impactPosition = fire_shot_collide.Position;
                                // The impact position and orientation are stored for the
                                // explosion. The orientation is the shot rotation preceded by a 90
                                // degree turn about X.
                                planetoideMeshData[i].impactRotationMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(90.0f)) * fire_shot_collide.RotationMatrix;

                                // setup next zolla to attack
                                planetoideData.zolleToKill--;
                                // The zolla explosion cues cycle from 01 to 07 and then wrap back
                                // to 01. The +1 step only reaches the next cue if the Sounds
                                // values for 01 to 07 are declared consecutively.
                                switch (zollaExplosionSoundIndex)
                                {
                                    case Sounds.Explosion_Zolla_01: audio.soundBank.PlayCue("Explosion_Zolla_01"); break;
                                    case Sounds.Explosion_Zolla_02: audio.soundBank.PlayCue("Explosion_Zolla_02"); break;
                                    case Sounds.Explosion_Zolla_03: audio.soundBank.PlayCue("Explosion_Zolla_03"); break;
                                    case Sounds.Explosion_Zolla_04: audio.soundBank.PlayCue("Explosion_Zolla_04"); break;
                                    case Sounds.Explosion_Zolla_05: audio.soundBank.PlayCue("Explosion_Zolla_05"); break;
                                    case Sounds.Explosion_Zolla_06: audio.soundBank.PlayCue("Explosion_Zolla_06"); break;
                                    case Sounds.Explosion_Zolla_07: audio.soundBank.PlayCue("Explosion_Zolla_07"); break;
                                    // Any other index plays no sound. The wrap check below still
                                    // moves it on.
                                    default: break;
                                }
                                if (zollaExplosionSoundIndex == Sounds.Explosion_Zolla_07)
                                {
                                    zollaExplosionSoundIndex = Sounds.Explosion_Zolla_01;
                                }
                                else
                                {
                                    zollaExplosionSoundIndex = zollaExplosionSoundIndex + 1;
                                }
                                // After a zolla falls, GetPlanetoideMeshNameMin chooses the next
                                // full-damage target.
                                planetoideData.meshIndexTarget = GetPlanetoideMeshNameMin();
                            }
                            // setup a particle system to represent the spark
                            if ((levelPhase == eLevelPhase.Attack) && (fire_shot_collide != null))
                                ParticlesManagerStart(eParticlesManager.PlayerFireFeedback, fire_shot_collide.Position, fire_shot_collide.RotationMatrix, particlesPlayerFireFeedback, 100, 50 );
                            // Only the first qualifying zolla in mesh order takes damage from this
                            // shot.
                            return;
                        }
                    }
                }
            }

            // force field
            if ((Barriera != null) && (Barriera.Active))
            {
                // Barriera takes the shot with no damage or score. It only gives a spark, and
                // optionally sound and blink feedback.
                if (Player.FireCollisionTest(Barriera, ref fire_shot_collide))
                {
                    // setup a particle system to represent the spark
                    if (fire_shot_collide != null)
                    {
                        ParticlesManagerStart(eParticlesManager.PlayerFireFeedback, fire_shot_collide.Position, fire_shot_collide.RotationMatrix, particlesPlayerFireFeedback, 100, 50 );
                    }

                    // feedback sound and blink
                    if (levelParameters.barrieraFeedback == true)
                    {
                        for (int i = 0; i < Barriera.GetModel().Meshes.Count; i++)
                        {
                            // A touched mesh only plays the cue and moves its feedback State on
                            // while State is 0. A mesh already in feedback stays silent, and
                            // several touched meshes can each play the cue once.
                            if ((Barriera.CollisionData.MeshCollide[i] == true) && (BarrieraFeedback[i].State == 0))
                            {
                                audio.soundBank.PlayCue("Barriera_Shot");
                                BarrieraFeedback[i].State++;
                            }
                        }
                    }
                    return;
                }
            }

            // planetoide mantle 
            if ((levelPhase == eLevelPhase.Search) || (levelPhase == eLevelPhase.Attack))
            {
                // The mantle is only tested when no earlier test has left a collided shot. A hit
                // there just ends the call, with no score or effect.
                if (fire_shot_collide == null)
                {
                    if (Player.FireCollisionTest(PlanetoideMantle, ref fire_shot_collide))
                    {
                        return;
                    }
                }
            }

            // jumpgate
            if (levelPhase == eLevelPhase.Boss)
            {
                if (fire_shot_collide == null)
                {
                    // In the Boss phase the Jumpgate takes shots the same way, with no effect
                    // beyond ending the call.
                    if (Player.FireCollisionTest(Jumpgate, ref fire_shot_collide))
                    {
                        return;
                    }
                }
            }

            // core of planetoide
            if (levelPhase == eLevelPhase.Core)
            {
                // Only sub-phase 0 can damage the core. The increment below moves past it, so
                // later shots skip this block.
                if (levelSubPhase == 0)
                {
                    if (Player.FireCollisionTest(PlanetoideCore, ref fire_shot_collide))
                    {
                        // Each hit subtracts FireHitPower. Once core energy reaches 0 or less, the
                        // large explosion starts, oriented by the player's rotation.
                        planetoideCoreEnergy -= Player.FireHitPower;

                        // setup a particle system to represent the spark
                        if (fire_shot_collide != null)
                            ParticlesManagerStart(eParticlesManager.PlayerFireFeedback, fire_shot_collide.Position, fire_shot_collide.RotationMatrix, particlesPlayerFireFeedback, 100, 50 );

                        if (planetoideCoreEnergy <= 0)
                        {
                            if (levelSubPhase == 0)
                            {
                                audio.soundBank.PlayCue("Explosion_Core");
                            }
                            ParticlesManagerStart(eParticlesManager.CoreExplosion, PlanetoideCore.Position, Player.RotationMatrix, particlesExplosionLarge, 3000, 10);
                            levelSubPhase++;
                        }
                        return;
                    }
                }
            }

            // shooting falling object
            for (int i = 0; i < FallObject.Length; i++)
            {
                // Empty slots and hidden falling objects are skipped.
                if ((FallObject[i] != null) && (FallObject[i].GetBaseModel().Visible == true))
                {
                    if (Player.FireCollisionTest(FallObject[i].GetBaseModel(), ref fire_shot_collide))
                    {
                        FallObject[i].Hit(Player);
                        // Score is only given while the object is not yet marked Killed, which
                        // keeps it from scoring again. A kill gives 800 times the multiplier.
                        if ((FallObject[i].energy <= 0) && (FallObject[i].Killed == false))
                        {
                            // score message feedback
                            int score = 800 * Player.Multiplier;
                            Player.Score += score;
                            if (fire_shot_collide != null)
                            {
                                msg = new Message(graphicsDevice, score.ToString(), 2500.0, fontSmall, new Vector2(0f, 0f), fire_shot_collide.RotationMatrix * Matrix.CreateTranslation(fire_shot_collide.Position));
                                listMessage.Add(msg);
                            }
                        }

                        // setup a particle system to represent the spark
                        if (fire_shot_collide != null)
                            ParticlesManagerStart(eParticlesManager.PlayerFireFeedback, fire_shot_collide.Position, fire_shot_collide.RotationMatrix, particlesPlayerFireFeedback, 100, 50 );
                        return;
                    }
                }
            }


            // ufos mina
            for (int i = 0; i < UfosFlockEnemy.Length; i++)
            {
                // Mines are only shootable in flocks equipped with them, and only while the mine
                // is visible.
                if (UfosFlockEnemy[i].WeaponEquipmentMine == true)
                {
                    for (int j = 0; j < UfosFlockEnemy[i].mines.arrayMineData.Length; j++)
                    {
                        if (UfosFlockEnemy[i].mines.arrayMineData[j].mine.Visible == true)
                        {
                            if (Player.FireCollisionTest(UfosFlockEnemy[i].mines.arrayMineData[j].mine, ref fire_shot_collide) == true)
                            {
                                // Every mine hit scores 200 times the multiplier, whatever
                                // mines.Hit does to that mine.
                                UfosFlockEnemy[i].mines.Hit(j);

                                int score = 200 * Player.Multiplier;
                                Player.Score += score;
                                if (fire_shot_collide != null)
                                {
                                    msg = new Message(graphicsDevice, score.ToString(), 2500.0, fontSmall, new Vector2(0f, 0f), fire_shot_collide.RotationMatrix * Matrix.CreateTranslation(fire_shot_collide.Position));
                                    listMessage.Add(msg);
                                }

                                // A bonus goes into the first free bonusUfoMina slot, or nowhere
                                // if none is free. rnd.Next(3, 8) picks a value from 3 to 7,
                                // because the upper bound is exclusive.
                                for (int k = 0; k < bonusUfoMina.Length; k++)
                                {
                                    if (bonusUfoMina[k].Active == false)
                                    {
                                        bonusUfoMina[k].Start(fire_shot_collide.Position + Vector3.Normalize(Planetoide.Position - Player.Position) * 200f,
                                                              Vector3.Normalize(Planetoide.Position - Player.Position) * -1.0f, fire_shot_collide.RotationMatrix,
                                                              0.35f, 0.25f, 6, 0, rnd.Next(3, 8), 0, 0, 0, Player);
                                        break;
                                    }
                                }
                                return;
                            }
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Collision testing for enemy's shot 
        /// </summary>
        void CollisionTestPlayer(GameTime gameTime)
        {
            // if player is not in alive state exit 
            if (Player.State != ePlayerState.Alive)
                return;

            // satellites
            for (int i = 0; i < maxSatellitesKiller; i++)
            {
                // The dummy model stands in for the player in these tests. Touching a killer
                // satellite kills the player outright.
                if (satelliteData[i].baseModel.Active == true)
                {
                    // Killer satellites kill on contact, while they are active.
                    if (Collision.Check_BS_BS(dummy, satelliteData[i].baseModel))
                    {
                        PlayerDeathSetup();
                        return;
                    }
                }
            }

            // ufo 
            for (int i = 0; i < UfosFlockEnemy.Length; i++)
            {
                if ((Player.State == ePlayerState.Alive) && (UfosFlockEnemy[i].Active() == true))
                {
                    // The flock's own shots are tested against the dummy's bounding sphere. A hit
                    // kills the player.
                    if (UfosFlockEnemy[i].FireCollisionTest(dummy, CollisionType.BoundingSphere, ref fire_enemy_shot_collide))
                    {
                        PlayerDeathSetup();
                        return;
                    }
                }
            }

            // planetoid rubble
            if ((levelPhase == eLevelPhase.Attack) && (Player.State == ePlayerState.Alive))
            {
                // Planetoid rubble only kills on contact in the Attack phase. In other phases it
                // can still be shot but is harmless to touch.
                for (int i = 0; i < planetoideDetriti.Length; i++)
                {
                    if (planetoideDetriti[i].CollisionTest(dummy, ref fire_enemy_shot_collide))
                    {
                        PlayerDeathSetup();
                        return;
                    }
                }
            }

            if ((levelPhase == eLevelPhase.Core) && (Player.State == ePlayerState.Alive))
            {
                for (int i = 0; i < coreDetriti.Length; i++)
                {
                    // Core rubble kills on contact only in the Core phase.
                    if (coreDetriti[i].CollisionTest(dummy, ref fire_enemy_shot_collide))
                    {
                        PlayerDeathSetup();
                        return;
                    }
                }
            }

            // falling object
            if (Player.State == ePlayerState.Alive)
            {
                for (int i = 0; i < FallObject.Length; i++)
                {
                    if (FallObject[i] != null)
                    {
                        // A falling object kills both by direct contact and through its own shots,
                        // tested in that order.
                        if (Collision.Check_BS_BS(dummy, FallObject[i].GetBaseModel()))
                        {
                            PlayerDeathSetup();
                            return;
                        }

                        // shot
                        if (FallObject[i].FireCollisionTest(dummy, CollisionType.BoundingSphere, ref fire_enemy_shot_collide))
                        {
                            PlayerDeathSetup();
                            return;
                        }
                    }
                }
            }

            // mina
            if (Player.State == ePlayerState.Alive)
            {
                // An exploding mine kills when the player is within PlayerMinDistanceMinaToDie of
                // the mine. The distance is measured from Player.Position, not from the dummy.
                // This check runs for every flock, with or without mine equipment.
                bool outerBreak = false;
                for (int i = 0; i < UfosFlockEnemy.Length; i++)
                {
                    for (int j = 0; j < UfosFlockEnemy[i].mines.arrayMineData.Length; j++)
                    {
                        if (UfosFlockEnemy[i].mines.arrayMineData[j].explosion.active == true)
                        {
                            if (Vector3.Distance(Player.Position, UfosFlockEnemy[i].mines.arrayMineData[j].mine.Position) < PlayerMinDistanceMinaToDie)
                            {
                                PlayerDeathSetup();

                                // stop collision test
                                outerBreak = true;
                                // The first lethal explosion sets outerBreak, which ends both
                                // loops, so only one death is set up.
                                break;
                            }
                        }
                    }
                    if (outerBreak == true)
                        break;
                }
            }
        }


        /// <summary>
        /// Falling objects that touch Barriera explode. Only visible objects not yet Killed are
        /// checked, and each can still trigger again on later frames until it is marked Killed.
        /// </summary>
        void CollisionTest(GameTime gameTime)
        {
            // falling object
            for (int i = 0; i < FallObject.Length; i++)
            {
                if ((FallObject[i] != null) && (FallObject[i].GetBaseModel().Visible == true) && (FallObject[i].Killed == false))
                {
                    if (Collision.Check_BS_BS(FallObject[i].GetBaseModel(), Barriera))
                    {
                        // Energy is forced to 0 before Hit, so the object enters Hit with nothing
                        // left no matter how much energy it had.
                        FallObject[i].energy = 0;
                        FallObject[i].Hit(Player);

                        // feedback sound
                        audio.soundBank.PlayCue("Fall_Explosion_Barriera");
                    }
                }
            }
        }


        /// <summary>
        /// Setup the variables to put the player in the dead mode
        /// </summary>
        void PlayerDeathSetup()
        {
            // This only runs while the player is Alive, so repeated calls in the same frame or
            // during the pause have no effect.
            if (Player.State == ePlayerState.Alive)
            {
                // Life 0 means no spare life was left for this death. With continues left, the
                // game goes to the Continue state with a 15000 ms countdown; otherwise it ends.
                // Continue is not lowered here.
                if (Player.Life == 0)
                {
                    if (Player.Continue > 0)
                    {
                        GameState = eGameState.Continue;
                        timerContinueCountDown = TimeSpan.FromMilliseconds(15000);
                    }
                    else
                    {
                        SetGameOver();
                    }
                }
                // A spare life is used up, and Life never goes below 0. For example, Life 2
                // becomes 1 and play goes on after the pause.
                if (Player.Life > 0)
                {
                    Player.Life--;
                }

                Player.WeaponPowerup = false;   // reset player's weapon: it the player dies he lost the power (if he has it!)
                // In every case the player enters a 3500 ms KilledPause and the incoming sequence
                // flag is set.
                PlayerKilledPause = TimeSpan.FromMilliseconds(3500);
                Player.State = ePlayerState.KilledPause;
                PlayerIncomingSequenceActive = true;
                audio.soundBank.PlayCue("Jetboy_Death");

                // pad vibration
                padVibration = true;
                // The left motor runs at full strength and the right motor stays off while
                // padVibration is on.
                padVibrationLeftMotor = 1.0f;
                padVibrationRightMotor = 0.0f;
            }
        }
    }
}
