using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBanker
{
    /// <summary>
    /// A block of credit lines that scrolls up the screen from a start position,
    /// one font line apart, and starts again from there once the last line has
    /// gone off the top. Draw between SpriteBatch.Begin and End.
    /// </summary>
    public class CreditBlock
    {
        #region Fields

        /// <summary>Pixels a second the lines rise.</summary>
        public const float SCROLLSPEED = 40f;

        /// <summary>How many times faster the lines rise while SpeedAdjust is 1.</summary>
        public const float FASTSPEEDMULTIPLIER = 4f;

        SpriteFont font;
        Vector2 startPosition;
        bool centred;
        List<string> lines = new List<string>();
        float scrolled;

        /// <summary>1 while the player holds down to speed the credits up, else 0.</summary>
        public int SpeedAdjust;

        #endregion

        #region Initialization

        /// <summary>
        /// position is where the first line starts; with centred each line is centred
        /// on position.X, otherwise each line starts at position.X.
        /// </summary>
        public CreditBlock(SpriteFont font, Vector2 position, bool centred)
        {
            this.font = font;
            this.startPosition = position;
            this.centred = centred;
        }

        public void AddLine(string line)
        {
            lines.Add(line);
        }

        #endregion

        #region Update and Draw

        public void Update(GameTime gameTime)
        {
            float speed = SCROLLSPEED * (1 + SpeedAdjust * (FASTSPEEDMULTIPLIER - 1));
            scrolled += speed * (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Bottom of the last line above the top of the screen: start again.
            if (startPosition.Y - scrolled + lines.Count * font.LineSpacing < 0)
                scrolled = 0;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            int screenHeight = spriteBatch.GraphicsDevice.Viewport.Height;
            float y = startPosition.Y - scrolled;

            foreach (string line in lines)
            {
                if (y + font.LineSpacing >= 0 && y <= screenHeight)
                {
                    float x = startPosition.X;
                    if (centred)
                        x -= font.MeasureString(line).X / 2;

                    TextHelper.Draw3DText(ref spriteBatch, font, line, new Vector2((int)x, (int)y), 1f);
                }

                y += font.LineSpacing;
            }
        }

        #endregion
    }
}
