/*
 * Checks the pieces the game world is built from, either standalone or inside a loaded
 * GameplayScreen. These are BaseModel mesh transforms and bounding spheres, Collisions,
 * ParticleSystem lifetimes, BloomComponent's dynamic ramp, Message timing and the orbit Camera.
 * Components are driven directly with GameTime values from Frame, so each Update or Draw advances
 * by exactly the given milliseconds. Pixel checks read the back buffer or a render target, so the
 * harness must draw (h.DrawAll) before reading.
 */
using System;
using System.Linq;
using System.Reflection;
using BloomPostprocess;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace AvatarOrbitroid.Tests
{
    /// <summary>
    /// The world the game is built of: the loading of GameplayScreen, models and their bounding
    /// spheres, collisions, particles, bloom, messages and the camera.
    /// </summary>
    public class WorldTests
    {
        /// <summary>
        /// TotalGameTime is zero. Only ElapsedGameTime carries the step, one harness frame by
        /// default.
        /// </summary>
        static GameTime Frame(double ms = GameHarness.FrameMs)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms));
        }

        /// <summary>
        /// Compares by Euclidean distance and reports both vectors on failure.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.5f)
        {
            Assert.True(Vector3.Distance(expected, actual) <= tolerance, "expected " + expected + ", got " + actual);
        }

        static ContentManager Content(GameHarness h)
        {
            // A separate content manager over the game's services, so assets load without a
            // gameplay screen.
            return new ContentManager(h.Game.Services, "Content");
        }

        [Fact]
        public void LoadingBuildsTheSceneAndTheFirstFramesDraw()
        {
            using (var h = new GameHarness())
            {
                var gs = h.ToGameplay();
                // Loading ends with its step counter at 79.
                Assert.Equal(79, GameHarness.Get<int>(gs, "loadingContentStep"));

                var player = GameHarness.Get<Chacacter>(gs, "Player");
                Assert.Equal(new[] { "Jetboy", "Jetboy_huge" },
                             GameHarness.Get<BaseModel[]>(player, "models").Select(m => m.GetAssetName()));
                Assert.Same(player, GameHarness.Get<Camera>(gs, "Camera").TargetObject);

                var bloom = GameHarness.Get<BloomComponent>(gs, "bloom");
                Assert.Contains(bloom, h.Game.Components);

                // Finds every private ParticleSystem field by reflection and expects 19. A
                // DrawOrder of -100 makes XNA draw them before components with higher orders.
                var particles = typeof(GameplayScreen).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Where(f => f.FieldType == typeof(ParticleSystem)).Select(f => (ParticleSystem)f.GetValue(gs)).ToList();
                Assert.Equal(19, particles.Count);
                Assert.All(particles, p => { Assert.Contains(p, h.Game.Components); Assert.Equal(-100, p.DrawOrder); });

                foreach (string name in new[] { "JetboyHugeBalls", "JetboyHugeLight", "JetboyCollisionAlert", "JetboyBomb", "JetboyJet", "JetboyHugeJet" })
                    Assert.NotNull(GameHarness.Get<BaseModel>(gs, name).GetModel());

                // The first six satellites use the killer model and the other six the target
                // model, each with a bonus.
                var satellites = GameHarness.Get<Array>(gs, "satelliteData");
                Assert.Equal(12, satellites.Length);
                for (int i = 0; i < satellites.Length; i++)
                {
                    object data = satellites.GetValue(i);
                    Assert.Equal(i < 6 ? "Satellite_Killer_01" : "Satellite_Target_01", GameHarness.Get<BaseModel>(data, "baseModel").GetAssetName());
                    Assert.NotNull(GameHarness.Get<Bonus>(data, "bonus"));
                }
                Assert.NotNull(GameHarness.Get<Bonus>(gs, "bonusUfoPerfect"));
                Assert.NotNull(GameHarness.Get<Bonus>(gs, "bonusUfoPowerUp"));
                // Each bonus pool must have its full size with no empty slot.
                foreach (var (name, count) in new[] { ("bonusUfoMina", 16), ("bonusSkud", 8), ("bonusRubble", 24), ("coreBonus", 64) })
                {
                    var bonuses = GameHarness.Get<Bonus[]>(gs, name);
                    Assert.Equal(count, bonuses.Length);
                    Assert.DoesNotContain(null, bonuses);
                }

                // LevelSetup made the planetoid the player orbits, its plates destructible.
                var planetoide = GameHarness.Get<BaseModel>(gs, "Planetoide");
                Assert.Equal(24, planetoide.Meshes.Count(m => m.Name.StartsWith("Zolla_")));
                // Precision 1 rounds to one decimal, so the orbit radius must be 1900 within about
                // 0.05.
                Assert.Equal(1900f, Vector3.Distance(player.Position, planetoide.Position), 1);

                // The first frames with everything drawn: an explosion on the player, then the
                // bloom flash. The back buffer is read where the scene is drawn whatever the
                // window's size (the lower left two thirds).
                var device = h.Game.GraphicsDevice;
                int width = device.PresentationParameters.BackBufferWidth, height = device.PresentationParameters.BackBufferHeight;
                var pixels = new Color[width * height];
                // Reads the whole back buffer on each call and averages the red channel over a
                // size by size square at (x0, y0), indexed row by row as y * width + x. At 720
                // high, the lower-left square spans rows 480 to 719 and columns 0 to 239.
                Func<int, int, int, double> red = (x0, y0, size) =>
                {
                    device.GetBackBufferData(pixels);
                    return Enumerable.Range(y0, size).SelectMany(y => Enumerable.Range(x0, size).Select(x => (double)pixels[y * width + x].R)).Average();
                };
                var camera = GameHarness.Get<Camera>(gs, "Camera");
                h.DrawAll = true;
                h.Step();
                // Projects the player to screen pixels with an identity world. The 20-pixel square
                // centred on it must lie on screen or the index goes out of range.
                Vector3 spot = device.Viewport.Project(player.Position, camera.GetProjection(), camera.GetView(), Matrix.Identity);
                int px = (int)spot.X - 10, py = (int)spot.Y - 10;
                // Baselines taken before any effect is added.
                double scene = red(px, py, 20), lowerLeft = red(0, height * 2 / 3, height / 3);

                var explosion = GameHarness.Get<ParticleSystem>(gs, "particlesExplosionMed");
                for (int i = 0; i < 20; i++)
                    explosion.AddParticle(player.Position, Vector3.Zero, player.RotationMatrix);
                // Ten frames is about 167 ms, under the minimum particle life of 0.6 s, so all 20
                // particles remain.
                h.Step(10);
                Assert.Equal(20, GameHarness.Get<int>(explosion, "count"));
                // The red average must rise by more than 100 out of 255.
                Assert.True(red(px, py, 20) > scene + 100, "the explosion is not drawn");

                // The same ramp as DynamicBloomRampsUpHoldsAndEndsAtZero, started with a forced
                // restart.
                bloom.StartDynamic(8, 0.006f, 0f, 0.003f, true);
                h.Step(10);
                // Near its peak the flash adds about 70% white.
                Assert.True(red(0, height * 2 / 3, height / 3) > lowerLeft + 100, "the bloom flash is not drawn");
            }
        }

        [Fact]
        public void ModelMovesItsMeshesAndBoundingSpheres()
        {
            using (var h = new GameHarness())
            {
                // The null arguments are accepted for a bare model used only for geometry.
                var balls = new BaseModel(h.Game, Content(h), "Jetboy_huge_balls", null, null, null);
                Assert.Equal(new[] { "Ball_01", "Ball_02", "Ball_03", "Ball_04" }, balls.Meshes.Select(m => m.Name));
                Assert.All(balls.Meshes, m => Assert.True(m.Active && m.Visible && m.Alpha == 1f && m.Scale == 1f && m.Position == Vector3.Zero));

                BoundingSphere mesh0 = balls.GetBoundingSphere(0), whole0 = balls.GetBoundingSphere();
                // Before any transform, mesh 0's sphere is centred near x = 120.
                Near(new Vector3(120, 0, 0), mesh0.Center, 2f);

                balls.Position = new Vector3(1000, 50, 0);
                balls.RotationMatrix = Matrix.CreateRotationY(MathHelper.PiOver2);
                balls.Scale = 2f;
                // XNA multiplies row vectors, so this scales, then rotates, then translates.
                Matrix world = Matrix.CreateScale(2f) * balls.RotationMatrix * Matrix.CreateTranslation(balls.Position);
                BoundingSphere mesh = balls.GetBoundingSphere(0), whole = balls.GetBoundingSphere();
                Near(Vector3.Transform(mesh0.Center, world), mesh.Center);
                // Worked: (120, 0, 0) scaled by 2 is (240, 0, 0). A quarter turn about Y maps +X
                // to -Z, giving (0, 0, -240). Adding (1000, 50, 0) gives (1000, 50, -240).
                Near(new Vector3(1000, 50, -240), mesh.Center, 4f);
                // Radii scale linearly with Scale.
                Assert.Equal(2f * mesh0.Radius, mesh.Radius, 2);
                Near(Vector3.Transform(whole0.Center, world), whole.Center);
                Assert.Equal(2f * whole0.Radius, whole.Radius, 2);
                // The adjustment multiplies the scaled radius: 2 × 1.5 = 3, for the whole model
                // and for each mesh.
                balls.BoundingSphereRadiusAdjust = 1.5f;
                Assert.Equal(3f * whole0.Radius, balls.GetBoundingSphere().Radius, 2);
                Assert.Equal(3f * mesh0.Radius, balls.GetBoundingSphere(0).Radius, 2);

                // A mesh set moving (a broken plate) leaves the model by its velocity per Update.
                BoundingSphere mesh1 = balls.GetBoundingSphere(1);
                // Velocity is applied once per Update: two updates at 5 give 10. Mesh 0 is
                // unaffected.
                balls.SetMeshVelocity(1, new Vector3(0, 5, 0));
                balls.Update();
                balls.Update();
                Assert.Equal(new Vector3(0, 10, 0), balls.Meshes[1].Position);
                Near(mesh1.Center + new Vector3(0, 10, 0), balls.GetBoundingSphere(1).Center, 0.01f);
                Near(mesh.Center, balls.GetBoundingSphere(0).Center, 0.01f);
            }
        }

        [Fact]
        public void CollisionsTouchMeshByMesh()
        {
            using (var h = new GameHarness())
            {
                var content = Content(h);
                var balls = new BaseModel(h.Game, content, "Jetboy_huge_balls", null, null, null);
                var shot = new BaseModel(h.Game, content, "Shot_01", null, null, null) { Scale = 0.2f }; // as fired
                var collisions = new Collisions();

                // Centring the shot on mesh 2's sphere should flag mesh 2 only.
                shot.Position = balls.GetBoundingSphere(2).Center;
                Assert.True(collisions.Check_BS_BS(shot, balls));
                Assert.Equal(new[] { false, false, true, false }, balls.CollisionData.MeshCollide);
                Assert.Equal(new[] { true }, shot.CollisionData.MeshCollide);
                // The shot records which of the other model's meshes it hit.
                Assert.Equal(2, shot.CollisionData.LastobjCollideMeshIndex[0]);
                Assert.Same(shot, balls.CollisionData.LastobjCollide);
                Assert.True(balls.CollisionData.bCollisionDetected);

                // Inside the whole sphere, in the middle of the ring of balls: no mesh is touched.
                shot.Position = balls.Position;
                Assert.True(collisions.Intersect_BS_BS(balls, shot.GetBoundingSphere()));
                Assert.False(collisions.Check_BS_BS(shot, balls));
                Assert.DoesNotContain(true, balls.CollisionData.MeshCollide);
                // A miss clears the flags left by the earlier hit, so every check starts from a
                // clean state.
                Assert.False(balls.CollisionData.bCollisionDetected);

                shot.Position = new Vector3(5000, 0, 0);
                Assert.False(collisions.Check_BS_BS(shot, balls));

                // An inactive mesh is left out.
                shot.Position = balls.GetBoundingSphere(2).Center;
                balls.SetMeshActive(2, false);
                Assert.False(collisions.Check_BS_BS(shot, balls));
                balls.SetMeshActive(2, true);

                // CollisionType.None never collides, on either side.
                balls.CollisionType = CollisionType.None;
                Assert.False(collisions.Check_BS_BS(shot, balls));
                Assert.False(collisions.Check_BS_BS(balls, shot));
                Assert.False(collisions.Intersect_BS_BS(balls, shot.GetBoundingSphere()));
                balls.CollisionType = CollisionType.BoundingSphere;
                shot.CollisionType = CollisionType.None;
                Assert.False(collisions.Check_BS_BS(shot, balls));
                Assert.DoesNotContain(true, balls.CollisionData.MeshCollide);
            }
        }

        [Fact]
        public void ParticlesAgeAndGoAfterTheirDuration()
        {
            using (var h = new GameHarness())
            {
                // Duration 1.2 s, randomness 0.5: every particle lives 0.6 to 1.2 s; 300 at most.
                var particles = new ParticleSystem(h.Game, Content(h), "ParticleEffects/Particles_Explosion_Med");
                for (int i = 0; i < 5; i++)
                    particles.AddParticle(Vector3.Zero, Vector3.Zero, Matrix.Identity);
                Assert.Equal(5, GameHarness.Get<int>(particles, "count"));

                // At 550 ms all five are alive, since the shortest life is 600 ms.
                particles.Update(Frame(550));
                Assert.Equal(5, GameHarness.Get<int>(particles, "count"));
                // At 1210 ms total, past the 1.2 s maximum, all are gone.
                particles.Update(Frame(660));
                Assert.Equal(0, GameHarness.Get<int>(particles, "count"));

                // The extra ten beyond the cap of 300 are dropped.
                for (int i = 0; i < 310; i++)
                    particles.AddParticle(Vector3.Zero, Vector3.One, Matrix.Identity);
                Assert.Equal(300, GameHarness.Get<int>(particles, "count"));
            }
        }

        [Fact]
        public void DynamicBloomRampsUpHoldsAndEndsAtZero()
        {
            using (var h = new GameHarness())
            {
                var bloom = new BloomComponent(h.Game);
                // State 0 means no ramp is running.
                Assert.Equal(0, bloom.dynamicState);

                // The giga bomb's ramp: up in 1/0.006 ms, no hold, down in 1/0.003 ms (~30 frames).
                bloom.StartDynamic(8, 0.006f, 0f, 0.003f, true);
                var states = new System.Collections.Generic.List<int> { bloom.dynamicState };
                int frames = 0;
                // The loop records each state change and stops at 0, or after 100 frames as a
                // guard.
                while (bloom.dynamicState != 0 && frames < 100)
                {
                    bloom.Update(Frame());
                    frames++;
                    if (states.Last() != bloom.dynamicState) states.Add(bloom.dynamicState);
                    // A count of 3 means the ramp has just entered state 3, the ramp down.
                    if (bloom.dynamicState == 3 && states.Count == 3)
                    {
                        // A ramp running is not started over unless asked.
                        bloom.StartDynamic(8, 0.006f, 0f, 0.003f, false);
                        Assert.Equal(3, bloom.dynamicState);
                    }
                }
                Assert.Equal(new[] { 1, 2, 3, 0 }, states);
                // Worked: up takes about 167 ms (10 frames) and down about 333 ms (20 frames), so
                // roughly 30 frames in all.
                Assert.InRange(frames, 29, 33);

                // Starting from idle without force still starts the ramp. After 15 frames (10 up,
                // then 5 down) it is in state 3, and a forced start resets it to 1.
                bloom.StartDynamic(8, 0.006f, 0f, 0.003f, false);
                for (int i = 0; i < 15; i++) bloom.Update(Frame());
                Assert.Equal(3, bloom.dynamicState);
                bloom.StartDynamic(8, 0.006f, 0f, 0.003f, true);
                Assert.Equal(1, bloom.dynamicState);
            }
        }

        [Fact]
        public void MessageBlinksAndExpires()
        {
            using (var h = new GameHarness())
            {
                GraphicsDevice device = h.Game.GraphicsDevice;
                SpriteFont font = Content(h).Load<SpriteFont>("Fonts/Digitall");
                var batch = new SpriteBatch(device);
                // A small 320 by 180 target is enough to count the text's pixels.
                var target = new RenderTarget2D(device, 320, 180);
                var pixels = new Color[320 * 180];

                // Lit pixels after one Draw that advances the message's clock by ms.
                Func<Message, double, int> draw = (message, ms) =>
                {
                    device.SetRenderTarget(target);
                    device.Clear(Color.Black);
                    message.Draw(batch, Matrix.Identity, Matrix.Identity, Frame(ms));
                    device.SetRenderTarget(null);
                    target.GetData(pixels);
                    // A pixel counts as lit when its red is above 128 on black.
                    return pixels.Count(c => c.R > 128);
                };

                // "GET READY!": 1 s, shown and hidden in turn every 300 ms.
                var blinking = new Message(device, "GET READY!", 1000, 300, font, Vector2.Zero, Matrix.Identity);
                Assert.True(draw(blinking, 16) > 0);
                Assert.Equal(0, draw(blinking, 300));
                Assert.True(draw(blinking, 300) > 0);
                Assert.True(blinking.active);
                Assert.Equal(0, draw(blinking, 400));
                Assert.False(blinking.active);

                // Without a blink period the text stays on: shown at 16 and 316 ms, gone at 516
                // ms, past 500.
                var steady = new Message(device, "LEVEL 01", 500, font, Vector2.Zero, Matrix.Identity);
                Assert.True(draw(steady, 16) > 0);
                Assert.True(draw(steady, 300) > 0);
                Assert.Equal(0, draw(steady, 200));
                Assert.False(steady.active);
            }
        }

        [Fact]
        public void OrbitCameraFollowsItsTargetFromBehind()
        {
            // The camera needs only a viewport, so no harness is created.
            var camera = new Camera(new Viewport(0, 0, 1280, 720));
            camera.Add("Cam1", new Vector3(0.0f, 2000.0f, -4500.0f), new Vector3(0, 0, 1), MathHelper.PiOver4, 1f, 100000.0f);
            camera.Type = CameraType.Orbit;
            // A bare BaseModel serves only as a position to follow.
            var target = new BaseModel { Position = new Vector3(100, -200, 1900) };
            camera.TargetObject = target;
            camera.RotationMatrix = Matrix.CreateRotationX(-0.1f) * Matrix.CreateRotationY(0.3f);
            camera.OrbitDistance = 3800;

            for (int i = 0; i < 2; i++)
            {
                camera.Update(Frame());
                // After each Update, the camera sits 3800 units behind the target along the
                // rotation's Backward axis.
                Near(target.Position + camera.RotationMatrix.Backward * 3800, camera.Position, 0.05f);
                Matrix view = camera.GetView();
                // In view space, the target is straight ahead at depth -3800, since XNA looks down
                // -Z.
                Near(new Vector3(0, 0, -3800), Vector3.Transform(target.Position, view), 0.5f);
                // The rotation's Up becomes the view's up, so camera roll follows RotationMatrix.
                Near(Vector3.Up, Vector3.TransformNormal(camera.RotationMatrix.Up, view), 0.001f);
                // The second pass moves the target to check that the camera follows it.
                target.Position = new Vector3(-1900, 0, 0);
            }
        }
    }
}
