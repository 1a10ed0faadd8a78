using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBanker
{
    /// <summary>
    /// Text layout helpers: word wrapping by character count, measuring wrapped text
    /// and drawing text with a drop shadow.
    /// </summary>
    public static class TextHelper
    {
        #region Fields

        /// <summary>Pixels the shadow sits right of and below the text.</summary>
        const float SHADOWOFFSET = 2f;

        /// <summary>
        /// Black at alpha 200 of 255, so the shadow is not fully opaque.
        /// </summary>
        static readonly Color ShadowColor = new Color((byte)0, (byte)0, (byte)0, (byte)200);

        /// <summary>
        /// Only spaces and tabs split words. Any other whitespace stays inside a word and counts
        /// toward its length.
        /// </summary>
        static readonly char[] WordSeparators = { ' ', '\t' };

        #endregion

        #region Wrapping

        /// <summary>
        /// Word wraps text into lines of at most width characters, joined by '\n'.
        /// Line breaks already in the text are kept; a word longer than width
        /// stands on a line of its own.
        /// </summary>
        public static string WrapText(string text, int width)
        {
            // Null or empty input gives an empty string, never null.
            if (string.IsNullOrEmpty(text))
                return "";

            StringBuilder result = new StringBuilder();
            // Dropping '\r' turns "\r\n" endings into single breaks and keeps a stray '\r' out of
            // the line length.
            string[] paragraphs = text.Replace("\r", "").Split('\n');

            for (int i = 0; i < paragraphs.Length; i++)
            {
                // Each paragraph of the input starts a new line, so blank lines in the input come
                // through as empty lines.
                if (i > 0)
                    result.Append('\n');

                // The width count starts again for each paragraph.
                int lineLength = 0;

                // RemoveEmptyEntries joins runs of spaces into one and drops leading and trailing
                // spaces.
                foreach (string word in paragraphs[i].Split(WordSeparators, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    // The first word of a line is always placed, even when it is wider than width,
                    // so a word is never split. With width 0 or less every word gets its own line.
                    if (lineLength == 0)
                    {
                        result.Append(word);
                        lineLength = word.Length;
                    }
                    else if (lineLength + 1 + word.Length <= width)
                    {
                        // The 1 counts the joining space. At width 10, "hello" then "world" needs
                        // 5 + 1 + 5 = 11, so "world" starts a new line.
                        result.Append(' ').Append(word);
                        lineLength += 1 + word.Length;
                    }
                    else
                    {
                        result.Append('\n').Append(word);
                        lineLength = word.Length;
                    }
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Measures the '\n' separated lines of text: the length in characters of the
        /// longest line (the first of equals), the number of lines and that line's text.
        /// Empty text has no lines.
        /// </summary>
        public static void StringData(string text, out int longestLine, out int numberOfLines, out string longestLineValue)
        {
            longestLine = 0;
            numberOfLines = 0;
            longestLineValue = "";

            if (string.IsNullOrEmpty(text))
                return;

            // Only '\n' splits lines, so any '\r' counts toward a line's length. A trailing '\n'
            // adds a last empty line to numberOfLines. For example, "ab\ncde" gives 3, 2 and
            // "cde".
            string[] lines = text.Split('\n');
            numberOfLines = lines.Length;

            foreach (string line in lines)
            {
                // Strict > keeps the first of several lines of equal length.
                if (line.Length > longestLine)
                {
                    longestLine = line.Length;
                    longestLineValue = line;
                }
            }
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws text in white over a dark shadow 2 pixels down and right, for a raised
        /// look. Call between SpriteBatch.Begin and End.
        /// </summary>
        public static void Draw3DText(ref SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, float scale)
        {
            // The shadow is drawn first, at the same layer depth, so in Deferred mode the white
            // text covers it. The 2 pixel offset is not multiplied by scale.
            spriteBatch.DrawString(font, text, position + new Vector2(SHADOWOFFSET), ShadowColor,
                0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, position, Color.White,
                0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        #endregion
    }
}
