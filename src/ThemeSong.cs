using Microsoft.Xna.Framework.Media;

namespace AvatarBanker
{
    /// <summary>
    /// One of the menu theme songs the player can step through.
    /// </summary>
    public class ThemeSong
    {
        /// <summary>
        /// The song to play. The constructor stores null as given and does not check it.
        /// </summary>
        public Song Song;

        /// <summary>
        /// name (for showing) and assetName (its content path) are accepted as the
        /// ScreenManager passes them; nothing reads them yet, so they aren't kept.
        /// </summary>
        public ThemeSong(Song song, string name, string assetName)
        {
            Song = song;
        }
    }
}
