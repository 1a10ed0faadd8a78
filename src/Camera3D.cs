using Microsoft.Xna.Framework;

namespace AvatarBanker
{
    /// <summary>
    /// A named camera: where it is, what it looks at and which way is up, as
    /// Matrix.CreateLookAt takes them.
    /// </summary>
    public class Camera3D
    {
        public string Name = "";
        public Vector3 Position = Vector3.Zero;
        /// <summary>
        /// Vector3.Forward is -Z, so a new camera looks from the origin down -Z with +Y up.
        /// </summary>
        public Vector3 Target = Vector3.Forward;
        public Vector3 Up = Vector3.Up;
    }
}
