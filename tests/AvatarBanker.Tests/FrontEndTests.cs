/*
 * Drives the game's front end the way a player would, starting each test from the intro screen the
 * harness leaves on top. Pad presses are built as InputState values and handed straight to a
 * screen's HandleInput, while Frames and Until advance game time so transitions, music and
 * animations can finish. Outcomes are read from the screen stack, from private fields read by
 * reflection, from the audio engine's playing cues, from MediaPlayer state, from redirected
 * console output and from back-buffer pixels. The helpers at the end wrap the common steps, such
 * as reaching the main menu and moving the highlight down to an item before pressing A.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace AvatarBanker.Tests
{
    /// <summary>
    /// The front end, each job driven from the start of the game by pad presses:
    /// intro, main menu, credits, tell a friend, change song, exit and trial over,
    /// play menu, login and the message box.
    /// </summary>
    public class FrontEndTests : GameHarness
    {
        #region Jobs

        [Fact]
        public void IntroLeavesForTheMainMenuOnAOfItsLastImage()
        {
            ABIntroScreen intro = Screen<ABIntroScreen>();

            // B is ignored by the intro: after half a second of frames it is still the top screen,
            // so only A leads on.
            Press(intro, PlayerIndex.Two, Buttons.B);
            Frames(5, 0.1);
            Assert.Same(intro, Top);

            Press(intro, PlayerIndex.Two, Buttons.A);
            // A screen counts as reached only once its transition has finished and its state is
            // Active, not merely once it is on the stack.
            Until(() => Top is MenuScreen && Top.ScreenState == ScreenState.Active);
            Assert.Null(Screen<ABIntroScreen>());
        }

        [Fact]
        public void MainMenuMovesWithWrapAroundAndTheRunningBankerFaintsAndLaughs()
        {
            MenuScreen menu = ToMainMenu();

            // Any connected pad drives the menu; DPadDown moves the highlight from item 0 to item
            // 1 and starts the swoosh cue.
            Press(menu, PlayerIndex.One, Buttons.DPadDown);
            Assert.Equal(1, Highlighted(menu));
            Assert.Contains("swoosh", Cues());

            // A stick Y of +1 moves up and wraps: from item 1 the two pushes give 0 and then 4,
            // the last of the five items, and a Y of -1 from 4 wraps down to 0.
            Stick(menu, PlayerIndex.Two, new Vector2(0, 1));
            Stick(menu, PlayerIndex.Two, new Vector2(0, 1));
            Assert.Equal(4, Highlighted(menu));
            Stick(menu, PlayerIndex.Three, new Vector2(0, -1));
            Assert.Equal(0, Highlighted(menu));

            // Twenty 0.05 s frames make one second, long enough for the highlighted Play item to
            // slide 50 pixels right of its start while the unhighlighted Credits item stays where
            // it started.
            Frames(20, 0.05);
            MenuItem play = Items(menu)[0], credits = Items(menu)[1];
            Assert.Equal((Vector2)Field(play, "startPosition") + new Vector2(50, 0), Field(play, "currentPosition"));
            Assert.Equal(Field(credits, "startPosition"), Field(credits, "currentPosition"));

            AvatarDude dude = ScreenManager.RunningDude;
            // The right trigger fully pulled, with its button flagged, makes the running banker
            // faint with the singleShot cue; Until then allows up to 50 s of half-second frames
            // for the Run animation to come back.
            Trigger(menu, 0, 1, Buttons.RightTrigger);
            Assert.Equal(AnimationType.Faint, dude.CurrentType);
            Assert.Contains("singleShot", Cues());
            Until(() => dude.CurrentType == AnimationType.Run, 0.5);

            Trigger(menu, 1, 0, Buttons.LeftTrigger);
            Assert.Equal(AnimationType.Laugh, dude.CurrentType);
            Assert.Contains("fart", Cues());
            Until(() => dude.CurrentType == AnimationType.Run, 0.5);

            // A on Play swaps the main items for the play menu in the same MenuScreen, B swaps
            // them back, and B on the main menu itself opens the exit confirmation.
            Press(menu, PlayerIndex.One, Buttons.A);
            Assert.Equal("Main Game", Items(menu)[0].Text);
            Press(menu, PlayerIndex.One, Buttons.B);
            Assert.Equal("Play", Items(menu)[0].Text);
            Press(menu, PlayerIndex.One, Buttons.B);
            Assert.Equal(Resources.ConfirmExit, Message(Top));
        }

        [Fact]
        public void CreditsScrollFasterWhileDownIsHeldAndBReturnsToTheMainMenu()
        {
            Choose(ToMainMenu(), 1);
            Until(() => Top is CreditScreen && Top.ScreenState == ScreenState.Active);
            CreditScreen credits = (CreditScreen)Top;
            // The credits screen replaces the whole stack, background included, and B brings the
            // background back beneath the main menu.
            Assert.Single(Screens);

            // The baseline is how far the credit block scrolls in five 0.1 s frames with no input.
            object block = Field(credits, "creditBlock");
            float start = (float)Field(block, "scrolled");
            Frames(5, 0.1);
            float slow = (float)Field(block, "scrolled") - start;
            Assert.True(slow > 0);

            start = (float)Field(block, "scrolled");
            // Each of these frames follows a fresh DPadDown press, and the distance scrolled must
            // beat twice the baseline.
            for (int i = 0; i < 5; i++)
            {
                Press(credits, PlayerIndex.Three, Buttons.DPadDown);
                Frames(1, 0.1);
            }
            Assert.True((float)Field(block, "scrolled") - start > slow * 2);

            Press(credits, PlayerIndex.Three, Buttons.B);
            Until(() => Top is MenuScreen && Top.ScreenState == ScreenState.Active);
            Assert.IsType<BackgroundScreen>(Screens[0]);
        }

        [Fact]
        public void TellAFriendNeedsASignedInGamerAndHandsTheMessageToTheGuide()
        {
            MenuScreen menu = ToMainMenu();
            // With nobody signed in, item 2 gives a message box instead of a message; A dismisses
            // it and leaves the main menu on top.
            Choose(menu, 2);
            Assert.Equal(Resources.CannotSendMessage, Message(Top));
            Press(Top, PlayerIndex.One, Buttons.A);
            Until(() => Top == menu);

            // Player One is signed in, and console output is captured to read what the Guide was
            // handed; Console.Out is restored in finally so a failing press cannot leave later
            // tests writing into the StringWriter.
            Guide.ShowSignIn(1, false);
            TextWriter output = Console.Out;
            StringWriter written = new StringWriter();
            Console.SetOut(written);
            try
            {
                // The highlight is still on item 2, so A sends the message again, now as a
                // signed-in gamer.
                Press(menu, PlayerIndex.One, Buttons.A);
            }
            finally
            {
                Console.SetOut(output);
            }

            Assert.Same(menu, Top);
            Assert.Contains("I've been playing Avatar Banker, an Xbox LIVE Indie Game. Try it!", written.ToString());
        }

        [Fact]
        public void ChangeSongPlaysTheNextThemeSongAndWrapsToTheFirst()
        {
            MenuScreen menu = ToMainMenu();
            Assert.Equal(5, ScreenManager.ThemeMusic.Count);

            // Choosing item 3 plays the next song at once, and each further A moves on by one:
            // passes 1 to 5 expect songs 1, 2, 3, 4 and then 0, the wrap back to the first.
            Choose(menu, 3);
            for (int song = 1; song <= 5; song++)
            {
                if (song > 1)
                    Press(menu, PlayerIndex.One, Buttons.A);
                // One frame lets the song change reach MediaPlayer before its queue and state are
                // read.
                Frames(1);
                Assert.Equal(song % 5, ScreenManager.CurrentThemeSong);
                Assert.Same(ScreenManager.ThemeMusic[song % 5].Song, MediaPlayer.Queue.ActiveSong);
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
            }
        }

        [Fact]
        public void ExitAsksYesNoAndYesInTheTrialEndsOnTheTrialOverScreenThenExits()
        {
            MenuScreen menu = ToMainMenu();
            Choose(menu, 4);
            Assert.Equal(Resources.ConfirmExit, Message(Top));
            // The field is compared with the enum value itself, so the box must be a Yes/No box
            // and not one with a single OK button.
            Assert.Equal(MessageBoxScreen.MsgBoxButtons.YesNo, Field(Top, "buttons"));
            Press(Top, PlayerIndex.One, Buttons.B);
            Until(() => Top == menu);

            // The highlight stays on Exit, so A asks again and the second A, Yes, leads in trial
            // mode to the trial-over screen alone on the stack.
            Press(menu, PlayerIndex.One, Buttons.A);
            Press(Top, PlayerIndex.One, Buttons.A);
            Until(() => Top is TrialOverScreen && Top.ScreenState == ScreenState.Active);
            Assert.Single(Screens);

            bool exiting = false;
            // The subscription sees Exiting only when the game really quits; Game.Tick runs one
            // loop of the game so the exit asked for by pad Four's A is acted on.
            Game.Exiting += (sender, e) => exiting = true;
            Press(Top, PlayerIndex.Four, Buttons.A);
            Game.Tick();
            Assert.True(exiting);
        }

        [Fact]
        public void TheTrialCountsDownAndEndsOnTheTrialOverScreenAt420Seconds()
        {
            // Ten frames of one second each must take exactly ten seconds off the trial time left.
            int left = TrialLeft();
            Frames(10, 1.0);
            Assert.Equal(left - 10, TrialLeft());

            // The long wait in updates alone, as a slow machine's fixed-step game loop runs them.
            while (TrialLeft() > 1)
                ScreenManager.Update(Time(1.0));
            // One more 1/60 s frame still leaves more than TRIALTIME minus one second used, so no
            // trial-over screen may have appeared yet.
            Frames(1);
            Assert.Null(Screen<TrialOverScreen>());

            Until(() => Top is TrialOverScreen && Top.ScreenState == ScreenState.Active);
            Assert.True(ScreenManager.TrialOver);
            // Until steps in 0.1 s frames, so the trial may end at most a couple of seconds past
            // TRIALTIME.
            Assert.InRange(ScreenManager.ElapsedTrialTime, ScreenManager.TRIALTIME, ScreenManager.TRIALTIME + 2);
        }

        [Fact]
        public void PlayMenuLocksTheMiniGamesInTheTrialAndOpensEachGamesLogin()
        {
            MenuScreen menu = ToMainMenu();
            Choose(menu, 0);
            Assert.Equal(new[] { "Main Game", "Relax Time", "Banker Sniper", "Rare Coins", "Invaders" },
                         Items(menu).Select(i => i.Text).ToArray());

            // The first locked item uses the plain trial message, and the other three name their
            // game in the formatted one; each is opened, checked and dismissed in turn.
            string[] locked = { Resources.NotAvailableInTrial,
                                string.Format(Resources.NotAvailableInTrial1, "Banker Sniper"),
                                string.Format(Resources.NotAvailableInTrial1, "Rare Coins"),
                                string.Format(Resources.NotAvailableInTrial1, "Invaders") };
            for (int i = 0; i < locked.Length; i++)
            {
                Choose(menu, 1 + i);
                Assert.Equal(locked[i], Message(Top));
                Press(Top, PlayerIndex.One, Buttons.A);
                Until(() => Top == menu);
            }

            // Main Game stays open in the trial and leads to a login screen set up for it; B
            // returns to a MenuScreen.
            Choose(menu, 0);
            Until(() => Top is LoginScreen && Top.ScreenState == ScreenState.Active);
            Assert.Equal(LoginScreen.GameType.AvatarBanker, Field(Top, "selectedGame"));
            Press(Top, PlayerIndex.One, Buttons.B);
            Until(() => Top is MenuScreen && Top.ScreenState == ScreenState.Active);

            // The full game is simulated from here on, and the harness puts trial mode back on
            // afterwards.
            Guide.IsTrialMode = false;
            LoginScreen.GameType[] games = { LoginScreen.GameType.Sniper, LoginScreen.GameType.RareCoins,
                                             LoginScreen.GameType.Invaders };
            for (int i = 0; i < games.Length; i++)
            {
                // Top is read again on each pass, since coming back from login gives a MenuScreen
                // that need not be the one chosen from before.
                menu = (MenuScreen)Top;
                Choose(menu, 0);
                Choose(menu, 2 + i);
                Until(() => Top is LoginScreen && Top.ScreenState == ScreenState.Active);
                Assert.Equal(games[i], Field(Top, "selectedGame"));
                Press(Top, PlayerIndex.One, Buttons.B);
                Until(() => Top is MenuScreen && Top.ScreenState == ScreenState.Active);
            }

            menu = (MenuScreen)Top;
            // B from the play menu restores the main items; Relax Time then opens its screen
            // directly, with no login screen anywhere on the stack.
            Choose(menu, 0);
            Press(menu, PlayerIndex.One, Buttons.B);
            Assert.Equal("Play", Items(menu)[0].Text);
            Choose(menu, 0);
            Choose(menu, 1);
            Until(() => Top is MassageScreen);
            Assert.Null(Screen<LoginScreen>());
        }

        [Fact]
        public void LoginSignsInReadiesAndStartsTheChosenGameWithAIMakingUpFour()
        {
            MenuScreen menu = ToMainMenu();
            Choose(menu, 0);
            Choose(menu, 0);
            Until(() => Top is LoginScreen && Top.ScreenState == ScreenState.Active);
            LoginScreen login = (LoginScreen)Top;
            // All four pad indexes, 0 to 3, start out not signed in.
            Assert.Equal(new[] { 0, 1, 2, 3 }, login.NotSignedInIndexes());

            // A from an unsigned pad signs a gamer in at the first free index, which here is One,
            // and the login screen adds that gamer's card showing the cross.
            Press(login, PlayerIndex.One, Buttons.A);
            Frames(1);
            SignedInGamer one = Gamer.SignedInGamers[PlayerIndex.One];
            Assert.Equal(new[] { 1, 2, 3 }, login.NotSignedInIndexes());
            AvatarCard card = Assert.Single(Cards(login));
            Assert.Equal(one.Gamertag, card.GamerTag);
            Assert.IsType<RenderTarget2D>(card.CurrentFrame);
            Assert.False(login.IsReady(one.Gamertag));
            Assert.Same(Field(card, "cross"), Field(card, "status"));

            // Under the name: no session score before a game, then the score and places.
            int line = (int)((SpriteFont)Field(login, "font")).MeasureString("X").Y;
            // The area is in fixed screen pixels, two font lines high and starting two lines below
            // y 100, so it depends on where the login screen draws the first card's text.
            Rectangle underName = new Rectangle(381, 100 + 2 * line, 170, 2 * line);
            Assert.Equal(0, Lit(underName));
            // Adding a session score of 250 with one first place makes text appear in the area
            // that stayed black before.
            ScreenManager.PlayerScores.AddScore(new PlayerScore(one.Gamertag, PlayerScore.PlayerTypes.Player, 250) { FirstPlaces = 1 });
            Frames(1);
            Assert.True(Lit(underName) > 0, "no session score");

            // A from a signed-in gamer readies them: the card plays Clap and its status becomes
            // the tick; X then unreadies them and the card leaves Clap.
            Press(login, PlayerIndex.One, Buttons.A);
            Frames(1);
            Assert.True(login.IsReady(one.Gamertag));
            Assert.Equal(AvatarAnimationPreset.Clap, card.lastPreset);
            Assert.Same(Field(card, "tick"), Field(card, "status"));

            Press(login, PlayerIndex.One, Buttons.X);
            Frames(1);
            Assert.False(login.IsReady(one.Gamertag));
            Assert.NotEqual(AvatarAnimationPreset.Clap, card.lastPreset);

            // Pad Two's A signs a second gamer in, and pad One's A readies One, so there are two
            // cards with only One ready.
            Press(login, PlayerIndex.Two, Buttons.A);
            Press(login, PlayerIndex.One, Buttons.A);
            Frames(1);
            Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.Two]);
            Assert.Equal(2, Cards(login).Count);

            // Start from the unready pad Two does nothing, while Start from One warns that not
            // everyone is ready; accepting starts the game with just the ready gamer and three AI
            // to make up four.
            Press(login, PlayerIndex.Two, Buttons.Start);
            Assert.Same(login, Top);
            Press(login, PlayerIndex.One, Buttons.Start);
            Assert.Equal(Resources.NotAllPlayersReady, Message(Top));
            Press(Top, PlayerIndex.One, Buttons.A);
            Until(() => Top is ABPlayGame);
            Assert.Equal(new[] { one.Gamertag }, (List<string>)Field(Top, "gamerTags"));
            Assert.Equal(3, Field(Top, "numAI"));

            // The login screen is gone: a later sign-in adds it no card.
            Guide.ShowSignIn(1, false);
            Assert.Equal(2, Cards(login).Count);
        }

        [Fact]
        public void MessageBoxAcceptsWithThePadThatPressedAAndBClosesItWithoutAccepting()
        {
            MenuScreen menu = ToMainMenu();
            List<PlayerIndex> accepted = new List<PlayerIndex>();

            // Passing pad Two to Choose makes Two the box's controlling player, so B from pad One
            // is ignored for half a second.
            Choose(menu, 2, PlayerIndex.Two);
            MessageBoxScreen box = (MessageBoxScreen)Top;
            Assert.Equal(PlayerIndex.Two, box.ControllingPlayer);
            box.Accepted += (sender, e) => accepted.Add(e.PlayerIndex);
            Press(box, PlayerIndex.One, Buttons.B);
            Frames(5, 0.1);
            Assert.Same(box, Top);
            Press(box, PlayerIndex.Two, Buttons.B);
            Until(() => Top == menu);
            Assert.Empty(accepted);

            // In the trial, Play then Relax Time gives the locked message box, whose Accepted
            // event reports pad Three, the pad that pressed A.
            Choose(menu, 0);
            Choose(menu, 1);
            box = (MessageBoxScreen)Top;
            box.Accepted += (sender, e) => accepted.Add(e.PlayerIndex);
            Press(box, PlayerIndex.Three, Buttons.A);
            Until(() => Top == menu);
            Assert.Equal(new[] { PlayerIndex.Three }, accepted);
        }

        #endregion

        #region Rules

        [Fact]
        public void AButtonHeldSinceTheLastFrameDoesNotActAgain()
        {
            MenuScreen menu = ToMainMenu();

            // Setting last frame's pad state equal to this one makes DPadDown and A held rather
            // than newly pressed, so the menu neither moves nor opens Play.
            InputState held = Pad(PlayerIndex.One, Buttons.DPadDown, Buttons.A);
            held.LastGamePadStates[0] = held.CurrentGamePadStates[0];
            menu.HandleInput(held, Time());

            Assert.Equal(0, Highlighted(menu));
            Assert.Equal("Play", Items(menu)[0].Text);
        }

        #endregion

        #region Helpers

        /// <summary>A on the intro; frames until the main menu is shown.</summary>
        MenuScreen ToMainMenu()
        {
            Press(Screen<ABIntroScreen>(), PlayerIndex.One, Buttons.A);
            Until(() => Top is MenuScreen && Top.ScreenState == ScreenState.Active);
            return (MenuScreen)Top;
        }

        /// <summary>Down to the item from the highlighted one, then A.</summary>
        void Choose(MenuScreen menu, int item, PlayerIndex player = PlayerIndex.One)
        {
            // The highlight wraps, so any valid index is reached by moving down, but the loop has
            // no limit and relies on the item existing.
            while (Highlighted(menu) != item)
                Press(menu, player, Buttons.DPadDown);
            Press(menu, player, Buttons.A);
        }

        void Until(Func<bool> condition, double seconds = 0.1)
        {
            // One hundred frames of the given length: with the 0.1 s default a wait covers up to
            // ten seconds of game time before FramesUntil fails the test.
            FramesUntil(condition, 100, seconds);
        }

        void Stick(GameScreen screen, PlayerIndex player, Vector2 leftStick)
        {
            // Only the left stick is set: triggers at zero and no buttons.
            screen.HandleInput(Pad(player, leftStick, 0, 0), Time());
        }

        void Trigger(GameScreen screen, float left, float right, Buttons trigger)
        {
            // Pad One with the stick centred, both trigger values set, and the trigger's button
            // flagged as pressed.
            screen.HandleInput(Pad(PlayerIndex.One, Vector2.Zero, left, right, trigger), Time());
        }

        int TrialLeft()
        {
            // The cast truncates toward zero, so 10.7 seconds left counts as 10.
            return (int)(ScreenManager.TRIALTIME - ScreenManager.ElapsedTrialTime);
        }

        /// <summary>Pixels of the last drawn frame in the area that are not black.</summary>
        int Lit(Rectangle area)
        {
            Color[] pixels = new Color[area.Width * area.Height];
            Game.GraphicsDevice.GetBackBufferData(area, pixels, 0, pixels.Length);
            // Frames clears to black before drawing, so a pixel counts as lit only when its red,
            // green and blue sum to more than 60.
            return pixels.Count(p => p.R + p.G + p.B > 60);
        }

        /// <summary>The names of the cues playing (AudioEngine keeps them in an internal list).</summary>
        string[] Cues()
        {
            return ((IEnumerable)Field(ScreenManager.AudioEngine, "ActiveCues")).Cast<Cue>().Select(c => c.Name).ToArray();
        }

        static string Message(GameScreen box)
        {
            // Assert.IsType fails the test when the screen is not a message box, before its
            // message is read.
            return (string)Field(Assert.IsType<MessageBoxScreen>(box), "message");
        }

        static List<MenuItem> Items(MenuScreen screen)
        {
            return ((Menu)Field(screen, "menu")).MenuItems;
        }

        static int Highlighted(MenuScreen screen)
        {
            // The index lives on the MenuScreen's private Menu object, so two reflection reads are
            // needed.
            return (int)Field(Field(screen, "menu"), "currentMenuItem");
        }

        static List<AvatarCard> Cards(LoginScreen login)
        {
            return (List<AvatarCard>)Field(login, "AvatarCards");
        }

        #endregion
    }
}
