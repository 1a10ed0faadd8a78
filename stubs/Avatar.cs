// Stand-in for XNA's GamerServices avatar types: AvatarDescription,
// AvatarBodyType, AvatarRenderer, AvatarAnimation, AvatarAnimationPreset and
// AvatarExpression. There is no avatar system here: descriptions are opaque
// bytes, the renderer draws nothing, and animations only keep time while
// holding every bone at identity.
#region Using Statements
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
#endregion

namespace Microsoft.Xna.Framework.GamerServices
{
    #region AvatarBodyType

    public enum AvatarBodyType
    {
        Male,
        Female,
    }

    #endregion

    #region AvatarDescription

    /// <summary>
    /// An avatar's appearance as opaque bytes. Body type and height follow
    /// from the bytes: body type from the low bit of byte 0, height from byte 1.
    /// </summary>
    public class AvatarDescription
    {
        #region Fields

        const int DESCRIPTIONLENGTH = 1021;

        static readonly Random random = new Random();

        readonly byte[] description;

        #endregion

        #region Properties

        /// <summary>
        /// A copy of the description bytes.
        /// </summary>
        public byte[] Description
        {
            get { return (byte[])description.Clone(); }
        }

        public bool IsValid
        {
            get { return description.Length > 0; }
        }

        public AvatarBodyType BodyType
        {
            get
            {
                return (description.Length > 0 && (description[0] & 1) == 1)
                    ? AvatarBodyType.Female : AvatarBodyType.Male;
            }
        }

        /// <summary>
        /// Height in metres, from 1.4 to 1.9.
        /// </summary>
        public float Height
        {
            get
            {
                byte heightByte = (description.Length > 1) ? description[1] : (byte)0;
                return 1.4f + 0.5f * heightByte / 255f;
            }
        }

        #endregion

        #region Initialization

        public AvatarDescription(byte[] data)
        {
            description = (byte[])data.Clone();
        }

        public static AvatarDescription CreateRandom()
        {
            byte[] data = new byte[DESCRIPTIONLENGTH];

            lock (random)
                random.NextBytes(data);

            return new AvatarDescription(data);
        }

        #endregion
    }

    #endregion

    #region AvatarExpression

    /// <summary>
    /// An avatar's facial expression; carries nothing here.
    /// </summary>
    public struct AvatarExpression
    {
    }

    #endregion

    #region AvatarRenderer

    /// <summary>
    /// Draws an avatar; draws nothing here. Always loaded, with an identity
    /// bind pose and a simple chain hierarchy (each bone's parent is the bone
    /// before it).
    /// </summary>
    public class AvatarRenderer
    {
        #region Fields

        public const int BoneCount = 71;

        static readonly ReadOnlyCollection<Matrix> bindPose = AvatarAnimation.IdentityBones();

        static readonly ReadOnlyCollection<int> parentBones = CreateParentBones();

        #endregion

        #region Properties

        public Matrix World { get; set; }

        public Matrix View { get; set; }

        public Matrix Projection { get; set; }

        /// <summary>
        /// Always true here. XNA's renderer loads the avatar in the background and reports false
        /// until that is done.
        /// </summary>
        public bool IsLoaded
        {
            get { return true; }
        }

        public ReadOnlyCollection<Matrix> BindPose
        {
            get { return bindPose; }
        }

        /// <summary>
        /// Parent of each bone: -1 for bone 0, else a lower bone index.
        /// </summary>
        public ReadOnlyCollection<int> ParentBones
        {
            get { return parentBones; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// The description is ignored here. XNA's renderer builds the avatar from it.
        /// </summary>
        public AvatarRenderer(AvatarDescription avatarDescription)
        {
            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
        }

        static ReadOnlyCollection<int> CreateParentBones()
        {
            int[] parents = new int[BoneCount];

            for (int bone = 0; bone < BoneCount; bone++)
                parents[bone] = bone - 1;

            return new ReadOnlyCollection<int>(parents);
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws nothing here, where XNA draws the avatar in this pose and expression.
        /// </summary>
        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
        }

        #endregion

        /// <summary>
        /// Releases the renderer; this one holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    #endregion

    #region AvatarAnimationPreset

    /// <summary>
    /// The built-in avatar animations. Stand0 to Stand7 come first so that the
    /// game's casts of 0 to 3 give Stand presets.
    /// </summary>
    public enum AvatarAnimationPreset
    {
        Stand0,
        Stand1,
        Stand2,
        Stand3,
        Stand4,
        Stand5,
        Stand6,
        Stand7,
        Celebrate,
        Clap,
        FemaleAngry,
        FemaleCry,
        FemaleIdleCheckNails,
        FemaleIdleLookAround,
        FemaleIdleShiftWeight,
        FemaleLaugh,
        FemaleYawn,
        MaleAngry,
        MaleConfused,
        MaleCry,
        MaleIdleCheckHand,
        MaleIdleLookAround,
        MaleIdleShiftWeight,
        MaleLaugh,
        MaleYawn,
        Wave,
    }

    #endregion

    #region AvatarAnimation

    /// <summary>
    /// A built-in avatar animation. Keeps time only: every bone stays at identity.
    /// Each preset has a fixed length of 2 to 5 seconds.
    /// </summary>
    public class AvatarAnimation
    {
        #region Fields

        static readonly ReadOnlyCollection<Matrix> boneTransforms = IdentityBones();

        TimeSpan currentPosition;

        #endregion

        #region Properties

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return boneTransforms; }
        }

        public AvatarExpression Expression
        {
            get { return new AvatarExpression(); }
        }

        public TimeSpan Length { get; private set; }

        /// <summary>
        /// Position in the animation, from zero to Length.
        /// </summary>
        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set
            {
                currentPosition = value;
            }
        }

        #endregion

        #region Initialization

        public AvatarAnimation(AvatarAnimationPreset animationPreset)
        {
            Length = TimeSpan.FromSeconds(2 + (int)animationPreset % 4);
        }

        internal static ReadOnlyCollection<Matrix> IdentityBones()
        {
            Matrix[] bones = new Matrix[AvatarRenderer.BoneCount];

            for (int bone = 0; bone < bones.Length; bone++)
                bones[bone] = Matrix.Identity;

            return new ReadOnlyCollection<Matrix>(bones);
        }

        #endregion

        #region Update

        /// <summary>
        /// Moves the position on by elapsedAnimationTime. When looping it wraps
        /// round past Length; otherwise it stops at exactly Length.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = currentPosition + elapsedAnimationTime;

            if (position < TimeSpan.Zero)
                position = TimeSpan.Zero;

            if (loop)
                position = TimeSpan.FromTicks(position.Ticks % Length.Ticks);
            else if (position > Length)
                position = Length;

            currentPosition = position;
        }

        #endregion
    }

    #endregion
}
