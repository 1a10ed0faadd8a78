using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBanker
{
    /// <summary>
    /// A player in Banker Sniper: their scope, colour, picture and score. Sorting a
    /// list of them puts the highest score first.
    /// </summary>
    public class SniperPlayer : MiniGameScore, IComparable<SniperPlayer>
    {
        public Vector2 ScopePosition = Vector2.Zero;
        public Color Color = Color.White;
        public Texture2D GamerPic;

        /// <summary>Seconds left of the pad's rumble after a shot.</summary>
        public float RumbleTime;

        #region IComparable<SniperPlayer> Members

        public int CompareTo(SniperPlayer other)
        {
            // Compares other against this, the reverse of the usual order, so List.Sort puts the
            // highest score first. Equal scores keep no set order.
            return other.Score.CompareTo(Score);
        }

        #endregion
    }
}
