/*
 * Runs a two-phase "massage" screen. For a few seconds it shows a welcome page, then each
 * participating signed-in player holds a face button to make one controller rumble at the strength
 * set by that player's triggers. LoadContent builds an AvatarDude for each participant and stores
 * it in SignedInGamer.Tag, and Update, HandleInput and Draw all read the avatar back from there.
 * On the first Update the screen ranks the players by net worth. When win is set, only the
 * top-ranked player's input is handled. HandleInput first clears the four button flags, then lets
 * HandlePlayerInput set them and fill the per-button motor slots, and finally turns each flag into
 * a SetVibrate or SetVibrateOff call. Draw reads the resulting motor values, the tick state and
 * the button models.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace AvatarBanker
{
    /// <summary>
    /// A screen that keeps no avatar list of its own; participants are found each frame by matching
    /// signed-in gamertags against gamerTags.
    /// </summary>
    class MassageScreen : GameScreen
    {
        #region Fields

            /// <summary>
            /// Created on the first LoadContent only, and released in UnloadContent with everything
            /// loaded through it.
            /// </summary>
            ContentManager content;

            // fonts
            SpriteFont calibri70;
            SpriteFont calibri60;
            SpriteFont calibri50;
            SpriteFont calibri28;
            SpriteFont calibri24;
            SpriteFont calibri22;
            SpriteFont calibri10;

            /// <summary>
            /// Trigger icons, drawn just left of the matching motor bar.
            /// </summary>
            Texture2D rightTrigger;
            Texture2D leftTrigger;

            /// <summary>
            /// Set in LoadAssets from the viewport; used for the projection and passed to every
            /// avatar's Update.
            /// </summary>
            float aspectRatio;

        SpriteBatch spriteBatch;

        /// <summary>
        /// Stays false only until the first active Update, so the movement nudge in Update runs for
        /// a single frame.
        /// </summary>
        bool positionsSet = false;
        #endregion

        /// <summary>
        /// Forwards to the base screen's flag; Update advances timers and avatars only while it is
        /// true.
        /// </summary>
        private bool IsActive
        {
            get { return base.IsActive; }
    }

        Particles3D particles = new Particles3D();
        List<Model> particleModels = new List<Model>(); // pile of particles

        /// <summary>
        /// LoadAssets points currentCamera and targetCamera at the same mainCamera instance, so
        /// changing one changes both.
        /// </summary>
        Camera3D currentCamera = new Camera3D();    // the currently used camera
        Camera3D targetCamera = new Camera3D();     // the target camera
        Camera3D mainCamera = new Camera3D();       // camera that is used for the boards

        Vector3 cameraDirection = Vector3.Zero;
        Vector3 cameraRotation = Vector3.Zero;

        /// <summary>
        /// Makes Update build playerScores once, on its first call.
        /// </summary>
        bool placingDone = false;

        /// <summary>
        /// Ranking by net worth; after the sort and reverse in Update, index 0 is treated as first
        /// place by HandlePlayerInput.
        /// </summary>
        List<PlayerScore> playerScores = new List<PlayerScore>();
        Texture2D blankTexture;

        /// <summary>
        /// Tells LoadContent to create avatars; it is cleared afterwards so a second LoadContent
        /// does not rebuild them.
        /// </summary>
        bool loadAvatars;
        /// <summary>
        /// Draw shows the welcome page while this is true; Update clears it once welcomeDelay
        /// seconds of active time have passed.
        /// </summary>
        bool welcomeScreen = true;
        float welcomeDelay = 2.5f;
        /// <summary>
        /// Trigger values most recently read by HandlePlayerInput, clamped to 0..1. With several
        /// participants they hold whichever gamer was processed last, and Draw shows them as the
        /// two bars.
        /// </summary>
        float rightMotor = 0.2f;
        float leftMotor = 0.2f;
        /// <summary>
        /// Slots 0..3 belong to buttons A, B, X, Y. SetVibrate reads them by PlayerIndex, so slot 0
        /// drives controller One, and so on.
        /// </summary>
        float[] rightMotors = new float[4];
        float[] leftMotors = new float[4];

        /// <summary>
        /// Participants; IsTakingPart matches gamertags against this list with exact string
        /// equality.
        /// </summary>
        List<string> gamerTags = new List<string>();

        /// <summary>
        /// When true, HandlePlayerInput ignores everyone except the player ranked first.
        /// </summary>
        bool win;

        /// <summary>
        /// Avatar start spots 1.5 units apart on X, handed out in the order participants appear in
        /// Gamer.SignedInGamers.
        /// </summary>
        Vector3[] playerStartPositions;

        #region Initialization
        Random random = new Random();

        /// <summary>
        /// Keeps the caller's list itself, not a copy, and sets a 3 s fade-in and a 1.25 s
        /// fade-out.
        /// </summary>
        public MassageScreen(List<string> gamerTags, bool loadAvatars, bool win)
        {
            this.win = win;
            
            playerStartPositions = new Vector3[4];
            playerStartPositions[0] = new Vector3(-2.5f, 0, 0);
            playerStartPositions[1] = new Vector3(-1f, 0, 0);
            playerStartPositions[2] = new Vector3(0.5f, 0, 0);
            playerStartPositions[3] = new Vector3(2f, 0, 0);

            this.gamerTags = gamerTags;
            this.loadAvatars = loadAvatars;

            TransitionOnTime = TimeSpan.FromSeconds(3.0);
            TransitionOffTime = TimeSpan.FromSeconds(1.25);
        }

        /// <summary>
        /// Loads fonts and textures, sets the camera through LoadAssets, then creates the avatars
        /// if loadAvatars is set.
        /// </summary>
        public override void LoadContent()
        {
            spriteBatch = ScreenManager.SpriteBatch;

            // Reuses an existing content manager, so loading again does not create a second one.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            blankTexture = content.Load<Texture2D>(@"Assets\textures\10x10");
            // fonts
            calibri70 = content.Load<SpriteFont>(@"Assets\fonts\calibri70");
            calibri60 = content.Load<SpriteFont>(@"Assets\fonts\calibri60");
            calibri50 = content.Load<SpriteFont>(@"Assets\fonts\calibri50");
            calibri28 = content.Load<SpriteFont>(@"Assets\fonts\calibri28");
            calibri24 = content.Load<SpriteFont>(@"Assets\fonts\calibri24");
            calibri22 = content.Load<SpriteFont>(@"Assets\fonts\calibri22");
            calibri10 = content.Load<SpriteFont>(@"Assets\fonts\calibri10");

            rightTrigger = content.Load<Texture2D>(@"Assets\buttons\RT");
            leftTrigger = content.Load<Texture2D>(@"Assets\buttons\LT");

            LoadAssets();

            if (loadAvatars)
            {
                // Counts from 1, so playerCount - 1 is the zero-based start slot; the first
                // participant gets slot 0 at x = -2.5.
                int playerCount = 1;
                AvatarDude theDude;

                
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (IsTakingPart(gamer.Gamertag))
                    {
                        // Uses the gamer's own avatar when it is valid; otherwise a random one is
                        // made so every participant still gets a body.
                        if (gamer.Avatar.IsValid)
                        {
                            theDude = new AvatarDude(gamer.Gamertag, playerStartPositions[playerCount - 1], new AvatarDescription(gamer.Avatar.Description));
                        }
                        else
                        {
                            theDude = new AvatarDude(gamer.Gamertag, playerStartPositions[playerCount - 1], AvatarDescription.CreateRandom());
                        }
                        // Slot i receives the preset whose enum value is i, so the array length
                        // decides which presets are used.
                        for (int i = 0; i < theDude.IdleAnimations.Length; i++)
                        {
                            theDude.IdleAnimations[i] = new AvatarAnimation((AvatarAnimationPreset)i);
                        }

                        // Turns the avatar 3 radians (about 172 degrees) about the Y axis.
                        theDude.Rotation = new Vector3(0f, 3f, 0f);
                        // Only the controlling player starts with 100 cash. With no debt or bonds
                        // their net worth is 100 against 0 for the others, so they rank first in
                        // Update.
                        if (gamer.PlayerIndex == ControllingPlayer && ControllingPlayer != null)
                        {
                            theDude.Cash = 100;

                        }
                        
                        theDude.PlayRandomIdle();

                        // Stores the avatar on the gamer; every other method recovers it with "as
                        // AvatarDude".
                        gamer.Tag = theDude;

                        playerCount++;
                    }
                }
                // Cleared after the loop so the avatars are built only once for this screen
                // instance.
                loadAvatars = false;
            }

            // once the load has finished, we use ResetElapsedTime to tell the game's
            // timing mechanism that we have just finished a very long frame, and that
            // it should not try to catch up.
            ScreenManager.Game.ResetElapsedTime();
        }

        #endregion

        #region Unload

        /// <summary>
        /// Unloads graphics content for this screen.
        /// </summary>
        public override void UnloadContent()
        {
            // Stops rumble on every participant's pad so no controller keeps vibrating after the
            // screen leaves.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (IsTakingPart(gamer.Gamertag))
                {
                    SetVibrateOff(gamer.PlayerIndex);
                }
            }

            // Resumes the current theme song only when nothing is queued as the active song.
            if (MediaPlayer.Queue.ActiveSong == null)
            {
                MediaPlayer.Play(ScreenManager.ThemeMusic[ScreenManager.CurrentThemeSong].Song);
            }
           
            content.Unload();
        }

        #endregion



        #region Update and Draw

        /// <summary>
        /// Updates the state of the game. This method runs in the update thread.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Builds the ranking once from each avatar's Cash - Debt - JunkBonds. For example,
            // cash 100, debt 30 and bonds 20 give 50. Sort uses PlayerScore's own ordering, and
            // Reverse then flips it.
            if (!placingDone)
            {
                playerScores = new List<PlayerScore>();

                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (IsTakingPart(gamer.Gamertag))
                    {
                        AvatarDude theDude = gamer.Tag as AvatarDude;

                        playerScores.Add(new PlayerScore(theDude.GamerTag, PlayerScore.PlayerTypes.Player, (theDude.Cash - theDude.Debt) - theDude.JunkBonds));
                    }
                }
                
                playerScores.Sort();
                playerScores.Reverse();

                placingDone = true;
            }

            if (IsActive)
            {
                // Counts down only while active, so the 2.5 s welcome lasts 2.5 s of focused time.
                welcomeDelay -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (welcomeDelay <= 0f)
                {
                    welcomeScreen = false;
                }

                // Counts participants met in this frame; the fourth one (count 3) ends the
                // one-time nudge.
                int playerCount = 0;
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (IsTakingPart(gamer.Gamertag))
                    {
                        AvatarDude theDude = gamer.Tag as AvatarDude;

                        if (!positionsSet)
                        {
                            theDude.CurrentType = AnimationType.Idle1;
                            // A one-frame movement input applied to each avatar before
                            // positionsSet becomes true. The zero-input call below runs on every
                            // frame as well.
                            theDude.UpdateAvatarMovement(gameTime, new Vector2(0f, -0.51f));
                            if (playerCount >= 3)
                            {
                                positionsSet = true;
                            }
                        }

                        theDude.UpdateAvatarMovement(gameTime, Vector2.Zero);
                        // Advances animation and camera-relative state, then writes the avatar
                        // back to Tag.
                        theDude.Update(gameTime, currentCamera, aspectRatio, true);
                        gamer.Tag = theDude;

                        playerCount++;
                    }
                }
                // With three or fewer participants the in-loop check never fires, so this marks
                // the nudge done. With zero participants it is marked done straight away.
                if (playerCount <= 3)
                {
                    playerCount = 3;
                    positionsSet = true;
                }
            }
        }

        /// <summary>
        /// Returns the zero-based place, so CurrentPlace 1 gives 0. A gamertag not in playerScores
        /// gives 3.
        /// </summary>
        int GetPosition(string gamerTag)
        {
            for(int i = 0; i < playerScores.Count; i++)
            {
                if (playerScores[i].Player == gamerTag)
                {
                    return playerScores[i].CurrentPlace - 1;
                }
            }

            return 3;
        }

        /// <summary>
        /// Joins the player names in list order. For example, "P1" then "P2" gives "P1P2", and an
        /// empty list gives "".
        /// </summary>
        string GetScoreKey(List<PlayerScore> scores)
        {
            string key = "";
            foreach (PlayerScore gamer in scores)
            {
                key += gamer.Player;
            }
            return key;
        }

        /// <summary>
        /// Per-frame button flags; the A..Y flags map to controllers One..Four in HandleInput.
        /// </summary>
        bool aDown = false;
        bool bDown = false;
        bool xDown = false;
        bool yDown = false;

        /// <summary>
        /// A pause request from any pad opens the pause menu and skips all other input for the
        /// frame. Otherwise each participant's input is read, then every controller slot is
        /// switched on or off.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            if (input.IsPauseGame(null))
            {
                ScreenManager.AddScreen(new PauseMenuScreen(), null);
            }
            else
            {
                // Reset every frame, because only a press seen this frame sets them; without the
                // reset a pad would keep vibrating after its button was released.
                aDown = false;
                bDown = false;
                xDown = false;
                yDown = false;


                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    // Poll for current state of each player's game pad.
                    if (IsTakingPart(gamer.Gamertag))
                    {
                        HandlePlayerInput(input, gamer.PlayerIndex, gamer, gameTime);
                    }
                }

                // Button A, pressed by any handled player, rumbles controller One using slot 0's
                // stored trigger values, so one player can vibrate another's pad.
                if (aDown)
                {
                    SetVibrate(PlayerIndex.One);
                }
                else
                {
                    SetVibrateOff(PlayerIndex.One);
                }

                if (bDown)
                {
                    SetVibrate(PlayerIndex.Two);
                }
                else
                {
                    SetVibrateOff(PlayerIndex.Two);
                }

                if (xDown)
                {
                    SetVibrate(PlayerIndex.Three);
                }
                else
                {
                    SetVibrateOff(PlayerIndex.Three);
                }

                if (yDown)
                {
                    SetVibrate(PlayerIndex.Four);
                }
                else
                {
                    SetVibrateOff(PlayerIndex.Four);
                }
                    
            }
        }

        /// <summary>
        /// When win is true, only the gamer in playerScores[0] is handled; otherwise every
        /// participant is. It returns true when the player's input was processed, and false when it
        /// was ignored, paused, or the gamer has no avatar.
        /// </summary>
        bool HandlePlayerInput(InputState input, PlayerIndex playerIndex, SignedInGamer gamer, GameTime gameTime)
        {
            if (gamer.Gamertag == playerScores[0].Player || !win)
            {
                KeyboardState currentKeyboardState = input.CurrentKeyboardStates[(int)playerIndex];

                // Get the game pad state.
                PlayerIndex player;
                GamePadState currentGamePadState = input.CurrentGamePadStates[(int)playerIndex];
                // Counts as a disconnect only when the pad was connected last frame and is not
                // now, so the pause menu opens once rather than every frame.
                bool gamePadDisconnected = !currentGamePadState.IsConnected &&
                                           input.GamePadWasConnected[(int)playerIndex];

                // All rumble is stopped before pausing so the pads stay quiet under the pause
                // menu.
                if (input.IsPauseGame(playerIndex) || gamePadDisconnected)
                {
                    foreach (SignedInGamer mygamer in Gamer.SignedInGamers)
                    {
                        if (IsTakingPart(mygamer.Gamertag))
                        {
                            SetVibrateOff(mygamer.PlayerIndex);
                        }
                    }
                    ScreenManager.AddScreen(new PauseMenuScreen(), playerIndex);
                    return false;
                }
                else
                {
                    AvatarDude theDude = gamer.Tag as AvatarDude;

                    if (theDude == null)
                    {
                        return false;
                    }

                    // Trigger values become motor strengths. For example, left 0.4 and right 1.0
                    // later draw bars 80 px and 200 px wide, labelled 40% and 100%.
                    rightMotor = currentGamePadState.Triggers.Right;
                    leftMotor = currentGamePadState.Triggers.Left;

                    rightMotor = MathHelper.Clamp(rightMotor, 0f, 1f);
                    leftMotor = MathHelper.Clamp(leftMotor, 0f, 1f);

                    // Copies this player's current triggers into slot 0. If two handled players
                    // press A in one frame, the one later in Gamer.SignedInGamers order wins.
                    if (input.IsButtonPress(Buttons.A, playerIndex, out player))
                    {
                        aDown = true;
                        leftMotors[0] = leftMotor;
                        rightMotors[0] = rightMotor;
                       
                    }

                    if (input.IsButtonPress(Buttons.B, playerIndex, out player))
                    {
                        bDown = true;
                        leftMotors[1] = leftMotor;
                        rightMotors[1] = rightMotor;
                    }

                    if (input.IsButtonPress(Buttons.X, playerIndex, out player))
                    {
                        xDown = true;
                        leftMotors[2] = leftMotor;
                        rightMotors[2] = rightMotor;
                    }

                    if (input.IsButtonPress(Buttons.Y, playerIndex, out player))
                    {
                        yDown = true;
                        leftMotors[3] = leftMotor;
                        rightMotors[3] = rightMotor;
                    }

                    // Back loads the menu with its background through the loading screen; it is a
                    // new-press check, so holding the button triggers it once.
                    if (input.IsNewButtonPress(Buttons.Back, playerIndex, out player))
                    {
                        LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new MenuScreen());
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks up the gamer signed in on this index; a null means nobody is there, and
        /// non-participants are skipped too. The pad rumbles at the stored slot values, the tick is
        /// shown above the avatar, and the avatar claps once its renderer has loaded.
        /// </summary>
        void SetVibrate(PlayerIndex playerIndex)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[playerIndex];

            if (gamer != null && IsTakingPart(gamer.Gamertag))
            {
                GamePad.SetVibration(playerIndex, leftMotors[(int)playerIndex], rightMotors[(int)playerIndex]);
                AvatarDude theDude = gamer.Tag as AvatarDude;
                if (theDude != null)
                {
                    theDude.IsTickShowing = true;
                    if (theDude.Renderer.IsLoaded)
                    {
                        theDude.CurrentType = AnimationType.Clap;
                    }
                }
            }
        }

        /// <summary>
        /// The opposite of SetVibrate: both motors go to 0, the tick is hidden and a random idle
        /// starts if the renderer has loaded. HandleInput calls it every frame for each button not
        /// held.
        /// </summary>
        void SetVibrateOff(PlayerIndex playerIndex)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[playerIndex];

            if (gamer != null && IsTakingPart(gamer.Gamertag))
            {
                GamePad.SetVibration(playerIndex, 0, 0);
                AvatarDude theDude = gamer.Tag as AvatarDude;
                if (theDude != null)
                {
                    theDude.IsTickShowing = false;
                    if (theDude.Renderer.IsLoaded)
                    {
                        theDude.PlayRandomIdle();
                    }
                }
            }
        }

        void ReadPlayerInputs(AvatarDude player, PlayerIndex playerIndex)
        {
            GamePadState gamePadState = GamePad.GetState(playerIndex);
            KeyboardState keyboardState = Keyboard.GetState(playerIndex);
        }

        /// <summary>
        /// Draws the 2D layer first, in immediate mode, then the 3D models after spriteBatch.End so
        /// they render over the background.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, Color.CornflowerBlue, 0, 0);
 
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

            #region UI
            if (welcomeScreen)
            {
                spriteBatch.Draw(ScreenManager.WelcomeBg, ScreenManager.ViewPortRect, Color.White);

                string welcomeText = "Welcome to your massage!";
                // Centres the text horizontally: on a 1280-wide viewport with 400-px-wide text, x
                // = (1280 - 400) / 2 = 440, at the top of the title-safe area.
                spriteBatch.DrawString(calibri28, welcomeText, new Vector2((ScreenManager.ViewPort.Width - calibri28.MeasureString(welcomeText).X) / 2f, ScreenManager.ViewPort.TitleSafeArea.Y), Color.Pink);
            }
            else
            {
                spriteBatch.Draw(ScreenManager.RelaxBg, ScreenManager.ViewPortRect, Color.White);

                // Left bar starts 125 px inside the safe area's left edge. The right bar's full
                // 200 px would end 125 px inside the right edge. For example, a safe area at X 64
                // and width 1152 puts the right bar at 64 + 1152 - 325 = 891.
                int barHeight = 25;
                int barWidth = 200;
                int barXOffset = 125;
                int barYOffset = 50;

                // Bar width scales with the motor value; each trigger icon is placed its own width
                // to the left so it sits flush against the bar.
                Rectangle motorRect = new Rectangle(ScreenManager.ViewPort.TitleSafeArea.X + barXOffset, ScreenManager.ViewPort.TitleSafeArea.Y + barYOffset, (int)(barWidth * leftMotor), barHeight);
                spriteBatch.Draw(leftTrigger, new Vector2(motorRect.X - leftTrigger.Width, motorRect.Y), Color.White);
                spriteBatch.Draw(blankTexture, motorRect, Color.YellowGreen);
                spriteBatch.DrawString(calibri22, "Left Motor : " + ((int)(leftMotor * 100f)).ToString() + "%", new Vector2(motorRect.X, motorRect.Y + barHeight), Color.White);

                motorRect = new Rectangle(ScreenManager.ViewPort.TitleSafeArea.X + ScreenManager.ViewPort.TitleSafeArea.Width - (barWidth + barXOffset), ScreenManager.ViewPort.TitleSafeArea.Y + barYOffset, (int)(barWidth * rightMotor), barHeight);
                spriteBatch.Draw(rightTrigger, new Vector2(motorRect.X - rightTrigger.Width, motorRect.Y), Color.White);
                spriteBatch.Draw(blankTexture, motorRect, Color.YellowGreen);
                spriteBatch.DrawString(calibri22, "Right Motor : " + ((int)(rightMotor * 100f)).ToString() + "%", new Vector2(motorRect.X, motorRect.Y + barHeight), Color.White);

                // The "~" is replaced by the Back button icon in DrawText, and the text's bottom
                // sits on the safe area's lower edge.
                DrawText("Press ~ to exit", new Vector2(ScreenManager.ViewPort.TitleSafeArea.X, ScreenManager.ViewPort.TitleSafeArea.Y + ScreenManager.ViewPort.TitleSafeArea.Height - calibri28.MeasureString("Press ~ to exit").Y), ref spriteBatch, ref calibri28);
            }
            #endregion

            spriteBatch.End();


            // Avatars and their markers are drawn only after the welcome page ends.
            if (!welcomeScreen)
            {
                #region 3D Models

                // The n-th participant in Gamer.SignedInGamers gets the A, B, X or Y model in that
                // order.
                int numberCounter = 0;

                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (IsTakingPart(gamer.Gamertag))
                    {
                        AvatarDude theDude = gamer.Tag as AvatarDude;
                        theDude.Draw(gameTime, true);
                        if(theDude.IsTickShowing)
                        {
                            // DrawModel scales after translating, so the position is divided by
                            // 0.05 to cancel it. For example, an avatar at (1,0,0) with height 1
                            // gives (20,27,0), which ends at (1,1.35,0) while the model shrinks to
                            // 5%.
                            DrawModel(GetMatrixTransforms(ScreenManager.Tick), ScreenManager.Tick, Vector3.Zero, (theDude.Position + new Vector3(0, theDude.Description.Height * 1.35f, 0)) / 0.05f, 0.05f);
                        }
                        else
                        {
                            Model theModel = ScreenManager.AModel;
                            switch (numberCounter)
                            {
                                case (0):
                                    theModel = ScreenManager.AModel;
                                    break;
                                case (1):
                                    theModel = ScreenManager.BModel;
                                    break;
                                case (2):
                                    theModel = ScreenManager.XModel;
                                    break;
                                case (3):
                                    theModel = ScreenManager.YModel;
                                    break;
                            }

                           DrawModel(GetMatrixTransforms(theModel), theModel, Vector3.Zero, (theDude.Position + new Vector3(0, theDude.Description.Height * 1.35f, 0)) / 0.05f, 0.05f);
                        }

                        
                        numberCounter++;
                    }
                }
                #endregion
            }
            
            if (TransitionPosition > 0)
            {
                int alpha = 255 - TransitionAlpha;
                ScreenManager.FadeBackBufferToBlack(alpha);
            }
        }

        /// <summary>
        /// World = bone * rotY * rotX * rotZ * translation * scale. Because scale comes last it
        /// also scales the translation, which is why callers pass position divided by scale.
        /// </summary>
        void DrawModel(Matrix[] transforms, Model model, Vector3 rotation, Vector3 position, float scale)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect basicEffect in mesh.Effects)
                {
                    basicEffect.EnableDefaultLighting();
                    basicEffect.World = transforms[mesh.ParentBone.Index] 
                        * Matrix.CreateRotationY(rotation.Y)
                        * Matrix.CreateRotationX(rotation.X)
                        * Matrix.CreateRotationZ(rotation.Z)
                        * Matrix.CreateTranslation(position) * Matrix.CreateScale(scale);
                    basicEffect.View = ScreenManager.View;
                    basicEffect.Projection = ScreenManager.Projection;
                }
                mesh.Draw();


            }
        }

        /// <summary>
        /// Scales, turns about Y and then translates, so the object's position is not scaled; the
        /// bone transforms are copied again on each call.
        /// </summary>
        void DrawModel(Object3D theObject)
        {
            Matrix[] transforms = new Matrix[theObject.Model.Bones.Count];
            theObject.Model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {
                foreach (BasicEffect basicEffect in mesh.Effects)
                {
                    basicEffect.EnableDefaultLighting();
                    basicEffect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(theObject.Scale) * Matrix.CreateRotationY(theObject.Rotation.Y) *
                        Matrix.CreateTranslation(theObject.Position);
                    basicEffect.View = ScreenManager.View;
                    basicEffect.Projection = ScreenManager.Projection;
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Same as the single-argument form, but places the model at newPosition instead of the
        /// object's own position.
        /// </summary>
        void DrawModel(Object3D theObject, Vector3 newPosition)
        {
            Matrix[] transforms = new Matrix[theObject.Model.Bones.Count];
            theObject.Model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {
                foreach (BasicEffect basicEffect in mesh.Effects)
                {
                    basicEffect.EnableDefaultLighting();
                    basicEffect.World = transforms[mesh.ParentBone.Index] 
                        * Matrix.CreateScale(theObject.Scale)
                        * Matrix.CreateRotationY(theObject.Rotation.Y) 
                        * Matrix.CreateTranslation(newPosition);
                    basicEffect.View = ScreenManager.View;
                    basicEffect.Projection = ScreenManager.Projection;
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Also replaces the object's own Y rotation with yRotation.
        /// </summary>
        void DrawModel(Object3D theObject, Vector3 newPosition, float yRotation)
        {
            Matrix[] transforms = new Matrix[theObject.Model.Bones.Count];
            theObject.Model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {
                foreach (BasicEffect basicEffect in mesh.Effects)
                {
                    basicEffect.EnableDefaultLighting();
                    basicEffect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(theObject.Scale) * Matrix.CreateRotationY(yRotation) * Matrix.CreateTranslation(newPosition);
                    basicEffect.View = ScreenManager.View;
                    basicEffect.Projection = ScreenManager.Projection;
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Takes bone transforms computed earlier, so the caller can reuse one array for repeated
        /// draws of the same model.
        /// </summary>
        void DrawModel(Object3D theObject, Vector3 newPosition, float yRotation, ref Matrix[] transforms)
        {
            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {
                foreach (BasicEffect basicEffect in mesh.Effects)
                {
                    basicEffect.EnableDefaultLighting();
                    basicEffect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(theObject.Scale) * Matrix.CreateRotationY(yRotation) * Matrix.CreateTranslation(newPosition);
                    basicEffect.View = ScreenManager.View;
                    basicEffect.Projection = ScreenManager.Projection;
                }
                mesh.Draw();
            }
        }


        #endregion

        /// <summary>
        /// Puts the camera at about (0.02, 2.5, 5.56), looking at (0, 1.53, 0), with a 45° field of
        /// view and depth range 1 to 10000. It stores View and Projection on ScreenManager, where
        /// every DrawModel reads them, so it must run before drawing.
        /// </summary>
        public void LoadAssets()
        {
            // ASPECT RATIO
            aspectRatio = ScreenManager.GraphicsDevice.Viewport.AspectRatio;
            // SET ALL OF THE CAMERAS
            mainCamera = new Camera3D();
            mainCamera.Name = "Main Camera";
            mainCamera.Target = new Vector3(0.0f, 1.5311985f, 0.0f);
            mainCamera.Position = new Vector3(0.01669476f, 2.498015f, 5.55645f);
            currentCamera = mainCamera;
            targetCamera = mainCamera;
            ScreenManager.View = Matrix.CreateLookAt(currentCamera.Position, currentCamera.Target, currentCamera.Up);
            ScreenManager.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), aspectRatio, 1, 10000);
        }

        

        /// <summary>
        /// Moves the point above the avatar's head into a space scaled by dude.Scale / 0.06, then
        /// shifts it left 2 units per character of net worth and up 5. For example, position
        /// (1,0,0), height 1, scale 0.06 and net worth 100 give (-5, 5.06, 0). A minus sign counts
        /// as a character.
        /// </summary>
        Vector3 GetScorePosition(AvatarDude dude)
        {
            float constScale = 0.06f;

            Vector3 position = dude.Position;
            position.Y += dude.Description.Height * dude.Scale;

            position.X *= dude.Scale / constScale;
            position.Y *= dude.Scale / constScale;
            position.Z *= dude.Scale / constScale;

            position.X -= 2f * (dude.Cash - dude.Debt - dude.JunkBonds).ToString().Length;
            position.Y += 5f;
            return position;
        }

        /// <summary>
        /// Linear search with case-sensitive equality; an empty gamerTags list means nobody takes
        /// part.
        /// </summary>
        bool IsTakingPart(string tag)
        {
            foreach (string gamer in gamerTags)
            {
                if (tag == gamer)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Four spots at x = ±2.1 and ±6.6 for slots 0..3; any other value falls back to slot 0's
        /// spot.
        /// </summary>
        Vector3 GetPedestal(int playerCount)
        {
            switch (playerCount)
            {
                case 0:
                    return new Vector3(-6.598777f, 0, 0.13429052f);
                case 1:
                    return new Vector3(-2.098777f, 0, 0.13429052f);
                case 2:
                    return new Vector3(2.098777f, 0, 0.13429052f);
                case 3:
                    return new Vector3(6.598777f, 0, 0.13429052f);
            }
            return new Vector3(-6.598777f, 0, 0.13429052f);
        }

        /// <summary>
        /// Draws the text one character at a time. "#", "*", "$", "~" and "£" become button icons,
        /// with the "#" icon lowered by half its height; other characters are drawn in red. Each
        /// step advances x by the icon width or the measured glyph width.
        /// </summary>
        void DrawText(string text, Vector2 position, ref SpriteBatch spriteBatch, ref SpriteFont font)
        {
            string[] textEntities = new string[text.Length];

            for (int i = 0; i < text.Length; i++)
            {
                textEntities[i] = text.Substring(i, 1);
            }

            foreach (string entity in textEntities)
            {
                switch (entity)
                {
                    case "#":
                        spriteBatch.Draw(ScreenManager.SmallA, position + new Vector2(0f, ScreenManager.SmallA.Height * 0.5f), Color.White);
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
                    default:
                        spriteBatch.DrawString(font, entity, position, Color.Red);
                        position.X += font.MeasureString(entity).X;
                        break;
                }

                
            }
        }

        /// <summary>
        /// Returns null when the gamertag is not a signed-in participant.
        /// </summary>
        PlayerIndex? GetPlayerIndex(string gamerTag)
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (IsTakingPart(gamer.Gamertag))
                {
                    if (gamer.Gamertag == gamerTag)
                    {
                        return gamer.PlayerIndex;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Allocates a fresh array on every call, so Draw copies bone transforms for each marker
        /// model on each frame.
        /// </summary>
        Matrix[] GetMatrixTransforms(Model model)
        {
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            return transforms;
        }
    }
}
