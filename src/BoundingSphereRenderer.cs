using Microsoft.Xna.Framework.Graphics;

namespace AvatarBanker
{
    /// <summary>
    /// Draws bounding spheres as wireframes while debugging. The screens only
    /// initialise it, with the device and the rings' number of segments.
    /// </summary>
    public static class BoundingSphereRenderer
    {
        #region Fields

        static GraphicsDevice graphicsDevice;
        static int sphereResolution;

        #endregion

        #region Initialization

        /// <summary>
        /// The values are only stored. A later call replaces both for everyone.
        /// </summary>
        public static void InitializeGraphics(GraphicsDevice graphicsDevice, int sphereResolution)
        {
            BoundingSphereRenderer.graphicsDevice = graphicsDevice;
            BoundingSphereRenderer.sphereResolution = sphereResolution;
        }

        #endregion
    }
}
