/*
 * Per-frame update routines of the gameplay screen that move the aiming reticle, planetoid, core,
 * satellites, barrier, falling objects, messages and interface notifiers. They share the
 * levelPhase and levelSubPhase fields as a level state machine. UpdatePlanetoide moves the Attack
 * phase into Core. UpdatePlanetoideCore moves Core into Boss, or through the end-of-level steps to
 * endLevelState 1, which UpdateMirino reads. UpdateFallObjects deactivates planetoid meshes, and
 * UpdatePlanetoide then fades them and turns them into rubble. Each routine scales its rates by
 * the frame's elapsed milliseconds, so most constants below are per millisecond.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace AvatarOrbitroid
{
	/// <summary>
	/// This screen implements the actual game logic.
	/// </summary>
	partial class GameplayScreen : GameScreen
	{
		/// <summary>
		/// Places the aiming reticle by marching a sphere of radius 150 from the player toward the
		/// planetoid, one radius per step, until it touches something. It then eases both reticle
		/// models to that spot and picks a calm or hostile animation. The breaks inside the nested
		/// for loops leave only those loops. The following !isHostile guards then skip the
		/// remaining tests, and the check after them ends the march.
		/// </summary>
		public void UpdateMirino(GameTime gameTime)
		{
			// If either model is hidden the whole update is skipped, so position and spin freeze
			// until both are shown again.
			if (mirino.model[0].alpha == 0f || mirino.model[1].alpha == 0f)
			{
				//model are hidden, they do not need to be updated
				return;
			}

			Vector3 mirinoPos;
			float unitDistance = 150f;
			float delta_ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			// The sphere starts centred on the player; each step moves the centre while the radius
			// stays 150.
			BoundingSphere mirinoBs = new BoundingSphere(Player.Position, unitDistance);
			// The step direction is computed once, from the positions at the start of the frame,
			// and stays fixed for the whole march.
			Vector3 direction = Vector3.Normalize(Planetoide.Position - Player.Position);
			bool isHostile = false;
			while (true)
			{
				// The object in Skud only counts while the level is still in its Initialization
				// phase.
				if (levelPhase == eLevelPhase.Initialization && Collision.Intersect_BS_BS(Skud, mirinoBs))
				{
					isHostile = true;
					break; //mirino colliding, no test needed, break
				}
				if (Barriera != null)
				{
					// Barrier hits stop counting once the Core phase begins, matching the barrier
					// fade-out in UpdateBarriera.
					if (!isHostile && levelPhase != eLevelPhase.Core && Collision.Intersect_BS_BS(Barriera, mirinoBs))
					{
						isHostile = true;
						break; //mirino colliding, no test needed, break
					}
				}
				if (!isHostile)
				{
					// Only satellites from index maxSatellitesKiller upward are tested, so the
					// killer satellites below that index never make the reticle hostile.
					for (int lOrb = maxSatellitesKiller; lOrb < maxSatellites; lOrb++)
					{
						if (Collision.Intersect_BS_BS(satelliteData[lOrb].baseModel, mirinoBs))
						{
							isHostile = true;
							break; //mirino colliding, no test needed, break
						}
					}
				}
				if (!isHostile)
				{
					for (int ig = 0; ig < UfosFlockEnemy.Length; ig++)
					{
						if (UfosFlockEnemy[ig].Active())
						{
							for (int ic = 0; ic < UfosFlockEnemy[ig].GetNumUfos(); ic++)
							{
								if (Collision.Intersect_BS_BS(UfosFlockEnemy[ig].GetBaseModel(ic), mirinoBs))
								{
									isHostile = true;
									break; //mirino colliding, no test needed, break
								}
							}
							if (!isHostile)
							{
								// Mines of an active flock are tested only when none of its ufos
								// hit, and only the mines flagged active.
								for (int ib = 0; ib < UfosFlockEnemy[ig].mines.arrayMineData.Length; ib++)
								{
									if (UfosFlockEnemy[ig].mines.arrayMineData[ib].mine.active)
									{
										if (Collision.Intersect_BS_BS(UfosFlockEnemy[ig].mines.arrayMineData[ib].mine, mirinoBs))
										{
											isHostile = true;
											break; //mirino colliding, no test needed, break
										}
									}
								}
							}
						}
						if (isHostile)
						{
							break; //mirino colliding, no test needed, break
						}
					}
				}
				if (!isHostile)
				{
					// Tests every rubble piece of every planetoid debris set, the same sets that
					// UpdatePlanetoide starts when a mesh fades.
					for (int id = 0; id < planetoideDetriti.Length; id++)
					{
						for (int lDet = 0; lDet < planetoideDetriti[id].GetNumRubbles(); lDet++)
						{
							if (Collision.Intersect_BS_BS(planetoideDetriti[id].GetBaseModel(lDet), mirinoBs))
							{
								isHostile = true;
								break; //mirino colliding, no test needed, break
							}
						}
						if (isHostile)
						{
							break; //mirino colliding, no test needed, break
						}
					}
				}
				if (!isHostile)
				{
					// The planetoid body itself is a target only during the Attack phase.
					if (levelPhase == eLevelPhase.Attack && Collision.Intersect_BS_BS(Planetoide, mirinoBs))
					{
						isHostile = true;
						break; //mirino colliding, no test needed, break
					}
				}
				if (!isHostile)
				{
					if (levelPhase != eLevelPhase.Core)
					{
						// The mantle stops the march without setting isHostile, so outside the
						// Core phase the reticle rests on the mantle surface with the calm
						// animation.
						if (Collision.Intersect_BS_BS(PlanetoideMantle, mirinoBs))
						{
							break; //mirino colliding, no test needed, break
						}
					}
				}
				if (!isHostile)
				{
					// The core is hostile only in Core sub-phase 0, before the player's first hit
					// starts shrinking it.
					if (levelPhase == eLevelPhase.Core && levelSubPhase == 0 && Collision.Intersect_BS_BS(PlanetoideCore, mirinoBs))
					{
						isHostile = true;
						break; //mirino colliding, no test needed, break
					}
				}
				if (!isHostile)
				{
					if (levelPhase == eLevelPhase.Boss && levelParameters.bossIndex != -1)
					{
						int lBos = levelParameters.bossIndex;
						if (boss[lBos].active)
						{
							for (int lPr = 0; lPr < boss[lBos].GetParts(); lPr++)
							{
								// Boss parts may be null; those are skipped.
								if (boss[lBos].GetBaseModelPart(lPr) != null)
								{
									if (Collision.Intersect_BS_BS(boss[lBos].GetBaseModelPart(lPr), mirinoBs))
									{
										isHostile = true;
										break; //mirino colliding, no test needed, break
									}
								}
							}
						}
					}
				}
				//check if the mirino bsphere need a further extension
				if (isHostile || Vector3.Distance(mirinoBs.Center, Player.Position) > PlayerOrbit_Far || Player.OrbitRay - unitDistance <= 0f)
				{
					// The march stops on a hit, or when the centre is already farther than
					// PlayerOrbit_Far from the player, or when Player.OrbitRay is 150 or less.
					// That last test never changes inside the loop, so in that case only the first
					// position is tried.
					break;
				}
				// Example: after three misses the centre sits 450 units from the player along
				// direction.
				mirinoBs.Center = mirinoBs.Center + direction * unitDistance;
			}
			// After the level ends the reticle keeps its marched position but always shows the
			// calm animation.
			if (endLevelState > 0)
			{
				isHostile = false;
			}
			mirinoPos = mirinoBs.Center;
			// Eases toward the target. With a 16 ms frame the factor is 0.2, so each frame covers
			// a fifth of the remaining gap; an 80 ms frame lands exactly on it.
			mirino.model[0].Position = Vector3.Lerp(mirino.model[0].Position, mirinoPos, delta_ms / 80f);
			mirino.model[0].RotationMatrix = Matrix.CreateRotationZ(mirino.rotation[0]) * Player.RotationMatrix;
			// This base spin applies every frame, and the branches below add to it.
			mirino.rotation[0] -= delta_ms * 0.001f;
			mirino.model[1].Position = Vector3.Lerp(mirino.model[1].Position, mirinoPos, delta_ms / 80f);
			mirino.model[1].RotationMatrix = Matrix.CreateRotationZ(mirino.rotation[1]) * Player.RotationMatrix;
			// In the calm look the outer ring turns slowly, the inner ring turns the other way,
			// and the outer ring is drawn at 1.5 times the inner.
			if (!isHostile)
			{
				mirino.rotation[0] -= delta_ms * 0.0003f;
				mirino.rotation[1] += delta_ms * 0.0006f;
				mirino.model[0].Scale = 1.5f;
				mirino.model[1].Scale = 1.0f;
			}
			else
			{
				// In the hostile look the outer ring spins at 0.005 per ms in total against 0.0013
				// when calm, and the inner ring stops with its angle reset to 0.
				mirino.rotation[0] -= delta_ms * 0.004f;
				mirino.rotation[1] = 0f;
				mirino.model[0].Scale = 1f;
				// The inner ring pulses: growing 0.002 per ms from 1 to 2 takes 500 ms, then it
				// snaps back to 1.
				mirino.model[1].Scale += (delta_ms * 0.002f);
				if (mirino.model[1].Scale >= 2f)
				{
					mirino.model[1].Scale = 1f;
				}
			}
		}

		/// <summary>
		/// Fades planetoid meshes that have been knocked loose, emits their rubble and particles,
		/// and in the Attack phase runs the sub-phase steps that end with the switch to the Core
		/// phase. Meshes reach the loose state when other code, such as UpdateFallObjects,
		/// deactivates them with zero energy.
		/// </summary>
		public void UpdatePlanetoide(GameTime gameTime)
		{
			float delta_ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			ModelMeshCollection planetoideMeshes = Planetoide.GetModel().Meshes;
			for (int planMeshInd = 0; planMeshInd < planetoideMeshes.Count; planMeshInd++)
			{
				// A mesh is handled here once it is still drawn but no longer active.
				if (Planetoide.Meshes[planMeshInd].Visible && !Planetoide.Meshes[planMeshInd].Active)
				{
					// Waits until the loose mesh has drifted more than 150 units from the
					// planetoid centre before fading it.
					if ((planetoideMeshData[planMeshInd].energy <= 0f) && 
						(Vector3.Distance(Planetoide.Position, Planetoide.Meshes[planMeshInd].Position) > 150f))
					{
						// At 0.003 per ms, a mesh at full alpha vanishes in about 333 ms.
						Planetoide.Meshes[planMeshInd].Alpha -= (delta_ms * 0.003f);
						if (Planetoide.Meshes[planMeshInd].Alpha <= 0f)
						{
							Planetoide.Meshes[planMeshInd].Visible = false;
						}
						// Debris starts below 0.8 alpha. Fading from 0.8 to 0 takes about 267 ms,
						// less than the 1200 ms particle timer, so the mesh is hidden before the
						// timer runs out and this block is not entered again.
						if (Planetoide.Meshes[planMeshInd].Alpha < 0.8f)
						{
							if (planetoideMeshData[planMeshInd].timerParticles == TimeSpan.Zero)
							{
								// Debris set planMeshInd belongs to this mesh. If it is idle, it
								// is started aimed away from the player and the break leaves the
								// mesh loop for this frame. On the next frame the set is active,
								// so the 1200 ms particle timer is armed then.
								if (!planetoideDetriti[planMeshInd].Active)
								{
									planetoideDetriti[planMeshInd].Start(Planetoide.GetBoundingSphere(planMeshInd).Center,
										Vector3.Normalize(Planetoide.Position - Player.Position) * -1f,
										planetoideMeshData[planMeshInd].impactRotationMatrix,
										levelParameters.planetoideRubblesVelocityFactor,
										levelParameters.planetoideRubblesVelocityFactorRadial,
										false, //order (random/index)
										levelParameters.planetoideRubblesMaxPerZolla,
										levelParameters.planetoideRubblesScale);
									break;
								}
								planetoideMeshData[planMeshInd].timerParticles = TimeSpan.FromMilliseconds(1200);
							}
						}
					}
				}
				// While the timer runs, each frame adds one explosion particle set back along the
				// impact direction and one debris particle at the mesh centre.
				if (planetoideMeshData[planMeshInd].timerParticles > TimeSpan.Zero)
				{
					particlesExplosionZolla.AddParticle(Planetoide.GetBoundingSphere(planMeshInd).Center +
						(Vector3.Normalize(Vector3.Transform(Vector3.Forward, planetoideMeshData[planMeshInd].impactRotationMatrix)) * -1f),
						Vector3.Zero, planetoideMeshData[planMeshInd].impactRotationMatrix);
					particlesDetriti.AddParticle(Planetoide.GetBoundingSphere(planMeshInd).Center,
						Vector3.Zero, planetoideMeshData[planMeshInd].impactRotationMatrix);
				}
				// Two extra point particles per frame are added only during the first 600 ms of
				// the 1200 ms timer.
				if (planetoideMeshData[planMeshInd].timerParticles > TimeSpan.FromMilliseconds(600))
				{
					for (int ia = 0; ia < 2; ia++)
					{
						particlesPoint02.AddParticle(Planetoide.GetBoundingSphere(planMeshInd).Center,
							Vector3.Zero, planetoideMeshData[planMeshInd].impactRotationMatrix);
					}
				}
				if (planetoideMeshData[planMeshInd].timerParticles > TimeSpan.Zero)
				{
					planetoideMeshData[planMeshInd].timerParticles -= gameTime.ElapsedGameTime;
				}
				else
				{
					// Clamps a negative remainder to zero so the TimeSpan.Zero test above can arm
					// the timer again.
					planetoideMeshData[planMeshInd].timerParticles = TimeSpan.Zero;
				}
			}
			if (levelPhase == eLevelPhase.Attack)
			{
				switch (levelSubPhase)
				{
					case 0: //when all zolle mesh are gone: 
						// This step fires once levelParameters.UfoWaves is 0. The bonus is 5000
						// times the multiplier, for example 15000 at multiplier 3, and the core is
						// then shown and made active.
						if (levelParameters.UfoWaves == 0)
						{
							int bonus = 5000 * Player.Multiplier;
							Player.Score += bonus;
							msg = new Message(graphicsDevice, bonus.ToString() + " pts.", 3500.0,
								fontMed, new Vector2(200f, 200f),
								PlanetoideMantle.RotationMatrix * Matrix.CreateTranslation(PlanetoideMantle.Position));
							listMessage.Add(msg);
							msg = new Message(graphicsDevice, "WAVES CLEARED!", 3000, PlayerMsBlink, fontMed,
								new Vector2(0, -200), Matrix.Identity);
							msg.Color = levelMsgColor;
							listMessage.Add(msg);
							PlanetoideCore.Active = true;
							PlanetoideCore.Visible = true;
							if (ScreenManager.music.active)
							{
                                // Odd levels 1 to 7 fade to Core_01 and even levels 2 to 8 to
                                // Core_02; any other level keeps the current track.
                                switch (this.currentLevel)
                                {
                                    case 1: ScreenManager.music.StartFadeOutAndPlay(0.0003f, "Music_Orbitroid_Core_01"); break;
                                    case 2: ScreenManager.music.StartFadeOutAndPlay(0.0003f, "Music_Orbitroid_Core_02"); break;
                                    case 3: ScreenManager.music.StartFadeOutAndPlay(0.0003f, "Music_Orbitroid_Core_01"); break;
                                    case 4: ScreenManager.music.StartFadeOutAndPlay(0.0003f, "Music_Orbitroid_Core_02"); break;
                                    case 5: ScreenManager.music.StartFadeOutAndPlay(0.0003f, "Music_Orbitroid_Core_01"); break;
                                    case 6: ScreenManager.music.StartFadeOutAndPlay(0.0003f, "Music_Orbitroid_Core_02"); break;
                                    case 7: ScreenManager.music.StartFadeOutAndPlay(0.0003f, "Music_Orbitroid_Core_01"); break;
                                    case 8: ScreenManager.music.StartFadeOutAndPlay(0.0003f, "Music_Orbitroid_Core_02"); break;
                                }
							}
							levelSubPhase = 1;
						}
						break;
					case 1:
						// The mantle shrinks 0.0001 per ms until it is no longer above 0.2, and
						// its alpha falls at the same rate, so from 1 the fade takes 10 seconds.
						// The planetoid and all its meshes copy the mantle's scale and alpha, so
						// they vanish together.
						if (PlanetoideMantle.Scale > 0.2f)
						{
							PlanetoideMantle.Scale -= (delta_ms * 0.0001f);
						}
						PlanetoideMantle.alpha -= (delta_ms * 0.0001f);
						Planetoide.Scale = PlanetoideMantle.Scale;
						for (int planMeshInd = 0; planMeshInd < planetoideMeshes.Count; planMeshInd++)
						{
							Planetoide.Meshes[planMeshInd].Alpha = PlanetoideMantle.alpha;
						}
						if (PlanetoideMantle.alpha <= 0f)
						{
							PlanetoideMantle.Visible = false;
							levelSubPhase = 2;
						}
						break;
					// Runs for a single frame: switches to the Core phase, resets the sub-phase
					// and lets levelSetup reconfigure the flocks for it.
					case 2:
						//state variable change, setup next level phase
						levelPhase = eLevelPhase.Core;
						levelSubPhase = 0;
						levelSetup.LevelPhaseSetup(currentLevel, levelPhase, UfosFlockEnemy);
						break;
				}
			}
			// The planetoid is updated every frame, after the mesh alpha and scale changes above.
			Planetoide.Update();
		}

		/// <summary>
		/// Drives the core: its spin, timed rubble and bonus emission, the flash light after it
		/// dies, and the Core-phase sub-phase chain that leads to the boss or to the end of the
		/// level.
		/// </summary>
		public void UpdatePlanetoideCore(GameTime gameTime)
		{
			float delta_ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			// The core copies the planetoid rotation each frame so both turn together.
			PlanetoideCore.RotationMatrix = Planetoide.RotationMatrix;
			PlanetoideCore.Update();
			if (levelPhase == eLevelPhase.Core || (levelPhase == eLevelPhase.Attack && levelSubPhase == 1))
			{
				// From the mantle fade (Attack sub-phase 1) onward, the planetoid spin eases
				// toward coreRotationVelocity; a 16 ms frame closes under 1 percent of the gap.
				planetoideData.rotVel = Vector3.Lerp(planetoideData.rotVel, levelParameters.coreRotationVelocity, delta_ms / 1800f);
			}

			if (levelSubPhase == 0)
			{
				// This counts down in sub-phase 0 of any phase, not only Core, so it may already
				// be expired when the Core phase starts, giving an emission on the first Core
				// frame.
				CoreDetritiTimer_ms -= gameTime.ElapsedGameTime;
				if (levelPhase == eLevelPhase.Core)
				{
					if (CoreDetritiTimer_ms <= TimeSpan.Zero)
					{
						CoreDetritiTimer_ms = TimeSpan.FromMilliseconds(levelParameters.coreRubbleEvery_ms);
						// Random.Next(-1, 1) returns -1 or 0, so the Y spin is either 0 or a
						// negative value above -1.
						Vector3 velRotate = new Vector3(0f, (float)(CoreRand.NextDouble() * CoreRand.Next(-1, 1)), 0f);
						// The first idle debris set is started; if all are busy, nothing is
						// emitted and the timer is still reset.
						for (int i = 0; i < coreDetriti.Length; i++)
						{
							if (!coreDetriti[i].Active)
							{
								coreDetriti[i].Start(PlanetoideCore.Position, velRotate, PlanetoideCore.RotationMatrix,
									levelParameters.coreEmissionVelocityFactor,
									levelParameters.coreEmissionVelocityFactorRadial,
									true, //order (random/index)
									10,
									levelParameters.coreRubblesScale);
								break;
							}
						}
					}

					CoreBonusTimer_ms -= gameTime.ElapsedGameTime;
					if (CoreBonusTimer_ms <= TimeSpan.Zero)
					{
						CoreBonusTimer_ms = TimeSpan.FromMilliseconds(levelParameters.coreBonusEvery_ms);
						int bonustype = 0;
						// classmine runs from 1 to 29999, and the ufo bonus needs levelFactor <
						// classmine < 29500. On levels up to 5 that is 299 values, about 1
						// percent; on later levels it is 999 values, about 3.3 percent; otherwise
						// the bonus type is 0.
						int classmine = rnd.Next(1, 30000);
						int levelFactor;
						if (currentLevel <= 5)
						{
							levelFactor = 29200;
						}
						else
						{
							levelFactor = 28500;
						}
						if (classmine > levelFactor && classmine < 29500)
						{
							bonustype = 1; //ufo bonus
						}
						Vector3 velRotate = new Vector3(0f, (float)(CoreRand.NextDouble() * CoreRand.Next(-1, 1)), 0f);
						for (int i = 0; i < coreBonus.Length; i++)
						{
							if (!coreBonus[i].Active)
							{
								coreBonus[i].Start(PlanetoideCore.Position, velRotate, PlanetoideCore.RotationMatrix, 0.6f, 0.1f,
									8, 0, 0, bonustype, 0, 0, Player);
								break;
							}
						}
					}
				}
			}
			// Every debris set is updated each frame whatever the phase, so rubble already emitted
			// keeps moving. Rubble with a running explosion timer adds one medium explosion and
			// two point particles per frame.
			for (int i = 0; i < coreDetriti.Length; i++)
			{
				coreDetriti[i].Update(gameTime);
				if (coreDetriti[i].Active)
				{
					for (int j = 0; j < coreDetriti[i].GetNumRubbles(); j++)
					{
						if (coreDetriti[i].GetBaseModel(j) != null)
						{
							if (coreDetriti[i].GetTimerExplosion(j) > TimeSpan.Zero)
							{
								particlesExplosionMed2.AddParticle(coreDetriti[i].GetBaseModel(j).Position, new Vector3(0f, 0f, 0f),
									coreDetriti[i].GetBaseModel(j).RotationMatrix);
								for (int a = 0; a < 2; a++)
								{
									particlesPoint03.AddParticle(coreDetriti[i].GetBaseModel(j).Position, new Vector3(0f, 0f, 0f),
										coreDetriti[i].GetBaseModel(j).RotationMatrix);
								}
							}
						}
					}
				}
			}
			for (int i = 0; i < coreBonus.Length; i++)
			{
				coreBonus[i].Update(gameTime);
			}

			// Light state 0 moves to 1 on its first frame. In state 1 alpha eases toward 1 while
			// scale eases toward 7; once scale passes 6, state 2 eases alpha toward 0.
			if (CoreLight.Active)
			{
				CoreLight.Update();
				CoreLight.RotationMatrix = Player.RotationMatrix;
				CoreLight.Scale = MathHelper.Lerp(CoreLight.Scale, 7f, delta_ms / 250f);
				switch (CoreLight.State)
				{
					case 0:
						CoreLight.State++;
						break;
					case 1:
						CoreLight.alpha = MathHelper.Lerp(CoreLight.alpha, 1f, delta_ms / 100f);
						if (CoreLight.Scale > 6)
						{
							CoreLight.State++;
						}
						break;
					case 2:
						CoreLight.alpha = MathHelper.Lerp(CoreLight.alpha, 0f, delta_ms / 700f);
						break;
				}
			}
			if (levelPhase == eLevelPhase.Core)
			{
				switch (levelSubPhase)
				{
					case 0:
						//nothing
						break;
					case 1: //core hit 1st time by player
						// The core shrinks 0.002 per ms. From scale 1 it drops under 0.7 after 150
						// ms, when its alpha starts falling, and under 0.2 after 400 ms, when it
						// is hidden and the light starts.
						PlanetoideCore.Scale -= (delta_ms * 0.002f);
						if (PlanetoideCore.Scale < 0.7f)
						{
							if (PlanetoideCore.alpha > 0f)
							{
								PlanetoideCore.alpha -= (delta_ms * 0.001f);
							}
							else
							{
								PlanetoideCore.alpha = 0f;
							}
						}
						if (PlanetoideCore.Scale < 0.2f)
						{
							PlanetoideCore.Visible = false;
							CoreLight.Active = true; //kill core means light
							CoreLight.Visible = true;
							levelSubPhase = 2;
						}
						break;
					case 2: //core dead
						// Runs once: adds 8000 points times the multiplier, then enters the boss
						// phase if the level has a boss index, or moves to sub-phase 3 otherwise.
						int bonus = 8000 * Player.Multiplier;
						Player.Score += bonus;
						msg = new Message(graphicsDevice, bonus.ToString() + " pts.", 3500.0,
							fontMed, new Vector2(200f, 200f),
							PlanetoideMantle.RotationMatrix * Matrix.CreateTranslation(PlanetoideMantle.Position));
						listMessage.Add(msg);
						if (levelParameters.bossIndex != -1)
						{
							//boss enabled
							levelPhase = eLevelPhase.Boss;
							levelSubPhase = 0;
							if (ScreenManager.music.active)
							{
								ScreenManager.music.StartFadeOutAndPlay(0.0003f, "Music_Orbitroid_Boss");
							}
							Jumpgate.State = 1; //jumpgate anim starts
							boss[levelParameters.bossIndex].Start();
							levelSetup.LevelPhaseSetup(currentLevel, levelPhase, UfosFlockEnemy);
						}
						else
						{
							levelSubPhase++;
						}
						break;
					// Waits for any player incoming sequence to finish, then makes the player
					// invulnerable for int.MaxValue milliseconds and starts the end-level pause.
					case 3: //end level animation, sphere core dead, scroll automatic wait to jump to movie
						if (!PlayerIncomingSequenceActive)
						{
							Player.InvulnerabilityMilliseconds = int.MaxValue;
							Player.State = ePlayerState.InvulnerabilityNoBlink;
							endLevelTimer = TimeSpan.FromMilliseconds(endLevelPause_ms);
							levelSubPhase = 4;
						}
						break;
					case 4:
						endLevelTimer -= gameTime.ElapsedGameTime;
						// The message lasts 3000 ms and is added when under 3000 ms of the pause
						// remain, so it stays up until the pause ends; a pause shorter than 3000
						// ms shows it on the first frame.
						if (endLevelTimer.TotalMilliseconds < 3000)
						{
							msg = new Message(graphicsDevice, "CORE DESTROYED!", 3000, fontMed,
								new Vector2(0, -200), Matrix.Identity);
							msg.Color = levelMsgColor;
							listMessage.Add(msg);
							levelSubPhase = 5;
						}
						break;
					case 5:
						endLevelTimer -= gameTime.ElapsedGameTime;
						if (endLevelTimer <= TimeSpan.Zero)
						{
							levelSubPhase = 6;
						}
						break;
					// Arcade and forward modes both call PlayerForceIncoming each frame until the
					// sequence is inactive, then set endLevelState to 1, which also calms the
					// reticle in UpdateMirino. One-shot mode ends in game over. Sub-phase 7 has no
					// case here.
					case 6: //when timer is zero
						switch (GameMode)
						{
							case eGameMode.ArcadeMode:
								//enable outcoming animation, cause player is last man
								PlayerForceIncoming(delta_ms);
								if (!PlayerIncomingSequenceActive)
								{
									endLevelState = 1;
									levelSubPhase++;
								}
								break;
							case eGameMode.ForwardMode:
								//enable outcoming animation, cause player is last man
								PlayerForceIncoming(delta_ms);
								if (!PlayerIncomingSequenceActive)
								{
									endLevelState = 1;
									levelSubPhase++;
								}
								break;
							case eGameMode.OneShotMode:
								//it's game over
								SetGameOver();
								levelSubPhase++;
								break;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Moves each active satellite along its orbit around the planetoid, spins the killer and
		/// target types, emits explosion particles while a satellite's explosion timer runs, and
		/// updates every satellite's bonus.
		/// </summary>
		public void UpdateSatellites(GameTime gameTime)
		{
			float delta_ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			if (levelPhase == eLevelPhase.Initialization && levelSubPhase == 1)
			{
				// In Initialization sub-phase 1, the killer satellites (indices below
				// maxSatellitesKiller) have orbit grow by 0.4 per ms, so they move outward at 400
				// units per second.
				for (int i = 0; i < maxSatellitesKiller; i++)
				{
					satelliteData[i].orbit += (delta_ms * 0.4f);
				}
			}
			for (int i = 0; i < satelliteData.Length; i++)
			{
				SatelliteData sat = satelliteData[i];
				if (sat.baseModel.Active)
				{
					// orbit is used as a radius. The point (0, orbit, 0) is rotated about X and
					// then Y by the two _velocity components taken as degrees, and
					// orbitReverseAxes swaps which component drives which axis.
					Vector3 orbitRotation = new Vector3(0f, sat.orbit, 0f);
					if (!sat.orbitReverseAxes)
					{
						orbitRotation = Vector3.Transform(orbitRotation, Matrix.CreateRotationX(
							MathHelper.ToRadians(sat.baseModel._velocity.X)));
						orbitRotation = Vector3.Transform(orbitRotation, Matrix.CreateRotationY(
							MathHelper.ToRadians(sat.baseModel._velocity.Y)));
					}
					else
					{
						orbitRotation = Vector3.Transform(orbitRotation, Matrix.CreateRotationX(
							MathHelper.ToRadians(sat.baseModel._velocity.Y)));
						orbitRotation = Vector3.Transform(orbitRotation, Matrix.CreateRotationY(
							MathHelper.ToRadians(sat.baseModel._velocity.X)));
					}
					sat.baseModel.Position = orbitRotation + Planetoide.Position;
					// _velocity holds orbit angles, not speeds: it grows by addVel per ms, so an
					// addVel.X of 0.01 turns 10 degrees per second.
					sat.baseModel._velocity.X += delta_ms * sat.addVel.X;
					sat.baseModel._velocity.Y += delta_ms * sat.addVel.Y;
					switch (sat.type)
					{
						case eSatelliteType.Killer:
						case eSatelliteType.Target:
							// Self-spin is tied to the orbit rates at 0.08 times addVel, in
							// radians per ms; other satellite types keep their rotation matrix.
							sat.baseModel._rotationX += delta_ms * (0.08f * sat.addVel.X);
							sat.baseModel._rotationY += delta_ms * (0.08f * sat.addVel.Y);
							sat.baseModel._rotationZ -= delta_ms * (0.08f * sat.addVel.X);
							sat.baseModel.RotationMatrix = Matrix.CreateRotationX(sat.baseModel._rotationX) *
								Matrix.CreateRotationY(sat.baseModel._rotationY) * Matrix.CreateRotationZ(sat.baseModel._rotationZ);
							break;
					}
					sat.baseModel.Update();
				}
				// Target satellites emit medium explosions and killers large ones; other types
				// only count the timer down.
				if (sat.timerExplosion > TimeSpan.Zero)
				{
					if (sat.type == eSatelliteType.Target)
					{
						particlesExplosionMed2.AddParticle(sat.baseModel.Position, new Vector3(0f, 0f, 0f), sat.baseModel.RotationMatrix);
					}
					if (sat.type == eSatelliteType.Killer)
					{
						particlesExplosionLarge.AddParticle(sat.baseModel.Position, new Vector3(0f, 0f, 0f), sat.baseModel.RotationMatrix);
					}
					satelliteData[i].timerExplosion -= gameTime.ElapsedGameTime;
				}
				// The bonus is updated even when the satellite is inactive.
				sat.bonus.Update(gameTime);
			}
		}

		/// <summary>
		/// Spins the barrier meshes, fades the barrier out after the Attack phase, and animates a
		/// feedback marker per mesh. Does nothing when the level has no barrier.
		/// </summary>
		private void UpdateBarriera(GameTime gameTime)
		{
			if (Barriera == null)
			{
				return;
			}
			float delta_ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			int i;
			if (levelParameters.barrieraMeshRotationVelocity != Vector3.Zero)
			{
				for (int barMeshInd = 0; barMeshInd < Barriera.GetModel().Meshes.Count; barMeshInd++)
				{
					//update body bone parent of single mesh, with local transform of actual mesh
					i = Barriera.GetModel().Meshes[barMeshInd].ParentBone.Index;
					// The bone transform is built from the current Y rotation before the angles
					// are advanced, so each frame shows the angle from the previous step. X and Z
					// accumulate but are not used in the transform.
					Barriera.GetModel().Bones[i].Transform =
						Matrix.CreateRotationY(Barriera.Meshes[barMeshInd].Rotation.Y) *
						Matrix.CreateScale(Barriera.Meshes[barMeshInd].Scale) *
						Barriera.Meshes[barMeshInd].Transform;
					Barriera.Meshes[barMeshInd].Rotation.X += levelParameters.barrieraMeshRotationVelocity.X * delta_ms;
					Barriera.Meshes[barMeshInd].Rotation.Y += levelParameters.barrieraMeshRotationVelocity.Y * delta_ms;
					Barriera.Meshes[barMeshInd].Rotation.Z += levelParameters.barrieraMeshRotationVelocity.Z * delta_ms;
					//copy absolute transforms to custom mesh structure
					Barriera.transforms[i] = Barriera.GetModel().Bones[i].Transform;
				}
			}

			Barriera.Update();
			// Any phase whose value is above Attack fades the barrier at 0.001 per ms, about one
			// second from full alpha, then hides and deactivates it.
			if (levelPhase > eLevelPhase.Attack)
			{
				if (Barriera.alpha > 0f)
				{
					Barriera.alpha -= delta_ms * 0.001f;
				}
				else
				{
					Barriera.alpha = 0f;
					Barriera.Visible = false;
					Barriera.Active = false;
				}
			}

			string meshName;
			int j;
			if (levelParameters.barrieraFeedback)
			{
				for (j = 0; j < BarrieraFeedback.Length; j++)
				{
					BarrieraFeedback[j].Update();
					switch (BarrieraFeedback[j].State)
					{
						case 0:
							break;
						// State 1 lasts one frame. It resets marker j to scale 0.5 and alpha 0,
						// orients it like the player, and moves it to the translation of the bone
						// named after barrier mesh j.
						case 1:
							BarrieraFeedback[j].Scale = 0.5f;
							BarrieraFeedback[j].alpha = 0f;
							meshName = Barriera.GetMeshName(j);
							BarrieraFeedback[j].RotationMatrix = Player.RotationMatrix;
							BarrieraFeedback[j].Position = Barriera.GetModel().Bones[meshName].Transform.Translation;
							BarrieraFeedback[j].timer = TimeSpan.FromMilliseconds(2000);
							BarrieraFeedback[j].State++;
							break;
						case 2:
							// Fades in at 0.004 per ms, about 250 ms, while growing 0.003 per ms,
							// so from 0.5 it reaches about 1.25 before fading out.
							if (BarrieraFeedback[j].alpha < 1f)
							{
								BarrieraFeedback[j].alpha += 0.004f * delta_ms;
							}
							BarrieraFeedback[j].Scale += (0.003f * delta_ms);
							if (BarrieraFeedback[j].alpha >= 1f)
							{
								BarrieraFeedback[j].State++;
							}
							break;
						case 3:
							// Fades out at 0.0018 per ms, about 556 ms, then returns to idle state
							// 0 at its last scale.
							if (BarrieraFeedback[j].alpha > 0f)
							{
								BarrieraFeedback[j].alpha -= 0.0018f * delta_ms;
							}
							else
							{
								BarrieraFeedback[j].State = 0;
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Updates the falling objects, applies a falling zolla's hit to the planetoid mesh it
		/// struck, and in the Attack phase launches a new object of the level's type on a timer.
		/// </summary>
		private void UpdateFallObjects(GameTime gameTime)
		{
			for (int i = 0; i < FallObject.Length; i++)
			{
				if (FallObject[i] != null)
				{
					int meshIndex;
					// meshIndex stays -1 unless the object struck a planetoid mesh this frame.
					FallObject[i].Update(gameTime, out meshIndex);
					if (meshIndex != -1)
					{
						if (FallObject[i].GetObjectType() == eFallObjectType.StruttureUfoInvasor) //fall zolla in planetoide
						{
							// A hit counts only on a still-active destructible mesh while the game
							// is in play. Zero energy plus inactive is the state UpdatePlanetoide
							// looks for to fade the mesh and start its debris, and the stored
							// impact rotation orients that debris.
							if (Planetoide.GetMeshActive(meshIndex) && planetoideMeshData[meshIndex].ZollaDestructible && GameState == eGameState.Play)
							{
								planetoideData.zolleToKill--;
								planetoideMeshData[meshIndex].energy = 0f;
								Planetoide.SetMeshActive(meshIndex, false);
								// The loose mesh drifts along the fall direction at speed 4.
								Planetoide.SetMeshVelocity(meshIndex, (Vector3.Normalize(FallObject[i].GetBaseModel().Velocity) * 4f));
								planetoideMeshData[meshIndex].impactRotationMatrix = FallObject[i].explosionRotationMatrix;
								planetoideData.meshIndexTarget = GetPlanetoideMeshNameMin();
								audio.soundBank.PlayCue("Explosion_Zolla_03");
							}
						}
					}
					if (FallObject[i].GetTimerExplosion() > TimeSpan.Zero)
					{
						particlesExplosionLarge.AddParticle(FallObject[i].GetBaseModel().Position, Vector3.Zero, FallObject[i].explosionRotationMatrix);
						if (FallObject[i].GetObjectType() == eFallObjectType.StruttureUfoInvasor)
						{
							particlesPoint07.AddParticle(FallObject[i].GetBaseModel().Position, Vector3.Zero, FallObject[i].explosionRotationMatrix);
						}
					}
				}
			}
			//launch 1 fall object when timer reaches 0
			if (levelPhase == eLevelPhase.Attack && levelParameters.fallObjectType != eFallObjectTypeLevParam.None)
			{
				if (fallObjectTimer_ms > TimeSpan.Zero)
				{
					fallObjectTimer_ms -= gameTime.ElapsedGameTime;
				}
				else
				{
					fallObjectTimer_ms = TimeSpan.FromMilliseconds(levelParameters.fallObjectEvery_ms);
					int obj = fallObjectRnd.Next(1, 30000);
					// A launch happens only for obj above 30000 - fallObjectRndFactor. With a
					// factor of 3000, obj must fall in 27001 to 29999, about 10 percent of rolls.
					// On a miss the method returns and waits for the next timer.
					if (obj <= 30000 - levelParameters.fallObjectRndFactor || obj >= 30000)
					{
						return;
					}
					int iType = 1; //zolla if 1 or 2, mine otherwise
					if (levelParameters.fallObjectType == eFallObjectTypeLevParam.Mix)
					{
						// The upper bound is exclusive, so iType is 1..9: 1 and 2 give a zolla,
						// 3 to 9 a mine.
						iType = rnd.Next(1, 10);
					}
					else
					{
						// Other level types leave iType at 1, a zolla.
						switch (levelParameters.fallObjectType)
						{
							case eFallObjectTypeLevParam.Fall:
								iType = 1; //force zolla falling
								break;
							case eFallObjectTypeLevParam.FallMine:
								iType = 3; //force mine falling
								break;
						}
					}
					switch (iType)
					{
						case 1:
						case 2:
							//Zolla
							for (int i = 0; i < FallObject.Length; i++)
							{
								// The first idle object of the matching type is launched; if none
								// is idle, nothing falls this time.
								if (!FallObject[i].active)
								{
									if (FallObject[i].GetObjectType() == eFallObjectType.StruttureUfoInvasor)
									{
										FallObject[i].Start(levelParameters.fallObjectVelocity, 0.001f);
										break;
									}
								}
							}
							break;
						default:
							//Mine
							for (int i = 0; i < FallObject.Length; i++)
							{
								if (!FallObject[i].active)
								{
									if (FallObject[i].GetObjectType() == eFallObjectType.FallMine)
									{
										// Mines fall at twice the level velocity.
										FallObject[i].Start(levelParameters.fallObjectVelocity * 2f, 0.002f);
										break;
									}
								}
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Removes every inactive message. After each RemoveAt the scan restarts from index 0,
		/// because removal shifts the later entries down; the loop ends on a pass that removes
		/// nothing.
		/// </summary>
		private void UpdateMessage(GameTime gameTime)
		{
			if (listMessage.Count > 0)
			{
				bool atLeastOneMsgRemoved;
				do
				{
					atLeastOneMsgRemoved = false;
					for (int i = 0; i < listMessage.Count; i++)
					{
						if (!listMessage[i].active)
						{
							listMessage.RemoveAt(i);
							atLeastOneMsgRemoved = true;
							break;
						}
					}
				}
				while (atLeastOneMsgRemoved);
			}
		}

		/// <summary>
		/// Advances the multiplier, lives and waves notifications each frame.
		/// </summary>
		private void UpdateInterface(GameTime gameTime)
		{
			interfaceNotifyMultiplier.Update(gameTime);
			interfaceNotifyLives.Update(gameTime);
			interfaceNotifyWaves.Update(gameTime);
		}
	}
}
