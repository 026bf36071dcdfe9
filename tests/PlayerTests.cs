/*
 * Tests the player through a GameHarness that builds the game, steps frames, holds and presses
 * keys, and reads or writes private members by name. Most tests start a level with Play, then
 * press keys or call the screen's private methods by reflection, and assert on the player's and
 * the screen's fields. Two tests build a lone Chacacter with NewPlayer and call its movement and
 * fire methods directly, with no screen around it. The helpers supply frame times, steering
 * towards a point and the set of flying shots, and the tests share them.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using BloomPostprocess;
using Xunit;

namespace AvatarOrbitroid.Tests
{
    /// <summary>
    /// The player (Chacacter) as GameplayScreen drives it: fire, giga bomb, combo, death and
    /// continue, and the rules of its orbit, gun and numbers.
    /// </summary>
    public class PlayerTests
    {
        static GameTime Frame(double ms = GameHarness.FrameMs)
        {
            // Total time is zero and elapsed time is the given length, so each call stands for one
            // frame of ms milliseconds.
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms));
        }

        /// <summary>Sets a private enum field of the screen by the member's name.</summary>
        static void SetEnum(object target, string field, string value)
        {
            // The enum type comes from the field's current boxed value, so the field must hold a
            // value; Enum.Parse throws if the name is not a member of that enum.
            Type type = GameHarness.Get<object>(target, field).GetType();
            GameHarness.Set(target, field, Enum.Parse(type, value));
        }

        static string GetEnum(object target, string field)
        {
            // Gives the member name of the current value, so tests compare states as strings
            // without naming the private enum types.
            return GameHarness.Get<object>(target, field).ToString();
        }

        /// <summary>A started level in play (the 3 s intro skipped, no UFO in the way), and its player.</summary>
        static Chacacter Play(GameHarness h, out GameplayScreen gs)
        {
            // Writing GameState straight to Play skips the intro that the screen would otherwise
            // run first.
            gs = h.ToGameplay();
            SetEnum(gs, "GameState", "Play");
            GameHarness.Quiet(gs);
            return GameHarness.Get<Chacacter>(gs, "Player");
        }

        /// <summary>Shots of the player now flying.</summary>
        static BaseModel[] ActiveShots(Chacacter player)
        {
            // Read as a plain Array through reflection, so the element type need not be known
            // here; each element's model field is the BaseModel that flies.
            var shots = GameHarness.Get<Array>(player, "shots");
            return Enumerable.Range(0, shots.Length).Select(i => GameHarness.Get<BaseModel>(shots.GetValue(i), "model"))
                             .Where(m => m.Active).ToArray();
        }

        /// <summary>Calls the screen's private PlayerDeathSetup on a living player: a hit.</summary>
        static void Hit(GameplayScreen gs, Chacacter player)
        {
            // Each call starts from Play, so back-to-back hits with no frame in between still
            // count each time, as LivesAndContinuesAreCounted does three times in a row.
            player.State = ePlayerState.Play;
            // The method takes no arguments, hence the null; if it is renamed GetMethod returns
            // null and the Invoke throws.
            typeof(GameplayScreen).GetMethod("PlayerDeathSetup", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                                  .Invoke(gs, null);
        }

        /// <summary>
        /// Steers the player, as HandleInput does, with RotateAngleX/Y until it stands over the
        /// point (the planet at the origin); with no motion blend the turn is made on the next frame.
        /// </summary>
        static void Aim(Chacacter player, Vector3 point)
        {
            // For a pure rotation the transpose is the inverse, so this puts the unit direction of
            // the point into the player's own frame; a point straight ahead gives local (0,0,1),
            // atan2(0,1) = 0 and asin(0) = 0, so no turn at all.
            Vector3 local = Vector3.TransformNormal(Vector3.Normalize(point), Matrix.Transpose(player.RotationMatrix));
            // Yaw is the angle from local +Z towards +X; a local direction of (1,0,1)/√2 gives 45
            // degrees to the right.
            player.RotateAngleX(MathHelper.ToDegrees((float)Math.Atan2(local.X, local.Z)));
            // The pitch is negated because negative Y turns up; the clamp keeps Asin inside its
            // domain when rounding leaves local.Y just past ±1.
            player.RotateAngleY(MathHelper.ToDegrees(-(float)Math.Asin(MathHelper.Clamp(local.Y, -1f, 1f))));
        }

        static Chacacter NewPlayer(GameHarness h, out ContentManager content)
        {
            // A fresh ContentManager on the game's services, handed back so the test can load the
            // shots and a target with it.
            content = new ContentManager(h.Game.Services, "Content");
            return new Chacacter(h.Game, content, new[] { "Jetboy", "Jetboy_huge" }, null, null, null);
        }

        [Fact]
        public void QFiresShotsThatBreakTheTargetPlateAndScore()
        {
            using (var h = new GameHarness())
            {
                GameplayScreen gs;
                var player = Play(h, out gs);
                var planetoide = GameHarness.Get<BaseModel>(gs, "Planetoide");
                var meshData = GameHarness.Get<Array>(gs, "planetoideMeshData");
                Func<int, float> energy = i => GameHarness.Get<float>(meshData.GetValue(i), "energy");
                Func<string, int> planet = name => GameHarness.Get<int>(GameHarness.Get<object>(gs, "planetoideData"), name);
                int target = planet("meshIndexTarget"), zolleToKill = planet("zolleToKill");
                float[] energies = Enumerable.Range(0, meshData.Length).Select(energy).ToArray();
                // With no blend each Aim turn is complete when the next frame fires, so the shots
                // leave towards the plate and not along a half-turned heading.
                player.MotionBlendAmount = 0f;

                h.Hold(Keys.Q);
                int shotsSeen = 0;
                // Re-aims every frame while the plate still stands, and gives up after 120 frames
                // so a miss fails the asserts below instead of hanging.
                for (int i = 0; i < 120 && planetoide.GetMeshActive(target); i++)
                {
                    Aim(player, planetoide.GetBoundingSphere(target).Center);
                    h.Step();
                    // Peak count of visible flying shots over the run, which shows the gun repeats
                    // while Q is held.
                    shotsSeen = Math.Max(shotsSeen, ActiveShots(player).Count(s => s.Visible));
                }
                h.Release(Keys.Q);

                Assert.True(shotsSeen > 1, "no shots flying");
                Assert.False(planetoide.GetMeshActive(target), "the target plate is not broken");
                Assert.Equal(0f, energy(target));
                // Breaking the plate scores at least 500 in both the total and the partial score.
                Assert.True(player.Score >= 500 && player.partialScore >= 500);
                // One plate broken takes exactly one off the count still to kill, and a new,
                // active plate becomes the target.
                Assert.Equal(zolleToKill - 1, planet("zolleToKill"));
                Assert.NotEqual(target, planet("meshIndexTarget"));
                Assert.True(planetoide.GetMeshActive(planet("meshIndexTarget")));
                // Only the target takes full damage (5 a shot), the others a twentieth.
                for (int i = 0; i < energies.Length; i++)
                    if (i != target) Assert.True(energy(i) > energies[i] - 5f, "plate " + i + " took full damage");
                // The broken plate flies off, away from the planet.
                Assert.Equal(4f, planetoide.Meshes[target].Velocity.Length(), 3);
                // The planet sits at the origin, so the plate's centre is also its outward
                // direction; a positive dot product means the plate moves away from the planet.
                Assert.True(Vector3.Dot(planetoide.Meshes[target].Velocity, planetoide.GetBoundingSphere(target).Center) > 0);

                // The next target is the plate with the lowest number, wherever it stands.
                int next = planet("meshIndexTarget");
                // The last active destructible plate; swapping names with the current target gives
                // it the lowest name, so the private picker must now return its index, which shows
                // the choice goes by name and not by index.
                int last = Enumerable.Range(0, meshData.Length).Last(i => planetoide.GetMeshActive(i) && GameHarness.Get<bool>(meshData.GetValue(i), "ZollaDestructible"));
                string name = planetoide.Meshes[next].Name;
                planetoide.Meshes[next].Name = planetoide.Meshes[last].Name;
                planetoide.Meshes[last].Name = name;
                Assert.Equal(last, typeof(GameplayScreen).GetMethod("GetPlanetoideMeshNameMin", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                                                         .Invoke(gs, null));
            }
        }

        [Fact]
        public void BSpendsAGigaBombAndWithNoneLeftPlaysUnavailable()
        {
            using (var h = new GameHarness())
            {
                GameplayScreen gs;
                var player = Play(h, out gs);
                player.State = ePlayerState.Play;
                var bomb = GameHarness.Get<BaseModel>(gs, "JetboyBomb");
                var bloom = GameHarness.Get<BloomComponent>(gs, "bloom");
                // A new level starts with three giga bombs.
                Assert.Equal(3, player.Bomb);

                h.Press(Keys.B);
                Assert.Equal(2, player.Bomb);
                Assert.True(bomb.Active && bomb.Visible);
                // The bloom's dynamic state turns on with the blast and must be back to 0 once the
                // blast is over.
                Assert.NotEqual(0, bloom.dynamicState);

                float scale = 0f;
                // Up to 200 frames for the blast to end, keeping its largest scale to show it grew
                // before it stopped.
                for (int i = 0; i < 200 && bomb.Active; i++)
                {
                    h.Step();
                    scale = Math.Max(scale, bomb.Scale);
                }
                Assert.False(bomb.Active, "the blast does not end");
                Assert.True(scale > 1.6f, "the blast does not grow");
                Assert.Equal(0, bloom.dynamicState);
                Assert.Equal(2, player.Bomb);

                // With no bombs left, one frame of B must play the unavailable cue and launch
                // nothing.
                player.Bomb = 0;
                h.Hold(Keys.B);
                h.Step();
                h.Release(Keys.B);
                // Slot 13 of the cue array; the name check confirms the index points at the right
                // sound.
                Cue cue = GameHarness.Get<Cue[]>(gs, "cueSound")[13];
                Assert.Equal("Jetboy_Bomb_Unavailable", cue.Name);
                // Played (the placeholder sound lasts 0.1 s, so it may be over already).
                Assert.True(cue.IsPlaying || !cue.IsPrepared, "the cue is not played");
                Assert.False(bomb.Active);
            }
        }

        [Fact]
        public void AAtComboReadyTransformsToTheHugeJetboyForItsTimeAndBack()
        {
            using (var h = new GameHarness())
            {
                GameplayScreen gs;
                var player = Play(h, out gs);
                // Past the way in, with the combo cells full (texIfCombo's last index).
                player.State = ePlayerState.Play;
                // Clearing the incoming sequence and setting the combo cells to 10 put the player
                // where A may start the transformation.
                GameHarness.Set(gs, "PlayerIncomingSequenceActive", false);
                player.comboCounter = 10;
                SetEnum(gs, "comboState", "Ready");

                h.Press(Keys.A);
                Assert.Equal("TransformationIn", GetEnum(gs, "comboState"));
                // StepUntil fails with the given text if the state is not reached within 200
                // frames.
                h.StepUntil(() => GetEnum(gs, "comboState") == "Activated", 200, "combo activated");
                Assert.Equal(1, player.ModelTypeIndex);
                Assert.Equal(ePlayerState.InvulnerabilityNoBlink, player.State);
                // A range rather than 15000 leaves room for time already counted before Activated
                // is seen.
                Assert.InRange(GameHarness.Get<TimeSpan>(gs, "comboTimer_ms").TotalMilliseconds, 14000, 15000);

                // The ultra gun while it lasts.
                h.Hold(Keys.Q);
                h.Step(3);
                h.Release(Keys.Q);
                // During the combo the gun hits with power 1000 and fires the Shot_03 model.
                Assert.Equal(1000, player.FireHitPower);
                Assert.Contains(ActiveShots(player), s => s.GetAssetName() == "Shot_03");

                // The 15 s, shortened to their end.
                GameHarness.Set(gs, "comboTimer_ms", TimeSpan.FromMilliseconds(100));
                // With the timer cut to 100 ms the transformation out runs and the normal model
                // comes back.
                h.StepUntil(() => GetEnum(gs, "comboState") == "Unload", 200, "transformation out");
                Assert.Equal(0, player.ModelTypeIndex);
                // One more frame is needed before the state returns to Play with full alpha.
                h.Step();
                Assert.Equal(ePlayerState.Play, player.State);
                Assert.Equal(1f, player.alpha);
            }
        }

        [Fact]
        public void AHitCostsALifeThenABlinkingRespawnAndWithNoLifeTheContinueCountdown()
        {
            using (var h = new GameHarness())
            {
                GameplayScreen gs;
                var player = Play(h, out gs);
                GameHarness.Set(gs, "PlayerIncomingSequenceActive", false);

                Hit(gs, player);
                // A hit takes one of the three lives and starts the killed pause.
                Assert.Equal(2, player.Life);
                Assert.Equal(ePlayerState.KilledPause, player.State);
                h.Step();
                // After one frame the medium explosion has live particles.
                Assert.True(GameHarness.Get<int>(GameHarness.Get<ParticleSystem>(gs, "particlesExplosionMed"), "count") > 0, "no explosion");

                // The 3.5 s pause, shortened to its end.
                GameHarness.Set(gs, "PlayerKilledPause", TimeSpan.FromMilliseconds(50));
                // With the pause cut to 50 ms the player respawns within 10 frames.
                h.StepUntil(() => player.State == ePlayerState.Invulnerability, 10, "respawn");
                // The respawn grants about three seconds of invulnerability, of which less than
                // 100 ms have gone.
                Assert.True(player.InvulnerabilityMilliseconds > 2900);
                var alphas = new System.Collections.Generic.HashSet<float>();
                // Over 40 frames alpha takes just two values, 0 and 0.9, which is the blink.
                for (int i = 0; i < 40; i++)
                {
                    h.Step();
                    alphas.Add(player.alpha);
                }
                Assert.Equal(new[] { 0f, 0.9f }, alphas.OrderBy(a => a));
                h.StepUntil(() => player.State == ePlayerState.Play, 300, "play after the invulnerability");
                Assert.Equal(0, player.InvulnerabilityMilliseconds);
                // The respawn puts the player back on the 1900-unit orbit around the planet at the
                // origin.
                Assert.Equal(1900f, Vector3.Distance(player.Position, Vector3.Zero), 1);

                // With no life left a hit goes to the continue screen instead of a respawn.
                player.Life = 0;
                Hit(gs, player);
                Assert.Equal("Continue", GetEnum(gs, "GameState"));
                h.Step(30);
                Assert.Equal("Continue", GetEnum(gs, "GameState"));
                // The countdown has run during the 30 frames and still stands at about 14.5 s, so
                // the screen stays on Continue.
                Assert.InRange(GameHarness.Get<TimeSpan>(gs, "timerContinueCountDown").TotalMilliseconds, 14400, 14600);
                Assert.Equal(0, player.Life);
                // A hit at zero lives does not spend a continue; only the continue itself does.
                Assert.Equal(3, player.Continue);
            }
        }

        [Fact]
        public void SteeringMovesThePlayerOnItsOrbit()
        {
            using (var h = new GameHarness())
            {
                ContentManager content;
                var player = NewPlayer(h, out content);
                // An off-origin centre shows the orbit is measured from the planet target, not
                // from the origin.
                var center = new Vector3(10, 20, 30);
                player.SetPlanetTarget(center, 1900f);
                Action<Vector3> onOrbit = expected =>
                {
                    // Precision 1 compares the radius rounded to one decimal place.
                    Assert.Equal(1900f, Vector3.Distance(player.Position, center), 1);
                    Assert.True(Vector3.Distance(expected, player.Position) < 1f, "expected " + expected + ", got " + player.Position);
                    // Its forward axis looks at the planet centre.
                    Assert.True(Vector3.Dot(player.RotationMatrix.Forward, Vector3.Normalize(center - player.Position)) > 0.9999f);
                };
                // Right after SetPlanetTarget the player sits on the +Z side at the orbit radius.
                onOrbit(center + new Vector3(0, 0, 1900));

                // Positive X to the player's right, negative Y up.
                player.RotateAngleX(30);
                // The turn is only requested here; UpdateMovement carries it out and clears the
                // flag.
                Assert.True(player.press_move);
                player.UpdateMovement(Frame());
                Assert.False(player.press_move);
                // Thirty degrees to the right from +Z at radius 1900 gives x = 1900·sin30 = 950
                // and z = 1900·cos30 ≈ 1645.45.
                onOrbit(center + new Vector3(950, 0, 1645.45f));
                player.RotateAngleX(-30);
                player.RotateAngleY(-30);
                player.UpdateMovement(Frame());
                // Undoing the yaw and pitching by -30 lifts the player by the same 950 instead,
                // since negative Y is up.
                onOrbit(center + new Vector3(0, 950, 1645.45f));
                // Turns are the player's own: to its right, over the planet on a great circle.
                player.RotateAngleX(90);
                player.UpdateMovement(Frame());
                // A quarter turn to its own right from 30 degrees up runs along a great circle and
                // ends on the equator at +X.
                onOrbit(center + new Vector3(1900, 0, 0));

                // With the motion blend the player follows in a few frames, on the orbit all along.
                player.MotionBlendAmount = 250f;
                player.RotateAngleX(-90);
                player.RotateAngleY(30);
                Vector3 start = player.Position;
                player.UpdateMovement(Frame());
                // With the blend the first frame covers only part of the turn, between 50 and 500
                // units, and the radius holds.
                Assert.InRange(Vector3.Distance(start, player.Position), 50f, 500f);
                Assert.Equal(1900f, Vector3.Distance(player.Position, center), 1);
                // After 200 frames the blend has settled, and the net turn has brought the player
                // back to its start.
                for (int i = 0; i < 200; i++) player.UpdateMovement(Frame());
                onOrbit(center + new Vector3(0, 0, 1900));
            }
        }

        [Fact]
        public void GunFiresAtItsFrequencyAndShotsThatMissHitNothing()
        {
            using (var h = new GameHarness())
            {
                ContentManager content;
                var player = NewPlayer(h, out content);
                player.SetPlanetTarget(Vector3.Zero, 1900f);
                player.SetFire(h.Game, content, h.Game.GraphicsDevice, "Shot_01", "Shot_02", "Shot_03", 24, null, null);

                // Fire held for one second, as HandleInput and UpdatePlayer do it each frame:
                // the normal gun (120 ms) and the power-up gun (20 ms), the first shot at once.
                foreach (var (frequency, expected) in new[] { (120.0, 9), (20.0, 50) })
                {
                    // Sixty frames make one second: at 120 ms shots leave at 0, 120 … 960 ms,
                    // which is 9; at 20 ms that is 1000 / 20 = 50.
                    player.FireSetUp(eFireType.PowerGun, frequency, 90, 0.2f, 0f, 0.01f, 0f, 5);
                    int launched = 0;
                    for (int i = 0; i < 60; i++)
                    {
                        var before = ActiveShots(player);
                        player.FireShot();
                        // Except leaves only the shots that became active on this frame's
                        // FireShot.
                        launched += ActiveShots(player).Except(before).Count();
                        player.UpdateFire(Frame());
                    }
                    // Resets the gun so the second run starts from a first shot at once.
                    player.FireReset();
                    Assert.Equal(expected, launched);
                }

                // A target off the line of fire: no hit, no shot handed back, none spent.
                var target = new BaseModel(h.Game, content, "Satellite_Target_01", null, null, null);
                // Shots fly from the +Z orbit towards the centre, so a target high on +Y lies off
                // their line.
                target.Position = new Vector3(0, 1000, 0);
                // Non-null to start, so the Null assert shows a miss writes null into it.
                BaseModel collide = new BaseModel();
                int flying = ActiveShots(player).Length;
                Assert.False(player.FireCollisionTest(target, ref collide));
                Assert.Null(collide);
                Assert.Equal(flying, ActiveShots(player).Length);

                // On the line of fire: the shot that hits ends there and is handed back.
                target.Position = ActiveShots(player)[0].Position;
                Assert.True(player.FireCollisionTest(target, ref collide));
                Assert.False(collide.Active);
                Assert.Equal(flying - 1, ActiveShots(player).Length);

                // Shots that reach the planet centre end there.
                for (int i = 0; i < 30; i++) player.UpdateFire(Frame());
                Assert.Empty(ActiveShots(player));
            }
        }

        [Fact]
        public void LivesAndContinuesAreCounted()
        {
            using (var h = new GameHarness())
            {
                GameplayScreen gs;
                var player = Play(h, out gs);
                Assert.Equal(3, player.Life);
                Assert.Equal(3, player.Continue);

                // Each hit resets the state to Play inside Hit, so three hits take all three
                // lives.
                Hit(gs, player);
                Hit(gs, player);
                Hit(gs, player);
                // The death that spends the last life leaves 0 and play goes on.
                Assert.Equal(0, player.Life);
                Assert.Equal("Play", GetEnum(gs, "GameState"));
                // A score set here shows that taking a continue sets the score back to 0.
                player.Score = 1200;

                Hit(gs, player);
                Assert.Equal("Continue", GetEnum(gs, "GameState"));
                // E takes the continue: lives back to 3, one continue spent, and the player
                // returns invulnerable.
                h.Press(Keys.E);
                Assert.Equal("Play", GetEnum(gs, "GameState"));
                Assert.Equal(3, player.Life);
                Assert.Equal(2, player.Continue);
                Assert.Equal(0, player.Score);
                Assert.Equal(ePlayerState.Invulnerability, player.State);

                // No continue left: game over.
                player.Continue = 0;
                // With neither continues nor lives, the next hit ends the game.
                player.Life = 0;
                Hit(gs, player);
                Assert.Equal("GameOver", GetEnum(gs, "GameState"));

                // Lives show with two digits.
                player.Life = 150;
                // Values are clamped into 0 to 99: 150 reads back as 99 and -1 as 0.
                Assert.Equal(99, player.Life);
                player.Life = -1;
                Assert.Equal(0, player.Life);
            }
        }

        [Fact]
        public void ChangeFlagsLastOneFrame()
        {
            using (var h = new GameHarness())
            {
                GameplayScreen gs;
                var player = Play(h, out gs);
                Func<string, int> shown = text => GameHarness.Get<System.Collections.Generic.List<Message>>(gs, "listMessage")
                                                             .Count(m => m.active && GameHarness.Get<string>(m, "text") == text);
                Func<bool[]> flags = () => new[] { player.changedLives, player.changedBombs, player.changedMultiplier, player.changedPowerup };

                player.Life = player.Life + 1;
                player.Bomb = 2;
                // Bomb goes 2 and then 3, so the last set is a rise and raises the bomb flag.
                player.Bomb = 3;
                player.Multiplier = 2;
                player.WeaponPowerup = true;
                Assert.Equal(new[] { true, true, true, true }, flags());

                // One frame clears all four flags and posts each notice once.
                h.Step();
                Assert.Equal(new[] { false, false, false, false }, flags());
                Assert.Equal(1, shown("+ 1UP"));
                Assert.Equal(1, shown("+ 1 GIGA BOMB"));
                Assert.Equal(1, shown("POWER-UP"));
                Assert.True(GameHarness.Get<GameplayScreen.InterfaceFeedback>(gs, "interfaceNotifyLives").active);
                Assert.True(GameHarness.Get<GameplayScreen.InterfaceFeedback>(gs, "interfaceNotifyMultiplier").active);

                // A second frame posts no notice again, since the flags are already cleared.
                h.Step();
                Assert.Equal(1, shown("+ 1UP"));
                Assert.Equal(1, shown("+ 1 GIGA BOMB"));
                Assert.Equal(1, shown("POWER-UP"));

                // Losses, refills and the same value raise nothing.
                player.Life = 2;
                player.Life = 5;
                player.Bomb = 3;
                player.Multiplier = 1;
                player.WeaponPowerup = true;
                // The flags are read with no frame in between, so false here comes from the
                // setters themselves and not from a step clearing them.
                Assert.Equal(new[] { false, false, false, false }, flags());
            }
        }
    }
}
