using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarBanker
{
    /// <summary>
    /// Guide calls made on behalf of a player.
    /// </summary>
    public static class PlayerIndexExtensions
    {
        /// <summary>
        /// Opens the Guide's compose-message pane for the player with message filled in,
        /// leaving the recipients for the player to choose.
        /// </summary>
        public static void ShowSendMessage(this PlayerIndex playerIndex, string message)
        {
            // Guide calls like this one throw if the Guide is already on screen.
            Guide.ShowComposeMessage(playerIndex, message, null);
        }
    }
}
