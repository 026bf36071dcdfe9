#region Using Statements
using Microsoft.Xna.Framework.Audio;
#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// The XACT objects of the game: built once by GameStateManagementGame and handed to the
    /// ScreenManager, the Music object and the screens that play cues.
    /// </summary>
    public struct AudioObjects
    {
        #region Fields

        /// <summary>
        /// The audio engine (Audio/Orbitroid.xgs); updated once a frame by the ScreenManager.
        /// </summary>
        public AudioEngine audioEngine;

        /// <summary>
        /// The wave bank holding the sound data.
        /// </summary>
        public WaveBank waveBank;

        /// <summary>
        /// The sound bank holding the cues (music and sound effects).
        /// </summary>
        public SoundBank soundBank;

        #endregion
    }
}
