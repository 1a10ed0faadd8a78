/*
 * Runs a timed shooting mini-game: each player moves a coloured reticle with the left stick and
 * fires with the right shoulder button at avatar sprite cards that move across the screen, scoring
 * points per hit. Play moves from Welcome to Game to Score through currentStage. HandleInput
 * advances the stages on right-shoulder presses, and Update counts gameLength down and replaces
 * cards that leave the screen. LoadContent must run first: it loads assets, sets the shared View
 * and Projection that new cards read, creates the starting cards and one SniperPlayer per gamer
 * tag. UnloadContent copies each player's score into ScreenManager.MiniGameScores, restarts the
 * theme music and stops vibration.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework.Media;

namespace AvatarBanker
{
    /// <summary>
    /// A screen driven by the screen manager through LoadContent, Update, HandleInput, Draw and
    /// UnloadContent. All game state lives in the instance fields below.
    /// </summary>
    class SniperScreen : GameScreen
    {
        //Current 2D Stage
        enum Stage
        {
            /// <summary>
            /// The value 0 is the enum default, so a new screen starts on the instructions overlay
            /// until a player presses the right shoulder button.
            /// </summary>
            Welcome = 0,
            Game = 1,
            Score = 2
        }
        /// <summary>
        /// Read by Update, HandlePlayerInput and Draw2D to pick what runs each frame.
        /// HandlePlayerInput moves it from Welcome to Game, and Update moves it from Game to Score.
        /// </summary>
        Stage currentStage;

        /// <summary>
        /// Added once for each card a shot hits, so three hits give a score of 300.
        /// </summary>
        const int SCOREPERHIT = 100;

        /// <summary>
        /// Number of cards created in LoadContent. Update adds one new card for each card it
        /// removes, so the count returns to this value after each Game-stage update.
        /// </summary>
        const int MAXBANKERS = 5;

        /// <summary>
        /// Pixels the reticle moves per input call at full stick deflection. A stick value of 0.5
        /// moves it 1.875 pixels.
        /// </summary>
        const float RETICLESPEED = 3.75f;

        //Particle Related
        Random random = new Random();
        List<Model> particleModels = new List<Model>();
        Particles3D particles = new Particles3D();

        //3d Related
        Camera3D currentCamera = new Camera3D();
        /// <summary>
        /// LoadAssets points both currentCamera and targetCamera at the same mainCamera object.
        /// </summary>
        Camera3D targetCamera = new Camera3D();
        Camera3D mainCamera = new Camera3D();

        Vector3 cameraDirection = Vector3.Zero;
        Vector3 cameraRotation = Vector3.Zero;

        /// <summary>
        /// Created only when null in LoadContent, and unloaded in UnloadContent. Everything loaded
        /// through it is released there, including the fonts, textures and card animation data.
        /// </summary>
        ContentManager content;

        //AI Related
        List<AvatarSpriteCard> AvatarCards = new List<AvatarSpriteCard>();

        /// <summary>
        /// Filled in gamer-tag order in LoadContent. It is sorted with SniperPlayer's own
        /// comparison when the timer runs out, so the score list is drawn in that order.
        /// </summary>
        List<SniperPlayer> SniperPlayers = new List<SniperPlayer>();

        /// <summary>
        /// Of these fonts, the drawing code here uses calibri28 for the timer and the in-game
        /// scores.
        /// </summary>
        SpriteFont calibri70;
        SpriteFont calibri60;
        SpriteFont calibri50;
        SpriteFont calibri28;
        SpriteFont calibri24;
        SpriteFont calibri22;
        SpriteFont calibri10;

        List<BowlerObject> bowlers = new List<BowlerObject>();

        //Screen Related
        float aspectRatio;

        SpriteBatch spriteBatch;

        Texture2D sniperScope;
        Model bowlerModel;
        List<string> gamerTags = new List<string>();
        /// <summary>
        /// Seconds left in the Game stage. Update lowers it by each frame's elapsed time, and
        /// Draw2D shows its whole-number part.
        /// </summary>
        float gameLength;

        /// <summary>
        /// Starts as true, so a screen built with the two-argument constructor closes itself from
        /// the Score stage instead of loading the menu.
        /// </summary>
        bool returnToGame = true;

        /// <summary>
        /// One start point per player slot, filled in LoadContent. Players take slots in gamer-tag
        /// order.
        /// </summary>
        Vector2[] reticleStartPositions = new Vector2[4];

        Texture2D background;

        /// <summary>
        /// Stores the players, round length and exit behaviour. Content is not loaded until the
        /// screen manager calls LoadContent.
        /// </summary>
        public SniperScreen(List<string> gamerTags, float gameLength, bool returnToGame)
            : base()
        {
            this.gamerTags = gamerTags;
            this.gameLength = gameLength;
            this.returnToGame = returnToGame;
            this.TransitionOnTime = TimeSpan.FromSeconds(0.25);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.25);
        }

        /// <summary>
        /// Same as the other constructor but leaves returnToGame at its default of true.
        /// </summary>
        public SniperScreen(List<string> gamerTags, float gameLength)
            : base()
        {
            this.gamerTags = gamerTags;
            this.gameLength = gameLength;
            this.TransitionOnTime = TimeSpan.FromSeconds(0.25);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.25);
        }

        public override void LoadContent()
        {
            // Shares the screen manager's SpriteBatch, so Draw2D must pair its own Begin and End
            // calls.
            spriteBatch = ScreenManager.SpriteBatch;

            // Keeps an existing manager if LoadContent runs again on the same screen instead of
            // creating a second one.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            calibri70 = content.Load<SpriteFont>("Assets\\fonts\\calibri70");
            calibri60 = content.Load<SpriteFont>("Assets\\fonts\\calibri60");
            calibri50 = content.Load<SpriteFont>("Assets\\fonts\\calibri50");
            calibri28 = content.Load<SpriteFont>("Assets\\fonts\\calibri28");
            calibri24 = content.Load<SpriteFont>("Assets\\fonts\\calibri24");
            calibri22 = content.Load<SpriteFont>("Assets\\fonts\\calibri22");

            calibri10 = content.Load<SpriteFont>("Assets\\fonts\\calibri10");

            sniperScope = content.Load<Texture2D>("Assets\\mini\\sniperScope");

            bowlerModel = content.Load<Model>("Assets\\3DModels\\banks\\bowler");

            background = content.Load<Texture2D>("Assets\\BackGrounds\\2DBackground");

            // Must come before the AddAvatarCard loop, because each card is built from the View
            // and Projection matrices that LoadAssets writes to ScreenManager.
            LoadAssets();
            // Pauses the named song if it is the active song. UnloadContent checks for the same
            // name to start the theme music again.
            if (MediaPlayer.Queue.ActiveSong != null
    && MediaPlayer.Queue.ActiveSong.Name == "Assets\\Audio\\Wavs\\Shiny Tech2")
            {
                MediaPlayer.Pause();
            }

            for (int i = 0; i < MAXBANKERS; i++)
            {
                AddAvatarCard();
            }            

            // Reticles start at eighths of the title-safe width, using integer division. With a
            // safe area at X 64 and width 1152, startx is 208, spacing is 144, and the four starts
            // are 208, 352, 496 and 640, all at half the viewport height.
            float startx = ScreenManager.ViewPort.TitleSafeArea.X + (ScreenManager.ViewPort.TitleSafeArea.Width / 8);

            float posSpace = ScreenManager.ViewPort.TitleSafeArea.Width / 8;

            for (int i = 0; i < 4; i++)
            {
                reticleStartPositions[i] = new Vector2(startx + (posSpace * i), ScreenManager.ViewPortRect.Height/2);
            }

            // Join order of the current tag. It picks both the start position and the colour.
            int k = 0;

            //Set Player Positions
            foreach (string player in gamerTags)
            {
                SniperPlayer newPlayer = new SniperPlayer();

                newPlayer.GamerTag = player;

                newPlayer.ScopePosition = reticleStartPositions[k];

                // Colours follow join order: red, blue, orange and purple. The default case gives
                // red.
                switch (k)
                {
                    case (0):
                        newPlayer.Color = Color.Red;
                        break;
                    case (1):
                        newPlayer.Color = Color.Blue;
                        break;
                    case (2):
                        newPlayer.Color = Color.Orange;
                        break;
                    case(3):
                        newPlayer.Color = Color.Purple;
                        break;
                    default:
                        newPlayer.Color = Color.Red;
                        break;
                }

                // Copies the profile picture of the signed-in gamer whose tag matches. If no
                // signed-in gamer matches, GamerPic is not assigned here.
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (gamer.Gamertag == player)
                        newPlayer.GamerPic = gamer.GetProfile().GamerPicture;
                }

                SniperPlayers.Add(newPlayer);

                k++;
            }

            // Discards the time spent loading, so the first Update does not see one long frame and
            // jump the countdown.
            ScreenManager.Game.ResetElapsedTime();
        }

        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        {
            // Restarts the current theme song when nothing is queued or when the queued song is
            // the one LoadContent paused. Any other active song is left alone.
            if (MediaPlayer.Queue.ActiveSong == null)
                MediaPlayer.Play(ScreenManager.ThemeMusic[ScreenManager.CurrentThemeSong].Song);
            else
            {
                if (MediaPlayer.Queue.ActiveSong.Name == "Assets\\Audio\\Wavs\\Shiny Tech2")
                    MediaPlayer.Play(ScreenManager.ThemeMusic[ScreenManager.CurrentThemeSong].Song);
            }
            // Write Mini Game Scores
            ScreenManager.MiniGameScores = new List<MiniGameScore>();

            foreach (SniperPlayer sniper in SniperPlayers)
            {
                MiniGameScore tempScore = new MiniGameScore();
                tempScore.GamerTag = sniper.GamerTag;
                tempScore.Score = sniper.Score;

                ScreenManager.MiniGameScores.Add(tempScore);
            }


            // Stops every controller's motor, so a shot fired just before leaving does not keep
            // rumbling.
            SetAllVibrateOff();
            content.Unload();
        }

        /// <summary>
        /// Sets both motors on all four pad indices to zero, whether or not a pad is in use.
        /// </summary>
        static void SetAllVibrateOff()
        {
            GamePad.SetVibration(PlayerIndex.One, 0.0f, 0.0f);
            GamePad.SetVibration(PlayerIndex.Two, 0.0f, 0.0f);
            GamePad.SetVibration(PlayerIndex.Three, 0.0f, 0.0f);
            GamePad.SetVibration(PlayerIndex.Four, 0.0f, 0.0f);
        }

        /// <summary>
        /// Does work only while the screen is active, and only in the Game stage. Welcome and Score
        /// wait for HandlePlayerInput to change the stage.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive)
            {
                switch (currentStage)
                {
                    case Stage.Game:

                        // With a 60 fps step of about 0.0167 seconds, 60.0 becomes about 59.983.
                        gameLength -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                        // Switches to Score once the timer reaches zero, sorts the players for the
                        // results list and stops rumble. The rest of this update still runs once.
                        if (gameLength <= 0)
                        {
                            currentStage = Stage.Score;

                            SniperPlayers.Sort();

                            SetAllVibrateOff();
                        }

                        // Counts down rumble only for gamers who are both signed in and taking
                        // part. The pad is switched off in the frame RumbleTime crosses zero; a
                        // 0.25-second rumble lasts about 15 frames at 60 fps.
                        foreach (SniperPlayer player in SniperPlayers)
                        {
                            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                            {
                                if (IsTakingPart(gamer.Gamertag) && gamer.Gamertag == player.GamerTag)
                                {
                                    if (player.RumbleTime > 0)
                                    {
                                        player.RumbleTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                                        if (player.RumbleTime <= 0)
                                            GamePad.SetVibration(gamer.PlayerIndex, 0.0f, 0.0f);
                                    }
                                }
                            }
                        }

                        //Do AI Related Updates
                        UpdateAI(gameTime);

                        //Update Card Positions
                        int cardsGone = 0;
                        // Each card updates its own animation and frame. A card is removed once
                        // its X leaves the range -75 to 1355, a fixed range that does not depend
                        // on the viewport size.
                        for (int i = 0; i < AvatarCards.Count; i++)
                        {
                            AvatarCards[i].Update(gameTime, ScreenManager.GraphicsDevice, ScreenManager.SpriteBatch);
                            if (AvatarCards[i].Position.X > 1280 + 75 || AvatarCards[i].Position.X < -75)
                            {
                                // The card's render target and renderer are disposed before the
                                // card is dropped from the list, so their graphics resources are
                                // released.
                                AvatarCards[i].RenderTarget.Dispose();
                                AvatarCards[i].AvatarRenderer.Dispose();
                                AvatarCards.RemoveAt(i);

                                // Steps back after RemoveAt so the card that moved into slot i is
                                // not skipped.
                                i--;

                                cardsGone++;
                            }
                        }
                        // Replacements are added after the loop because AddAvatarCard re-sorts the
                        // list, which would reorder cards while the loop is still indexing them.
                        for (int i = 0; i < cardsGone; i++)
                            AddAvatarCard();

                        break;

                    case Stage.Welcome:

                        break;

                    case Stage.Score:
                        break;
                }
            }
        }

        private void UpdateAI(GameTime gameTime)
        {


        }

        /// <summary>
        /// Throws on null input. A pause request from any player opens the pause menu and ends
        /// input handling for this frame. Otherwise each signed-in gamer who is taking part is
        /// handled in turn.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // Passing null checks every player index.
            if (input.IsPauseGame(null))
            {
                ScreenManager.AddScreen(new PauseMenuScreen(), null);
                return;
            }

            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (IsTakingPart(gamer.Gamertag))
                    HandlePlayerInput(input, gamer.PlayerIndex, gamer, gameTime);
            }
        }

        /// <summary>
        /// Handles one controller: it checks for pause or a lost pad, nudges the central bank with
        /// the right stick, then runs the current stage's actions for this gamer.
        /// </summary>
        private bool HandlePlayerInput(InputState input, PlayerIndex playerIndex,SignedInGamer gamer, GameTime gameTime)
        {
            bool exit = false;

            KeyboardState currentKeyboardState = input.CurrentKeyboardStates[(int)playerIndex];
            PlayerIndex player;
            GamePadState currentGamePadState = input.CurrentGamePadStates[(int)playerIndex];

            // Counts as disconnected only on the frame a pad that was connected last frame is no
            // longer connected. That triggers the same pause as the pause button.
            bool gamePadDisconnected = !currentGamePadState.IsConnected &&
                                        input.GamePadWasConnected[(int)playerIndex];

            if (input.IsPauseGame(playerIndex) || gamePadDisconnected)
            {
                SetAllVibrateOff();
                ScreenManager.AddScreen(new PauseMenuScreen(), playerIndex);
                return false;
            }
            
            Vector2 rightThumb = currentGamePadState.ThumbSticks.Right;

            Vector2 leftThumb = currentGamePadState.ThumbSticks.Left;

            // Happens in every stage. At full deflection the right stick moves CentralBank by 0.01
            // units per call.
            ScreenManager.CentralBank.Position.X += rightThumb.X * 0.01f;
            ScreenManager.CentralBank.Position.Y += rightThumb.Y * 0.01f;

            switch (currentStage)
            {
                case Stage.Game:

                    foreach (SniperPlayer sniper in SniperPlayers)
                    {
                        if (sniper.GamerTag == gamer.Gamertag)
                        {

                            // Stick Y is positive when pushed up while screen Y grows downward, so
                            // Y is negated to move the reticle up.
                            sniper.ScopePosition.X += leftThumb.X * RETICLESPEED;
                            sniper.ScopePosition.Y += -leftThumb.Y * RETICLESPEED;

                            // Keeps the reticle centre inside the viewport, from 0 to its width
                            // and from 0 to its height.
                            sniper.ScopePosition.X = MathHelper.Clamp(sniper.ScopePosition.X, 0, ScreenManager.ViewPortRect.Width);
                            sniper.ScopePosition.Y = MathHelper.Clamp(sniper.ScopePosition.Y, 0, ScreenManager.ViewPortRect.Height);

                            input.IsNewButtonPress(Buttons.DPadUp, playerIndex, out player);

                            input.IsNewButtonPress(Buttons.DPadDown, playerIndex, out player);

                            input.IsNewButtonPress(Buttons.DPadLeft, playerIndex, out player);

                            input.IsNewButtonPress(Buttons.DPadRight, playerIndex, out player);

                            // A shot tests the reticle against every card, plays the shot sound,
                            // starts a 0.25-second full rumble and kicks the reticle off its aim.
                            if (input.IsNewButtonPress(Buttons.RightShoulder, playerIndex, out player))
                            {
                                for (int i = 0; i < AvatarCards.Count; i++)
                                {
                                    // Inclusive bounds test against the card's HitRect. With
                                    // HitRect (100, 50, 40, 40), a reticle at (140, 90) still
                                    // hits. IsHit stops a card from scoring twice, but overlapping
                                    // unhit cards under the reticle all score in the same shot.
                                    if (!AvatarCards[i].IsHit && sniper.ScopePosition.X >= AvatarCards[i].HitRect.X && sniper.ScopePosition.X <= AvatarCards[i].HitRect.X + AvatarCards[i].HitRect.Width
                                       && sniper.ScopePosition.Y >= AvatarCards[i].HitRect.Y && sniper.ScopePosition.Y <= AvatarCards[i].HitRect.Y + AvatarCards[i].HitRect.Height)
                                    {
                                        sniper.Score += SCOREPERHIT;

                                        AvatarCards[i].AvatarHit();
                                    }

                                    // Checked for every card, hit or not. A reticle inside
                                    // MissRect plays the "ouch" cue.
                                    if (sniper.ScopePosition.X >= AvatarCards[i].MissRect.X && sniper.ScopePosition.X <= AvatarCards[i].MissRect.X + AvatarCards[i].MissRect.Width
                                       && sniper.ScopePosition.Y >= AvatarCards[i].MissRect.Y && sniper.ScopePosition.Y <= AvatarCards[i].MissRect.Y + AvatarCards[i].MissRect.Height)
                                    {
                                        ScreenManager.SoundBank.PlayCue("ouch");
                                    }
                                }


                                // Played once per shot, however many cards were hit.
                                ScreenManager.SoundBank.PlayCue("singleShot");

                                GamePad.SetVibration(playerIndex, 1.0f, 1.0f);

                                // Update counts this down and turns the motor off when it reaches
                                // zero.
                                sniper.RumbleTime = 0.25f;
                                // Random.Next(20) gives 0 to 19, so each shot moves the reticle up
                                // to 19 pixels right and up to 19 pixels up. It is clamped back
                                // inside the viewport on the next input call.
                                sniper.ScopePosition.X += random.Next(20);
                                sniper.ScopePosition.Y -= random.Next(20);
                            }
                        }
                    }


                    break;

                case Stage.Welcome:

                    // The first participating player to press the right shoulder button starts the
                    // round for everyone.
                    if (input.IsNewButtonPress(Buttons.RightShoulder, playerIndex, out player))
                    {
                        currentStage = Stage.Game;
                    }

                    break;

                case Stage.Score:

                    if (input.IsNewButtonPress(Buttons.RightShoulder, playerIndex, out player))
                    {
                        // Either closes this screen to return to the screen beneath it, or loads
                        // the background and menu screens through the loading screen.
                        if (returnToGame)
                            ExitScreen();
                        else
                            LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new MenuScreen());
                    }

                    break;
            }

            return exit;
        }

        /// <summary>
        /// Reads the current gamepad and keyboard state for the given player.
        /// </summary>
        /// <param name="player">AvatarDude object</param>
        /// <param name="playerIndex">Player index</param>
        private void ReadPlayerInputs(AvatarDude player, PlayerIndex playerIndex)
        {
            GamePadState gpState = GamePad.GetState(playerIndex);
            KeyboardState keyState = Keyboard.GetState(playerIndex);
        }

        /// <summary>
        /// Clears the screen, draws the 2D stage, then fades toward black by the transition amount
        /// while the screen moves on or off.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, Color.CornflowerBlue, 0, 0);

            Draw2D(gameTime);

            // If the game is transitioning on or off, fade it out to black.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

        private void Draw2D(GameTime gameTime)
        {
            // NonPremultiplied blending treats colour alpha as straight alpha, so the 200-alpha
            // black overlay dims the background as intended.
            spriteBatch.Begin(
                    SpriteSortMode.Deferred,
                    BlendState.NonPremultiplied);

            // Stretched over the whole viewport before anything else, so later sprites draw over
            // it.
            spriteBatch.Draw(background, ScreenManager.ViewPortRect, Color.White);

            switch (currentStage)
            {
                case Stage.Game:
                    DrawAI(gameTime);
                    
                    //GamerPic Drawing Position
                    Vector2 drawPos = new Vector2(ScreenManager.ViewPort.TitleSafeArea.X, ScreenManager.ViewPort.TitleSafeArea.Y);
                    // The cast truncates, so 12.7 seconds left shows as 12.
                    int seconds = (int)gameLength;

                    // Centres the timer text horizontally at the top of the title-safe area, using
                    // the width of the digits drawn.
                    Vector2 timerPos = new Vector2(ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.X + ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Width / 2 - calibri28.MeasureString(seconds.ToString()).X / 2
                                                    , ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Y);

                    spriteBatch.DrawString(calibri28, seconds.ToString(), timerPos, Color.YellowGreen);

                    foreach (SniperPlayer player in SniperPlayers)
                    {
                        // The origin at the texture centre makes ScopePosition the middle of the
                        // scope, which matches the point the shot hit test uses.
                        spriteBatch.Draw(sniperScope, player.ScopePosition, null, player.Color, 0.0f, new Vector2(sniperScope.Width / 2, sniperScope.Height / 2), 1f, SpriteEffects.None, 0.0f);

                        // The HUD runs left to right: picture, 10-pixel gap, score centred on the
                        // picture's height, 25-pixel gap. With a 64-pixel picture and a
                        // 50-pixel-wide score, the next player starts 149 pixels further right.
                        spriteBatch.Draw(player.GamerPic, drawPos, Color.White);

                        drawPos.X += (player.GamerPic.Width + 10);

                        float scorePos = (player.GamerPic.Height / 2) - calibri28.MeasureString(player.Score.ToString()).Y / 2;

                        spriteBatch.DrawString(calibri28, player.Score.ToString(), drawPos + new Vector2(0, scorePos), player.Color);

                        drawPos.X += (calibri28.MeasureString(player.Score.ToString()).X + 25);
                    }

                    break;
                case Stage.Welcome:
                    //Background
                    Color colour = Color.Black;

                    // Black at alpha 200 of 255 dims the background behind the instructions panel.
                    Color darkColour = new Color(colour.R, Color.Black.G, Color.Black.B, (byte)200);

                    spriteBatch.Draw(ScreenManager.BlankTexture, ScreenManager.ViewPortRect, darkColour);

                    // Centres the HowToTex panel in the viewport. Text then starts 25 pixels in
                    // from its top-left corner.
                    Vector2 howtoPos = new Vector2(ScreenManager.ViewPort.Width / 2 - ScreenManager.HowToTex.Width / 2, ScreenManager.ViewPort.Height / 2 - ScreenManager.HowToTex.Height / 2);

                    spriteBatch.Draw(ScreenManager.HowToTex, howtoPos, Color.White);

                    howtoPos = howtoPos + new Vector2(25, 25);
                    spriteBatch.DrawString(ScreenManager.Incised20,
                        "There are too many bankers in the\n" +
                        "world...\n" +
                        "Scare as many away as you can by\n" +
                        "shooting off their stupid bowler\n" +
                        "hats!\n\n" +
                        "There is only so much cash you can\n" +
                        "get your hands on and you need to \n" +
                        "frighten away the competition\n" +
                        "before the bank regulators shut\n" +
                        "you down!\n\n", howtoPos, Color.Black);

                    // Moves the prompt down ten Incised24 line heights so it sits below the
                    // instruction paragraph.
                    howtoPos.Y += ScreenManager.Incised24.MeasureString("X").Y * 10;
                    // DrawText draws the '#' as the ScreenManager.SmallA texture instead of a
                    // character.
                    DrawText("Press # to continue", howtoPos, ref spriteBatch, ref ScreenManager.Incised24);

                    break;
                case Stage.Score:

                    Color colour2 = Color.Black;

                    Color darkColour2 = new Color(colour2.R, Color.Black.G, Color.Black.B, (byte)200);

                    // Uses the same dimmed overlay and centred panel as the Welcome stage.
                    spriteBatch.Draw(ScreenManager.BlankTexture, ScreenManager.ViewPortRect, darkColour2);

                    Vector2 plistP = new Vector2(ScreenManager.ViewPort.Width / 2 - ScreenManager.HowToTex.Width / 2, ScreenManager.ViewPort.Height / 2 - ScreenManager.HowToTex.Height / 2);

                    spriteBatch.Draw(ScreenManager.HowToTex, plistP, Color.White);

                    plistP = plistP + new Vector2(25, 25);

                    // One row per player, in the order left by the sort when the round ended. Each
                    // row moves down by the picture height plus 25 pixels.
                    foreach (SniperPlayer player in SniperPlayers)
                    {
                        spriteBatch.Draw(player.GamerPic, plistP, Color.White);

                        float scorePos = (player.GamerPic.Height / 2) - calibri28.MeasureString(player.Score.ToString()).Y / 2;

                        float drawWidth = player.GamerPic.Width;

                        spriteBatch.DrawString(ScreenManager.Incised20, player.Score.ToString(), plistP + new Vector2(drawWidth, scorePos), player.Color);

                        plistP.Y += (player.GamerPic.Height + 25);
                    }

                    if (returnToGame)
                        DrawText("Press # to go back to+stealing the cash.", plistP, ref spriteBatch, ref ScreenManager.Incised24);
                    else
                        DrawText("Press # to continue.", plistP, ref spriteBatch, ref ScreenManager.Incised24);

                    break;

                
            }


            spriteBatch.End();
        }

        /// <summary>
        /// Applies bone, Y, X and Z rotations, translation, then scale. Because scale comes after
        /// translation, it scales the position too: scale 2 with position (1, 0, 0) places the
        /// model at (2, 0, 0).
        /// </summary>
        private void DrawModel(Matrix[] transforms, Model model, Vector3 rotation, Vector3 position, float scale)
        {
            //Draw the model, a model may have multiple meshes, so loop
            foreach (ModelMesh mesh in model.Meshes)
            {
                //This is where the mesh orientation is set, as well as our camera and projection
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();

                    effect.World = transforms[mesh.ParentBone.Index] *
                                        Matrix.CreateRotationY(rotation.Y) *
                                        Matrix.CreateRotationX(rotation.X) *
                                        Matrix.CreateRotationZ(rotation.Z) *
                                        Matrix.CreateTranslation(position) *
                                        Matrix.CreateScale(scale);

                    effect.View = ScreenManager.View;
                    effect.Projection = ScreenManager.Projection;
                }
                //Draw the mesh with the settings we have configured above
                mesh.Draw();
            }
        }

        /// <summary>
        /// Draw supplied 3D object
        /// </summary>
        /// <param name="theObject"></param>
        private void DrawModel(Object3D theObject)
        {
            // Absolute bone transforms place each mesh relative to the model root, indexed by the
            // mesh's parent bone.
            Matrix[] transforms = new Matrix[theObject.Model.Bones.Count];
            theObject.Model.CopyAbsoluteBoneTransformsTo(transforms);

            //Draw the model, a model may have multiple meshes, so loop
            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {
                //This is where the mesh orientation is set, as well as our camera and projection
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();

                    // Scales, rotates about X, then Y, then Z, and translates last, so Position is
                    // not scaled.
                    effect.World = transforms[mesh.ParentBone.Index] *
                                        Matrix.CreateScale(theObject.Scale) *
                                        Matrix.CreateRotationX(theObject.Rotation.X) *
                                        Matrix.CreateRotationY(theObject.Rotation.Y) *
                                        Matrix.CreateRotationZ(theObject.Rotation.Z) *
                                        Matrix.CreateTranslation(theObject.Position);

                    effect.View = ScreenManager.View;
                    effect.Projection = ScreenManager.Projection;
                }
                //Draw the mesh with the settings we have configured above
                mesh.Draw();
            }
        }

        /// <summary>
        /// Like the Object3D overload, but uses only the object's Y rotation and the given position
        /// instead of its own.
        /// </summary>
        private void DrawModel(Object3D theObject, Vector3 newPosition)
        {
            Matrix[] transforms = new Matrix[theObject.Model.Bones.Count];
            theObject.Model.CopyAbsoluteBoneTransformsTo(transforms);

            //Draw the model, a model may have multiple meshes, so loop
            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {
                //This is where the mesh orientation is set, as well as our camera and projection
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();

                    effect.World = transforms[mesh.ParentBone.Index] *
                                        Matrix.CreateScale(theObject.Scale) *
                                        Matrix.CreateRotationY(theObject.Rotation.Y) *
                                        Matrix.CreateTranslation(newPosition);

                    effect.View = ScreenManager.View;
                    effect.Projection = ScreenManager.Projection;
                }
                //Draw the mesh with the settings we have configured above
                mesh.Draw();
            }
        }

        /// <summary>
        /// Ignores the object's stored rotation and uses the given Y angle and position.
        /// </summary>
        private void DrawModel(Object3D theObject, Vector3 newPosition, float yRotation)
        {
            Matrix[] transforms = new Matrix[theObject.Model.Bones.Count];
            theObject.Model.CopyAbsoluteBoneTransformsTo(transforms);

            //Draw the model, a model may have multiple meshes, so loop
            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {
                //This is where the mesh orientation is set, as well as our camera and projection
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();

                    effect.World = transforms[mesh.ParentBone.Index] *
                                        Matrix.CreateScale(theObject.Scale) *
                                        Matrix.CreateRotationY(yRotation) *
                                        Matrix.CreateTranslation(newPosition);

                    effect.View = ScreenManager.View;
                    effect.Projection = ScreenManager.Projection;
                }
                //Draw the mesh with the settings we have configured above
                mesh.Draw();
            }
        }

        /// <summary>
        /// Uses transforms supplied by the caller instead of allocating a new array each call. The
        /// array must hold absolute bone transforms for this model, with at least Bones.Count
        /// entries.
        /// </summary>
        private void DrawModel(Object3D theObject, Vector3 newPosition, float yRotation, ref Matrix[] transforms)
        {
            //Draw the model, a model may have multiple meshes, so loop
            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {
                //This is where the mesh orientation is set, as well as our camera and projection
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();

                    effect.World = transforms[mesh.ParentBone.Index] *
                                        Matrix.CreateScale(theObject.Scale) *
                                        Matrix.CreateRotationY(yRotation) *
                                        Matrix.CreateTranslation(newPosition);

                    effect.View = ScreenManager.View;
                    effect.Projection = ScreenManager.Projection;
                }
                //Draw the mesh with the settings we have configured above
                mesh.Draw();
            }
        }

        /// <summary>
        /// Set up the camera and the view and projection matrices.
        /// </summary>
        public void LoadAssets()
        {
            // Calculate Aspect Ratio
            aspectRatio = (ScreenManager.GraphicsDevice.Viewport.AspectRatio);

            // Define a camera to be used before the game starts
            mainCamera = new Camera3D();
            // Fixed camera looking along negative Z from about 13.56 units away at a target 2.23
            // units up.
            mainCamera.Name = "Main Camera";
            mainCamera.Target = new Vector3(0.0f, 2.2311985f, 0.0f);
            mainCamera.Position = new Vector3(0.01669476f, 2.498015f, 13.55645f);

            //// Set the current camera to above definition
            currentCamera = mainCamera;

            targetCamera = mainCamera;

            // Builds the view from the current camera and stores it on ScreenManager, where
            // DrawModel and AvatarSpriteCard construction read it.
            ScreenManager.View = Matrix.CreateLookAt(
                    currentCamera.Position,
                    currentCamera.Target,
                    currentCamera.Up);

            // 45-degree vertical field of view at the viewport's aspect ratio, with near and far
            // planes at 1 and 10000.
            ScreenManager.Projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f),
                aspectRatio,
                1.0f,
                10000.0f);
        }

        /// <summary>
        /// Draw AI Card related assets
        /// </summary>
        /// <param name="gameTime"></param>
        private void DrawAI(GameTime gameTime)
        {
            //Draw Avatars
            foreach (AvatarSpriteCard card in AvatarCards)
            {
                // Skips cards whose frame has not been produced yet, so a new card can exist
                // before it is visible.
                if (card.CurrentFrame != null)
                {
                    // Position is the sprite's top-left corner, since the origin is zero. The
                    // card's Effects can flip the frame.
                    spriteBatch.Draw(card.CurrentFrame, card.Position, null, Color.White, 0, Vector2.Zero, 1.0f, card.Effects, 0.0f);
                }
            }
        }

        /// <summary>
        /// Builds one card and adds it to AvatarCards. The card starts from the current View and
        /// Projection and gets a randomly chosen banker description, a renderer, and run and walk
        /// animations.
        /// </summary>
        private void AddAvatarCard()
        {
            AvatarSpriteCard newAvatar = new AvatarSpriteCard(ScreenManager.View, ScreenManager.Projection);

            // Random.Next(2) returns 0 or 1, so both cases are reached.
            switch (random.Next(2))
            {
                case (0):
                    newAvatar.AvatarDescription = new AvatarDescription(Bankers.GetBanker());
                    break;
                case (1):
                    newAvatar.AvatarDescription = new AvatarDescription(Bankers.GetAlternateBanker());
                    break;
            }

            newAvatar.AvatarRenderer = new AvatarRenderer(newAvatar.AvatarDescription);

            newAvatar.Initialize(ScreenManager.GraphicsDevice, content);

            // The ContentManager caches assets by name, so later cards get the already-loaded data
            // instead of reading the file again.
            CustomAvatarAnimationData animData = content.Load<CustomAvatarAnimationData>("Assets\\avataranimations\\Run");

            newAvatar.RunAnimation = new CustomAvatarAnimationPlayer(animData.Name, animData.Length, animData.Keyframes);

            animData = content.Load<CustomAvatarAnimationData>("Assets\\avataranimations\\Walk");

            newAvatar.WalkAnimation = new CustomAvatarAnimationPlayer(animData.Name, animData.Length, animData.Keyframes);

            AvatarCards.Add(newAvatar);

            // Keeps the list in the card type's comparison order after each add. DrawAI draws in
            // list order, so later cards draw over earlier ones.
            AvatarCards.Sort();
        }

        /// <summary>
        /// Linear, case-sensitive match against the tags given to the constructor. A tag that is
        /// not in the list returns false, so that gamer's input and rumble are ignored.
        /// </summary>
        public bool IsTakingPart(string tag)
        {
            foreach (string gamerTag in gamerTags)
            {
                if (tag == gamerTag) return true;
            }

            return false;
        }

        /// <summary>
        /// Draws text one character at a time, so special characters can become button textures.
        /// Characters '#', '*', '$', '~' and '£' draw ScreenManager textures and advance by their
        /// width; '+' starts a new line.
        /// </summary>
        private void DrawText(string text, Vector2 position, ref SpriteBatch spriteBatch, ref SpriteFont font)
        {
            string[] list = new string[text.Length];

            for (int i = 0; i < text.Length; i++)
                list[i] = text.Substring(i, 1);

            Vector2 start = position;

            foreach (string x in list)
            {
                switch (x)
                {
                    case "#":
                        spriteBatch.Draw(ScreenManager.SmallA, position, Color.White);
                        position.X += ScreenManager.SmallA.Width;
                        break;
                    case "*":
                        spriteBatch.Draw(ScreenManager.SmallB, position, Color.White);
                        position.X += ScreenManager.SmallB.Width;
                        break;
                    case "$":
                        spriteBatch.Draw(ScreenManager.SmallX, position, Color.White);
                        position.X += ScreenManager.SmallX.Width;
                        break;
                    case "~":
                        spriteBatch.Draw(ScreenManager.SmallBack, position, Color.White);
                        position.X += ScreenManager.SmallBack.Width;
                        break;
                    case "£":
                        spriteBatch.Draw(ScreenManager.SmallStart, position, Color.White);
                        position.X += ScreenManager.SmallStart.Width;
                        break;
                    case "+":
                        // Returns to the starting X and moves down by the font's line height,
                        // measured on '+'.
                        position.X = start.X;
                        position.Y += font.MeasureString(x).Y;
                        break;
                    default:
                        // Normal characters are drawn in black and advance by their measured
                        // width. "Press # to continue" draws six characters, then the SmallA
                        // texture, then the rest.
                        spriteBatch.DrawString(font, x, position, Color.Black);
                        position.X += font.MeasureString(x).X;
                        break;
                }
            }
        }
    }
}
