/*
 * Shows the end-of-trial message over the background and exits the game when any player presses A.
 * Draw wraps the message, centres it in the title-safe area, puts an A-button exit prompt beneath
 * it, and fades everything in and out with TransitionAlpha.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvatarBanker
{
    /// <summary>
    /// The screen the trial ends on: it says the trial is over, and A exits the game.
    /// </summary>
    class TrialOverScreen : GameScreen
    {
        #region Initialization

        public TrialOverScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        #endregion

        #region Handle Input

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            PlayerIndex playerIndex;

            // A null controlling player lets a press on any pad count; the index it reports is not
            // used.
            if (input.IsNewButtonPress(Buttons.A, null, out playerIndex))
                ScreenManager.Game.Exit();
        }

        #endregion

        #region Draw

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Rectangle safeArea = ScreenManager.OrigTitleSafeArea;

            string message = TextHelper.WrapText(string.Format(Resources.ErrorTrialMode, Resources.GameName), 40);
            // Taking half the measured size off the centre point centres the whole wrapped block,
            // not only its first line.
            Vector2 textPosition = new Vector2(safeArea.Center.X, safeArea.Center.Y) - font.MeasureString(message) / 2;

            // NonPremultiplied blending takes this alpha as is, so background, text and button
            // fade together.
            Color color = new Color((byte)255, (byte)255, (byte)255, TransitionAlpha);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            spriteBatch.Draw(ScreenManager.BackGroundTexture, ScreenManager.ViewPortRect, color);
            spriteBatch.DrawString(font, message, textPosition, color);

            // Left-aligned with the message, 20 pixels below its last line.
            Vector2 buttonPosition = new Vector2(textPosition.X, textPosition.Y + font.MeasureString(message).Y + 20);

            ButtonHelper.Draw(ScreenManager.SmallA, Resources.Exit, spriteBatch, ButtonHelper.TextAlignment.Middle,
                              ButtonHelper.TextPosition.Right, buttonPosition, font, color);

            spriteBatch.End();
        }

        #endregion
    }
}
