using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBanker
{
    /// <summary>
    /// A logo that runs right to left along a line of the screen, like a ticker
    /// tape, and comes round again from the right once it has gone off the left.
    /// The position's Y is the line the bottom of the logo runs along. Draw between
    /// SpriteBatch.Begin and End.
    /// </summary>
    public class TickerTapeTextured
    {
        #region Fields

        /// <summary>Pixels a second the logo moves left.</summary>
        public const float SCROLLSPEED = 100f;

        Texture2D logo;
        Vector2 startPosition;
        Vector2 position;
        /// <summary>
        /// This stays 0 until the first Draw reads the viewport. A wrap before then goes to
        /// Math.Max(startPosition.X, 0).
        /// </summary>
        int screenWidth;

        #endregion

        #region Initialization

        public TickerTapeTextured(Texture2D logo, Vector2 position)
        {
            this.logo = logo;
            this.startPosition = position;
            this.position = position;
        }

        #endregion

        #region Update and Draw

        public void Update(GameTime gameTime)
        {
            // The step is scaled by frame time, so the speed holds at any frame rate. At 60
            // updates a second that is about 1.7 pixels per frame.
            position.X -= SCROLLSPEED * (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Off the left edge: come back in from off the right edge.
            if (position.X < -logo.Width)
                position.X = Math.Max(startPosition.X, screenWidth);
        }

        public void Draw(GameTime gameTime, ref SpriteBatch spriteBatch)
        {
            screenWidth = spriteBatch.GraphicsDevice.Viewport.Width;

            // The position is truncated to whole pixels. The origin (0, logo.Height) puts the
            // logo's bottom edge on position.Y.
            spriteBatch.Draw(logo, new Vector2((int)position.X, (int)position.Y), null, Color.White,
                0f, new Vector2(0, logo.Height), 1f, SpriteEffects.None, 0f);
        }

        #endregion
    }
}
