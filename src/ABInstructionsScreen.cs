/*
 * Shows a fixed sequence of full-screen instruction images that the player pages through, A moving
 * forward and B moving back. LoadContent must run before HandleInput or Draw, because both index
 * into the texture array it fills. currentImageIndex is the state they share: input changes it,
 * and Draw reads it to pick the image and which button prompts to show. Pressing A on the last
 * image sets the screen manager's ScoringExplained flag and closes the screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvatarBanker
{
    class ABInstructionsScreen : GameScreen
    {
        /// <summary>
        /// Number of instruction textures to load. Asset names are numbered from 1, so a count of 4
        /// loads "how to 1" through "how to 4".
        /// </summary>
        const int IMAGECOUNT = 4;

        #region Fields

        ContentManager content;
        SpriteFont gameFont;
        Vector2 buttonVector;

        private Texture2D[] instructionImages;

        /// <summary>
        /// Position in instructionImages. It starts at 0, and HandlePlayerInput keeps it between 0
        /// and Length - 1, so Draw can index the array directly.
        /// </summary>
        int currentImageIndex;

        #endregion

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public ABInstructionsScreen()
        {
            // Fades in over 1.5 seconds but fades out in 0.5, so leaving the screen is quicker
            // than entering it.
            TransitionOnTime = System.TimeSpan.FromSeconds(1.5);
            TransitionOffTime = System.TimeSpan.FromSeconds(0.5);
        }


        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            // The content manager is created only on the first load and reused after that.
            // UnloadContent releases everything it loaded.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            gameFont = content.Load<SpriteFont>("Assets\\fonts\\calibri22");

            instructionImages = new Texture2D[IMAGECOUNT];
            for (int i = 0; i < IMAGECOUNT; i++)
            {
                // Adds one to the zero-based loop index to get the one-based asset number, so i =
                // 0 loads "how to 1".
                instructionImages[i] = content.Load<Texture2D>("Assets\\instructions\\how to " + (i + 1));
            }          
            
            // once the load has finished, we use ResetElapsedTime to tell the game's
            // timing mechanism that we have just finished a very long frame, and that
            // it should not try to catch up.
            ScreenManager.Game.ResetElapsedTime();
        }


        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
        }
        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the state of the game.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }


        /// <summary>
        /// Lets the game respond to player input. Unlike the Update method,
        /// this will only be called when the gameplay screen is active.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            if (input == null)
                throw new System.ArgumentNullException("input");

            // With a controlling player set, only that player's pad can page. Otherwise each of
            // the four pads is checked in turn, so a press on any of them counts.
            if (ControllingPlayer != null)
            {
                // Listen for input from only the active player.
                HandlePlayerInput(input, ControllingPlayer.Value);
            }
            else
            {
                // Listen for input from any player.
                HandlePlayerInput(input, PlayerIndex.One);
                HandlePlayerInput(input, PlayerIndex.Two);
                HandlePlayerInput(input, PlayerIndex.Three);
                HandlePlayerInput(input, PlayerIndex.Four);
            }
        }


        /// <summary>
        /// Handles user input from the selected player.
        /// </summary>
        bool HandlePlayerInput(InputState input, PlayerIndex playerIndex)
        {
            KeyboardState keyBoardState = input.CurrentKeyboardStates[(int)playerIndex];
            GamePadState gamePadState = input.CurrentGamePadStates[(int)playerIndex];

            // Look up some inputs.
            PlayerIndex player;

            if (input.IsNewButtonPress(
                   Buttons.A, playerIndex,
                   out player))
            {
                if (currentImageIndex >= 0)
                {
                    // On the last page (index 3 with four images), A does not advance. It records
                    // that scoring has been explained and exits, so the index never passes Length
                    // - 1.
                    if (currentImageIndex == instructionImages.Length - 1)
                    {
                        ScreenManager.ScoringExplained = true;
                        ExitScreen();
                    }
                    else
                        currentImageIndex++;
                }
            }

            if (input.IsNewButtonPress(
                   Buttons.B, playerIndex,
                   out player))
            {
                // B on the first page does nothing, which keeps the index from going below 0.
                if (currentImageIndex > 0)
                    currentImageIndex--;
            }

            return true;
        }

       
        /// <summary>
        /// Draws the gameplay screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            //Start drawing.
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            
            // Each instruction image is stretched over the whole viewport rectangle.
            spriteBatch.Draw(instructionImages[currentImageIndex], ScreenManager.ViewPortRect, Color.White);

            if (currentImageIndex == instructionImages.Length - 1)
            {
                // Anchors the prompt at the bottom right of the original title-safe area. X leaves
                // room for the A icon, the label width and a 25-pixel margin. Y reserves the
                // height of both the A and the B icon plus 25, so the Back prompt drawn below
                // still fits. On this last page the label reads Continue, because A exits the
                // screen.
                buttonVector = new Vector2(ScreenManager.OrigTitleSafeArea.X + ScreenManager.OrigTitleSafeArea.Width - ScreenManager.SmallA.Width -
                                        ScreenManager.Font.MeasureString(Resources.Continue).X - 25,
                                        ScreenManager.OrigTitleSafeArea.Y + ScreenManager.OrigTitleSafeArea.Height - ScreenManager.SmallA.Height - ScreenManager.SmallB.Height - 25);

                ButtonHelper.Draw(ScreenManager.SmallA, Resources.Continue, spriteBatch, ButtonHelper.TextAlignment.Middle,
                                    ButtonHelper.TextPosition.Right, buttonVector, ScreenManager.Font, Color.White);
            }
            else
            {
                buttonVector = new Vector2(ScreenManager.OrigTitleSafeArea.X + ScreenManager.OrigTitleSafeArea.Width - ScreenManager.SmallA.Width -
                                        ScreenManager.Font.MeasureString(Resources.Next).X - 25,
                                        ScreenManager.OrigTitleSafeArea.Y + ScreenManager.OrigTitleSafeArea.Height - ScreenManager.SmallA.Height - ScreenManager.SmallB.Height - 25);

                ButtonHelper.Draw(ScreenManager.SmallA, Resources.Next, spriteBatch, ButtonHelper.TextAlignment.Middle,
                                    ButtonHelper.TextPosition.Right, buttonVector, ScreenManager.Font, Color.White);
            }
            if (currentImageIndex > 0)
            {
                // Places the Back prompt one A-icon height below the A prompt. It is only shown
                // when there is an earlier page to return to.
                buttonVector += new Vector2(0, ScreenManager.SmallA.Height);
                ButtonHelper.Draw(ScreenManager.SmallB, Resources.Back, spriteBatch, ButtonHelper.TextAlignment.Middle,
                                    ButtonHelper.TextPosition.Right, buttonVector, ScreenManager.Font, Color.White);
            }
            
            spriteBatch.End();

            // While the screen is transitioning, fades the back buffer using 255 -
            // TransitionAlpha. Once TransitionPosition reaches 0, no fade is drawn.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }
        #endregion
    }
}
