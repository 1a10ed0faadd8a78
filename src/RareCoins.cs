/*
 * A timed coin-collecting round for up to four avatars, both human players and computer-controlled
 * ones, drawn in a 3D street scene with a crowd watching. LoadContent has to run first. It fills
 * the shared ScreenManager.Coins list, creates one avatar per taking-part gamer and stores it in
 * that gamer's Tag, and creates the AI avatars and four score cards. Each active Update waits for
 * the scoring-explanation screen and a five-second countdown before anything moves. It then moves
 * players and AI and removes touched coins through CheckCollisions, tops the coins back up, and
 * rebuilds and sorts playerScores. Draw uses that sorted order to stack the score cards. When the
 * 60-second timer runs out, Update adds a WinScreenRare screen.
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
    /// <summary>
    /// The avatar of each gamer who takes part lives in that gamer's Tag between calls, and Update,
    /// HandleInput and Draw read it back with an as-cast.
    /// </summary>
    class RareCoins : GameScreen
    {
        /// <summary>
        /// Created on first LoadContent only if still null, and emptied by content.Unload in
        /// UnloadContent.
        /// </summary>
        ContentManager content;
        SpriteFont calibri70;
        SpriteFont calibri60;
        SpriteFont calibri50;
        SpriteFont calibri28;
        SpriteFont calibri24;
        SpriteFont calibri22;
        SpriteFont calibri10;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Starts at gameTimer seconds and only counts down once the start-of-game pause has
        /// passed; Draw shows it truncated to a whole number.
        /// </summary>
        float gameTimeLeft;
        enum CameraOn
        {
            Players, Audience, Advert, BetweenQuestions, Splash
        }
        CameraOn currentCameraOn = CameraOn.Audience;

        Random random = new Random();
        float aspectRatio;
        /// <summary>
        /// SetCamera later assigns mainCamera to currentCamera and targetCamera; HandlePlayerInput
        /// zooms by moving currentCamera's Position.Y.
        /// </summary>
        Camera3D currentCamera = new Camera3D();
        Camera3D targetCamera = new Camera3D();
        Camera3D mainCamera = new Camera3D();

        Vector3 cameraDirection = Vector3.Zero;
        Vector3 cameraRotation = Vector3.Zero;
        /// <summary>
        /// Y rotation in radians given to every player, AI and crowd avatar when they are set up.
        /// </summary>
        Vector3 avatarRotation = new Vector3(0, 3, 0);
        /// <summary>
        /// Four screen slots stacked downward from the title-safe top-left corner; slot i shows the
        /// score card of whoever is at index i in the sorted playerScores.
        /// </summary>
        Vector2[] scorePositions;
        /// <summary>
        /// Rebuilt from scratch in every active Update: players are added first, then AI, and the
        /// list is sorted before Draw reads it.
        /// </summary>
        List<PlayerScore> playerScores = new List<PlayerScore>();
        /// <summary>
        /// Names of the signed-in gamers who take part; IsTakingPart searches it on every frame.
        /// </summary>
        List<string> gamerTags = new List<string>();
        List<AvatarDude> aiPlayers = new List<AvatarDude>();
        RuleOfThirds thirds;
        /// <summary>
        /// One ScoreCard renderer per slot, used in the order players-then-AI, not in ranking
        /// order.
        /// </summary>
        List<ScoreCard> scoreCards = new List<ScoreCard>();
	    /// <summary>
	    /// Ranking key built by GetScoreKey; if it differs from oldScores, the ranking changed and
	    /// the swoosh cue plays.
	    /// </summary>
	    string newScores = "";
	    string oldScores = "";
        /// <summary>
        /// The AI avatars take the start positions and score cards after the humans, so humans plus
        /// numAI can be at most four, the size of playerStartPositions and scoreCards.
        /// </summary>
        int numAI;
        int currCrowd;
        int currentIndex;
        bool gameOver = false;
        /// <summary>
        /// Keeps a second LoadContent call from creating the players and AI avatars again.
        /// </summary>
        bool avatarsLoaded;
        float elapsedAvatarLoadTime = 0f;
        /// <summary>
        /// Seconds of countdown that have passed; until it reaches START_OF_GAME_PAUSE, movement,
        /// coin pickup, stick input and the game timer are held back.
        /// </summary>
        float startOfGamePauseElapsed = 0f;
        /// <summary>
        /// Four corner spawn points, mirrored in X and Z around the centre of the play area.
        /// </summary>
        Vector3[] playerStartPositions;
        /// <summary>
        /// HandlePlayerInput checks the player's sphere against this box and re-runs movement with
        /// the stopping flag once the sphere no longer touches it.
        /// </summary>
        BoundingBox playAreaBox = new BoundingBox(new Vector3(-14,0,-9), new Vector3(14,1,13));
        /// <summary>
        /// coinValue is the cash CheckCollisions adds for each coin picked up.
        /// </summary>
        int coinValue = 100, badDebtValue = 100, offloadedDebtValue = 125;
        Cue countDown, shortSwoosh;
        /// <summary>
        /// NextCoin heads for the nearest coin when NextDouble() is at most this value, and for a
        /// random coin otherwise.
        /// </summary>
        const float closestCoinProb = 0.5f;
        const float moveSpeed = 0.5f;
        const float coinScale = 0.025f;
        const int coinvalue = 100;
        /// <summary>
        /// Random.Next excludes its upper bound, so AI speeds run from 85 to 99 before being
        /// divided by 1000.
        /// </summary>
        const int aiSpeedMin = 85;
        const int aiSpeedMax = 100;
        /// <summary>
        /// Also used with Random.Next, so coin X runs -10..9, Z -5..13 and rotation -10..9, all
        /// whole numbers.
        /// </summary>
        const int minX = -10, maxX = 10;
        const int minZ = -5, maxZ = 14;
        const int minRot = -10, maxRot = 10;
        const float gameTimer = 60f;
        const float avatarCloseEnoughDistance = 0.25f;
        const int NUM_PARTICLES = 100;
        const float MAX_AVATAR_LOAD_TIME = 10f; //Max seconds to wait for Avatars to load
        const float START_OF_GAME_PAUSE = 5f; //Seconds to show coins and avatars before game starts
        /// <summary>
        /// LoadAssets seeds this many coins; Update then adds at most one coin per frame whenever
        /// fewer remain.
        /// </summary>
        const int DISPLAYEDCOINS = 5;

        /// <summary>
        /// Hides the base IsActive as a private member that only forwards to it.
        /// </summary>
        private new bool IsActive
        {
            get { return base.IsActive; }
        }

	    /// <summary>
	    /// Stores the taking-part tags and the AI count, fixes the four spawn corners, starts the
	    /// timer and sets the transition times the base screen uses for its fades.
	    /// </summary>
	    public RareCoins(List<string> gamerTags, int numAI)
        {
            this.gamerTags = gamerTags;
            this.numAI = numAI;
            playerStartPositions = new Vector3[4];
            playerStartPositions[0] = new Vector3(-9.033579f, 0, -7.278060f);
            playerStartPositions[1] = new Vector3(9.033579f, 0, -7.278060f);
            playerStartPositions[2] = new Vector3(-9.033579f, 0, 7.278060f);
            playerStartPositions[3] = new Vector3(9.033579f, 0, 7.278060f);

            this.gameTimeLeft = gameTimer;

            // The base screen uses these times to move TransitionPosition; Draw fades the back
            // buffer while that position is above zero.
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }
        /// <summary>
        /// The order of steps matters. LoadAssets creates the coin list, slots and camera.
        /// InitCrowd places the crowd, then the avatars are built, music is chosen and the score
        /// cards are made. Last, a one-second sleep is followed by resetting the game clock.
        /// </summary>
        public override void LoadContent()
        {
            spriteBatch = this.ScreenManager.SpriteBatch;
            // Reuses an existing ContentManager so a repeated load does not make a second one.
            if (content == null)
            {
                content = new ContentManager(base.ScreenManager.Game.Services, "Content");
            }
            thirds = new RuleOfThirds(ScreenManager.GraphicsDevice);
            countDown = ScreenManager.SoundBank.GetCue("321go");
            shortSwoosh = ScreenManager.SoundBank.GetCue("shortSwoosh");

            calibri70 = content.Load<SpriteFont>("Assets\\fonts\\calibri70");
            calibri60 = content.Load<SpriteFont>("Assets\\fonts\\calibri60");
            calibri50 = content.Load<SpriteFont>("Assets\\fonts\\calibri50");
            calibri28 = content.Load<SpriteFont>("Assets\\fonts\\calibri28");
            calibri24 = content.Load<SpriteFont>("Assets\\fonts\\calibri24");
            calibri22 = content.Load<SpriteFont>("Assets\\fonts\\calibri22");
            calibri10 = content.Load<SpriteFont>("Assets\\fonts\\calibri10");
            // Must come before any Update, because Update and CheckCollisions read
            // ScreenManager.Coins.
            LoadAssets();
            InitCrowd();
            if (!avatarsLoaded)
            {

                // counter starts at 1 and spawn slot counter-1 is used, so after the loop counter
                // is humans+1. For example, with two players counter ends at 3, and AI i then uses
                // slot counter+i-1, giving slots 2 and 3.
                int counter = 1;
                //Load Avatars into player profiles
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (IsTakingPart(gamer.Gamertag))
                    {
                        AvatarDude tempDude;
                        // A gamer without a valid avatar gets a random description, so every
                        // taking-part gamer still has an avatar.
                        if (gamer.Avatar.IsValid)
                        {
                            tempDude = new AvatarDude(gamer.Gamertag, playerStartPositions[counter - 1], new AvatarDescription(gamer.Avatar.Description));
                        }
                        else
                        {
                            tempDude = new AvatarDude(gamer.Gamertag, playerStartPositions[counter - 1], AvatarDescription.CreateRandom());
                        }
                        tempDude.GamerPic = gamer.GetProfile().GamerPicture;

                        //Custom Animations
                        CustomAvatarAnimation.CustomAvatarAnimationData data =
                        content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("Assets\\avataranimations\\Walk");
                        // Slot 0 holds the walk animation and slot 1 the run animation; the AI
                        // avatars below are given the same pair.
                        tempDude.CustomAnimations[0] =
                            new CustomAvatarAnimation.CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);

                        data = content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("Assets\\avataranimations\\Run");
                        tempDude.CustomAnimations[1] =
                            new CustomAvatarAnimation.CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);

                        // Each index is cast to AvatarAnimationPreset, so the idle set is the
                        // first IdleAnimations.Length presets in enum order.
                        for (int j = 0; j < tempDude.IdleAnimations.Length; j++)
                        {
                            tempDude.IdleAnimations[j] = new AvatarAnimation((AvatarAnimationPreset)j);
                        }
                        tempDude.Rotation = avatarRotation;
                        tempDude.PlayRandomIdle();

                        // Update, HandleInput and Draw find this avatar again through the Tag.
                        gamer.Tag = tempDude;

                        counter++;
                    }
                }

                //Init male and female name queues
                List<string> maleNames = new List<string>();
                // Copies the names so the RemoveAt calls below shrink only these local lists;
                // within one load no name is given to two AI avatars.
                foreach (string name in ScreenManager.MaleNames)
                {
                    maleNames.Add(name);
                }
                List<string> femaleNames = new List<string>();
                foreach (string name in ScreenManager.FemaleNames)
                {
                    femaleNames.Add(name);
                }

                #region Init Remaining AI Avatars
                for (int i = 0; i < numAI; i++)
                {
                    AvatarDescription tempDescription = AvatarDescription.CreateRandom();
                    string randomName = "";
                    // The body type picks the name list. If the chosen list is empty,
                    // random.Next(0) returns 0 and indexing it throws. A body type that is neither
                    // male nor female leaves the name empty.
                    if (tempDescription.BodyType == AvatarBodyType.Male)
                    {
                        int male = random.Next(maleNames.Count);
                        randomName = maleNames[male];
                        maleNames.RemoveAt(male);
                    }
                    if (tempDescription.BodyType == AvatarBodyType.Female)
                    {
                        int female = random.Next(femaleNames.Count);
                        randomName = femaleNames[female];
                        femaleNames.RemoveAt(female);
                    }

                    AvatarDude tempDude = new AvatarDude(randomName, playerStartPositions[counter + i - 1], tempDescription,true);
                    // Picture assets are picked by 1-based AI index, so the first AI loads the
                    // asset ending in "CPU1".
                    tempDude.GamerPic = content.Load<Texture2D>("Assets\\other\\CPU" + (i+1));
                    // Example: random.Next(85, 100) returns 92, so Speed is 0.092 world units
                    // added per Update step along the move direction.
                    tempDude.Speed = ((float)random.Next(aiSpeedMin, aiSpeedMax)) / 1000;

                    //Custom Animations
                    CustomAvatarAnimation.CustomAvatarAnimationData data =
                    content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("Assets\\avataranimations\\Walk");
                    tempDude.CustomAnimations[0] =
                        new CustomAvatarAnimation.CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);

                    data = content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("Assets\\avataranimations\\Run");
                    tempDude.CustomAnimations[1] =
                        new CustomAvatarAnimation.CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);

                    for (int j = 0; j < tempDude.IdleAnimations.Length; j++)
                    {
                        tempDude.IdleAnimations[j] = new AvatarAnimation((AvatarAnimationPreset)j);
                    }
                    tempDude.Rotation = avatarRotation;
                    tempDude.PlayRandomIdle();

                    aiPlayers.Add(tempDude);
                }  
                #endregion
                avatarsLoaded = true;
            }
            // Switches to the in-game music only when nothing is playing or the named song is the
            // active one; any other song is left playing.
            if (MediaPlayer.Queue.ActiveSong == null)
            {
                MediaPlayer.Play(ScreenManager.InGameMusic);
            }
            else if (MediaPlayer.Queue.ActiveSong.Name == "Assets\\Audio\\Wavs\\Comeuppance")
            {
                MediaPlayer.Play(ScreenManager.InGameMusic);
            }

            BoundingSphereRenderer.InitializeGraphics(ScreenManager.GraphicsDevice, 10);

            //Create scorecard images/textures
            for (int i = 0; i < 4; i++)
            {
                ScoreCard tempScoreCard = new ScoreCard();
                tempScoreCard.Initialize(ScreenManager.GraphicsDevice, content);
                scoreCards.Add(tempScoreCard);
            }

            //Pause game before starts so all gamer pictures/avatars can be loaded
            System.Threading.Thread.Sleep(1000);
            base.ScreenManager.Game.ResetElapsedTime();
        }

        /// <summary>
        /// Restores the theme song under the same rule as LoadContent, then unloads everything this
        /// screen's ContentManager loaded.
        /// </summary>
        public override void UnloadContent()
        {
            if (MediaPlayer.Queue.ActiveSong == null)
            {
                MediaPlayer.Play(ScreenManager.ThemeMusic[ScreenManager.CurrentThemeSong].Song);
            }
            else if (MediaPlayer.Queue.ActiveSong.Name == "Assets\\Audio\\Wavs\\Shiny Tech2")
            {
                MediaPlayer.Play(ScreenManager.ThemeMusic[ScreenManager.CurrentThemeSong].Song);
            }
            content.Unload();
        }

        /// <summary>
        /// Runs the round only while the screen is active and scoring has been explained. The
        /// countdown cue is paused when the screen loses activity and resumed when it comes back.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // The explanation screen is pushed once; ScoringActive stops it being added again
            // while the player has not yet dismissed it.
            if (!ScreenManager.ScoringExplained && !ScreenManager.ScoringActive)
            {
                ScreenManager.AddScreen(new ScoringExplainScreen(LoginScreen.GameType.NotUsed), null);
                ScreenManager.ScoringActive = true;
            }
            if (!IsActive && countDown.IsPlaying)
            {
                countDown.Pause();
            }
            if (IsActive && ScreenManager.ScoringExplained)
            {
                if (countDown.IsPaused)
                {
                    countDown.Resume();
                }
                //Move Crowd
                foreach (AvatarDude crowdDude in ScreenManager.CrowdDudes)
                {
                    //retain idle pose
                    crowdDude.UpdateAvatarMovementFace(gameTime, crowdDude._2DHeading);
                    crowdDude.Update(gameTime, currentCamera, aspectRatio, false);
                }

                #region Update Player/AI Positions
                int scorePosition = 0;
                playerScores = new List<PlayerScore>();
                // Refills the coins at a rate of one per frame, so several collected at once come
                // back over several frames.
                if (base.ScreenManager.Coins.Count < DISPLAYEDCOINS)
                {
                    AddNewCoin();
                }
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (IsTakingPart(gamer.Gamertag))
                    {
                        AvatarDude player = gamer.Tag as AvatarDude;
                        player.Update(gameTime, currentCamera, aspectRatio, true);
                        //Stop movement until game starts
                        if (startOfGamePauseElapsed < START_OF_GAME_PAUSE)
                        {
                            player.UpdateAvatarMovement(gameTime, Vector2.Zero);
                        }
                        else
                        {
                            CheckCollisions(ref player);
                        }
                        #region ScoreBook 
                        // scorePosition counts players in enumeration order; UpdateAI carries on
                        // from the same index for the AI.
                        scoreCards[scorePosition].Update(gameTime, base.ScreenManager.GraphicsDevice, spriteBatch, player);
                        player.ScoreCard = scoreCards[scorePosition].CurrentFrame;
                        playerScores.Add(new PlayerScore(player.GamerTag, PlayerScore.PlayerTypes.Player, player.Cash));
                        #endregion
                        gamer.Tag = player;
                        scorePosition++;
                    }
                }
                UpdateAI(gameTime, scorePosition);

                //Stop game until timer has counted down
                if (startOfGamePauseElapsed <START_OF_GAME_PAUSE)
                {
                    if (countDown.IsPrepared)
                    {
                        countDown.Play();
                    }
                    startOfGamePauseElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    return;
                }
                
                //Time Decreases after elapsedstart
                gameTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                // Once the timer reaches zero, the win screen gets the AI avatars and the
                // taking-part tags.
                if (gameTimeLeft <= 0f)
                {
                    ScreenManager.AddScreen(new WinScreenRare(aiPlayers, gamerTags), null);
                }

                //Turn coins
                foreach (CoinStats coin in ScreenManager.Coins)
                {
                    // Each coin spins by 0.1 radians per Update, so the spin speed follows the
                    // frame rate.
                    coin.Rotation.Y += 0.1f;
                }
                #endregion

                // The order comes from PlayerScore's own comparison.
                playerScores.Sort();
                newScores = GetScoreKey(playerScores);
                if (oldScores != newScores && !shortSwoosh.IsPlaying)
                {
                    // A new cue is fetched before each play because an XACT cue that has finished
                    // cannot be played again.
                    shortSwoosh = ScreenManager.SoundBank.GetCue("shortSwoosh");
                    shortSwoosh.Play();
                }
                oldScores = GetScoreKey(playerScores);
            }
        }

        /// <summary>
        /// Joins the names in list order; cash is left out, so only a change in ranking order
        /// changes the key. For example, tags "P1" then "P2" give "P1P2", and after a swap the key
        /// becomes "P2P1".
        /// </summary>
        private string GetScoreKey(List<PlayerScore> scores)
        {
            string result = "";
            foreach (PlayerScore score in scores)
            {
                result += score.Player;
            }
            return result;
        }

        /// <summary>
        /// currentPlayer comes in as the number of human players and is the first score card index
        /// for the AI. Movement and retargeting happen only after the start pause, but each AI is
        /// still animated and scored every frame.
        /// </summary>
        private void UpdateAI(GameTime gameTime, int currentPlayer)
        {
          
            for (int i = 0; i < aiPlayers.Count; i++)
            {
                bool aiMove = false;
                AvatarDude tempDude = aiPlayers[i];
                Vector3 moveVector = Vector3.Zero;
                
                if (startOfGamePauseElapsed > START_OF_GAME_PAUSE)
                {

                    // tempDude refers to the same AvatarDude object as aiPlayers[i], so the cash
                    // added here shows through both.
                    CheckCollisions(ref tempDude);
                    //Movement
                    if (aiPlayers[i].CurrentAction == AIActions.Idle)
                    {
                        if (ScreenManager.Coins.Count > 0)
                        {
                            // A new target is chosen when the AI is within 0.05 of its target or
                            // has none yet (Vector3.Zero). Otherwise it keeps walking toward the
                            // old target, even if that coin has already been taken.
                            if (Vector3.Distance(aiPlayers[i].Position, aiPlayers[i].Target) < 0.05f || aiPlayers[i].Target == Vector3.Zero)
                            {
                                aiPlayers[i].Target = ScreenManager.Coins[NextCoin(aiPlayers[i].Position)].Position;
                                // Matching Y keeps the normalised direction flat, so the avatar
                                // does not drift up or down.
                                aiPlayers[i].Target.Y = aiPlayers[i].Position.Y;
                                aiMove = true;
                               
                            }
                            else //not arrived
                            {
                                aiMove = true;
                            }
                        }
                        
                    }

                    if (aiMove)
                    {
                        //Game 3 Update move
                        moveVector = Vector3.Normalize(aiPlayers[i].Target - aiPlayers[i].Position);
                        // Moves Speed units per Update along the unit direction to the target.
                        aiPlayers[i].Position += moveVector * aiPlayers[i].Speed;
                    }

                    // Passes the direction as (X, -Z), the same form a thumbstick reading takes,
                    // where stick Y up means forward along -Z.
                    aiPlayers[i].UpdateAvatarMovement(gameTime, new Vector2(moveVector.X, -moveVector.Z));
                    
                }
                else
                {
                    aiPlayers[i].UpdateAvatarMovement(gameTime, Vector2.Zero);
                }
                aiPlayers[i].Update(gameTime, currentCamera, aspectRatio, false);
                #region ScoreBook 
                // AI scores are added after the players' scores; Update then sorts the whole list.
                playerScores.Add(new PlayerScore(aiPlayers[i].GamerTag, PlayerScore.PlayerTypes.AI, aiPlayers[i].Cash));
                scoreCards[currentPlayer].Update(gameTime, base.ScreenManager.GraphicsDevice, spriteBatch, aiPlayers[i]);
                aiPlayers[i].ScoreCard = scoreCards[currentPlayer].CurrentFrame;
                
                // Stores the same reference back.
                aiPlayers[i] = tempDude;
                #endregion
                currentPlayer++;
            }
        }
        
        /// <summary>
        /// Throws on null input, then passes control to HandlePlayerInput for each gamer taking
        /// part.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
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
        /// Returns false when it opens the pause menu, while the countdown runs, or when the gamer
        /// has no avatar; otherwise it moves the avatar and applies zoom, then returns true.
        /// </summary>
        private bool HandlePlayerInput(InputState input, PlayerIndex playerIndex, SignedInGamer gamer, GameTime gameTime)
        {
            PlayerIndex player;
            GamePadState pad = input.CurrentGamePadStates[(int)playerIndex];
            // A pad counts as disconnected only if it was connected before, so a pad that was
            // never plugged in does not pause the game.
            bool gamePadDisconnected = !pad.IsConnected && input.GamePadWasConnected[(int)playerIndex];

            if ((input.IsPauseGame(playerIndex)) || gamePadDisconnected)
            {
                ScreenManager.AddScreen(new PauseMenuScreen(), playerIndex);
                return false; 
            }
            if (startOfGamePauseElapsed < START_OF_GAME_PAUSE)
            {
                return false;
            }
            AvatarDude player_Dude = gamer.Tag as AvatarDude;
            if (player_Dude == null)
            {
                return false;
            }
            if (!gameOver)
            {
                //Move Player
                player_Dude.UpdateAvatarMovement(gameTime, input.CurrentGamePadStates[(int)playerIndex].ThumbSticks.Left);
                //Collision Check around Playfield
                if (!player_Dude.PlayerSphere.Intersects(playAreaBox))
                {
                   //stop player at playingarea - do not allow walk up camera
                    player_Dude.UpdateAvatarMovement(gameTime, input.CurrentGamePadStates[(int)playerIndex].ThumbSticks.Left, true);
                }

                //Check for power up
                input.IsNewButtonPress(Buttons.DPadUp, playerIndex, out player);
                input.IsNewButtonPress(Buttons.DPadDown, playerIndex, out player);
                input.IsNewButtonPress(Buttons.DPadLeft, playerIndex, out player);
                input.IsNewButtonPress(Buttons.DPadRight, playerIndex, out player);

                //Zoom
                float zoom;
                GamePadTriggers triggers;
                triggers = input.CurrentGamePadStates[(int)playerIndex].Triggers;
                // Left trigger raises the camera and right trigger lowers it. For example, left
                // 1.0 and right 0.2 give zoom 0.8, which adds 0.4 to Y before clamping. Every
                // taking-part gamer's triggers act on the same camera in turn.
                zoom = triggers.Left - input.CurrentGamePadStates[(int)playerIndex].Triggers.Right;
                currentCamera.Position.Y += zoom * 0.5f;
                currentCamera.Position.Y = MathHelper.Clamp(currentCamera.Position.Y, ScreenManager.MINZOOM, ScreenManager.MAXZOOM);
                // The view matrix is rebuilt after zoom so that every later draw call uses the new
                // height.
                ScreenManager.View = Matrix.CreateLookAt(currentCamera.Position, currentCamera.Target, currentCamera.Up);
            }
            return true;
        }
        private void ReadPlayerInputs(AvatarDude player, PlayerIndex playerIndex)
        {
            GamePad.GetState(playerIndex);
            Keyboard.GetState(playerIndex);
        }

        /// <summary>
        /// Draws the 3D scene first, then the crowd, players, AI and coins. Next, in one sprite
        /// batch, it draws the score cards in rank order, the timer and the countdown. The
        /// transition fade comes last.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Only the colour target is cleared.
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, Color.CornflowerBlue, 0, 0);
            DrawModel(ScreenManager.Background);
            //C2
            DrawModel(ScreenManager.CentralBank);
            //B1
            float rotation = 0;

            // Each Building1 instance turns a further 90 degrees. Building2 and Building3 reset
            // rotation and never add to it, so all their instances share the model's own Y
            // rotation.
            foreach (Vector3 building in ScreenManager.Building1Positions)
            {
                DrawModel(ScreenManager.Building1, building, ScreenManager.Building1.Rotation.Y + rotation, ref ScreenManager.Building1Transforms);
                rotation += MathHelper.ToRadians(90f);
            }
            //B2
            rotation = 0;
     
            foreach (Vector3 building in ScreenManager.Building2Positions)
            {
                DrawModel(ScreenManager.Building2, building, ScreenManager.Building2.Rotation.Y + rotation, ref ScreenManager.Building2Transforms);
            }
            //B3
            rotation = 0;

            foreach (Vector3 building in ScreenManager.Building3Positions)
            {
                DrawModel(ScreenManager.Building3, building, ScreenManager.Building3.Rotation.Y + rotation, ref ScreenManager.Building3Transforms);
            }
            
            //RT
            DrawModel(ScreenManager.TJunction);
            DrawModel(ScreenManager.TopTJunction);
            //RS
            for (int i = 0; i < ScreenManager.StraightRoadPositions.Count; i++)
            {
                // Road positions and rotations are paired by index, so both lists must have the
                // same length.
                DrawModel(ScreenManager.StraightRoad, ScreenManager.StraightRoadPositions[i], ScreenManager.StraightRoadRotations[i], ref ScreenManager.StraightRoadTransforms);
            }
           //P
           for (int i = 0; i < ScreenManager.PavementPositions.Count; i++)
            {
                DrawModel(ScreenManager.Pavement, ScreenManager.PavementPositions[i],ScreenManager.Pavement.Rotation.Y, ref ScreenManager.PavementTransforms);
            }
            //D4 - all blocks in same position
           for (int i = 0; i < ScreenManager.RoadBlockPositions.Count; i++)
           {
               DrawModel(ScreenManager.RoadBlockPanel, ScreenManager.RoadBlockPositions[i], ScreenManager.RoadBlockPanel.Rotation.Y, ref ScreenManager.RoadBlockTransforms);
           }
            //Robots
           for (int i = 0; i < ScreenManager.RobotPositions.Count; i++)
           {
               // Robot positions and rotations are likewise paired by index.
               DrawModel(ScreenManager.Robot, ScreenManager.RobotPositions[i], ScreenManager.RobotRotations[i], ref ScreenManager.RobotTransforms);
           }
            //SUV
            foreach (Object3D suv in ScreenManager.Suvs)
            {
                DrawModel(suv);
            }
            DrawCrowd(gameTime);
            //Player Avatars
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (IsTakingPart(gamer.Gamertag))
                {
                    AvatarDude tempPlayer = gamer.Tag as AvatarDude;
                    tempPlayer.Draw(gameTime, true);
                }
            }
            DrawAI(gameTime);
            DrawCoins();

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // Entry i of the sorted scores goes into slot i. A player's card is found by tag among
            // the signed-in gamers, and an AI card by GamerTag; a null card is not drawn.
            for (int i = 0; i < playerScores.Count; i++)
            {
                switch (playerScores[i].PlayerType)
                {
                    case PlayerScore.PlayerTypes.Player:
                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                        {
                            if (IsTakingPart(gamer.Gamertag) && gamer.Gamertag == playerScores[i].Player)
                            {
                                AvatarDude player = gamer.Tag as AvatarDude;
                                if (player.ScoreCard != null)
                                {
                                    spriteBatch.Draw(player.ScoreCard, scorePositions[i], Color.White);
                                    break;
                                }
                            }
                        }  
                        break;
                    case PlayerScore.PlayerTypes.AI:
                        foreach (AvatarDude AI in aiPlayers)
                        {
                            if (AI.GamerTag == playerScores[i].Player && AI.ScoreCard != null)
                            {
                                spriteBatch.Draw(AI.ScoreCard, scorePositions[i], Color.White);
                                break;
                            }
                        }
                        break;
                }
            }
            //timer
            int time = (int)gameTimeLeft;
            // Centred horizontally on the title-safe area, using the measured width of the text.
            Vector2 textpos = new Vector2(ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.X + base.ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Width / 2 - calibri28.MeasureString(time.ToString()).X/2, ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Y);
            spriteBatch.DrawString(calibri28, time.ToString(), textpos, Color.YellowGreen);

            if (startOfGamePauseElapsed < START_OF_GAME_PAUSE)
            {
                // Truncation gives 5 at elapsed 0, 1 at elapsed 3.2 (1.8 truncated) and 0 at
                // elapsed 4.5, and 0 is shown as "GO!".
                int goCounter = (int)(START_OF_GAME_PAUSE - startOfGamePauseElapsed);
                string countdown = goCounter.ToString();
                if (countdown == "0")
                {
                    countdown = "GO!";
                }
                spriteBatch.DrawString(calibri70,  countdown,
                new Vector2(ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.X + base.ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Width / 2 - calibri70.MeasureString(countdown).X / 2,
                            ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Y + base.ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Height / 2 - calibri70.MeasureString(countdown).Y / 2), Color.YellowGreen);  
            }

            spriteBatch.End();

            if (TransitionPosition > 0)
            {
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }
        }

        private void DrawCrowd(GameTime gameTime)
        {
            foreach (AvatarDude Crowd_Dude in ScreenManager.CrowdDudes)
            {
                Crowd_Dude.Draw(gameTime, false);
            }
        }

        /// <summary>
        /// All coins share one model. Each coin is scaled by coinScale, turned by its own Y
        /// rotation and moved to its position, after the bone transform.
        /// </summary>
        private void DrawCoins()
        {

            foreach (CoinStats coin in ScreenManager.Coins)
            {
                Matrix[] transforms = new Matrix[ScreenManager.Coin.Bones.Count];
                ScreenManager.Coin.CopyAbsoluteBoneTransformsTo(transforms);
                foreach (ModelMesh mesh in ScreenManager.Coin.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.EnableDefaultLighting();
                        effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(coinScale) * Matrix.CreateRotationY(coin.Rotation.Y) * Matrix.CreateTranslation(coin.Position);
                        effect.View = ScreenManager.View;
                        effect.Projection = ScreenManager.Projection;
                    }
                    mesh.Draw();
                }
            }
        }

        /// <summary>
        /// Translation is applied before scale here, so scale also shrinks the position; DrawAI
        /// adjusts its positions to allow for this.
        /// </summary>
        private void DrawModel(Matrix[] transforms, Model model, Vector3 rotation, Vector3 position, float scale)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(rotation.Y) * Matrix.CreateRotationX(rotation.X) * Matrix.CreateRotationZ(rotation.Z) * Matrix.CreateTranslation(position) * Matrix.CreateScale(scale);
                    effect.View = ScreenManager.View;
                    effect.Projection = ScreenManager.Projection;
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Uses the object's own scale, X/Y/Z rotation and position, copying its bone transforms on
        /// every call.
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
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(theObject.Scale) * Matrix.CreateRotationX(theObject.Rotation.X) * Matrix.CreateRotationY(theObject.Rotation.Y) * Matrix.CreateRotationZ(theObject.Rotation.Z) * Matrix.CreateTranslation(theObject.Position);
                    effect.View = ScreenManager.View;
                    effect.Projection = ScreenManager.Projection;
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Same as the Object3D overload above, but draws at newPosition instead of the object's
        /// position.
        /// </summary>
        private void DrawModel(Object3D theObject, Vector3 newPosition)
        {
            Matrix[] transforms = new Matrix[theObject.Model.Bones.Count];
            theObject.Model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(theObject.Scale) * Matrix.CreateRotationX(theObject.Rotation.X) * Matrix.CreateRotationY(theObject.Rotation.Y) * Matrix.CreateRotationZ(theObject.Rotation.Z) * Matrix.CreateTranslation(newPosition);
                    effect.View = ScreenManager.View;
                    effect.Projection = ScreenManager.Projection;
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Takes bone transforms the caller has already computed, and uses only a Y rotation, for
        /// objects drawn many times.
        /// </summary>
        private void DrawModel(Object3D theObject, Vector3 newPosition, float yRotation, ref Matrix[] transforms)
        {
            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(theObject.Scale) * Matrix.CreateRotationY(yRotation) * Matrix.CreateTranslation(newPosition);
                    effect.View = ScreenManager.View;
                    effect.Projection = ScreenManager.Projection;
                }
                mesh.Draw();
            }
        }

        #region Utilities


        /// <summary>
        /// Returns an index into ScreenManager.Coins; the caller checks that the list is not empty.
        /// Half the time it picks a random coin, and otherwise it picks the nearest. For example,
        /// with coins at distances 4, 2 and 7, the nearest choice returns 1. Coins 10000 or more
        /// away are never chosen as nearest, and the result then defaults to 0.
        /// </summary>
        private int NextCoin(Vector3 position)
        {
            float shortestDistance = 10000f;
            int shortestIndex = 0;
            //about 50% will go toward closest coin - rest random
            if (random.NextDouble() > closestCoinProb)
            {
                shortestIndex = random.Next(ScreenManager.Coins.Count);
            }
            else
            {
                for (int i = 0; i < ScreenManager.Coins.Count; i++)
                {
                    if (Vector3.Distance(position, ScreenManager.Coins[i].Position) < shortestDistance)
                    {
                        shortestDistance = Vector3.Distance(position, ScreenManager.Coins[i].Position);
                        shortestIndex = i;
                    }
                }
            }
            return shortestIndex;
        }
        #region LoadAssets
        public void LoadAssets()
        {
            #region Localised Lists
            // A new coin list replaces any coins left from before.
            ScreenManager.Coins = new List<CoinStats>();
            #endregion

            for (int i = 0; i < DISPLAYEDCOINS; i++)
            {
                AddNewCoin();
            }
            //Calculate scorecard positions
            int x, y;
            x = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.X;
            y = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Y;

            // With a card height h, the slots sit at y, y+h, y+2h and y+3h, all at the title-safe
            // left edge.
            scorePositions = new Vector2[4];
            scorePositions[0] = new Vector2(x, y);
            scorePositions[1] = new Vector2(x, y + ScoreCard.SCOREIMAGEHEIGHT);
            scorePositions[2] = new Vector2(x, y + (2*ScoreCard.SCOREIMAGEHEIGHT));
            scorePositions[3] = new Vector2(x, y + (3*ScoreCard.SCOREIMAGEHEIGHT));

            #region Cameras
            aspectRatio = ScreenManager.GraphicsDevice.Viewport.AspectRatio;
            SetCamera();
            #endregion
        }
        /// <summary>
        /// Looks down from above and behind the play area, with a 45-degree field of view and a
        /// near plane of 1 and far plane of 10000, using the aspect ratio stored by LoadAssets.
        /// </summary>
        private void SetCamera()
        {
            mainCamera = new Camera3D();
            mainCamera.Name = "Main Camera";
            mainCamera.Target = new Vector3(0f, 0f, 4.5f);
            mainCamera.Position = new Vector3(0f, 15f, 25.0f);

            currentCamera = mainCamera;
            targetCamera = mainCamera;
            ScreenManager.View = Matrix.CreateLookAt(currentCamera.Position, currentCamera.Target, currentCamera.Up);
            ScreenManager.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45f), aspectRatio, 1f, 10000f);
        }
        #endregion

        /// <summary>
        /// Coins sit at a fixed height on whole-number X and Z, so two coins can land on the same
        /// spot.
        /// </summary>
        private void AddNewCoin()
        {
            CoinStats newCoin = new CoinStats();
            newCoin.Position = RandomVector3();
            newCoin.Rotation = RandomRotation();
            ScreenManager.Coins.Add(newCoin);
        }
        /// <summary>
        /// The first three AI avatars get number models 1, 2 and 3; any further AI falls back to
        /// model 1.
        /// </summary>
        private void DrawAI(GameTime gameTime)
        {
            int position = 0;
            foreach (AvatarDude AI in aiPlayers)
            {
                AI.Draw(gameTime, false);

                //Avatar number
                Model avatarNo;
                switch (position)
                {
                    case 0: avatarNo = ScreenManager.Numbers[1]; break;
                    case 1: avatarNo = ScreenManager.Numbers[2]; break;
                    case 2: avatarNo = ScreenManager.Numbers[3]; break;
                    default: avatarNo = ScreenManager.Numbers[1]; break;
                }

                Matrix[] transforms = new Matrix[avatarNo.Bones.Count];
                avatarNo.CopyAbsoluteBoneTransformsTo(transforms);

                float scale = 0.1f;
                Vector3 numberPosition = new Vector3();

                numberPosition = AI.Position;
                // Raises the number to the top of the avatar's head, using the description height
                // times the avatar scale.
                numberPosition.Y += AI.Description.Height * AI.Scale;

                float numberRadius = avatarNo.Meshes[0].BoundingSphere.Radius;

                // DrawModel multiplies the translation by the scale, so the position is divided by
                // it first. For example, with AI.Scale 1 and scale 0.1, X becomes X*10 and ends up
                // back at X. Y ends at y*AI.Scale + y*radius*0.1, which adds a small extra lift.
                numberPosition.X = numberPosition.X * (AI.Scale / scale);
                numberPosition.Y = numberPosition.Y * ((AI.Scale / scale) + numberRadius);
                numberPosition.Z = numberPosition.Z * (AI.Scale / scale);

                DrawModel(transforms, avatarNo, Vector3.Zero, numberPosition, scale);

                position++;
            }
        }

        /// <summary>
        /// Uses an exact, case-sensitive comparison.
        /// </summary>
        private bool IsTakingPart(string tag)
        {
            foreach (string player in gamerTags)
            {
                if (tag == player)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Centres the message box over the measured text and raises it by 20% of its height. It
        /// then draws each character in turn: the markers #, *, $, ~ and £ become button icons that
        /// advance by their own width, and any other character is drawn in red.
        /// </summary>
        private void DrawText(string text, Vector2 position, ref SpriteBatch spriteBatch, ref SpriteFont font)
        {
            string[] textArray = new string[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                textArray[i] = text.Substring(i, 1);
            }
            Vector2 pos = position;
            // For example, text 100 wide and a box 200 wide move the box 50 to the left, so both
            // share the same centre.
            pos.X += ((font.MeasureString(text).X - ScreenManager.MessageBox.Width) / 2);
            spriteBatch.Draw(ScreenManager.MessageBox, pos - new Vector2(0, (ScreenManager.MessageBox.Height * 0.2f)), Color.White);

            foreach (string character in textArray)
            {

                switch (character)
                {
                    case "#":
                        spriteBatch.Draw(ScreenManager.SmallA, position + new Vector2(0, (ScreenManager.SmallA.Height * 0.5f)), Color.White);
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
                        spriteBatch.DrawString(font, character, position, Color.Red);
                        position.X += font.MeasureString(character).X;
                        break;
                }
            }
        }
        private Vector3 RandomVector3()
        {
            // Random.Next gives whole numbers, and Y is fixed, so every coin rests at the same
            // height.
            return new Vector3((float)random.Next(minX, maxX), 0.48031944f, (float)random.Next(minZ, maxZ));
        }
        private Vector3 RandomRotation()
        {
            return new Vector3(0, random.Next(minRot, maxRot), 0);
        }
        /// <summary>
        /// Adds coinValue and plays the coin cue for each coin the player's sphere touches,
        /// removing that coin. A distance check under 1 avoids building a sphere for coins that are
        /// far away.
        /// </summary>
        private void CheckCollisions(ref AvatarDude player)
        {
            for (int i = 0; i < ScreenManager.Coins.Count; i++)
            {
                if (Vector3.Distance(player.Position, ScreenManager.Coins[i].Position) < 1f)
                {
                    BoundingSphere coinSphere =
                        new BoundingSphere(ScreenManager.Coins[i].Position, ScreenManager.Coin.Meshes[0].BoundingSphere.Radius * coinScale);
                    if (player.PlayerSphere.Intersects(coinSphere))
                    {
                        player.Cash += coinValue;
                        ScreenManager.SoundBank.PlayCue("coin");
                        ScreenManager.Coins.RemoveAt(i);
                        // Stepping i back after RemoveAt makes the coin that moved into slot i get
                        // checked too. For example, removing coin 2 of 5 means the old coin 3 is
                        // tested next at index 2.
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Positions the first five crowd members at fixed spots and gives them celebration or wave
        /// animations. Any further members go to the origin and keep their current animation type.
        /// Every member gets the shared rotation and a zero heading.
        /// </summary>
        private void InitCrowd()
        {
            for (int i = 0; i < ScreenManager.CrowdDudes.Count; i++)
            {
                switch (i)
                {
                    case 0: ScreenManager.CrowdDudes[i].Position = new Vector3(7.5385327f, 0f, 13.495394f); break;
                    case 1: ScreenManager.CrowdDudes[i].Position = new Vector3(-7.5299983f, 0f, 13.480492f); break;
                    case 2: ScreenManager.CrowdDudes[i].Position = new Vector3(-6.4098516f, 0f, 13.895287f); break;
                    case 3: ScreenManager.CrowdDudes[i].Position = new Vector3(5.8013f, 0f, 14.1414795f); break;
                    case 4: ScreenManager.CrowdDudes[i].Position = new Vector3(6.856092f, 0f, 14.320809f); break;
                    default: ScreenManager.CrowdDudes[i].Position = Vector3.Zero; break; 
                }
                ScreenManager.CrowdDudes[i].Rotation = avatarRotation;
                ScreenManager.CrowdDudes[i]._2DHeading = new Vector2(0, 0);
                switch (i)
                {
                    case 0: ScreenManager.CrowdDudes[i].CurrentType = AnimationType.Celebrate1; break;
                    case 1: ScreenManager.CrowdDudes[i].CurrentType = AnimationType.Celebrate2; break;
                    case 2: ScreenManager.CrowdDudes[i].CurrentType = AnimationType.Celebrate3; break;
                    case 3: ScreenManager.CrowdDudes[i].CurrentType = AnimationType.Wave; break;
                    case 4: ScreenManager.CrowdDudes[i].CurrentType = AnimationType.Wave; break;
                }
            }
        }
        #endregion
    }
}
