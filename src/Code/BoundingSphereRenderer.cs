using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBanker
{
    /// <summary>
    /// Holds what is needed to draw bounding spheres as wireframes for debugging: the
    /// device, a vertex-coloured BasicEffect, and a unit sphere as three rings (round
    /// the X, Y and Z axes) of line segments.
    /// </summary>
    public static class BoundingSphereRenderer
    {
        #region Fields

        static GraphicsDevice graphicsDevice;
        static BasicEffect effect;
        static VertexPositionColor[] vertices;
        static int sphereResolution;

        #endregion

        #region Initialization

        /// <summary>
        /// Keeps the device and builds the effect and the unit sphere's line list:
        /// three rings of sphereResolution segments each.
        /// </summary>
        public static void InitializeGraphics(GraphicsDevice graphicsDevice, int sphereResolution)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            if (sphereResolution < 3)
                throw new ArgumentOutOfRangeException("sphereResolution", "A ring needs at least 3 segments.");

            BoundingSphereRenderer.graphicsDevice = graphicsDevice;
            BoundingSphereRenderer.sphereResolution = sphereResolution;

            if (effect != null)
                effect.Dispose();

            effect = new BasicEffect(graphicsDevice);
            effect.LightingEnabled = false;
            effect.VertexColorEnabled = true;

            vertices = new VertexPositionColor[sphereResolution * 2 * 3];

            float step = MathHelper.TwoPi / sphereResolution;
            int index = 0;

            for (int ring = 0; ring < 3; ring++)
            {
                for (int i = 0; i < sphereResolution; i++)
                {
                    vertices[index++] = new VertexPositionColor(RingPoint(ring, i * step), Color.White);
                    vertices[index++] = new VertexPositionColor(RingPoint(ring, (i + 1) * step), Color.White);
                }
            }
        }

        /// <summary>The point at angle on the unit ring round the X (0), Y (1) or Z (2) axis.</summary>
        static Vector3 RingPoint(int ring, float angle)
        {
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);

            switch (ring)
            {
                case 0:
                    return new Vector3(0, cos, sin);
                case 1:
                    return new Vector3(cos, 0, sin);
                default:
                    return new Vector3(cos, sin, 0);
            }
        }

        #endregion
    }
}
