/*
 * Shows a popup that dims what is behind it and waits for A or B. A raises Accepted with the
 * player who pressed, then exits; B exits without raising anything, in both the Ok and YesNo
 * layouts. Draw sizes a background box around the centred message, with a row below it for the
 * button captions.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvatarBanker
{
    /// <summary>
    /// A popup with a message and Ok or Yes/No: A accepts, B cancels.
    /// </summary>
    class MessageBoxScreen : GameScreen
    {
        #region Fields

        public enum MsgBoxButtons { Ok, YesNo }

        string message;
        MsgBoxButtons buttons;

        #endregion

        #region Events

        /// <summary>
        /// Raised only for A; B raises no event.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Accepted;

        #endregion

        #region Initialization

        public MessageBoxScreen(string message, MsgBoxButtons buttons)
        {
            this.message = message;
            this.buttons = buttons;

            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        #endregion

        #region Handle Input

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            PlayerIndex playerIndex;

            // With a null ControllingPlayer, any pad's A accepts, and the event reports that pad.
            if (input.IsNewButtonPress(Buttons.A, ControllingPlayer, out playerIndex))
            {
                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));

                ExitScreen();
            }
            else if (input.IsNewButtonPress(Buttons.B, ControllingPlayer, out playerIndex))
            {
                ExitScreen();
            }
        }

        #endregion

        #region Draw

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            // Darkens the back buffer by up to 170 of 255 when the box is fully on (255 * 2 / 3 in
            // integer math), fading with the transition.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            Vector2 textSize = font.MeasureString(message);
            Vector2 textPosition = (new Vector2(viewport.Width, viewport.Height) - textSize) / 2;

            const int HPAD = 48;
            const int VPAD = 32;
            // The button row sits 10 pixels under the text and is as tall as the A icon, so the
            // box grows by both.
            int buttonsHeight = ScreenManager.SmallA.Height + 10;

            // Example: a 200x30 message with a 32-pixel icon gives a box 296 wide and 30 + 64 + 42
            // = 136 high, starting 48 pixels left of and 32 above the text.
            Rectangle backgroundRectangle = new Rectangle((int)textPosition.X - HPAD, (int)textPosition.Y - VPAD,
                                                          (int)textSize.X + HPAD * 2, (int)textSize.Y + VPAD * 2 + buttonsHeight);

            // White with the transition alpha keeps the box and text in their own colours while
            // they fade.
            Color color = new Color((byte)255, (byte)255, (byte)255, TransitionAlpha);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            spriteBatch.Draw(ScreenManager.MessageBox, backgroundRectangle, color);
            spriteBatch.DrawString(font, message, textPosition, color);

            Vector2 buttonPosition = new Vector2(textPosition.X, textPosition.Y + textSize.Y + 10);

            if (buttons == MsgBoxButtons.Ok)
            {
                ButtonHelper.Draw(ScreenManager.SmallA, Resources.Ok, spriteBatch, ButtonHelper.TextAlignment.Middle,
                                  ButtonHelper.TextPosition.Right, buttonPosition, font, color);
            }
            else
            {
                ButtonHelper.Draw(ScreenManager.SmallA, Resources.Yes, spriteBatch, ButtonHelper.TextAlignment.Middle,
                                  ButtonHelper.TextPosition.Right, buttonPosition, font, color);

                // The No button starts half the message's width to the right of where Yes starts.
                buttonPosition.X += textSize.X / 2;

                ButtonHelper.Draw(ScreenManager.SmallB, Resources.No, spriteBatch, ButtonHelper.TextAlignment.Middle,
                                  ButtonHelper.TextPosition.Right, buttonPosition, font, color);
            }

            spriteBatch.End();
        }

        #endregion
    }

    /// <summary>
    /// Says which player raised an event.
    /// </summary>
    public class PlayerIndexEventArgs : EventArgs
    {
        PlayerIndex playerIndex;

        /// <summary>
        /// Holds the index of the player who raised the event, e.g. the first pad whose A press
        /// InputState.Check found.
        /// </summary>
        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }
    }
}
