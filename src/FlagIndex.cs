namespace AvatarBanker
{
    /// <summary>
    /// One of ScreenManager.FlagTextures and whether a player has it this game:
    /// Used is 'Y' once given out, 'N' while free.
    /// </summary>
    public class FlagIndex
    {
        /// <summary>
        /// Taken to be a valid index into ScreenManager.FlagTextures.
        /// </summary>
        public int Index;
        public char Used = 'N';
    }
}
