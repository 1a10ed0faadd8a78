using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarBanker.Tests
{
    /// <summary>
    /// The main game (ABPlayGame) from the login screen to the podium.
    /// </summary>
    public class MainGameTests : GameHarness
    {
        #region Helpers

        // A spot in the street that no random coin, wad or token (all at whole
        // numbers) can touch, and one in the central bank's bail-out zone.
        // Beyond where coins, wads and tokens drop (whole X -10..9, Z -5..13), so none lands on it.
        static readonly Vector3 ClearSpot = new Vector3(-12.7f, 0f, 3.5f);
        /// <summary>
        /// Inside the central bank's bail-out zone.
        /// </summary>
        static readonly Vector3 BailOutSpot = new Vector3(-5.5f, 0f, -8.5f);

        ABPlayGame game;

        List<AvatarDude> AI { get { return (List<AvatarDude>)Field(game, "aiPlayers"); } }

        float GameTimeLeft { get { return (float)Field(game, "gameTimeLeft"); } }

        static AvatarDude Dude(PlayerIndex player)
        {
            return (AvatarDude)Gamer.SignedInGamers[player].Tag;
        }

        /// <summary>
        /// Signs players in and loads the game as LoginScreen.StartGame does, with AI
        /// players making up four unless told how many; runs it past the story (instructions already seen).
        /// </summary>
        ABPlayGame StartGame(int players, int? numAI = null)
        {
            while (Gamer.SignedInGamers.Count < players)
                Guide.ShowSignIn(1, false);

            // Four players in all unless numAI says otherwise: one player gets three AI.
            game = new ABPlayGame(Gamer.SignedInGamers.Select(g => g.Gamertag).ToList(), numAI ?? 4 - players);
            LoadingScreen.Load(ScreenManager, true, null, game);
            // Waits until the loading screen stands alone, old screens gone, before the flags
            // below are set.
            FramesUntil(() => Screens.Length == 1 && Top is LoadingScreen, 100, 0.1);

            // Instructions counted as seen, so the story comes up without them.
            ScreenManager.InstructionsShown = true;
            ScreenManager.ScoringExplained = false;
            ScreenManager.ScoringActive = false;

            FramesUntil(() => Top is StoryScreen && Top.ScreenState == ScreenState.Active, 100, 0.1);
            Press(Top, PlayerIndex.One, Buttons.A);
            FramesUntil(() => Top == game, 100, 0.1);
            return game;
        }

        /// <summary>Runs the game past its 5 s countdown.</summary>
        void PastCountdown()
        {
            // The clock holds at 120 for the countdown. At most 20 frames of 0.5 s, 10 s, to see
            // it drop.
            FramesUntil(() => GameTimeLeft < 120f, 20, 0.5);
        }

        /// <summary>Hands the game this input every frame for the given time.</summary>
        void Hold(InputState input, double seconds, double step = 0.25)
        {
            // Round(seconds / step) frames, each followed by the input. For example, 0.5 s at 1/60
            // s is 30 frames.
            for (int i = 0; i < (int)System.Math.Round(seconds / step); i++)
            {
                Frames(1, step);
                game.HandleInput(input, Time(step));
            }
        }

        /// <summary>Pads on which these players hold Y down (down last frame too).</summary>
        static InputState HoldingY(params PlayerIndex[] players)
        {
            InputState input = new InputState();
            foreach (PlayerIndex player in players)
            {
                input.CurrentGamePadStates[(int)player] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Y);
                // Last state equals current: Y is held, as bail-out needs, not newly pressed.
                input.LastGamePadStates[(int)player] = input.CurrentGamePadStates[(int)player];
                input.GamePadWasConnected[(int)player] = true;
            }
            return input;
        }

        /// <summary>
        /// Runs frames until the condition holds, for up to 10 s of real time:
        /// XACT cues play out in real time, whatever the frames' game time.
        /// </summary>
        void FramesUntilHeard(System.Func<bool> condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed.TotalSeconds < 10)
            {
                Frames(1);
                // The sleep lets real time pass for the cues.
                Thread.Sleep(10);
            }
            Assert.True(condition(), "the condition did not come true in 10 s");
        }

        /// <summary>No coins, wads or skull in the street, and none due for a while.</summary>
        void EmptyStreet()
        {
            // The trial's skull shows at a random time and spot; picked up, it turns gold to debt.
            ScreenManager.TheSkull.ActiveThisRound = false;
            ScreenManager.TheSkull.IsVisible = false;
            ScreenManager.TheSkull.IsActive = false;
            ScreenManager.Coins.Clear();
            ScreenManager.RCoins.Clear();
            ScreenManager.WadPositions.Clear();
            ScreenManager.RedWadPositions.Clear();
            // Zeroing the wad timer puts the next wad a full interval away.
            game.GetType().GetField("timeSinceLastWad", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, 0f);
        }

        #endregion

        #region Before Play

        [Fact]
        public void LoginStartsTheGameWithAStoryAndTheFirstTimeTheInstructions()
        {
            LoginScreen login = Show(new LoginScreen(LoginScreen.GameType.AvatarBanker));
            Guide.ShowSignIn(1, false);
            Press(login, PlayerIndex.One, Buttons.A);
            Press(login, PlayerIndex.One, Buttons.Start);

            FramesUntil(() => Top is ABInstructionsScreen && Top.ScreenState == ScreenState.Active, 200, 0.05);
            Assert.Equal(new[] { typeof(ABPlayGame), typeof(StoryScreen), typeof(ABInstructionsScreen) },
                         Screens.Select(s => s.GetType()).ToArray());
            game = Screen<ABPlayGame>();
            Assert.Equal(3, AI.Count);
            Assert.IsType<AvatarDude>(Gamer.SignedInGamers[PlayerIndex.One].Tag);

            // Four pages: A next, B back; A on the last page continues to the story.
            ABInstructionsScreen instructions = (ABInstructionsScreen)Top;
            // Pages go 1, 2, 3, 2, 3, 4. A on the last page then leaves.
            foreach (Buttons button in new[] { Buttons.A, Buttons.A, Buttons.B, Buttons.A, Buttons.A })
                Press(instructions, PlayerIndex.One, button);
            Frames(1);
            Assert.False(instructions.IsExiting);
            Press(instructions, PlayerIndex.One, Buttons.A);
            FramesUntil(() => Top is StoryScreen, 100, 0.05);

            // Y on the story shows the instructions again.
            Press(Top, PlayerIndex.One, Buttons.Y);
            Assert.IsType<ABInstructionsScreen>(Top);
            for (int i = 0; i < 4; i++)
                Press(Top, PlayerIndex.One, Buttons.A);
            FramesUntil(() => Top is StoryScreen, 100, 0.05);

            // A on the story starts the game.
            Press(Top, PlayerIndex.One, Buttons.A);
            FramesUntil(() => Top == game, 100, 0.05);
            Assert.True(game.IsActive);

            // The next game from the login screen shows a story but not the instructions.
            login = Show(new LoginScreen(LoginScreen.GameType.AvatarBanker));
            Press(login, PlayerIndex.One, Buttons.A);
            Press(login, PlayerIndex.One, Buttons.Start);
            FramesUntil(() => Top is StoryScreen, 100, 0.05);
            Frames(10, 0.05);
            Assert.Equal(new[] { typeof(ABPlayGame), typeof(StoryScreen) }, Screens.Select(s => s.GetType()).ToArray());
        }

        #endregion

        #region Countdown and Moving

        [Fact]
        public void CountdownHoldsEveryoneForFiveSecondsThenTheTimerRuns()
        {
            StartGame(1);
            AvatarDude me = Dude(PlayerIndex.One);
            Vector3 myStart = me.Position;
            Vector3[] aiStart = AI.Select(a => a.Position).ToArray();

            Cue countDown = (Cue)Field(game, "countDown");
            Assert.Equal("321go", countDown.Name);
            Assert.False(countDown.IsPrepared);

            // Stick input in the first 3 s moves no one, and the clock stays at 120.
            Hold(Pad(PlayerIndex.One, new Vector2(1, 0), 0, 0), 3);
            Assert.Equal(myStart, me.Position);
            Assert.Equal(aiStart, AI.Select(a => a.Position).ToArray());
            Assert.Equal(120f, GameTimeLeft);

            PastCountdown();
            Frames(20, 0.5);
            // About 10 s of play after the countdown leaves 109 to 110.5 s.
            Assert.InRange(GameTimeLeft, 109f, 110.5f);
            Assert.NotEqual(aiStart, AI.Select(a => a.Position).ToArray());

            // The first idle has played out: the next one plays on, not restarting every frame.
            List<TimeSpan> idled = new List<TimeSpan>();
            for (int i = 0; i < 8; i++)
            {
                Frames(1, 0.25);
                idled.Add(me.IdleAnimations[(int)me.CurrentType].CurrentPosition);
            }
            Assert.Contains(idled, position => position > TimeSpan.Zero);

            Hold(Pad(PlayerIndex.One, new Vector2(1, 0), 0, 0), 1);
            Assert.True(me.Position.X > myStart.X);
        }

        [Fact]
        public void TheStickMovesThePlayerInThePlayAreaAndTheTriggersZoom()
        {
            StartGame(1);
            PastCountdown();
            AvatarDude me = Dude(PlayerIndex.One);
            me.Position = ClearSpot;

            // 30 frames of 1/60 s at full stick move 3.75 in X (0.125 a frame) and nothing in Z.
            Hold(Pad(PlayerIndex.One, new Vector2(1, 0), 0, 0), 0.5, 1 / 60.0);
            Assert.Equal(ClearSpot.X + 30 * 0.125f, me.Position.X, 3);
            Assert.Equal(ClearSpot.Z, me.Position.Z);

            BoundingBox playArea = (BoundingBox)Field(game, "playAreaBox");
            // Held down the stick for 2 s, the player ends past Z = 12 but still touching the play
            // area.
            Hold(Pad(PlayerIndex.One, new Vector2(0, -1), 0, 0), 2, 1 / 60.0);
            Assert.True(me.PlayerSphere.Intersects(playArea));
            Assert.True(me.Position.Z > 12f);

            Vector3 target = new Vector3(0, 0, 4.5f);
            // The left trigger raises the camera to 25, the right lowers it to 10. The target
            // stays at (0, 0, 4.5).
            Hold(Pad(PlayerIndex.One, Vector2.Zero, 1f, 0f), 0.5, 1 / 60.0);
            Assert.Equal(Matrix.CreateLookAt(new Vector3(0, 25, 25), target, Vector3.Up), ScreenManager.View);
            Hold(Pad(PlayerIndex.One, Vector2.Zero, 0f, 1f), 0.5, 1 / 60.0);
            Assert.Equal(Matrix.CreateLookAt(new Vector3(0, 10, 25), target, Vector3.Up), ScreenManager.View);
        }

        #endregion

        #region Money and Debt

        [Fact]
        public void CoinsAndWadsPayCashOrDebtAndTheSkullTurnsGoldToDebt()
        {
            StartGame(4);
            PastCountdown();
            AvatarDude me = Dude(PlayerIndex.One);
            me.Position = ClearSpot;
            EmptyStreet();
            // A coin may have lain within reach of the start spot during the countdown.
            me.Cash = 0;
            me.Debt = 0;

            // A gold coin pays 100 cash, a red one 100 debt. Each list still holds one coin
            // afterwards.
            ScreenManager.Coins.Add(new CoinStats { Position = ClearSpot });
            ScreenManager.RCoins.Add(new CoinStats { Position = ClearSpot });
            Frames(1);
            Assert.Equal(100, me.Cash);
            Assert.Equal(100, me.Debt);
            Assert.Single(ScreenManager.Coins);
            Assert.Single(ScreenManager.RCoins);

            // A wad drops every 6 s.
            Frames(11, 0.5);
            Assert.Empty(ScreenManager.WadPositions.Concat(ScreenManager.RedWadPositions));
            Frames(1, 0.5);
            Assert.Single(ScreenManager.WadPositions.Concat(ScreenManager.RedWadPositions));

            // A wad is 500: cash 100 + 500 = 600. A red wad does the same to debt.
            ScreenManager.WadPositions.Add(ClearSpot);
            Frames(1);
            Assert.Equal(600, me.Cash);
            ScreenManager.RedWadPositions.Add(ClearSpot);
            Frames(1);
            Assert.Equal(600, me.Debt);

            // With the skull active, gold pays debt: 600 + 100 + 500 = 1200, cash unchanged.
            ScreenManager.TheSkull.IsActive = true;
            ScreenManager.Coins.Add(new CoinStats { Position = ClearSpot });
            ScreenManager.WadPositions.Add(ClearSpot);
            Frames(1);
            Assert.Equal(600, me.Cash);
            Assert.Equal(1200, me.Debt);
        }

        [Fact]
        public void XBesideAnotherBankHandsItsOwnerDebtAsJunkBonds()
        {
            StartGame(2);
            PastCountdown();
            EmptyStreet();
            AvatarDude me = Dude(PlayerIndex.One);
            AvatarDude other = Dude(PlayerIndex.Two);
            AvatarDude bot = AI[0];
            me.Debt = 200;

            me.Position = new Vector3(other.BankPosition.X, 0, other.BankPosition.Z);
            // X at another player's bank moves 100 debt off, which the owner gets as 125 junk
            // bonds.
            Press(game, PlayerIndex.One, Buttons.X);
            Assert.Equal(100, me.Debt);
            Assert.Equal(125, other.JunkBonds);

            me.Position = new Vector3(bot.BankPosition.X, 0, bot.BankPosition.Z);
            Press(game, PlayerIndex.One, Buttons.X);
            // The second press finds no debt left, so the bot keeps 125.
            Press(game, PlayerIndex.One, Buttons.X);
            Assert.Equal(0, me.Debt);
            Assert.Equal(125, bot.JunkBonds);
        }

        #endregion

        #region Bail-Out

        [Fact]
        public void HoldingYInTheCentralBankZoneClearsJunkBondsUnlessAnotherBlocks()
        {
            StartGame(2);
            PastCountdown();
            AvatarDude me = Dude(PlayerIndex.One);
            AvatarDude other = Dude(PlayerIndex.Two);
            me.JunkBonds = ScreenManager.MINJUNKBONDS;
            me.Position = BailOutSpot;
            other.Position = BailOutSpot + new Vector3(1, 0, 0);

            // Another player bailing out beside me blocks me.
            Hold(HoldingY(PlayerIndex.One, PlayerIndex.Two), ScreenManager.REQUIREDTIMEINBAILOUTZONE + 1);
            Assert.Equal(ScreenManager.MINJUNKBONDS, me.JunkBonds);
            Assert.True(me.IsCrossShowing);

            // Alone in the zone: the countdown runs, then the junk bonds go.
            other.Position = ClearSpot;
            // Steps are 0.25 s, so the time in the zone is at least 0.75 s yet below the
            // requirement. The last 0.5 s clears the bonds.
            Hold(HoldingY(PlayerIndex.One), ScreenManager.REQUIREDTIMEINBAILOUTZONE - 0.5);
            Assert.Equal(ScreenManager.MINJUNKBONDS, me.JunkBonds);
            Assert.InRange(me.TimeInBailOutZone, 0.75f, ScreenManager.REQUIREDTIMEINBAILOUTZONE);
            Hold(HoldingY(PlayerIndex.One), 0.5);
            Assert.Equal(0, me.JunkBonds);
            Assert.True(me.IsTickShowing);
            // The tick goes within 3.5 s.
            Frames(7, 0.5);
            Assert.False(me.IsTickShowing);
        }

        #endregion

        #region AI

        [Fact]
        public void AiPlayersCollectDumpDebtOnABankAndBailOut()
        {
            StartGame(1);
            PastCountdown();
            EmptyStreet();
            AvatarDude me = Dude(PlayerIndex.One);
            List<AvatarDude> bots = AI;

            // Collect: the banker goes for the nearest coin.
            bots[0].Position = ClearSpot;
            bots[0].Cash = 0;
            // The coin is 1.5 to the side and 0.48 up. Collecting it must not lift the bot off the
            // ground.
            CoinStats coin = new CoinStats { Position = bots[0].Position + new Vector3(1.5f, 0.48f, 0) };
            ScreenManager.Coins.Add(coin);
            // 120 frames of 1/60 s: 2 s to reach it.
            FramesUntil(() => !ScreenManager.Coins.Contains(coin), 120);
            Assert.Equal(100, bots[0].Cash);
            Assert.Equal(0f, bots[0].Position.Y);

            // Dump: walk to a bank and hand its owner the debt, 100 at a time as 125 junk.
            EmptyStreet();
            Vector3 myBank = ((Vector3[])Field(game, "bankStartPositions"))[0];
            bots[0].Debt = 300;
            // 200 to dump is two lots of 100, so my bank owner gets 250 junk and the bot keeps 100
            // debt.
            bots[0].amountToDump = 200;
            bots[0].DestinationBank = myBank;
            bots[0].Position = myBank + new Vector3(1, 0, 0);
            bots[0].CurrentAction = AIActions.Dump;
            FramesUntil(() => bots[0].CurrentAction == AIActions.Collect, 200);
            Assert.Equal(250, me.JunkBonds);
            Assert.Equal(100, bots[0].Debt);
            Assert.All(bots, b => Assert.Equal(0, b.JunkBonds));

            // Bail out: with junk bonds enough, head for the central bank and wait there.
            bots[1].JunkBonds = 1300;
            // Junk bonds of 1300 send it to bail out. It starts 2 from the zone spot.
            bots[1].TimeTillNextBailOut = 10f;
            bots[1].Position = BailOutSpot + new Vector3(0, 0, 2f);
            FramesUntil(() => bots[1].JunkBonds == 0, 60, 0.25);
            Assert.True(bots[1].IsTickShowing);
            Assert.Equal(AIActions.Collect, bots[1].CurrentAction);

            // One player and one AI: the AI picks the player's bank, the only other bank in use.
            StartGame(1, 1);
            PastCountdown();
            for (int i = 0; i < 10; i++)
            {
                AI[0].DestinationBank = Vector3.Zero;
                AI[0].CurrentAction = AIActions.Dump;
                Frames(1);
                Assert.Equal(myBank, AI[0].DestinationBank);
            }
        }

        #endregion

        #region Power-Ups

        /// <summary>
        /// Starts the next trial game (which makes its tokens anew) and checks that it offers only this token, then
        /// shows the token where player one stands; returns player one.
        /// </summary>
        AvatarDude NextGameOffersOnly(Func<PowerUpObject> offered)
        {
            StartGame(1);
            PastCountdown();
            PowerUpObject token = offered();
            AvatarDude me = Dude(PlayerIndex.One);
            me.Position = ClearSpot;
            PowerUpObject[] tokens = { ScreenManager.TheSkull, ScreenManager.TheSniper, ScreenManager.TheFart, ScreenManager.TheInvader };
            // Each trial game offers one token, in turn: skull, sniper, can, invader.
            Assert.Equal(tokens.Select(t => t == token), tokens.Select(t => t.ActiveThisRound));
            token.TimeTillDisplay = 0;
            token.Model.Position = ClearSpot;
            return me;
        }

        [Fact]
        public void PowerUpsInTrialModeEachAppearOnce()
        {
            // First game: the skull sends everyone to limbo for 15 s.
            AvatarDude me = NextGameOffersOnly(() => ScreenManager.TheSkull);
            Frames(1);
            Assert.True(ScreenManager.TheSkull.IsActive);
            // 31 frames of 0.5 s is 15.5 s, past the skull's 15 s.
            Frames(31, 0.5);
            Assert.False(ScreenManager.TheSkull.IsActive);
            Assert.True(ScreenManager.TheSkull.IsUsed);

            // Second game: the sniper token opens Banker Sniper for 30 s over the game.
            me = NextGameOffersOnly(() => ScreenManager.TheSniper);
            Frames(2);
            SniperScreen sniper = Assert.IsType<SniperScreen>(Top);
            Assert.Equal(30f, (float)Field(sniper, "gameLength"));
            float timeLeft = GameTimeLeft;
            Press(sniper, PlayerIndex.One, Buttons.RightShoulder);
            // 61 frames of 0.5 s is 30.5 s, past the 30 s sniper game. The main game's clock does
            // not run meanwhile.
            Frames(61, 0.5);
            Press(sniper, PlayerIndex.One, Buttons.RightShoulder);
            FramesUntil(() => Top == game, 100, 0.1);
            Assert.Equal(timeLeft, GameTimeLeft, 0);
            int cash = me.Cash;
            // A mini-game score of 250 is paid to the player as cash.
            ScreenManager.MiniGameScores.Single(s => s.GamerTag == me.GamerTag).Score = 250;
            Frames(1);
            Assert.Equal(cash + 250, me.Cash);

            // Third game: the can freezes everyone but its collector for 8 s.
            me = NextGameOffersOnly(() => ScreenManager.TheFart);
            Frames(1);
            Assert.True(ScreenManager.TheFart.IsActive);
            Vector3[] frozen = AI.Select(a => a.Position).ToArray();
            // 4 s of holding, then 5 s more, puts the can's 8 s between them.
            Hold(Pad(PlayerIndex.One, new Vector2(1, 0), 0, 0), 4, 0.5);
            Assert.Equal(frozen, AI.Select(a => a.Position).ToArray());
            Assert.True(me.Position.X > ClearSpot.X);
            Frames(10, 0.5);
            Assert.False(ScreenManager.TheFart.IsActive);
            Assert.NotEqual(frozen, AI.Select(a => a.Position).ToArray());

            // Fourth game: the invader token opens Invaders for 30 s over the game.
            me = NextGameOffersOnly(() => ScreenManager.TheInvader);
            Frames(2);
            InvaderScreen invaders = Assert.IsType<InvaderScreen>(Top);
            Assert.Equal(30f, (float)Field(invaders, "gameLength"));
        }

        #endregion

        #region Score Cards

        [Fact]
        public void ScoreCardsAreOrderedByScoreWithASwooshWhenTheOrderChanges()
        {
            StartGame(1);
            PastCountdown();
            AvatarDude me = Dude(PlayerIndex.One);
            List<AvatarDude> bots = AI;
            List<AvatarDude> everyone = new[] { me }.Concat(bots).ToList();
            Assert.Equal(4, everyone.Select(d => d.ScoreCard).Where(c => c != null).Distinct().Count());

            // All level and nothing to collect: the order stays, no swoosh.
            EmptyStreet();
            foreach (AvatarDude dude in everyone)
            {
                dude.Cash = 0;
                dude.Debt = 0;
                dude.JunkBonds = 0;
            }
            Frames(1);
            FramesUntilHeard(() => !((Cue)Field(game, "shortSwoosh")).IsPlaying);
            Cue swoosh = (Cue)Field(game, "shortSwoosh");
            Frames(1);
            Assert.Same(swoosh, Field(game, "shortSwoosh"));

            // Score is cash less debt less junk bonds.
            bots[2].Cash = 2000;
            me.Cash = 1600;
            me.Debt = 100;
            bots[1].Cash = 1300;
            bots[1].JunkBonds = 300;
            bots[0].Debt = 500;
            Frames(1);

            List<PlayerScore> scores = (List<PlayerScore>)Field(game, "playerScores");
            Assert.Equal(new[] { bots[2], me, bots[1], bots[0] }.Select(d => d.GamerTag), scores.Select(s => s.Player));
            Assert.Equal(new[] { 2000, 1500, 1000, -500 }, scores.Select(s => s.Score));
            // A new order takes a fresh shortSwoosh cue rather than the one already played.
            Cue newSwoosh = (Cue)Field(game, "shortSwoosh");
            Assert.NotSame(swoosh, newSwoosh);
            Assert.Equal("shortSwoosh", newSwoosh.Name);
            Assert.False(newSwoosh.IsPrepared);
        }

        #endregion

        #region End

        /// <summary>
        /// Runs one player's game to its last second, gives the player and the AI
        /// players these sums of cash, debt and junk bonds (in an empty street) and waits for the podium.
        /// </summary>
        WinScreenRare Podium(int[] cash, int[] debt, int[] junkBonds)
        {
            StartGame(1);
            PastCountdown();
            FramesUntil(() => GameTimeLeft <= 1f, 200, 1.0);
            Assert.Same(game, Top);

            EmptyStreet();
            AvatarDude[] everyone = new[] { Dude(PlayerIndex.One) }.Concat(AI).ToArray();
            for (int i = 0; i < everyone.Length; i++)
            {
                everyone[i].Cash = cash[i];
                everyone[i].Debt = debt[i];
                everyone[i].JunkBonds = junkBonds[i];
            }
            // At most 4 frames of 0.5 s for the last second to run out.
            FramesUntil(() => Top is WinScreenRare, 4, 0.5);
            Frames(1);
            return (WinScreenRare)Top;
        }

        [Fact]
        public void AtZeroThePodiumPlacesThePlayersAndAReturnsToTheMenu()
        {
            // Player one has the most cash, but debt and junk bonds leave a score of 300.
            WinScreenRare podium = Podium(new[] { 900, 500, 200, 100 }, new[] { 400, 0, 0, 0 }, new[] { 200, 0, 0, 0 });
            AvatarDude me = Dude(PlayerIndex.One);
            List<AvatarDude> bots = AI;

            PlayerScores places = ScreenManager.PlayerScores;
            Assert.Equal(1, places.GetScore(bots[0].GamerTag).FirstPlaces);
            Assert.Equal(1, places.GetScore(me.GamerTag).SecondPlaces);
            Assert.Equal(1, places.GetScore(bots[1].GamerTag).ThirdPlaces);
            Assert.Equal(1, places.GetScore(bots[2].GamerTag).FourthPlaces);

            // A does nothing till the ticker tape runs.
            Press(podium, PlayerIndex.One, Buttons.A);
            Assert.Same(podium, Top);

            Cue drumRoll = (Cue)Field(podium, "drumRoll");
            Cue fanfare = (Cue)Field(podium, "fanfare");
            Cue applause = (Cue)Field(podium, "applause");
            float pedestalStart = ScreenManager.Pedestal1.Position.Y;
            FramesUntil(() => !drumRoll.IsPrepared, 200);
            Assert.True(fanfare.IsPrepared && applause.IsPrepared);
            // The cues play in real time: drum roll, then fanfare with the ticker tape, then
            // applause.
            FramesUntilHeard(() => !fanfare.IsPrepared);
            Assert.True(drumRoll.IsStopped);
            Assert.True(((AnimatedModels)Field(podium, "tickerTape")).IsRunning);
            FramesUntilHeard(() => !applause.IsPrepared);
            Assert.True(fanfare.IsStopped);
            Assert.True(ScreenManager.Pedestal1.Position.Y > pedestalStart);

            Press(podium, PlayerIndex.One, Buttons.A);
            FramesUntil(() => Top is MenuScreen, 100, 0.1);
            Assert.Equal(new[] { typeof(BackgroundScreen), typeof(MenuScreen) }, Screens.Select(s => s.GetType()).ToArray());
        }

        [Fact]
        public void TiedPlayersShareAPlaceOnThePodium()
        {
            // Two at 500 share first place. The 100 is second, not third.
            Podium(new[] { 500, 500, 100, 0 }, new int[4], new int[4]);

            PlayerScores places = ScreenManager.PlayerScores;
            Assert.Equal(1, places.GetScore(Dude(PlayerIndex.One).GamerTag).FirstPlaces);
            Assert.Equal(1, places.GetScore(AI[0].GamerTag).FirstPlaces);
            Assert.Equal(1, places.GetScore(AI[1].GamerTag).SecondPlaces);
            Assert.Equal(1, places.GetScore(AI[2].GamerTag).ThirdPlaces);
        }

        #endregion

        #region Pause

        [Fact]
        public void StartPausesAndTheMenuResumesOrQuits()
        {
            StartGame(1);
            PastCountdown();

            Press(game, PlayerIndex.One, Buttons.Start);
            PauseMenuScreen pause = Assert.IsType<PauseMenuScreen>(Top);
            float timeLeft = GameTimeLeft;
            // While paused the game clock stands still.
            Frames(4, 0.5);
            Assert.Equal(timeLeft, GameTimeLeft);
            Press(pause, PlayerIndex.One, Buttons.Y);
            FramesUntil(() => Top == game, 100, 0.1);

            Press(game, PlayerIndex.One, Buttons.Start);
            pause = Assert.IsType<PauseMenuScreen>(Top);
            // Down then up returns to the first item, and X on it resumes.
            Press(pause, PlayerIndex.One, Buttons.DPadDown);
            Press(pause, PlayerIndex.One, Buttons.DPadUp);
            Press(pause, PlayerIndex.One, Buttons.X);
            FramesUntil(() => Top == game, 100, 0.1);

            Press(game, PlayerIndex.One, Buttons.Start);
            pause = Assert.IsType<PauseMenuScreen>(Top);
            Press(pause, PlayerIndex.One, Buttons.DPadDown);
            // X on the second item asks to quit, and A confirms.
            Press(pause, PlayerIndex.One, Buttons.X);
            MessageBoxScreen confirm = Assert.IsType<MessageBoxScreen>(Top);
            Press(confirm, PlayerIndex.One, Buttons.A);
            FramesUntil(() => Top is MenuScreen, 100, 0.1);
            Assert.Equal(new[] { typeof(BackgroundScreen), typeof(MenuScreen) }, Screens.Select(s => s.GetType()).ToArray());
        }

        #endregion
    }
}
