using System.Collections.Generic;

namespace AvatarBanker
{
    public class PlayerScores
    {

        #region Enums

        #endregion


        #region Fields

        /// <summary>
        /// Adding here directly skips AddScore's merging and can leave two entries for one name.
        /// </summary>
        public List<AvatarBanker.PlayerScore> Scores = new List<AvatarBanker.PlayerScore>();

        #endregion


        #region Methods

        /// <summary>
        /// checks to see if a player already has a score
        /// </summary>
        /// <param name="gamer"></param>
        /// <returns>true if the player has a score</returns>
        public bool ScoreExists(string gamer)
        {
            foreach (PlayerScore tempScore in Scores)
            {
                if (tempScore.Player == gamer)
                    return true;

            }

            return false;
        }

        /// <summary>
        /// Adds a new score to a player, or creates a new one for a player 
        /// that doesnt already exist
        /// </summary>
        /// <param name="newScore"></param>
        public void AddScore(PlayerScore newScore)
        {
            PlayerScore tempScore = null;
            // Names are compared with ordinal, case-sensitive equality. The first match takes in
            // the new score and all place counts, then returns.
            foreach (PlayerScore temp in Scores)
            {
                if (temp.Player == newScore.Player)
                {
                    temp.Score += newScore.Score;

                    temp.FirstPlaces += newScore.FirstPlaces;
                    temp.SecondPlaces += newScore.SecondPlaces;
                    temp.ThirdPlaces += newScore.ThirdPlaces;
                    temp.FourthPlaces += newScore.FourthPlaces;

                    return;
                }

            }

            // An unmatched name gets a copy rather than newScore itself, so later edits to the
            // caller's object don't reach the list. CurrentPlace is not copied and starts at zero.
            tempScore = new PlayerScore();
            tempScore.Player = newScore.Player;
            tempScore.PlayerType = newScore.PlayerType;
            tempScore.Score = newScore.Score;
            
            tempScore.FirstPlaces += newScore.FirstPlaces;
            tempScore.SecondPlaces += newScore.SecondPlaces;
            tempScore.ThirdPlaces += newScore.ThirdPlaces;
            tempScore.FourthPlaces += newScore.FourthPlaces;

            Scores.Add(tempScore);
        }

        /// <summary>
        /// Get the PlayerScore for the specified gamer
        /// </summary>
        /// <param name="gamer"></param>
        /// <returns></returns>
        public PlayerScore GetScore(string gamer)
        {
            foreach (PlayerScore tempScore in Scores)
            {
                if (tempScore.Player == gamer)
                    return tempScore;
            }

            // Null when no entry has this name, so callers must check.
            return null;
        }

        #endregion
    }
}
