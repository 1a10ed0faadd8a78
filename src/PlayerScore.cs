/*
 * Holds one player's score, placing counts and current place, tagged as human or AI. Sorting a
 * list of these puts the highest score first.
 */
using System;

namespace AvatarBanker
{
    public class PlayerScore : IComparable<PlayerScore>
    {

        #region Enums

        public enum PlayerTypes
        {
            Player,
            AI

        }

        #endregion

        #region Fields

        public string Player = "";
        /// <summary>
        /// new PlayerTypes() is the enum's zero value, Player.
        /// </summary>
        public PlayerTypes PlayerType = new PlayerTypes();
        public int Score = 0;

        public int FirstPlaces = 0;
        public int SecondPlaces = 0;
        public int ThirdPlaces = 0;
        public int FourthPlaces = 0;

        public int CurrentPlace = 0;

        #endregion

        #region Constructors

        public PlayerScore(string player, PlayerTypes playerType, int score)
        {
            Player = player;
            PlayerType = playerType;
            Score = score;
        }

        public PlayerScore()
        {
        }

        #endregion

        #region IComparable Members

        public int CompareTo(PlayerScore playerScore)
        {
            // The operands are reversed so higher scores sort first, such as 50 before 30; a null
            // argument throws.
            return playerScore.Score.CompareTo(Score);
        }

        #endregion

    }
}
