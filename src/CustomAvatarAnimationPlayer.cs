using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// Plays a custom avatar animation clip: keeps a position in the clip and the avatar bone
    /// transforms in force at that position, ready for AvatarRenderer.Draw.
    /// </summary>
    /// <remarks>
    /// A bone takes the transform of its last keyframe whose Time is not after the position, and
    /// stays at identity (bind pose) where the clip has no such keyframe. A negative position
    /// counts back from the end of the clip (-250 ms is Length - 250 ms): the steering sets
    /// positions around -250 ms, and the Steer clip keeps its lean there.
    /// </remarks>
    public class CustomAvatarAnimationPlayer
    {
        #region Fields

        string name;
        TimeSpan length;
        TimeSpan currentPosition;
        double speed = 1.0;

        /// <summary>
        /// The clip's keyframes, sorted by time (keyframes at the same time keep their order).
        /// </summary>
        Keyframe[] keyframes;

        /// <summary>
        /// One transform per avatar bone, refreshed whenever the position changes.
        /// </summary>
        Matrix[] boneTransforms;
        ReadOnlyCollection<Matrix> boneTransformsView;

        #endregion

        #region Properties

        /// <summary>
        /// Name of the clip being played.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Length of the clip being played.
        /// </summary>
        public TimeSpan Length
        {
            get { return length; }
        }

        /// <summary>
        /// Rate of play: Update advances the position by the elapsed time times Speed.
        /// </summary>
        public double Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        /// <summary>
        /// Position in the clip. Setting it moves the bones to the pose in force there at once.
        /// </summary>
        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set
            {
                currentPosition = value;
                UpdateBoneTransforms();
            }
        }

        /// <summary>
        /// The transforms of the AvatarRenderer.BoneCount avatar bones at the current position.
        /// A live read-only view: it follows later changes of the position.
        /// </summary>
        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return boneTransformsView; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Creates a player at the start of a clip.
        /// </summary>
        /// <param name="name">Name of the clip.</param>
        /// <param name="length">Length of the clip.</param>
        /// <param name="keyframes">Keyframes of the clip, in any order.</param>
        public CustomAvatarAnimationPlayer(string name, TimeSpan length, IList<Keyframe> keyframes)
        {
            if (keyframes == null)
                throw new ArgumentNullException("keyframes");

            this.name = name;
            this.length = length;
            // OrderBy is a stable sort.
            this.keyframes = keyframes.OrderBy(k => k.Time).ToArray();

            boneTransforms = new Matrix[AvatarRenderer.BoneCount];
            boneTransformsView = new ReadOnlyCollection<Matrix>(boneTransforms);

            CurrentPosition = TimeSpan.Zero;
        }

        #endregion

        #region Update

        /// <summary>
        /// Advances the position by elapsed times Speed. Past the end of the clip the position
        /// wraps to the start when looping and stops at the end otherwise.
        /// </summary>
        /// <param name="elapsed">Time elapsed since the last update.</param>
        /// <param name="loop">Whether the clip starts again after its end.</param>
        public void Update(TimeSpan elapsed, bool loop)
        {
            TimeSpan position = currentPosition + TimeSpan.FromTicks((long)(elapsed.Ticks * speed));

            if (position >= length)
            {
                if (loop && length > TimeSpan.Zero)
                    position = TimeSpan.FromTicks(position.Ticks % length.Ticks);
                else
                    position = length;
            }

            CurrentPosition = position;
        }

        /// <summary>
        /// Puts every bone in the pose in force at the current position.
        /// </summary>
        private void UpdateBoneTransforms()
        {
            // A negative position counts back from the end; before the start is the start.
            TimeSpan time = currentPosition;
            if (time < TimeSpan.Zero)
            {
                time = length + time;
                if (time < TimeSpan.Zero)
                    time = TimeSpan.Zero;
            }

            for (int i = 0; i < boneTransforms.Length; i++)
                boneTransforms[i] = Matrix.Identity;

            // Keyframes are sorted by time, so the last one applied to a bone is the one in force.
            for (int i = 0; i < keyframes.Length && keyframes[i].Time <= time; i++)
            {
                int bone = keyframes[i].Bone;
                if (bone >= 0 && bone < boneTransforms.Length)
                    boneTransforms[bone] = keyframes[i].Transform;
            }
        }

        #endregion
    }
}
