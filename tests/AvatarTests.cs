using System;
using System.Collections.Generic;
using System.Linq;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace AvatarOrbitroid.Tests
{
    public class AvatarTests
    {
        // Steer.xml: BackLower (bone 1) leans 12 degrees, BackUpper (bone 5) 8 degrees, about Z:
        // left up to 236.25 ms, upright from 248.75 to 251.25 ms, right from 263.75 ms.
        const float Lower = 0.207912f, Upper = 0.139173f;

        /// <summary>The lean of bones 1 and 5 (M12 of their roll); every other bone at rest.</summary>
        static void AssertLean(IList<Matrix> bones, float lower, float upper)
        {
            Assert.Equal(AvatarRenderer.BoneCount, bones.Count);
            Assert.Equal(lower, bones[1].M12, 5);
            Assert.Equal(upper, bones[5].M12, 5);
            Assert.Equal((float)Math.Sqrt(1 - lower * lower), bones[1].M11, 5);
            for (int i = 0; i < bones.Count; i++)
                if (i != 1 && i != 5)
                    Assert.Equal(Matrix.Identity, bones[i]);
        }

        [Fact]
        public void SteerClipLeansAsItsKeyframesSayAndStopsOrLoopsAtItsEnd()
        {
            using (var h = new GameHarness())
            {
                var data = h.Game.Content.Load<CustomAvatarAnimationData>("Models/Steer");
                Assert.Equal("Steer", data.Name);
                Assert.Equal(TimeSpan.FromMilliseconds(500), data.Length);
                var player = new CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);

                // The steering positions, counted back from the end: left, centre, right.
                player.CurrentPosition = TimeSpan.FromMilliseconds(-265);
                AssertLean(player.BoneTransforms, -Lower, -Upper);
                player.CurrentPosition = TimeSpan.FromMilliseconds(-250);
                AssertLean(player.BoneTransforms, 0, 0);
                player.CurrentPosition = TimeSpan.FromMilliseconds(-235);
                AssertLean(player.BoneTransforms, Lower, Upper);

                // Not looping: stops at the end, in the last pose.
                player.CurrentPosition = TimeSpan.FromMilliseconds(480);
                player.Update(TimeSpan.FromMilliseconds(40), false);
                Assert.Equal(data.Length, player.CurrentPosition);
                AssertLean(player.BoneTransforms, Lower, Upper);

                // Looping: wraps to the start, in the first pose.
                player.CurrentPosition = TimeSpan.FromMilliseconds(480);
                player.Update(TimeSpan.FromMilliseconds(40), true);
                Assert.Equal(TimeSpan.FromMilliseconds(20), player.CurrentPosition);
                AssertLean(player.BoneTransforms, -Lower, -Upper);
            }
        }

        [Fact]
        public void RandomAvatarAfterThreeSecondsLeansWithTheSteering()
        {
            using (var h = new GameHarness())
            {
                GameplayScreen gs = h.ToGameplay();

                // Nobody is signed in: a random avatar once the game time passes 3 s.
                GameHarness.Set(gs, "avatarRenderer", null);
                GameHarness.Set(h, "total", TimeSpan.FromSeconds(2.5));
                h.Step(25);
                Assert.Null(GameHarness.Get<AvatarRenderer>(gs, "avatarRenderer"));
                h.StepUntil(() => GameHarness.Get<AvatarRenderer>(gs, "avatarRenderer") != null, 10, "random avatar");
                AvatarRenderer renderer = GameHarness.Get<AvatarRenderer>(gs, "avatarRenderer");
                Assert.True(renderer.AvatarDescription.IsValid);

                // Still blinking in (invulnerable, so not killed): the steering position (which
                // HandleInput eases back to -250 ms) poses the bones the renderer draws.
                Chacacter player = GameHarness.Get<Chacacter>(gs, "Player");
                Func<float, Matrix[]> drawnAt = steer =>
                {
                    for (int i = 0; i < 30 && (i == 0 || player.alpha <= 0); i++)
                    {
                        GameHarness.Set(gs, "steer_from_milliseconds", steer);
                        h.Step();
                    }
                    Assert.True(player.alpha > 0, "avatar drawn");
                    return renderer.BoneTransforms.ToArray();
                };
                AssertLean(drawnAt(-265f), -Lower, -Upper);
                h.Step(60);
                AssertLean(renderer.BoneTransforms, 0, 0);
                AssertLean(drawnAt(-235f), Lower, Upper);
            }
        }
    }
}
