/*
 * Carries the name of the chosen menu entry and the player who acted, for MenuItem's Select and
 * Cancel events.
 */
using System;
using Microsoft.Xna.Framework;

namespace AvatarBanker
{
    /// <summary>
    /// Event arguments for Select/Cancel events
    /// </summary>
    public class SelectEventArgs : EventArgs
    {
        string name;
        PlayerIndex playerIndex;

        public SelectEventArgs(string name, PlayerIndex playerIndex)
        {
            this.name = name;
            this.playerIndex = playerIndex;
        }

        /// <summary>
        /// Name is a method rather than a property, so callers read it as Name().
        /// </summary>
        public string Name()
        {
            return this.name;
        }

        public PlayerIndex PlayerIndex
        {
            get { return this.playerIndex; }
        }
    }
}
