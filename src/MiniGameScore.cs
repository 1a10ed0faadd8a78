namespace AvatarBanker
{
    /// <summary>
    /// What a player won in a mini game; the main game adds it to their cash.
    /// </summary>
    public class MiniGameScore
    {
        /// <summary>
        /// Starts empty rather than null until a player is set.
        /// </summary>
        public string GamerTag = "";
        public int Score;
    }
}
