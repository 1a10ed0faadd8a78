/*
 * Holds a position, rotation and scale; position and rotation start at zero and scale at 1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
 
 
 
namespace AvatarBanker 
{ 
	public class CoinStats 
	{ 
		#region Fields
        public Vector3 Position = Vector3.Zero;
        public Vector3 Rotation = Vector3.Zero;
        public float Scale = 1;
        #endregion
		}
}
