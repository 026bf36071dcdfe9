using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarOrbitroid.Tests
{
    /// <summary>
    /// UFO flocks as LevelSetup plans them, their fire and mines, bonuses
    /// and the combo, falling objects and the giga bomb, through a started GameplayScreen.
    /// </summary>
    public class EnemyTests
    {
        static T Get<T>(object o, string field) { return GameHarness.Get<T>(o, field); }

        /// <summary>Starts a game, quiet, and steps until the intro is over and fire is allowed.</summary>
        static GameplayScreen Play(GameHarness h)
        {
            GameplayScreen gs = h.ToGameplay();
            GameHarness.Quiet(gs);
            h.StepUntil(() => Get<object>(gs, "GameState").ToString() == "Play", 300, "play");
            return gs;
        }

        static Ufos[] Flocks(GameplayScreen gs) { return Get<Ufos[]>(gs, "UfosFlockEnemy"); }
        static Chacacter Player(GameplayScreen gs) { return Get<Chacacter>(gs, "Player"); }

        /// <summary>The flock's shots in flight.</summary>
        static List<BaseModel> Shots(Ufos flock)
        {
            return Get<Array>(flock, "shots").Cast<object>().Select(s => Get<BaseModel>(s, "model")).Where(m => m.Active).ToList();
        }

        /// <summary>Brings a waiting flock on stage at the next update.</summary>
        static void ComeNow(Ufos flock) { GameHarness.Set(flock, "timerState", TimeSpan.Zero); }

        [Fact]
        public void LevelOneFlocksComeAsPlannedAndFireAtThePlayer()
        {
            using (var h = new GameHarness())
            {
                GameplayScreen gs = h.ToGameplay();
                Ufos[] f = Flocks(gs);
                Chacacter player = Player(gs);

                // Level 1: flock 1 at once, flocks 2..6 after 20..80 s, 7..10 never; no falling
                // object even when the launch timer and roll come up.
                h.StepUntil(() => f[1].Active(), 10, "flock 1 on stage");
                for (int i = 2; i <= 10; i++) Assert.False(f[i].Active(), "flock " + i);
                Assert.All(new[] { 2, 3, 4, 5, 6 }, i => Assert.True(f[i].start));
                Assert.All(new[] { 7, 8, 9, 10 }, i => Assert.False(f[i].start));
                Assert.InRange(Get<TimeSpan>(f[2], "timerState").TotalMilliseconds, 19000, 20000);
                Assert.InRange(Get<TimeSpan>(f[6], "timerState").TotalMilliseconds, 79000, 80000);
                GameHarness.Set(gs, "fallObjectTimer_ms", TimeSpan.Zero);
                GameHarness.Set(gs, "fallObjectRnd", new Random(WinningSeed(3000 + 500 * 1)));

                // Linear fire: each shot flies straight at the player (the flock held between it
                // and the planetoid, so that its shots reach it, wherever the game flew it).
                GameHarness.Freeze(f[1], player.Position);
                h.StepUntil(() => Shots(f[1]).Count > 0, 120, "flock 1 fires");
                BaseModel shot = Shots(f[1])[0];
                Vector3 aim = Vector3.Normalize(player.Position - shot.Position);
                Assert.True(Vector3.Dot(Vector3.Normalize(shot.Velocity), aim) > 0.999f, "aimed at the player");
                float before = Vector3.Distance(shot.Position, player.Position);
                h.Step(5);
                Assert.True(Vector3.Distance(shot.Position, player.Position) < before - 30f, "closing in");
                Assert.DoesNotContain(Get<FallObject[]>(gs, "FallObject"), o => o.active);

                // Flock 4 fires radial rings: shots leave in every direction, not at the player.
                Assert.Equal(eFireEnemyType.Radial, f[4].FireType);
                ComeNow(f[4]);
                h.StepUntil(() => Shots(f[4]).Count >= 8, 30, "flock 4 fires rings");
                Vector3 first = Vector3.Normalize(Shots(f[4])[0].Velocity);
                Assert.Contains(Shots(f[4]), s => Vector3.Dot(first, Vector3.Normalize(s.Velocity)) < -0.5f);

                // A shot that reaches the player costs a life, then the blinking respawn.
                int lives = player.Life;
                h.StepUntil(() => player.State == ePlayerState.KilledPause, 400, "player hit");
                Assert.Equal(lives - 1, player.Life);
                h.StepUntil(() => player.State == ePlayerState.Invulnerability, 240, "respawn");
            }
        }

        /// <summary>A seed whose first roll launches a falling object (UpdateFallObjects).</summary>
        static int WinningSeed(int rndFactor)
        {
            int seed = 0;
            while (new Random(seed).Next(1, 30000) <= 30000 - rndFactor) seed++;
            return seed;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AShotDownFlockScoresAndOnlyAPerfectOneFillsTheCombo(bool perfect)
        {
            using (var h = new GameHarness())
            {
                GameplayScreen gs = Play(h);
                Ufos flock = Flocks(gs)[1];
                Chacacter player = Player(gs);
                GameHarness.Freeze(flock, player.Position, 800f);
                player.comboCounter = 9;
                player.Multiplier = 2;
                int score = player.Score;
                int waves = Get<GameplayScreen.LevelParameters>(gs, "levelParameters").UfoWaves;
                int kills = perfect ? 8 : 7;

                h.Hold(Keys.Q);
                h.StepUntil(() => flock.UfoToKill() == 8 - kills, 300, "UFOs shot down");
                h.Release(Keys.Q);
                if (!perfect) flock.ufoData[7].energy = 1000; // shots still in flight don't kill it
                // Each kill: 10 x the flock's energy (10) x the multiplier (2); perfect: 1000 x 2.
                int killScore = kills * 200;
                if (!perfect)
                {
                    // The last UFO escapes: the flock leaves and it fades out.
                    GameHarness.Set(flock, "timerState", TimeSpan.Zero);
                    h.StepUntil(() => !flock.GetBaseModel(7).Active, 120, "last UFO escaped");
                    Assert.Equal(1, flock.UfoToKill());
                }

                Assert.Equal(killScore + (perfect ? 2000 : 0), player.Score - score);
                Assert.Equal(perfect ? 1 : 0, player.partialNumPerfect);
                Assert.Equal(perfect ? 10 : 9, player.comboCounter);
                Assert.Equal(perfect ? "Ready" : "Load", Get<object>(gs, "comboState").ToString());
                Assert.Equal(perfect ? waves - 1 : waves, Get<GameplayScreen.LevelParameters>(gs, "levelParameters").UfoWaves);
            }
        }

        [Fact]
        public void AMineBlowsUpByItsFuseOrWhenShot()
        {
            using (var h = new GameHarness())
            {
                GameplayScreen gs = Play(h);
                Ufos flock = Flocks(gs)[2];
                Chacacter player = Player(gs);
                Ufos.MineData[] mines = flock.mines.arrayMineData;
                flock.WeaponEquipmentMine = true;
                flock.SetMine(100, 60000, 0f);
                ComeNow(flock);
                h.StepUntil(() => mines.Count(m => m.mine.Active) >= 2, 60, "mines dropped");
                flock.SetMine(60000, 60000, 0f);

                // The fuse runs out: a deadly blast first, then only the explosion's timer.
                int a = Array.FindIndex(mines, m => m.mine.Active);
                mines[a].fuse = TimeSpan.Zero;
                h.Step();
                Assert.False(mines[a].mine.Active);
                Assert.True(mines[a].explosion.active);
                h.StepUntil(() => !mines[a].explosion.active, 30, "blast over");
                Assert.True(mines[a].explosion.timer > TimeSpan.Zero);
                h.StepUntil(() => mines[a].explosion.timer == TimeSpan.Zero, 30, "explosion over");

                // A mine in the line of fire, 700 from the player, is shot down: it scores 200 and
                // throws a bomb-charge bonus, and its blast is no threat to the shooter.
                int b = Array.FindIndex(mines, m => m.mine.Active);
                mines[b].mine.Position = player.Position * (1200f / 1900f);
                int score = player.Score;
                h.Hold(Keys.Q);
                h.StepUntil(() => !mines[b].mine.Active, 120, "mine shot down");
                h.Release(Keys.Q);
                Assert.Equal(200, player.Score - score);
                Assert.Contains(Get<Bonus[]>(gs, "bonusUfoMina"), x => x.Active);
                h.Step(20);
                Assert.Equal(ePlayerState.Play, player.State);
            }
        }

        [Fact]
        public void EveryBonusKindFliesToThePlayerAndChangesItsNumbers()
        {
            using (var h = new GameHarness())
            {
                GameplayScreen gs = Play(h);
                Chacacter p = Player(gs);
                Bonus bonus = Get<Bonus>(gs, "bonusUfoPerfect");
                p.Bomb = 1;
                p.Multiplier = 2;

                // kind: points, value, bomb charges, lives, multipliers, power-ups
                Action<int, int, int, int, int, int> start = (points, value, bombs, lives, mult, power) =>
                {
                    // 400 units under the player, thrown away from it: the magnet brings them back.
                    Vector3 down = -Vector3.Normalize(p.Position);
                    bonus.Start(p.Position + down * 400f, down, Matrix.Identity, 0.1f, 0.1f, points, value, bombs, lives, mult, power, p);
                    h.Step(20);
                    Assert.True(bonus.Active, "pieces still on their way");
                    h.StepUntil(() => !bonus.Active, 300, "pieces collected");
                };

                // Points: 50 x (value + 1) x the multiplier each; 9 bomb charges make no bomb yet.
                int score = p.Score;
                start(4, 1, 9, 0, 0, 0);
                Assert.Equal(4 * 50 * 2 * 2, p.Score - score);
                Assert.Equal(4 * 50 * 2 * 2, p.partialScoreBonus);
                Assert.Equal(new[] { 1, 9 }, new[] { p.Bomb, p.BombRecharger });
                start(0, 0, 1, 0, 0, 0);
                Assert.Equal(new[] { 2, 0 }, new[] { p.Bomb, p.BombRecharger });
                Assert.True(p.changedBombs);

                int life = p.Life;
                start(0, 0, 0, 1, 0, 0);
                Assert.Equal(life + 1, p.Life);
                Assert.True(p.changedLives);

                start(0, 0, 0, 0, 1, 0);
                Assert.Equal(3, p.Multiplier);
                Assert.True(p.changedMultiplier);

                start(0, 0, 0, 0, 0, 1);
                Assert.True(p.WeaponPowerup);
                Assert.True(p.changedPowerup);
            }
        }

        [Fact]
        public void LevelTwoDropsFallingObjectsThatCanBeShotOrKnockOffAPlate()
        {
            using (var h = new GameHarness())
            {
                GameplayScreen gs = Play(h);
                Chacacter player = Player(gs);
                typeof(GameplayScreen).GetMethod("StartLevel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(gs, new object[] { 2, eLevelPhase.Attack });
                GameHarness.Set(gs, "GameState", Enum.Parse(Get<object>(gs, "GameState").GetType(), "Play"));
                GameHarness.Quiet(gs);
                FallObject[] objects = Get<FallObject[]>(gs, "FallObject");

                // The launch timer and roll come up: an invader structure starts falling from far out.
                GameHarness.Set(gs, "fallObjectTimer_ms", TimeSpan.Zero);
                GameHarness.Set(gs, "fallObjectRnd", new Random(WinningSeed(3000 + 500 * 2)));
                h.Step();
                FallObject fall = objects.Single(o => o.active);
                Assert.Equal(eFallObjectType.StruttureUfoInvasor, fall.GetObjectType());
                Assert.InRange(fall.GetBaseModel().Position.Length(), 5900f, 6000.1f);

                // Shot down in the line of fire: 800 x the multiplier.
                BaseModel m = fall.GetBaseModel();
                m.Position = player.Position * (1500f / 1900f);
                m.Velocity = -Vector3.Normalize(m.Position) * 0.01f;
                int score = player.Score;
                h.Hold(Keys.Q);
                h.StepUntil(() => !fall.active, 60, "falling object shot down");
                h.Release(Keys.Q);
                Assert.Equal(800, player.Score - score);
                h.Step();
                Assert.True(fall.Killed);

                // Another falls straight onto the top of the planetoid, off the barrier's ring: it
                // knocks off the plate it lands on.
                GameHarness.Set(gs, "fallObjectTimer_ms", TimeSpan.Zero);
                GameHarness.Set(gs, "fallObjectRnd", new Random(WinningSeed(3000 + 500 * 2)));
                h.Step();
                fall = objects.Single(o => o.active);
                fall.GetBaseModel().Position = new Vector3(0f, 1500f, 0f);
                fall.GetBaseModel().Velocity = new Vector3(0f, -1f, 0f);
                BaseModel planetoide = Get<BaseModel>(gs, "Planetoide");
                int plates = Enumerable.Range(0, planetoide.Meshes.Length).Count(planetoide.GetMeshActive);
                int toKill = Get<GameplayScreen.PlanetoideData>(gs, "planetoideData").zolleToKill;
                h.StepUntil(() => !fall.active, 90, "falling object landed");
                Assert.Equal(toKill - 1, Get<GameplayScreen.PlanetoideData>(gs, "planetoideData").zolleToKill);
                Assert.Equal(plates - 1, Enumerable.Range(0, planetoide.Meshes.Length).Count(planetoide.GetMeshActive));
            }
        }

        [Fact]
        public void TheGigaBombClearsWhatItReaches()
        {
            using (var h = new GameHarness())
            {
                GameplayScreen gs = Play(h);
                Chacacter player = Player(gs);
                h.StepUntil(() => player.State == ePlayerState.Play, 120, "player in play");
                Vector3 p = player.Position;

                // Around the player: flock 1 (not firing), a target satellite, a falling object and
                // a mine.
                Ufos flock = Flocks(gs)[1];
                GameHarness.Freeze(flock, p, 1750f);
                Array sats = Get<Array>(gs, "satelliteData");
                object sat = sats.GetValue(6);
                GameHarness.Set(sat, "orbit", 1750f);
                GameHarness.Set(sat, "addVel", Vector2.Zero);
                BaseModel satellite = Get<BaseModel>(sat, "baseModel");
                satellite.Active = true;
                satellite._velocity = new Vector3(90f, 0f, 0f);
                sats.SetValue(sat, 6);
                FallObject fall = Get<FallObject[]>(gs, "FallObject")[0];
                fall.Start(0.01f, 0f);
                fall.GetBaseModel().Position = p * 0.85f + new Vector3(200f, 0f, 0f);
                fall.GetBaseModel().Velocity = -Vector3.Normalize(fall.GetBaseModel().Position) * 0.01f;
                Ufos.MineData[] mines = Flocks(gs)[3].mines.arrayMineData;
                Flocks(gs)[3].mines.Drop(p + new Vector3(0f, 300f, 0f), Matrix.Identity, 60000, 0f);
                h.Step(2);
                Assert.Equal(3, player.Bomb);

                int score = player.Score;
                h.Press(Keys.B);
                h.StepUntil(() => Get<BaseModel>(gs, "JetboyBomb").State >= 3, 60, "blast");
                Assert.Equal(2, player.Bomb);
                Assert.Equal(0, flock.UfoToKill());
                Assert.False(satellite.Active);
                Assert.False(fall.active);
                Assert.False(mines[0].mine.Active);
                // 8 UFOs x 100, the satellite 500, the falling object 800, the mine 200.
                Assert.Equal(800 + 500 + 800 + 200, player.Score - score);
                h.Step(20);
                Assert.Equal(ePlayerState.Play, player.State);

                // A boss whose part 2 has many meshes (the planetoid's plates) takes one hit for
                // one contact.
                var boss = new Boss(h.Game, h.Game.Content, h.Game.GraphicsDevice, new[] { null, null, "Planetoide" }, new[] { 0, 0, 100000 }, null, null);
                boss.Start();
                boss.GetBaseModelPart(2).Position = Get<BaseModel>(gs, "JetboyBomb").Position;
                boss.GetBaseModelPart(2).Update();
                Get<Boss[]>(gs, "boss")[0] = boss;
                var levelParameters = Get<GameplayScreen.LevelParameters>(gs, "levelParameters");
                levelParameters.bossIndex = 0;
                GameHarness.Set(gs, "levelParameters", levelParameters);
                typeof(GameplayScreen).GetMethod("JetboyBombCheckCollisionAndDestroy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                                      .Invoke(gs, null);
                Assert.Equal(100000 - player.FireHitPower * 50, Get<int[]>(boss, "partEnergy")[2]);
                levelParameters.bossIndex = -1;
                GameHarness.Set(gs, "levelParameters", levelParameters);

                // With no bomb left B plays the "unavailable" cue instead.
                h.StepUntil(() => !Get<BaseModel>(gs, "JetboyBomb").Active, 300, "bomb over");
                player.Bomb = 0;
                h.Press(Keys.B);
                Assert.False(Get<BaseModel>(gs, "JetboyBomb").Active);
                Assert.Equal("Jetboy_Bomb_Unavailable", Get<Cue[]>(gs, "cueSound")[13].Name);
            }
        }
    }
}
