/*
 * Shows one randomly chosen banker quote or joke on a story background and waits for A to
 * continue. LoadContent fills the fixed story table and picks the entry once, so the same text
 * stays up for the screen's lifetime. On the first update, the screen pushes the instructions
 * screen if ScreenManager says it has not been shown, and Y can bring it back later. Input comes
 * from the controlling player, or from all four players when none is set.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace AvatarBanker
{
    /// <summary>
    /// Banker story/joke screen
    /// </summary>
    class StoryScreen : GameScreen
    {
        ContentManager content;
        SpriteFont gameFont;
        Vector2 buttonVector;
        string[] stories;
        Random random = new Random();
        int selectedStory;
        LoginScreen.GameType gameType;
        Texture2D storyTex;

        bool IsActive
        {
            get { return base.IsActive; }
        }

        public StoryScreen(LoginScreen.GameType gameType)
        {
            this.gameType = gameType;

            // Sets a 1.5-second fade in and a 0.5-second fade out; Draw uses the transition values
            // only for the black overlay.
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            gameFont = content.Load<SpriteFont>(@"Assets\fonts\calibri22");
            storyTex = content.Load<Texture2D>(@"Assets\instructions\story");

            // The random pick uses stories.Length, so any new entry needs a larger array too. Line
            // breaks are written into each string with \n because SpriteBatch.DrawString does not
            // wrap text.
            stories = new string[16];
            stories[0] = "'A bank is a place where they lend you an\numbrella in fair weather and ask for it\nback when it begins to rain.'\n\nRobert Frost (American poet, 1874-1963)";
            stories[1] = "'If you owe the bank $100 that's your\nproblem. If you owe the bank $100 \nmillion, that's the bank's problem.'\n\nJean Paul Getty quotes \n(American Industrialist and Founder of \nthe Getty Oil Company, 1892-1976)";
            stories[2] = "'I hate banks. They do nothing positive\nfor anybody except take care of\nthemselves. They're the first in with\ntheir fees and first out when there's \ntrouble.'\n\nEarl Warren quotes (American Republican \nPolitician and Judge, 1891-1974)\n";
            stories[3] = "I'm a banker and lending money to people\nwho had absolutely no way of paying it\nback was my idea.\n";
            stories[4] = "I'm a banker and off loading toxic debt\nwas my idea.\n";
            stories[5] = "I'm a banker and toxic debt was my idea.\n";
            stories[6] = "The economy is so bad that: Bankers are\nnow playing miniature golf..\n";
            stories[7] = "'Banks have done more injury to the\nreligion, morality, tranquility, \nprosperity, and even wealth of the nation\nthan they can have done\nor ever will do good.'\n\nJohn Adams\n(October 30, 1735 – July 4, 1826)";
            stories[8] = "'The modern Banking system manufactures \nmoney out of nothing. The process is \nperhaps the most astounding piece of \nsleight of hand that was ever invented. \nBanks can in fact inflate, mint and\nunmint the modern ledger-entry currency.'\n\nMajor L. L. B. Angus";
            stories[9] = "'When a government is dependent upon \nbankers for money, they and not the \nleaders of the government control the \nsituation, since the hand that gives is \nabove the hand that takes.\n Money has no motherland; financiers are\nwithout patriotism and without decency;\ntheir sole object is gain.'\n\nNapoleon Bonaparte";
            stories[10] = "What's the difference between a Banker\nand Marmite?\nSome people love marmite.";
            stories[11] = "Because of bankers I have had to \nre-name my morning bowl of muesli at the\ndesk Credit Crunch. ";
            stories[12] = "Latest news, the Isle of Dogs Building \nSociety has collapsed.\nThey've called in the retrievers.";
            stories[13] = "A mattress has more security than \n a bank does.\n";
            stories[14] = "I got a pre-declined credit card\n in the mail.\n";
            stories[15] = "A bank is a place that will lend\nyou money, if you can prove that you \ndon't need it.\n";

            // Next with an exclusive bound gives an index from 0 to 15, picked once per load.
            selectedStory = random.Next(stories.Length);
            // Stops the loading time from counting as elapsed game time on the next update.
            ScreenManager.Game.ResetElapsedTime();
        }

        public override void UnloadContent()
        {
            content.Unload();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Show instructions?
            if (ScreenManager.InstructionsShown == false)
            {
                // The flag is set as soon as the instructions screen is added, not when it closes.
                // So it is pushed once per ScreenManager, and later story screens skip it.
                ScreenManager.AddScreen(new ABInstructionsScreen(), null);
                ScreenManager.InstructionsShown = true;
            }
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // With no controlling player, each of the four players is polled in turn, so any of
            // them can press A or Y.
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
            // Shut up the compiler
            KeyboardState currentState = input.CurrentKeyboardStates[(int)playerIndex];
            GamePadState gamePadState = input.CurrentGamePadStates[(int)playerIndex];

            PlayerIndex thisPlayer;

            // Sets ScoringExplained on ScreenManager, then starts this screen's exit transition.
            if (input.IsNewButtonPress(Buttons.A, playerIndex, out thisPlayer))
            {
                ScreenManager.ScoringExplained = true;
                this.ExitScreen();
            }

            // Opens the instructions again only when the flag is already true, which the first
            // update ensures; setting it to true again changes nothing.
            if (input.IsNewButtonPress(Buttons.Y, playerIndex, out thisPlayer))
            {
                if (ScreenManager.InstructionsShown)
                {
                    ScreenManager.AddScreen(new ABInstructionsScreen(), null);
                    ScreenManager.InstructionsShown = true;
                }
            }

            // Always returns true, and HandleInput ignores the result.
            return true;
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

            // Shade alpha
            byte fade = TransitionAlpha;

            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // Stretches the story texture to the viewport rectangle. The text is drawn in black
            // with ScreenManager.Incised16, offset 225 and 250 from the title-safe corner.
            batch.Draw(storyTex, ScreenManager.ViewPortRect, Color.White);
            batch.DrawString(ScreenManager.Incised16, stories[selectedStory], new Vector2(
                ScreenManager.ViewPort.TitleSafeArea.X + 225, ScreenManager.ViewPort.TitleSafeArea.Y + 250), Color.Black);

            // Draw button instructions
            buttonVector = new Vector2(ScreenManager.OrigTitleSafeArea.X + ScreenManager.OrigTitleSafeArea.Width - (ScreenManager.SmallA.Width + ScreenManager.Font.MeasureString(Resources.Continue).X + 25),
              ScreenManager.OrigTitleSafeArea.Y + ScreenManager.OrigTitleSafeArea.Height - (ScreenManager.SmallA.Height) - (ScreenManager.SmallB.Height) - 25);

            // The position comes from the title-safe bottom-right corner, leaving room for the A
            // icon, the measured Continue text and a 25-pixel margin, raised by both icon heights.
            ButtonHelper.Draw(ScreenManager.SmallA, Resources.Continue, batch, ButtonHelper.TextAlignment.Middle, ButtonHelper.TextPosition.Right,
               buttonVector, ScreenManager.Font, Color.White);

            batch.End();

            // If the screen is transitioning
            if (TransitionPosition > 0)
            {
                // Draws a black overlay at 255 minus TransitionAlpha, so the frame starts fully
                // dark and clears over the 1.5-second fade in.
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }
        }
    }
}
