/*
 * Holds one player's state for the invader mini-game: rumble time, gamer picture, position, bullet
 * positions and tint, with the score inherited from MiniGameScore.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace AvatarBanker
{
    class InvaderPlayer : MiniGameScore, IComparable<InvaderPlayer>
    {
        public float RumbleTime;
        public Texture2D GamerPic;

        #region IComparable<Player> Members

        public int CompareTo(InvaderPlayer playerScore)
        {
            // Compares the other score to this one, reversing the natural order so sorting puts
            // the highest score first.
            return playerScore.Score.CompareTo(Score);
        }

        #endregion

        public Vector2 Position = Vector2.Zero;

        public List<Vector2> PlayerBullets = new List<Vector2>();

        public Color Color = Color.White;
    }
}
