namespace AvatarBanker
{
    /// <summary>
    /// The game's options.
    /// </summary>
    public class Settings
    {
        /// <summary>Whether computer players fill the places no one has joined.</summary>
        public bool AIActive = true;
    }
}
