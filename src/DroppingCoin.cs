/*
 * Holds one falling coin's position, its spin angle about Y and its spin rate in radians per
 * second.
 */
using Microsoft.Xna.Framework;

namespace AvatarBanker
{
    public class DroppingCoin
    {
        #region Fields

        public Vector3 Position;
        public Vector3 Rotation;

        public float RotateSpeed;

        #endregion

        #region Constructors

        public DroppingCoin()
        {
        }

        #endregion
    }
}
