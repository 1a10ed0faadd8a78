using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBanker
{
    /// <summary>
    /// Draws a controller button icon with its caption beside it, e.g. "(A) Continue".
    /// Call between SpriteBatch.Begin and End.
    /// </summary>
    public static class ButtonHelper
    {
        #region Enums

        /// <summary>Where the text sits against the height of the icon.</summary>
        public enum TextAlignment
        {
            /// <summary>
            /// This is the only value, and Draw always centres the text against the icon whatever
            /// is passed.
            /// </summary>
            Middle
        }

        /// <summary>Which side of the icon the text goes.</summary>
        public enum TextPosition
        {
            /// <summary>
            /// This is the only value, and Draw always puts the text to the right whatever is
            /// passed.
            /// </summary>
            Right
        }

        #endregion

        #region Fields

        /// <summary>Pixels between the icon and its text.</summary>
        public const int TEXTGAP = 8;

        #endregion

        #region Draw

        /// <summary>
        /// Draws the button at its own size with the text beside it.
        /// </summary>
        public static void Draw(Texture2D button, string text, SpriteBatch spriteBatch,
            TextAlignment textAlignment, TextPosition textPosition, Vector2 position,
            SpriteFont font, Color color)
        {
            // A scale of 1 draws the icon at the texture's own pixel size.
            Draw(button, text, spriteBatch, textAlignment, textPosition, position, font, color, 1.0f);
        }

        /// <summary>
        /// Draws the button scaled by scale at position (its top left corner) and the
        /// text, at the font's own size, beside it. The text is drawn in color; the icon
        /// keeps its own colours and takes only color's alpha, so it fades with the text.
        /// </summary>
        public static void Draw(Texture2D button, string text, SpriteBatch spriteBatch,
            TextAlignment textAlignment, TextPosition textPosition, Vector2 position,
            SpriteFont font, Color color, float scale)
        {
            // Only the icon is scaled. The text is measured and drawn at the font's own size.
            Vector2 buttonSize = new Vector2(button.Width, button.Height) * scale;
            Vector2 textSize = font.MeasureString(text);

            // A white tint leaves the texture's colours as they are, and only the alpha follows
            // color.
            Color buttonColor = new Color((byte)255, (byte)255, (byte)255, color.A);
            // A zero origin makes position the icon's top left corner.
            spriteBatch.Draw(button, position, null, buttonColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);

            // Right of the icon, centred against its height.
            Vector2 textOrigin = position;
            textOrigin.X += buttonSize.X + TEXTGAP;
            // For example, a 32-pixel icon with 20-pixel text moves the text down 6. Text taller
            // than the icon gives a negative offset and rises above the icon's top.
            textOrigin.Y += (buttonSize.Y - textSize.Y) / 2;

            // Whole pixels keep the text sharp.
            textOrigin = new Vector2((int)textOrigin.X, (int)textOrigin.Y);

            spriteBatch.DrawString(font, text, textOrigin, color);
        }

        #endregion
    }
}
