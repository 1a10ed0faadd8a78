/*
 * Runs a timed mini-game in the style of Space Invaders. Each listed gamer steers a piggy sprite
 * along the bottom of the screen and fires coins upward at a marching grid of banker avatars.
 * LoadContent builds the grid, the avatar cards that supply each banker's animated frame, and one
 * player per gamertag. Update, HandleInput and Draw then branch on a three-step stage that moves
 * from a welcome panel to play to a score panel. During play the grid sweeps sideways and drops a
 * row at each edge, and bullets rise and are tested against each live banker. The round ends when
 * the timer runs out or no banker is left, and UnloadContent hands the scores to
 * ScreenManager.MiniGameScores, restores the theme music and stops all rumble.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using CustomAvatarAnimation;

namespace AvatarBanker
{
    /// <summary>
    /// A screen pushed by the screen manager; all game state lives in its fields and is driven
    /// frame by frame through Update, HandleInput and Draw.
    /// </summary>
    class InvaderScreen :
        GameScreen
    {
        #region FIELDS
        /// <summary>
        /// Welcome shows the instructions, Game runs the round, and Score shows the results.
        /// Because Welcome is the first member, a new screen starts on it without any explicit
        /// assignment.
        /// </summary>
        private enum Stage
        {
            Welcome,
            Game,
            Score
        }
        /// <summary>
        /// Changed only by HandlePlayerInput (Welcome to Game on A) and by Update (Game to Score on
        /// timeout or when no enemies remain).
        /// </summary>
        private Stage currentStage;

        /// <summary>
        /// Created lazily in LoadContent and unloaded in UnloadContent, so every asset loaded
        /// through it shares the screen's lifetime.
        /// </summary>
        ContentManager content;
        private SpriteFont calibri70;
        private SpriteFont calibri60;
        private SpriteFont calibri50;
        private SpriteFont calibri28;
        private SpriteFont calibri24;
        private SpriteFont calibri22;
        private SpriteFont calibri10;

        /// <summary>
        /// Read from the viewport in LoadAssets and used only to build the projection matrix.
        /// </summary>
        private float aspectRatio;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Shared generator for the enemy card indices and for the banker-description choice in
        /// AddAvatarCard.
        /// </summary>
        Random random = new Random();

        Texture2D playerTex;
        Texture2D bulletTex;
        Texture2D background;

        /// <summary>
        /// One card per banker type. Enemies store only an index into this list, so all enemies
        /// with the same CardIndex draw the same animated frame in lockstep.
        /// </summary>
        List<AvatarSpriteCardInvaders> AvatarCards = new List<AvatarSpriteCardInvaders>();

        Camera3D currentCamera = new Camera3D();
        Camera3D targetCamera = new Camera3D();
        Camera3D mainCamera = new Camera3D();

        Vector3 cameraDirection = Vector3.Zero;
        Vector3 cameraRotation = Vector3.Zero;

        Model bowlerModel;
        List<InvaderPlayer> InvaderPlayers = new List<InvaderPlayer>();

        /// <summary>
        /// Holds the ROWS by COLS participants together with the shared MoveRight direction flag.
        /// Every participant moves each step, alive or not, so the columns keep their spacing.
        /// </summary>
        EnemyGrid enemyGrid = new EnemyGrid();
        /// <summary>
        /// Pixels per update that the grid moves sideways. It starts at 1 and grows by
        /// ENEMYSPEEDADJUST at every edge turn, so after ten turns it is 1.1.
        /// </summary>
        float enemySpeedModifier = 1.0f;

        /// <summary>
        /// Pixels per update that each coin rises.
        /// </summary>
        const float BULLETVELOCITY = 3.0f;
        /// <summary>
        /// Cap on coins a player may have on screen at once; a trigger press is ignored while the
        /// cap is reached.
        /// </summary>
        const int MAXPLAYERBULLETS = 3;
        const float PLAYERSPEEDMODIFIER = 2.0f;
        const int SCOREPERHIT = 100;
        const int MAXBANKERS = 5;
        const float ENEMYSPEEDADJUST = 0.01f;
        /// <summary>
        /// Nominal banker width and height used for grid spacing, the right-hand turn point and the
        /// row drop; hit boxes use the real frame size instead.
        /// </summary>
        const int AVWIDTH = 40;
        const int AVHEIGHT = 30;

        List<BowlerObject> bowlers = new List<BowlerObject>();
        List<string> gamerTags = new List<string>();

        /// <summary>
        /// Seconds left in the round. It counts down only while the stage is Game, and it is drawn
        /// truncated to whole seconds.
        /// </summary>
        float gameLength;
        /// <summary>
        /// True means leaving the score panel just exits this screen; false means the game loads a
        /// fresh background and menu instead. The two-argument constructor leaves it at this
        /// initial true.
        /// </summary>
        private bool returnToGame = true;
        /// <summary>
        /// Four fixed spawn points along the bottom edge, filled in LoadContent; each gamertag
        /// takes the next one in list order.
        /// </summary>
        Vector2[] piggyStartPositions = new Vector2[4];
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// Stores the players, the round length in seconds and the exit behaviour, and sets
        /// quarter-second fade-in and fade-out transitions.
        /// </summary>
        public InvaderScreen(List<string> gamerTags, float gameLength,
            bool returnToGame)
        {
            this.gamerTags = gamerTags;
            this.gameLength = gameLength;
            this.returnToGame = returnToGame;
            TransitionOnTime = TimeSpan.FromSeconds(0.25);
            TransitionOffTime = TimeSpan.FromSeconds(0.25);
        }

        /// <summary>
        /// Same as the other constructor but leaves returnToGame true, so the score panel returns
        /// to the screen underneath.
        /// </summary>
        public InvaderScreen(List<string> gamerTags, float gameLength)
        {
            this.gamerTags = gamerTags;
            this.gameLength = gameLength;
            TransitionOnTime = TimeSpan.FromSeconds(0.25);
            TransitionOffTime = TimeSpan.FromSeconds(0.25);
        }
        #endregion
        #region NON INHERITED METHODS
        /// <summary>
        /// Loads fonts, textures and the model, lays out the enemy grid, and builds the camera
        /// matrices before the avatar cards, because each card copies the view and projection when
        /// it is created. It then pauses the named song if it is playing, places one player per
        /// gamertag, and resets the game clock.
        /// </summary>
        public override void LoadContent()
        {
            spriteBatch = ScreenManager.SpriteBatch;

            // Reusing an existing manager keeps a second LoadContent call from creating another
            // one.
            if (content == null)
            {
                content = new ContentManager(this.ScreenManager.Game.Services, "Content");
            }
            
            calibri70 = content.Load<SpriteFont>("Assets\\fonts\\calibri70");
            calibri60 = content.Load<SpriteFont>("Assets\\fonts\\calibri60");
            calibri50 = content.Load<SpriteFont>("Assets\\fonts\\calibri50");
            calibri28 = content.Load<SpriteFont>("Assets\\fonts\\calibri28");
            calibri24 = content.Load<SpriteFont>("Assets\\fonts\\calibri24");
            calibri22 = content.Load<SpriteFont>("Assets\\fonts\\calibri22");
            calibri10 = content.Load<SpriteFont>("Assets\\fonts\\calibri10");

            playerTex = content.Load<Texture2D>("Assets\\mini\\pigtop");
            bulletTex = content.Load<Texture2D>("Assets\\mini\\coin");

            bowlerModel =
                content.Load<Model>("Assets\\3DModels\\banks\\bowler");

            background = content.Load<Texture2D>("Assets\\BackGrounds\\2DBackground");

            //set up enemy grid
            Vector2 pos = EnemyGrid.StartPosition;
            for (int i = 0; i < EnemyGrid.ROWS; i++)
            {
                for (int k = 0; k < EnemyGrid.COLS; k++)
                {
                    enemyGrid.Participants[i, k] = new
                        EnemyParticipant();
                    enemyGrid.Participants[i, k].Position = pos;
                    // Picks which shared avatar card this enemy draws; Next returns 0 up to
                    // TYPES_OF_BANKERS_POSSIBLE - 1, matching the number of cards added below.
                    enemyGrid.Participants[i, k].CardIndex =
                        random.Next(EnemyGrid.TYPES_OF_BANKERS_POSSIBLE);
                    pos.X += EnemyGrid.XSEPARATION + AVWIDTH;
                }
                pos.Y += EnemyGrid.YSEPARATION + AVHEIGHT;
                // Resetting X at the end of each row starts the next row back at the left edge.
                pos.X = EnemyGrid.StartPosition.X;
            }

            // Must run before AddAvatarCard, since it sets ScreenManager.View and Projection,
            // which each card reads in its constructor.
            LoadAssets();

            // Pauses the background track only when the active song has this exact name;
            // UnloadContent checks the same name when it restarts the theme.
            if (MediaPlayer.Queue.ActiveSong != null &&
                MediaPlayer.Queue.ActiveSong.Name ==
                "Assets\\Audio\\Wavs\\Shiny Tech2")
            {
                MediaPlayer.Pause(); 
            }

            // Adds one card per banker type, so every CardIndex chosen above refers to an existing
            // card.
            for (int i = 0; i < EnemyGrid.TYPES_OF_BANKERS_POSSIBLE; i++)
            {
                AddAvatarCard();
            }


            //set up gamertag positions
            Viewport viewport = ScreenManager.ViewPort;
            // Spreads the spawn points across the title-safe area in eighths. For a safe area at X
            // 64 and 1152 wide, startX is 208 and the four points sit at 208, 352, 496 and 640,
            // with Y set so the piggy sits one texture height above the bottom.
            float startX = viewport.TitleSafeArea.X +
                ScreenManager.ViewPort.TitleSafeArea.Width/8;
            float width = ScreenManager.ViewPort.TitleSafeArea.Width/8;


            for (int i = 0; i < piggyStartPositions.Length; i++)
            {
                piggyStartPositions[i] =
                    new Vector2((startX + width*i),
                        ScreenManager.ViewPort.Height - playerTex.Height);
            }

            int index = 0;
            // Players are created in gamertag order, and index picks both the spawn point and the
            // tint.
            foreach (string gamerTag in gamerTags)
            {
                InvaderPlayer invPlayer = new InvaderPlayer();
                invPlayer.GamerTag = gamerTag;
                invPlayer.Position = piggyStartPositions[index];
                
                switch (index)
                {
                    case 0:
                        invPlayer.Color = Color.White;
                        break;
                    case 1:
                        invPlayer.Color = Color.Blue;
                        break;
                    case 2:
                        invPlayer.Color = Color.Orange;
                        break;
                    case 3:
                        invPlayer.Color = Color.Purple;
                        break;
                    default:
                        invPlayer.Color = Color.White;
                        break;
                }

                // enumerate signed in Gamers and set there gamerpic
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (gamer.Gamertag == gamerTag)
                    {
                        invPlayer.GamerPic = gamer.GetProfile()
                            .GamerPicture;
                    }
                }


                InvaderPlayers.Add(invPlayer);
                index++;
                
            }

            // Loading can take a long time, and this stops the first Update from seeing that delay
            // as one huge elapsed step.
            ScreenManager.Game.ResetElapsedTime(); 
        }

        /// <summary>
        /// Restores the theme music when nothing is queued or when the song paused in LoadContent
        /// is still the active one. It then publishes a fresh score list in the current player
        /// order (sorted if the round reached the Score stage), silences all pads, and releases
        /// this screen's content.
        /// </summary>
        public override void UnloadContent()
        {
            if (MediaPlayer.Queue.ActiveSong == null)
            {
                MediaPlayer.Play(ScreenManager.ThemeMusic[
                    ScreenManager.CurrentThemeSong].Song);
            }
            else if (MediaPlayer.Queue.ActiveSong.Name ==
                "Assets\\Audio\\Wavs\\Shiny Tech2")
            {
                MediaPlayer.Play(ScreenManager.ThemeMusic[
                    ScreenManager.CurrentThemeSong].Song);
            }

            // Replacing the list, rather than adding to it, means the scores read later belong
            // only to this round.
            ScreenManager.MiniGameScores = new List<MiniGameScore>();
            foreach (InvaderPlayer player in InvaderPlayers)
            {
                MiniGameScore score = new MiniGameScore();
                score.GamerTag = player.GamerTag;
                score.Score = player.Score;

                ScreenManager.MiniGameScores.Add(score);
            }

            SetAllVibrateOff();

            content.Unload();
        }

        /// <summary>
        /// Zeroes both motors on all four pads, whether or not they are connected or were set by
        /// this screen.
        /// </summary>
        private static void SetAllVibrateOff()
        {
            GamePad.SetVibration(PlayerIndex.One, 0, 0);
            GamePad.SetVibration(PlayerIndex.Two, 0, 0);
            GamePad.SetVibration(PlayerIndex.Three, 0, 0);
            GamePad.SetVibration(PlayerIndex.Four, 0, 0);
        }

        #endregion
        #region INHERITED METHODS
        /// <summary>
        /// Runs the simulation only while this screen is active and in the Game stage; the Welcome
        /// and Score stages wait for input handled elsewhere.
        /// </summary>
        public override void Update(GameTime gameTime,
            bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive)
            {
                if (currentStage == Stage.Game)
                {
                    // Counts the round down by the real frame time, so the length in seconds does
                    // not depend on frame rate.
                    gameLength -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                    if (gameLength <= 0)
                    {
                        // When time runs out, the rest of this frame (rumble, AI and cards) still
                        // runs once before the Score stage takes effect on the next frame.
                        currentStage = Stage.Score;
                        // Orders the players for the score panel and for the score list that
                        // UnloadContent builds, using InvaderPlayer's own comparison.
                        InvaderPlayers.Sort();
                        SetAllVibrateOff();
                    }

                    //update player's rumble
                    foreach (InvaderPlayer invPlayer in InvaderPlayers)
                    {
                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                        {
                            // Rumble is counted down only for gamers who are both signed in and in
                            // this round, matched to their player by tag.
                            if (IsTakingPart(gamer.Gamertag) &&
                                gamer.Gamertag == invPlayer.GamerTag)
                            {
                                if (invPlayer.RumbleTime > 0)
                                {
                                    invPlayer.RumbleTime -=
                                        (float)gameTime.ElapsedGameTime.TotalSeconds;

                                    // The pad is stopped on the frame the quarter-second set by a
                                    // shot runs out; later frames skip this because RumbleTime is
                                    // no longer above zero.
                                    if (invPlayer.RumbleTime <= 0)
                                    {
                                        GamePad.SetVibration(gamer.PlayerIndex, 0, 0);
                                    }
                                }
                            }
                        }
                    }

                    // Moves the enemies first and then the bullets and their hits, so collisions
                    // are tested against this frame's enemy positions.
                    UpdateAI(gameTime);

                    //Update the AvatarSpriteCards
                    for (int i = 0; i < AvatarCards.Count; i++)
                    {
                        // Advances each card's animation so the frames drawn in DrawAI change over
                        // time.
                        AvatarCards[i].Update(gameTime, ScreenManager.GraphicsDevice,
                            ScreenManager.SpriteBatch);
                    }

                    // Clearing the grid ends the round early, and the return skips nothing else
                    // because this is the last step.
                    if (EnemiesRemaining() == 0)
                    {
                        currentStage = Stage.Score;
                        InvaderPlayers.Sort();
                        return;
                    }
                }
            }
            else
            {
                if (currentStage == Stage.Welcome)
                {
                    return;
                }
                else if (currentStage == Stage.Game)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// One AI step: a grid move, then bullet travel and collision removal.
        /// </summary>
        private void UpdateAI(GameTime gameTime)
        {
            UpdateEnemies();
            UpdatePlayerBullets();
        }

        /// <summary>
        /// A pause request from any player opens the pause menu with no controlling player and
        /// consumes the frame's input; otherwise each signed-in gamer in the round is handled
        /// separately.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // Look up inputs for the active player profile.
            {
                if (input.IsPauseGame(null))
                {
                    ScreenManager.AddScreen(new PauseMenuScreen(), null);
                    return;
                }
            }

            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (IsTakingPart(gamer.Gamertag))
                {
                    HandlePlayerInput(input, gamer.PlayerIndex, gamer, gameTime);
                }
            }
        }

        /// <summary>
        /// Handles one pad: pause or disconnect opens the pause menu and returns false, otherwise
        /// the current stage decides what the pad does and the method returns true. In Game the
        /// left stick moves the player and the right trigger fires, while A advances the Welcome
        /// and Score stages.
        /// </summary>
        private bool HandlePlayerInput(InputState input, PlayerIndex playerIndex, SignedInGamer gamer, 
            GameTime gameTime)
        {
            // The pad state array is indexed by the PlayerIndex value, so the pad is matched to
            // the gamer through that index.
            GamePadState gamePadState = input.CurrentGamePadStates[(int)playerIndex];

            // The game pauses either if the user presses the pause button, or if
            // they unplug the active gamepad. This requires us to keep track of
            // whether a gamepad was ever plugged in, because we don't want to pause
            // on PC if they are playing with a keyboard and have no gamepad at all!
            bool gamePadDisconnected = !gamePadState.IsConnected &&
                                       input.GamePadWasConnected[(int)playerIndex];

            if (input.IsPauseGame(playerIndex) || gamePadDisconnected)
            {
                // Rumble is stopped before pausing, since Update no longer counts it down while
                // the pause screen covers this one.
                SetAllVibrateOff();
                ScreenManager.AddScreen(new PauseMenuScreen(), playerIndex);
                return false;
            }

            PlayerIndex returnPlayerIndex;
            Vector2 thumbstickRight = gamePadState.ThumbSticks.Right;
            Vector2 thumbstickLeft = gamePadState.ThumbSticks.Left;

            // In every stage each participant's right stick nudges the shared central bank by 0.01
            // per full deflection per frame.
            ScreenManager.CentralBank.Position.X +=
                thumbstickRight.X * 0.01f;
            ScreenManager.CentralBank.Position.Y +=
                thumbstickRight.Y * 0.01f;

            if (currentStage == Stage.Game)
            {
                foreach (InvaderPlayer invPlayer in InvaderPlayers)
                {
                    if (invPlayer.GamerTag == gamer.Gamertag)
                    {
                        // A full left-stick deflection moves the piggy 2 pixels per frame. Only X
                        // changes; the clamps keep the centre inside the viewport.
                        invPlayer.Position.X +=
                            thumbstickLeft.X * PLAYERSPEEDMODIFIER;

                        invPlayer.Position.X = MathHelper.Clamp(invPlayer.Position.X,
                            0, ScreenManager.ViewPortRect.Width);
                        invPlayer.Position.Y = MathHelper.Clamp(invPlayer.Position.Y,
                            0, ScreenManager.ViewPortRect.Height);

                        // These press flags are read and then left unused by the rest of this
                        // method.
                        bool theUp = input.IsNewButtonPress(Buttons.DPadUp, playerIndex,
                            out returnPlayerIndex);
                        bool theDown = input.IsNewButtonPress(Buttons.DPadDown, playerIndex,
                            out returnPlayerIndex);

                        bool theLeft = input.IsNewButtonPress(Buttons.DPadLeft,
                            playerIndex,
                            out returnPlayerIndex);
                        bool theRight = input.IsNewButtonPress(Buttons.DPadRight, playerIndex,
                            out returnPlayerIndex);

                        // Only a new trigger press fires, so holding the trigger gives one coin.
                        if (input.IsNewButtonPress(Buttons.RightTrigger, playerIndex,
                            out returnPlayerIndex))
                        {
                            if (invPlayer.PlayerBullets.Count < MAXPLAYERBULLETS)
                            {
                                // The piggy is drawn around its centre, so this places the coin
                                // centred horizontally on it with the coin's bottom edge at the
                                // piggy's centre.
                                invPlayer.PlayerBullets.Add(new Vector2(invPlayer.Position.X -
                                    bulletTex.Width / 2,
                                    invPlayer.Position.Y - bulletTex.Height));

                                ScreenManager.SoundBank.PlayCue("singleShot");
                                GamePad.SetVibration(playerIndex, 1.0f, 1.0f);
                                // Update counts this down and stops the pad when it reaches zero.
                                invPlayer.RumbleTime = 0.25f;
                            }
                        }
                    }
                }
            }
            else if (currentStage == Stage.Welcome)
            {
                // Any participant's A press starts the round.
                if (input.IsNewButtonPress(Buttons.A, playerIndex,
                    out returnPlayerIndex))
                {
                    currentStage = Stage.Game;
                }
            }
            else if (currentStage == Stage.Score)
            {
                if (input.IsNewButtonPress(Buttons.A, playerIndex,
                    out returnPlayerIndex))
                {
                    // Either pops back to the screen underneath, or replaces the screens with a
                    // background and the main menu through the loading screen.
                    if (returnToGame)
                    {
                        ExitScreen();
                    }
                    else
                    {
                        LoadingScreen.Load(ScreenManager, false, null,
                        new BackgroundScreen(), new MenuScreen());
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads this pad's and keyboard's state into locals only; nothing is returned or changed.
        /// </summary>
        private void ReadPlayerInputs(AvatarDude player, PlayerIndex playerIndex)
        {
            GamePadState gamePadState = GamePad.GetState(playerIndex);
            KeyboardState keyboardState = Keyboard.GetState(playerIndex);
        }

        #endregion

        #region DRAW METHODS

        public override void Draw(GameTime gameTime)
        {
            // Clears only the colour target, and the full-screen background drawn next covers it.
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, Color.CornflowerBlue, 0, 0);
            Draw2D(gameTime);

            // While the screen is fading in or out, the back buffer is darkened by 255 minus
            // TransitionAlpha.
            if (TransitionPosition > 0)
            {
                ScreenManager.FadeBackBufferToBlack(
                    255 - TransitionAlpha);
            }
        }

        /// <summary>
        /// Draws everything in one sprite batch: the background, then either the play view with
        /// enemies, timer, bullets, players and a score strip, or the Welcome or Score panel over a
        /// darkened screen.
        /// </summary>
        private void Draw2D(GameTime gameTime)
        {
            // NonPremultiplied blending lets the alpha-200 black overlay and the tinted sprites
            // blend using their straight alpha.
            spriteBatch.Begin(SpriteSortMode.Deferred,
                BlendState.NonPremultiplied);

            spriteBatch.Draw(background,
                ScreenManager.ViewPortRect, 
                Color.White);

            if (currentStage == Stage.Game)
            {
                //draw AI stuff
                DrawAI(gameTime);

                Viewport viewport = ScreenManager.ViewPort;
                Vector2 drawScorePosition = new Vector2(viewport.TitleSafeArea.X,
                    ScreenManager.ViewPort.TitleSafeArea.Y);

                // The cast truncates, so 12.7 seconds shows as 12. The text is centred on the top
                // edge of the title-safe area.
                int time = (int)gameLength;
                Vector2 winPos = new Vector2(ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.X +
                    ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Width / 2 -
                    calibri28.MeasureString(time.ToString()).X / 2,
                    ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Y);
                spriteBatch.DrawString(calibri28, time.ToString(), winPos, Color.YellowGreen);

                //draw details about the game stage
                foreach (InvaderPlayer invPlayer in InvaderPlayers)
                {
                    foreach (Vector2 playerBullet in invPlayer.PlayerBullets)
                    {
                        spriteBatch.Draw(bulletTex, playerBullet, invPlayer.Color);
                    }

                    //draw this player
                    spriteBatch.Draw(playerTex, invPlayer.Position, null,
                        invPlayer.Color, 0,
                        new Vector2(playerTex.Width / 2,
                            playerTex.Height / 2), 1.0f,
                        SpriteEffects.None, 0);

                    //draw player's gamepic and score
                    spriteBatch.Draw(invPlayer.GamerPic, drawScorePosition, Color.White);
                    // The score strip runs left to right: picture, a 10-pixel gap, the score
                    // centred vertically against the picture, then a 25-pixel gap. A 64-pixel
                    // picture and a score 50 pixels wide move the next entry 149 pixels right.
                    drawScorePosition.X += invPlayer.GamerPic.Width + 10;
                    float yPos = invPlayer.GamerPic.Height / 2 - calibri28.MeasureString(invPlayer.Score.ToString()).Y / 2;
                    spriteBatch.DrawString(calibri28, invPlayer.Score.ToString(),
                        drawScorePosition + new Vector2(0, yPos), invPlayer.Color);
                    drawScorePosition.X += calibri28.MeasureString(
                        invPlayer.Score.ToString()).X + 25;
                }
            }
            else if (currentStage == Stage.Welcome)
            {
                // A black overlay at alpha 200 of 255 dims the background behind the instructions
                // panel.
                Color darkBackground = new Color(Color.Black.R, Color.Black.G, Color.Black.B, (byte)200);
                spriteBatch.Draw(ScreenManager.BlankTexture,
                    ScreenManager.ViewPortRect,
                    darkBackground);

                // Centres the HowTo panel texture in the viewport; the text starts 25 pixels in
                // from its top-left corner.
                Vector2 startPosition = new Vector2(ScreenManager.ViewPort.Width / 2 - ScreenManager.HowToTex.Width/2,
                    ScreenManager.ViewPort.Height / 2 - ScreenManager.HowToTex.Height / 2);
                spriteBatch.Draw(ScreenManager.HowToTex, startPosition, Color.White);

                startPosition += new Vector2(25, 25);
                spriteBatch.DrawString(ScreenManager.Incised20, "There are lots of bankers trying\nto invade your patch!\nIf you want to buy that yacht\nyou're going to have to scare\naway the competition!\n\n",
                    startPosition, Color.Black);

                // Skips eight line heights of the 24-point font to place the prompt under the
                // six-line message.
                startPosition.Y += ScreenManager.Incised24.MeasureString("X").Y * 8;
                // The # in the text is drawn as the A-button icon by DrawText.
                DrawText("Press # to continue", startPosition, ref spriteBatch, ref ScreenManager.Incised24);
            }
            else if (currentStage == Stage.Score)
            {
                Color darkBackground = new Color(Color.Black.R, Color.Black.G, Color.Black.B, (byte)200);
                spriteBatch.Draw(ScreenManager.BlankTexture,
                    ScreenManager.ViewPortRect,
                    darkBackground);

                Vector2 startPosition = new Vector2(ScreenManager.ViewPort.Width / 2 - ScreenManager.HowToTex.Width/2,
                    ScreenManager.ViewPort.Height / 2 - ScreenManager.HowToTex.Height / 2);
                spriteBatch.Draw(ScreenManager.HowToTex, startPosition, Color.White);

                startPosition += new Vector2(25, 25);
                foreach (InvaderPlayer invPlayer in InvaderPlayers)
                {
                    // Lists players down the panel in their sorted order, one picture-high row
                    // plus 25 pixels each, with the score placed to the right of the picture.
                    spriteBatch.Draw(invPlayer.GamerPic, startPosition, Color.White);
                    float y = invPlayer.GamerPic.Height / 2 - calibri28.MeasureString(invPlayer.Score.ToString()).Y / 2;
                    float x = invPlayer.GamerPic.Width;
                    spriteBatch.DrawString(ScreenManager.Incised20, invPlayer.Score.ToString(),
                        startPosition + new Vector2(x, y), invPlayer.Color);
                    startPosition.Y += invPlayer.GamerPic.Height + 25;
                }

                if (returnToGame)
                    DrawText("Press # to go back to+stealing the cash.", 
                        startPosition, ref spriteBatch, ref ScreenManager.Incised24);
                else
                    DrawText("Press # to continue.",
                        startPosition, ref spriteBatch, ref ScreenManager.Incised24);
            }
            
            spriteBatch.End();
        }

        /// <summary>
        /// Draws each mesh with a world matrix of bone transform, then Y, X and Z rotations, then
        /// translation, then scale. Because scale comes last it also scales the translation, so a
        /// scale of 2 doubles the distance from the origin. Every effect on the meshes must be a
        /// BasicEffect or the foreach cast throws.
        /// </summary>
        private void DrawModel(Matrix[] transforms,
            Model model,
            Vector3 rotation, Vector3 position, float scale)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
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
                mesh.Draw();
            }
        }

        /// <summary>
        /// Computes absolute bone transforms for this call, then applies the object's scale, X, Y
        /// and Z rotations, and position in that order. Scaling before rotating and translating
        /// keeps the position unscaled.
        /// </summary>
        private void DrawModel(Object3D theObject)
        {
            Matrix[] transforms = new Matrix[theObject.Model.Bones.Count];
            theObject.Model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.World = transforms[mesh.ParentBone.Index] *
                        Matrix.CreateScale(theObject.Scale) *
                        Matrix.CreateRotationX(theObject.Rotation.X) *
                        Matrix.CreateRotationY(theObject.Rotation.Y) *
                        Matrix.CreateRotationZ(theObject.Rotation.Z) *
                        Matrix.CreateTranslation(theObject.Position);

                    effect.View = ScreenManager.View;
                    effect.Projection = ScreenManager.Projection;
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Like the Object3D overload, but only the Y rotation is applied and the object is placed
        /// at newPosition instead of its own Position.
        /// </summary>
        private void DrawModel(Object3D theObject,
            Vector3 newPosition)
        {
            Matrix[] transforms = new Matrix[theObject.Model.Bones.Count];
            theObject.Model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {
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
                mesh.Draw();
            }
        }

        /// <summary>
        /// Same as the overload above, except that the caller supplies the Y rotation.
        /// </summary>
        private void DrawModel(Object3D theObject,
          Vector3 newPosition, float yRotation)
        {
            Matrix[] transforms = new Matrix[theObject.Model.Bones.Count];
            theObject.Model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {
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
                mesh.Draw();
            }
        }

        /// <summary>
        /// Uses bone transforms already computed by the caller, which saves copying them on every
        /// draw. The array must hold at least one entry per bone in the model.
        /// </summary>
        private void DrawModel(Object3D theObject,
          Vector3 newPosition, float yRotation, 
          ref Matrix[] transforms)
        {
            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {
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
                mesh.Draw();
            }
        }

        /// <summary>
        /// Sets up a fixed main camera, shares it as both current and target camera, and publishes
        /// view and projection matrices on ScreenManager. The projection uses a 45-degree field of
        /// view, the viewport aspect ratio, and near and far planes at 1 and 10000.
        /// </summary>
        public void LoadAssets()
        {
            aspectRatio = ScreenManager.GraphicsDevice.Viewport.AspectRatio;

            mainCamera = new Camera3D();
            mainCamera.Name = "Main Camera";

            mainCamera.Target = new Vector3(0.0f, 2.2311985f, 0.0f);
            mainCamera.Position = new Vector3(0.01669476f, 2.498015f, 13.55645f);

            currentCamera = mainCamera;
            targetCamera = mainCamera;

            ScreenManager.View = Matrix.CreateLookAt(currentCamera.Position,
                currentCamera.Target, currentCamera.Up);
            ScreenManager.Projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f), aspectRatio, 1, 10000);
        }

        /// <summary>
        /// Draws each live enemy using its card's current frame and flip effects. An enemy is
        /// skipped while its card has no frame yet, which keeps a null texture out of the batch.
        /// </summary>
        private void DrawAI(GameTime gameTime)
        {
            //Draw the enemies
            for (int i = 0; i < EnemyGrid.ROWS; i++)
            {
                for (int k = 0; k < EnemyGrid.COLS; k++)
                {
                    if (enemyGrid.Participants[i, k].Alive &&
                        AvatarCards[enemyGrid.Participants[i, k].CardIndex].CurrentFrame != null)
                    {
                        spriteBatch.Draw(AvatarCards[
                            enemyGrid.Participants[i, k].CardIndex].CurrentFrame,
                            enemyGrid.Participants[i, k].Position, null, Color.White, 0,
                            Vector2.Zero, 1.0f, AvatarCards[
                            enemyGrid.Participants[i, k].CardIndex].Effects, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one animated banker card from the current view and projection, picks one of two
        /// banker descriptions, loads run, walk and star-jump animations, and starts the card in
        /// star-jump mode.
        /// </summary>
        private void AddAvatarCard()
        {
            AvatarSpriteCardInvaders avatarCard =
                new AvatarSpriteCardInvaders(ScreenManager.View,
                    ScreenManager.Projection);

            // Next(2) returns only 0 or 1, so every card gets one of the two descriptions.
            switch (random.Next(2))
            {
                case 0:
                    avatarCard.AvatarDescription = new AvatarDescription(
                        Bankers.GetBanker());
                    break;
                case 1:
                    avatarCard.AvatarDescription = new AvatarDescription(
                        Bankers.GetAlternateBanker());
                    break;
                default:
                    break;
            }

            avatarCard.AvatarRenderer = new AvatarRenderer(
                avatarCard.AvatarDescription);
            avatarCard.Initialize(ScreenManager.GraphicsDevice, content);
            // The same three animation assets are loaded for every card, and ContentManager
            // returns its cached copy after the first load of each name.
            CustomAvatarAnimationData customAnim = content.Load
                <CustomAvatarAnimationData>(
                    "Assets\\avataranimations\\Run");
            // ANIM
            avatarCard.RunAnimation =
                new CustomAvatarAnimationPlayer(
                    customAnim.Name, customAnim.Length,
                    customAnim.Keyframes);
            customAnim =
                content.Load<CustomAvatarAnimationData>(
                    "Assets\\avataranimations\\Walk");
            avatarCard.WalkAnimation =
                new CustomAvatarAnimationPlayer(
                    customAnim.Name, customAnim.Length,
                    customAnim.Keyframes);
            customAnim =
                content.Load<CustomAvatarAnimationData>(
                    "Assets\\avataranimations\\StarJump");
            avatarCard.StarJumpAnimation =
                new CustomAvatarAnimationPlayer(
                    customAnim.Name, customAnim.Length,
                    customAnim.Keyframes);
            avatarCard.CurrentMode =
                AvatarSpriteCardInvaders.AvatarMode.StarJump;

            AvatarCards.Add(avatarCard);
        }

        /// <summary>
        /// Linear, case-sensitive ordinal match against the round's gamertags; false when the list
        /// is empty.
        /// </summary>
        public bool IsTakingPart(string tag)
        {
            foreach (string currentTag in gamerTags)
            {
                if (tag == currentTag)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Draws text one character at a time, so placeholder characters can become button icons. #
        /// becomes A, * becomes B, $ becomes X, ~ becomes Back and £ becomes Start, while + returns
        /// to the starting X and moves down one line. Every other character is drawn in black and
        /// advances by its own measured width.
        /// </summary>
        private void DrawText(string text,
            Vector2 position,
            ref SpriteBatch spriteBatch,
            ref SpriteFont font)
        {
            // Splitting into one-character strings lets each character be matched against the icon
            // placeholders and measured on its own.
            string[] letter = new string[text.Length];
            for (int i = 0; i < letter.Length; i++)
            {
                letter[i] = text.Substring(i, 1);
            }

            Vector2 init = position;
            Vector2 middle = position;
            middle.X += (font.MeasureString(text).X - ScreenManager.MessageBox.Width) / 2;

            foreach (string s in letter)
            {
                switch (s)
                {
                    case "#":
                        spriteBatch.Draw(ScreenManager.SmallA, position,
                            Color.White);
                        position.X += ScreenManager.SmallA.Width;
                        break;
                    case "*":
                        spriteBatch.Draw(ScreenManager.SmallB, position,
                            Color.White);
                        position.X += ScreenManager.SmallB.Width;
                        break;
                    case "$":
                        spriteBatch.Draw(ScreenManager.SmallX, position,
                            Color.White);
                        position.X += ScreenManager.SmallX.Width;
                        break;
                    case "~":
                        spriteBatch.Draw(ScreenManager.SmallBack, position,
                            Color.White);
                        position.X += ScreenManager.SmallBack.Width;
                        break;
                    case "£":
                        spriteBatch.Draw(ScreenManager.SmallStart, position,
                            Color.White);
                        position.X += ScreenManager.SmallStart.Width;
                        break;
                    case "+":
                        position.X = init.X;
                        // The line height comes from measuring the + character in the given font.
                        position.Y += font.MeasureString(s).Y;
                        break;
                    default:
                        spriteBatch.DrawString(font, s, position, Color.Black);
                        position.X += font.MeasureString(s).X;
                        break;
                }
            }
        }

        /// <summary>
        /// Moves every coin up by BULLETVELOCITY and drops a coin only once it is wholly above the
        /// screen (Y below minus the coin height), then tests the remaining coins for hits.
        /// </summary>
        private void UpdatePlayerBullets()
        {
            for (int i = 0; i < InvaderPlayers.Count; i++)
            {
                for (int j = 0; j < InvaderPlayers[i].PlayerBullets.Count; j++)
                {
                    InvaderPlayers[i].PlayerBullets[j] -= new Vector2(0, BULLETVELOCITY);
                    if (InvaderPlayers[i].PlayerBullets[j].Y < -bulletTex.Height)
                    {
                        InvaderPlayers[i].PlayerBullets.RemoveAt(j);
                        // Stepping the index back after a removal keeps the coin that shifted into
                        // slot j from being skipped.
                        j--;
                    }
                }
            }

            CheckCollisions();
        }

        /// <summary>
        /// Tests each coin against the live bankers and stops at the first hit. That banker dies,
        /// the shooter gains SCOREPERHIT, and the coin is removed, so one coin can hit at most one
        /// banker.
        /// </summary>
        private void CheckCollisions()
        {
            //for each player 
            for (int i = 0; i < InvaderPlayers.Count; i++)
            {

                //for each of the players bullets 
                for (int j = 0; j < InvaderPlayers[i].PlayerBullets.Count; j++)
                {
                    //checks each grid square to see whether there's been a collision between
                    // a player bullet and the bitmap at that grid square
                    bool foundCol = false;

                    //build a bounding box for the player's bullet
                    Rectangle playerBullet = new Rectangle(
                        (int)InvaderPlayers[i].PlayerBullets[j].X,
                        (int)InvaderPlayers[i].PlayerBullets[j].Y,
                        bulletTex.Width, bulletTex.Height);

                    //checks each banker card for collisions with the players bullets
                    for (int r = 0; r < EnemyGrid.ROWS; r++)
                    {
                        for (int c = 0; c < EnemyGrid.COLS; c++)
                        {
                            // Only live bankers are tested, so dead ones cannot absorb a coin.
                            if (enemyGrid.Participants[r, c].Alive)
                            {
                                // Hit boxes use the real frame size of the enemy's card rather
                                // than AVWIDTH and AVHEIGHT.
                                int avatarWidth = AvatarCards[
                                    enemyGrid.Participants[r, c].CardIndex].CurrentFrame.Width;
                                int avatarHeight = AvatarCards[
                                    enemyGrid.Participants[r, c].CardIndex].CurrentFrame.Height;

                                //build a bounding box for the bankers 'face'
                                Rectangle banker = new Rectangle(
                                    (int)enemyGrid.Participants[r, c].Position.X + avatarWidth / 3,
                                    (int)enemyGrid.Participants[r, c].Position.Y + avatarHeight / 4,
                                    avatarWidth / 3, (int)(avatarHeight * 0.75f));

                                // if the player's bullets bb intersects the banker's bb then
                                //its a hit
                                if (playerBullet.Intersects(banker))
                                {
                                    enemyGrid.Participants[r, c].Alive = false;
                                    InvaderPlayers[i].Score += SCOREPERHIT;
                                    foundCol = true;
                                    break;
                                }

                            }
                        }

                        // The first break leaves only the column loop, so this second check is
                        // needed to leave the row loop as well.
                        if (foundCol)
                            break;
                    }

                    if (foundCol)
                    {
                        // The index steps back for the same reason as in UpdatePlayerBullets.
                        InvaderPlayers[i].PlayerBullets.RemoveAt(j);
                        j--;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the whole grid one step in its current direction. When the leading live column
        /// reaches an edge, every participant drops one row spacing, the speed grows by
        /// ENEMYSPEEDADJUST and the direction flips. The move in the old direction still happens on
        /// the frame of the turn.
        /// </summary>
        private void UpdateEnemies()
        {
            //if there are still enemies, update their position
            if (EnemiesRemaining() > 0)
            {
                if (enemyGrid.MoveRight)
                {
                    //if the rightmost banker is about to go off the edge of the screen
                    if ((enemyGrid.Participants[0, GridMaxColIndex()].Position.X >=
                        ScreenManager.ViewPort.Width - AVWIDTH))
                    {
                        //move everbody down one
                        for (int i = 0; i < EnemyGrid.ROWS; i++)
                        {
                            for (int j = 0; j < EnemyGrid.COLS; j++)
                            {
                                // Each drop moves every participant down by one row spacing,
                                // YSEPARATION plus 30.
                                enemyGrid.Participants[i, j].Position.Y += EnemyGrid.YSEPARATION + AVHEIGHT;
                            }
                        }
                        enemySpeedModifier +=
                            ENEMYSPEEDADJUST;

                        enemyGrid.MoveRight = false;
                    }

                    for (int i = 0; i < EnemyGrid.ROWS; i++)
                    {
                        for (int j = 0; j < EnemyGrid.COLS; j++)
                        {
                            enemyGrid.Participants[i, j].Position +=
                                new Vector2(1.0f*enemySpeedModifier, 0);
                        }
                    }
                }
                else
                {
                    // The left turn point is the grid's starting X, tested on the leftmost live
                    // column, so the grid turns early on the left side as its left columns are
                    // cleared.
                    if (enemyGrid.Participants[0, GridMinColIndex()].Position.X <= EnemyGrid.StartPosition.X)
                    {
                        //move everybody down one
                        for (int i = 0; i < EnemyGrid.ROWS; i++)
                        {
                            for (int j = 0; j < EnemyGrid.COLS; j++)
                            {
                                enemyGrid.Participants[i, j].Position.Y += EnemyGrid.YSEPARATION + AVHEIGHT;
                            }
                        }
                        enemySpeedModifier +=
                            ENEMYSPEEDADJUST;

                        enemyGrid.MoveRight = true;
                    }

                    for (int i = 0; i < EnemyGrid.ROWS; i++)
                    {
                        for (int j = 0; j < EnemyGrid.COLS; j++)
                        {
                            enemyGrid.Participants[i, j].Position -=
                                new Vector2(1.0f*enemySpeedModifier, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts the live participants over the whole grid; zero ends the round in Update and
        /// stops UpdateEnemies from moving the grid.
        /// </summary>
        private int EnemiesRemaining()
        {
            int count = 0;
            for (int i = 0; i < EnemyGrid.ROWS; i++)
            {
                for (int j = 0; j < EnemyGrid.COLS; j++)
                {
                    if (enemyGrid.Participants[i, j].Alive)
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Returns the largest number of live participants in any single row, or 0 when none are
        /// alive.
        /// </summary>
        private int CurrentGridWidth()
        {
            int numInRow = 0;
            int maxRow = 0;

            for (int i = 0; i < EnemyGrid.ROWS; i++)
            {
                numInRow = 0;
                for (int j = 0; j < EnemyGrid.COLS; j++)
                {
                    if (enemyGrid.Participants[i, j].Alive)
                    {
                        numInRow++;
                    }
                }

                if (numInRow > maxRow)
                {
                    maxRow = numInRow;
                }
            }

            return maxRow;
        }

        /// <summary>
        /// Returns the lowest column index holding a live participant. The start value COLS is
        /// returned unchanged when none are alive, and that is out of range as an index.
        /// </summary>
        private int GridMinColIndex()
        {
            int minCol = EnemyGrid.COLS;

            for (int i = 0; i < EnemyGrid.ROWS; i++)
            {
                for (int j = 0; j < EnemyGrid.COLS; j++)
                {
                    if (enemyGrid.Participants[i, j].Alive &&
                        j < minCol)
                    {
                        minCol = j;
                    }
                }
            }

            return minCol;
        }

        /// <summary>
        /// Returns the lowest row index holding a live participant, or ROWS when none are alive.
        /// </summary>
        private int GridMinRowIndex()
        {
            int minRow = EnemyGrid.ROWS;

            for (int i = 0; i < EnemyGrid.ROWS; i++)
            {
                for (int j = 0; j < EnemyGrid.COLS; j++)
                {
                    if (enemyGrid.Participants[i, j].Alive &&
                        i < minRow)
                    {
                        minRow = i;
                    }
                }
            }

            return minRow;
        }

        /// <summary>
        /// Returns the highest column index holding a live participant. Starting at 0 means it
        /// returns 0 both when only column 0 is alive and when nothing is.
        /// </summary>
        private int GridMaxColIndex()
        {
            int maxCol = 0;

            for (int i = 0; i < EnemyGrid.ROWS; i++)
            {
                for (int j = 0; j < EnemyGrid.COLS; j++)
                {
                    if (enemyGrid.Participants[i, j].Alive &&
                        j > maxCol)
                    {
                        maxCol = j;
                    }
                }
            }

            return maxCol;
        }

        /// <summary>
        /// Returns the highest row index holding a live participant, or 0 when only row 0 is alive
        /// or nothing is.
        /// </summary>
        private int GridMaxRowIndex()
        {
            int maxRow = 0;

            for (int i = 0; i < EnemyGrid.ROWS; i++)
            {
                for (int j = 0; j < EnemyGrid.COLS; j++)
                {
                    if (enemyGrid.Participants[i, j].Alive &&
                        i > maxRow)
                    {
                        maxRow = i;
                    }
                }
            }

            return maxRow;
        }
        #endregion
    }
}
