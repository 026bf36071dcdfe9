/*
 * Configures the enemy UFO flocks for one level and one phase of that level. LevelPhaseSetup first
 * calls StopRepetitions on each flock in the array. It then picks a branch by level number (1 to
 * 8) and by phase. A populated branch selects flocks by array index and sets their weapon, orbit,
 * energy and drawing options. It then calls Start on each flock it launches, with timings written
 * as literals or derived from shared timing locals. The Skud and Core branches hold no statements
 * in any level, and no branch touches index 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
//
namespace AvatarOrbitroid
{
    /// <summary>
    /// The class holds no fields and its constructor is empty, so nothing is kept between calls and
    /// one instance can serve any number of level and phase changes.
    /// </summary>
    class LevelSetup
    { 
        //===============================================================
        //
        public LevelSetup( )
        {

        }
        //======================================= Level Setup ===============================
        //
        public void LevelPhaseSetup( int level, eLevelPhase level_phase, Ufos[ ] UfosFlockEnemy )
        {
            // The null check applies only to the StopRepetitions loop. Every populated branch
            // indexes the array directly, so a null array is tolerated only for an empty or
            // unmatched branch. The array must also reach the highest index a branch uses: index
            // 10 for the level 8 Boss phase, which needs at least 11 elements. dTimeOffset feeds
            // dTimeTicks only and is never passed to Start by itself.
            double dTimeOffset;
            // dTimeIncrease is doubled in both paired Start calls: added to dDuration for the
            // first flock's third argument and to dTimeDecay for the second's. Raising it by 1000
            // raises both third arguments by 2000 and the second flock's first argument by 1000.
            double dTimeIncrease;
            // dTimeDecay is the first flock's second Start argument, and it also enters the second
            // flock's third argument and dTimeTicks.
            double dTimeDecay;
            // dDuration is the second flock's second Start argument and part of the first flock's
            // third argument. Both flocks' second-plus-third totals reduce to dTimeDecay +
            // dDuration + 2 × dTimeIncrease, so those totals always match within a pair.
            double dDuration;
            // dTimeTicks = dTimeDecay + dTimeOffset + dTimeIncrease becomes the second flock's
            // first Start argument. These locals are assigned only inside the Attack branches of
            // levels 3 to 8, each time just before they are read, which meets C# definite
            // assignment; a new branch must assign them before reading them.
            double dTimeTicks;
            //
            if ( UfosFlockEnemy != null ) for ( int i = 0 ; i < UfosFlockEnemy.Length ; i++ ) UfosFlockEnemy[ i ].StopRepetitions( );
            //
            switch ( level )
            {
                //======= Level 1 ==========
                //
                case 1:
                    // Level 1 acts only in the Attack phase; its Skud, Core and Boss cases go
                    // straight to break, so for those phases the method does nothing beyond the
                    // StopRepetitions loop.
                    switch ( level_phase )
                    {
                        //
                        //======= Skuds Phase ==========
                        //
                        case eLevelPhase.Skud:

                            break;


                        //======= Core Phase ==========
                        //
                        case eLevelPhase.Core:
                            break;

                        //======= Boss  Phase ==========
                        //
                        case eLevelPhase.Boss:
                            break;

                        //======= Attack Phase ==========
                        //
                        case eLevelPhase.Attack:
                            // Flock 1 gets linear fire with the fire flag on and an orbit of 800;
                            // this branch does not assign its WeaponEquipmentMine flag.
                            UfosFlockEnemy[ 1 ].SetFire( 800, 1000, 100, 30, 1.0f, 0.01f );
                            UfosFlockEnemy[ 1 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 1 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 1 ].OrbitRay = 800.0f;
                            //
                            UfosFlockEnemy[ 2 ].WeaponEquipmentFire = false;
                            // Flock 2 has both weapon flags turned off, so in this branch it
                            // receives only an orbit and a Start call.
                            UfosFlockEnemy[ 2 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 2 ].OrbitRay = 900;
                            //
                            UfosFlockEnemy[ 3 ].SetFire( 500, 1000, 100, 30, 1.0f, 0.01f );
                            UfosFlockEnemy[ 3 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 3 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 3 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 3 ].OrbitRay = 1100;
                            //
                            UfosFlockEnemy[ 5 ].WeaponEquipmentFire = false;
                            // Flock 5, like flock 2, is left without weapons here; flocks 3 and 5
                            // share the 1100 orbit.
                            UfosFlockEnemy[ 5 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 5 ].OrbitRay = 1100;
                            //
                            UfosFlockEnemy[ 4 ].FireType = eFireEnemyType.Radial;
                            // Flock 4 is this level's radial shooter: FireType is set to Radial
                            // before SetFire and SetFireRadial. SetFire's first argument is 1, as
                            // it is for every radial flock in this method, while the other SetFire
                            // calls pass values from 300 to 3000.
                            UfosFlockEnemy[ 4 ].SetFire( 1, 1000, 100, 8.0f, 1.0f, 0.01f );
                            UfosFlockEnemy[ 4 ].SetFireRadial( 10, 0.1f, false, 1, true );
                            UfosFlockEnemy[ 4 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 4 ].WeaponEquipmentMine = false;
                            // SetEnergy is called only for flock 4 in this level, with 200; the
                            // other flocks get no energy value from this branch.
                            UfosFlockEnemy[ 4 ].SetEnergy( 200 );
                            UfosFlockEnemy[ 4 ].OrbitRay = 1200;
                            //
                            UfosFlockEnemy[ 6 ].WeaponEquipmentFire = false;
                            UfosFlockEnemy[ 6 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 6 ].OrbitRay = 950;
                            //
                           UfosFlockEnemy[ 1 ].Start( 0, 16000, 2000, int.MaxValue, new Vector2( 0.06f, 0.005f ), 1.0f, 0.3f );
                           // Combined with flock 1's call just above, the first Start arguments
                           // step 0, 20000, 40000, 60000, 70000 and 80000 for flocks 1 to 6. All
                           // six use 16000 as the second argument and int.MaxValue as the fourth.
                           UfosFlockEnemy[ 2 ].Start( 20000, 16000, 3000, int.MaxValue, new Vector2( 0.07f, 0.002f ), 1.0f, 0.3f );
                           UfosFlockEnemy[ 3 ].Start( 40000, 16000, 3000, int.MaxValue, new Vector2( 0.06f, 0.005f ), 1.0f, 0.3f );
                           UfosFlockEnemy[ 4 ].Start( 60000, 16000, 3000, int.MaxValue, new Vector2( 0.07f, 0.001f ), 1.0f, 0.3f );
                           UfosFlockEnemy[ 5 ].Start( 70000, 16000, 3000, int.MaxValue, new Vector2( 0.07f, 0.01f ), 1.0f, 0.3f );
                           UfosFlockEnemy[ 6 ].Start( 80000, 16000, 3000, int.MaxValue, new Vector2( 0.07f, 0.05f ), 1.0f, 0.3f );
                            break;
                    }
                    break;
                //======= Level 2 ==========
                //
                case 2:
                    // Level 2 configures flocks 1 to 9 in its Attack branch, the most of any
                    // branch here. Its Boss branch, unlike level 1's, does work.
                    switch ( level_phase )
                    {
                        //
                        //======= Skuds Phase ==========
                        //
                        case eLevelPhase.Skud:

                            break;


                        //======= Core Phase ==========
                        //
                        case eLevelPhase.Core:
                            break;

                        //======= Attack Phase ==========
                        //
                        case eLevelPhase.Attack:
                            // Flocks 1 and 2 receive SetFire values while both of their
                            // WeaponEquipment flags are set false in this branch.
                            UfosFlockEnemy[ 1 ].SetFire( 800, 1000, 30, 30, 1.0f, 0.01f );
                            UfosFlockEnemy[ 1 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 1 ].WeaponEquipmentFire = false;
                            UfosFlockEnemy[ 1 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 1 ].OrbitRay = 800.0f;
                            //
                            UfosFlockEnemy[ 2 ].SetFire( 500, 1000, 30, 30, 1.0f, 0.01f );
                            UfosFlockEnemy[ 2 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 2 ].WeaponEquipmentFire = false;
                            UfosFlockEnemy[ 2 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 2 ].OrbitRay = 1000;
                            //
                            UfosFlockEnemy[ 3 ].WeaponEquipmentFire = false;
                            // Flock 3 is the mine layer: the mine flag is true and SetMine gives
                            // (1000, 3000, 0.001f), along with energy 100 and an
                            // ExplosionDurationMsec of 200.0.
                            UfosFlockEnemy[ 3 ].WeaponEquipmentMine = true;
                            UfosFlockEnemy[ 3 ].SetMine( 1000, 3000, 0.001f );
                            UfosFlockEnemy[ 3 ].OrbitRay = 1100;
                            UfosFlockEnemy[ 3 ].SetEnergy( 100 );
                            UfosFlockEnemy[ 3 ].ExplosionDurationMsec = 200.0;
                            //
                            UfosFlockEnemy[ 4 ].OrbitRay = 700;
                            // Flocks 4, 5, 6, 8 and 9 share SetFire's last five arguments (2500,
                            // 60, 40, 1.0f, 0.009f). They differ in the first argument (500, 800,
                            // 1000, 300, 300) and in orbit, and none of them has FireType set in
                            // this branch.
                            UfosFlockEnemy[ 4 ].SetFire( 500, 2500, 60, 40, 1.0f, 0.009f );
                            UfosFlockEnemy[ 4 ].WeaponEquipmentFire = true;
                            //
                            UfosFlockEnemy[ 5 ].OrbitRay = 800;
                            UfosFlockEnemy[ 5 ].SetFire( 800, 2500, 60, 40, 1.0f, 0.009f );
                            UfosFlockEnemy[ 5 ].WeaponEquipmentFire = true;
                            //
                            UfosFlockEnemy[ 6 ].OrbitRay = 900;
                            UfosFlockEnemy[ 6 ].SetFire( 1000, 2500, 60, 40, 1.0f, 0.009f );
                            // Flock 6 receives firing values, but its fire flag is set false, and
                            // its mine flag is not assigned here.
                            UfosFlockEnemy[ 6 ].WeaponEquipmentFire = false;
                            //
                            UfosFlockEnemy[ 7 ].OrbitRay = 1200;
                            // Flock 7 follows the radial setup of level 1's flock 4, with the same
                            // SetFireRadial(10, 0.1f, false, 1, true). It passes 15 instead of
                            // 8.0f as SetFire's fourth argument and gets energy 100 instead of
                            // 200.
                            UfosFlockEnemy[ 7 ].SetFire( 1, 1000, 60, 15, 1.0f, 0.01f );
                            UfosFlockEnemy[ 7 ].FireType = eFireEnemyType.Radial;
                            UfosFlockEnemy[ 7 ].SetFireRadial( 10, 0.1f, false, 1, true );
                            UfosFlockEnemy[ 7 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 7 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 7 ].SetEnergy( 100 );
                            UfosFlockEnemy[ 7 ].ExplosionDurationMsec = 200.0;
                            //
                            UfosFlockEnemy[ 8 ].OrbitRay = 1100;
                            UfosFlockEnemy[ 8 ].SetFire( 300, 2500, 60, 40, 1.0f, 0.009f );
                            UfosFlockEnemy[ 8 ].WeaponEquipmentFire = true;
                            //
                            UfosFlockEnemy[ 9 ].OrbitRay = 1000;
                            UfosFlockEnemy[ 9 ].SetFire( 300, 2500, 60, 40, 1.0f, 0.009f );
                            UfosFlockEnemy[ 9 ].WeaponEquipmentFire = true;
                            //
                            //
                            UfosFlockEnemy[ 1 ].Start( 0, 16000, 8000, 1000, new Vector2( 0.08f, 0.003f ), 1.0f, 0.3f );
                            // Sorted by first Start argument, the flocks run 1 and 9 (0), 2
                            // (8000), 7 (9000), 3 (40000), 4 (60000), 5 (70000), 6 (80000) and 8
                            // (100000). This order differs from the order of the calls in code.
                            UfosFlockEnemy[ 2 ].Start( 8000, 16000, 3000, 1000, new Vector2( 0.06f, 0.02f ), 1.0f, 0.3f );
                            // Flock 3 passes 0 and 1 as its third and fourth arguments, where the
                            // others pass 1000 or int.MaxValue as the fourth.
                            UfosFlockEnemy[ 3 ].Start( 40000, 12000, 0, 1, new Vector2( 0.025f, 0.003f ), 1.0f, 0.3f );
                            UfosFlockEnemy[ 4 ].Start( 60000, 5000, 0, int.MaxValue, new Vector2( 0.05f, 0.003f ), 1.0f, 0.35f );
                            // Flock 9 sits between flocks 4 and 5 in the code, but its first
                            // argument of 0 puts it beside flock 1 at the head of the sequence.
                            UfosFlockEnemy[ 9 ].Start( 0, 6000, 5000, int.MaxValue, new Vector2( 0.06f, 0.005f ), 1.0f, 0.35f );
                            //
                            UfosFlockEnemy[ 5 ].Start( 70000, 5000, 3000, int.MaxValue, new Vector2( 0.07f, 0.01f ), 1.0f, 0.35f );
                            //
                            UfosFlockEnemy[ 6 ].Start( 80000, 5000, 8000, int.MaxValue, new Vector2( 0.06f, 0.008f ), 1.0f, 0.35f );
                            //
                            UfosFlockEnemy[ 7 ].Start( 9000, 16000, 15000, int.MaxValue, new Vector2( 0.03f, 0.005f ), 1.0f, 0.25f );
                            //
                            UfosFlockEnemy[ 8 ].Start( 100000, 8000, 3000, int.MaxValue, new Vector2( 0.05f, 0.06f ), 1.0f, 0.2f );
                            break;

                        //======= Boss  Phase ==========
                        //
                        case eLevelPhase.Boss:
                            // The Boss branch reuses flock 8, unarmed, at orbit 1000. It is the
                            // only flock given a Start call in this phase, with first argument
                            // 1000, second 16000 and third 3000.
                            UfosFlockEnemy[ 8 ].WeaponEquipmentFire = false;
                            UfosFlockEnemy[ 8 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 8 ].OrbitRay = 1000;
                            //
                            UfosFlockEnemy[ 8 ].Start( 1000, 16000, 3000, 1000, new Vector2( 0.05f, 0.003f ), 1.0f, 0.4f );
                            break;
                    }
                    break;
                //======= Level 3 ==========
                //
                case 3:

                    // Level 3 does work only in its Attack branch; Skud, Core and Boss are empty.
                    switch ( level_phase )
                    {
                        //
                        //======= Skuds Phase ==========
                        //
                        case eLevelPhase.Skud:

                            break;


                        //======= Core Phase ==========
                        //
                        case eLevelPhase.Core:
                            break;

                        //======= Boss Phase ==========
                        //
                        case eLevelPhase.Boss:
                            break;
                        //======= Attack Phase ==========
                        //
                        case eLevelPhase.Attack:
                            // Flocks 1 and 2 get identical settings apart from orbit (900 and
                            // 1000). They are started below as a pair from the shared timing
                            // locals.
                            UfosFlockEnemy[ 1 ].SetFire( 1000, 500, 200, 40, 1.0f, 0.03f );
                            UfosFlockEnemy[ 1 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 1 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 1 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 1 ].OrbitRay = 900;
                            //
                            UfosFlockEnemy[ 2 ].SetFire( 1000, 500, 200, 40, 1.0f, 0.03f );
                            UfosFlockEnemy[ 2 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 2 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 2 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 2 ].OrbitRay = 1000;
                            //
                            UfosFlockEnemy[ 6 ].SetFire( 700, 2000, 60, 30, 1.0f, 0.01f );
                            UfosFlockEnemy[ 6 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 6 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 6 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 6 ].OrbitRay = 1100;
                            // Flocks 6 and 7 both get energy 300 and an ExplosionDurationMsec of
                            // 500.0, above the 100 to 200 energy and 200.0 durations set in level
                            // 2.
                            UfosFlockEnemy[ 6 ].SetEnergy( 300 );
                            UfosFlockEnemy[ 6 ].ExplosionDurationMsec = 500.0;
                            //
                            UfosFlockEnemy[ 7 ].SetFire( 1, 1000, 100, 10, 1.0f, 0.01f );
                            UfosFlockEnemy[ 7 ].FireType = eFireEnemyType.Radial;
                            // Unlike levels 1 and 2, flock 7's SetFireRadial passes true and 2 as
                            // its third and fourth arguments.
                            UfosFlockEnemy[ 7 ].SetFireRadial( 10, 0.1f, true, 2, true );
                            UfosFlockEnemy[ 7 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 7 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 7 ].OrbitRay = 1200;
                            UfosFlockEnemy[ 7 ].SetEnergy( 300 );
                            UfosFlockEnemy[ 7 ].ExplosionDurationMsec = 500.0; ;
                            //
                            dTimeOffset = 5000;
                            // Traced with offset 5000, increase 5000, decay 16000 and duration
                            // 16000, dTimeTicks = 16000 + 5000 + 5000 = 26000. Flock 1 gets
                            // Start(0, 16000, 5000 × 2 + 16000 = 26000, ...). Flock 2 gets
                            // Start(26000, 16000, 16000 + 10000 = 26000, ...). Both
                            // second-plus-third totals are 42000.
                            dTimeIncrease = 5000;
                            dTimeDecay = 16000;
                            dDuration = 16000;
                            dTimeTicks = dTimeDecay + dTimeOffset + dTimeIncrease;
                            UfosFlockEnemy[ 1 ].Start( 0, dTimeDecay, dTimeIncrease * 2 + dDuration, 1000, new Vector2( 0.06f, 0.003f ), 1.0f, 0.2f );
                            UfosFlockEnemy[ 2 ].Start( dTimeTicks, dDuration, dTimeDecay + dTimeIncrease * 2, 1000, new Vector2( 0.06f, 0.003f ), 1.0f, 0.2f );
                            // Flocks 6 and 7 use literal timings; 0000 is just 0, so flock 7
                            // shares flock 1's first argument.
                            UfosFlockEnemy[ 6 ].Start( 5000, 60000, 25000, 1000, new Vector2( 0.03f, 0.003f ), 1.0f, 0.3f );
                            UfosFlockEnemy[ 7 ].Start( 0000, 10000, 35000, 1000, new Vector2( 0.05f, 0.008f ), 1.0f, 0.4f );
                            //
                            dTimeOffset = 5000;
                            // The locals are reassigned for a second pair; the calls above already
                            // received their values, since doubles are passed by value. Traced,
                            // 8000 + 5000 + 2000 gives dTimeTicks = 15000. Flock 3 gets Start(0,
                            // 8000, 2000 × 2 + 8000 = 12000, 1, ...) and flock 4 gets Start(15000,
                            // 8000, 8000 + 4000 = 12000, 1, ...), both totalling 20000.
                            dTimeIncrease = 2000;
                            dTimeDecay = 8000;
                            dDuration = 8000;
                            dTimeTicks = dTimeDecay + dTimeOffset + dTimeIncrease;
                            // Flocks 3, 4 and 5 have no settings assigned anywhere in this branch;
                            // apart from the StopRepetitions loop, Start is all this method does
                            // to them for level 3.
                            UfosFlockEnemy[ 3 ].Start( 0, dTimeDecay, dTimeIncrease * 2 + dDuration, 1, new Vector2( 0.05f, 0.001f ), 1.0f, 0.3f );
                            UfosFlockEnemy[ 4 ].Start( dTimeTicks, dDuration, dTimeDecay + dTimeIncrease * 2, 1, new Vector2( 0.07f, 0.008f ), 1.0f, 0.3f );
                            UfosFlockEnemy[ 5 ].Start( 35000, 16000, 2000, 1000, new Vector2( 0.08f, 0.01f ), 1.0f, 0.3f );
                            break;
                    }
                    break;
                //======= Level 4 ==========
                //
                case 4:

                    // Level 4 uses its Boss branch for flock 6 and its Attack branch for flocks 1
                    // to 5.
                    switch ( level_phase )
                    {
                        //
                        //======= Skuds Phase ==========
                        //
                        case eLevelPhase.Skud:

                            break;


                        //======= Core Phase ==========
                        //
                        case eLevelPhase.Core:
                            break;
                        //======= Boss Phase ==========
                        //
                        case eLevelPhase.Boss:
                            //
                            UfosFlockEnemy[ 6 ].SetFire( 500, 2000, 60, 40, 1.0f, 0.009f );
                            // Boss flock 6 gets linear fire and orbit 1200. Its Start timing
                            // (1000, 16000, 3000, 1000) is the same as the level 2 boss flock 8 in
                            // its first four arguments.
                            UfosFlockEnemy[ 6 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 6 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 6 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 6 ].OrbitRay = 1200;
                            //
                            UfosFlockEnemy[ 6 ].Start( 1000, 16000, 3000, 1000, new Vector2( 0.07f, 0.003f ), 1.0f, 0.25f );
                            break;

                        //======= Attack Phase ==========
                        //
                        case eLevelPhase.Attack:
                            // Flocks 1 and 2 are both radial, with the same SetFireRadial(10,
                            // 0.08f, true, 2, true) and orbit 1100. They differ only in SetFire's
                            // last argument: 0.01f against 0.001f.
                            UfosFlockEnemy[ 1 ].SetFire( 1, 3000, 200, 10, 1.0f, 0.01f );
                            UfosFlockEnemy[ 1 ].FireType = eFireEnemyType.Radial;
                            UfosFlockEnemy[ 1 ].SetFireRadial( 10, 0.08f, true, 2, true );
                            UfosFlockEnemy[ 1 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 1 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 1 ].OrbitRay = 1100;
                            //
                            UfosFlockEnemy[ 2 ].SetFire( 1, 3000, 200, 10, 1.0f, 0.001f );
                            UfosFlockEnemy[ 2 ].FireType = eFireEnemyType.Radial;
                            UfosFlockEnemy[ 2 ].SetFireRadial( 10, 0.08f, true, 2, true );
                            UfosFlockEnemy[ 2 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 2 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 2 ].OrbitRay = 1100;
                            //
                            UfosFlockEnemy[ 3 ].SetFire( 3000, 300, 160, 20, 1.0f, 0.02f );
                            // Flocks 3 and 5 share SetFire values apart from the first argument
                            // (3000 and 1000); flock 5 has no FireType assigned in this branch.
                            UfosFlockEnemy[ 3 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 3 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 3 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 3 ].OrbitRay = 950;
                            //
                            UfosFlockEnemy[ 4 ].SetMine( 800, 5000, 0.01f );
                            // Flock 4 is the mine layer: SetMine(800, 5000, 0.01f), fire off, mine
                            // on, and energy 120.
                            UfosFlockEnemy[ 4 ].WeaponEquipmentFire = false;
                            UfosFlockEnemy[ 4 ].WeaponEquipmentMine = true;
                            UfosFlockEnemy[ 4 ].SetEnergy( 120 );
                            UfosFlockEnemy[ 4 ].OrbitRay = 1100;
                            //
                            UfosFlockEnemy[ 5 ].SetFire( 1000, 300, 160, 20, 1.0f, 0.02f );
                            UfosFlockEnemy[ 5 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 5 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 5 ].OrbitRay = 1200;
                            //
                            dTimeOffset = 5000;
                            // Traced with offset 5000, increase 3000 and decay and duration 15000,
                            // dTimeTicks = 15000 + 5000 + 3000 = 23000. Flock 1 gets Start(0,
                            // 15000, 6000 + 15000 = 21000, ...) and flock 2 gets Start(23000,
                            // 15000, 15000 + 6000 = 21000, ...), each totalling 36000.
                            dTimeIncrease = 3000;
                            dTimeDecay = 15000;
                            dDuration = 15000;
                            dTimeTicks = dTimeDecay + dTimeOffset + dTimeIncrease;
                            UfosFlockEnemy[ 1 ].Start( 0, dTimeDecay, dTimeIncrease * 2 + dDuration, 1000, new Vector2( 0.08f, 0.01f ), 1.0f, 0.2f );
                            UfosFlockEnemy[ 2 ].Start( dTimeTicks, dDuration, dTimeDecay + dTimeIncrease * 2, 1000, new Vector2( 0.06f, 0.03f ), 1.0f, 0.2f );
                            // Flocks 3, 4 and 5 take first arguments 5000, 4000 and 3000, so their
                            // call order is the reverse of their first-argument order.
                            UfosFlockEnemy[ 3 ].Start( 5000, 16000, 8000, 1000, new Vector2( 0.06f, 0.03f ), 1.0f, 0.3f );
                            UfosFlockEnemy[ 4 ].Start( 4000, 30000, 15000, 1000, new Vector2( 0.06f, 0.008f ), 1.0f, 0.15f );
                            UfosFlockEnemy[ 5 ].Start( 3000, 16000, 5000, 1000, new Vector2( 0.06f, 0.03f ), 1.0f, 0.5f );
                            break;
                    }
                    break;
                    //======= Level 5 ==========
                    //
                case 5:

                    // Level 5 does work only in its Attack branch.
                    switch ( level_phase )
                    {
                        //
                        //======= Skuds Phase ==========
                        //
                        case eLevelPhase.Skud:

                            break;


                        //======= Core Phase ==========
                        //
                        case eLevelPhase.Core:
                            break;
                        //======= Boss Phase ==========
                        //
                        case eLevelPhase.Boss:
                            break;
                        //======= Attack Phase ==========
                        //
                        case eLevelPhase.Attack:
                            // Flocks 1 and 4 carry no weapon in this branch; they differ in orbit
                            // (900 and 800) and in timing.
                            UfosFlockEnemy[ 1 ].WeaponEquipmentFire = false;
                            UfosFlockEnemy[ 1 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 1 ].OrbitRay = 900;
                            //
                            UfosFlockEnemy[ 2 ].SetFire( 500, 200, 120, 40, 1.0f, 0.02f );
                            UfosFlockEnemy[ 2 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 2 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 2 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 2 ].OrbitRay = 1000;
                            //
                            UfosFlockEnemy[ 3 ].SetFire( 1000, 200, 200, 40, 1.0f, 0.02f );
                            // Flock 3 passes 200 as SetFire's third argument, where flocks 2 and 5
                            // pass 120. Flock 5 passes 60 as the fourth argument, against their
                            // 40.
                            UfosFlockEnemy[ 3 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 3 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 3 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 3 ].OrbitRay = 1100;
                            //
                            UfosFlockEnemy[ 4 ].WeaponEquipmentFire = false;
                            UfosFlockEnemy[ 4 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 4 ].OrbitRay = 800;
                            //
                            UfosFlockEnemy[ 5 ].SetFire( 1000, 200, 120, 60, 1.0f, 0.02f );
                            UfosFlockEnemy[ 5 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 5 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 5 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 5 ].OrbitRay = 900;
                            //
                            UfosFlockEnemy[ 2 ].SetFire( 1000, 200, 120, 40, 1.0f, 0.02f );
                            // Flock 2's second block repeats the first one except for SetFire's
                            // first argument, which is 1000 here and 500 above; FireType, flags
                            // and orbit get the same values again.
                            UfosFlockEnemy[ 2 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 2 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 2 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 2 ].OrbitRay = 1000;
                            //
                            //
                            dTimeOffset = 5000;
                            // Traced, decay 20000, increase 3000 and duration 16000 give flock 1
                            // Start(0, 20000, 3000 × 2 + 16000 = 22000, ...).
                            dTimeIncrease = 3000;
                            dTimeDecay = 20000;
                            dDuration = 16000;
                            dTimeTicks = dTimeDecay + dTimeOffset + dTimeIncrease;
                            UfosFlockEnemy[ 1 ].Start( 0, dTimeDecay, dTimeIncrease * 2 + dDuration, 1000, new Vector2( 0.06f, 0.003f ), 1.0f, 0.2f );
                            // Flock 3 uses literals and passes 0 and 1 as its third and fourth
                            // arguments, the same pattern as level 2's flock 3.
                            UfosFlockEnemy[ 3 ].Start( 60000, 10000, 0, 1, new Vector2( 0.03f, 0.003f ), 1.0f, 0.2f );
                            //
                            dTimeOffset = 5000;
                            // For the second pair, decay 16000, increase 3000 and offset 5000 give
                            // dTimeTicks = 24000. Flock 4 gets Start(0, 16000, 22000, ...) and
                            // flock 5 gets Start(24000, 16000, 16000 + 6000 = 22000, ...), both
                            // totalling 38000.
                            dTimeIncrease = 3000;
                            dTimeDecay = 16000;
                            dDuration = 16000;
                            dTimeTicks = dTimeDecay + dTimeOffset + dTimeIncrease;
                            UfosFlockEnemy[ 4 ].Start( 0, dTimeDecay, dTimeIncrease * 2 + dDuration, 1000, new Vector2( 0.07f, 0.003f ), 1.0f, 0.1f );
                            UfosFlockEnemy[ 5 ].Start( dTimeTicks, dDuration, dTimeDecay + dTimeIncrease * 2, 1000, new Vector2( 0.07f, 0.003f ), 1.0f, 0.2f );
                            //
                            //
                            UfosFlockEnemy[ 2 ].Start( 3000, 20000, 20000, 1000, new Vector2( 0.06f, 0.02f ), 1.0f, 0.2f );
                            break;
                    }
                    break;
                    //======= Level 6 ==========
                    //
                case 6:
                    // Level 6 lists its Attack case before its Boss case; case order inside a C#
                    // switch does not change which case runs.
                    switch ( level_phase )
                    {
                        //
                        //======= Skuds Phase ==========
                        //
                        case eLevelPhase.Skud:

                            break;


                        //======= Core Phase ==========
                        //
                        case eLevelPhase.Core:
                            break;

                        //======= Attack Phase ==========
                        //
                        case eLevelPhase.Attack:
                            // Flocks 1 and 2 get the same radial settings apart from orbit (900
                            // and 1000). Their SetFireRadial first value is 15, larger than the 10
                            // used in levels 1 to 4.
                            UfosFlockEnemy[ 1 ].SetFire( 1, 500, 300, 20, 1.0f, 0.02f );
                            UfosFlockEnemy[ 1 ].SetFireRadial( 15, 0.1f, true, 2, true );
                            UfosFlockEnemy[ 1 ].FireType = eFireEnemyType.Radial;
                            UfosFlockEnemy[ 1 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 1 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 1 ].OrbitRay = 900;
                            //
                            UfosFlockEnemy[ 2 ].SetFire( 1, 500, 300, 20, 1.0f, 0.02f );
                            UfosFlockEnemy[ 2 ].SetFireRadial( 15, 0.1f, true, 2, true );
                            UfosFlockEnemy[ 2 ].FireType = eFireEnemyType.Radial;
                            UfosFlockEnemy[ 2 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 2 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 2 ].OrbitRay = 1000;
                            //
                            UfosFlockEnemy[ 4 ].SetFire( 300, 1500, 60, 40, 1.0f, 0.009f );
                            // Flocks 4 and 5 share SetFire(300, 1500, 60, 40, 1.0f, 0.009f). Flock
                            // 4 also gets energy 300 and orbit 1100, and flock 5 gets orbit 800.
                            UfosFlockEnemy[ 4 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 4 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 4 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 4 ].OrbitRay = 1100;
                            UfosFlockEnemy[ 4 ].SetEnergy( 300 );
                            //
                            UfosFlockEnemy[ 3 ].WeaponEquipmentFire = false;
                            // Flock 3 is the mine layer, set up like level 2's flock 3 but with
                            // SetMine(700, 5000, 0.01f) in place of (1000, 3000, 0.001f).
                            UfosFlockEnemy[ 3 ].WeaponEquipmentMine = true;
                            UfosFlockEnemy[ 3 ].SetMine( 700, 5000, 0.01f );
                            UfosFlockEnemy[ 3 ].OrbitRay = 1100;
                            UfosFlockEnemy[ 3 ].SetEnergy( 100 );
                            UfosFlockEnemy[ 3 ].ExplosionDurationMsec = 200.0;
                            //
                            UfosFlockEnemy[ 5 ].SetFire( 300, 1500, 60, 40, 1.0f, 0.009f );
                            UfosFlockEnemy[ 5 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 5 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 5 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 5 ].OrbitRay = 800;
                            //
                            //
                            dTimeOffset = 5000;
                            // With all four timing values at 5000, dTimeTicks = 15000. Flock 1
                            // gets Start(0, 5000, 15000, ...) and flock 2 gets Start(15000, 5000,
                            // 15000, ...), each totalling 20000, while flock 4 is started from
                            // literals.
                            dTimeIncrease = 5000;
                            dTimeDecay = 5000;
                            dDuration = 5000;
                            dTimeTicks = dTimeDecay + dTimeOffset + dTimeIncrease;
                            UfosFlockEnemy[ 1 ].Start( 0, dTimeDecay, dTimeIncrease * 2 + dDuration, 1000, new Vector2( 0.1f, 0.003f ), 1.0f, 0.3f );
                            UfosFlockEnemy[ 2 ].Start( dTimeTicks, dDuration, dTimeDecay + dTimeIncrease * 2, 1000, new Vector2( 0.1f, 0.006f ), 1.0f, 0.3f );
                            UfosFlockEnemy[ 4 ].Start( 10000, 60000, 10000, 1000, new Vector2( 0.04f, 0.003f ), 1.0f, 0.32f );
                            //
                            dTimeOffset = 5000;
                            // The same four values are assigned again, and flocks 1, 2 and 4 each
                            // receive a second Start call. The timing arguments match the first
                            // calls; the Vector2 x and the last argument change (0.07f and 0.28f
                            // for the pair, 0.35f for flock 4).
                            dTimeIncrease = 5000;
                            dTimeDecay = 5000;
                            dDuration = 5000;
                            dTimeTicks = dTimeDecay + dTimeOffset + dTimeIncrease;
                            UfosFlockEnemy[ 1 ].Start( 0, dTimeDecay, dTimeIncrease * 2 + dDuration, 1000, new Vector2( 0.07f, 0.003f ), 1.0f, 0.28f );
                            UfosFlockEnemy[ 2 ].Start( dTimeTicks, dDuration, dTimeDecay + dTimeIncrease * 2, 1000, new Vector2( 0.07f, 0.006f ), 1.0f, 0.28f );
                            //
                            UfosFlockEnemy[ 3 ].Start( 0, 16000, 8000, 1000, new Vector2( 0.05f, 0.008f ), 1.0f, 0.2f );
                            UfosFlockEnemy[ 4 ].Start( 10000, 60000, 10000, 1000, new Vector2( 0.04f, 0.003f ), 1.0f, 0.35f );
                            // Flock 5 is the only flock in this branch given int.MaxValue as its
                            // fourth argument; the others pass 1000.
                            UfosFlockEnemy[ 5 ].Start( 8000, 16000, 8000, int.MaxValue, new Vector2( 0.04f, 0.003f ), 1.0f, 0.35f );
                            break;
                        //======= Boss  Phase ==========
                        //
                        case eLevelPhase.Boss:
                            //
                            UfosFlockEnemy[ 7 ].SetFire( 500, 3000, 200, 10, 1.0f, 0.01f );
                            // The Boss branch runs flocks 7, 8 and 9 with first Start arguments 0,
                            // 3000 and 6000, each followed by 3000, 1000 and 1000, so the three
                            // are staggered by 3000. Only flock 7 has its fire flag on.
                            UfosFlockEnemy[ 7 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 7 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 7 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 7 ].OrbitRay = 1100;
                            //
                            UfosFlockEnemy[ 8 ].WeaponEquipmentFire = false;
                            UfosFlockEnemy[ 8 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 8 ].OrbitRay = 1000;
                            //
                            UfosFlockEnemy[ 9 ].WeaponEquipmentFire = false;
                            UfosFlockEnemy[ 9 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 9 ].OrbitRay = 1200;
                            //
                            UfosFlockEnemy[ 7 ].Start( 0, 3000, 1000, 1000, new Vector2( 0.07f, 0.03f ), 1.0f, 0.5f );
                            UfosFlockEnemy[ 8 ].Start( 3000, 3000, 1000, 1000, new Vector2( 0.07f, 0.01f ), 1.0f, 0.5f );
                            UfosFlockEnemy[ 9 ].Start( 6000, 3000, 1000, 1000, new Vector2( 0.07f, 0.01f ), 1.0f, 0.5f );
                            break;
                    }
                    break;
                    //======= Level 7 ==========
                    //
                case 7:

                    // Level 7 does work only in its Attack branch.
                    switch ( level_phase )
                    {
                        //
                        //======= Skuds Phase ==========
                        //
                        case eLevelPhase.Skud:

                            break;


                        //======= Core Phase ==========
                        //
                        case eLevelPhase.Core:
                            break;

                        //======= Boss  Phase ==========
                        //
                        case eLevelPhase.Boss:
                            break;


                        //======= Attack Phase ==========
                        //
                        case eLevelPhase.Attack:
                            // Flocks 1 and 3 switch FlockDrawMethod to NormalMap and pass
                            // SetNormalMapParam the same two Vector4 values, 2.0f and 6, as every
                            // normal-mapped flock in levels 7 and 8. Neither has its weapon flags
                            // assigned in this branch.
                            UfosFlockEnemy[ 1 ].SetFire( 800, 1500, 80, 40, 1.0f, 0.009f );
                            UfosFlockEnemy[ 1 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 1 ].FlockDrawMethod = Utils.eDrawMethod.NormalMap;
                            UfosFlockEnemy[ 1 ].SetNormalMapParam( new Vector4( 0.2f, 0.6f, 1, 1 ), new Vector4( 0.4f, 0.4f, 0.4f, 1 ), 2.0f, 6 );
                            UfosFlockEnemy[ 1 ].OrbitRay = 900;
                            //
                            UfosFlockEnemy[ 2 ].SetFire( 1, 500, 300, 16, 1.0f, 0.02f );
                            UfosFlockEnemy[ 2 ].SetFireRadial( 15, 0.1f, true, 2, true );
                            UfosFlockEnemy[ 2 ].FireType = eFireEnemyType.Radial;
                            UfosFlockEnemy[ 2 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 2 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 2 ].OrbitRay = 1000;
                            //
                            UfosFlockEnemy[ 3 ].SetFire( 800, 1500, 60, 40, 1.0f, 0.009f );
                            UfosFlockEnemy[ 3 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 3 ].FlockDrawMethod = Utils.eDrawMethod.NormalMap;
                            UfosFlockEnemy[ 3 ].SetNormalMapParam( new Vector4( 0.2f, 0.6f, 1, 1 ), new Vector4( 0.4f, 0.4f, 0.4f, 1 ), 2.0f, 6 );
                            UfosFlockEnemy[ 3 ].OrbitRay = 1100;
                            //
                            UfosFlockEnemy[ 1 ].OrbitRay = 800;
                            // Flock 2's orbit is assigned again, 900 after the 1000 above, just as
                            // the line before gives flock 1 800 after 900.
                            UfosFlockEnemy[ 2 ].OrbitRay = 900;
                            //
                            UfosFlockEnemy[ 4 ].SetFire( 1, 500, 300, 20, 1.0f, 0.02f );
                            // Flock 4's SetFireRadial passes 4 as its fourth argument, where flock
                            // 2 passes 2.
                            UfosFlockEnemy[ 4 ].SetFireRadial( 15, 0.1f, true, 4, true );
                            UfosFlockEnemy[ 4 ].FireType = eFireEnemyType.Radial;
                            UfosFlockEnemy[ 4 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 4 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 4 ].OrbitRay = 1000;
                            //
                            UfosFlockEnemy[ 6 ].SetFire( 1, 500, 300, 20, 1.0f, 0.02f );
                            // Flocks 6 and 7 get identical settings (radial, SetFireRadial(10,
                            // 0.1f, false, 1, true), energy 200, orbit 1100) and differ only in
                            // their Start timing.
                            UfosFlockEnemy[ 6 ].SetFireRadial( 10, 0.1f, false, 1, true );
                            UfosFlockEnemy[ 6 ].FireType = eFireEnemyType.Radial;
                            UfosFlockEnemy[ 6 ].SetEnergy( 200 );
                            UfosFlockEnemy[ 6 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 6 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 6 ].OrbitRay = 1100;
                            //
                            UfosFlockEnemy[ 7 ].SetFire( 1, 500, 300, 20, 1.0f, 0.02f );
                            UfosFlockEnemy[ 7 ].SetFireRadial( 10, 0.1f, false, 1, true );
                            UfosFlockEnemy[ 7 ].FireType = eFireEnemyType.Radial;
                            UfosFlockEnemy[ 7 ].SetEnergy( 200 );
                            UfosFlockEnemy[ 7 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 7 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 7 ].OrbitRay = 1100;
                            //
                            //
                            dTimeOffset = 5000;
                            // Traced with offset 5000, increase 1000, decay 16000 and duration
                            // 12000, dTimeTicks = 22000. Flock 1 gets Start(0, 16000, 2000 + 12000
                            // = 14000, ...) and flock 2 gets Start(22000, 12000, 16000 + 2000 =
                            // 18000, ...), both totalling 30000.
                            dTimeIncrease = 1000;
                            dTimeDecay = 16000;
                            dDuration = 12000;
                            dTimeTicks = dTimeDecay + dTimeOffset + dTimeIncrease;
                            // short.MaxValue is 32767, far below the int.MaxValue passed as the
                            // fourth argument in levels 1, 2 and 6; it converts implicitly
                            // wherever an int is accepted.
                            UfosFlockEnemy[ 1 ].Start( 0, dTimeDecay, dTimeIncrease * 2 + dDuration, short.MaxValue, new Vector2( 0.065f, 0.003f ), 1.0f, 0.3f );
                            UfosFlockEnemy[ 2 ].Start( dTimeTicks, dDuration, dTimeDecay + dTimeIncrease * 2, 1000, new Vector2( 0.07f, 0.006f ), 1.0f, 0.3f );
                            UfosFlockEnemy[ 3 ].Start( 6000, 25000, 30000, short.MaxValue, new Vector2( 0.07f, 0.002f ), 1.0f, 0.2f );
                            UfosFlockEnemy[ 4 ].Start( 8000, 16000, 10000, short.MaxValue, new Vector2( 0.06f, 0.01f ), 1.0f, 0.2f );
                            UfosFlockEnemy[ 6 ].Start( 12000, 16000, 10000, short.MaxValue, new Vector2( 0.03f, 0.05f ), 1.0f, 0.18f );
                            UfosFlockEnemy[ 7 ].Start( 18000, 20000, 10000, short.MaxValue, new Vector2( 0.025f, 0.01f ), 1.0f, 0.18f );
                            break;
                    }
                    break;
                //======= Level 8 ==========
                //
                case 8:

                    switch ( level_phase )
                    {
                        //
                        //======= Skuds Phase ==========
                        //
                        case eLevelPhase.Skud:

                            break;


                        //======= Core Phase ==========
                        //
                        case eLevelPhase.Core:
                            break;
                        //======= Boss Phase ==========
                        //
                        case eLevelPhase.Boss:
                            // Flocks 9 and 10 are the highest indices used in this method, so this
                            // phase needs an array of at least 11 elements. The two get identical
                            // normal-mapped linear settings and differ in Start: first 2000
                            // against 0, Vector2 y 0.06f against 0.03f, last 0.12f against 0.15f.
                            UfosFlockEnemy[ 9 ].SetFire( 600, 1000, 80, 20, 1.0f, 0.009f );
                            UfosFlockEnemy[ 9 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 9 ].FlockDrawMethod = Utils.eDrawMethod.NormalMap;
                            UfosFlockEnemy[ 9 ].SetNormalMapParam( new Vector4( 0.2f, 0.6f, 1, 1 ), new Vector4( 0.4f, 0.4f, 0.4f, 1 ), 2.0f, 6 );
                            UfosFlockEnemy[ 9 ].OrbitRay = 1200;
                            //
                            UfosFlockEnemy[ 10 ].SetFire( 600, 1000, 80, 20, 1.0f, 0.009f );
                            UfosFlockEnemy[ 10 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 10 ].FlockDrawMethod = Utils.eDrawMethod.NormalMap; 
                            UfosFlockEnemy[ 10 ].SetNormalMapParam( new Vector4( 0.2f, 0.6f, 1, 1 ), new Vector4( 0.4f, 0.4f, 0.4f, 1 ), 2.0f, 6 );
                            UfosFlockEnemy[ 10 ].OrbitRay = 1200;
                            //
                            UfosFlockEnemy[ 9 ].Start( 2000, 20000, 2000, short.MaxValue, new Vector2( 0.07f, 0.06f ), 1.0f, 0.12f );
                            UfosFlockEnemy[ 10 ].Start( 0000, 20000, 2000, short.MaxValue, new Vector2( 0.07f, 0.03f ), 1.0f, 0.15f );
                            break;
                        //======= Attack Phase ==========
                        //
                        case eLevelPhase.Attack:
                            // Level 8's Attack branch arms flocks 1 to 8. Flocks 1 and 3 are
                            // normal-mapped linear shooters, 2, 4 and 6 are radial, 5 and 7 are
                            // linear, and 8 lays mines.
                            UfosFlockEnemy[ 1 ].SetFire( 800, 1500, 60, 40, 1.0f, 0.009f );
                            UfosFlockEnemy[ 1 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 1 ].FlockDrawMethod = Utils.eDrawMethod.NormalMap;
                            UfosFlockEnemy[ 1 ].SetNormalMapParam( new Vector4( 0.2f, 0.6f, 1, 1 ), new Vector4( 0.4f, 0.4f, 0.4f, 1 ), 2.0f, 6 );
                            UfosFlockEnemy[ 1 ].OrbitRay = 800;
                            //
                            UfosFlockEnemy[ 2 ].SetFire( 1, 500, 300, 20, 1.0f, 0.02f );
                            UfosFlockEnemy[ 2 ].SetFireRadial( 15, 0.1f, true, 2, true );
                            UfosFlockEnemy[ 2 ].FireType = eFireEnemyType.Radial;
                            UfosFlockEnemy[ 2 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 2 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 2 ].OrbitRay = 1000;
                            //
                            UfosFlockEnemy[ 3 ].SetFire( 800, 1500, 60, 40, 1.0f, 0.009f );
                            UfosFlockEnemy[ 3 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 3 ].FlockDrawMethod = Utils.eDrawMethod.NormalMap;
                            UfosFlockEnemy[ 3 ].SetNormalMapParam( new Vector4( 0.2f, 0.6f, 1, 1 ), new Vector4( 0.4f, 0.4f, 0.4f, 1 ), 2.0f, 6 );
                            UfosFlockEnemy[ 3 ].OrbitRay = 1100;
                            //
                            UfosFlockEnemy[ 4 ].SetFire( 1, 600, 300, 18, 1.0f, 0.02f );
                            UfosFlockEnemy[ 4 ].SetFireRadial( 10, 0.1f, false, 1, true );
                            UfosFlockEnemy[ 4 ].FireType = eFireEnemyType.Radial;
                            UfosFlockEnemy[ 4 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 4 ].WeaponEquipmentMine = false;
                            // Flock 4 is the only flock in this method whose
                            // IntervalFactorBetweenUfo is assigned, here 20f.
                            UfosFlockEnemy[ 4 ].IntervalFactorBetweenUfo = 20f;
                            UfosFlockEnemy[ 4 ].OrbitRay = 1200;
                            //
                            UfosFlockEnemy[ 5 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 5 ].SetFire( 800, 3000, 200, 20, 1.0f, 0.01f );
                            UfosFlockEnemy[ 5 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 5 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 5 ].OrbitRay = 800;
                            //
                            UfosFlockEnemy[ 6 ].SetFire( 1, 500, 300, 20, 1.0f, 0.02f );
                            // Flock 6's SetFireRadial pairs true with 1, a combination used
                            // nowhere else in this method.
                            UfosFlockEnemy[ 6 ].SetFireRadial( 10, 0.1f, true, 1, true );
                            UfosFlockEnemy[ 6 ].FireType = eFireEnemyType.Radial;
                            UfosFlockEnemy[ 6 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 6 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 6 ].OrbitRay = 900;
                            //
                            UfosFlockEnemy[ 7 ].FireType = eFireEnemyType.Linear;
                            UfosFlockEnemy[ 7 ].SetFire( 500, 3000, 200, 20, 1.0f, 0.01f );
                            UfosFlockEnemy[ 7 ].WeaponEquipmentFire = true;
                            UfosFlockEnemy[ 7 ].WeaponEquipmentMine = false;
                            UfosFlockEnemy[ 7 ].OrbitRay = 1100;
                            //
                            UfosFlockEnemy[ 8 ].SetMine( 1000, 5000, 0.001f );
                            // Flock 8 lays mines with SetMine(1000, 5000, 0.001f) and energy 120,
                            // set up like level 4's flock 4 but with different SetMine values.
                            UfosFlockEnemy[ 8 ].WeaponEquipmentFire = false;
                            UfosFlockEnemy[ 8 ].WeaponEquipmentMine = true;
                            UfosFlockEnemy[ 8 ].SetEnergy( 120 );
                            UfosFlockEnemy[ 8 ].OrbitRay = 1000;
                            //
                            dTimeOffset = 5000;
                            // Traced with offset 5000, increase 3000, decay 12000 and duration
                            // 18000, dTimeTicks = 20000. Flock 1 gets Start(0, 12000, 6000 + 18000
                            // = 24000, ...) and flock 2 gets Start(20000, 18000, 12000 + 6000 =
                            // 18000, ...). Both total 36000 even though decay and duration differ.
                            dTimeIncrease = 3000;
                            dTimeDecay = 12000;
                            dDuration = 18000;
                            dTimeTicks = dTimeDecay + dTimeOffset + dTimeIncrease;
                            UfosFlockEnemy[ 1 ].Start( 0, dTimeDecay, dTimeIncrease * 2 + dDuration, short.MaxValue, new Vector2( 0.1f, 0.003f ), 1.0f, 0.3f );
                            UfosFlockEnemy[ 2 ].Start( dTimeTicks, dDuration, dTimeDecay + dTimeIncrease * 2, 1000, new Vector2( 0.1f, 0.006f ), 1.0f, 0.3f );
                            //
                            UfosFlockEnemy[ 3 ].Start( 10000, 20000, 10000, short.MaxValue, new Vector2( 0.04f, 0.003f ), 1.0f, 0.32f );
                            // Flocks 4 to 7 are staggered by 5000 in their first argument (0,
                            // 5000, 10000, 15000), with the same 16000 and 5000 as their next two
                            // arguments.
                            UfosFlockEnemy[ 4 ].Start( 0, 16000, 5000, short.MaxValue, new Vector2( 0.07f, 0.0001f ), 1.0f, 0.3f );
                            UfosFlockEnemy[ 5 ].Start( 5000, 16000, 5000, short.MaxValue, new Vector2( 0.07f, 0.002f ), 1.0f, 0.35f );
                            UfosFlockEnemy[ 6 ].Start( 10000, 16000, 5000, short.MaxValue, new Vector2( 0.08f, 0.001f ), 1.0f, 0.35f );
                            UfosFlockEnemy[ 7 ].Start( 15000, 16000, 5000, short.MaxValue, new Vector2( 0.07f, 0.01f ), 1.0f, 0.35f );
                            UfosFlockEnemy[ 8 ].Start( 4000, 20000, 30000, short.MaxValue, new Vector2( 0.06f, 0.0015f ), 1.0f, 0.15f );
                            //
                            //
                            break;
                    }
                    // A level outside 1 to 8 matches no case in the outer switch, so for it the
                    // method only runs the StopRepetitions loop.
                    break;
            }
        }
        //
    }
}
