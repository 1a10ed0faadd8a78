/*
 * Switches from one set of screens to another. Load tells every current screen to exit and adds a
 * loading screen. Draw notices when the loading screen is Active and is the only screen left. The
 * Update after that removes the loading screen and adds the waiting screens.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBanker
{
    /// <summary>
    /// Goes between two sets of screens: it waits for every current screen to
    /// transition off, then adds the next ones. When loading is slow it says so.
    /// </summary>
    class LoadingScreen : GameScreen
    {
        #region Fields

        bool loadingIsSlow;
        bool otherScreensAreGone;

        GameScreen[] screensToLoad;

        #endregion

        #region Initialization

        private LoadingScreen(bool loadingIsSlow, GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;

            // TransitionOffTime stays zero; the screen removes itself with RemoveScreen rather
            // than fading off.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }

        public static void Load(ScreenManager screenManager, bool loadingIsSlow,
                                PlayerIndex? controllingPlayer, params GameScreen[] screensToLoad)
        {
            foreach (GameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            screenManager.AddScreen(new LoadingScreen(loadingIsSlow, screensToLoad), controllingPlayer);
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (otherScreensAreGone)
            {
                ScreenManager.RemoveScreen(this);

                foreach (GameScreen screen in screensToLoad)
                {
                    // Null entries are skipped, so a caller may pass a screen list with gaps.
                    if (screen != null)
                        ScreenManager.AddScreen(screen, ControllingPlayer);
                }

                // Resets the game clock so that the time spent adding screens is not treated as
                // one long frame by the next Update.
                ScreenManager.Game.ResetElapsedTime();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Set in Draw, not Update, so that a frame with only this screen, and its message, has
            // been drawn before the next Update swaps in the new screens.
            if ((ScreenState == ScreenState.Active) && (ScreenManager.GetScreens().Length == 1))
                otherScreensAreGone = true;

            if (loadingIsSlow)
            {
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                SpriteFont font = ScreenManager.Font;
                Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

                string message = Resources.Loading;
                Vector2 textSize = font.MeasureString(message);
                // Centres the text: for a 1280x720 viewport and a 200x40 message, the position is
                // (540, 340).
                Vector2 textPosition = (new Vector2(viewport.Width, viewport.Height) - textSize) / 2;

                Color color = new Color((byte)255, (byte)255, (byte)255, TransitionAlpha);

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                spriteBatch.DrawString(font, message, textPosition, color);
                spriteBatch.End();
            }
        }

        #endregion
    }
}
