/*
 * Shows a scrolling credits list over a fading background and goes back to the main menu when B is
 * pressed. LoadContent builds a CreditBlock anchored at the bottom-centre of the back buffer and
 * fills it line by line. Update advances it only while the screen is active, and HandleInput sets
 * its SpeedAdjust on every pass. Draw layers the background, the block and the Back prompt, then
 * darkens the frame while the screen transitions.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace AvatarBanker
{
    class CreditScreen : GameScreen
    {
        ContentManager content;
        SpriteFont gameFont;
        float BASESPEED = 0.1f;
        CreditBlock creditBlock;
        float currentSpeed;
        Vector2 buttonVector;

        /// <summary>
        /// Passes through the base screen's IsActive flag.
        /// </summary>
        bool IsActive
        {
            get { return base.IsActive; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CreditScreen()
        {
            // Sets quarter-second fades in and out, which drive TransitionAlpha and
            // TransitionPosition in Draw.
            TransitionOnTime = TimeSpan.FromSeconds(0.25);
            TransitionOffTime = TimeSpan.FromSeconds(0.25);
        }

        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            // Creates the ContentManager once and reuses it if LoadContent runs again;
            // UnloadContent frees everything it loaded.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            gameFont = content.Load<SpriteFont>(@"Assets\fonts\calibri32");

            // The block starts at half the back-buffer width and the full back-buffer height,
            // which is the bottom edge of the screen.
            creditBlock = new CreditBlock(gameFont, new Vector2(
            ScreenManager.GraphicsDevice.PresentationParameters.BackBufferWidth / 2,
            ScreenManager.GraphicsDevice.PresentationParameters.BackBufferHeight), true);

            // Adds lines in display order. The '~o~' lines split sections, and the '-' lines split
            // entries within the music section.
            creditBlock.AddLine("Visit our website at:");
            creditBlock.AddLine("www.gamestudio.example");
            creditBlock.AddLine("~o~");
            creditBlock.AddLine("Visit our Facebook page at:");
            creditBlock.AddLine("www.gamestudio.example/facebook/");
            creditBlock.AddLine("~o~");
            creditBlock.AddLine("Art & Graphic Design :");
            creditBlock.AddLine("www.artstudio.example");
            creditBlock.AddLine("~o~");
            creditBlock.AddLine("Game Design :");
            creditBlock.AddLine("Alex Porter");
            creditBlock.AddLine("Sam Turner");
            creditBlock.AddLine("~o~");
            creditBlock.AddLine("Marketing :");
            creditBlock.AddLine("Sam Turner");
            creditBlock.AddLine("~o~");
            creditBlock.AddLine("Music :");
            creditBlock.AddLine("Comeuppance by");
            creditBlock.AddLine("Chris Hale");
            creditBlock.AddLine("-");
            creditBlock.AddLine("Make The Bankers Pay by");
            creditBlock.AddLine("Jordan Reed");
            creditBlock.AddLine("-");
            creditBlock.AddLine("Zombie Banks by");
            creditBlock.AddLine("Taylor Quinn");
            creditBlock.AddLine("-");
            creditBlock.AddLine("Evil Bankers by");
            creditBlock.AddLine("Morgan Blake");
            creditBlock.AddLine("-");
            creditBlock.AddLine("Vigilante by");
            creditBlock.AddLine("Riley Stone & Jamie Ward");
            creditBlock.AddLine("-");
            creditBlock.AddLine("Shiny Tech2 by");
            creditBlock.AddLine("Drew Carter @ incompetech.com");
            creditBlock.AddLine("~o~");
            creditBlock.AddLine("Programming :");
            creditBlock.AddLine("Alex Porter");
            creditBlock.AddLine("~o~");
            creditBlock.AddLine("Sounds :");
            creditBlock.AddLine("soundsnap.com");
            creditBlock.AddLine("~o~");
            creditBlock.AddLine("Voice Overs :");
            creditBlock.AddLine("Sam Turner");
            creditBlock.AddLine("~o~");
            creditBlock.AddLine("Banker stories & jokes :");
            creditBlock.AddLine("Pat Lowe");
            creditBlock.AddLine("Kim Ellis");
            creditBlock.AddLine("Lee Harper");
            creditBlock.AddLine("~o~");

            // Resets the game clock after loading, so the next update does not count the loading
            // time as elapsed game time.
            ScreenManager.Game.ResetElapsedTime();
        }

        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive)
            {
                creditBlock.Update(gameTime);
            }
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            PlayerIndex playerIndex;

            // Exit
            if (input.IsNewButtonPress(Buttons.B, null, out playerIndex))
            {
                // Fires on a B press from any player, because the index passed is null.
                // LoadingScreen.Load is given a BackgroundScreen and a MenuScreen to show next.
                LoadingScreen.Load(ScreenManager, false, null,
                                   new BackgroundScreen(), new MenuScreen());
            }

            // Runs on every input pass, so SpeedAdjust is 1 only while any player holds down, and
            // drops back to 0 on release.
            if (input.IsDown(null))
                creditBlock.SpeedAdjust = 1;
            else
                creditBlock.SpeedAdjust = 0;
        }

        /// <summary>
        /// Draw
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            /* Draw */
            SpriteBatch batch = this.ScreenManager.SpriteBatch;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            // Screen rect
            Rectangle screenRectangle = new Rectangle(0, 0, viewport.Width, viewport.Height);

            // Animate alpha in
            byte fade = TransitionAlpha;

            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // Stretches the notes texture over the viewport with its alpha set to TransitionAlpha,
            // so the background fades in with the screen.
            batch.Draw(ScreenManager.NotesTex, new Rectangle(0, 0,
                ScreenManager.ViewPort.Width, ScreenManager.ViewPort.Height),
                new Color(Color.White.R, Color.White.G, Color.White.B, fade));

            creditBlock.Draw(gameTime, batch);

            // X leaves room for the A icon, the measured Accept text and a 25-pixel margin inside
            // the title-safe right edge. Y starts both icon heights plus 25 above the title-safe
            // bottom.
            buttonVector = new Vector2(ScreenManager.OrigTitleSafeArea.X + ScreenManager.OrigTitleSafeArea.Width - (ScreenManager.SmallA.Width + ScreenManager.Font.MeasureString(Resources.Accept).X + 25),
                ScreenManager.OrigTitleSafeArea.Y + ScreenManager.OrigTitleSafeArea.Height - (ScreenManager.SmallA.Height) - (ScreenManager.SmallB.Height) - 25);

            // Lowers the prompt by one B-icon height, leaving it A-icon height plus 25 pixels
            // above the title-safe bottom.
            buttonVector.Y += ScreenManager.SmallB.Height;

            ButtonHelper.Draw(ScreenManager.SmallB, Resources.Back, batch, ButtonHelper.TextAlignment.Middle, ButtonHelper.TextPosition.Right,
                 buttonVector, ScreenManager.Font, Color.Red);

            batch.End();

            // If the screen is transitioning
            if (TransitionPosition > 0)
            {
                // The overlay opacity is the inverse of the transition alpha: at TransitionAlpha
                // 55 the black layer is 200, and it falls to 0 once the screen is fully on.
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }
        }
    }
}
