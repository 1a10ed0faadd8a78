/*
 * Runs one timed round of a coin-collecting game as a screen. Human players who are taking part
 * and AI avatars walk a play area. Gold coins and cash wads raise Cash. Red coins and red wads
 * raise Debt. Debt can be dumped onto another bank, where it becomes JunkBonds, and JunkBonds are
 * cleared by holding still in the central bank zone. LoadContent builds avatars, banks, coins and
 * power-ups and stores each human's AvatarDude in SignedInGamer.Tag. Update advances timers,
 * power-ups, wads, collisions, AI and the ranking, HandleInput moves humans and handles dumping
 * and bail-outs, and Draw renders everything. Banks, start spots and score-card slots follow one
 * visiting order: humans in signed-in order, then AI.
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


using CustomAvatarAnimation;

namespace AvatarBanker
{
    /// <summary>
    /// Derives from GameScreen. Its ScreenManager property supplies the sprite batch, sound bank,
    /// graphics device, music, models and the shared round state (coins, wads, power-ups, view and
    /// projection) that every method here reads and writes.
    /// </summary>
    class ABPlayGame : GameScreen
    {
        enum CameraOn
        {
            Players,
            Audience,
            Advert,
            BetweenQuestions,
            Splash
        }

        #region Fields
        /// <summary>
        /// Gold coins kept on the field. LoadAssets creates this many, and each pickup in
        /// CheckCollisions removes one and adds a fresh one, so the count stays at 10 during a
        /// round.
        /// </summary>
        const int DISPLAYEDGOLDCOINS = 10;
        /// <summary>
        /// Red coins kept on the field, refilled the same way as gold coins, so 20 stay in play.
        /// </summary>
        const int DISPLAYEDREDCOINS = 20;
        /// <summary>
        /// Used by NextCoin and NextDebtCoin. A draw from NextDouble above 0.9 picks a random coin
        /// instead of the nearest one, so about one choice in ten is random.
        /// </summary>
        const float CLOSESTCOINPROB = 0.9f;

        /// <summary>
        /// Bounds for the camera height changed by the triggers in HandlePlayerInput. SetCamera
        /// starts the camera at height MAXZOOM - 10 = 15, inside this range.
        /// </summary>
        const float MINZOOM = 10f;
        const float MAXZOOM = 25f;

        /// <summary>
        /// Bounds for RandomVector3. Random.Next excludes its upper bound, so X runs from -10 to 9
        /// and Z from -5 to 13 in whole units.
        /// </summary>
        const int MINX = -10;
        const int MAXX = 10;
        const int MINZ = -5;
        const int MAXZ = 14;
        /// <summary>
        /// Bounds for RandomRotation. The result is used directly as radians, giving whole-radian Y
        /// turns from -10 to 9.
        /// </summary>
        const int MINROT = -10;
        const int MAXROT = 10;

        const float MOVESPEED = 0.5f;

        /// <summary>
        /// Scale used to draw coins and the bowler hats, and to shrink each coin mesh's bounding
        /// radius into its pickup sphere in CheckCollisions.
        /// </summary>
        const float COINSCALE = 0.025f;

        /// <summary>
        /// Amount one coin adds to Cash, or to Debt for red coins or while the skull is active.
        /// </summary>
        const int COINVALUE = 100;
        /// <summary>
        /// Amount one wad adds to Cash, or to Debt for red wads or while the skull is active.
        /// </summary>
        const int WADVALUE = 500;
        /// <summary>
        /// Each dump step removes this much Debt from the dumper.
        /// </summary>
        const int BADDEBTVALUE = 100;
        /// <summary>
        /// Each dump step adds this much JunkBonds to the receiving bank's owner. So every 100 of
        /// debt moved costs the receiver 125: dumping 300 removes 300 from the dumper and adds 375
        /// to the target.
        /// </summary>
        const int OFFLOADEDDEBTVALUE = 125;

        /// <summary>
        /// Range for AI walking speed. LoadContent computes random.Next(65, 80) / 1000, giving
        /// 0.065 to 0.079 world units per update.
        /// </summary>
        const int AISPEEDMIN = 65;
        const int AISPEEDMAX = 80;

        /// <summary>
        /// An AI in Collect heads for any cash wad within this distance before considering coins.
        /// </summary>
        const float AIDISTANCEFROMWAD = 10f;

        /// <summary>
        /// Round length in seconds. The clock only starts after the start-of-game countdown.
        /// </summary>
        const float GAMETIMER = 120f;
        /// <summary>
        /// Exclusive upper bound, in whole seconds, of the random delay before the skull appears (0
        /// to 44).
        /// </summary>
        const float SKULLTOAPPEARIN = 45f;
        /// <summary>
        /// Exclusive upper bound of the sniper's random appearance delay, 0 to 44 seconds.
        /// </summary>
        const float SNIPETOAPPEARIN = 45;
        const float FARTTOAPPEARIN = 60f;
        /// <summary>
        /// Truncated to int and used as the exclusive bound of the invader's random delay in
        /// ToInvadeOrNotToInvade.
        /// </summary>
        const float INVADERTOAPPEARIN = 4605f;

        /// <summary>
        /// An AI in Dump switches to Dumping once it is this close to its target bank.
        /// </summary>
        const float AVATARCLOSEENOUGHDISTANCE = 0.25f;

        const int NUMPARTICLES = 100;

        const float MAXAVATARLOADTIME = 10.0f;
        /// <summary>
        /// Length of the opening countdown in seconds. During it humans cannot move, AI stand still
        /// and the round clock does not run. Draw shows 5, 4, 3, 2, 1 and then "GO!".
        /// </summary>
        const float STARTOFGAMEPAUSE = 5.0f;

        Vector3 offset = Vector3.Zero;

        ContentManager content;
        SpriteFont calibri70;
        SpriteFont calibri60;
        SpriteFont calibri50;
        SpriteFont calibri28;
        SpriteFont calibri24;
        SpriteFont calibri22;
        SpriteFont calibri10;
        SpriteFont ghastlyPanic40;

        SpriteBatch spriteBatch;

        /// <summary>
        /// Paused when the screen loses focus and resumed in Update, so the countdown audio tracks
        /// the on-screen count.
        /// </summary>
        Cue countDown;
        /// <summary>
        /// Refetched from the sound bank before each play in Update, because an XACT cue that has
        /// already played cannot be played again.
        /// </summary>
        Cue shortSwoosh;
        /// <summary>
        /// Played once per skull activation, 1.25 seconds in, and stopped in UnloadContent if still
        /// sounding.
        /// </summary>
        Cue groan;

        Random random = new Random();

        /// <summary>
        /// Camera used for avatar updates and changed by trigger zoom. SetCamera assigns all three
        /// camera fields to one freshly built main camera.
        /// </summary>
        Camera3D currentCamera = new Camera3D();
        Camera3D targetCamera = new Camera3D();
        Camera3D mainCamera = new Camera3D();

        Vector3 cameraDirection = Vector3.Zero;
        Vector3 cameraRotation = Vector3.Zero;
        /// <summary>
        /// Read from the viewport in LoadAssets and passed to avatar updates and the projection
        /// matrix.
        /// </summary>
        float aspectRatio;

        /// <summary>
        /// Seconds left in the round, counted down in Update only after the countdown ends. When it
        /// reaches zero, the win screen is added.
        /// </summary>
        float gameTimeLeft;
        bool gameOver;
        /// <summary>
        /// Guards avatar creation in LoadContent, so that a second load on the same screen object
        /// does not rebuild players or AI.
        /// </summary>
        bool avatarsLoaded;
        /// <summary>
        /// Seconds of the opening countdown that have passed. Update, UpdateAI, HandlePlayerInput
        /// and Draw all compare it with STARTOFGAMEPAUSE.
        /// </summary>
        float startOfGamePauseElapsed;
        /// <summary>
        /// Ensures the groan and limbo cues start only once per skull activation.
        /// </summary>
        bool groanPlayed;
        /// <summary>
        /// Set to 2.5 seconds when the sniper or invader screen is pushed. While positive, Update
        /// returns before AI, the clock and ranking run, and HandleInput ignores player moves.
        /// </summary>
        float postSniperPause;
        /// <summary>
        /// Seconds since the last wad spawned. Update resets it each time a wad appears, every 6
        /// seconds.
        /// </summary>
        float timeSinceLastWad;
        /// <summary>
        /// While the skull is active, Draw shows the zombie image until this 0.75-second budget,
        /// counted down in UpdateSkull, runs out, then switches to the limbo view.
        /// </summary>
        float showZombieFor = 0.75f;

        /// <summary>
        /// Gamertag of whoever collected the fart power-up. While the fart is active, only that
        /// player's input is handled and only that AI is updated.
        /// </summary>
        string fartCollector = "";
        /// <summary>
        /// Name at the top of the sorted score list. An AI with this name does not start a
        /// bail-out.
        /// </summary>
        string leader = "";
        /// <summary>
        /// Concatenated player names in ranking order. A change from the previous frame's key plays
        /// the swoosh cue.
        /// </summary>
        string newScores = "";
        string oldScores = "";

        /// <summary>
        /// Four on-screen slots for score cards, one per rank, spaced 100 pixels down from the
        /// title-safe corner.
        /// </summary>
        Vector2[] scorePositions;
        int numAI;
        /// <summary>
        /// Four bank spots, one per corner of the arena. The bank at index n belongs to the n-th
        /// participant in humans-then-AI order, so there can be at most four participants in total.
        /// </summary>
        Vector3[] bankStartPositions;
        /// <summary>
        /// Start spots two units inward from the matching bank spot, on the same index.
        /// </summary>
        Vector3[] playerStartPositions;

        /// <summary>
        /// Y rotation, in radians, given to every player and AI avatar at creation.
        /// </summary>
        Vector3 avatarRotation = new Vector3(0, 3, 0);

        /// <summary>
        /// Rebuilt from scratch each Update, first by the human loop and then by UpdateAI, then
        /// sorted to find the leader and the draw order of score cards.
        /// </summary>
        List<PlayerScore> playerScores = new List<PlayerScore>();
        List<string> gamerTags = new List<string>();

        AnimatedModels tickerTape = new AnimatedModels(500);

        /// <summary>
        /// AI avatars in creation order. Their position in this list sets their bank index, their
        /// score-card slot and their floating number in DrawAI.
        /// </summary>
        List<AvatarDude> aiPlayers = new List<AvatarDude>();

        /// <summary>
        /// Area a human must stay inside. When the player's sphere leaves it, HandlePlayerInput
        /// moves the player again with the extra true argument.
        /// </summary>
        BoundingBox playAreaBox = new BoundingBox(new Vector3(-14, 0, -9), new Vector3(14, 1, 13));
        /// <summary>
        /// Bail-out zone around the central bank. A sphere touching it sets CentralBankIntersect,
        /// blocks rival bail-outs and lets junk bonds be cleared.
        /// </summary>
        BoundingBox centralBankBox = new BoundingBox(new Vector3(-15.5f, 0, -10f), new Vector3(3.5f, 10f, -7.5f));
        #endregion

        /// <summary>
        /// Only records the participants, the AI count and the fixed corner layout. Content,
        /// avatars and coins are created later in LoadContent.
        /// </summary>
        public ABPlayGame(List<string> gamerTags, int numAI)
        {
            this.gamerTags = gamerTags;
            this.numAI = numAI;

            bankStartPositions = new Vector3[4];
            bankStartPositions[0] = new Vector3(-9.033579f, 0f, -4.27806f);
            bankStartPositions[1] = new Vector3(9.033579f, 0f, -4.27806f);
            bankStartPositions[2] = new Vector3(-9.033579f, 0f, 10.27806f);
            bankStartPositions[3] = new Vector3(9.033579f, 0f, 10.27806f);

            playerStartPositions = new Vector3[4];
            playerStartPositions[0] = new Vector3(-7.033579f, 0f, -4.27806f);
            playerStartPositions[1] = new Vector3(7.033579f, 0f, -4.27806f);
            playerStartPositions[2] = new Vector3(-7.033579f, 0f, 10.27806f);
            playerStartPositions[3] = new Vector3(7.033579f, 0f, 10.27806f);

            gameTimeLeft = GAMETIMER;

            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Four score-card renderers created in LoadContent. Humans use slots from 0 upward in
        /// visiting order, and UpdateAI continues the numbering.
        /// </summary>
        List<ScoreCard> scoreCards = new List<ScoreCard>();

        /// <summary>
        /// Order matters here. LoadAssets sets up power-ups, coins and the camera before avatars
        /// exist. MiniGameScores is reset before Update starts adding it to Cash. Finally
        /// ResetElapsedTime keeps the time spent loading from arriving as one long first frame.
        /// </summary>
        public override void LoadContent()
        {
            spriteBatch = ScreenManager.SpriteBatch;

            // Reuses an existing content manager, so a repeat load does not create a second one.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            ghastlyPanic40 = content.Load<SpriteFont>(@"Assets\fonts\ghastlyPanic40");

            countDown = ScreenManager.SoundBank.GetCue("321go");
            shortSwoosh = ScreenManager.SoundBank.GetCue("shortSwoosh");
            groan = ScreenManager.SoundBank.GetCue("groan");

            calibri70 = content.Load<SpriteFont>(@"Assets\fonts\calibri70");
            calibri60 = content.Load<SpriteFont>(@"Assets\fonts\calibri60");
            calibri50 = content.Load<SpriteFont>(@"Assets\fonts\calibri50");
            calibri28 = content.Load<SpriteFont>(@"Assets\fonts\calibri28");
            calibri24 = content.Load<SpriteFont>(@"Assets\fonts\calibri24");
            calibri22 = content.Load<SpriteFont>(@"Assets\fonts\calibri22");
            calibri10 = content.Load<SpriteFont>(@"Assets\fonts\calibri10");

            LoadAssets();
            ScreenManager.MiniGameScores = new List<MiniGameScore>();

            InitCrowd();

            if (!avatarsLoaded)
            {
                // One-based counter of humans placed so far. A human's bank and start spot are at
                // index imageCounter - 1. After the loop it equals the human count plus one, which
                // is where the AI numbering continues.
                int imageCounter = 1;

                foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
                {
                    if (IsTakingPart(signedInGamer.Gamertag))
                    {
                        Model bank;
                        Vector3 pos = Vector3.Zero;
                        
                        bank = content.Load<Model>("Assets\\3DModels\\banks\\piggybank");

                        // Copies the corner spot and lifts it 0.6 units, so the piggy bank is
                        // drawn above the floor.
                        pos = bankStartPositions[imageCounter - 1];
                        pos.Y += 0.6f;

                        AvatarDude player;

                        // A gamer with no valid avatar still gets a random one, so every
                        // participant has an AvatarDude.
                        if (signedInGamer.Avatar.IsValid)
                        {
                            player = new AvatarDude(signedInGamer.Gamertag, playerStartPositions[imageCounter - 1], new AvatarDescription(signedInGamer.Avatar.Description));
                        }
                        else
                        {
                            player = new AvatarDude(signedInGamer.Gamertag, playerStartPositions[imageCounter - 1], AvatarDescription.CreateRandom());
                        }

                        // The flag is chosen from ScreenManager's random pool, and the same index
                        // selects the texture shown as the player's picture and on the bank's flag
                        // pole.
                        player.FlagIndex = ScreenManager.GetRandomFlagIndex();
                        player.BankModel = bank;
                        player.BankPosition = pos;
                        player.GamerPic = ScreenManager.FlagTextures[player.FlagIndex];

                        CustomAvatarAnimationData custWalk;
                        // Walk goes into custom slot 0 and Run into slot 1. Every participant gets
                        // the same pair.
                        custWalk = content.Load<CustomAvatarAnimationData>(@"Assets\avataranimations\Walk");
                        player.CustomAnimations[0] = new CustomAvatarAnimationPlayer(custWalk.Name,
                                                                    custWalk.Length, custWalk.Keyframes);

                        CustomAvatarAnimationData custRun;
                        custRun = content.Load<CustomAvatarAnimationData>(@"Assets\avataranimations\Run");
                        player.CustomAnimations[1] = new CustomAvatarAnimationPlayer(custRun.Name,
                                                                    custRun.Length, custRun.Keyframes);

                        // Fills the idle slots with the preset animations whose enum values match
                        // the slot indices 0, 1, 2 and so on.
                        for (int i = 0; i < player.IdleAnimations.Length; i++)
                        {
                            player.IdleAnimations[i] = new AvatarAnimation((AvatarAnimationPreset)(i));
                        }

                        player.Rotation = avatarRotation;

                        player.PlayRandomIdle();

                        // The avatar lives in the gamer's Tag from here on. Update, UpdateAI,
                        // HandlePlayerInput, Draw and CheckCollisions all read it back from there.
                        signedInGamer.Tag = player;

                        imageCounter++;
                    }
                }

                // Copies of the shared name lists, so names can be removed as they are used
                // without altering ScreenManager's lists. Within one load, no two AI of the same
                // body type get the same name.
                List<string> maleNamesToUse = new List<string>();

                foreach (string s in ScreenManager.MaleNames)
                {
                    maleNamesToUse.Add(s);
                }

                List<string> femaleNamesToUse = new List<string>();

                foreach (string s in ScreenManager.FemaleNames)
                {
                    femaleNamesToUse.Add(s);
                }

                for (int i = 0; i < numAI; i++)
                {
                    AvatarDescription avatarDescription = AvatarDescription.CreateRandom();

                    string playerName = "";

                    // The name comes from the list matching the random avatar's body type and is
                    // removed from that copy.
                    if (avatarDescription.BodyType == AvatarBodyType.Male)
                    {
                        int playerNumber = random.Next(maleNamesToUse.Count);
                        playerName = maleNamesToUse[playerNumber];
                        maleNamesToUse.RemoveAt(playerNumber);
                    }

                    if (avatarDescription.BodyType == AvatarBodyType.Female)
                    {
                        int playerNumber = random.Next(femaleNamesToUse.Count);
                        playerName = femaleNamesToUse[playerNumber];
                        femaleNamesToUse.RemoveAt(playerNumber);
                    }

                    Model bank;
                    Vector3 pos = Vector3.Zero;

                    bank = content.Load<Model>("Assets\\3DModels\\banks\\piggybank");

                    // AI banks follow the humans. With two humans, imageCounter is 3, so AI 0 gets
                    // corner index 2 and AI 1 gets index 3.
                    pos = bankStartPositions[imageCounter + i - 1];
                    pos.Y += 0.6f;

                    AvatarDude player = new AvatarDude(playerName, playerStartPositions[imageCounter + i - 1], avatarDescription, true);

                    player.FlagIndex = ScreenManager.GetRandomFlagIndex();
                    player.BankModel = bank;
                    player.BankPosition = pos;
                    player.GamerPic = ScreenManager.FlagTextures[player.FlagIndex];

                    // Integer draw from 65 to 79, divided by 1000, gives a per-update step between
                    // 0.065 and 0.079 units.
                    player.Speed = random.Next(AISPEEDMIN, AISPEEDMAX) / 1000f;

                    CustomAvatarAnimationData custWalk;
                    custWalk = content.Load<CustomAvatarAnimationData>(@"Assets\avataranimations\Walk");
                    player.CustomAnimations[0] = new CustomAvatarAnimationPlayer(custWalk.Name,
                                                                custWalk.Length, custWalk.Keyframes);

                    CustomAvatarAnimationData custRun;
                    custRun = content.Load<CustomAvatarAnimationData>(@"Assets\avataranimations\Run");
                    player.CustomAnimations[1] = new CustomAvatarAnimationPlayer(custRun.Name,
                                                                custRun.Length, custRun.Keyframes);

                    for (int j = 0; j < player.IdleAnimations.Length; j++)
                    {
                        player.IdleAnimations[j] = new AvatarAnimation((AvatarAnimationPreset)(j));
                    }

                    player.Rotation = avatarRotation;

                    // For now, players always start idle.
                    player.PlayRandomIdle();

                    aiPlayers.Add(player);
                }

                avatarsLoaded = true;
            }

            tickerTape.LoadContent(content);

            // Starts the in-game track when nothing is playing, or when the active song has the
            // named asset path. Any other playing song is left alone.
            if (MediaPlayer.Queue.ActiveSong == null)
                MediaPlayer.Play(ScreenManager.InGameMusic);
            else if (MediaPlayer.Queue.ActiveSong.Name == @"Assets\Audio\Wavs\Comeuppance")
                MediaPlayer.Play(ScreenManager.InGameMusic);

            // Prepares the shared sphere renderer with the graphics device and 10, before anything
            // tries to draw.
            BoundingSphereRenderer.InitializeGraphics(ScreenManager.GraphicsDevice, 10);

            // Four score cards are built whatever the number of players, matching the four bank
            // corners.
            for (int i = 0; i < 4; i++)
            {
                ScoreCard sc = new ScoreCard();
                sc.Initialize(ScreenManager.GraphicsDevice, content);
                scoreCards.Add(sc);
            }

            ScreenManager.Game.ResetElapsedTime();
        }

        /// <summary>
        /// Stops the groan if it is still sounding and unloads everything loaded through this
        /// screen's content manager.
        /// </summary>
        public override void UnloadContent()
        {
            if (groan.IsPlaying)
                groan.Stop(AudioStopOptions.Immediate);

            // Switches back to the current theme song when nothing is playing or when the named
            // in-game asset is active.
            if (MediaPlayer.Queue.ActiveSong == null)
                MediaPlayer.Play(ScreenManager.ThemeMusic[ScreenManager.CurrentThemeSong].Song);
            else if (MediaPlayer.Queue.ActiveSong.Name == @"Assets\Audio\Wavs\Shiny Tech2")
                MediaPlayer.Play(ScreenManager.ThemeMusic[ScreenManager.CurrentThemeSong].Song);

            content.Unload();
        }

        /// <summary>
        /// On the first update, the story screen is pushed unless scoring has been explained. Game
        /// logic then runs only while this screen is active and ScoringExplained is set. On a frame
        /// when the sniper or invader screen is pushed, no other logic runs.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // ScoringActive is set straight after pushing, so the story screen is added only once
            // while the explanation is pending.
            if (!ScreenManager.ScoringExplained && !ScreenManager.ScoringActive)
            {
                ScreenManager.AddScreen(new StoryScreen(LoginScreen.GameType.AvatarBanker), null);
                ScreenManager.ScoringActive = true;
            }

            // The countdown cue pauses whenever another screen covers this one, and resumes
            // further down once play continues.
            if (!IsActive)
            {
                if (countDown.IsPlaying)
                    countDown.Pause();
            }

            if (IsActive && ScreenManager.ScoringExplained)
            {
                // The four power-up timers advance first, so visibility and active flags are
                // current before collisions and drawing use them.
                UpdateSkull(gameTime);
                UpdateSniper(gameTime);
                UpdateFart(gameTime);
                UpdateInvader(gameTime);

                // CheckCollisions sets IsActive when a human grabs the sniper. Here the sniper
                // screen is pushed, a 2.5-second pause is armed for the return, and the power-up
                // is marked used so it cannot trigger again this round.
                if (ScreenManager.TheSniper.IsActive)
                {
                    ScreenManager.AddScreen(new SniperScreen(gamerTags, 30f), null);
                    postSniperPause = 2.5f;
                    ScreenManager.TheSniper.IsActive = false;
                    ScreenManager.TheSniper.IsUsed = true;
                }
                else if (ScreenManager.TheInvader.IsActive)
                {
                    // Same hand-off for the invader, with the same 30-second value passed to its
                    // screen and the same pause afterwards.
                    ScreenManager.AddScreen(new InvaderScreen(gamerTags, 30f), null);
                    postSniperPause = 2.5f;
                    ScreenManager.TheInvader.IsActive = false;
                    ScreenManager.TheInvader.IsUsed = true;
                }
                else
                {
                    timeSinceLastWad += (float)gameTime.ElapsedGameTime.TotalSeconds;

                    // Every 6 seconds a wad is dropped at a random grid spot. A draw of 0 from
                    // random.Next(4) makes it a red wad, so about one in four adds debt.
                    if (timeSinceLastWad >= 6f)
                    {
                        if (random.Next(4) == 0)
                        {
                            ScreenManager.RedWadPositions.Add(RandomVector3());
                        }
                        else
                        {
                            ScreenManager.WadPositions.Add(RandomVector3());
                        }

                        ScreenManager.SoundBank.PlayCue("ca-ching");
                        timeSinceLastWad = 0;
                    }

                    if (countDown.IsPaused)
                        countDown.Resume();

                    // Crowd members are animated each frame, with their stored 2D heading and
                    // without the flag passed for humans.
                    foreach (AvatarDude dude in ScreenManager.CrowdDudes)
                    {
                        dude.UpdateAvatarMovementFace(gameTime, dude._2DHeading);

                        dude.Update(gameTime, currentCamera, aspectRatio, false);
                    }

                    // Counts humans as they are visited. The count picks their score-card slot and
                    // is then handed to UpdateAI, so AI continue the same numbering.
                    int currentPlayer = 0;

                    playerScores = new List<PlayerScore>();

                    foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
                    {
                        if (IsTakingPart(signedInGamer.Gamertag))
                        {
                            AvatarDude player = signedInGamer.Tag as AvatarDude;

                            player.Update(gameTime, currentCamera, aspectRatio, true);

                            // Folds positive mini-game winnings into Cash once and zeroes them, so
                            // a score is never added twice.
                            foreach (MiniGameScore miniGameScore in ScreenManager.MiniGameScores)
                            {
                                if (miniGameScore.GamerTag == player.GamerTag)
                                    if (miniGameScore.Score > 0)
                                    {
                                        player.Cash += miniGameScore.Score;
                                        miniGameScore.Score = 0;
                                    }
                            }

                            // Ticks and crosses above a head count down DisplayStatusTimer and
                            // both hide together when it reaches zero.
                            if (player.IsCrossShowing || player.IsTickShowing)
                            {
                                player.DisplayStatusTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                                if (player.DisplayStatusTimer <= 0f)
                                {
                                    player.IsCrossShowing = false;
                                    player.IsTickShowing = false;
                                }
                            }

                            // During the countdown, a zero input is applied so humans stay still
                            // while HandlePlayerInput ignores the stick.
                            if (startOfGamePauseElapsed < STARTOFGAMEPAUSE)
                                player.UpdateAvatarMovement(gameTime, Vector2.Zero);

                            // The card renders into a frame that the player then keeps, and Draw
                            // blits it at the player's rank position.
                            scoreCards[currentPlayer].Update(gameTime, ScreenManager.GraphicsDevice, spriteBatch, player);
                            player.ScoreCard = scoreCards[currentPlayer].CurrentFrame;

                            // Net score is Cash minus Debt minus JunkBonds. For example, 800 cash,
                            // 200 debt and 250 junk bonds rank as 350.
                            playerScores.Add(new PlayerScore(player.GamerTag, PlayerScore.PlayerTypes.Player, player.Cash - player.Debt - player.JunkBonds));

                            // Coin, wad and power-up pickups and the bank-overlap flags are
                            // resolved here for each human, after movement has been applied.
                            CheckCollisions(ref player, gameTime);

                            signedInGamer.Tag = player;

                            currentPlayer++;
                        }
                    }

                    // After a sniper or invader screen, this pause freezes the round. SetCamera
                    // runs each frame, so any trigger zoom is undone, and the early return skips
                    // AI, the clock and ranking.
                    if (postSniperPause > 0)
                    {
                        postSniperPause -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                        SetCamera();
                        return;
                    }

                    // Called during the countdown too. UpdateAI itself keeps AI idle until the
                    // countdown ends, but still adds their scores and score cards.
                    UpdateAI(gameTime, currentPlayer);

                    if (startOfGamePauseElapsed < STARTOFGAMEPAUSE)
                    {
                        // The cue is only played while still prepared, so it starts once rather
                        // than every frame.
                        if (countDown.IsPrepared)
                            countDown.Play();

                        startOfGamePauseElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        return;
                    }

                    gameTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                    // When time runs out, the win screen is added with the AI list and the
                    // participant tags.
                    if (gameTimeLeft <= 0)
                    {
                        ScreenManager.AddScreen(new WinScreenRare(aiPlayers, gamerTags), null);
                    }

                    // Each frame, every coin turns 0.1 radians about Y.
                    foreach (CoinStats coin in ScreenManager.Coins)
                    {
                        coin.Rotation.Y += 0.1f;
                    }

                    foreach (CoinStats rCoin in ScreenManager.RCoins)
                    {
                        rCoin.Rotation.Y += 0.1f;
                    }

                    // Ordering comes from PlayerScore's own comparison. The first entry is taken
                    // as the leader used by the AI bail-out rule.
                    playerScores.Sort();
                    leader = playerScores[0].Player;
                    newScores = GetScoreKey(playerScores);
                    // The swoosh plays when the ranking order changed since the last frame and the
                    // previous swoosh has finished.
                    if (oldScores != newScores && !shortSwoosh.IsPlaying)
                    {
                        shortSwoosh = ScreenManager.SoundBank.GetCue("shortSwoosh");
                        shortSwoosh.Play();
                    }
                    oldScores = GetScoreKey(playerScores);
                }
            }
        }

        /// <summary>
        /// Skull state machine. It first counts down TimeTillDisplay, then becomes visible until a
        /// human touches it, then stays active for 15 seconds, then is marked used. In trial mode
        /// it appears only if it has not been used in a trial yet, and otherwise it is rechecked
        /// every frame once the delay has passed.
        /// </summary>
        private void UpdateSkull(GameTime gameTime)
        {
            if (ScreenManager.TheSkull.ActiveThisRound && !ScreenManager.TheSkull.IsUsed)
            {
                if (!ScreenManager.TheSkull.IsActive)
                {
                    if (!ScreenManager.TheSkull.IsVisible)
                    {
                        if (ScreenManager.TheSkull.TimeTillDisplay <= 0)
                        {
                            if ((Guide.IsTrialMode && !ScreenManager.SkullUsedInTrial) || !Guide.IsTrialMode)
                            {
                                ScreenManager.TheSkull.IsVisible = true;
                                ScreenManager.SoundBank.PlayCue("laugh");
                            }
                        }
                        else
                        {
                            ScreenManager.TheSkull.TimeTillDisplay -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                            return;
                        }
                    }
                }
                else
                {
                    // While active, the zombie-image budget counts down alongside TimeActive, and
                    // Draw uses it to move from the zombie picture to the limbo view.
                    showZombieFor -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (ScreenManager.TheSkull.TimeActive >= 15f)
                    {
                        ScreenManager.TheSkull.IsActive = false;
                        ScreenManager.TheSkull.IsUsed = true;
                        return;
                    }
                    else
                    {
                        ScreenManager.TheSkull.TimeActive += (float)gameTime.ElapsedGameTime.TotalSeconds;

                        // 1.25 seconds into the skull, the groan and limbo cues start together.
                        // The flag is set even when the groan was not prepared, so this is tried
                        // only once.
                        if (ScreenManager.TheSkull.TimeActive >= 1.25f && !groanPlayed)
                        {
                            if (groan.IsPrepared)
                            {
                                groan.Play();
                                ScreenManager.SoundBank.PlayCue("limbo");
                            }
                            groanPlayed = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same waiting, visible and active sequence as the skull, with a shot cue on appearing and
        /// a 30-second active limit. Update usually hands the sniper to its own screen and marks it
        /// used, which ends this cycle.
        /// </summary>
        private void UpdateSniper(GameTime gameTime)
        {
            if (ScreenManager.TheSniper.ActiveThisRound && !ScreenManager.TheSniper.IsUsed)
            {
                if (!ScreenManager.TheSniper.IsActive)
                {
                    if (!ScreenManager.TheSniper.IsVisible)
                    {
                        if (ScreenManager.TheSniper.TimeTillDisplay <= 0)
                        {
                            if ((Guide.IsTrialMode && !ScreenManager.SniperUsedInTrial) || !Guide.IsTrialMode)
                            {
                                ScreenManager.TheSniper.IsVisible = true;
                                ScreenManager.SoundBank.PlayCue("singleShot");
                            }
                        }
                        else
                        {
                            ScreenManager.TheSniper.TimeTillDisplay -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                            return;
                        }
                    }
                }
                else
                {
                    if (ScreenManager.TheSniper.TimeActive >= 30f)
                    {
                        ScreenManager.TheSniper.IsActive = false;
                        ScreenManager.TheSniper.IsUsed = true;
                        return;
                    }
                    else
                    {
                        ScreenManager.TheSniper.TimeActive += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }
                }
            }
        }

        /// <summary>
        /// Same sequence for the fart power-up, active for 8 seconds. Collection can be by humans
        /// or AI, and while active only fartCollector moves.
        /// </summary>
        private void UpdateFart(GameTime gameTime)
        {
            if (ScreenManager.TheFart.ActiveThisRound && !ScreenManager.TheFart.IsUsed)
            {
                if (!ScreenManager.TheFart.IsActive)
                {
                    if (!ScreenManager.TheFart.IsVisible)
                    {
                        if (ScreenManager.TheFart.TimeTillDisplay <= 0)
                        {
                            if ((Guide.IsTrialMode && !ScreenManager.FartUsedInTrial) || !Guide.IsTrialMode)
                            {
                                ScreenManager.TheFart.IsVisible = true;
                                ScreenManager.SoundBank.PlayCue("loudfart");
                            }
                        }
                        else
                        {
                            ScreenManager.TheFart.TimeTillDisplay -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                            return;
                        }
                    }
                }
                else
                {
                    if (ScreenManager.TheFart.TimeActive >= 8f)
                    {
                        ScreenManager.TheFart.IsActive = false;
                        ScreenManager.TheFart.IsUsed = true;
                        return;
                    }
                    else
                    {
                        ScreenManager.TheFart.TimeActive += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }
                }
            }
        }

        /// <summary>
        /// Same sequence for the invader, with no cue on appearing and a 30-second active limit.
        /// Update hands it to the invader screen.
        /// </summary>
        private void UpdateInvader(GameTime gameTime)
        {
            if (ScreenManager.TheInvader.ActiveThisRound && !ScreenManager.TheInvader.IsUsed)
            {
                if (!ScreenManager.TheInvader.IsActive)
                {
                    if (!ScreenManager.TheInvader.IsVisible)
                    {
                        if (ScreenManager.TheInvader.TimeTillDisplay <= 0)
                        {
                            if ((Guide.IsTrialMode && !ScreenManager.InvaderUsedInTrial) || !Guide.IsTrialMode)
                            {
                                ScreenManager.TheInvader.IsVisible = true;
                            }
                        }
                        else
                        {
                            ScreenManager.TheInvader.TimeTillDisplay -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                            return;
                        }
                    }
                }
                else
                {
                    if (ScreenManager.TheInvader.TimeActive >= 30f)
                    {
                        ScreenManager.TheInvader.IsActive = false;
                        ScreenManager.TheInvader.IsUsed = true;
                        return;
                    }
                    else
                    {
                        ScreenManager.TheInvader.TimeActive += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a key by joining names in list order. For example, a ranking of Ann then Bob
        /// gives "AnnBob", and if Bob overtakes it becomes "BobAnn", which Update detects as a
        /// change.
        /// </summary>
        private string GetScoreKey(List<PlayerScore> scores)
        {
            string retStr = "";

            foreach (PlayerScore score in scores)
            {
                retStr += score.Player;
            }

            return retStr;
        }

        /// <summary>
        /// Runs each AI through a small state machine. Collect gathers wads and coins and may
        /// switch to Dump or BailOut. Dump walks to a chosen bank and becomes Dumping. Dumping
        /// hands over debt step by step and returns to Collect. BailOut walks to the central bank,
        /// blocks rivals and clears junk bonds. An AI frozen by someone else's fart is skipped
        /// entirely, including its score and card slot.
        /// </summary>
        private void UpdateAI(GameTime gameTime, int currentPlayer)
        {
            for (int i = 0; i < aiPlayers.Count; i++)
            {
                if ((!ScreenManager.TheFart.IsActive) || (ScreenManager.TheFart.IsActive && fartCollector == aiPlayers[i].GamerTag))
                {
                    bool move = false;

                    AvatarDude aiDude = aiPlayers[i];

                    Vector3 direction = Vector3.Zero;
                    Vector3 destination = Vector3.Zero;

                    // During the countdown only the else branch runs, so the AI stands still but
                    // is still updated, scored and drawn.
                    if (startOfGamePauseElapsed >= STARTOFGAMEPAUSE)
                    {
                        CheckCollisions(ref aiDude, gameTime);

                        if (aiPlayers[i].IsCrossShowing || aiPlayers[i].IsTickShowing)
                        {
                            aiPlayers[i].DisplayStatusTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                            if (aiPlayers[i].DisplayStatusTimer <= 0)
                            {
                                aiPlayers[i].IsCrossShowing = false;
                                aiPlayers[i].IsTickShowing = false;
                            }
                        }

                        if (aiPlayers[i].CurrentAction == AIActions.Collect)
                        {
                            bool lowWad = false;

                            // Every wad within 10 units is a candidate, and the last one in the
                            // list wins. Red wads are not targeted.
                            foreach (Vector3 wad in ScreenManager.WadPositions)
                            {
                                if (Vector3.Distance(aiPlayers[i].Position, wad) <= AIDISTANCEFROMWAD)
                                {
                                    lowWad = true;
                                    move = true;
                                    destination = wad;
                                }
                            }

                            // With no wad nearby, the AI goes for a gold coin, or a red coin when
                            // no gold coins exist.
                            if (!lowWad)
                            {
                                if (ScreenManager.Coins.Count > 0)
                                {
                                    destination = ScreenManager.Coins[NextCoin(aiPlayers[i].Position)].Position;
                                    move = true;
                                }
                                else if (ScreenManager.RCoins.Count > 0)
                                {
                                    destination = ScreenManager.RCoins[NextDebtCoin(aiPlayers[i].Position)].Position;
                                    move = true;
                                }
                            }

                            // Once Debt reaches DEBTDUMPAT, the AI waits DEBTDUMPWAIT seconds
                            // between rolls. On each roll it switches to Dump when NextDouble
                            // exceeds DEBTDUMPPROBABILITY, so that value is the chance of not
                            // dumping on a roll.
                            if (aiPlayers[i].Debt >= aiPlayers[i].DEBTDUMPAT)
                            {
                                if (aiPlayers[i].DebtDumpElapsed > aiPlayers[i].DEBTDUMPWAIT)
                                {
                                    aiPlayers[i].DebtDumpElapsed = 0;
                                    if (random.NextDouble() > aiPlayers[i].DEBTDUMPPROBABILITY)
                                    {
                                        aiPlayers[i].CurrentAction = AIActions.Dump;
                                    }
                                }
                                else
                                {
                                    aiPlayers[i].DebtDumpElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
                                }
                            }

                            // An AI tries at most two bail-outs per round, only with more than
                            // MINJUNKBONDS, only after TimeTillNextBailOut has reached 10 seconds,
                            // and never while it is the leader. The 0.0001 threshold lets almost
                            // every roll pass.
                            if (aiPlayers[i].BailOutAttempts < 2 && aiPlayers[i].JunkBonds > ScreenManager.MINJUNKBONDS)
                            {
                                if (aiPlayers[i].TimeTillNextBailOut >= 10f)
                                {
                                    if (leader != aiPlayers[i].GamerTag && random.NextDouble() > 0.0001f)
                                    {
                                        aiPlayers[i].BailOutAttempts++;
                                        aiPlayers[i].CurrentAction = AIActions.BailOut;
                                    }
                                }
                                else
                                {
                                    aiPlayers[i].TimeTillNextBailOut += (float)gameTime.ElapsedGameTime.TotalSeconds;
                                }
                            }
                        }
                        else if (aiPlayers[i].CurrentAction == AIActions.Dump)
                        {
                            // DestinationBank equal to Vector3.Zero means no target yet. The first
                            // Dump frame only chooses a bank and an amount, and walking starts on
                            // the next frame.
                            if (aiPlayers[i].DestinationBank != Vector3.Zero)
                            {
                                destination = aiPlayers[i].DestinationBank;
                                move = true;
                                if (Vector3.Distance(aiPlayers[i].Position, aiPlayers[i].DestinationBank) <= AVATARCLOSEENOUGHDISTANCE)
                                {
                                    aiPlayers[i].CurrentAction = AIActions.Dumping;
                                }
                            }
                            else
                            {
                                // Picks any participant's corner except index currentPlayer, which
                                // at this point counts the humans plus the AI already processed
                                // this frame.
                                aiPlayers[i].DestinationBank = GetRandomBank(currentPlayer);

                                // Dumps at least MINDUMP in 100-unit steps. For example, with
                                // MINDUMP 200 and Debt 700, random.Next(3, 6) gives 3 to 5, so 500
                                // to 700 is dumped. If Debt is not above MINDUMP + 200, all of it
                                // is dumped.
                                if (aiPlayers[i].Debt > aiPlayers[i].MINDUMP + (2 * BADDEBTVALUE))
                                    aiPlayers[i].amountToDump = aiPlayers[i].MINDUMP + ((random.Next((aiPlayers[i].MINDUMP / BADDEBTVALUE) + 1, ((aiPlayers[i].Debt - aiPlayers[i].MINDUMP) / BADDEBTVALUE) + 1)) * BADDEBTVALUE);
                                else
                                    aiPlayers[i].amountToDump = aiPlayers[i].Debt;
                            }
                        }
                        else if (aiPlayers[i].CurrentAction == AIActions.Dumping)
                        {
                            // One step happens every TIMEBETWEENDUMPS seconds. The target's corner
                            // index is found by matching DestinationBank against
                            // bankStartPositions, and the owner is then found by counting humans
                            // and then AI in the same order used to hand out banks.
                            if (aiPlayers[i].timeSinceLastDump >= aiPlayers[i].TIMEBETWEENDUMPS)
                            {
                                int bankDumpedAt = 0;
                                for (int j = 0; j < bankStartPositions.Length; j++)
                                {
                                    if (aiPlayers[i].DestinationBank == bankStartPositions[j])
                                    {
                                        bankDumpedAt = j;
                                    }
                                }

                                int bankpos = 0;
                                foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
                                {
                                    if (IsTakingPart(signedInGamer.Gamertag))
                                    {
                                        AvatarDude player = signedInGamer.Tag as AvatarDude;
                                        if (bankpos == bankDumpedAt)
                                        {
                                            // Once the planned amount is used up, the AI returns
                                            // to Collect with its target and dump timer cleared.
                                            if (aiPlayers[i].amountToDump <= 0)
                                            {
                                                aiPlayers[i].CurrentAction = AIActions.Collect;
                                                aiPlayers[i].DestinationBank = Vector3.Zero;
                                                aiPlayers[i].timeSinceLastDump = 0;
                                                aiPlayers[i].amountToDump = 0;
                                                break;
                                            }

                                            player.JunkBonds += OFFLOADEDDEBTVALUE;
                                            aiPlayers[i].Debt -= BADDEBTVALUE;
                                            aiPlayers[i].amountToDump -= BADDEBTVALUE;

                                            ScreenManager.SoundBank.PlayCue("coins");

                                            aiPlayers[i].timeSinceLastDump = 0;
                                            bankpos++;
                                            break;
                                        }
                                        bankpos++;
                                    }
                                }

                                // bankpos carries on from the human count, so the n-th AI here
                                // matches corner index humans + n.
                                foreach (AvatarDude aidude in aiPlayers)
                                {
                                    if (bankpos == bankDumpedAt)
                                    {
                                        if (aiPlayers[i].amountToDump <= 0)
                                        {
                                            aiPlayers[i].CurrentAction = AIActions.Collect;
                                            aiPlayers[i].DestinationBank = Vector3.Zero;
                                            aiPlayers[i].timeSinceLastDump = 0;
                                            aiPlayers[i].amountToDump = 0;
                                            break;
                                        }

                                        aidude.JunkBonds += OFFLOADEDDEBTVALUE;
                                        aiPlayers[i].Debt -= BADDEBTVALUE;
                                        aiPlayers[i].amountToDump -= BADDEBTVALUE;

                                        ScreenManager.SoundBank.PlayCue("coins");

                                        aiPlayers[i].timeSinceLastDump = 0;
                                        break;
                                    }
                                    bankpos++;
                                }
                            }
                            else
                            {
                                aiPlayers[i].timeSinceLastDump += (float)gameTime.ElapsedGameTime.TotalSeconds;
                            }
                        }
                        else if (aiPlayers[i].CurrentAction == AIActions.BailOut)
                        {
                            // Outside the zone the AI walks toward the central bank's X and Z.
                            // Inside, it stays where it is while the rest of this branch runs.
                            BoundingSphere aiPlayerBS = aiPlayers[i].PlayerSphere;
                            if (aiPlayerBS.Intersects(centralBankBox))
                            {
                                destination = aiPlayers[i].Position;

                                foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
                                {
                                    if (IsTakingPart(signedInGamer.Gamertag))
                                    {
                                        AvatarDude player = signedInGamer.Tag as AvatarDude;
                                        BoundingSphere pSphere = player.PlayerSphere;
                                        if (pSphere.Intersects(centralBankBox))
                                        {
                                            // A human in the zone is only knocked back if their
                                            // own bail-out timer has started. Their timer resets
                                            // and a cross is shown.
                                            if (player.TimeInBailOutZone > 0.000001f)
                                            {
                                                player.TimeInBailOutZone = 0;
                                                ScreenManager.SoundBank.PlayCue("bailout blocked");
                                                player.IsCrossShowing = true;
                                                player.DisplayStatusTimer = ScreenManager.DISPLAYSTATUSFOR;
                                            }
                                        }
                                        signedInGamer.Tag = player;
                                    }
                                }

                                // Any other AI in the zone loses its progress and is sent back to
                                // Collect.
                                foreach (AvatarDude aidude in aiPlayers)
                                {
                                    if (aidude.GamerTag != aiPlayers[i].GamerTag)
                                    {
                                        BoundingSphere pSphere = aidude.PlayerSphere;
                                        if (pSphere.Intersects(centralBankBox))
                                        {
                                            aidude.TimeInBailOutZone = 0;
                                            aidude.CurrentAction = AIActions.Collect;
                                            ScreenManager.SoundBank.PlayCue("bailout blocked");
                                            aidude.IsCrossShowing = true;
                                            aidude.DisplayStatusTimer = ScreenManager.DISPLAYSTATUSFOR;
                                        }
                                    }
                                }

                                // Time in the zone builds up across frames. On reaching
                                // REQUIREDTIMEINBAILOUTZONE, junk bonds are wiped, a tick is shown
                                // and the AI returns to Collect.
                                aiPlayers[i].TimeInBailOutZone += (float)gameTime.ElapsedGameTime.TotalSeconds;

                                if (aiPlayers[i].TimeInBailOutZone >= ScreenManager.REQUIREDTIMEINBAILOUTZONE)
                                {
                                    ScreenManager.SoundBank.PlayCue("bail out");
                                    aiPlayers[i].IsTickShowing = true;
                                    aiPlayers[i].DisplayStatusTimer = ScreenManager.DISPLAYSTATUSFOR;
                                    aiPlayers[i].TimeInBailOutZone = 0;
                                    aiPlayers[i].JunkBonds = 0;
                                    aiPlayers[i].CurrentAction = AIActions.Collect;
                                }
                            }
                            else
                            {
                                destination = new Vector3(ScreenManager.CentralBank.Position.X, aiPlayers[i].Position.Y, ScreenManager.CentralBank.Position.Z);
                                move = true;
                            }
                        }

                        if (move)
                        {
                            // Movement stays on the ground plane. The step is the unit direction
                            // times Speed, for example 0.07 units per update.
                            destination.Y = aiPlayers[i].Position.Y;
                            direction = Vector3.Normalize(destination - aiPlayers[i].Position);
                            aiPlayers[i].Position += direction * aiPlayers[i].Speed;
                        }

                        // The facing vector uses X and negated Z, matching the thumbstick vector
                        // that HandlePlayerInput passes for humans.
                        aiPlayers[i].UpdateAvatarMovement(gameTime, new Vector2(direction.X, -direction.Z));
                    }
                    else
                    {
                        aiPlayers[i].UpdateAvatarMovement(gameTime, Vector2.Zero);
                    }

                    aiPlayers[i].Update(gameTime, currentCamera, aspectRatio, false);

                    // Score uses the same Cash - Debt - JunkBonds formula as humans, so both sort
                    // in one list.
                    playerScores.Add(new PlayerScore(aiPlayers[i].GamerTag, PlayerScore.PlayerTypes.AI, aiPlayers[i].Cash - aiPlayers[i].Debt - aiPlayers[i].JunkBonds));

                    // Each processed AI takes the next card slot after the humans, so the four
                    // slots cover at most four participants together.
                    scoreCards[currentPlayer].Update(gameTime, ScreenManager.GraphicsDevice, spriteBatch, aiPlayers[i]);
                    aiPlayers[i].ScoreCard = scoreCards[currentPlayer].CurrentFrame;

                    aiPlayers[i] = aiDude;

                    currentPlayer++;
                }
            }
        }

        /// <summary>
        /// Pause requests are checked for all pads first. Player moves are ignored during the
        /// post-sniper pause, and while a fart is active only its collector's input is handled.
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
                if (postSniperPause <= 0f)
                {
                    foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
                    {
                        if (IsTakingPart(signedInGamer.Gamertag))
                        {
                            if ((!ScreenManager.TheFart.IsActive) || (ScreenManager.TheFart.IsActive && fartCollector == signedInGamer.Gamertag))
                            {
                                HandlePlayerInput(input, signedInGamer.PlayerIndex, signedInGamer, gameTime);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the screen is inactive, when pausing, during the countdown or when
        /// the gamer has no avatar. Otherwise it applies stick movement and trigger zoom, handles X
        /// to dump debt and Y to bail out, and returns true.
        /// </summary>
        private bool HandlePlayerInput(InputState input, PlayerIndex playerIndex, SignedInGamer gamer, GameTime gameTime)
        {
            if (IsActive)
            {
                GamePadState gamePadState = input.CurrentGamePadStates[(int)playerIndex];

                PlayerIndex player;
                // A pad that was connected last frame but is not now counts as a pause request for
                // that player.
                bool gamePadDisconnected = !gamePadState.IsConnected &&
                                            input.GamePadWasConnected[(int)playerIndex];

                if (input.IsPauseGame(playerIndex) || gamePadDisconnected)
                {
                    ScreenManager.AddScreen(new PauseMenuScreen(), playerIndex);
                    return false;
                }

                if (startOfGamePauseElapsed < STARTOFGAMEPAUSE)
                {
                    return false;
                }

                AvatarDude player1 = gamer.Tag as AvatarDude;

                if (player1 == null)
                {
                    return false;
                }

                if (!gameOver)
                {
                    // The stick moves the avatar first. If its sphere then lies outside the play
                    // area, the move is applied again through the three-argument overload with
                    // true.
                    player1.UpdateAvatarMovement(gameTime, input.CurrentGamePadStates[(int)playerIndex].ThumbSticks.Left);

                    BoundingSphere playerBoundingSphere = player1.PlayerSphere;

                    if (!playerBoundingSphere.Intersects(playAreaBox))
                    {
                        player1.UpdateAvatarMovement(gameTime, input.CurrentGamePadStates[(int)playerIndex].ThumbSticks.Left, true);
                    }

                    // A new D-pad press takes the frame, and zoom, X and Y handling are skipped
                    // until the next frame.
                    if (input.IsNewButtonPress(Buttons.DPadUp, playerIndex, out player))
                    {
                    }
                    else if (input.IsNewButtonPress(Buttons.DPadDown, playerIndex, out player))
                    {
                    }
                    else if (input.IsNewButtonPress(Buttons.DPadLeft, playerIndex, out player))
                    {
                    }
                    else if (input.IsNewButtonPress(Buttons.DPadRight, playerIndex, out player))
                    {
                    }
                    else
                    {
                        // Left trigger minus right trigger, each from 0 to 1, is added to the
                        // camera height and clamped to 10 to 25. For example, a full left trigger
                        // raises the height from 15 to 16 in one frame.
                        float zoom = input.CurrentGamePadStates[(int)playerIndex].Triggers.Left - input.CurrentGamePadStates[(int)playerIndex].Triggers.Right;

                        if (zoom != 0)
                        {
                            currentCamera.Position.Y += zoom;

                            currentCamera.Position.Y = MathHelper.Clamp(currentCamera.Position.Y, MINZOOM, MAXZOOM);
                            ScreenManager.View = Matrix.CreateLookAt(currentCamera.Position, currentCamera.Target, currentCamera.Up);
                        }

                        // Each X press moves one 100-unit debt step onto every other bank the
                        // player's sphere touches, human or AI, as long as Debt is still at least
                        // 100 before each step.
                        if (input.IsNewButtonPress(Buttons.X, playerIndex, out player))
                        {
                            foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
                            {
                                if (IsTakingPart(signedInGamer.Gamertag))
                                {
                                    AvatarDude player2 = signedInGamer.Tag as AvatarDude;
                                    if (player2.GamerTag != player1.GamerTag)
                                    {
                                        BoundingSphere playerBS = player1.PlayerSphere;
                                        if (playerBS.Intersects(player2.BankSphere))
                                        {
                                            if (player1.Debt >= BADDEBTVALUE)
                                            {
                                                player1.Debt -= BADDEBTVALUE;
                                                player2.JunkBonds += OFFLOADEDDEBTVALUE;
                                                ScreenManager.SoundBank.PlayCue("coins");
                                            }
                                        }
                                    }
                                }
                            }
                            foreach (AvatarDude aiDude in aiPlayers)
                            {
                                BoundingSphere playerBS = player1.PlayerSphere;
                                if (playerBS.Intersects(aiDude.BankSphere))
                                {
                                    if (player1.Debt >= BADDEBTVALUE)
                                    {
                                        player1.Debt -= BADDEBTVALUE;
                                        aiDude.JunkBonds += OFFLOADEDDEBTVALUE;
                                        ScreenManager.SoundBank.PlayCue("coins");
                                    }
                                }
                            }
                        }

                        // Y must be held on both this frame and the last. A fresh press goes to
                        // the else branch and resets the timer, so each attempt starts from zero.
                        // Releasing Y leaves the timer as it is.
                        if (input.CurrentGamePadStates[(int)playerIndex].Buttons.Y == ButtonState.Pressed)
                        {
                            if (input.LastGamePadStates[(int)playerIndex].Buttons.Y == ButtonState.Pressed)
                            {
                                // While holding Y in the zone, every other human and AI in the
                                // zone is blocked, whether or not this player has enough junk
                                // bonds.
                                if (player1.CentralBankIntersect)
                                {
                                    foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
                                    {
                                        if (IsTakingPart(signedInGamer.Gamertag))
                                        {
                                            AvatarDude player2 = signedInGamer.Tag as AvatarDude;
                                            if (player2.GamerTag != player1.GamerTag)
                                            {
                                                BoundingSphere p2Sphere = player2.PlayerSphere;
                                                if (p2Sphere.Intersects(centralBankBox))
                                                {
                                                    player2.TimeInBailOutZone = 0;
                                                    ScreenManager.SoundBank.PlayCue("bailout blocked");
                                                    player2.IsCrossShowing = true;
                                                    player2.DisplayStatusTimer = ScreenManager.DISPLAYSTATUSFOR;
                                                }
                                            }
                                            signedInGamer.Tag = player2;
                                        }
                                    }

                                    foreach (AvatarDude aidude in aiPlayers)
                                    {
                                        if (aidude.PlayerSphere.Intersects(centralBankBox))
                                        {
                                            aidude.TimeInBailOutZone = 0;
                                            aidude.CurrentAction = AIActions.Collect;
                                            ScreenManager.SoundBank.PlayCue("bailout blocked");
                                            aidude.IsCrossShowing = true;
                                            aidude.DisplayStatusTimer = ScreenManager.DISPLAYSTATUSFOR;
                                        }
                                    }

                                    // A human needs at least MINJUNKBONDS to make progress, while
                                    // an AI needs more than that amount. Completing the hold
                                    // clears junk bonds, shows a tick and pays out any mini-game
                                    // winnings.
                                    if (player1.JunkBonds >= ScreenManager.MINJUNKBONDS)
                                    {
                                        player1.TimeInBailOutZone += (float)gameTime.ElapsedGameTime.TotalSeconds;

                                        if (player1.TimeInBailOutZone >= ScreenManager.REQUIREDTIMEINBAILOUTZONE)
                                        {
                                            ScreenManager.SoundBank.PlayCue("bail out");
                                            player1.IsTickShowing = true;
                                            player1.DisplayStatusTimer = ScreenManager.DISPLAYSTATUSFOR;
                                            player1.TimeInBailOutZone = 0;
                                            player1.JunkBonds = 0;

                                            foreach (MiniGameScore score in ScreenManager.MiniGameScores)
                                            {
                                                if (score.GamerTag == player1.GamerTag)
                                                {
                                                    if (score.Score > 0)
                                                    {
                                                        player1.Cash += score.Score;
                                                        score.Score = 0;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                player1.TimeInBailOutZone = 0f;
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }

        private void ReadPlayerInputs(AvatarDude player, PlayerIndex playerIndex)
        {
            GamePadState gamePadState = GamePad.GetState(playerIndex);
            KeyboardState keyboardState = Keyboard.GetState(playerIndex);
        }

        private bool IsActive
        {
            get { return base.IsActive; }
        }

        /// <summary>
        /// Clears to gray, then draws the skull overlay if needed, humans with head markers, AI,
        /// coins and power-up icons. The arena, score cards and clock are drawn only when neither
        /// the skull nor the sniper is active; otherwise a limbo message is shown. The transition
        /// fade is applied last.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Gray, 0, 0);

            if (ScreenManager.TheSkull.IsActive)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                if (showZombieFor > 0)
                {
                    spriteBatch.Draw(ScreenManager.ZombieBg, ScreenManager.ViewPortRect, Color.White);
                }
                else
                {
                    spriteBatch.Draw(ScreenManager.LimboBg, ScreenManager.ViewPortRect, Color.White);
                    // Seconds left in limbo, truncated. For example, TimeActive 3.4 shows 11. It
                    // is centered at the top of the title-safe area.
                    int timeInLimbo = (int)(15f - ScreenManager.TheSkull.TimeActive);
                    Viewport viewPort = ScreenManager.GraphicsDevice.Viewport;
                    Vector2 measurement = new Vector2((viewPort.TitleSafeArea.X + ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Width / 2) - (calibri28.MeasureString(timeInLimbo.ToString()).X / 2), ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Y);
                    spriteBatch.DrawString(calibri28, timeInLimbo.ToString(), measurement, Color.YellowGreen);
                }
                spriteBatch.End();
            }

            foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
            {
                if (IsTakingPart(signedInGamer.Gamertag))
                {
                    AvatarDude player = signedInGamer.Tag as AvatarDude;

                    player.Draw(gameTime, true);

                    // A head marker has priority: tick, then cross, then the bail-out countdown or
                    // Y prompt. The X prompt can appear alongside the bail-out marker.
                    if (player.IsTickShowing)
                    {
                        // The position is divided by the scale because the matching DrawModel
                        // overload applies translation before scale. With scale 0.05, a point (2,
                        // 2.4, 0) is passed as (40, 48, 0) and scaled back to (2, 2.4, 0).
                        DrawModel(GetMatrixTransforms(ScreenManager.Tick), ScreenManager.Tick, Vector3.Zero, (player.Position + new Vector3(0, player.Description.Height * 1.35f, 0)) / 0.05f, 0.05f);
                    }
                    else if (player.IsCrossShowing)
                    {
                        DrawModel(GetMatrixTransforms(ScreenManager.Cross), ScreenManager.Cross, Vector3.Zero, (player.Position + new Vector3(0, player.Description.Height * 1.35f, 0)) / 0.05f, 0.05f);
                    }
                    else
                    {
                        if (player.JunkBonds > 0 && player.CentralBankIntersect)
                        {
                            // The digit is 5 minus the whole seconds held. Times from 0.75 to 0.99
                            // show 5 (Numbers[4]) and 1.x shows 4 (Numbers[3]). Under 0.75 seconds
                            // the Y prompt model is shown instead.
                            if (player.TimeInBailOutZone >= 0.75f)
                            {
                                int showNumber = (5 - (int)player.TimeInBailOutZone);
                                DrawModel(GetMatrixTransforms(ScreenManager.Numbers[showNumber - 1]), ScreenManager.Numbers[showNumber - 1], Vector3.Zero, (player.Position + new Vector3(0f, player.Description.Height * 1.35f, 0)) / 0.1f, 0.1f);
                            }
                            else
                            {
                                DrawModel(GetMatrixTransforms(ScreenManager.YModel), ScreenManager.YModel, Vector3.Zero, (player.Position + new Vector3(0, player.Description.Height * 1.35f, 0)) / 0.05f, 0.05f);
                            }
                        }
                        // The X prompt shows when the player has debt to dump and is touching
                        // another participant's bank, as set by CheckCollisions.
                        if (player.Debt > 0 && player.OtherBankIntersect)
                        {
                            DrawModel(GetMatrixTransforms(ScreenManager.XModel), ScreenManager.XModel, Vector3.Zero, (player.Position + new Vector3(0, player.Description.Height * 1.35f, 0)) / 0.05f, 0.05f);
                        }
                    }
                }
            }

            DrawAI(gameTime);

            DrawCoins();

            // Power-up icons are drawn wherever their models were placed, for as long as they are
            // visible and not yet collected.
            if (ScreenManager.TheSkull.IsVisible)
                DrawModel(ScreenManager.Skull);
            if (ScreenManager.TheSniper.IsVisible)
                DrawModel(ScreenManager.Sniper);
            if (ScreenManager.TheFart.IsVisible)
                DrawModel(ScreenManager.Fart);
            if (ScreenManager.TheInvader.IsVisible)
                DrawModel(ScreenManager.Invader);

            if (!ScreenManager.TheSkull.IsActive && !ScreenManager.TheSniper.IsActive)
            {
                DrawModel(ScreenManager.Background);

                DrawModel(ScreenManager.CentralBank);

                float y = 0;

                // Each Building1 copy is turned 90 degrees more than the one before. y goes back
                // to zero before the other building loops, which draw with the model's own Y
                // rotation.
                foreach (Vector3 position in ScreenManager.Building1Positions)
                {
                    DrawModel(ScreenManager.Building1, position, ScreenManager.Building1.Rotation.Y + y, ref ScreenManager.Building1Transforms);
                    y += MathHelper.ToRadians(90f);
                }

                y = 0f;

                foreach (Vector3 position in ScreenManager.Building2Positions)
                {
                    DrawModel(ScreenManager.Building2, position, ScreenManager.Building2.Rotation.Y + y, ref ScreenManager.Building2Transforms);
                }

                y = 0f;

                foreach (Vector3 position in ScreenManager.Building3Positions)
                {
                    DrawModel(ScreenManager.Building3, position, ScreenManager.Building3.Rotation.Y + y, ref ScreenManager.Building3Transforms);
                }
                
                DrawModel(ScreenManager.TJunction);
                DrawModel(ScreenManager.TopTJunction);

                for (int i = 0; i < ScreenManager.StraightRoadPositions.Count; i++)
                {
                    DrawModel(ScreenManager.StraightRoad, ScreenManager.StraightRoadPositions[i], ScreenManager.StraightRoadRotations[i], ref ScreenManager.StraightRoadTransforms);
                }

                for (int i = 0; i < ScreenManager.PavementPositions.Count; i++)
                {
                    DrawModel(ScreenManager.Pavement, ScreenManager.PavementPositions[i], ScreenManager.Pavement.Rotation.Y, ref ScreenManager.PavementTransforms);
                }

                for (int i = 0; i < ScreenManager.RoadBlockPositions.Count; i++)
                {
                    DrawModel(ScreenManager.RoadBlockPanel, ScreenManager.RoadBlockPositions[i], ScreenManager.RoadBlockPanel.Rotation.Y, ref ScreenManager.RoadBlockTransforms);
                }

                for (int i = 0; i < ScreenManager.RobotPositions.Count; i++)
                {
                    DrawModel(ScreenManager.Robot, ScreenManager.RobotPositions[i], ScreenManager.RobotRotations[i], ref ScreenManager.RobotTransforms);
                }

                for (int i = 0; i < ScreenManager.WadPositions.Count; i++)
                {
                    if (ScreenManager.TheSkull.IsActive)
                        DrawModel(ScreenManager.RedWad, ScreenManager.WadPositions[i], ScreenManager.RedWad.Rotation.Y, ref ScreenManager.RedWadTransforms);
                    else
                        DrawModel(ScreenManager.Wad, ScreenManager.WadPositions[i], ScreenManager.Wad.Rotation.Y, ref ScreenManager.WadTransforms);
                }

                for (int i = 0; i < ScreenManager.RedWadPositions.Count; i++)
                {
                    DrawModel(ScreenManager.RedWad, ScreenManager.RedWadPositions[i], ScreenManager.RedWad.Rotation.Y, ref ScreenManager.RedWadTransforms);
                }

                foreach (Object3D obj in ScreenManager.Suvs)
                {
                    DrawModel(obj);
                }

                DrawCrowd(gameTime);

                DrawBanks();

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                // Score cards are placed by rank, since playerScores is sorted. The matching
                // avatar is found by name among humans or AI, and a card is skipped until its
                // first frame has been rendered.
                for (int i = 0; i < playerScores.Count; i++)
                {
                    switch (playerScores[i].PlayerType)
                    {
                        case PlayerScore.PlayerTypes.Player:
                            foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
                            {
                                if (IsTakingPart(signedInGamer.Gamertag) && signedInGamer.Gamertag == playerScores[i].Player)
                                {
                                    AvatarDude player = signedInGamer.Tag as AvatarDude;
                                    if (player.ScoreCard != null)
                                    {
                                        spriteBatch.Draw(player.ScoreCard, scorePositions[i], Color.White);
                                        break;
                                    }
                                }
                            }
                            break;
                        case PlayerScore.PlayerTypes.AI:
                            foreach (AvatarDude aiPlayer in aiPlayers)
                            {
                                if (aiPlayer.GamerTag == playerScores[i].Player)
                                {
                                    if (aiPlayer.ScoreCard != null)
                                    {
                                        spriteBatch.Draw(aiPlayer.ScoreCard, scorePositions[i], Color.White);
                                        break;
                                    }
                                }
                            }
                            break;
                    }
                }

                // The clock shows whole seconds, truncated, centered at the top of the title-safe
                // area.
                int gameTimeAsInt = (int)gameTimeLeft;

                Viewport viewPort = ScreenManager.GraphicsDevice.Viewport;
                Vector2 measurement = new Vector2((viewPort.TitleSafeArea.X + ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Width / 2) - (calibri28.MeasureString(gameTimeAsInt.ToString()).X / 2), ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Y);

                spriteBatch.DrawString(calibri28, gameTimeAsInt.ToString(), measurement, Color.YellowGreen);

                if (startOfGamePauseElapsed < STARTOFGAMEPAUSE)
                {
                    // Truncation gives the shown count. Elapsed 0.3 shows 4 and elapsed 4.2 shows
                    // 0, which is replaced by "GO!".
                    int showNumber = (int)(STARTOFGAMEPAUSE - startOfGamePauseElapsed);
                    string showText = showNumber.ToString();
                    if (showText == "0")
                        showText = "GO!";

                    spriteBatch.DrawString(calibri70, showText, new Vector2((ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.X + ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Width / 2) - (calibri70.MeasureString(showText).X / 2), (ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Y + ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Height / 2) - (calibri70.MeasureString(showText).Y / 2)), Color.YellowGreen);
                }
                
                spriteBatch.End();
            }
            else
            {
                // The limbo caption waits until the zombie-image phase is over, matching the
                // background switch above.
                if (showZombieFor <= 0)
                {
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                    string message = "You are in Limbo!";
                    spriteBatch.DrawString(
                        ghastlyPanic40,
                        message,
                        new Vector2((ScreenManager.ViewPort.Width - ghastlyPanic40.MeasureString(message).X) / 2, (float)ScreenManager.ViewPort.TitleSafeArea.Y),
                        Color.White);

                    spriteBatch.End();
                }
            }

            // While the screen is transitioning, the back buffer is darkened by the inverse of the
            // transition alpha.
            if (TransitionPosition > 0)
            {
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }
        }

        /// <summary>
        /// Allocates a new bone array on each call and fills it with the model's absolute bone
        /// transforms.
        /// </summary>
        Matrix[] GetMatrixTransforms(Model model)
        {
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            return transforms;
        }

        /// <summary>
        /// Draws each participant's bank, bowler hat and flag pole in humans-then-AI order, using a
        /// 1-based corner counter. Corners 1 and 3 are the left-hand banks, turned 180 degrees and
        /// using the left hat offset. Corners 3 and 4 are the back row, where the hat's Z offset is
        /// multiplied by -2.285.
        /// </summary>
        void DrawBanks()
        {
            int bankPosition = 1;
            foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
            {
                if (IsTakingPart(signedInGamer.Gamertag))
                {
                    AvatarDude player = signedInGamer.Tag as AvatarDude;
                    Matrix[] transforms = new Matrix[player.BankModel.Bones.Count];
                    player.BankModel.CopyAbsoluteBoneTransformsTo(transforms);
                    
                    Vector3 rot = Vector3.Zero;
                    Vector3 hatOffSet = ScreenManager.BowlerOffsetRight;

                    if (bankPosition == 1 || bankPosition == 3)
                    {
                        rot.Y += MathHelper.ToRadians(180f);
                        hatOffSet = ScreenManager.BowlerOffsetLeft;
                    }

                    if (bankPosition == 3 || bankPosition == 4)
                    {
                        hatOffSet.Z *= -2.285f;
                    }

                    // Dividing by BankScale cancels the translate-then-scale order in DrawModel,
                    // so the bank lands on BankPosition. The hat is placed the same way at
                    // BankPosition plus its offset.
                    DrawModel(transforms, player.BankModel, rot, player.BankPosition / player.BankScale, player.BankScale);
                    DrawModel(GetMatrixTransforms(ScreenManager.BowlerHat), ScreenManager.BowlerHat, new Vector3(0, MathHelper.ToRadians(90f), 0), player.BankPosition / player.BankScale + (hatOffSet / COINSCALE), COINSCALE);

                    DrawFlagPoles(player.BankPosition, player.FlagIndex, GetMatrixTransforms(ScreenManager.FlagPole.Model));

                    bankPosition++;
                }
            }

            foreach (AvatarDude aiPlayer in aiPlayers)
            {
                Matrix[] transforms = new Matrix[aiPlayer.BankModel.Bones.Count];
                aiPlayer.BankModel.CopyAbsoluteBoneTransformsTo(transforms);
                
                Vector3 rot = Vector3.Zero;
                Vector3 hatOffSet = ScreenManager.BowlerOffsetRight;

                if (bankPosition == 1 || bankPosition == 3)
                {
                    rot.Y += MathHelper.ToRadians(180f);

                    hatOffSet = ScreenManager.BowlerOffsetLeft;
                }

                if (bankPosition == 3 || bankPosition == 4)
                {
                    hatOffSet.Z *= -2.285f;
                }

                DrawModel(transforms, aiPlayer.BankModel, rot, aiPlayer.BankPosition / aiPlayer.BankScale, aiPlayer.BankScale);
                DrawModel(GetMatrixTransforms(ScreenManager.BowlerHat), ScreenManager.BowlerHat, new Vector3(0, MathHelper.ToRadians(90f), 0), aiPlayer.BankPosition / aiPlayer.BankScale + (hatOffSet / COINSCALE), COINSCALE);

                DrawFlagPoles(aiPlayer.BankPosition, aiPlayer.FlagIndex, GetMatrixTransforms(ScreenManager.FlagPole.Model));

                bankPosition++;
            }
        }

        /// <summary>
        /// Uses the usual scale, rotate, translate order, so the given position is used as it is.
        /// Meshes whose texture is 320 pixels wide receive the participant's flag texture, and the
        /// others keep their own.
        /// </summary>
        void DrawFlagPoles(Vector3 position, int flagIndex, Matrix[] transforms)
        {
            // Draw the model. A model can have multiple meshes, so loop.
            foreach (ModelMesh mesh in ScreenManager.FlagPole.Model.Meshes)
            {
                // This is where the mesh orientation is set, as well 
                // as our camera and projection.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(ScreenManager.FlagPole.Scale) * Matrix.CreateRotationY(ScreenManager.FlagPole.Rotation.Y) * Matrix.CreateTranslation(position);
                    if (effect.Texture.Width == 320)
                        effect.Texture = ScreenManager.FlagTextures[flagIndex];
                    effect.View = ScreenManager.View;
                    effect.Projection = ScreenManager.Projection;
                }
                // Draw the mesh, using the effects set above.
                mesh.Draw();
            }
        }

        /// <summary>
        /// Gold coins are drawn with the red-coin meshes while the skull is active, to match
        /// CheckCollisions counting them as debt. Red coins always use their own model and bone
        /// transforms.
        /// </summary>
        void DrawCoins()
        {
            Matrix[] transforms = new Matrix[ScreenManager.Coin.Bones.Count];
            ScreenManager.Coin.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (CoinStats coinStats in ScreenManager.Coins)
            {
                if (ScreenManager.TheSkull.IsActive)
                {
                    // Draw the model. A model can have multiple meshes, so loop.
                    foreach (ModelMesh mesh in ScreenManager.RCoin.Meshes)
                    {

                        // This is where the mesh orientation is set, as well 
                        // as our camera and projection.
                        foreach (BasicEffect effect in mesh.Effects)
                        {
                            effect.EnableDefaultLighting();
                            effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(COINSCALE) * Matrix.CreateRotationY(coinStats.Rotation.Y) * Matrix.CreateTranslation(coinStats.Position);
                            effect.View = ScreenManager.View;
                            effect.Projection = ScreenManager.Projection;
                        }
                        // Draw the mesh, using the effects set above.
                        mesh.Draw();
                    }
                }
                else
                {
                    // Draw the model. A model can have multiple meshes, so loop.
                    foreach (ModelMesh mesh in ScreenManager.Coin.Meshes)
                    {

                        // This is where the mesh orientation is set, as well 
                        // as our camera and projection.
                        foreach (BasicEffect effect in mesh.Effects)
                        {
                            effect.EnableDefaultLighting();
                            effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(COINSCALE) * Matrix.CreateRotationY(coinStats.Rotation.Y) * Matrix.CreateTranslation(coinStats.Position);
                            effect.View = ScreenManager.View;
                            effect.Projection = ScreenManager.Projection;
                        }
                        // Draw the mesh, using the effects set above.
                        mesh.Draw();
                    }
                }
            }

            transforms = new Matrix[ScreenManager.RCoin.Bones.Count];
            ScreenManager.RCoin.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (CoinStats coinStats in ScreenManager.RCoins)
            {
                // Draw the model. A model can have multiple meshes, so loop.
                foreach (ModelMesh mesh in ScreenManager.RCoin.Meshes)
                {

                    // This is where the mesh orientation is set, as well 
                    // as our camera and projection.
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.EnableDefaultLighting();
                        effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(COINSCALE) * Matrix.CreateRotationY(coinStats.Rotation.Y) * Matrix.CreateTranslation(coinStats.Position);
                        effect.View = ScreenManager.View;
                        effect.Projection = ScreenManager.Projection;
                    }
                    // Draw the mesh, using the effects set above.
                    mesh.Draw();
                }
            }
        }

        /// <summary>
        /// Applies Y, X and Z rotation, then translation, then scale, so the scale also shrinks the
        /// translation. Callers therefore pass the position divided by the scale.
        /// </summary>
        void DrawModel(Matrix[] transforms, Model model, Vector3 rotation, Vector3 position, float scale)
        {
            // Draw the model. A model can have multiple meshes, so loop.
            foreach (ModelMesh mesh in model.Meshes)
            {
                // This is where the mesh orientation is set, as well 
                // as our camera and projection.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(rotation.Y) * Matrix.CreateRotationX(rotation.X) * Matrix.CreateRotationZ(rotation.Z) * Matrix.CreateTranslation(position) * Matrix.CreateScale(scale);
                    effect.View = ScreenManager.View;
                    effect.Projection = ScreenManager.Projection;
                }
                // Draw the mesh, using the effects set above.
                mesh.Draw();
            }
        }

        /// <summary>
        /// Builds the world matrix from the object's own scale, X, Y and Z rotation and position,
        /// in the usual order, so no position adjustment is needed.
        /// </summary>
        void DrawModel(Object3D theObject)
        {
            Matrix[] transforms = new Matrix[theObject.Model.Bones.Count];
            theObject.Model.CopyAbsoluteBoneTransformsTo(transforms);

            // Draw the model. A model can have multiple meshes, so loop.
            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {

                // This is where the mesh orientation is set, as well 
                // as our camera and projection.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(theObject.Scale) * Matrix.CreateRotationX(theObject.Rotation.X) * Matrix.CreateRotationY(theObject.Rotation.Y) * Matrix.CreateRotationZ(theObject.Rotation.Z) * Matrix.CreateTranslation(theObject.Position);
                    effect.View = ScreenManager.View;
                    effect.Projection = ScreenManager.Projection;
                }
                // Draw the mesh, using the effects set above.
                mesh.Draw();
            }
        }

        /// <summary>
        /// Same as the single-argument overload but places the object at newPosition instead of its
        /// stored position.
        /// </summary>
        void DrawModel(Object3D theObject, Vector3 newPosition)
        {
            Matrix[] transforms = new Matrix[theObject.Model.Bones.Count];
            theObject.Model.CopyAbsoluteBoneTransformsTo(transforms);

            // Draw the model. A model can have multiple meshes, so loop.
            foreach (ModelMesh mesh in theObject.Model.Meshes)
            {

                // This is where the mesh orientation is set, as well 
                // as our camera and projection.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(theObject.Scale) * Matrix.CreateRotationX(theObject.Rotation.X) * Matrix.CreateRotationY(theObject.Rotation.Y) * Matrix.CreateRotationZ(theObject.Rotation.Z) * Matrix.CreateTranslation(newPosition);
                    effect.View = ScreenManager.View;
                    effect.Projection = ScreenManager.Projection;
                }
                // Draw the mesh, using the effects set above.
                mesh.Draw();
            }
        }

        /// <summary>
        /// Takes precomputed bone transforms from the caller and applies only a Y rotation, for the
        /// many repeated scenery pieces drawn each frame.
        /// </summary>
        void DrawModel(Object3D theObject, Vector3 newPosition, float yRotation, ref Matrix[] transforms)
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

        /// <summary>
        /// Nine times in ten, returns the index of the nearest gold coin. Otherwise returns a
        /// random index. Coins farther than 10000 units are never chosen by distance, and index 0
        /// is returned in that case. Callers only call this when coins exist.
        /// </summary>
        int NextCoin(Vector3 position)
        {
            float closestCoin = 10000;
            int closestPos = 0;

            if (random.NextDouble() > CLOSESTCOINPROB)
            {
                closestPos = random.Next(ScreenManager.Coins.Count);
            }
            else
            {
                for (int i = 0; i < ScreenManager.Coins.Count; i++)
                {
                    if (Vector3.Distance(position, ScreenManager.Coins[i].Position) < closestCoin)
                    {
                        closestCoin = Vector3.Distance(position, ScreenManager.Coins[i].Position);
                        closestPos = i;
                    }
                }
            }

            return closestPos;
        }

        /// <summary>
        /// Same selection as NextCoin, over the red coins.
        /// </summary>
        int NextDebtCoin(Vector3 position)
        {
            float closestCoin = 10000;
            int closestPos = 0;

            if (random.NextDouble() > CLOSESTCOINPROB)
            {
                closestPos = random.Next(ScreenManager.RCoins.Count);
            }
            else
            {
                for (int i = 0; i < ScreenManager.RCoins.Count; i++)
                {
                    if (Vector3.Distance(position, ScreenManager.RCoins[i].Position) < closestCoin)
                    {
                        closestCoin = Vector3.Distance(position, ScreenManager.RCoins[i].Position);
                        closestPos = i;
                    }
                }
            }

            return closestPos;
        }

        /// <summary>
        /// Deterministic nearest red coin, with no random choice.
        /// </summary>
        int ClosestDebtCoin(Vector3 position)
        {
            float closestCoin = 10000;
            int closestPos = 0;

            for (int i = 0; i < ScreenManager.RCoins.Count; i++)
            {
                if (Vector3.Distance(position, ScreenManager.RCoins[i].Position) < closestCoin)
                {
                    closestCoin = Vector3.Distance(position, ScreenManager.RCoins[i].Position);
                    closestPos = i;
                }
            }

            return closestPos;
        }

        /// <summary>
        /// Sets up a round. It resets flags, creates fresh power-ups, places score slots, refills
        /// the coins and builds the camera. In trial mode only the first power-up not yet used in a
        /// trial is enabled, checked in the order skull, sniper, fart, invader. Otherwise the
        /// skull, fart and invader each get a coin flip, and the sniper a flip only when more than
        /// one gamer tag is playing.
        /// </summary>
        void LoadAssets()
        {
            ScreenManager.ResetFlagIndexes();

            ScreenManager.TheSkull = new PowerUpObject();
            ScreenManager.TheSkull.Model = ScreenManager.Skull;

            ScreenManager.TheSniper = new PowerUpObject();
            ScreenManager.TheSniper.Model = ScreenManager.Sniper;

            ScreenManager.TheFart = new PowerUpObject();
            ScreenManager.TheFart.Model = ScreenManager.Fart;

            ScreenManager.TheInvader = new PowerUpObject();
            ScreenManager.TheInvader.Model = ScreenManager.Invader;

            if (Guide.IsTrialMode)
            {
                if (!ScreenManager.SkullUsedInTrial)
                {
                    // In trial mode the power-up keeps the Y height from RandomVector3, while the
                    // non-trial setup lifts it to 1.
                    ScreenManager.TheSkull.TimeTillDisplay = (float)random.Next((int)SKULLTOAPPEARIN);
                    ScreenManager.TheSkull.Model.Position = RandomVector3();
                    ScreenManager.TheSkull.ActiveThisRound = true;
                }
                else if (!ScreenManager.SniperUsedInTrial)
                {
                    ScreenManager.TheSniper.TimeTillDisplay = (float)random.Next((int)SNIPETOAPPEARIN);
                    ScreenManager.TheSniper.Model.Position = RandomVector3();
                    ScreenManager.TheSniper.ActiveThisRound = true;
                }
                else if (!ScreenManager.FartUsedInTrial)
                {
                    ScreenManager.TheFart.TimeTillDisplay = (float)random.Next(60, 120);
                    ScreenManager.TheFart.Model.Position = RandomVector3();
                    ScreenManager.TheFart.ActiveThisRound = true;
                }
                else
                {
                    // Any value at or below zero from this range makes UpdateInvader show the
                    // invader on its first check.
                    ScreenManager.TheInvader.TimeTillDisplay = (float)random.Next(-4485, 120);
                    ScreenManager.TheInvader.Model.Position = RandomVector3();
                    ScreenManager.TheInvader.ActiveThisRound = true;
                }
            }
            else
            {
                ToSkullOrNotToSkull();
                ToFartOrNotToFart();
                ToInvadeOrNotToInvade();

                if (gamerTags.Count > 1)
                    ToSnipeOrNotToSnipe();
            }

            int startL = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.X;
            int startT = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Y;

            scorePositions = new Vector2[4];

            scorePositions[0] = new Vector2(startL, startT);
            scorePositions[1] = new Vector2(startL, startT + 100);
            scorePositions[2] = new Vector2(startL, startT + 200);
            scorePositions[3] = new Vector2(startL, startT + 300);

            ScreenManager.Coins = new List<CoinStats>();
            for (int i = 0; i < DISPLAYEDGOLDCOINS; i++)
                AddNewGoldCoin();

            ScreenManager.RCoins = new List<CoinStats>();
            for (int i = 0; i < DISPLAYEDREDCOINS; i++)
                AddNewRedCoin();

            aspectRatio = ScreenManager.GraphicsDevice.Viewport.AspectRatio;
            SetCamera();
        }

        /// <summary>
        /// Rebuilds a fresh main camera at (0, 15, 25) looking at (0, 0, 4.5), assigns it to every
        /// camera field and sets a 45-degree perspective with near 1 and far 10000. Any trigger
        /// zoom is discarded.
        /// </summary>
        void SetCamera()
        {
            mainCamera = new Camera3D();
            mainCamera.Name = "Main Camera";
            mainCamera.Target = new Vector3(0, 0, 0) + new Vector3(0, 0, 4.5f);
            mainCamera.Position = new Vector3(0, MAXZOOM - 10f, MAXZOOM);

            currentCamera = mainCamera;
            targetCamera = mainCamera;
            ScreenManager.View = Matrix.CreateLookAt(currentCamera.Position, currentCamera.Target, currentCamera.Up);
            ScreenManager.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45f), aspectRatio, 1, 10000);
        }

        /// <summary>
        /// A new coin gets a random grid spot and turn and may land on or near an existing coin.
        /// </summary>
        void AddNewGoldCoin()
        {
            CoinStats coin = new CoinStats();
            coin.Position = RandomVector3();
            coin.Rotation = RandomRotation();
            ScreenManager.Coins.Add(coin);
        }

        void AddNewRedCoin()
        {
            CoinStats coin = new CoinStats();
            coin.Position = RandomVector3();
            coin.Rotation = RandomRotation();
            ScreenManager.RCoins.Add(coin);
        }

        /// <summary>
        /// The AI head marker has a different priority from humans: a bail-out countdown in the
        /// zone comes first, then tick, then cross. Otherwise a number model is chosen by list
        /// position: the first AI gets Numbers[1], the second Numbers[2], the third Numbers[3] and
        /// any later AI Numbers[1].
        /// </summary>
        void DrawAI(GameTime gameTime)
        {
            int i = 0;
            foreach (AvatarDude aiPlayer in aiPlayers)
            {
                aiPlayer.Draw(gameTime, false);

                if (aiPlayer.CentralBankIntersect)
                {
                    {
                        if (aiPlayer.TimeInBailOutZone >= 0.75f)
                        {
                            int showNumber = (5 - (int)aiPlayer.TimeInBailOutZone);
                            // The same 5-minus-whole-seconds digit as for humans, shown once 0.75
                            // seconds have been spent in the zone.
                            DrawModel(GetMatrixTransforms(ScreenManager.Numbers[showNumber - 1]), ScreenManager.Numbers[showNumber - 1], Vector3.Zero, (aiPlayer.Position + new Vector3(0f, aiPlayer.Description.Height * 1.35f, 0f)) / 0.1f, 0.1f);
                        }
                    }
                }
                else if (aiPlayer.IsTickShowing)
                {
                    DrawModel(GetMatrixTransforms(ScreenManager.Tick), ScreenManager.Tick, Vector3.Zero, (aiPlayer.Position + new Vector3(0, aiPlayer.Description.Height * 1.35f, 0)) / 0.05f, 0.05f);
                }
                else if (aiPlayer.IsCrossShowing)
                {
                    DrawModel(GetMatrixTransforms(ScreenManager.Cross), ScreenManager.Cross, Vector3.Zero, (aiPlayer.Position + new Vector3(0, aiPlayer.Description.Height * 1.35f, 0)) / 0.05f, 0.05f);
                }
                else
                {
                    Model model;
                    switch (i)
                    {
                        case 0:
                            model = ScreenManager.Numbers[1];
                            break;
                        case 1:
                            model = ScreenManager.Numbers[2];
                            break;
                        case 2:
                            model = ScreenManager.Numbers[3];
                            break;
                        default:
                            model = ScreenManager.Numbers[1];
                            break;
                    }

                    Matrix[] transforms = new Matrix[model.Bones.Count];
                    model.CopyAbsoluteBoneTransformsTo(transforms);

                    float modelScale = 0.1f;

                    Vector3 modelPosition = new Vector3();
                    modelPosition = aiPlayer.Position;
                    // The marker starts at head height. X and Z are scaled by Scale / 0.1, so
                    // after DrawModel multiplies by 0.1 they end at Position times Scale. Y also
                    // gets the mesh's bounding radius added to its factor, lifting it further.
                    modelPosition.Y += aiPlayer.Description.Height * aiPlayer.Scale;

                    float boundingSphereRadius = model.Meshes[0].BoundingSphere.Radius;

                    modelPosition.X *= (aiPlayer.Scale / modelScale);
                    modelPosition.Y *= (aiPlayer.Scale / modelScale + boundingSphereRadius);
                    modelPosition.Z *= (aiPlayer.Scale / modelScale);

                    DrawModel(transforms, model, Vector3.Zero, modelPosition, modelScale);
                }

                i++;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match against the participant tags.
        /// </summary>
        bool IsTakingPart(string tag)
        {
            foreach (string gamertag in gamerTags)
            {
                if (tag == gamertag)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Draws the message box texture, then walks the text one character at a time. The
        /// characters #, *, $, ~ and £ become button icons (SmallA, SmallB, SmallX, SmallBack,
        /// SmallStart) and every other character is drawn in red in the given font. Each item
        /// advances X by its own width.
        /// </summary>
        private void DrawText(string text, Vector2 position, ref SpriteBatch spriteBatch, ref SpriteFont font)
        {
            string[] buttons = new string[text.Length];

            for (int i = 0; i < text.Length; i++)
            {
                buttons[i] = text.Substring(i, 1);
            }

            Vector2 centerPosition = position;

            // Shifts the box by half the difference between text width and box width, and raises
            // it by 20 percent of its height relative to the text.
            centerPosition.X += (font.MeasureString(text).X - ScreenManager.MessageBox.Width) / 2;


            spriteBatch.Draw(ScreenManager.MessageBox, centerPosition - new Vector2(0, ScreenManager.MessageBox.Height * 0.2f), Color.White);

            foreach (string button in buttons)
            {
                switch (button)
                {
                    case "#":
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
                        spriteBatch.DrawString(font, button, position, Color.Red);
                        position.X += font.MeasureString(button).X;
                        break;
                }
            }
        }

        /// <summary>
        /// Whole-number X and Z inside the MINX to MAXZ ranges, with Y fixed at the height used for
        /// coins, wads and trial-mode power-ups.
        /// </summary>
        Vector3 RandomVector3()
        {
            return new Vector3(
                random.Next(MINX, MAXX),
                0.48031944f,
                random.Next(MINZ, MAXZ));
        }

        Vector3 RandomRotation()
        {
            return new Vector3(
                0,
                random.Next(MINROT, MAXROT),
                0);
        }

        /// <summary>
        /// Resolves one avatar's pickups and sets its bank-overlap flags. The skull, sniper and
        /// invader can only be taken by humans, while the fart can be taken by anyone. Coins are
        /// replaced at once, but wads are not. The loops step i back after RemoveAt so that the
        /// item shifted into slot i is tested next.
        /// </summary>
        void CheckCollisions(ref AvatarDude player, GameTime gameTime)
        {
            if (!player.IsAI)
            {
                if (ScreenManager.TheSkull.IsVisible)
                {
                    BoundingSphere playerBS = player.PlayerSphere;
                    if (playerBS.Intersects(ScreenManager.TheSkull.CollisionSphere))
                    {
                        ScreenManager.TheSkull.IsActive = true;
                        ScreenManager.TheSkull.IsVisible = false;
                        ScreenManager.SkullUsedInTrial = true;
                        ScreenManager.SoundBank.PlayCue("scream");
                    }
                }

                if (ScreenManager.TheSniper.IsVisible)
                {
                    BoundingSphere playerBS = player.PlayerSphere;
                    if (playerBS.Intersects(ScreenManager.TheSniper.CollisionSphere))
                    {
                        ScreenManager.TheSniper.IsActive = true;
                        ScreenManager.TheSniper.IsVisible = false;
                        ScreenManager.SniperUsedInTrial = true;
                    }
                }

                if (ScreenManager.TheInvader.IsVisible)
                {
                    BoundingSphere playerBS = player.PlayerSphere;
                    if (playerBS.Intersects(ScreenManager.TheInvader.CollisionSphere))
                    {
                        ScreenManager.TheInvader.IsActive = true;
                        ScreenManager.TheInvader.IsVisible = false;
                        ScreenManager.InvaderUsedInTrial = true;
                    }
                }
            }

            if (ScreenManager.TheFart.IsVisible)
            {
                BoundingSphere playerBS = player.PlayerSphere;
                if (playerBS.Intersects(ScreenManager.TheFart.CollisionSphere))
                {
                    ScreenManager.TheFart.IsActive = true;
                    ScreenManager.TheFart.IsVisible = false;
                    ScreenManager.FartUsedInTrial = true;
                    ScreenManager.SoundBank.PlayCue("fart");
                    ScreenManager.SoundBank.PlayCue("fartfreeze");
                    fartCollector = player.GamerTag;
                }
            }

            for (int i = 0; i < ScreenManager.Coins.Count; i++)
            {

                // A cheap distance check under 1 unit runs before the sphere test. The coin's
                // sphere is its mesh radius times COINSCALE.
                if (Vector3.Distance(player.Position, ScreenManager.Coins[i].Position) < 1)
                {
                    BoundingSphere coinBS = new BoundingSphere(ScreenManager.Coins[i].Position, ScreenManager.Coin.Meshes[0].BoundingSphere.Radius * COINSCALE);
                    BoundingSphere playerBS = player.PlayerSphere;
                    if (playerBS.Intersects(coinBS))
                    {
                        // While the skull is active, gold coins count as debt instead of cash.
                        if (ScreenManager.TheSkull.IsActive)
                        {
                            player.Debt += COINVALUE;
                            ScreenManager.SoundBank.PlayCue("coin");
                            ScreenManager.Coins.RemoveAt(i);
                            AddNewGoldCoin();
                            i--;
                        }
                        else
                        {
                            player.Cash += COINVALUE;
                            ScreenManager.SoundBank.PlayCue("coin");
                            ScreenManager.Coins.RemoveAt(i);
                            AddNewGoldCoin();
                            i--;
                        }
                    }
                }
            }

            for (int i = 0; i < ScreenManager.RCoins.Count; i++)
            {
                if (Vector3.Distance(player.Position, ScreenManager.RCoins[i].Position) < 1)
                {
                    BoundingSphere coinBS = new BoundingSphere(ScreenManager.RCoins[i].Position, ScreenManager.RCoin.Meshes[0].BoundingSphere.Radius * COINSCALE);
                    BoundingSphere playerBS = player.PlayerSphere;
                    if (playerBS.Intersects(coinBS))
                    {
                        player.Debt += COINVALUE;
                        ScreenManager.SoundBank.PlayCue("coin");
                        ScreenManager.RCoins.RemoveAt(i);
                        AddNewRedCoin();
                        i--;
                    }
                }
            }
            for (int i = 0; i < ScreenManager.WadPositions.Count; i++)
            {

                if (Vector3.Distance(player.Position, ScreenManager.WadPositions[i]) < 1)
                {
                    BoundingSphere coinBS = new BoundingSphere(ScreenManager.WadPositions[i], ScreenManager.Wad.Model.Meshes[0].BoundingSphere.Radius * ScreenManager.Wad.Scale);
                    BoundingSphere playerBS = player.PlayerSphere;
                    if (playerBS.Intersects(coinBS))
                    {
                        // While the skull is active, cash wads also add to debt.
                        if (ScreenManager.TheSkull.IsActive)
                        {
                            player.Debt += WADVALUE;
                            ScreenManager.SoundBank.PlayCue("ca-ching");
                            ScreenManager.WadPositions.RemoveAt(i);
                            i--;
                        }
                        else
                        {
                            player.Cash += WADVALUE;
                            ScreenManager.SoundBank.PlayCue("ca-ching");
                            ScreenManager.WadPositions.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }

            for (int i = 0; i < ScreenManager.RedWadPositions.Count; i++)
            {

                if (Vector3.Distance(player.Position, ScreenManager.RedWadPositions[i]) < 1)
                {
                    BoundingSphere coinBS = new BoundingSphere(ScreenManager.RedWadPositions[i], ScreenManager.RedWad.Model.Meshes[0].BoundingSphere.Radius * ScreenManager.RedWad.Scale);
                    BoundingSphere playerBS = player.PlayerSphere;
                    if (playerBS.Intersects(coinBS))
                    {
                        player.Debt += WADVALUE;
                        ScreenManager.SoundBank.PlayCue("ca-ching");
                        ScreenManager.RedWadPositions.RemoveAt(i);
                        i--;
                    }
                }
            }

            // CentralBankIntersect is recomputed every call, and Draw, DrawAI and
            // HandlePlayerInput read it.
            BoundingSphere playerSphere = player.PlayerSphere;

            if (playerSphere.Intersects(centralBankBox))
            {
                player.CentralBankIntersect = true;
            }
            else
            {
                player.CentralBankIntersect = false;
            }

            // A hit on any other human's bank sets OtherBankIntersect and returns at once,
            // skipping the AI check. Otherwise the flag is cleared after each gamer visited, and
            // the AI loop then decides it.
            foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
            {
                if (IsTakingPart(signedInGamer.Gamertag))
                {
                    AvatarDude player2 = signedInGamer.Tag as AvatarDude;
                    if (player2.GamerTag != player.GamerTag)
                    {
                        BoundingSphere fullBankBS = player.PlayerSphere;
                        if (fullBankBS.Intersects(player2.BankSphere))
                        {
                            player.OtherBankIntersect = true;
                            return;
                        }
                    }
                }
                player.OtherBankIntersect = false;
            }

            foreach (AvatarDude player2 in aiPlayers)
            {
                if (player.PlayerSphere.Intersects(player2.BankSphere))
                {
                    player.OtherBankIntersect = true;
                    break;
                }
                player.OtherBankIntersect = false;
            }
        }

        /// <summary>
        /// Places the first five crowd members at fixed spots behind the arena with fixed
        /// animations. Any extra members go to the origin with their animation unchanged. All face
        /// the same way with a zero heading, which Update passes back when animating them.
        /// </summary>
        void InitCrowd()
        {
            for (int i = 0; i < ScreenManager.CrowdDudes.Count; i++)
            {
                switch (i)
                {
                    case 0:
                        ScreenManager.CrowdDudes[i].Position = new Vector3(7.538532710f, 0, 13.495394140f);
                        break;
                    case 1:
                        ScreenManager.CrowdDudes[i].Position = new Vector3(-7.529998779f, 0f, 13.480492020f);
                        break;
                    case 2:
                        ScreenManager.CrowdDudes[i].Position = new Vector3(-6.409851551f, 0f, 13.895287510f);
                        break;
                    case 3:
                        ScreenManager.CrowdDudes[i].Position = new Vector3(5.801300048f, 0, 14.141479500f);
                        break;
                    case 4:
                        ScreenManager.CrowdDudes[i].Position = new Vector3(6.856091976f, 0f, 14.320808770f);
                        break;
                    default:
                        ScreenManager.CrowdDudes[i].Position = new Vector3(0, 0, 0);
                        break;
                }

                ScreenManager.CrowdDudes[i].Rotation = new Vector3(0f, 3f, 0f);
                ScreenManager.CrowdDudes[i]._2DHeading = Vector2.Zero;

                switch (i)
                {
                    case 0:
                        ScreenManager.CrowdDudes[i].CurrentType = AnimationType.Celebrate1;
                        break;
                    case 1:
                        ScreenManager.CrowdDudes[i].CurrentType = AnimationType.Celebrate2;
                        break;
                    case 2:
                        ScreenManager.CrowdDudes[i].CurrentType = AnimationType.Celebrate3;
                        break;
                    case 3:
                        ScreenManager.CrowdDudes[i].CurrentType = AnimationType.Wave;
                        break;
                    case 4:
                        ScreenManager.CrowdDudes[i].CurrentType = AnimationType.Wave;
                        break;
                    default:
                        break;
                }
            }
        }

        void DrawCrowd(GameTime gameTime)
        {
            foreach (AvatarDude dude in ScreenManager.CrowdDudes)
            {
                dude.Draw(gameTime, false);
            }
        }

        /// <summary>
        /// Rejection-samples a participant corner index other than currentPlayer, drawing again
        /// until they differ.
        /// </summary>
        Vector3 GetRandomBank(int currentPlayer)
        {
            int bankToDump = random.Next(gamerTags.Count + aiPlayers.Count);

            Vector3 bankPosition = Vector3.Zero;

            while (bankToDump == currentPlayer)
                bankToDump = random.Next(gamerTags.Count + aiPlayers.Count);

            return bankStartPositions[bankToDump];
        }

        /// <summary>
        /// A coin flip enables the skull for this round at a random spot one unit up, appearing
        /// after 0 to 44 whole seconds.
        /// </summary>
        void ToSkullOrNotToSkull()
        {
            int randomSkull = random.Next(2);

            if (randomSkull == 1)
            {
                ScreenManager.TheSkull.ActiveThisRound = true;
                ScreenManager.TheSkull.Model.Position = RandomVector3();
                ScreenManager.TheSkull.Model.Position.Y = 1f;
                ScreenManager.TheSkull.TimeTillDisplay = (float)random.Next((int)SKULLTOAPPEARIN);
            }
            else
            {
                ScreenManager.TheSkull.ActiveThisRound = false;
            }
        }

        /// <summary>
        /// Same coin flip and 0 to 44 second delay for the sniper.
        /// </summary>
        void ToSnipeOrNotToSnipe()
        {
            int randomSnipe = random.Next(2);

            if (randomSnipe == 1)
            {
                ScreenManager.TheSniper.ActiveThisRound = true;
                ScreenManager.TheSniper.Model.Position = RandomVector3();
                ScreenManager.TheSniper.Model.Position.Y = 1f;
                ScreenManager.TheSniper.TimeTillDisplay = (float)random.Next((int)SNIPETOAPPEARIN);
            }
            else
            {
                ScreenManager.TheSniper.ActiveThisRound = false;
            }
        }

        /// <summary>
        /// The fart gets a 60 to 119 second delay, so it can only appear in the latter part of the
        /// 120-second round.
        /// </summary>
        void ToFartOrNotToFart()
        {
            int randomFart = random.Next(2);

            if (randomFart == 1)
            {
                ScreenManager.TheFart.ActiveThisRound = true;
                ScreenManager.TheFart.Model.Position = RandomVector3();
                ScreenManager.TheFart.Model.Position.Y = 1f;
                ScreenManager.TheFart.TimeTillDisplay = (float)random.Next(60, 120);
            }
            else
            {
                ScreenManager.TheFart.ActiveThisRound = false;
            }
        }

        /// <summary>
        /// Same coin flip for the invader. Its delay is a whole number below INVADERTOAPPEARIN.
        /// </summary>
        void ToInvadeOrNotToInvade()
        {
            int randomInvade = random.Next(2);

            if (randomInvade == 1)
            {
                ScreenManager.TheInvader.ActiveThisRound = true;
                ScreenManager.TheInvader.Model.Position = RandomVector3();
                ScreenManager.TheInvader.Model.Position.Y = 1f;
                ScreenManager.TheInvader.TimeTillDisplay = (float)random.Next((int)INVADERTOAPPEARIN);
            }
            else
            {
                ScreenManager.TheInvader.ActiveThisRound = false;
            }
        }
    }
}
