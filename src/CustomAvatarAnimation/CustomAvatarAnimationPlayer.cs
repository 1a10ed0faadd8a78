using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// Plays a custom avatar animation: keeps a play position and the bone
    /// transforms (one per avatar bone) that the key frames give at that position.
    /// </summary>
    public class CustomAvatarAnimationPlayer : CustomAvatarAnimationData
    {
        #region Fields

        /// <summary>
        /// One matrix per avatar bone, indexed by AvatarKeyFrame.Bone.
        /// </summary>
        readonly Matrix[] boneTransforms = new Matrix[AvatarRenderer.BoneCount];
        readonly ReadOnlyCollection<Matrix> boneTransformsView;

        // Index of the next key frame to apply.
        int currentKeyframe;

        TimeSpan currentPosition;

        #endregion

        #region Properties

        /// <summary>
        /// The bone transforms at the current position, relative to the bind pose,
        /// ready for AvatarRenderer.Draw.
        /// </summary>
        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return boneTransformsView; }
        }

        /// <summary>
        /// The play position. Setting it moves the bone transforms there at once.
        /// </summary>
        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set
            {
                // Key frames are only applied going forward. Moving back resets to the bind pose
                // and replays from the first key.
                if (value < currentPosition)
                {
                    Restart();
                }

                currentPosition = value;
                ApplyKeyframes();
            }
        }

        #endregion

        #region Initialization

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, List<AvatarKeyFrame> keyframes)
            : base(name, length, keyframes)
        {
            // The view wraps the same array, so callers see each update without a copy and cannot
            // write to it.
            boneTransformsView = new ReadOnlyCollection<Matrix>(boneTransforms);
            // This starts at position zero, so keys at time zero are already applied.
            Restart();
            ApplyKeyframes();
        }

        #endregion

        #region Update

        /// <summary>
        /// Moves the play position on by elapsed. At the end, a looping animation
        /// wraps round to the start; any other stops at exactly Length.
        /// </summary>
        public void Update(TimeSpan elapsed, bool loop)
        {
            TimeSpan position = currentPosition + elapsed;

            if (position >= Length)
            {
                // With a zero Length the modulo would divide by zero, so such an animation stops
                // at zero instead.
                if (loop && Length > TimeSpan.Zero)
                {
                    // For example, with a 2 s Length, 2.5 s becomes 0.5 s. Several whole loops in
                    // one elapsed are all dropped.
                    position = TimeSpan.FromTicks(position.Ticks % Length.Ticks);
                }
                else
                {
                    position = Length;
                }
            }

            // This goes through the setter, so a wrap to an earlier position restarts and replays
            // the keys.
            CurrentPosition = position;
        }

        /// <summary>
        /// Puts every bone back in the bind pose, before the first key frame.
        /// </summary>
        void Restart()
        {
            for (int i = 0; i < boneTransforms.Length; i++)
            {
                boneTransforms[i] = Matrix.Identity;
            }

            currentKeyframe = 0;
        }

        /// <summary>
        /// Applies, in order, the key frames not yet applied whose time has come.
        /// </summary>
        void ApplyKeyframes()
        {
            List<AvatarKeyFrame> keyframes = Keyframes;

            // This relies on the keys being sorted by time. A key out of order waits until every
            // key before it has been applied.
            while (currentKeyframe < keyframes.Count &&
                   keyframes[currentKeyframe].Time <= currentPosition)
            {
                AvatarKeyFrame keyframe = keyframes[currentKeyframe];

                // A later key for the same bone overwrites the earlier one.
                boneTransforms[keyframe.Bone] = keyframe.Transform;

                currentKeyframe++;
            }
        }

        #endregion
    }
}
