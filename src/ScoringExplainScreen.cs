/*
 * Shows controls, rules and scoring text with an A-button Continue prompt until a player presses
 * A. LoadContent loads the font and builds the text. HandleInput passes input to HandlePlayerInput
 * for the controlling player, or for each of the four pads if there is none. Pressing A sets the
 * manager's ScoringExplained flag and exits the screen. Draw renders the text at the title-safe
 * corner and fades the back buffer while transitioning.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace AvatarBanker
{
    class ScoringExplainScreen : GameScreen
    {
        bool IsActive
        {
            get
            {
                return base.IsActive;
            }
        }

        ContentManager content;
        SpriteFont gameFont;

        string scoringText = "";
        Vector2 buttonVector;

        LoginScreen.GameType gameType;
        public ScoringExplainScreen(LoginScreen.GameType gameType)
        {
            this.gameType = gameType;

            // Fades in over 1.5 seconds and out over 0.5 seconds; these times drive the
            // TransitionAlpha and TransitionPosition values read in Draw.
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            // Keeps an existing manager if LoadContent runs again; a separate manager lets
            // UnloadContent release what this screen loaded.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

           gameFont = content.Load<SpriteFont>(@"Assets\fonts\calibri22");

           // Assigned rather than appended, so loading again does not duplicate the text.
           scoringText = "Controls:\n";

           scoringText += "Use LS to move your avatar around the screen.\n";
           scoringText += "Use RT & LT to move the camera position.\n";

           scoringText += "\n";
           scoringText += "Rules:\n";

           scoringText += "Gold coins will appear randomly in the street.  Collect as many gold coins as you can.\n";
           scoringText += "Each gold coin is worth 100.\n";

           scoringText += "\n";
           scoringText += "Scoring:\n";   

           scoringText += "Each gold coin is worth 100.\n";
           
           scoringText += "\n";
           scoringText += "More info:\n";

           scoringText += "Visit us at www.PelveLin.example for news, game updates \n";
           scoringText += "and competitions and to leave your feedback.\n";

            // Loading can take a while, and resetting elapsed time stops that pause from counting
            // as a long frame.
            ScreenManager.Game.ResetElapsedTime();

        }

        public override void UnloadContent()
        {
            content.Unload();
        }
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Update the base.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }


        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // If there is no input then we can do nothing here
            if (input == null)
                throw new ArgumentNullException("input");

            // With no controlling player, any of the four pads can continue; each call checks one
            // index.
            if (ControllingPlayer != null)
            {
                HandlePlayerInput(input, ControllingPlayer.Value);
            }
            else
            {
                HandlePlayerInput(input, PlayerIndex.One);
                HandlePlayerInput(input, PlayerIndex.Two);
                HandlePlayerInput(input, PlayerIndex.Three);
                HandlePlayerInput(input, PlayerIndex.Four);

            }


        }


        bool HandlePlayerInput(InputState input, PlayerIndex playerIndex)
        {
            KeyboardState keyboardState = input.CurrentKeyboardStates[(int)playerIndex];
            GamePadState gamePadState = input.CurrentGamePadStates[(int)playerIndex];

           PlayerIndex player;
            if (input.IsNewButtonPress(Buttons.A, playerIndex, out player))
            {
                // Set before ExitScreen so the manager's flag is already true when this screen
                // leaves.
                ScreenManager.ScoringExplained = true;
                ExitScreen();
            }

            return true;

        }


        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);

            byte fade = TransitionAlpha;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            spriteBatch.DrawString(gameFont, scoringText, new Vector2(ScreenManager.ViewPort.TitleSafeArea.X, ScreenManager.ViewPort.TitleSafeArea.Y), Color.Yellow);
            // Positions the prompt 25 pixels in from the right and bottom of the original
            // title-safe area, leaving room for the A icon and text width and for both small
            // button heights; e.g. X 64, width 1152, 40-pixel icon and 100-pixel text give X = 64
            // + 1152 - 165 = 1051.
            buttonVector = new Vector2(ScreenManager.OrigTitleSafeArea.X + ScreenManager.OrigTitleSafeArea.Width - (ScreenManager.SmallA.Width +
                        ScreenManager.Font.MeasureString(Resources.Continue).X + 25), ScreenManager.OrigTitleSafeArea.Y + ScreenManager.OrigTitleSafeArea.Height -
                        ScreenManager.SmallA.Height - ScreenManager.SmallB.Height - 25);

            ButtonHelper.Draw(ScreenManager.SmallA, Resources.Continue, spriteBatch, ButtonHelper.TextAlignment.Middle,
                   ButtonHelper.TextPosition.Right, buttonVector, ScreenManager.Font, Color.White);

            spriteBatch.End();


            // Passes 255 minus TransitionAlpha, e.g. alpha 200 gives 55, and only while
            // TransitionPosition is above zero.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }


    }


}
