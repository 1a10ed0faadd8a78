/*
 * Draws one menu entry that slides toward a target, moving 50 pixels right while selected, and
 * shows a shaded panel of wrapped description text for the selected entry. Draw sets the target
 * from the selected flag and Update moves toward it, so both run each frame. Select and Cancel
 * raise their events with the item's Text and the player index.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBanker
{
    class MenuItem
    {
        // The delegate we use for all select and cancel events
        public delegate void EventHandler(object sender, SelectEventArgs e);

        // Events for select and cancel
        public event EventHandler OnSelect;
        public event EventHandler OnCancel;

        // Fields/Properties
        Vector2 startPosition = Vector2.Zero;
        Vector2 currentPosition = Vector2.Zero;
        Vector2 targetPosition = Vector2.Zero;
        public string Text = "";
        static float DEFAULTSCALE = 0.5f;
        public string Description = "";
        string longestLineValue = "";
        int longestLine;
        int numberOfLines;
        Rectangle shadedAreaRect = new Rectangle();
        const float HIGHLIGHTEDSCALE = 1.0f;
        public float Scale = DEFAULTSCALE;
        const float DEFAULTSPEED = 2.0f;
        const float FASTSPEED = 10.0f;
        const float CLOSEENOUGHTOTARGETDISTANCE = 5.0f;
        public float Speed = DEFAULTSPEED;
        /// <summary>
        /// Starts false because currentPosition starts at the origin. Until the item first reaches
        /// startPosition it flies in at FASTSPEED; after that it stays at DEFAULTSPEED.
        /// </summary>
        bool inStartPosition = false;

        // Constructor
        public MenuItem(Vector2 startPosition)
        {
            this.startPosition = startPosition;
            targetPosition = startPosition;
        }

        // Update
        public void Update(GameTime gameTime)
        {
            // Calculate longest line straight away
            if (longestLineValue == "" && longestLine == 0 && numberOfLines == 0)
            {
                // Stores the longest wrapped line, its length and the line count, which size the
                // shaded panel in Draw. The call is skipped while these values stay set.
                TextHelper.StringData(TextHelper.WrapText(Description, 20), out longestLine, out numberOfLines, out longestLineValue);
            }

            // Move to target posi
            if (Vector2.Distance(targetPosition, currentPosition) > CLOSEENOUGHTOTARGETDISTANCE)
            {
                Vector2 direction = targetPosition - currentPosition;
                if (direction != Vector2.Zero)
                    direction.Normalize();
                currentPosition += direction * Speed;
            }
            else
            {
                currentPosition = targetPosition;
            }

            // Adjust speed when animating in/out
            if (!inStartPosition)
            {
                if (currentPosition == startPosition)
                {
                    // Arrived at target position
                    inStartPosition = true;
                    Speed = DEFAULTSPEED;
                }
                else
                {
                    // Play fancy animation
                    Speed = FASTSPEED;
                }
            }
        }

        // Draw
        public void Draw(GameTime gameTime, ref SpriteBatch spriteBatch, 
            ref SpriteFont font, ref Texture2D bgTex, ref Texture2D blankTex, bool selected)
        {
            Color color = Color.White;
            Scale = DEFAULTSCALE;
            if (selected)
            {
                color = Color.Yellow;
                targetPosition = startPosition + new Vector2(50, 0);
            }
            else
            {
                targetPosition = startPosition;
                color = Color.White;
            }

            // Each item opens and closes its own sprite batch, so Draw must not be called inside
            // another Begin/End pair.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            // Draw button bg
            spriteBatch.Draw(bgTex, currentPosition, null, Color.White, 0f, Vector2.Zero, 0.3f, SpriteEffects.None, 0f);
            // Draw text
            spriteBatch.DrawString(font, Text, currentPosition + new Vector2(20, 0), color, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);

            if (selected)
            {
                // Places the panel at y 400, just left of the start, and halves the measured text
                // to match the 0.5 text scale. Width is half the longest line plus 5; height is
                // half of line height times the line count.
                shadedAreaRect = new Rectangle((int)startPosition.X - 5, 400,
                    ((int)font.MeasureString(longestLineValue).X / 2) + 5,
                    (int)(font.MeasureString(longestLineValue).Y * numberOfLines / 2f));

                spriteBatch.Draw(blankTex, shadedAreaRect, new Color(Color.White.R, Color.White.G, Color.White.B, (byte)125));
                TextHelper.Draw3DText(ref spriteBatch, font, TextHelper.WrapText(Description, 20), new Vector2(startPosition.X, 400), Scale);
            }
            spriteBatch.End();
        }

        // Select / Cancel events
        public void Select(PlayerIndex playerIndex)
        {
            // Raising an event with no handler throws NullReferenceException, so OnSelect and
            // OnCancel must have subscribers before Select or Cancel is called.
            OnSelect(this, new SelectEventArgs(Text, playerIndex));
        }
        public void Cancel(PlayerIndex playerIndex)
        {
            OnCancel(this, new SelectEventArgs(Text, playerIndex));
        }
    }
}
