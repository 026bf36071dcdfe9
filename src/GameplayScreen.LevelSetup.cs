/*
 * Builds the state of one level from its number alone: LevelSetup first calls ReleaseLevelObjects
 * to dispose what the previous level loaded, then fills a fresh LevelParameters whose values grow
 * linearly with the level. It then resets the player, camera, jumpgate, mantle and core, loads the
 * level models, and creates flocks, falling objects and satellites. Many later steps read the
 * parameters just set (zolla energy, falling-object asset and energy), so that block must stay
 * first. ReleaseLevelObjects nulls every field it disposes, so calling LevelSetup again for the
 * next level frees each object exactly once.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace AvatarOrbitroid
{
    partial class GameplayScreen : GameScreen
    {
        #region Level constants

        //########################### LEVEL CONSTANTS #####################################
        /// <summary>
        /// Flock 0 is the power-up flock of one UFO; flocks 1 to 10 are the ones LevelSetup.cs
        /// plans for each level phase.
        /// </summary>
        const int   numUfosFlocks                       = 11;
        /// <summary>
        /// Flocks 1 to 10 are each created with this many UFOs and flock 0 with one, so a level
        /// holds 1 + 10 × 8 = 81 UFOs.
        /// </summary>
        const int   numUfosPerFlock                     = 8;
        /// <summary>
        /// Rubbles fly this far from where a zolla broke before they fade.
        /// </summary>
        const float planetoideDetritiDistanceInactive   = 2000.0f;

        #endregion

        #region Level Setup

        /// <summary>
        /// Sets up level 1 .. MaxLevels: the level parameters, and the objects of the level that
        /// LoadingContent does not create (planetoide, skud, barrier, sky, flocks, falling objects,
        /// satellites). Those of the level before are released first. The values grow with the
        /// level; every level has the same shape and no boss (bossIndex -1).
        /// </summary>
        private void LevelSetup(int level)
        {
            currentLevel = level;

            // Runs before any field is reassigned; otherwise the previous level's models would be
            // overwritten without being disposed.
            ReleaseLevelObjects();

            #region Level parameters
            // A new instance on each call, so no value from the previous level carries over.
            levelParameters = new LevelParameters();

            // waves
            levelParameters.UfoWaves = 5 + level;

            // planetoide: rotation in degrees per ms, rubbles velocity in units per ms
            levelParameters.planetoideRotationVelocity = new Vector3(0.0005f * level, 0.002f + 0.0005f * level, 0f);
            // Level 1 → 0.32, level 10 → 0.5.
            levelParameters.planetoideRubblesVelocityFactor = 0.3f + 0.02f * level;
            levelParameters.planetoideRubblesVelocityFactorRadial = 0.3f;
            // Integer division: level 1 → 5, level 4 → 7, and the cap of 10 holds from level 10
            // on.
            levelParameters.planetoideRubblesMaxPerZolla = Math.Min(5 + level / 2, 10);
            // Level 1 → 10, level 3 → 20; every zolla mesh receives this in the mesh loop below.
            levelParameters.planetoideZollaEnergy = 5f + 5f * level;
            levelParameters.planetoideRubblesScale = 1.0f;

            // barriera: mesh rotation in radians per ms, from level 2 on
            levelParameters.barrieraMeshRotationVelocity = new Vector3(0f, 0.0002f + 0.0001f * level, 0f);
            levelParameters.barrieraFeedback = level >= 2;

            // core
            levelParameters.coreRotationVelocity = new Vector3(0.01f, 0.02f + 0.002f * level, 0f);
            // Level 1 → 2400 ms, level 10 → 600 ms; the value reaches 0 at level 13 and is
            // negative beyond it.
            levelParameters.coreRubbleEvery_ms = 2600 - 200 * level;
            levelParameters.coreBonusEvery_ms = 3000;
            // Level 1 → 500, level 4 → 800; copied into planetoideCoreEnergy further down.
            levelParameters.coreEnergy = 400f + 100f * level;
            levelParameters.coreEmissionVelocityFactor = 0.4f;
            levelParameters.coreEmissionVelocityFactorRadial = 0.3f;
            levelParameters.coreRubblesScale = 1.5f;

            // skudMesh: spin added for each destroyed cell, degrees per ms
            levelParameters.skudCellDestroyedIncrement = new Vector3(0f, 0.002f * level, 0f);

            // BossScreen: no boss is loaded
            levelParameters.bossIndex = -1;

            // FallingObject: none in level 1, zolle in level 2, mines in level 3, then both
            switch (level)
            {
                // Level 1 only; any level above 3 (and any below 1) falls to the default Mix.
                case 1: levelParameters.fallObjectType = eFallObjectTypeLevParam.None; break;
                case 2: levelParameters.fallObjectType = eFallObjectTypeLevParam.Fall; break;
                case 3: levelParameters.fallObjectType = eFallObjectTypeLevParam.FallMine; break;
                default: levelParameters.fallObjectType = eFallObjectTypeLevParam.Mix; break;
            }
            // Used below as the model of the zolla half of the FallObject slots; the mine half
            // always loads "Ufo_mine".
            levelParameters.fallObjectAssetName = "FallObject_01";
            // Level 1 → 3500, level 4 → 5000.
            levelParameters.fallObjectRndFactor = 3000 + 500 * level;
            // Level 1 → 15, level 4 → 30; given to every falling object, zolla or mine.
            levelParameters.fallObjectEnergy = 10 + 5 * level;
            levelParameters.fallObjectVelocity = 0.3f + 0.05f * level;
            levelParameters.fallObjectEvery_ms = 4000;
            #endregion

            #region Player
            // The level starts with the blinking, invulnerable way in; it also brings the player
            // back from the jumpgate dive of the level before.
            PlayerInvulnerability_msec = RestartIntroPause_msec;
            // The player object and the screen field start from the same duration.
            Player.InvulnerabilityMilliseconds = PlayerInvulnerability_msec;
            PlayerBlink = TimeSpan.FromMilliseconds(PlayerMsBlink);
            Player.State = ePlayerState.Invulnerability;
            Player.ModelTypeIndex = 0;
            PlayerIncomingSequenceActive = true;
            Player.partialScore = 0;
            Player.partialScoreBonus = 0;
            Player.partialNumPerfect = 0;

            // Puts the end-of-level sequence back to its first state with a cleared timer.
            endLevelState = 0;
            endLevelTimer = TimeSpan.Zero;
            // Both crosshair models are made fully opaque again.
            mirino.model[0].alpha = 1.0f;
            mirino.model[1].alpha = 1.0f;
            Camera.OrbitDistance = cameraDistance_Far;

            JetboyBomb.Active = false;
            JetboyBomb.Visible = false;
            JetboyHugeLight.Active = false;
            #endregion

            #region Jumpgate
            // The gate of the level before shrank and faded out (its sequence stops at 4) and its
            // light stayed lit: both start again closed, the gate whole, to fade in at the end.
            Jumpgate.State = 0;
            // Chained assignment: Active and Visible are both set false.
            Jumpgate.Active = Jumpgate.Visible = false;
            Jumpgate.alpha = 0.0f;
            Jumpgate.Scale = 1.0f;
            Jumpgate._velocity_rotation = Vector3.Zero;
            JumpgateLight.State = 0;
            JumpgateLight.Active = JumpgateLight.Visible = false;
            JumpgateLight.alpha = 0.0f;
            JumpgateLight.Scale = 1.0f;
            #endregion

            #region Planetoide
            // A new model each level; the previous one was disposed by ReleaseLevelObjects.
            Planetoide = new BaseModel(mainGame, Content, "Planetoide", bsr, bbr, null);
            Planetoide.Position = Vector3.Zero;
            Planetoide.CollisionType = CollisionType.BoundingSphere;

            // Both arrays are sized by the mesh count, so index i in planetoideMeshData and
            // planetoideDetriti always refers to mesh i of the model.
            int numMeshes = Planetoide.GetModel().Meshes.Count;
            planetoideMeshData = new PlanetoideMeshData[numMeshes];
            planetoideDetriti = new Rubbles[numMeshes];
            for (int i = 0; i < numMeshes; i++)
            {
                // Only meshes whose name begins with the prefix are marked destructible; the
                // others still get energy and rubbles.
                planetoideMeshData[i].ZollaDestructible = Planetoide.Meshes[i].Name.StartsWith(prefixMeshNameZollaDestructible);
                planetoideMeshData[i].energy = levelParameters.planetoideZollaEnergy;
                planetoideMeshData[i].impactRotationMatrix = Matrix.Identity;
                // One Rubbles per mesh, each fading after planetoideDetritiDistanceInactive.
                planetoideDetriti[i] = new Rubbles(mainGame, Content, graphicsDevice, bsr, planetoideDetritiDistanceInactive);
            }

            planetoideData = new PlanetoideData();
            planetoideData.shininess = 0.5f;
            planetoideData.specularPower = 8.0f;
            planetoideData.lightColor = new Vector4(1.0f, 0.95f, 0.85f, 1.0f);
            planetoideData.ambientLightColor = new Vector4(0.35f, 0.35f, 0.4f, 1.0f);
            // rotVel and rotVelStart both start from the level's rotation velocity.
            planetoideData.rotVel = planetoideData.rotVelStart = levelParameters.planetoideRotationVelocity;
            planetoideData.world = Matrix.Identity;
            planetoideData.zolleToKill = GetPlanetoideZolleToKill();
            planetoideData.meshIndexTarget = GetPlanetoideMeshNameMin();

            transforms_planetoide = new Matrix[Planetoide.GetModel().Bones.Count];
            // The arrays are sized to each model's bone count before copying the absolute bone
            // transforms into them; Target is not reloaded here, only its transforms are copied
            // again.
            Planetoide.GetModel().CopyAbsoluteBoneTransformsTo(transforms_planetoide);
            transforms_target = new Matrix[Target.GetModel().Bones.Count];
            Target.GetModel().CopyAbsoluteBoneTransformsTo(transforms_target);

            // The mantle starts whole and visible, with its explosion timer cleared.
            PlanetoideMantle.Active = true;
            PlanetoideMantle.Visible = true;
            PlanetoideMantle.alpha = 1.0f;
            PlanetoideMantle.Scale = 1.0f;
            timerMantleExplosion = TimeSpan.Zero;

            // The core starts hidden and inactive at full alpha and scale; its energy and its
            // rubble and bonus timers come from the level parameters.
            PlanetoideCore.Active = false;
            PlanetoideCore.Visible = false;
            PlanetoideCore.alpha = 1.0f;
            PlanetoideCore.Scale = 1.0f;
            planetoideCoreEnergy = levelParameters.coreEnergy;
            CoreDetritiTimer_ms = TimeSpan.FromMilliseconds(levelParameters.coreRubbleEvery_ms);
            CoreBonusTimer_ms = TimeSpan.FromMilliseconds(levelParameters.coreBonusEvery_ms);

            // The core light starts off, transparent and in state 0.
            CoreLight.Active = false;
            CoreLight.Visible = false;
            CoreLight.State = 0;
            CoreLight.alpha = 0.0f;
            CoreLight.Scale = 1.0f;
            #endregion

            #region Skud
            Skud = new BaseModel(mainGame, Content, "Skud", bsr, bbr, null);
            SkudUnlock = new BaseModel(mainGame, Content, "Skud_unlock", bsr, bbr, null);
            SkudUnlock.Visible = false;
            Skud._velocity_rotation = new Vector3(0f, 0.01f, 0f);
            skud_state_glow_color = new Vector3(0.2f, 0.6f, 1.0f);

            // One entry per Skud mesh.
            skudMeshData = new SkudMeshData[Skud.GetModel().Meshes.Count];
            skudCellSequenceNum = 0;
            for (int i = 0; i < skudMeshData.Length; i++)
            {
                // A mesh whose name contains "Cell_Seq_" is orange, killable and counted in
                // skudCellSequenceNum; any other mesh is red and not killable.
                bool cellSeq = Skud.Meshes[i].Name.Contains("Cell_Seq_");
                skudMeshData[i].color = cellSeq ? new Vector3(1.0f, 0.6f, 0.0f) : new Vector3(1.0f, 0.0f, 0.0f);
                skudMeshData[i].killable = cellSeq;
                skudMeshData[i].reActive = false;
                if (cellSeq) skudCellSequenceNum++;
            }
            // The sequence and hit counters restart from zero for the new Skud.
            skudCellSequenceCounter = 0;
            skudHitCounter = 0;
            #endregion

            #region Barriera
            Barriera = new BaseModel(mainGame, Content, "Barriera", bsr, bbr, null);
            barrieraNmep.lightColor = new Vector4(0.3f, 0.8f, 1.0f, 1.0f);
            barrieraNmep.ambientLightColor = new Vector4(0.2f, 0.3f, 0.4f, 1.0f);
            barrieraNmep.shininess = 1.0f;
            barrieraNmep.specularPower = 12.0f;

            // One feedback model per barrier mesh, each created transparent and without
            // collisions.
            BarrieraFeedback = new BaseModel[Barriera.GetModel().Meshes.Count];
            for (int i = 0; i < BarrieraFeedback.Length; i++)
            {
                BarrieraFeedback[i] = new BaseModel(mainGame, Content, "Barriera_feedback", bsr, bbr, null);
                BarrieraFeedback[i].CollisionType = CollisionType.None;
                BarrieraFeedback[i].alpha = 0.0f;
            }
            #endregion

            #region Sky
            SkyBox_LayerA = new BaseModel(mainGame, Content, "SkyBox_LayerA", bsr, bbr, null);
            SkyBox_LayerA.CollisionType = CollisionType.None;
            SkyBox_LayerB = new BaseModel(mainGame, Content, "SkyBox_LayerB", bsr, bbr, null);
            SkyBox_LayerB.CollisionType = CollisionType.None;
            #endregion

            #region Ufos
            // Flock 0 has one UFO with ufoPowerupEnergy; flocks 1 to numUfosFlocks − 1 each get
            // numUfosPerFlock.
            UfosFlockEnemy = new Ufos[numUfosFlocks];
            UfosFlockEnemy[0] = new Ufos(mainGame, Content, graphicsDevice, "Ufo_01", 1, bsr, audio.soundBank);
            UfosFlockEnemy[0].SetEnergy(ufoPowerupEnergy);
            for (int i = 1; i < numUfosFlocks; i++)
                UfosFlockEnemy[i] = new Ufos(mainGame, Content, graphicsDevice, "Ufo_01", numUfosPerFlock, bsr, audio.soundBank);
            #endregion

            #region Falling objects
            // Half of the slots are falling zolle, half falling mines.
            FallObject = new FallObject[maxFallObject];
            for (int i = 0; i < FallObject.Length; i++)
            {
                // Integer division: with maxFallObject = 7, slots 0–2 are zolle and slots 3–6
                // mines.
                if (i < maxFallObject / 2)
                    FallObject[i] = new FallObject(mainGame, Content, graphicsDevice, levelParameters.fallObjectAssetName,
                        eFallObjectType.StruttureUfoInvasor, levelParameters.fallObjectEnergy, Planetoide, bsr, audio.soundBank);
                else
                    FallObject[i] = new FallObject(mainGame, Content, graphicsDevice, "Ufo_mine",
                        eFallObjectType.FallMine, levelParameters.fallObjectEnergy, Planetoide, bsr, audio.soundBank);
            }
            // The falling-object timer starts at fallObjectEvery_ms, 4000 ms in every level.
            fallObjectTimer_ms = TimeSpan.FromMilliseconds(levelParameters.fallObjectEvery_ms);
            #endregion

            #region Satellites
            // Killer satellites from level 2, one more every two levels; target satellites from
            // one to six, each starting at a random place of its orbit.
            Random satelliteRnd = new Random();
            for (int i = 0; i < maxSatellites; i++)
            {
                // The first maxSatellitesKiller indices are killers, all the rest targets.
                eSatelliteType type = i < maxSatellitesKiller ? eSatelliteType.Killer : eSatelliteType.Target;
                // The radius repeats every maxSatellitesKiller indices, e.g. with 3 killers: 1400,
                // 1460, 1520, 1400…; the speed is 0.008 + 0.001 × level, and the last argument is
                // true for odd indices.
                SatelliteSetUp(i, type, 1400f + 60f * (i % maxSatellitesKiller),
                    new Vector3(satelliteRnd.Next(0, 360), satelliteRnd.Next(0, 360), 0f), 0.008f + 0.001f * level, (i % 2) == 1);
            }
            // Integer division: level 1 → 0 killers, levels 2–3 → 1, level 4 → 2, capped at
            // maxSatellitesKiller.
            SatellitesSet(eSatelliteType.Killer, Math.Min(level / 2, maxSatellitesKiller), 1.0f);
            // Level 1 → 1 target, level 2 → 2, level 4 → 3, capped at maxSatellitesTarget.
            SatellitesSet(eSatelliteType.Target, Math.Min(1 + level / 2, maxSatellitesTarget), 1.0f);
            #endregion

            // Fresh empty holders for the shot collision results and an empty obstacle list.
            fire_shot_collide = new BaseModel();
            fire_enemy_shot_collide = new BaseModel();
            objectShotObstacles = new List<BaseModel>();
        }

        /// <summary>
        /// Releases the objects of the level that was played, if any.
        /// </summary>
        private void ReleaseLevelObjects()
        {
            // The null checks make the first call, before any level exists, do nothing; setting
            // each field to null makes a repeated call skip it.
            if (Planetoide != null) { Planetoide.Dispose(); Planetoide = null; }
            if (Skud != null) { Skud.Dispose(); Skud = null; }
            if (SkudUnlock != null) { SkudUnlock.Dispose(); SkudUnlock = null; }
            if (Barriera != null) { Barriera.Dispose(); Barriera = null; }
            if (SkyBox_LayerA != null) { SkyBox_LayerA.Dispose(); SkyBox_LayerA = null; }
            if (SkyBox_LayerB != null) { SkyBox_LayerB.Dispose(); SkyBox_LayerB = null; }

            // Each array is released element by element, then the array field itself is cleared.
            if (BarrieraFeedback != null)
            {
                for (int i = 0; i < BarrieraFeedback.Length; i++)
                    BarrieraFeedback[i].Dispose();
                BarrieraFeedback = null;
            }
            if (planetoideDetriti != null)
            {
                for (int i = 0; i < planetoideDetriti.Length; i++)
                    planetoideDetriti[i].Dispose();
                planetoideDetriti = null;
            }
            if (UfosFlockEnemy != null)
            {
                for (int i = 0; i < UfosFlockEnemy.Length; i++)
                {
                    // Each flock's sounds are stopped before the flock is disposed.
                    UfosFlockEnemy[i].StopAllSounds();
                    UfosFlockEnemy[i].Dispose();
                }
                UfosFlockEnemy = null;
            }
            if (FallObject != null)
            {
                for (int i = 0; i < FallObject.Length; i++)
                    FallObject[i].Dispose();
                FallObject = null;
            }
        }

        #endregion
    }
}
