using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// One key of a custom avatar animation: from Time on, bone Bone takes the
    /// (bind pose relative) transform Transform.
    /// </summary>
    public class AvatarKeyFrame
    {
        #region Fields

        int bone;
        TimeSpan time;
        Matrix transform;

        #endregion

        #region Properties

        public int Bone { get { return bone; } }

        public TimeSpan Time { get { return time; } }

        public Matrix Transform { get { return transform; } }

        #endregion

        #region Initialization

        /// <summary>
        /// The player uses Bone as an index into its AvatarRenderer.BoneCount array, so it must lie
        /// in that range.
        /// </summary>
        public AvatarKeyFrame(int bone, TimeSpan time, Matrix transform)
        {
            this.bone = bone;
            this.time = time;
            this.transform = transform;
        }

        #endregion
    }

    /// <summary>
    /// A custom avatar animation as it is stored in an XNB file: a name, a length
    /// and the key frames, sorted by time.
    /// </summary>
    public class CustomAvatarAnimationData
    {
        #region Fields

        string name;
        TimeSpan length;
        List<AvatarKeyFrame> keyframes;

        #endregion

        #region Properties

        /// <summary>
        /// The internal setters let the content reader fill in an instance in this assembly.
        /// </summary>
        public string Name { get { return name; } internal set { name = value; } }

        public TimeSpan Length { get { return length; } internal set { length = value; } }

        public List<AvatarKeyFrame> Keyframes { get { return keyframes; } internal set { keyframes = value; } }

        #endregion

        #region Initialization

        /// <summary>
        /// An empty animation, for the content reader to fill in.
        /// </summary>
        public CustomAvatarAnimationData()
        {
            // These defaults mean a fresh instance never holds a null name or list.
            Name = string.Empty;
            Length = TimeSpan.Zero;
            Keyframes = new List<AvatarKeyFrame>();
        }

        public CustomAvatarAnimationData(string name, TimeSpan length, List<AvatarKeyFrame> keyframes)
        {
            Name = name;
            Length = length;
            // The caller's list is kept as it is, not copied, so later changes to it show here.
            Keyframes = keyframes;
        }

        #endregion
    }

    /// <summary>
    /// Reads a CustomAvatarAnimationData from an XNB file. The XNB files name this
    /// reader "CustomAvatarAnimation.CustomAvatarAnimationDataReader, AvatarBanker",
    /// so it has to stay in this namespace, in the game assembly, with a
    /// parameterless constructor (MonoGame creates it by reflection).
    /// </summary>
    public class CustomAvatarAnimationDataReader : ContentTypeReader<CustomAvatarAnimationData>
    {
        protected override CustomAvatarAnimationData Read(ContentReader input,
                                                          CustomAvatarAnimationData existingInstance)
        {
            // If the content manager passes an existing instance, it is filled in place.
            CustomAvatarAnimationData data = existingInstance ?? new CustomAvatarAnimationData();

            // The fields are read in the order they were written: name, length in ticks, key
            // count, then bone, ticks and matrix per key. Reading in any other order misreads the
            // file.
            data.Name = input.ReadString();
            data.Length = TimeSpan.FromTicks(input.ReadInt64());

            int count = input.ReadInt32();
            // The count only sets the capacity. A negative count makes the List constructor throw.
            List<AvatarKeyFrame> keyframes = new List<AvatarKeyFrame>(count);

            for (int i = 0; i < count; i++)
            {
                int bone = input.ReadInt32();
                TimeSpan time = TimeSpan.FromTicks(input.ReadInt64());
                Matrix transform = input.ReadMatrix();

                keyframes.Add(new AvatarKeyFrame(bone, time, transform));
            }

            // The list is replaced, not appended to, so a reused instance holds only this file's
            // keys.
            data.Keyframes = keyframes;

            return data;
        }
    }
}
