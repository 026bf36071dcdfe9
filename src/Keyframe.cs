using System;
using Microsoft.Xna.Framework;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// One keyframe of a custom avatar animation: the transform a single avatar bone takes from
    /// Time onwards, until the next keyframe of the same bone.
    /// </summary>
    /// <remarks>
    /// Loaded from the .xnb by MonoGame's ReflectiveReader, so it keeps a public parameterless
    /// constructor and public read/write properties (read in declaration order: Bone, Time,
    /// Transform, the order of the elements in the XML source).
    /// </remarks>
    public class Keyframe
    {
        #region Properties

        /// <summary>
        /// Index of the avatar bone (0 .. AvatarRenderer.BoneCount - 1) this keyframe moves.
        /// </summary>
        public int Bone { get; set; }

        /// <summary>
        /// Position in the clip at which this keyframe comes into force.
        /// </summary>
        public TimeSpan Time { get; set; }

        /// <summary>
        /// Transform of the bone, relative to its bind pose (identity = bind pose).
        /// </summary>
        public Matrix Transform { get; set; }

        #endregion
    }
}
