using System;
using System.Collections.Generic;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// A custom avatar animation clip as stored in the content (e.g. "Models/Steer"): its name,
    /// length and keyframes. Built from an XNA intermediate XML file (XmlImporter) and read back
    /// by MonoGame's ReflectiveReader, hence the public parameterless constructor and the public
    /// read/write properties.
    /// </summary>
    public class CustomAvatarAnimationData
    {
        #region Properties

        /// <summary>
        /// Name of the clip.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Length of the clip.
        /// </summary>
        public TimeSpan Length { get; set; }

        /// <summary>
        /// The keyframes of every animated bone, sorted by time.
        /// </summary>
        public List<Keyframe> Keyframes { get; set; }

        #endregion
    }
}
