/*
 * Shows a pause screen that keeps the menu backdrop animating while a two-item menu offers Resume
 * and Quit. LoadContent builds the camera, 125 falling coins, two background copies, the ticker
 * tape and the menu, and restarts the theme music when needed. Update scrolls the background only
 * while the shared RunningDude is in its Run animation, drops and respawns coins, and advances the
 * menu and the ticker. HandleInput maps A and B to RunningDude reactions, the D-pad or left stick
 * to menu movement, X and Y to select and cancel, and Back and Start to moving the camera. Resume
 * and cancel switch to in-game music and close the screen; Quit asks for confirmation first.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace AvatarBanker
{
    class PauseMenuScreen : GameScreen
    {
        #region Enums
        enum Menus
        {
            Main,
            NewGame,
            Options,
            Credits,
            Pause
        }
        #endregion

        #region Constants
        /// <summary>
        /// Pixels each background copy moves left per update, a fixed rate that ignores elapsed
        /// time.
        /// </summary>
        const float SCROLLSPEED = 2;
        /// <summary>
        /// Number of coins kept alive; a coin that falls out of range is replaced in place, so the
        /// list never grows past this.
        /// </summary>
        const int MAXDROPPINGCOINS = 125;
        const float COINSCALE = .005f;
        /// <summary>
        /// Fall rate in units per second. It is a constant speed, not an acceleration, because
        /// Update subtracts it times the elapsed seconds from Y on each frame.
        /// </summary>
        const float GRAVITY = .981f;
        #endregion

        #region Private Fields
        private Menus currentMenu;
        private ContentManager content;
        /// <summary>
        /// Shared by RunningDude.Update and DrawCoin; LoadContent replaces this instance.
        /// </summary>
        private Camera3D currentCamera = new Camera3D();
        /// <summary>
        /// Two copies of the scrolling texture placed side by side, so that one always fills the
        /// gap the other leaves.
        /// </summary>
        private Vector2 bg1Position;
        private Vector2 bg2Position;
        private Menu menu;
        private TickerTapeTextured tickertape;
        private List<DroppingCoin> droppingCoins = new List<DroppingCoin>();
        private Random random = new Random();
        float aspectRatio;
        private Texture2D blankTex;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public PauseMenuScreen()
        {
            // Fade in and fade out each take half a second; Draw applies the resulting
            // TransitionAlpha to every sprite.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }
        #endregion

        #region Overrides
        #region LoadContent
        public override void LoadContent()
        {
            // Created once, so later LoadContent calls reuse the same manager.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            currentCamera = new Camera3D();
            currentCamera.Name = "";
            // The camera sits 2.5 units along X and looks back toward X 0 at the same height and
            // depth, so the coins fall across its view.
            currentCamera.Target = new Vector3(0.0f, .75f, .3f);
            currentCamera.Position = new Vector3(2.5f, .75f, .3f);
            aspectRatio = ScreenManager.GraphicsDevice.Viewport.AspectRatio;

            // side is -2 to 2, so X and Z each lie between 0 and side, and a side of 0 places the
            // coin on the vertical axis; Y is a whole number from 4 to 9, and the spin is 1 to 4
            // radians per second.
            for (int i = 0; i < MAXDROPPINGCOINS; i++)
            {
                DroppingCoin tempCoin = new DroppingCoin();

                tempCoin.RotateSpeed = random.Next(1, 5);
                int side = random.Next(-2, 3);
                tempCoin.Position = new Vector3(
                    ((float)random.NextDouble() * side),
                   random.Next(4, 10),
                    ((float)random.NextDouble() * side));
                droppingCoins.Add(tempCoin);
            }

            
            bg1Position = new Vector2(0f, 0f);
            // The second copy starts one texture width to the right of the first.
            bg2Position = new Vector2(ScreenManager.ScrollingBackGroundTex.Width, 0f);
            tickertape = new TickerTapeTextured(ScreenManager.ABLogo,
               new Vector2(1290, ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Y + ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Height));

            // Starts the current theme when nothing is playing or when the active song is the
            // named track; any other song keeps playing.
            if (MediaPlayer.Queue.ActiveSong == null)
                MediaPlayer.Play(ScreenManager.ThemeMusic[ScreenManager.CurrentThemeSong].Song);
            else if (MediaPlayer.Queue.ActiveSong.Name == "Assets\\Audio\\Wavs\\Shiny Tech2")
                MediaPlayer.Play(ScreenManager.ThemeMusic[ScreenManager.CurrentThemeSong].Song);

            // Loaded through this screen's own manager, so UnloadContent releases it.
            blankTex = content.Load<Texture2D>("Assets\\textures\\whitePixel");
            // Builds the menu that Update, HandleInput and Draw all use, so it must run before
            // them.
            NewPauseMenu();
        }
        #endregion

        #region UnloadContent
        public override void UnloadContent()
        {
            // Releases only what this screen's ContentManager loaded; the textures, models and
            // sounds reached through ScreenManager are not loaded through it here.
            content.Unload();
        }
        #endregion

        #region Update
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {

            // The runner advances with this screen's camera and aspect ratio on every update.
            ScreenManager.RunningDude.Update(gameTime, currentCamera, aspectRatio, true);

            // The background scrolls only while the runner is in Run, so once A or B changes its
            // animation the scenery stops.
            if (ScreenManager.RunningDude.CurrentType == AnimationType.Run)
            {
                // Moves one copy left. Once it is a full width off the left edge, it is placed
                // after the other copy with a 5-pixel overlap. With a 1280-wide texture, bg1 at
                // -1282 jumps to bg2's 0 plus 1275; bg2 then moves to -2, leaving a 3-pixel
                // overlap because bg1 is updated first.
                UpdateBackground(ref bg1Position, ref bg2Position);
                UpdateBackground(ref bg2Position, ref bg1Position);
            }

            for (int i = 0; i < droppingCoins.Count; i++)
            {

                // A coin below Y -2 is replaced by a new one at a fresh random spot, and it still
                // falls during this frame. Starting at Y 9, a coin takes about 11.2 seconds to
                // reach -2.
                if (droppingCoins[i].Position.Y < -2)
                {
                    droppingCoins[i] = new DroppingCoin();
                    droppingCoins[i].RotateSpeed = random.Next(1, 5);
                    int side = random.Next(-2, 3);
                    droppingCoins[i].Position = new Vector3(
                        ((float)random.NextDouble() * side),
                       random.Next(4, 10),
                        ((float)random.NextDouble() * side));
                }
                // Spin and fall both scale with elapsed time, unlike the background scroll.
                droppingCoins[i].Rotation.Y += droppingCoins[i].RotateSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                droppingCoins[i].Position.Y -= GRAVITY * (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            
            menu.Update(gameTime);
            tickertape.Update(gameTime);

            // false is passed instead of coveredByOtherScreen, so the base class is told this
            // screen is not covered even while the quit message box is on top.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        private void UpdateBackground(ref Vector2 position, ref Vector2 otherPos)
        {
            position.X -= SCROLLSPEED;

            if (position.X < -ScreenManager.ScrollingBackGroundTex.Width)
                position.X = otherPos.X + ScreenManager.ScrollingBackGroundTex.Width - 5;
        }
        #endregion

        #region HandleInput
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            PlayerIndex playerIndex;

            // A and B act only while the runner is in Run. In a frame where both are pressed, A
            // sets Faint and the B check then fails.
            if (input.IsNewButtonPress(Buttons.A, null, out playerIndex) &&
                ScreenManager.RunningDude.CurrentType == AnimationType.Run)
            {
                ScreenManager.SoundBank.PlayCue("singleShot");
                ScreenManager.RunningDude.CurrentType = AnimationType.Faint;
            }
            if (input.IsNewButtonPress(Buttons.B, null, out playerIndex) &&
                ScreenManager.RunningDude.CurrentType == AnimationType.Run)
            {
                ScreenManager.SoundBank.PlayCue("fart");
                ScreenManager.RunningDude.CurrentType = AnimationType.Laugh;
            }
            // Either the D-pad or the left stick moves the selection, with a sound cue on each
            // press.
            if (input.IsNewButtonPress(Buttons.DPadDown, null, out playerIndex) ||
                input.IsNewButtonPress(Buttons.LeftThumbstickDown, null, out playerIndex))
            {
                ScreenManager.SoundBank.PlayCue("swoosh");
                menu.NextMenuItem();
            }
            if (input.IsNewButtonPress(Buttons.DPadUp, null, out playerIndex) ||
                input.IsNewButtonPress(Buttons.LeftThumbstickUp, null, out playerIndex))
            {
                ScreenManager.SoundBank.PlayCue("swoosh");
                menu.PreviousMenuItem();
            }

            // On this screen X selects and Y cancels, and the pressing player's index is passed to
            // the menu.
            if (input.IsNewButtonPress(Buttons.X, null, out playerIndex))
            {
                ScreenManager.SoundBank.PlayCue("metalscrape");
                menu.SelectMenuItem(playerIndex);
            }

            if (input.IsNewButtonPress(Buttons.Y, null, out playerIndex))
            {
                ScreenManager.SoundBank.PlayCue("metalscrape");
                menu.CancelMenuItem(playerIndex);
            }

            // Back and Start move the camera 0.1 along Z per press, which shifts the coin view and
            // the camera handed to RunningDude.
            if (input.IsBack(null, out playerIndex))
                currentCamera.Position.Z += .1f;
            if (input.IsStart(null, out playerIndex))
                currentCamera.Position.Z -= .1f;

            base.HandleInput(input, gameTime);
        }
        #endregion

        #region Draw
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
            byte fade = TransitionAlpha;

            // Our buffers will be full of white stuff at the end of
            // this, so we actually don't have to clear the backbuffer

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // In draw order: a white full-screen fill, the two scrolling copies, then
            // BackGroundTexture stretched over the whole screen, each faded by the same alpha.
            spriteBatch.Draw(ScreenManager.BlankTexture, fullscreen,
                            new Color(Color.White.R, Color.White.G, Color.White.B, fade));

            spriteBatch.Draw(ScreenManager.ScrollingBackGroundTex,
                    bg1Position,
                    new Color(Color.White.R, Color.White.G, Color.White.B, fade));
            spriteBatch.Draw(ScreenManager.ScrollingBackGroundTex,
                    bg2Position,
                    new Color(Color.White.R, Color.White.G, Color.White.B, fade));

            spriteBatch.Draw(ScreenManager.BackGroundTexture,
                    fullscreen,
                    new Color(Color.White.R, Color.White.G, Color.White.B, fade));

            spriteBatch.End();
            
            // The 3D runner is drawn outside any sprite batch, after the background and before the
            // ticker.
            ScreenManager.RunningDude.Draw(gameTime, false);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
              tickertape.Draw(gameTime, ref spriteBatch);
            spriteBatch.End();


            // Coins are drawn after the ticker and before the menu, so the menu is always on top.
            foreach (DroppingCoin coin in droppingCoins)
                DrawCoin(coin);

            menu.Draw(gameTime, ref spriteBatch, ref ScreenManager.SelectedTex,
                ref ScreenManager.NotSelectedTex, ref blankTex);
        } 
        #endregion 
        #endregion

        #region Private Methods


        private void DrawCoin(DroppingCoin coin)
        {
            // Each mesh's world matrix is its bone transform, then the 0.005 scale, then a spin
            // about Y by the coin's angle, then a move to the coin's position. The view and
            // projection are rebuilt from the current camera on every call.
            Matrix[] transforms = new Matrix[ScreenManager.MenuCoinModel.Bones.Count];
            ScreenManager.MenuCoinModel.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in ScreenManager.MenuCoinModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.World = transforms[mesh.ParentBone.Index]
                        * Matrix.CreateScale(new Vector3(COINSCALE))
                        * Matrix.CreateRotationY(coin.Rotation.Y)
                        * Matrix.CreateTranslation(coin.Position);

                    effect.View = Matrix.CreateLookAt(
                        currentCamera.Position,
                        currentCamera.Target,
                        Vector3.Up);

                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(
                        MathHelper.ToRadians(45.0f),
                        aspectRatio, 1.0f, 10000.0f);
                }

                mesh.Draw();
            }
        }

        /// <summary>
        /// Rebuilds the menu with two items anchored at the title-safe corner, each wired to select
        /// and cancel handlers.
        /// </summary>
        private void NewPauseMenu()
        {
            currentMenu = Menus.Pause;
            menu = new Menu("Pause Menu", ScreenManager.Font70);

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            Vector2 titlePosition = new Vector2(ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.X,
                ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Y);

            MenuItem tempItem;

            tempItem = new MenuItem(
                titlePosition + new Vector2(50, 0));

            tempItem.Text = "Resume";
            tempItem.Description = "Resume the current game.";
            tempItem.OnSelect += new MenuItem.EventHandler(this.x_OnSelect1);
            tempItem.OnCancel += new MenuItem.EventHandler(this.x_OnCancel);
            menu.AddMenuItem(tempItem);

            // Quit sits below Resume by 30% of the selected-item texture's height.
            tempItem = new MenuItem(
            titlePosition + new Vector2(50, (ScreenManager.SelectedTex.Height * 0.3f)));

            tempItem.Text = "Quit";
            tempItem.Description = "I've had enough and want to quit the current game.";
            tempItem.OnSelect += new MenuItem.EventHandler(this.x_OnSelect2);
            tempItem.OnCancel += new MenuItem.EventHandler(this.x_OnCancel);
            menu.AddMenuItem(tempItem);
        }

         #region Private Event Handlers 
        /// <summary>
        /// Selecting Resume behaves exactly like cancelling.
        /// </summary>
        private void x_OnSelect1(object sender, SelectEventArgs e)
        {
            x_OnCancel(sender, e);
        }

        /// <summary>
        /// Quit does nothing until the Yes/No box is accepted, and then
        /// ConfirmQuitMessageBoxAccepted runs.
        /// </summary>
        private void x_OnSelect2(object sender, SelectEventArgs e)
        {
            MessageBoxScreen messageBox = new MessageBoxScreen(
                    Resources.ConfirmQuitGame,
                    MessageBoxScreen.MsgBoxButtons.YesNo);

            messageBox.Accepted += new EventHandler<PlayerIndexEventArgs>(ConfirmQuitMessageBoxAccepted);
            ScreenManager.AddScreen(messageBox, ControllingPlayer);
        }

        /// <summary>
        /// Plays the in-game music when nothing is playing or when the active song is the named
        /// track, then exits this screen; cancelling either menu item leads here.
        /// </summary>
        private void x_OnCancel(object sender, SelectEventArgs e)
        {
            if (MediaPlayer.Queue.ActiveSong == null)
                MediaPlayer.Play(ScreenManager.InGameMusic);
            else if (MediaPlayer.Queue.ActiveSong.Name == "Assets\\Audio\\Wavs\\Comeuppance")
                MediaPlayer.Play(ScreenManager.InGameMusic);
            ExitScreen();
        }

        void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // Passes LoadingScreen.Load a new BackgroundScreen and MenuScreen, with false and no
            // controlling player.
            LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new MenuScreen());
        }
        #endregion

        #endregion
    }
}
