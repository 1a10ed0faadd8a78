using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AvatarBanker.Tests
{
    /// <summary>
    /// Starts the real game headless for each test and runs its frames the way the
    /// game loop does, with a fixed step. Pads are not attached here: input reaches
    /// a screen through an InputState whose state arrays the test sets, handed to
    /// the screen as ScreenManager hands its own.
    /// </summary>
    public abstract class GameHarness : IDisposable
    {
        protected readonly AvatarBankerGame Game;
        protected readonly ScreenManager ScreenManager;
        TimeSpan total;

        protected GameHarness()
        {
            // Sign-ins and trial mode are set before the game is made, so no earlier test's state
            // leaks in.
            Gamer.ClearSignedInGamers();
            Guide.IsTrialMode = true;

            Game = new AvatarBankerGame();
            // One frame lets the game set up and add its ScreenManager.
            Game.RunOneFrame();
            ScreenManager = Game.Components.OfType<ScreenManager>().Single();
        }

        public void Dispose()
        {
            // Mesa's llvmpipe can hang destroying a context while drawing is still queued:
            // reading a pixel back waits for the drawing to finish.
            Game.GraphicsDevice.GetBackBufferData(new Rectangle(0, 0, 1, 1), new Color[1], 0, 1);
            Game.Dispose();
            Gamer.ClearSignedInGamers();
            Guide.IsTrialMode = true;
        }

        protected GameTime Time(double seconds = 1 / 60.0)
        {
            TimeSpan step = TimeSpan.FromSeconds(seconds);
            // Each call moves the shared clock on, so every GameTime, Press's too, is later than
            // the last.
            total += step;
            return new GameTime(total, step);
        }

        /// <summary>Updates and draws the screens, as a frame of the game does.</summary>
        protected void Frames(int count, double seconds = 1 / 60.0)
        {
            for (int i = 0; i < count; i++)
            {
                GameTime gameTime = Time(seconds);
                ScreenManager.Update(gameTime);
                // A black clear before each draw makes the back buffer hold only this frame for
                // Lit.
                Game.GraphicsDevice.Clear(Color.Black);
                ScreenManager.Draw(gameTime);
            }
        }

        /// <summary>Runs frames until the condition holds; fails after the limit.</summary>
        protected void FramesUntil(Func<bool> condition, int limit = 600, double seconds = 1 / 60.0)
        {
            // The condition is checked before each frame, so no frame runs if it already holds.
            for (int i = 0; i < limit && !condition(); i++)
                Frames(1, seconds);

            Assert.True(condition(), "the condition did not come true in " + limit + " frames");
        }

        protected GameScreen[] Screens { get { return ScreenManager.GetScreens(); } }

        protected T Screen<T>() where T : GameScreen
        {
            return Screens.OfType<T>().LastOrDefault();
        }

        protected GameScreen Top { get { return Screens.Last(); } }

        /// <summary>Loads screens as the game does, and runs frames until they are on.</summary>
        protected T Show<T>(T screen, PlayerIndex? player = null, params GameScreen[] under) where T : GameScreen
        {
            LoadingScreen.Load(ScreenManager, false, player, under.Concat(new GameScreen[] { screen }).ToArray());
            FramesUntil(() => screen.ScreenState == ScreenState.Active);
            return screen;
        }

        /// <summary>A private field of a game object, where nothing on screen shows the outcome.</summary>
        protected static object Field(object owner, string name)
        {
            // Only fields declared on the runtime type itself are found. An inherited private
            // field gives null and then a NullReferenceException.
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>An input state in which the player holds these buttons, all of them new.</summary>
        protected static InputState Pad(PlayerIndex player, params Buttons[] buttons)
        {
            return Pad(player, Vector2.Zero, 0, 0, buttons);
        }

        protected static InputState Pad(PlayerIndex player, Vector2 leftStick, float leftTrigger, float rightTrigger, params Buttons[] buttons)
        {
            InputState input = new InputState();
            input.CurrentGamePadStates[(int)player] =
                new GamePadState(leftStick, Vector2.Zero, leftTrigger, rightTrigger, buttons);
            // Last state stays empty, so every button is a new press, and the pad counts as
            // connected.
            input.GamePadWasConnected[(int)player] = true;
            return input;
        }

        /// <summary>Hands the screen a press of the buttons by the player.</summary>
        protected void Press(GameScreen screen, PlayerIndex player, params Buttons[] buttons)
        {
            screen.HandleInput(Pad(player, buttons), Time());
        }
    }
}
