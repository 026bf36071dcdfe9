/*
 * Releases everything the gameplay screen holds once it is torn down, but only when the dispose
 * flag is true; with false the method does nothing. Most objects go through the same pattern:
 * check for null, call Dispose, then clear the field. Arrays are walked slot by slot before the
 * array reference itself is dropped. Plain data, random generators and text are only set to null.
 * The avatar is unloaded before its vehicle model is disposed, and the disposed flag is set only
 * after the whole sequence has run.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;

using BloomPostprocess;
using CustomAvatarAnimation;
#endregion

namespace AvatarOrbitroid
{
    internal partial class GameplayScreen : GameScreen
    {

        /// <summary>
        /// Under the .NET dispose pattern, a true argument means managed objects may be released. A
        /// false argument skips the whole body and leaves the disposed flag unchanged. Subclasses
        /// can override this and add their own cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Every step below runs in order inside this branch. If any Dispose call throws, the
            // later steps and the disposed flag assignment are skipped.
            if (disposing)
            {

                // Each non-null cue is disposed and its slot cleared before the array is dropped.
                // For a three-slot array with slot 1 null, only slots 0 and 2 are disposed; the
                // null slot is skipped rather than dereferenced.
                if (this.cueSound != null)
                {
                    for (int i = 0; i < cueSound.Length; i++)
                    {
                        if (this.cueSound[i] != null)
                        {
                            this.cueSound[i].Dispose();
                            this.cueSound[i] = null;
                        }//end if
                    }//end for
                    this.cueSound = null;
                }//end if

                // The sprite batch is disposed; the fonts that follow are only dereferenced, with
                // no Dispose call.
                if (this.spriteBatch != null) { spriteBatch.Dispose(); }
                this.fontSmall = null;
                this.fontMed = null;
                this.fontCalibriSmall = null;
                this.fontCalibriMed = null;
                this.fontCalibriBig = null;

                // The list is emptied before the field is cleared, so any other reference to the
                // same list instance also sees it empty.
                if (this.listModel != null)
                {
                    this.listModel.Clear();
                    this.listModel = null;
                }

                // Camera, Player and the Jetboy and Planetoide objects below each use the same
                // sequence: guard against null, dispose, then null the field. Running this a
                // second time on those fields does nothing.
                if (this.Camera != null)
                {
                    this.Camera.Dispose();
                    this.Camera = null;
                }

                // These three fields are only released for garbage collection; no Dispose is
                // called on them.
                this.bsr = null;
                this.bbr = null;
                this.Collision = null;

                if (this.Player != null)
                {
                    this.Player.Dispose();
                    this.Player = null;
                }


                // The Jetboy objects are disposed one by one, each behind its own null check, so a
                // missing one does not stop the rest.
                if (this.JetboyHugeBalls != null)
                {
                    this.JetboyHugeBalls.Dispose();
                    this.JetboyHugeBalls = null;
                }
                if (this.JetboyHugeLight != null)
                {
                    this.JetboyHugeLight.Dispose();
                    this.JetboyHugeLight = null;
                }
                if (this.JetboyCollisionAlert != null)
                {
                    this.JetboyCollisionAlert.Dispose();
                    this.JetboyCollisionAlert = null;
                }

                if (this.JetboyBomb != null)
                {
                    this.JetboyBomb.Dispose();
                    this.JetboyBomb = null;
                }
                if (this.JetboyJet != null)
                {
                    this.JetboyJet.Dispose();
                    this.JetboyJet = null;
                }
                if (this.JetboyHugeJet != null)
                {
                    this.JetboyHugeJet.Dispose();
                    this.JetboyHugeJet = null;
                }

                // Planetoide, its mantle and its core are each checked and disposed separately.
                if (this.Planetoide != null)
                {
                    this.Planetoide.Dispose();
                    this.Planetoide = null;
                }
                if (this.PlanetoideMantle != null)
                {
                    this.PlanetoideMantle.Dispose();
                    this.PlanetoideMantle = null;
                }
                if (this.PlanetoideCore != null)
                {
                    this.PlanetoideCore.Dispose();
                    this.PlanetoideCore = null;
                }
                // Skud, SkudUnlock and SkudState follow the same null-check, dispose and clear
                // sequence.
                if (this.Skud != null)
                {
                    this.Skud.Dispose();
                    this.Skud = null;
                }
                if (this.SkudUnlock != null)
                {
                    this.SkudUnlock.Dispose();
                    this.SkudUnlock = null;
                }
                if (this.SkudState != null)
                {
                    this.SkudState.Dispose();
                    this.SkudState = null;
                }


                if (this.Barriera != null)
                {
                    this.Barriera.Dispose();
                    this.Barriera = null;
                }
                // Empty slots in the feedback array are skipped, and the array reference is
                // dropped only after the loop has covered its full Length.
                if (this.BarrieraFeedback != null)
                {
                    for (int i = 0; i < BarrieraFeedback.Length; i++)
                    {
                        if (BarrieraFeedback[i] != null)
                        {
                            BarrieraFeedback[i].Dispose();
                            BarrieraFeedback[i] = null;
                        }//end if
                    }//end for
                    this.BarrieraFeedback = null;
                }//end if
                // Energy box and bar textures are disposed and cleared on a single line each.
                if (this.texCoreEnergyBox != null) { this.texCoreEnergyBox.Dispose(); this.texCoreEnergyBox = null; }
                if (this.texCoreEnergyBar != null) { this.texCoreEnergyBar.Dispose(); this.texCoreEnergyBar = null; }



                // The random source for the core is only dropped; it has nothing to dispose.
                this.CoreRand = null;
                // Bonus and debris arrays for the core are cleared slot by slot. For a coreBonus
                // of length 4 with only slots 0 and 3 filled, two Dispose calls run and the array
                // then becomes null.
                if (this.coreBonus != null)
                {
                    for (int i = 0; i < this.coreBonus.Length; i++)
                    {
                        if (this.coreBonus[i] != null)
                        {
                            this.coreBonus[i].Dispose();
                            this.coreBonus[i] = null;
                        }//end if
                    }//end for
                    this.coreBonus = null;
                }//end if
                if (this.coreDetriti != null)
                {
                    for (int i = 0; i < this.coreDetriti.Length; i++)
                    {
                        if (this.coreDetriti[i] != null)
                        {
                            this.coreDetriti[i].Dispose();
                            this.coreDetriti[i] = null;
                        }//end if
                    }//end for
                    this.coreDetriti = null;
                }//end if


                // CoreLight and Target are disposed here, but their fields keep their references.
                if (this.CoreLight != null) { this.CoreLight.Dispose(); }
                if (this.Target != null) { this.Target.Dispose(); }

                // Mesh data for the Skud is only dereferenced.
                this.skudMeshData = null;

                // Both skybox layers are disposed independently of each other.
                if (this.SkyBox_LayerA != null) { this.SkyBox_LayerA.Dispose(); }
                if (this.SkyBox_LayerB != null) { this.SkyBox_LayerB.Dispose(); }

                // Satellite and planetoide mesh data are only dereferenced.
                this.satelliteData = null;
                this.planetoideMeshData = null;

                // Planetoide debris pieces are disposed one at a time before the array is dropped.
                if (this.planetoideDetriti != null)
                {
                    for (int i = 0; i < this.planetoideDetriti.Length; i++)
                    {
                        if (this.planetoideDetriti[i] != null)
                        {
                            this.planetoideDetriti[i].Dispose();
                            this.planetoideDetriti[i] = null;
                        }//end if
                    }//end for
                    this.planetoideDetriti = null;
                }//end if

                // Each UFO in the flock array is disposed individually, using the same
                // slot-by-slot loop as the other arrays.
                if (this.UfosFlockEnemy != null)
                {
                    for (int i = 0; i < this.UfosFlockEnemy.Length; i++)
                    {
                        if (this.UfosFlockEnemy[i] != null)
                        {
                            this.UfosFlockEnemy[i].Dispose();
                            this.UfosFlockEnemy[i] = null;
                        }//end if
                    }//end for
                    this.UfosFlockEnemy = null;
                }//end if



                // The obstacle collection is emptied and then dereferenced, as the model list was
                // above.
                if (this.objectShotObstacles != null)
                {
                    this.objectShotObstacles.Clear();
                    this.objectShotObstacles = null;
                }//end if
                // The transform arrays are plain data and are only dereferenced.
                this.transforms_target = null;
                this.transforms_planetoide = null;


                // Interface textures use single-line guards. The bomb and combo textures are
                // arrays and go through the slot-by-slot loop.
                if (this.texIfTime != null) { this.texIfTime.Dispose(); this.texIfTime = null; };
                if (this.texIfBomb != null)
                {
                    for (int i = 0; i < this.texIfBomb.Length; i++)
                    {
                        if (this.texIfBomb[i] != null)
                        {
                            this.texIfBomb[i].Dispose();
                            this.texIfBomb[i] = null;
                        }//end if
                    }//end for
                    this.texIfBomb = null;
                }//end if
                if (this.texIfMultiply != null) { this.texIfMultiply.Dispose(); this.texIfMultiply = null; };
                if (this.texIfLife != null) { this.texIfLife.Dispose(); this.texIfLife = null; };
                if (this.texIfCombo != null)
                {
                    for (int i = 0; i < this.texIfCombo.Length; i++)
                    {
                        if (this.texIfCombo[i] != null)
                        {
                            this.texIfCombo[i].Dispose();
                            this.texIfCombo[i] = null;
                        }//end if
                    }//end for
                    this.texIfCombo = null;
                }//end if

                if (this.texButtonA != null) { this.texButtonA.Dispose(); this.texButtonA = null; };

                // The random source used for falling objects is only dropped.
                this.fallObjectRnd = null;

                // Each falling object slot is disposed and cleared before the array is dropped.
                if (this.FallObject != null)
                {
                    for (int i = 0; i < this.FallObject.Length; i++)
                    {
                        if (this.FallObject[i] != null)
                        {
                            this.FallObject[i].Dispose();
                            this.FallObject[i] = null;
                        }//end if
                    }//end for
                    this.FallObject = null;
                }//end if


                // Messages are cleared before the list is dereferenced.
                if (this.listMessage != null)
                {
                    this.listMessage.Clear();
                    this.listMessage = null;
                }
                // The particle manager and the notify fields are only dereferenced. The individual
                // particle systems are disposed separately further down.
                this.ParticlesManager = null;

                this.interfaceNotifyMultiplier = null;
                this.interfaceNotifyLives = null;
                this.interfaceNotifyWaves = null;

                // The bloom post-processor is disposed and cleared before the boss objects.
                if (this.bloom != null) { this.bloom.Dispose(); this.bloom = null; }
                // Each boss entry is disposed and cleared. For an array of length 2 with both
                // entries set, both are disposed and the array becomes null.
                if (this.boss != null)
                {
                    for (int i = 0; i < this.boss.Length; i++)
                    {
                        if (this.boss[i] != null)
                        {
                            this.boss[i].Dispose();
                            this.boss[i] = null;
                        }//end if
                    }//end for
                    this.boss = null;
                }//end if
                // BossLight, Jumpgate and JumpgateLight are disposed, and their fields keep their
                // references.
                if (this.BossLight != null) { this.BossLight.Dispose(); }
                if (this.Jumpgate != null) { this.Jumpgate.Dispose(); }
                if (this.JumpgateLight != null) { this.JumpgateLight.Dispose(); }

                // Only the model array inside mirino is checked for null, so mirino itself must be
                // reachable when this runs. Each model slot is disposed and cleared, and the model
                // field is then set to null.
                if (this.mirino.model != null)
                {
                    for (int i = 0; i < this.mirino.model.Length; i++)
                    {
                        if (this.mirino.model[i] != null)
                        {
                            this.mirino.model[i].Dispose();
                            this.mirino.model[i] = null;
                        }//end if
                    }//end for
                    this.mirino.model = null;
                }//end if

                // Each particle system has its own null guard, so one that was never created does
                // not stop the rest from being released.
                if (particlesPlayerFireFeedback != null) { particlesPlayerFireFeedback.Dispose(); particlesPlayerFireFeedback = null; }
                if (particlesPlayerJet != null) { particlesPlayerJet.Dispose(); particlesPlayerJet = null; }

                // Explosion, feedback, debris, fire and point particle systems are each disposed
                // and cleared in turn.
                if (particlesExplosionMed != null) { particlesExplosionMed.Dispose(); particlesExplosionMed = null; }
                if (particlesExplosionMed2 != null) { particlesExplosionMed2.Dispose(); particlesExplosionMed2 = null; }
                if (particlesExplosionSmall != null) { particlesExplosionSmall.Dispose(); particlesExplosionSmall = null; }
                if (particlesExplosionBig != null) { particlesExplosionBig.Dispose(); particlesExplosionBig = null; }
                if (particlesExplosionZolla != null) { particlesExplosionZolla.Dispose(); particlesExplosionZolla = null; }
                if (particlesExplosionLarge != null) { particlesExplosionLarge.Dispose(); particlesExplosionLarge = null; }
                if (particlesSkudFeedback != null) { particlesSkudFeedback.Dispose(); particlesSkudFeedback = null; }
                if (particlesDetriti != null) { particlesDetriti.Dispose(); particlesDetriti = null; }
                if (particlesPlayerFireHugeBall != null) { particlesPlayerFireHugeBall.Dispose(); particlesPlayerFireHugeBall = null; }
                if (particlesFireMed != null) { particlesFireMed.Dispose(); particlesFireMed = null; }
                if (particlesPoint01 != null) { particlesPoint01.Dispose(); particlesPoint01 = null; }
                if (particlesPoint02 != null) { particlesPoint02.Dispose(); particlesPoint02 = null; }
                if (particlesPoint03 != null) { particlesPoint03.Dispose(); particlesPoint03 = null; }
                if (particlesPoint04 != null) { particlesPoint04.Dispose(); particlesPoint04 = null; }
                if (particlesPoint05 != null) { particlesPoint05.Dispose(); particlesPoint05 = null; }
                if (particlesPoint06 != null) { particlesPoint06.Dispose(); particlesPoint06 = null; }
                if (particlesPoint07 != null) { particlesPoint07.Dispose(); particlesPoint07 = null; }

                // The perfect and power-up bonuses are single objects. The mine, Skud and rubble
                // bonuses are arrays and are disposed slot by slot below.
                if (this.bonusUfoPerfect != null) { this.bonusUfoPerfect.Dispose(); this.bonusUfoPerfect = null; }
                if (this.bonusUfoPowerUp != null) { this.bonusUfoPowerUp.Dispose(); this.bonusUfoPowerUp = null; }
                // Mine bonuses are disposed per slot, and the array becomes null afterwards.
                if (this.bonusUfoMina != null)
                {
                    for (int i = 0; i < bonusUfoMina.Length; i++)
                    {
                        if (this.bonusUfoMina[i] != null)
                        {
                            this.bonusUfoMina[i].Dispose();
                            this.bonusUfoMina[i] = null;
                        }//end if
                    }//end for
                    this.bonusUfoMina = null;
                }//end if
                // Skud bonuses use the same per-slot dispose and clear loop.
                if (this.bonusSkud != null)
                {
                    for (int i = 0; i < bonusSkud.Length; i++)
                    {
                        if (this.bonusSkud[i] != null)
                        {
                            this.bonusSkud[i].Dispose();
                            this.bonusSkud[i] = null;
                        }//end if
                    }//end for
                    this.bonusSkud = null;
                }//end if
                // Rubble bonuses use the same per-slot dispose and clear loop.
                if (this.bonusRubble != null)
                {
                    for (int i = 0; i < bonusRubble.Length; i++)
                    {
                        if (this.bonusRubble[i] != null)
                        {
                            this.bonusRubble[i].Dispose();
                            this.bonusRubble[i] = null;
                        }//end if
                    }//end for
                    this.bonusRubble = null;
                }//end if

                // Custom animation slots are only set to null, without Dispose. The array itself
                // stays assigned, with every slot now null.
                if (this.customAnimations != null)
                {
                    for (int i = 0; i < customAnimations.Length; i++)
                    {
                        if (this.customAnimations[i] != null)
                        {
                            this.customAnimations[i] = null;
                        }//end if
                    }//end for
                }//end if
                // UnloadAvatar runs before motoAvatar is disposed, so whatever it does still finds
                // motoAvatar in place.
                UnloadAvatar();
                if (this.motoAvatar != null)
                {
                    this.motoAvatar.Dispose(); this.motoAvatar = null;
                }
                // The random generator and the UI text fields are only dereferenced.
                this.textTarget = null;
                this.rnd = null;
                this.textUIScore = null;
                this.textUIWaves = null;
                this.textUIHiScore = null;
                this.textUIMultiplier = null;
                this.textUILives = null;
                // The disposed flag is set only at the very end of the true branch. It therefore
                // marks that every step above completed without an exception.
                disposed = true;
            }//end if
        }

    }//end class

}//end namespace
