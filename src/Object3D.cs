using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBanker
{
    /// <summary>
    /// A model placed in the world: where it is, how it is turned (radians about
    /// X, Y and Z) and how big it is drawn. The screens' DrawModel methods draw it.
    /// </summary>
    public class Object3D
    {
        public Model Model;
        public Vector3 Position = Vector3.Zero;
        public Vector3 Rotation = Vector3.Zero;
        /// <summary>
        /// Uniform scale, applied before the rotations and the translation.
        /// </summary>
        public float Scale = 1.0f;
    }
}
