using Microsoft.Xna.Framework;

namespace AvatarBanker
{
    /// <summary>
    /// A power-up token in the street (skull, sniper, fart, invader) and where it
    /// is in its round: waiting to appear, on show, picked up (active) and used.
    /// </summary>
    public class PowerUpObject
    {
        #region Fields

        public Object3D Model;

        public bool IsActive;
        public bool IsVisible;
        public bool IsUsed;
        public bool ActiveThisRound;

        /// <summary>Seconds since it was picked up.</summary>
        public float TimeActive;

        /// <summary>Seconds left before it appears.</summary>
        public float TimeTillDisplay;

        #endregion

        #region Properties

        /// <summary>
        /// A sphere round the token at its position, of its model's first mesh's
        /// radius times its scale.
        /// </summary>
        public BoundingSphere CollisionSphere
        {
            get
            {
                // Only the first mesh's radius is used, centred on Position. A radius of 2 at
                // scale 0.5 gives 1.
                return new BoundingSphere(Model.Position,
                    Model.Model.Meshes[0].BoundingSphere.Radius * Model.Scale);
            }
        }

        #endregion
    }
}
