using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarBanker
{
    /// <summary>
    /// Plays an avatar animation and, when told to play another, blends from the
    /// old one to the new one over a short time instead of snapping to it.
    /// </summary>
    public class AvatarBlendedAnimation
    {
        #region Fields

        static readonly TimeSpan BlendTime = TimeSpan.FromSeconds(0.25);

        // The animation played, or being blended to.
        AvatarAnimation currentAnimation;

        // The animation being blended from; null when not blending, or when
        // blending from a pose frozen by a Play in the middle of a blend.
        AvatarAnimation previousAnimation;
        readonly Matrix[] frozenPose = new Matrix[AvatarRenderer.BoneCount];

        bool blending;
        TimeSpan blendElapsed;

        readonly Matrix[] blendedTransforms = new Matrix[AvatarRenderer.BoneCount];
        readonly ReadOnlyCollection<Matrix> blendedTransformsView;

        #endregion

        #region Properties

        /// <summary>
        /// The bone transforms to draw: blended while blending, else the playing
        /// animation's.
        /// </summary>
        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return blending ? blendedTransformsView : currentAnimation.BoneTransforms; }
        }

        /// <summary>
        /// The expression of whichever animation weighs more just now.
        /// </summary>
        public AvatarExpression Expression
        {
            get
            {
                if (blending && previousAnimation != null && BlendAmount < 0.5f)
                {
                    return previousAnimation.Expression;
                }

                return currentAnimation.Expression;
            }
        }

        float BlendAmount
        {
            get { return MathHelper.Clamp((float)(blendElapsed.TotalSeconds / BlendTime.TotalSeconds), 0, 1); }
        }

        #endregion

        #region Initialization

        public AvatarBlendedAnimation(AvatarAnimation animation)
        {
            currentAnimation = animation;
            blendedTransformsView = new ReadOnlyCollection<Matrix>(blendedTransforms);
        }

        #endregion

        #region Update

        /// <summary>
        /// Starts blending from what is shown now to the given animation.
        /// </summary>
        public void Play(AvatarAnimation animation)
        {
            if (blending)
            {
                // Blend on from the pose shown now, so that nothing jumps.
                blendedTransforms.CopyTo(frozenPose, 0);
                previousAnimation = null;
            }
            else
            {
                previousAnimation = currentAnimation;
            }

            currentAnimation = animation;
            blending = true;
            blendElapsed = TimeSpan.Zero;

            BlendBones();
        }

        /// <summary>
        /// Updates the animation(s) played and the blend.
        /// </summary>
        public void Update(TimeSpan elapsed, bool loop)
        {
            currentAnimation.Update(elapsed, loop);

            if (!blending)
            {
                return;
            }

            if (previousAnimation != null)
            {
                previousAnimation.Update(elapsed, loop);
            }

            blendElapsed += elapsed;

            if (blendElapsed >= BlendTime)
            {
                blending = false;
                previousAnimation = null;
            }
            else
            {
                BlendBones();
            }
        }

        void BlendBones()
        {
            IList<Matrix> from = previousAnimation != null ? (IList<Matrix>)previousAnimation.BoneTransforms : frozenPose;
            IList<Matrix> to = currentAnimation.BoneTransforms;
            float amount = BlendAmount;

            for (int i = 0; i < blendedTransforms.Length; i++)
            {
                blendedTransforms[i] = BlendMatrix(from[i], to[i], amount);
            }
        }

        /// <summary>
        /// Blends two bone transforms: scale and translation lerped, rotation
        /// slerped. Falls back to a plain lerp if one will not decompose.
        /// </summary>
        static Matrix BlendMatrix(Matrix from, Matrix to, float amount)
        {
            Vector3 fromScale, toScale, fromTranslation, toTranslation;
            Quaternion fromRotation, toRotation;

            if (!from.Decompose(out fromScale, out fromRotation, out fromTranslation) ||
                !to.Decompose(out toScale, out toRotation, out toTranslation))
            {
                return Matrix.Lerp(from, to, amount);
            }

            return Matrix.CreateScale(Vector3.Lerp(fromScale, toScale, amount)) *
                   Matrix.CreateFromQuaternion(Quaternion.Slerp(fromRotation, toRotation, amount)) *
                   Matrix.CreateTranslation(Vector3.Lerp(fromTranslation, toTranslation, amount));
        }

        #endregion
    }
}
