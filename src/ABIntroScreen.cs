/*
 * Shows a sequence of full-screen intro images loaded from numbered content assets. A player steps
 * forward with A and back with B, and accepting the last image sets ScoringExplained on the shared
 * ScreenManager and exits the screen. LoadContent must run before HandleInput or Draw, because
 * both index into introImages. Draw places the A prompt in the lower right of the original
 * title-safe area, reading Continue in red on the last image and Next otherwise. Past the first
 * image a B Back prompt appears beneath it, and the back buffer is faded during transitions.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace AvatarBanker
{
    class ABIntroScreen : GameScreen
    {

        #region Constants

        /// <summary>
        /// Asset names are built from 1 up to this value, so with 1 only the asset ending in 1 is
        /// loaded and the first image is also the last one.
        /// </summary>
        const int IMAGECOUNT = 1;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Created lazily in LoadContent and emptied in UnloadContent, so the font and every intro
        /// texture share its lifetime.
        /// </summary>
        ContentManager content;
        SpriteFont gameFont;

        /// <summary>
        /// Recomputed on every Draw, then reused to stack the B prompt under the A prompt.
        /// </summary>
        Vector2 buttonVector;

        Texture2D[] introImages;
        /// <summary>
        /// Index of the image being shown; it starts at 0 and HandlePlayerInput keeps it between 0
        /// and introImages.Length - 1.
        /// </summary>
        int currentImageIndex;
        #endregion Fields

        #region Properties

        bool IsActive
        {
            get { return base.IsActive; }
        }

        #endregion Properties

        #region Initialization

        public ABIntroScreen()
        {
            // Fades in over 1.5 seconds but out over only 0.5 seconds.
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            // The guard makes a repeated LoadContent reuse the existing manager.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            gameFont = content.Load<SpriteFont>(@"Assets\fonts\calibri22");

            introImages = new Texture2D[IMAGECOUNT];
            for (int i = 0; i < IMAGECOUNT; i++)
                introImages[i] = content.Load<Texture2D>(@"Assets\intro\intro" + (i+1).ToString());

            // Resets elapsed time so the time spent loading is not counted as one long frame by
            // the next Update.
            ScreenManager.Game.ResetElapsedTime();
        }
        public override void UnloadContent()
        {
            content.Unload();
        }

        #endregion Initialization

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // With a controlling player only that pad is read; otherwise all four indices are
            // polled, so any player can page through the images.
            if (ControllingPlayer.HasValue)
                HandlePlayerInput(input, ControllingPlayer.Value);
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
            KeyboardState keyState = input.CurrentKeyboardStates[(int)playerIndex];
            GamePadState gamePadState = input.CurrentGamePadStates[(int)playerIndex];
            PlayerIndex pressedIndex;

            // A on the last image finishes the intro and otherwise advances. With IMAGECOUNT at 1
            // the index already sits on the last image, so the first A press exits.
            if (input.IsNewButtonPress(Buttons.A, playerIndex, out pressedIndex) && currentImageIndex >= 0)
            {
                if (currentImageIndex == introImages.Length - 1)
                {
                    // Records on the shared ScreenManager that the intro was accepted to the end;
                    // LoginScreen.StartGame clears this flag again.
                    ScreenManager.ScoringExplained = true;
                    ExitScreen();
                }
                else
                    currentImageIndex++;
            }

            if (input.IsNewButtonPress(Buttons.B, playerIndex, out pressedIndex))
            {
                // B is ignored on the first image, which keeps the index at 0 or above.
                if (currentImageIndex > 0)
                    currentImageIndex--;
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

            // Stretches the current image over ScreenManager.ViewPortRect.
            spriteBatch.Draw(introImages[currentImageIndex], ScreenManager.ViewPortRect, Color.White);

            if (currentImageIndex == introImages.Length - 1)
            {
                // X is the right edge of the title-safe area minus the A icon width, the Continue
                // text width and 25 pixels. Y leaves room for the A and B icons plus 25 above the
                // bottom edge. Example: safe area X 64, width 1152, icon 32 and text 100 give X =
                // 1216 - 157 = 1059.
                buttonVector = new Vector2(ScreenManager.OrigTitleSafeArea.X + ScreenManager.OrigTitleSafeArea.Width -
                    (ScreenManager.SmallA.Width + ScreenManager.Font.MeasureString(Resources.Continue).X + 25), ScreenManager.OrigTitleSafeArea.Y + ScreenManager.OrigTitleSafeArea.Height - ScreenManager.SmallA.Height - ScreenManager.SmallB.Height - 25);
                ButtonHelper.Draw(ScreenManager.SmallA, Resources.Continue, spriteBatch, ButtonHelper.TextAlignment.Middle, ButtonHelper.TextPosition.Right, buttonVector, ScreenManager.Font, Color.Red);
            }
            else
            {
                // Same layout measured with the Next text, so the prompt stays right-aligned for a
                // different label.
                buttonVector = new Vector2(ScreenManager.OrigTitleSafeArea.X + ScreenManager.OrigTitleSafeArea.Width -
                    (ScreenManager.SmallA.Width + ScreenManager.Font.MeasureString(Resources.Next).X + 25), ScreenManager.OrigTitleSafeArea.Y + ScreenManager.OrigTitleSafeArea.Height - ScreenManager.SmallA.Height - ScreenManager.SmallB.Height - 25);
                ButtonHelper.Draw(ScreenManager.SmallA, Resources.Next, spriteBatch, ButtonHelper.TextAlignment.Middle, ButtonHelper.TextPosition.Right, buttonVector, ScreenManager.Font, Color.White);
            }

            if (currentImageIndex > 0)
            {
                // Moves down by one A icon height into the space that the Y calculation reserved
                // for the B icon.
                buttonVector += new Vector2(0, ScreenManager.SmallA.Height);
                ButtonHelper.Draw(ScreenManager.SmallB, Resources.Back, spriteBatch, ButtonHelper.TextAlignment.Middle, ButtonHelper.TextPosition.Right, buttonVector, ScreenManager.Font, Color.White);
            }

            spriteBatch.End();

            // During a transition, darkens the back buffer by the inverse of TransitionAlpha,
            // giving the fade timed in the constructor.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }
    }
}
