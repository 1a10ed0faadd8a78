/*
 * Runs the end-of-game podium ceremony. On its first update it ranks every participating human and
 * AI avatar by cash minus debt minus junk bonds, records one placing per player in
 * ScreenManager.PlayerScores, and seats the avatars on four pedestals, humans first and then AI in
 * list order. After a two-second wait it plays a drum roll, a fanfare and applause in sequence.
 * Meanwhile each pedestal rises a fixed step per frame toward a height set by its avatar's place,
 * carrying the avatar with it, and the avatar then celebrates if first or commiserates otherwise.
 * The ticker tape starts when the drum roll ends, 3D digit scores appear above the avatars once
 * the fanfare ends, and pressing A while the ticker tape runs loads the menu. Update and Draw
 * share the placings, flags and cues; UnloadContent stops and disposes the cues and may restart
 * the theme music.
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
    /// Driven by the screen manager through LoadContent, Update, HandleInput, Draw and
    /// UnloadContent. The gamertag list given to the constructor must match what the signed-in
    /// gamers report, because every per-player loop filters by exact match against it.
    /// </summary>
    class WinScreenRare : GameScreen
    {
        /// <summary>
        /// Height added to a rising pedestal and its avatar on each active Update. It is not scaled
        /// by elapsed time, so the rise speed follows the frame rate. Starting from -2.5133057, the
        /// winner's pedestal takes 452 steps to pass its target of 2, and it turns 4.52 radians
        /// about Y on the way.
        /// </summary>
        const float PEDESTALMOVE = 0.01f;
        /// <summary>
        /// Seconds of active time before the drum roll and the pedestal rise begin.
        /// </summary>
        const float WAITTIME = 2f;
        /// <summary>
        /// Seconds of drawn time after the ticker tape starts before the continue prompt appears.
        /// </summary>
        const float PRESSADELAY = 5f;
        ContentManager content;

        private SpriteFont calibri70;
        private SpriteFont calibri60;
        private SpriteFont calibri50;
        private SpriteFont calibri28;
        private SpriteFont calibri24;
        private SpriteFont calibri22;
        private SpriteFont calibri10;

        /// <summary>
        /// Viewport aspect ratio captured in LoadAssets; it is used by every projection here and
        /// passed to each avatar's Update.
        /// </summary>
        private float aspectRatio;

        private Texture2D aTex;
        private Texture2D bTex;
        private Texture2D xTex;
        private Texture2D yTex;

        /// <summary>
        /// Picks one of three celebrate or commiserate gestures when a pedestal stops.
        /// </summary>
        Random random = new Random();
        List<Model> particleModels = new List<Model>();
        Particles3D particles = new Particles3D();
        Camera3D currentCamera = new Camera3D();
        Camera3D targetCamera = new Camera3D();
        Camera3D mainCamera = new Camera3D();
        private Vector3 cameraDirection = Vector3.Zero;
        private Vector3 cameraRotation = Vector3.Zero;
        private RuleOfThirds thirds;

        /// <summary>
        /// Every ranked player in sorted order, with CurrentPlace filled in. It is rebuilt once on
        /// the first Update and then read by GetPosition.
        /// </summary>
        List<PlayerScore> playerScores = new List<PlayerScore>();
        /// <summary>
        /// Gamertags of the humans in this game. Only signed-in gamers whose tag appears here are
        /// ranked, moved, drawn or read for input.
        /// </summary>
        List<string> gamerTags = new List<string>();
        /// <summary>
        /// Advances only while IsRunning. Update sets IsRunning once the drum roll ends, and it
        /// also gates leaving the screen.
        /// </summary>
        AnimatedModels tickerTape = new AnimatedModels(400);
        /// <summary>
        /// AI avatars supplied by the caller; they are ranked with the humans and given pedestal
        /// slots after them.
        /// </summary>
        List<AvatarDude> aiPlayers = new List<AvatarDude>();

        /// <summary>
        /// Becomes true during the first active Update, after every avatar has been put on its
        /// starting spot. After that, the pedestal rise alone moves the avatars.
        /// </summary>
        bool positionsSet = false;
        /// <summary>
        /// Guards the one-time ranking, so placings are added to ScreenManager.PlayerScores once
        /// per showing of this screen.
        /// </summary>
        bool placingDone = false;
        /// <summary>
        /// Active seconds since updating began, compared against WAITTIME; it stops counting while
        /// the screen is inactive.
        /// </summary>
        float elapsedWaitTime = 0f;
        /// <summary>
        /// Accumulated in Draw, and only while the ticker tape runs.
        /// </summary>
        float elapsedPressADelay = 0f;
        Vector3 scorePos = Vector3.Zero;
        /// <summary>
        /// Target pedestal heights indexed by zero-based place, filled in the constructor.
        /// </summary>
        float[] finalY = new float[4];
        /// <summary>
        /// The three cues are taken from the sound bank in LoadContent, played one after another in
        /// Update, and disposed in UnloadContent.
        /// </summary>
        Cue drumRoll;
        Cue fanfare;
        Cue applause;
        SpriteBatch spriteBatch;
        /// <summary>
        /// When this is false, Update pauses the cues and skips all timing, movement and animation.
        /// </summary>
        private bool IsActive
        {
            get { return base.IsActive; }
        }
        /// <summary>
        /// Both lists are kept by reference, so later changes the caller makes to them are seen
        /// here.
        /// </summary>
        public WinScreenRare(List<AvatarDude> aiPlayers, List<string> gamerTags)
        {
            this.aiPlayers = aiPlayers;
            this.gamerTags = gamerTags;
            // Heights step down by 1.5 from 2, giving 2, 0.5, -1 and -2.5 for first through fourth
            // place.
            float y = 2f;
            //pedestal finals
            for (int i = 0; i < 4; i++)
            {
                finalY[i] = y;
                y -= 1.5f;
            }
            TransitionOnTime = TimeSpan.FromSeconds(3);
            TransitionOffTime = TimeSpan.FromSeconds(1.25);
        }
        public override void LoadContent()
        {
            spriteBatch = ScreenManager.SpriteBatch;

            // The screen uses its own content manager so UnloadContent can release just these
            // assets.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services,
                    "Content");
            thirds = new RuleOfThirds(ScreenManager.GraphicsDevice);
            calibri70 = content.Load<SpriteFont>("Assets\\fonts\\calibri70");
            calibri60 = content.Load<SpriteFont>("Assets\\fonts\\calibri60");
            calibri50 = content.Load<SpriteFont>("Assets\\fonts\\calibri50");
            calibri28 = content.Load<SpriteFont>("Assets\\fonts\\calibri28");
            calibri24 = content.Load<SpriteFont>("Assets\\fonts\\calibri24");
            calibri22 = content.Load<SpriteFont>("Assets\\fonts\\calibri22");
            calibri10 = content.Load<SpriteFont>("Assets\\fonts\\calibri10");

            // LoadAssets loads textures through content, so it must run after the manager exists.
            LoadAssets();
            tickerTape.LoadContent(content);
            // Cues are fetched without playing and stay prepared until Update starts them in
            // order.
            drumRoll = ScreenManager.SoundBank.GetCue("drumRoll");
            fanfare = ScreenManager.SoundBank.GetCue("fanfare");
            applause = ScreenManager.SoundBank.GetCue("applause");
            ScreenManager.SoundBank.PlayCue("winner");
            // Only a queued song with this exact asset name is paused; any other song keeps
            // playing through the ceremony.
            if (MediaPlayer.Queue.ActiveSong != null)
            {
                if (MediaPlayer.Queue.ActiveSong.Name == "Assets\\Audio\\Wavs\\Corncob")
                {
                    MediaPlayer.Pause();
                }
            }
            // Resets the game clock after loading so the load time does not arrive as one large
            // elapsed step in the first Update and skip the wait.
            ScreenManager.Game.ResetElapsedTime();
        }
        public override void UnloadContent()
        {
            // Cues still playing are stopped at once so no ceremony sound outlives the screen.
            if (applause.IsPlaying)
            {
                applause.Stop(AudioStopOptions.Immediate);
            }
            if (drumRoll.IsPlaying)
            {
                drumRoll.Stop(AudioStopOptions.Immediate);
            }
            if (fanfare.IsPlaying)
            {
                fanfare.Stop(AudioStopOptions.Immediate);
            }
            drumRoll.Dispose();
            fanfare.Dispose();
            applause.Dispose();
            // The theme music restarts when nothing is queued or when the queued song is this
            // particular track; otherwise the current song is left playing.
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
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                    bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            #region get the places, add places to winlossdisplay data
            // Ranking runs on the first Update call, before the activity check, so it happens even
            // if another screen has focus.
            if (!placingDone)
            {
                playerScores = new List<PlayerScore>();
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (IsTakingPart(gamer.Gamertag))
                    {
                        AvatarDude dude = gamer.Tag as AvatarDude;
                        // Score is net worth: cash minus debt minus junk bonds. Draw recomputes
                        // the same expression for display. Each participating gamer's Tag must
                        // hold an AvatarDude.
                        playerScores.Add(new PlayerScore(dude.GamerTag, PlayerScore.PlayerTypes.Player, dude.Cash - dude.Debt - dude.JunkBonds));
                    }
                }

                // AI players are ranked alongside the humans with the same net-worth formula.
                for (int i = 0; i < aiPlayers.Count; i++)
                {
                    AvatarDude dude = aiPlayers[i];
                    playerScores.Add(new PlayerScore(aiPlayers[i].GamerTag, PlayerScore.PlayerTypes.AI, aiPlayers[i].Cash - aiPlayers[i].Debt - aiPlayers[i].JunkBonds));
                }

                // Uses PlayerScore's own ordering; the loop below gives the first entry in this
                // order place 1.
                playerScores.Sort();
                int currentPlace = 0;
                // The int.MinValue start makes the first score open place 1. Places are dense: a
                // new place starts only when the score changes, so sorted scores 900, 900, 400,
                // 100 get places 1, 1, 2, 3.
                int equalScore = int.MinValue;
                foreach (PlayerScore ps in playerScores)
                {
                    if (ps.Score != equalScore)
                    {
                        equalScore = ps.Score;
                        currentPlace++;
                    }
                    // A fresh copy carries the single placing tally added to the running totals;
                    // the sorted entry itself only gets CurrentPlace.
                    PlayerScore scoreline = new PlayerScore(ps.Player, ps.PlayerType, ps.Score);
                    // Only places 1 to 4 add a tally. A fifth or later place is recorded with
                    // CurrentPlace but no placing count.
                    switch (currentPlace)
                    {
                        case 1:
                            scoreline.FirstPlaces = 1;
                            break;
                        case 2:
                            scoreline.SecondPlaces = 1;
                            break;
                        case 3:
                            scoreline.ThirdPlaces = 1;
                            break;
                        case 4:
                            scoreline.FourthPlaces = 1;
                            break;
                    }
                    scoreline.CurrentPlace = currentPlace;
                    // Written back onto the sorted entry so GetPosition can find it by gamertag.
                    ps.CurrentPlace = currentPlace;
                    ScreenManager.PlayerScores.AddScore(scoreline);
                }
                placingDone = true;


            }
            #endregion
            // While inactive, playing cues pause and nothing below runs, so the timers, pedestals
            // and animations freeze in place until the screen is active again.
            if (!IsActive)
            {
                if (drumRoll.IsPlaying)
                {
                    drumRoll.Pause();
                }
                if (fanfare.IsPlaying)
                {
                    fanfare.Pause();
                }
                if (applause.IsPlaying)
                {
                    applause.Pause();
                }
            }
            else
            {
                if (drumRoll.IsPaused)
                {
                    drumRoll.Resume();
                }
                if (fanfare.IsPaused)
                {
                    fanfare.Resume();
                }
                if (applause.IsPaused)
                {
                    applause.Resume();
                }
                // A cue reports stopped only after it has played and ended, so the ticker tape
                // starts when the drum roll finishes.
                if (drumRoll.IsStopped && !tickerTape.IsRunning)
                {
                    tickerTape.IsRunning = true;
                }

                tickerTape.Update(gameTime);
                // Counted only on active frames.
                elapsedWaitTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (elapsedWaitTime >= WAITTIME)
                {
                    // IsPrepared holds only until a cue first plays, so each cue starts once: the
                    // drum roll after WAITTIME, the fanfare once the drum roll has stopped, and
                    // the applause once both have stopped.
                    if (drumRoll.IsPrepared)
                    {
                        drumRoll.Play();
                    }
                    if (drumRoll.IsStopped && fanfare.IsPrepared)
                    {
                        fanfare.Play();
                    }
                    if (drumRoll.IsStopped && fanfare.IsStopped && applause.IsPrepared)
                    {
                        applause.Play();
                    }
                }
                // Slot index. Humans take slots 0 upward in signed-in order, and UpdateAI
                // continues the numbering. The slot picks which pedestal carries the avatar; the
                // avatar's place picks how high that pedestal goes.
                int currentPlayer = 0;
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (IsTakingPart(gamer.Gamertag))
                    {
                        AvatarDude guy = gamer.Tag as AvatarDude;
                        // Puts the avatar on its slot's starting spot; this runs only during the
                        // first active Update.
                        if (!positionsSet)
                        {
                            guy.CurrentType = AnimationType.Idle1;
                            guy.Position = GetPedestal(currentPlayer);
                            guy.UpdateAvatarMovement(gameTime, new Vector2(0, -0.51f));
                            if (currentPlayer >= 3)
                            {
                                positionsSet = true;
                            }
                        }

                        if (elapsedWaitTime >= WAITTIME)
                        {
                            // While the slot's pedestal is still below its target, the avatar is
                            // lifted by the same step. Both start rising together, so the avatar
                            // stays on top.
                            if (MovePedestal(currentPlayer, guy.GamerTag))
                            {
                                guy.Position.Y += PEDESTALMOVE;
                            }
                            else
                            {
                                // A gesture is chosen only while the current animation type is
                                // ordered at or before Run in AnimationType.
                                if (guy.CurrentType <= AnimationType.Run)
                                {
                                    // Zero-based place 0 is first, including anyone tied for
                                    // first, and celebrates; everyone else commiserates.
                                    // random.Next(3) returns 0 to 2, so each of the three variants
                                    // is equally likely.
                                    if (GetPosition(guy.GamerTag) > 0)
                                    {
                                        int commiserate = random.Next(3);
                                        switch (commiserate)
                                        {
                                            case 0:
                                                guy.CurrentType = AnimationType.Commiserate1;
                                                break;
                                            case 1:
                                                guy.CurrentType = AnimationType.Commiserate2;
                                                break;
                                            case 2:
                                                guy.CurrentType = AnimationType.Commiserate3;
                                                break;
                                            default:
                                                guy.CurrentType = AnimationType.Commiserate1;
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        int celebrate = random.Next(3);
                                        switch (celebrate)
                                        {
                                            case 0:
                                                guy.CurrentType = AnimationType.Celebrate1;
                                                break;
                                            case 1:
                                                guy.CurrentType = AnimationType.Celebrate2;
                                                break;
                                            case 2:
                                                guy.CurrentType = AnimationType.Celebrate3;
                                                break;
                                            default:
                                                guy.CurrentType = AnimationType.Celebrate1;
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                        // Runs every active frame with zero movement input, after the one-time
                        // placement nudge above.
                        guy.UpdateAvatarMovement(gameTime, new Vector2(0, 0));
                        guy.Update(gameTime, currentCamera, aspectRatio, true);
                        // Draw and HandlePlayerInput read the avatar back from this Tag.
                        gamer.Tag = guy;
                        currentPlayer++;
                    }
                }
                // currentPlayer is passed by value, so the AI slots continue after the humans
                // while the count here still holds humans only.
                UpdateAI(gameTime, currentPlayer);
                // With fewer than three participating humans, no human reached slot 3; this closes
                // placement after the first active frame in that case too.
                if (currentPlayer < 3)
                {
                    currentPlayer = 3;
                    positionsSet = true;
                }
            }
        }
        /// <summary>
        /// Raises the slot's pedestal by one step and turns it about Y by the same amount while its
        /// height is below finalY for the gamertag's place. It returns true when it moved, so the
        /// caller lifts the avatar too. Example: from -2.5133057, a third-place pedestal with
        /// target -1 moves on 152 calls, reaching -0.9933, and then returns false. A slot outside 0
        /// to 3 never moves.
        /// </summary>
        private bool MovePedestal(int currentPlayer, string gamerTag)
        {
            switch (currentPlayer)
            {
                case 0:
                    if (ScreenManager.Pedestal1.Position.Y < finalY[GetPosition(gamerTag)])
                    {
                        ScreenManager.Pedestal1.Position.Y += PEDESTALMOVE;
                        ScreenManager.Pedestal1.Rotation.Y += PEDESTALMOVE;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case 1:
                    if (ScreenManager.Pedestal2.Position.Y < finalY[GetPosition(gamerTag)])
                    {
                        ScreenManager.Pedestal2.Position.Y += PEDESTALMOVE;
                        ScreenManager.Pedestal2.Rotation.Y += PEDESTALMOVE;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case 2:
                    if (ScreenManager.Pedestal3.Position.Y < finalY[GetPosition(gamerTag)])
                    {
                        ScreenManager.Pedestal3.Position.Y += PEDESTALMOVE;
                        ScreenManager.Pedestal3.Rotation.Y += PEDESTALMOVE;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case 3:
                    if (ScreenManager.Pedestal4.Position.Y < finalY[GetPosition(gamerTag)])
                    {
                        ScreenManager.Pedestal4.Position.Y += PEDESTALMOVE;
                        ScreenManager.Pedestal4.Rotation.Y += PEDESTALMOVE;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                default:
                    return false;
            }
        }
        /// <summary>
        /// Returns the zero-based place from the CurrentPlace set during ranking, so tied players
        /// share an index. A tag that is not found yields 3, the lowest pedestal height. The result
        /// indexes finalY.
        /// </summary>
        private int GetPosition(string gamerTag)
        {
            for (int i = 0; i < playerScores.Count; i++)
            {
                if (playerScores[i].Player == gamerTag)
                {
                    return playerScores[i].CurrentPlace - 1;
                }
            }
            return 3;
        }
        /// <summary>
        /// Joins every player name in list order, with no separator.
        /// </summary>
        private string GetScoreKey(List<PlayerScore> scores)
        {
            string scoreKey = "";

            foreach (PlayerScore score in scores)
            {
                scoreKey += score.Player;
            }

            return scoreKey;
        }

        #region AI
        /// <summary>
        /// Mirrors the human loop for the AI avatars, with slots continuing from currentPlayer.
        /// With no AI players there is nothing left to place, so placement is closed here.
        /// </summary>
        private void UpdateAI(GameTime gameTime, int currentPlayer)
        {
            if (aiPlayers.Count == 0)
            {
                positionsSet = true;
            }

            for (int i = 0; i < aiPlayers.Count; i++)
            {
                AvatarDude dude = aiPlayers[i];
                // First-frame placement, as for humans; the AI that reaches slot 3 closes
                // placement.
                if (!positionsSet)
                {
                    aiPlayers[i].CurrentType = AnimationType.Idle1;
                    aiPlayers[i].Position = GetPedestal(currentPlayer);
                    aiPlayers[i].UpdateAvatarMovement(gameTime, new Vector2(0, -0.51f));
                    if (currentPlayer >= 3)
                    {
                        positionsSet = true;
                    }
                }

                if (elapsedWaitTime >= WAITTIME)
                {
                    if (MovePedestal(currentPlayer, aiPlayers[i].GamerTag))
                    {
                        aiPlayers[i].Position.Y += PEDESTALMOVE;
                    }
                    else
                    {
                        if (aiPlayers[i].CurrentType <= AnimationType.Run)
                        {
                            if (GetPosition(aiPlayers[i].GamerTag) > 0)
                            {
                                int commiserate = random.Next(3);
                                switch (commiserate)
                                {
                                    case 0:
                                        aiPlayers[i].CurrentType = AnimationType.Commiserate1;
                                        break;
                                    case 1:
                                        aiPlayers[i].CurrentType = AnimationType.Commiserate2;
                                        break;
                                    case 2:
                                        aiPlayers[i].CurrentType = AnimationType.Commiserate3;
                                        break;
                                    default:
                                        aiPlayers[i].CurrentType = AnimationType.Commiserate1;
                                        break;
                                }

                            }
                            else
                            {
                                int celebrate = random.Next(3);
                                switch (celebrate)
                                {
                                    case 0:
                                        aiPlayers[i].CurrentType = AnimationType.Celebrate1;
                                        break;
                                    case 1:
                                        aiPlayers[i].CurrentType = AnimationType.Celebrate2;
                                        break;
                                    case 2:
                                        aiPlayers[i].CurrentType = AnimationType.Celebrate3;
                                        break;
                                    default:
                                        aiPlayers[i].CurrentType = AnimationType.Celebrate1;
                                        break;
                                }
                            }
                            // Unlike the human loop, the AI path also clears EndOfAnimation after
                            // choosing a gesture.
                            aiPlayers[i].EndOfAnimation = false;
                        }
                    }
                }
                aiPlayers[i].UpdateAvatarMovement(gameTime, new Vector2(0, 0));
                aiPlayers[i].Update(gameTime, currentCamera, aspectRatio, false);
                aiPlayers[i] = dude;
                currentPlayer++;
            }
        }
        #endregion

        /// <summary>
        /// Throws on null input. Participating gamers get pause and continue handling. The loop
        /// below also lets any of the InputState.MAXINPUTS controller slots continue, including
        /// pads that belong to no participant.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (IsTakingPart(gamer.Gamertag))
                {
                    HandlePlayerInput(input, gamer.PlayerIndex, gamer, gameTime);
                }
            }

            PlayerIndex playerIndex;

            // bye bye screen
            for (int i = 0; i < InputState.MAXINPUTS; i++)
            {
                // Continuing works only once the ticker tape runs, that is, after the drum roll
                // ends; it hands the background and menu screens to LoadingScreen.
                if (input.IsNewButtonPress(Buttons.A, (PlayerIndex)i, out playerIndex))
                {
                    if (tickerTape.IsRunning)
                    {
                        LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new MenuScreen());
                    }
                }
            }
        }
        /// <summary>
        /// Returns false when the player paused or has no avatar on the Tag, and true otherwise;
        /// HandleInput ignores the result.
        /// </summary>
        private bool HandlePlayerInput(InputState input, PlayerIndex playerIndex, SignedInGamer gamer, GameTime gameTime)
        {

            // Look up inputs for the active player profile.
            KeyboardState keyboardState = input.CurrentKeyboardStates[(int)playerIndex];
            PlayerIndex tempIndex;

            GamePadState gamePadState = input.CurrentGamePadStates[(int)playerIndex];

            // The game pauses either if the user presses the pause button, or if
            // they unplug the active gamepad. This requires us to keep track of
            // whether a gamepad was ever plugged in, because we don't want to pause
            // on PC if they are playing with a keyboard and have no gamepad at all!
            bool gamePadDisconnected = !gamePadState.IsConnected &&
                                       input.GamePadWasConnected[(int)playerIndex];

            // The pause menu opens for this player on a pause press or when a gamepad that was
            // connected has been unplugged, and no further input is read this frame.
            if (input.IsPauseGame(playerIndex) || gamePadDisconnected)
            {
                ScreenManager.AddScreen(new PauseMenuScreen(), playerIndex);
                return false;
            }

            AvatarDude player = gamer.Tag as AvatarDude;
            if (player == null)
            {
                return false;
            }

            Vector2 delta = input.CurrentGamePadStates[(int)playerIndex].ThumbSticks.Left;

            scorePos.X += delta.X;
            scorePos.Y += delta.Y;

            input.IsNewButtonPress(Buttons.DPadUp, playerIndex, out tempIndex);
            input.IsNewButtonPress(Buttons.DPadDown, playerIndex, out tempIndex);
            input.IsNewButtonPress(Buttons.DPadLeft, playerIndex, out tempIndex);
            input.IsNewButtonPress(Buttons.DPadRight, playerIndex, out tempIndex);

            // Same continue rule as in HandleInput, checked for this player's own pad.
            if (input.IsNewButtonPress(Buttons.A, playerIndex, out tempIndex))
            {
                if (tickerTape.IsRunning)
                {
                    LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new MenuScreen());
                }
            }
            return true;

        }
        private void ReadPlayerInputs(AvatarDude player, PlayerIndex playerIndex)
        {
            GamePadState gamepad = GamePad.GetState(playerIndex);
            KeyboardState keyboard = Keyboard.GetState(playerIndex);

        }

        /// <summary>
        /// Draws the shared city scenery from ScreenManager, then the pedestals, the ticker tape,
        /// and the avatars with their score digits, followed by the continue prompt and the
        /// transition fade.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, Color.CornflowerBlue, 0, 0);

            #region draw world
            DrawModel(ScreenManager.Background);
            DrawModel(ScreenManager.CentralBank);

            //pedestals
            DrawModel(ScreenManager.Pedestal1);
            DrawModel(ScreenManager.Pedestal2);
            DrawModel(ScreenManager.Pedestal3);
            DrawModel(ScreenManager.Pedestal4);
            // The ticker tape uses the screen manager's view and projection, while every model
            // here uses currentCamera.
            tickerTape.Draw(gameTime, ScreenManager.View, ScreenManager.Projection);

            float yRotation = 0;
            // Each Building1 copy is turned 90 degrees further than the one before: four positions
            // give 0, 90, 180 and 270 degrees added to the model's own rotation.
            foreach (Vector3 building in ScreenManager.Building1Positions)
            {
                DrawModel(ScreenManager.Building1, building, ScreenManager.Building1.Rotation.Y + yRotation, ref ScreenManager.Building1Transforms);
                yRotation += MathHelper.ToRadians(90);
            }
            yRotation = 0;
            foreach (Vector3 building in ScreenManager.Building2Positions)
            {
                DrawModel(ScreenManager.Building2, building, ScreenManager.Building2.Rotation.Y + yRotation, ref ScreenManager.Building2Transforms);
            }
            yRotation = 0;
            foreach (Vector3 building in ScreenManager.Building3Positions)
            {
                DrawModel(ScreenManager.Building3, building, ScreenManager.Building3.Rotation.Y + yRotation, ref ScreenManager.Building3Transforms);
            }

            DrawModel(ScreenManager.TJunction);
            DrawModel(ScreenManager.TopTJunction);


            // StraightRoadRotations is indexed in step with StraightRoadPositions, so it needs at
            // least as many entries.
            for (int i = 0; i < ScreenManager.StraightRoadPositions.Count; i++)
            {
                DrawModel(ScreenManager.StraightRoad,
                    ScreenManager.StraightRoadPositions[i],
                    ScreenManager.StraightRoadRotations[i], ref ScreenManager.StraightRoadTransforms);
            }
            for (int i = 0; i < ScreenManager.PavementPositions.Count; i++)
            {
                DrawModel(ScreenManager.Pavement, ScreenManager.PavementPositions[i],
                ScreenManager.Pavement.Rotation.Y, ref ScreenManager.PavementTransforms);
            }
            for (int i = 0; i < ScreenManager.RoadBlockPositions.Count; i++)
            {
                DrawModel(ScreenManager.RoadBlockPanel, ScreenManager.RoadBlockPositions[i],
                ScreenManager.RoadBlockPanel.Rotation.Y, ref ScreenManager.RoadBlockTransforms);
            }
            // RobotRotations pairs with RobotPositions by index in the same way.
            for (int i = 0; i < ScreenManager.RobotPositions.Count; i++)
            {
                DrawModel(ScreenManager.Robot, ScreenManager.RobotPositions[i],
                    ScreenManager.RobotRotations[i], ref ScreenManager.RobotTransforms);
            }
            foreach (Object3D suv in ScreenManager.Suvs)
            {
                DrawModel(suv);
            }
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (IsTakingPart(gamer.Gamertag))
                {
                    AvatarDude dude = gamer.Tag as AvatarDude;
                    dude.Draw(gameTime, true);
                    // The fanfare reports stopped only after it has played and ended, so the
                    // scores appear once it finishes.
                    if (fanfare.IsStopped)
                    {
                        DrawScore(dude.Cash - dude.Debt - dude.JunkBonds, GetScorePosition(dude));
                    }
                }
            }
            DrawAI(gameTime);

            // Non-premultiplied blending for the prompt's box, icons and text.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            string text;
            if (tickerTape.IsRunning)
            {
                // Timed here in Draw rather than in Update, so it grows with each drawn frame
                // while the ticker tape runs.
                elapsedPressADelay += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (elapsedPressADelay > PRESSADELAY)
                {
                    // DrawText draws # as the A button icon. The text is centred horizontally by
                    // its Font70 width, with its bottom on the bottom edge of the title-safe area.
                    text = "Press # to Continue";
                    DrawText(text, new Vector2(ScreenManager.ViewPort.Width / 2 - ScreenManager.Font70.MeasureString(text).X / 2, ScreenManager.ViewPort.TitleSafeArea.Y + ScreenManager.ViewPort.TitleSafeArea.Height - ScreenManager.Font70.MeasureString(text).Y), ref spriteBatch, ref ScreenManager.Font70);
                }
            }

            spriteBatch.End();
            // When fully on, TransitionAlpha is 255 and the fade amount is 0; during transitions
            // the scene darkens toward black.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            #endregion
        }
        #region draws
        /// <summary>
        /// Draws a model at a given position and Y rotation using bone transforms the caller has
        /// already computed. The world order is bone, scale, Y rotation, then translation, so the
        /// object scales and turns about its own origin before it moves.
        /// </summary>
        private void DrawModel(Object3D theObject, Vector3 newPosition, float yRotation, ref Matrix[] transforms)
        {
            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.World = transforms[mesh.ParentBone.Index]
                                       * Matrix.CreateScale(theObject.Scale)
                                       * Matrix.CreateRotationY(yRotation)
                                    * Matrix.CreateTranslation(newPosition);
                    // View comes from currentCamera, and the projection is a 45-degree field of
                    // view with near plane 1 and far plane 10000; every DrawModel overload uses
                    // the same settings.
                    effect.View = Matrix.CreateLookAt(
                                   currentCamera.Position,
                                   currentCamera.Target,
                                   currentCamera.Up);

                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(
                                         MathHelper.ToRadians(45.0f), aspectRatio,
                                         1.0f, 10000.0f);
                }

                mesh.Draw();
            }
        }
        /// <summary>
        /// Used for the score digits. Scale is applied last, after translation, so the position is
        /// scaled too: with scale 0.06, a position of (100, 50, 0) lands at (6, 3, 0).
        /// GetScorePosition divides by this scale beforehand to compensate.
        /// </summary>
        private void DrawModel(Matrix[] transforms, Model model, Vector3 rotation, Vector3 position, float scale)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.World = transforms[mesh.ParentBone.Index]
                                   * Matrix.CreateRotationY(rotation.Y)
                                    * Matrix.CreateRotationX(rotation.X)
                                    * Matrix.CreateRotationZ(rotation.Z)
                                    * Matrix.CreateTranslation(position)
                                    * Matrix.CreateScale(scale);

                    effect.View = Matrix.CreateLookAt(
                                   currentCamera.Position,
                                   currentCamera.Target,
                                   currentCamera.Up);

                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(
                                         MathHelper.ToRadians(45.0f), aspectRatio,
                                         1.0f, 10000.0f);
                }

                mesh.Draw();
            }
        }
        /// <summary>
        /// Draws an object at its own Position, Rotation.Y and Scale.
        /// </summary>
        private void DrawModel(Object3D theObject)
        {
            // Absolute bone transforms place each mesh relative to the model root; they are copied
            // into a new array on every call.
            Matrix[] transforms = new Matrix[theObject.Model.Bones.Count];
            theObject.Model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.World = transforms[mesh.ParentBone.Index]
                                    * Matrix.CreateScale(theObject.Scale)
                                       * Matrix.CreateRotationY(theObject.Rotation.Y)
                                    * Matrix.CreateTranslation(theObject.Position);
                    effect.View = Matrix.CreateLookAt(
                                   currentCamera.Position,
                                   currentCamera.Target,
                                   currentCamera.Up);

                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(
                                         MathHelper.ToRadians(45.0f), aspectRatio,
                                         1.0f, 10000.0f);
                }

                mesh.Draw();
            }
        }
        /// <summary>
        /// Uses the same pipeline as the overload above, but places the object at newPosition while
        /// keeping its own Rotation.Y.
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
                    effect.World = transforms[mesh.ParentBone.Index]
                                       * Matrix.CreateScale(theObject.Scale)
                                       * Matrix.CreateRotationY(theObject.Rotation.Y)
                                    * Matrix.CreateTranslation(newPosition);
                    effect.View = Matrix.CreateLookAt(
                                   currentCamera.Position,
                                   currentCamera.Target,
                                   currentCamera.Up);

                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(
                                         MathHelper.ToRadians(45.0f), aspectRatio,
                                         1.0f, 10000.0f);
                }

                mesh.Draw();
            }
        }
        /// <summary>
        /// Places the object at newPosition, using the given Y rotation instead of its own.
        /// </summary>
        private void DrawModel(Object3D theObject, Vector3 newPosition, float yRotation)
        {
            Matrix[] transforms = new Matrix[theObject.Model.Bones.Count];
            theObject.Model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.World = transforms[mesh.ParentBone.Index]
                                       * Matrix.CreateScale(theObject.Scale)
                                       * Matrix.CreateRotationY(yRotation)
                                    * Matrix.CreateTranslation(newPosition);
                    effect.View = Matrix.CreateLookAt(
                                   currentCamera.Position,
                                   currentCamera.Target,
                                   currentCamera.Up);

                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(
                                         MathHelper.ToRadians(45.0f), aspectRatio,
                                         1.0f, 10000.0f);
                }

                mesh.Draw();
            }
        }
        #endregion
        /// <summary>
        /// Sets the aspect ratio and the fixed camera, loads the button textures, and puts the four
        /// shared pedestals back at their low starting height.
        /// </summary>
        public void LoadAssets()
        {
            aspectRatio = ScreenManager.GraphicsDevice.Viewport.AspectRatio;

            // Read the camera info
            mainCamera = new Camera3D();
            mainCamera.Name = "Main Camera";
            mainCamera.Target = new Vector3(0.0f, 2.2311985f, 0.0f);
            mainCamera.Position = new Vector3(0.01669476f, 2.498015f, 13.55645f);
            // currentCamera and targetCamera end up as the same object, so a change made through
            // either is seen by both.
            currentCamera = mainCamera;
            targetCamera = mainCamera;



            aTex = content.Load<Texture2D>("Assets\\buttons\\A");
            bTex = content.Load<Texture2D>("Assets\\buttons\\B");
            xTex = content.Load<Texture2D>("Assets\\buttons\\X");
            yTex = content.Load<Texture2D>("Assets\\buttons\\Y");


            // The pedestals live on ScreenManager and MovePedestal raises them in place, so their
            // positions are reset each time this screen loads. The x values -6.5, -2, 2 and 6.5
            // line up with slots 0 to 3 in GetPedestal.
            ScreenManager.Pedestal1.Position = new Vector3(-6.5f, -2.5133057f, 0.0f);
            ScreenManager.Pedestal2.Position = new Vector3(-2f, -2.5133057f, 0.0f);
            ScreenManager.Pedestal3.Position = new Vector3(2f, -2.5133057f, 0.0f);
            ScreenManager.Pedestal4.Position = new Vector3(6.5f, -2.5133057f, 0.0f);

        }
        /// <summary>
        /// Draws each AI avatar, and its score once the fanfare has stopped, as the human loop in
        /// Draw does.
        /// </summary>
        private void DrawAI(GameTime gameTime)
        {
            foreach (AvatarDude aidude in aiPlayers)
            {
                aidude.Draw(gameTime, false);
                if (fanfare.IsStopped)
                {
                    DrawScore(aidude.Cash - aidude.Debt - aidude.JunkBonds, GetScorePosition(aidude));
                }
            }
        }
        /// <summary>
        /// Builds the position for DrawScore in units that DrawModel's trailing 0.06 scale brings
        /// back down. Y first rises by the avatar's height times its scale, then every axis is
        /// multiplied by dude.Scale / 0.06, so the drawn point is that raised point times
        /// dude.Scale. The X shift of 2 per character and the Y lift of 5 become 0.12 and 0.3 world
        /// units: a score of 1234 starts 0.48 to the left.
        /// </summary>
        private Vector3 GetScorePosition(AvatarDude dude)
        {
            float scale = 0.06f;
            Vector3 scorePosition = dude.Position;
            scorePosition.Y += dude.Description.Height * dude.Scale;
            scorePosition.X *= dude.Scale / scale;
            scorePosition.Y *= dude.Scale / scale;
            scorePosition.Z *= dude.Scale / scale;
            scorePosition.X -= (2 * (dude.Cash - dude.Debt - dude.JunkBonds).ToString().Length);
            scorePosition.Y += 5;
            return scorePosition;
        }
        /// <summary>
        /// Exact, case-sensitive linear search through the constructor's gamertag list.
        /// </summary>
        private bool IsTakingPart(string tag)
        {
            foreach (string s in gamerTags)
            {
                if (tag == s)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Starting spot on top of each slot's pedestal at height 0; any slot outside 0 to 3 gets
        /// slot 0's spot.
        /// </summary>
        private Vector3 GetPedestal(int pedestal)
        {
            switch (pedestal)
            {
                case 0:
                    return new Vector3(-6.598777f, 0, 0.13429052f);
                case 1:
                    return new Vector3(-2.098777f, 0, 0.13429052f);
                case 2:
                    return new Vector3(2.098777f, 0, 0.13429052f);
                case 3:
                    return new Vector3(6.598777f, 0, 0.13429052f);

                default:
                    return new Vector3(-6.598777f, 0, 0.13429052f);
            }
        }
        /// <summary>
        /// Draws a message box behind the text, then draws the text one character at a time. The
        /// characters #, *, $, ~ and £ become the A, B, X, Back and Start button icons, each
        /// advancing by its icon's width. Every other character is drawn in red and advances by its
        /// measured width.
        /// </summary>
        private void DrawText(string text, Vector2 position, ref SpriteBatch spriteBatch, ref SpriteFont font)
        {
            string[] glyphs = new string[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                glyphs[i] = text.Substring(i, 1);
            }
            Vector2 boxposition = position;
            // The box is centred under the full text width as measured by the font, then raised by
            // a fifth of its own height in the Draw call below.
            boxposition.X += ((font.MeasureString(text).X - ScreenManager.MessageBox.Width) / 2);

            spriteBatch.Draw(ScreenManager.MessageBox, boxposition - new Vector2(0, ScreenManager.MessageBox.Height * 0.2f), Color.White);
            foreach (string glyph in glyphs)
            {
                switch (glyph)
                {
                    case "#":
                        // The A icon is moved down by half its own height.
                        spriteBatch.Draw(ScreenManager.SmallA, position + new Vector2(0, ScreenManager.SmallA.Height * 0.5f), Color.White);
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
                        spriteBatch.DrawString(font, glyph, position, Color.Red);
                        position.X += font.MeasureString(glyph).X;
                        break;
                }
            }
        }
        /// <summary>
        /// Draws num with 3D digit models from ScreenManager.Numbers, one character at a time from
        /// left to right starting at position. Digit characters select models 0 to 9, and a minus
        /// sign selects model 10.
        /// </summary>
        private void DrawScore(int num, Vector3 position)
        {
            try
            {
                int[] numbers = new int[num.ToString().Length];
                for (int i = 0; i < num.ToString().Length; i++)
                {
                    // Example: -42 gives the characters '-', '4' and '2', which select models 10,
                    // 4 and 2.
                    numbers[i] = num.ToString()[i] == '-' ? 10 : int.Parse(num.ToString().Substring(i, 1));

                    Matrix[] transforms =
                        new Matrix[ScreenManager.Numbers[numbers[i]].Bones.Count];
                    ScreenManager.Numbers[numbers[i]].CopyAbsoluteBoneTransformsTo(transforms);

                    DrawModel(transforms, ScreenManager.Numbers[numbers[i]], Vector3.Zero, position, 0.06f);

                    // Five units per character become 0.3 world units after the 0.06 scale, so -42
                    // occupies X, X+5 and X+10 before scaling.
                    position.X += 5;
                }
            }
            catch (Exception)
            {

            }
        }

    }

}
