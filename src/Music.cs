#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion


namespace AvatarOrbitroid
{
    /// <summary>
    /// A music object to manage the music.
    /// </summary>
    public class Music
    {
        #region Fields

        public Cue cue;

        /// <summary>
        /// Callers keep this in step with cue.Pause and cue.Resume; Play and Stop clear it.
        /// </summary>
        public bool paused;

        int fadeOutState;

        AudioCategory soundCategory;

        float volume;
        float fadeOutStep;

        public bool active;

        AudioObjects audioObjects;

        string nameMusicToPlayAsynchronous;
        bool musicToPlayAsynchronous;

        #endregion

        #region Initialization
        public Music(AudioObjects audio_objects)
        {
            cue = null;
            paused = false;
            fadeOutState = 0;
            volume = 1.0f;
            fadeOutStep = 0.00001f;
            active = true;

            musicToPlayAsynchronous = false;
            nameMusicToPlayAsynchronous = null;

            audioObjects = audio_objects;
            
            soundCategory = audioObjects.audioEngine.GetCategory("Music");
        }
        #endregion

        #region Music
        /// <summary>
        /// Fa partire una musica.
        /// </summary>
        public void Play(string name)
        {
            // A playing cue is never interrupted: Play returns without switching, and any pending
            // request stays set.
            if (cue != null)
            {
                if (cue.IsPlaying == true)
                {
                    return;
                }
            }

            musicToPlayAsynchronous = false;
            nameMusicToPlayAsynchronous = null;
            // A fade left running (the old cue ended by itself) would fade out the new music.
            fadeOutState = 0;

            // Resets the category volume so a finished fade does not leave the new music silent.
            volume = 1.0f;
            soundCategory.SetVolume(volume);

            cue = audioObjects.soundBank.GetCue(name);
            paused = false;
            cue.Play();
        }

        /// <summary>
        /// Stop a music.
        /// </summary>
        public void Stop()
        {
            paused = false;
            fadeOutState = 0;
            musicToPlayAsynchronous = false;
            if (cue != null)
            {
                cue.Stop(AudioStopOptions.Immediate);
            }
        }

        /// <summary>
        /// Fade out and stop the music.
        /// </summary>
        public void FadeOutAndStop(float time, float step)
        {
            fadeOutStep = step;
            // The volume falls by the frame's time * step in each Update, so the fade is heard;
            // at zero Update stops the category and restores its volume. The first step, of the
            // given time, is taken now.
            fadeOutState = 1;
            Update(time);
        }

        /// <summary>
        /// Start to fade out.
        /// </summary>
        public void StartFadeOut(float step)
        {
            // A fade already running keeps its original step, and repeated calls do nothing.
            if (fadeOutState == 0)      // fading is finished
            {
                fadeOutState = 1;       // start the fadeOut...
                fadeOutStep = step;
            }
        }

        /// <summary>
        /// Start to fade out, then play when the fade out finishes.
        /// </summary>
        public void StartFadeOutAndPlay(float step, string name)
        {
            // Nothing is playing, so the music starts at once instead of waiting for a fade.
            if (Stopped() == true)
            {
                 Play(name);
                 return;
            }

            musicToPlayAsynchronous = true;
            nameMusicToPlayAsynchronous = name;
            
            if (fadeOutState == 0)      // fading is finished
            {
                fadeOutState = 1;       // start the fadeOut...
                fadeOutStep = step;
            }
        }

        /// <summary>
        /// Update the pending music and the fade out.
        /// </summary>
        public void Update(float time)
        {
            // Retried on every call. Play returns early while the old cue still plays, and clears
            // the request once the new one starts.
            if (musicToPlayAsynchronous == true)
            {
                Play(nameMusicToPlayAsynchronous);
            }

            if (fadeOutState == 0)  // fading is not active...
            {
                return;
            }
            
            switch (fadeOutState)
            {
                case 1:
                    // Linear fade: with time 16 and step 0.001, volume falls 0.016 per call and
                    // reaches zero after about 63 calls.
                    volume -= time * fadeOutStep;
                    volume = MathHelper.Clamp(volume, 0.0f, 1.0f);
                    soundCategory.SetVolume(volume);
                    if (volume == 0.0f)
                    {
                        fadeOutState++;
                    }
                    break;
                case 2:
                    if (cue != null && cue.IsPlaying == true)
                    {
                        cue.Stop(AudioStopOptions.Immediate);
                    }
                    
                    // Stops the whole Music category, then restores full volume for the next cue.
                    soundCategory.SetVolume(0.0f);
                    soundCategory.Stop(AudioStopOptions.Immediate);
                    volume = 1.0f;
                    soundCategory.SetVolume(volume);

                    fadeOutState = 0;
                    break;                
                default:
                    break;
            }
        }

        public bool Stopped()
        {
            // A missing cue counts as stopped.
            if (cue == null)
            {
                return true;
            }

            if (cue.IsStopped == true)
            {
                return true;
            }
            
            return false;
        }

        #endregion
    }
}
