/*
 * Runs a lobby in which up to four local gamers sign in, mark themselves ready or not ready, and
 * start the game chosen by the GameType given to the constructor. Ready state is a list of
 * gamertags, gamersReady, which input handling, the sign-out event, Update, Draw and StartGame all
 * read or change. A parallel list of AvatarCard objects, matched to gamers by player index, holds
 * each avatar's animation and frame. Update plays a clap for ready gamers and a yawn for the
 * others. Draw lays out each gamer's frame, ready state and session scores in a fixed corner
 * chosen by player index. Start from a ready gamer launches the game through LoadingScreen, after
 * a confirmation box when not every signed-in gamer is ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
namespace AvatarBanker
{
    class LoginScreen : GameScreen
    {
        #region Enums

        /// <summary>
        /// StartGame launches a screen only for AvatarBanker, Sniper, RareCoins and Invaders; for
        /// any other value Start loads no game screen.
        /// </summary>
        public enum GameType
        {
            Massage = 0,
            NotUsed,
            AvatarBanker,
            Sniper,
            RareCoins,
            Invaders
        }

        #endregion Enums

        #region Constants

        /// <summary>
        /// Horizontal offset applied after drawing an avatar frame, so the text that follows starts
        /// to its right.
        /// </summary>
        const int AVATARIMAGEWIDTH = 256;
        const int AVATARIMAGEHEIGHT = 144;

        /// <summary>
        /// Passed unchanged to the Sniper and Invaders screens in place of the minAI that StartGame
        /// computes.
        /// </summary>
        const float MINAI = 60f;

        #endregion Constants

        #region Fields

        ContentManager content;
        /// <summary>
        /// Gamertags of gamers who pressed A. Input handling removes a tag before adding it again,
        /// so each gamer appears at most once, and the list is handed to the game screen on start.
        /// </summary>
        List<string> gamersReady = new List<string>();

        SpriteFont gameFont;
        SpriteFont font;

        GameType selectedGame = GameType.AvatarBanker;

        /// <summary>
        /// One card per signed-in gamer, matched by PlayerIndex. Cards are added on load and on
        /// sign-in, and removed on sign-out.
        /// </summary>
        List<AvatarCard> AvatarCards = new List<AvatarCard>();
        /// <summary>
        /// Top-left corner of each player's area, indexed by PlayerIndex. The four entries form a 2
        /// by 2 grid at x 85 or 559 and y 100 or 400.
        /// </summary>
        List<Vector2> playerPosition = new List<Vector2>();
        Record currentPlayerStatRecord = new Record();

        Vector2 buttonVector = Vector2.Zero;

        #endregion Fields

        #region Properties

        bool IsActive
        {
            get { return base.IsActive; }
        }

        #endregion Properties

        #region Initialization

        public LoginScreen(GameType gameType)
        {
            this.selectedGame = gameType;
            // Subscribing here lets gamers who sign in through the Guide while the lobby is open
            // get a card. UnloadContent detaches both handlers.
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
            playerPosition.Add(new Vector2(85,100));
            playerPosition.Add(new Vector2(559, 100));
            playerPosition.Add(new Vector2(85, 400));
            playerPosition.Add(new Vector2(559, 400));
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }
        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            // Removes only the first matching tag and the first card with the gamer's index, on
            // the basis that each has at most one entry.
            for (int i = 0; i < gamersReady.Count; i++)
            {
                if (e.Gamer.Gamertag == gamersReady[i])
                {
                    gamersReady.RemoveAt(i);
                    break;
                }
            }
            for (int i = 0; i < AvatarCards.Count; i++)
            {
                if (e.Gamer.PlayerIndex == AvatarCards[i].PlayerIndex)
                {
                    AvatarCards.RemoveAt(i);
                    break;
                }
            }
        }
        void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            // AddAvatarCard needs ScreenManager's graphics device, so gamers who sign in before
            // the screen is added are skipped here; LoadContent builds their cards instead.
            if (this.ScreenManager != null)
                AddAvatarCard(e.Gamer);
        }

        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            gameFont = content.Load<SpriteFont>(@"Assets\fonts\calibri32");
            font = content.Load<SpriteFont>(@"Assets\fonts\calibri20");

            // For each gamer already signed in, clears any old ready entry so everyone starts not
            // ready, then builds that gamer's card.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {

                // Stepping i back after a removal keeps the element that shifted into slot i from
                // being skipped.
                for (int i = 0; i < gamersReady.Count; i++)
                {
                    if (gamersReady[i] == gamer.Gamertag)
                    {
                        gamersReady.RemoveAt(i);
                        i--;
                    }
                }
                AddAvatarCard(gamer);
            }


            ScreenManager.Game.ResetElapsedTime();
        }
        public override void UnloadContent()
        {
            // A new delegate to the same method on the same instance compares equal, so this
            // detaches the handlers. The static events would otherwise keep reaching this screen
            // after it closes.
            SignedInGamer.SignedIn -= new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
            SignedInGamer.SignedOut -= new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
            content.Unload();
        }

        #endregion Initialization

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            
            if (IsActive)
            {
                foreach (AvatarCard card in AvatarCards)
                {
                    // Looks up each card's gamer by its player index to get that gamer's ready
                    // state.
                    bool userReady = IsReady(Gamer.SignedInGamers[card.PlayerIndex].Gamertag);

                    if (userReady)
                    {
                        AvatarAnimationPreset preset = AvatarAnimationPreset.Clap;
                        // Play runs only when the preset changes, so the current animation is not
                        // restarted every frame.
                        if (card.lastPreset != preset)
                        {
                            card.BlendedAvatarAnimation.Play(new AvatarAnimation(preset));
                            card.lastPreset = preset;
                        }
                    }
                    else
                    {
                        AvatarAnimationPreset preset;
                        // Not-ready gamers yawn, with the male or female variant chosen from the
                        // avatar's body type.
                        if (card.AvatarDescription.BodyType == AvatarBodyType.Male)
                        {
                            preset = AvatarAnimationPreset.MaleYawn;
                        }
                        else
                        {
                            preset = AvatarAnimationPreset.FemaleYawn;
                        }

                        if (card.lastPreset != preset)
                        {
                            card.BlendedAvatarAnimation.Play(new AvatarAnimation(preset));
                            card.lastPreset = preset;
                        }
                    }
                    // Advances the card with this frame's time and ready state; Draw later reads
                    // the card's CurrentFrame.
                    card.Update(gameTime, ScreenManager.GraphicsDevice, userReady, ScreenManager.SpriteBatch, font);
                }
            }
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // Polls every slot up to InputState.MAXINPUTS whatever the controlling player, so each
            // pad acts for its own gamer.
            for (int i = 0; i < InputState.MAXINPUTS; i++)
            {
                HandlePlayerInput(input, (PlayerIndex)i);
            }
        }

        bool HandlePlayerInput(InputState input, PlayerIndex playerIndex)
        {
            KeyboardState keyState = input.CurrentKeyboardStates[(int)playerIndex];
            GamePadState gamePadState = input.CurrentGamePadStates[(int)playerIndex];
            PlayerIndex pressedIndex;

            //ready up when user hits A
            if (input.IsMenuSelect(playerIndex, out pressedIndex))
            {
                // play player
                if (Gamer.SignedInGamers[playerIndex] != null)
                {
                    // Removes any existing copy of this gamer's tag before adding it, so repeated
                    // A presses leave a single entry.
                    for (int i = 0; i < gamersReady.Count; i++)
                    {
                        if (gamersReady[i] == Gamer.SignedInGamers[playerIndex].Gamertag)
                        {
                            gamersReady.RemoveAt(i);
                            i--;
                        }
                    }
                    gamersReady.Add(Gamer.SignedInGamers[playerIndex].Gamertag);
                }
                else if (!Guide.IsVisible)
                {
                    // A pad with no signed-in gamer opens the Guide's sign-in with one pane and
                    // online-only off, unless the Guide is already showing; the SignedIn event
                    // then adds the card.
                    Guide.ShowSignIn(1, false);
                }
            }
            //unready
            if (input.IsNewButtonPress(Buttons.X, playerIndex, out pressedIndex))
            {
                // X removes this gamer's tag; a pad with no gamer is ignored.
                if (Gamer.SignedInGamers[playerIndex] != null)
                {
                    for (int i = 0; i < gamersReady.Count; i++)
                    {
                        if (gamersReady[i] == Gamer.SignedInGamers[playerIndex].Gamertag)
                        {
                            gamersReady.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }


            if (input.IsStart(playerIndex, out pressedIndex))
            {
                // Start is honoured only from a pad whose gamer is in the ready list.
                bool gotGamer = false;
                if (Gamer.SignedInGamers[playerIndex] != null)
                {
                    for (int i = 0; i < gamersReady.Count; i++)
                    {
                        if (gamersReady[i] == Gamer.SignedInGamers[playerIndex].Gamertag)
                            gotGamer = true;
                    }
                }

                if (gotGamer)
                {
                    // remove any blanks from our list
                    for (int i = 0; i < gamersReady.Count; i++)
                    {
                        // Empty tags are dropped before the ready count is compared.
                        if (gamersReady[i].Length <= 0)
                        {
                            gamersReady.RemoveAt(i);
                            i--;
                        }
                    }

                    if (gamersReady.Count > 0)
                    {
                        // Compares ready tags with all signed-in gamers. With 2 of 3 ready, a
                        // Yes/No box owned by this pad appears and accepting it starts the game;
                        // with 3 of 3 the game starts at once.
                        if (gamersReady.Count < Gamer.SignedInGamers.Count)
                        {
                            MessageBoxScreen notAllPlayersReadyBox = new MessageBoxScreen(Resources.NotAllPlayersReady, MessageBoxScreen.MsgBoxButtons.YesNo);
                            notAllPlayersReadyBox.Accepted += ConfirmPlayMessageBoxAccepted;
                            ScreenManager.AddScreen(notAllPlayersReadyBox, playerIndex); 
                        }
                        else
                            StartGame(playerIndex); 
                    }
                }
            }


			// Cancel from any pad leaves the lobby, loading a new background and menu screen
			// through LoadingScreen.
			if (input.IsMenuCancel(playerIndex, out pressedIndex))
			{
				LoadingScreen.Load(
					ScreenManager, false, null, new BackgroundScreen(),
					new MenuScreen());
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

            // Each signed-in gamer is drawn at their own corner, and text lines move down by the
            // height of a measured "X".
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                bool userReady = IsReady(gamer.Gamertag);
                string readyStateText = Resources.NotReady;
                if (userReady)
                    readyStateText = Resources.Ready;

                Vector2 pos = playerPosition[(int)gamer.PlayerIndex];

                // Finds the card with this gamer's player index; cardIndex stays 0 when no card
                // matches.
                int cardIndex = 0;
                for (int i = 0; i < AvatarCards.Count; i++)
                {
                    if (gamer.PlayerIndex == AvatarCards[i].PlayerIndex)
                    {
                        cardIndex = i;
                        break;
                    }
                }

                // When the card has no frame, the text starts at the corner itself rather than
                // AVATARIMAGEWIDTH pixels to the right.
                if (AvatarCards[cardIndex].CurrentFrame != null)
                {
                    spriteBatch.Draw(AvatarCards[cardIndex].CurrentFrame, pos, Color.White);
                    pos.X += AVATARIMAGEWIDTH;
                }

                spriteBatch.DrawString(font, gamer.Gamertag + " " + readyStateText, pos, Color.Green);
                pos += new Vector2(0, font.MeasureString("X").Y);
                // Scores are looked up by gamertag; a gamer with no score record shows only the
                // name line and the button prompts.
                PlayerScore score = ScreenManager.PlayerScores.GetScore(gamer.Gamertag);
                if (score != null)
                {
                    spriteBatch.DrawString(font, "Session Score : " + score.Score, pos, Color.Green);
                    pos += new Vector2(0, font.MeasureString("X").Y);
                    spriteBatch.DrawString(font, string.Format("1st : {0}, 2nd : {1}", score.FirstPlaces, score.SecondPlaces), pos, Color.Green);
                    pos += new Vector2(0, font.MeasureString("X").Y);
                    spriteBatch.DrawString(font, string.Format("3rd : {0}, 4th : {1}",score.ThirdPlaces, score.FourthPlaces), pos, Color.Green);
                    pos += new Vector2(0, font.MeasureString("X").Y);
                }

                // Ready gamers see X to unready and Start to begin, while the others see A to
                // ready, each on its own line.
                if (userReady)
                {
                    ButtonHelper.Draw(ScreenManager.SmallX, Resources.NotReady, spriteBatch, ButtonHelper.TextAlignment.Middle, ButtonHelper.TextPosition.Right, pos, font, Color.Green, 0.5f);
                    pos += new Vector2(0, font.MeasureString("X").Y);
                    ButtonHelper.Draw(ScreenManager.SmallStart, Resources.Begin, spriteBatch, ButtonHelper.TextAlignment.Middle, ButtonHelper.TextPosition.Right, pos, font, Color.Green, 0.25f);
                    pos += new Vector2(0, font.MeasureString("X").Y);
                }
                else
                {
                    ButtonHelper.Draw(ScreenManager.SmallA, Resources.Ready, spriteBatch, ButtonHelper.TextAlignment.Middle, ButtonHelper.TextPosition.Right, pos, font, Color.Green, 0.5f);
                    pos += new Vector2(0, font.MeasureString("X").Y);
                }
            }

            // Each corner whose player index has no signed-in gamer gets a join prompt, 128 + 64 =
            // 192 pixels right of the corner.
            List<int> indexesNotSignedIn = NotSignedInIndexes();
            foreach (int index in indexesNotSignedIn)
            {
                Vector2 pos = new Vector2();
                pos = playerPosition[index];
                pos.X += AVATARIMAGEWIDTH/2 + 64;
                ButtonHelper.Draw(ScreenManager.SmallA, Resources.PressToJoin, spriteBatch, ButtonHelper.TextAlignment.Middle, ButtonHelper.TextPosition.Right, pos, font, Color.Green, 0.5f);
            }

            // Uses the intro screen's right-aligned layout measured with the Accept text, then
            // drops one B icon height so the Back prompt sits lowest.
            buttonVector = new Vector2(ScreenManager.OrigTitleSafeArea.X + ScreenManager.OrigTitleSafeArea.Width -
                (ScreenManager.SmallA.Width + ScreenManager.Font.MeasureString(Resources.Accept).X + 25), ScreenManager.OrigTitleSafeArea.Y + ScreenManager.OrigTitleSafeArea.Height - ScreenManager.SmallA.Height - ScreenManager.SmallB.Height - 25);
            buttonVector.Y += ScreenManager.SmallB.Height;
            ButtonHelper.Draw(ScreenManager.SmallB, Resources.Back, spriteBatch, ButtonHelper.TextAlignment.Middle, ButtonHelper.TextPosition.Right, buttonVector, ScreenManager.Font, Color.White);

            spriteBatch.End();

            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

        /// <summary>
        /// Runs when the not-all-ready box is accepted and starts the game for the pad that
        /// confirmed it.
        /// </summary>
        void ConfirmPlayMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            StartGame(e.PlayerIndex);
        }
        void StartGame(PlayerIndex pIndex)
        {
            // Fills the seats left up to four: 1 ready gives 3 and 4 ready gives 0. The value is
            // forced to 0 when AI is off in GameSettings.
            int minAI = (4-gamersReady.Count);

            if (!ScreenManager.GameSettings.AIActive)
                minAI = 0;
             
            // Stops playback only when the active song in the queue has this asset name.
            if (MediaPlayer.Queue.ActiveSong != null && MediaPlayer.Queue.ActiveSong.Name == @"Assets\Audio\Wavs\Malt Shop Bop")
                MediaPlayer.Stop();

            // Clears both scoring flags before a game loads; ABIntroScreen sets ScoringExplained
            // again when its last image is accepted.
            ScreenManager.ScoringExplained = false;
            ScreenManager.ScoringActive = false;
            if (this.selectedGame == GameType.AvatarBanker)
            {
                // Each game screen gets the ready gamertags. AvatarBanker and RareCoins also get
                // the computed minAI, while Sniper and Invaders get MINAI and false.
                LoadingScreen.Load(ScreenManager, true, null, new ABPlayGame(this.gamersReady, minAI));
            }
            else if (this.selectedGame == GameType.Sniper)
            {
                LoadingScreen.Load(ScreenManager, true, null, new SniperScreen(this.gamersReady, MINAI, false));
            }
            else if (selectedGame == GameType.RareCoins)
            {
                LoadingScreen.Load(ScreenManager, true, null, new RareCoins(this.gamersReady, minAI));
            }
            else if (selectedGame == GameType.Invaders) 
            {
                LoadingScreen.Load(ScreenManager, true, null, new InvaderScreen(this.gamersReady, MINAI, false));
            }
        }

        /// <summary>
        /// Player indices of all signed-in gamers, in SignedInGamers order.
        /// </summary>
        public List<int> SignedInIndexes()
        {
            List<int> indexesSignedIn = new List<int>();
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                indexesSignedIn.Add((int)gamer.PlayerIndex);
            }
            return indexesSignedIn;
        }

        /// <summary>
        /// Starts from all four indices and removes each one found in SignedInIndexes. With 0 and 2
        /// signed in, it returns 1 and 3.
        /// </summary>
        public List<int> NotSignedInIndexes()
        {
            List<int> indexesSignedIn = new List<int>();
            indexesSignedIn = SignedInIndexes();
            List<int> indexesNotSignedIn = new List<int>();
            indexesNotSignedIn.Add(0);
            indexesNotSignedIn.Add(1);
            indexesNotSignedIn.Add(2);
            indexesNotSignedIn.Add(3);

            for (int i = 0; i < indexesNotSignedIn.Count; i++)
            {
                foreach (int signedInIndex in indexesSignedIn)
                {
                    if (signedInIndex == indexesNotSignedIn[i])
                    {
                        indexesNotSignedIn.RemoveAt(i);
                        i--;
                        // Removing the first element makes i -1, and indexing with -1 would throw,
                        // so the inner loop stops; the outer increment brings i back to 0.
                        if (i < 0)
                            break;
                    }
                }
            }
            return indexesNotSignedIn;
        }
        
        /// <summary>
        /// Matches the tag against every entry in gamersReady; returns false for a tag not in the
        /// list, including when the list is empty.
        /// </summary>
        public bool IsReady(string gamerTag)
        {
            foreach (string gamer in gamersReady)
            {
                if (gamerTag == gamer)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the card's avatar description and renderer from the gamer's avatar data,
        /// initializes it with this screen's content manager, and records the gamer's index, tag
        /// and picture. It needs ScreenManager and content, which exist only from LoadContent on.
        /// </summary>
        void AddAvatarCard(SignedInGamer gamer)
        {
            AvatarCard newAvatarCard = new AvatarCard();
            newAvatarCard.AvatarDescription = new AvatarDescription(gamer.Avatar.Description);
            newAvatarCard.AvatarRenderer = new AvatarRenderer(newAvatarCard.AvatarDescription);
            newAvatarCard.Initialize(this.ScreenManager.GraphicsDevice, content);
            newAvatarCard.PlayerIndex = gamer.PlayerIndex;
            newAvatarCard.GamerTag = gamer.Gamertag;
            newAvatarCard.GamerPic = gamer.GetProfile().GamerPicture;
            AvatarCards.Add(newAvatarCard);
        }

        void NotAvailableMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
        }
    }
}
