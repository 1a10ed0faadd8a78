/*
 * Drives each mini-game through the menus, then checks its rules by handing its screen pad input
 * and running frames. ChooseFromPlayMenu turns trial mode off and picks a play-menu item.
 * StartThroughLogin adds the login, where each player signs in and readies before player one
 * starts. The tests read and set the screens' private fields through reflection, via Field and
 * Stage. The pause theory skips the menus: it builds each screen itself and loads it with
 * LoadingScreen.Load.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarBanker.Tests
{
    /// <summary>
    /// The mini-games of the play menu, each started as the bought game starts it:
    /// Play, the play menu's item, then (but for Relax Time) the login.
    /// </summary>
    public class MiniGameTests : GameHarness
    {
        #region Helpers

        /// <summary>
        /// Each value is the number of DPadDown presses from the play menu's top item, since
        /// ChooseFromPlayMenu presses down that many times before choosing.
        /// </summary>
        const int RelaxTime = 1, BankerSniper = 2, RareCoinsItem = 3, Invaders = 4;

        /// <summary>The game is bought; Play, then the play menu's item.</summary>
        void ChooseFromPlayMenu(int item)
        {
            // Set before the menu is built, so the whole run sees a bought game.
            Guide.IsTrialMode = false;

            MenuScreen menu = Show(new MenuScreen(), null, new BackgroundScreen());
            // The cursor starts on the top item, so this first A picks Play.
            Press(menu, PlayerIndex.One, Buttons.A);
            for (int i = 0; i < item; i++)
                Press(menu, PlayerIndex.One, Buttons.DPadDown);
            // This A chooses whichever play-menu item the down presses left selected.
            Press(menu, PlayerIndex.One, Buttons.A);
        }

        /// <summary>
        /// The play menu's item, then the login: each player signs in and is ready,
        /// player one starts. Returns the mini-game once it is on.
        /// </summary>
        T StartThroughLogin<T>(int item, int players) where T : GameScreen
        {
            ChooseFromPlayMenu(item);
            // Up to 600 frames of 0.1 s for the login to come fully on before any button is
            // pressed on it.
            FramesUntil(() => Top is LoginScreen && Top.ScreenState == ScreenState.Active, 600, 0.1);

            LoginScreen login = (LoginScreen)Top;
            // Each pass signs in one more gamer and then readies pad i. For two players, gamers
            // Player1 and Player2 end up on pads One and Two, the tags the tests later expect.
            for (int i = 0; i < players; i++)
            {
                Guide.ShowSignIn(1, false);
                Press(login, (PlayerIndex)i, Buttons.A);
            }
            Press(login, PlayerIndex.One, Buttons.Start);

            // T is whatever screen ends up on top. For Rare Coins that is the
            // ScoringExplainScreen, not the game itself.
            FramesUntil(() => Top is T && Top.ScreenState == ScreenState.Active, 600, 0.1);
            return (T)Top;
        }

        /// <summary>
        /// The cast unboxes the field value, so T must match the field's type exactly; asking a
        /// float field for a double throws InvalidCastException.
        /// </summary>
        static T Field<T>(object owner, string name)
        {
            return (T)Field(owner, name);
        }

        /// <summary>
        /// The stage is compared by its name, such as "Welcome", "Game" or "Score", so the tests
        /// never name the stage type itself.
        /// </summary>
        static string Stage(GameScreen screen)
        {
            return Field<object>(screen, "currentStage").ToString();
        }

        /// <summary>
        /// One HandleInput call with no frame run, so any change seen afterwards comes from a
        /// single input step.
        /// </summary>
        void Hold(GameScreen screen, PlayerIndex player, Vector2 leftStick, float leftTrigger, float rightTrigger, params Buttons[] buttons)
        {
            screen.HandleInput(Pad(player, leftStick, leftTrigger, rightTrigger, buttons), Time());
        }

        #endregion

        #region Banker Sniper

        [Fact]
        public void BankerSniperShootsHatsOffUntilTheTimeIsUpThenRanksThePlayers()
        {
            SniperScreen sniper = StartThroughLogin<SniperScreen>(BankerSniper, 2);

            Assert.Equal("Welcome", Stage(sniper));
            // A alone does not leave the welcome stage; only RightShoulder starts the round.
            Press(sniper, PlayerIndex.One, Buttons.A);
            Assert.Equal("Welcome", Stage(sniper));
            Press(sniper, PlayerIndex.One, Buttons.RightShoulder);
            Assert.Equal("Game", Stage(sniper));
            Frames(2);

            List<SniperPlayer> players = Field<List<SniperPlayer>>(sniper, "SniperPlayers");
            Assert.Equal(new[] { "Player1", "Player2" }, players.Select(p => p.GamerTag));
            Assert.Equal(new[] { Color.Red, Color.Blue }, players.Select(p => p.Color));

            // The left stick moves the player's own scope.
            Vector2 one = players[0].ScopePosition, two = players[1].ScopePosition;
            Hold(sniper, PlayerIndex.One, new Vector2(1, 0), 0, 0);
            // One step of full right stick moves the scope exactly 3.75 units along X; player
            // two's scope stays put.
            Assert.Equal(one + new Vector2(3.75f, 0), players[0].ScopePosition);
            Assert.Equal(two, players[1].ScopePosition);

            // One banker stands still in view (the others walk off): player one shoots
            // just under his hat, a near miss; player two shoots the hat.
            List<AvatarSpriteCard> cards = Field<List<AvatarSpriteCard>>(sniper, "AvatarCards");
            AvatarSpriteCard banker = cards[0];
            banker.Position = new Vector2(500, 450);
            foreach (AvatarSpriteCard other in cards.Skip(1))
                other.Position.X = 1330;
            // MissRect's centre is the near-miss spot: a shot there leaves the score at 0 and the
            // banker unhit.
            players[0].ScopePosition = new Vector2(banker.MissRect.Center.X, banker.MissRect.Center.Y);
            Press(sniper, PlayerIndex.One, Buttons.RightShoulder);
            Assert.Equal(0, players[0].Score);
            Assert.False(banker.IsHit);

            players[1].ScopePosition = new Vector2(banker.HitRect.Center.X, banker.HitRect.Center.Y);
            Press(sniper, PlayerIndex.Two, Buttons.RightShoulder);

            Assert.Equal(100, players[1].Score);
            Assert.Equal(0, players[0].Score);
            Assert.True(banker.IsHit);
            // A hit rumbles the shooter's pad for a quarter of a second.
            Assert.Equal(0.25f, players[1].RumbleTime);
            FramesUntil(() => banker.CurrentMode == AvatarSpriteCard.AvatarMode.Run, 100);

            // 125 frames of 0.5 s is 62.5 s of game time, enough to run the round out to its score
            // stage.
            Frames(125, 0.5);
            Assert.Equal("Score", Stage(sniper));
            // At the score stage the player list is reordered by score: Player2 with 100 ahead of
            // Player1 with 0.
            Assert.Equal(new[] { "Player2", "Player1" }, players.Select(p => p.GamerTag));

            Press(sniper, PlayerIndex.One, Buttons.RightShoulder);
            FramesUntil(() => Top is MenuScreen && Top.ScreenState == ScreenState.Active, 600, 0.1);
            // The mini-game scores left for the menu keep that order: 100, then 0.
            Assert.Equal(new[] { 100, 0 }, ScreenManager.MiniGameScores.Select(s => s.Score));
        }

        #endregion

        #region Invaders

        [Fact]
        public void InvadersMarchAndStepDownUntilTheCoinsClearThemThenRanksThePlayers()
        {
            InvaderScreen invaders = StartThroughLogin<InvaderScreen>(Invaders, 2);

            Assert.Equal("Welcome", Stage(invaders));
            // Unlike Banker Sniper, A starts this game from the welcome stage.
            Press(invaders, PlayerIndex.One, Buttons.A);
            Assert.Equal("Game", Stage(invaders));
            Frames(1);

            EnemyGrid grid = Field<EnemyGrid>(invaders, "enemyGrid");
            List<InvaderPlayer> players = Field<List<InvaderPlayer>>(invaders, "InvaderPlayers");

            // The grid moves across, then steps down at the right edge and turns.
            Vector2 first = grid.Participants[0, 0].Position;
            Frames(1);
            // One frame moves the grid 1 unit right with no drop.
            Assert.Equal(first.X + 1, grid.Participants[0, 0].Position.X);
            Assert.Equal(first.Y, grid.Participants[0, 0].Position.Y);

            // The shift puts the rightmost column at X 1240 (1280 less 40). For example, a
            // rightmost banker at 1000 gives toEdge 240, and every banker moves by that amount.
            float toEdge = 1280 - 40 - grid.Participants[0, EnemyGrid.COLS - 1].Position.X;
            foreach (EnemyParticipant banker in grid.Participants)
                banker.Position.X += toEdge;
            first = grid.Participants[0, 0].Position;
            Frames(1);
            // At the edge the whole grid drops by YSEPARATION plus 30, and MoveRight turns false
            // so the next steps go left.
            Assert.Equal(first.Y + EnemyGrid.YSEPARATION + 30, grid.Participants[0, 0].Position.Y);
            Assert.False(grid.MoveRight);

            // Each pig moves along the bottom with the left stick; RT shoots a coin.
            Vector2 pig = players[1].Position;
            Hold(invaders, PlayerIndex.Two, new Vector2(-1, 0), 0, 0);
            // A full left stick moves the pig 2 units left in one step, with Y unchanged.
            Assert.Equal(new Vector2(pig.X - 2, pig.Y), players[1].Position);
            // The shot is handed in both as a right-trigger value of 1 and as the RightTrigger
            // button.
            Hold(invaders, PlayerIndex.Two, Vector2.Zero, 0, 1, Buttons.RightTrigger);
            Assert.Single(players[1].PlayerBullets);
            Assert.Empty(players[0].PlayerBullets);

            // All but one banker are gone; player two's coin comes up under the last one.
            foreach (EnemyParticipant banker in grid.Participants)
                banker.Alive = false;
            // The last row's first banker is the only one left alive.
            EnemyParticipant last = grid.Participants[EnemyGrid.ROWS - 1, 0];
            last.Alive = true;
            Texture2D face = Field<List<AvatarSpriteCardInvaders>>(invaders, "AvatarCards")[last.CardIndex].CurrentFrame;
            // The coin sits at half the face's width and one unit below the face's height,
            // measured from the banker's position, so the next frame's update meets it.
            players[1].PlayerBullets[0] = last.Position + new Vector2(face.Width / 2, face.Height + 1);
            Frames(1);

            Assert.False(last.Alive);
            Assert.Empty(players[1].PlayerBullets);
            // Looked up by tag, because the list may already be in ranked order.
            Assert.Equal(100, players.Single(p => p.GamerTag == "Player2").Score);
            // Clearing the last banker ends the round in that same frame.
            Assert.Equal("Score", Stage(invaders));
            Assert.Equal(new[] { "Player2", "Player1" }, players.Select(p => p.GamerTag));

            Press(invaders, PlayerIndex.One, Buttons.A);
            FramesUntil(() => Top is MenuScreen && Top.ScreenState == ScreenState.Active, 600, 0.1);
            Assert.Equal(new[] { 100, 0 }, ScreenManager.MiniGameScores.Select(s => s.Score));
        }

        #endregion

        #region Rare Coins

        [Fact]
        public void RareCoinsExplainsThenPaysForCoinsForAMinuteThenShowsThePodium()
        {
            // Rare Coins puts its scoring explanation over the game, so the explanation is what
            // comes on top.
            ScoringExplainScreen explain = StartThroughLogin<ScoringExplainScreen>(RareCoinsItem, 1);
            RareCoins rare = Screen<RareCoins>();
            Assert.NotNull(rare);
            Press(explain, PlayerIndex.One, Buttons.A);
            FramesUntil(() => Top == rare && rare.ScreenState == ScreenState.Active, 600, 0.1);

            // Five coins lie in the street once play starts.
            Assert.Equal(5, ScreenManager.Coins.Count);
            List<AvatarDude> ai = Field<List<AvatarDude>>(rare, "aiPlayers");
            // One human player leaves three AI players.
            Assert.Equal(3, ai.Count);
            AvatarDude player = (AvatarDude)Gamer.SignedInGamers[PlayerIndex.One].Tag;

            Frames(11, 0.5);   // the count down
            // The frame after the countdown is the one the checks below look at.
            Frames(1);
            // Each AI player heads for the spot on the ground under a coin, and stays on the ground.
            Assert.All(ai, dude => Assert.Contains(ScreenManager.Coins, coin => new Vector3(coin.Position.X, 0, coin.Position.Z) == dude.Target));
            // Each AI player's distance to its target now, to check that the next frame brings
            // every one of them closer.
            float[] away = ai.Select(dude => Vector3.Distance(dude.Position, dude.Target)).ToArray();
            Frames(1);
            Assert.All(ai, dude => Assert.True(Vector3.Distance(dude.Position, dude.Target) < away[ai.IndexOf(dude)]));
            Assert.All(ai, dude => Assert.Equal(0f, dude.Position.Y));

            // The AI players are sent far off; player one steps onto a coin.
            foreach (AvatarDude dude in ai)
                dude.Position = new Vector3(100, 0, 100);
            int cash = player.Cash;
            // A coin whose spot no other coin shares, so standing there picks up one coin and the
            // cash rises by exactly 100.
            CoinStats coinAtFeet = ScreenManager.Coins.First(c => ScreenManager.Coins.Count(o => o.Position == c.Position) == 1);
            player.Position = coinAtFeet.Position;
            Frames(1);
            Assert.Equal(cash + 100, player.Cash);
            Assert.DoesNotContain(coinAtFeet, ScreenManager.Coins);
            Frames(1);
            // One frame later the count is back to five: a new coin replaces the one picked up.
            Assert.Equal(5, ScreenManager.Coins.Count);

            // Enough cash that player one comes first whatever the AI players collect.
            player.Cash = 100000;
            FramesUntil(() => Top is WinScreenRare, 200, 0.5);
            // The game ends within one 0.5 s frame of the timer reaching zero.
            Assert.InRange(Field<float>(rare, "gameTimeLeft"), -0.5f, 0);
            WinScreenRare podium = (WinScreenRare)Top;
            Frames(1);
            // The podium adds a first place to Player1's running tally.
            Assert.Equal(1, ScreenManager.PlayerScores.GetScore("Player1").FirstPlaces);

            // The ticker tape waits for the drum roll cue, which plays in real time.
            FramesUntil(() => { Thread.Sleep(10); return Field<AnimatedModels>(podium, "tickerTape").IsRunning; }, 600, 0.1);
            Press(podium, PlayerIndex.One, Buttons.A);
            FramesUntil(() => Top is MenuScreen && Top.ScreenState == ScreenState.Active, 600, 0.1);
        }

        #endregion

        #region Relax Time

        [Fact]
        public void RelaxTimeRumblesEachPadWhileItsButtonIsHeldThenBackReturnsToTheMenu()
        {
            // Relax Time has no login; it uses the gamers already signed in, three here.
            Guide.ShowSignIn(1, false);
            Guide.ShowSignIn(1, false);
            Guide.ShowSignIn(1, false);
            ChooseFromPlayMenu(RelaxTime);
            FramesUntil(() => Top is MassageScreen && Top.ScreenState == ScreenState.Active, 600, 0.1);
            MassageScreen relax = (MassageScreen)Top;

            AvatarDude one = (AvatarDude)Gamer.SignedInGamers[PlayerIndex.One].Tag;
            AvatarDude two = (AvatarDude)Gamer.SignedInGamers[PlayerIndex.Two].Tag;
            Assert.NotNull(one);
            Assert.NotNull(two);

            // The three avatars step forward once, then stand.
            Frames(2);
            // Taken after the two frames, once the step forward is done.
            Vector3 standing = one.Position;
            Frames(5);
            Assert.Equal(standing, one.Position);

            // Player two holds B with the triggers part way: pad two rumbles that strongly,
            // whatever the triggers of player three, whose pad is read after.
            Hold(relax, PlayerIndex.Two, Vector2.Zero, 0.25f, 0.75f, Buttons.B);
            // Index 1 is pad two; each motor takes its trigger's value, left 0.25 and right 0.75.
            Assert.Equal(0.25f, Field<float[]>(relax, "leftMotors")[1]);
            Assert.Equal(0.75f, Field<float[]>(relax, "rightMotors")[1]);
            Assert.True(two.IsTickShowing);
            Assert.Equal(AnimationType.Clap, two.CurrentType);
            Assert.False(one.IsTickShowing);
            Frames(1);

            // Let go: the tick goes and the avatar idles again.
            Hold(relax, PlayerIndex.Two, Vector2.Zero, 0, 0);
            Assert.False(two.IsTickShowing);
            // Back to an animation type below 4, the range this test treats as idling.
            Assert.True((int)two.CurrentType < 4);

            // Back on pad one leaves Relax Time.
            Press(relax, PlayerIndex.One, Buttons.Back);
            FramesUntil(() => Top is MenuScreen && Top.ScreenState == ScreenState.Active, 600, 0.1);
        }

        #endregion

        #region Pause

        /// <summary>
        /// Each case names a screen and the float field that counts down while it runs.
        /// </summary>
        [Theory]
        [InlineData("sniper", "gameLength")]
        [InlineData("invaders", "gameLength")]
        [InlineData("rare", "gameTimeLeft")]
        [InlineData("relax", "welcomeDelay")]
        public void StartPausesTheMiniGameAndResumeCarriesOn(string game, string clock)
        {
            Guide.IsTrialMode = false;
            Guide.ShowSignIn(1, false);
            List<string> tags = new List<string> { "Player1" };
            GameScreen screen;
            switch (game)
            {
                case "sniper": screen = new SniperScreen(tags, 60, false); break;
                case "invaders": screen = new InvaderScreen(tags, 60, false); break;
                // RareCoins shows its scoring explanation first, which the branch below passes
                // with A.
                case "rare": screen = new RareCoins(tags, 3); break;
                default: screen = new MassageScreen(tags, true, false); break;
            }
            LoadingScreen.Load(ScreenManager, false, null, screen);
            if (screen is RareCoins)
            {
                FramesUntil(() => Top is ScoringExplainScreen, 600, 0.1);
                Press(Top, PlayerIndex.One, Buttons.A);
            }
            FramesUntil(() => Top == screen && screen.ScreenState == ScreenState.Active, 600, 0.1);
            // Sniper needs RightShoulder and Invaders needs A to leave the welcome stage; the
            // other two screens run their clocks with no press.
            if (screen is SniperScreen)
                Press(screen, PlayerIndex.One, Buttons.RightShoulder);
            if (screen is InvaderScreen)
                Press(screen, PlayerIndex.One, Buttons.A);
            // Six seconds of game time, so the clock is already counting down before the pause.
            Frames(12, 0.5);

            Press(screen, PlayerIndex.One, Buttons.Start);
            PauseMenuScreen pause = Assert.IsType<PauseMenuScreen>(Top);
            float time = Field<float>(screen, clock);
            Frames(20, 0.1);
            // Two seconds of frames under the pause menu leave the clock exactly where it was.
            Assert.Equal(time, Field<float>(screen, clock));

            // X on the pause menu's first item resumes.
            Press(pause, PlayerIndex.One, Buttons.X);
            FramesUntil(() => Top == screen && screen.ScreenState == ScreenState.Active);
            Frames(1);
            // One frame after resuming, the clock has moved down again.
            Assert.True(Field<float>(screen, clock) < time);
        }

        #endregion
    }
}
