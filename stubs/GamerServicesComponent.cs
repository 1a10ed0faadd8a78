// Stand-in for XNA's GamerServices: GamerServicesComponent, the component an
// XNA game added to Components to get the gamer services (sign-in, Guide,
// profiles). Here it only remembers its Game so that the other stand-in types
// can reach the GraphicsDevice (e.g. to create gamer pictures).
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Game component that makes the gamer services available to the game.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        #region Fields

        static GamerServicesComponent current;

        #endregion

        #region Initialization

        public GamerServicesComponent(Game game)
            : base(game)
        {
            current = this;
        }

        protected override void Dispose(bool disposing)
        {
            if (current == this)
                current = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Graphics Device Access

        /// <summary>
        /// The graphics device of the game this component was added to.
        /// Throws when no component exists or the device is not created yet.
        /// </summary>
        internal static GraphicsDevice GraphicsDevice
        {
            get
            {
                GraphicsDevice device = (current != null) ? current.Game.GraphicsDevice : null;

                if (device == null)
                    throw new InvalidOperationException(
                        "No GraphicsDevice: create a GamerServicesComponent for a Game whose " +
                        "GraphicsDevice exists before asking for gamer pictures.");

                return device;
            }
        }

        #endregion
    }
}
