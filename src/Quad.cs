using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace AvatarBanker
{
    /// <summary>
    /// This is a quad that will be aligned base on the origin.
    /// </summary>
    public struct Quad
    {
        #region Public Fields
        public Vector3 Origin;
        public Vector3 UpperLeft;
        public Vector3 LowerLeft;
        public Vector3 UpperRight;
        public Vector3 LowerRight;
        public Vector3 Normal;
        public Vector3 Up;
        public Vector3 Left;
        public int AvatarIndex;
        public BasicEffect BasicEffect;

        /// <summary>
        /// Copies of this struct share these arrays.
        /// </summary>
        public VertexPositionNormalTexture[] Vertices;
        public int[] Indexes;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructs a quad facing along the normal, with the middle of
        /// its lower edge at the origin.
        /// </summary>
        public Quad(
            Vector3 origin,
            Vector3 normal,
            Vector3 up,
            float width,
            float height,
            int avatarIndex,
            BasicEffect basicEffect)
        {
            Vertices = new VertexPositionNormalTexture[4];
            Indexes = new int[6];
            Origin = origin;
            Normal = normal;
            Up = up;
            AvatarIndex = avatarIndex;
            BasicEffect = basicEffect;

            // Calculate the quad corners
            Left = Vector3.Cross(normal, Up);
            // The center sits half a height above the origin, so the origin lands mid-way along
            // the lower edge. With origin (0,0,0), up (0,1,0), normal (0,0,1), width 2 and height
            // 2: center (0,1,0), Left (-1,0,0), UpperLeft (-1,1,0).
            Vector3 center = (Up * height / 2) + origin;
            UpperLeft = center + (Left * width / 2);
            UpperRight = center - (Left * width / 2);
            LowerLeft = UpperLeft - (Up * height);
            LowerRight = UpperRight - (Up * height);

            // Every field must be assigned before this instance call in a struct constructor.
            FillVertices();
        }
        #endregion

        #region Private FillVertices
        private void FillVertices()
        {
            // Fill in texture coordinates to display full texture
            // on quad
            Vector2 textureUpperLeft = new Vector2(0.0f, 0.0f);
            Vector2 textureUpperRight = new Vector2(1.0f, 0.0f);
            Vector2 textureLowerLeft = new Vector2(0.0f, 1.0f);
            Vector2 textureLowerRight = new Vector2(1.0f, 1.0f);

            // Provide a normal for each vertex
            for (int i = 0; i < Vertices.Length; i++)
            {
                Vertices[i].Normal = Normal;
            }

            // Set the position and texture coordinate for each
            // vertex
            Vertices[0].Position = LowerLeft;
            Vertices[0].TextureCoordinate = textureLowerLeft;
            Vertices[1].Position = UpperLeft;
            Vertices[1].TextureCoordinate = textureUpperLeft;
            Vertices[2].Position = LowerRight;
            Vertices[2].TextureCoordinate = textureLowerRight;
            Vertices[3].Position = UpperRight;
            Vertices[3].TextureCoordinate = textureUpperRight;

            // Both triangles, (0,1,2) and (2,1,3), share the diagonal 1-2 and keep the same
            // winding; reordering indices flips which side gets culled.
            Indexes[0] = 0;
            Indexes[1] = 1;
            Indexes[2] = 2;
            Indexes[3] = 2;
            Indexes[4] = 1;
            Indexes[5] = 3;

        }
        #endregion
    } 
}
