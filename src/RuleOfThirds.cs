using Microsoft.Xna.Framework.Graphics;

namespace AvatarBanker
{
    /// <summary>
    /// A rule-of-thirds framing guide for lining up shots. RareCoins and
    /// WinScreenRare only create it, so it draws nothing yet.
    /// </summary>
    public class RuleOfThirds
    {
        /// <summary>
        /// The graphics device is taken but neither kept nor used yet.
        /// </summary>
        public RuleOfThirds(GraphicsDevice graphicsDevice)
        {
        }
    }
}
