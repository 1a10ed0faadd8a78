/*
 * Sets up a 1280x720 window with a 24-bit depth buffer, adds gamer services, the screen manager
 * and a frame counter as components, and stacks the background, menu and intro screens. Program
 * creates the game, runs its loop and disposes it on exit.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBanker
{
    /// <summary>
    /// The game: a 1280x720 window, the screen manager and the intro over the main menu.
    /// </summary>
    public class AvatarBankerGame : Game
    {
        #region Fields

        GraphicsDeviceManager graphics;
        ScreenManager screenManager;

        #endregion

        #region Initialization

        public AvatarBankerGame()
        {
            Content.RootDirectory = "Content";

            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24;

            screenManager = new ScreenManager(this);
            screenManager.Graphics = graphics;

            // Making this component records the game statically; SignedInGamer.GetProfile needs
            // that to reach the GraphicsDevice for gamer pictures, and throws without it.
            Components.Add(new GamerServicesComponent(this));
            Components.Add(screenManager);
            Components.Add(new FPSComponent(this));

            // Screens go in bottom to top, so the intro, added last, sits over the menu.
            screenManager.AddScreen(new BackgroundScreen(), null);
            screenManager.AddScreen(new MenuScreen(), null);
            screenManager.AddScreen(new ABIntroScreen(), null);
        }

        #endregion

        #region Draw

        protected override void Draw(GameTime gameTime)
        {
            // Clear first, because base.Draw then draws the components onto this frame.
            graphics.GraphicsDevice.Clear(Color.Black);

            base.Draw(gameTime);
        }

        #endregion
    }

    #region Entry Point

    static class Program
    {
        static void Main(string[] args)
        {
            using (AvatarBankerGame game = new AvatarBankerGame())
            {
                game.Run();
            }
        }
    }

    #endregion
}
