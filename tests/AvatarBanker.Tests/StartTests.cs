/*
 * Runs the game in the harness for 120 frames, then checks that the screens are background, main
 * menu and intro in that order. It also checks that the top screen is active and that the viewport
 * is 1280 by 720.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarBanker.Tests
{
    public class StartTests : GameHarness
    {
        [Fact]
        public void TheGameStartsOnTheIntroOverTheMainMenu()
        {
            Frames(120);

            Assert.Equal(new[] { typeof(BackgroundScreen), typeof(MenuScreen), typeof(ABIntroScreen) },
                         Screens.Select(s => s.GetType()).ToArray());
            Assert.Equal(ScreenState.Active, Top.ScreenState);
            Assert.Equal(1280, Game.GraphicsDevice.Viewport.Width);
            Assert.Equal(720, Game.GraphicsDevice.Viewport.Height);
        }
    }
}
