/*
 * Tests GameplayScreen.InterfaceFeedback alone, with no game running: each test calls Start, then
 * feeds Update frames of fixed length and checks the pulse count, the scale it ends on and how a
 * second Start behaves.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace AvatarOrbitroid.Tests
{
    public class InterfaceFeedbackTests
    {
        /// <summary>
        /// Only the elapsed time is set; the total time stays zero.
        /// </summary>
        static GameTime Frame(double ms)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms));
        }

        [Fact]
        public void PulsesFourTimesThenStops()
        {
            var feedback = new GameplayScreen.InterfaceFeedback();
            feedback.Start(2.0f);

            int frames = 0;
            // The 1000-frame bound keeps a feedback that never ends from hanging the test.
            while (feedback.active && frames < 1000)
            {
                feedback.Update(Frame(16));
                frames++;
            }

            Assert.False(feedback.active);
            Assert.Equal(4, feedback.counter);
            Assert.Equal(1.0f, feedback.scaleAdd);
            // 11 growing frames and one reset frame per pulse: about 667 ms at 60 fps.
            Assert.Equal(48, frames);
        }

        [Fact]
        public void StartWhileRunningKeepsThePulse()
        {
            var feedback = new GameplayScreen.InterfaceFeedback();
            feedback.Start(2.0f);
            feedback.Update(Frame(100));
            // A second Start while active keeps scaleAdd at its grown 1.6, and two more frames
            // finish that pulse, so the counter reaches 1.
            feedback.Start(5.0f);

            Assert.Equal(1.6f, feedback.scaleAdd, 3);
            feedback.Update(Frame(100));
            feedback.Update(Frame(1));
            Assert.Equal(1, feedback.counter);
        }
    }
}
