/*
 * Runs the animated title menu: a running avatar, a two-tile scrolling backdrop, a ticker tape, a
 * shower of falling 3D coins and a two-level menu that starts the game modes. LoadContent must run
 * before Update, HandleInput or Draw, since it creates the camera, the coins, the ticker and the
 * first menu. Update advances the avatar and scrolls the backdrop only while the avatar runs. It
 * also drops and respawns the coins and ticks the menu. HandleInput maps pad presses to avatar
 * reactions and to menu moves. The menu object is rebuilt whole whenever the level changes, and
 * currentMenu tells the shared select handlers which level fired them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace AvatarBanker
{
    class MenuScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Pixels each backdrop tile moves left per Update call; the step is per frame and is not
        /// scaled by elapsed time, unlike the coin motion.
        /// </summary>
        const float SCROLLSPEED = 2f;
        /// <summary>
        /// Coins are created once in LoadContent and recycled in place by Update, so the list holds
        /// exactly this many.
        /// </summary>
        const int MAXDROPPINGCOINS = 125;
        /// <summary>
        /// Uniform scale applied to the coin model before its spin and translation in DrawCoin.
        /// </summary>
        const float COINSCALE = .005f;
        /// <summary>
        /// World units per second that each coin falls; it is used as a constant speed, not as an
        /// acceleration.
        /// </summary>
        const float GRAVITY = 0.981f;

        /// <summary>
        /// The live menu; NewMainMenu and NewPlayMenu each replace it with a new object rather than
        /// editing it.
        /// </summary>
        Menu menu;
        /// <summary>
        /// Which menu level is showing; the select handlers are shared by both levels and branch on
        /// this value.
        /// </summary>
        Menus currentMenu;

        ContentManager content;

        List<DroppingCoin> droppingCoins = new List<DroppingCoin>();

        /// <summary>
        /// Replaced in LoadContent; its Position and Target build the coin view matrix and are
        /// passed to the avatar each Update.
        /// </summary>
        Camera3D currentCamera = new Camera3D();
        /// <summary>
        /// Top-left corners of the two copies of the scrolling texture, laid side by side so that
        /// one copy covers the gap the other leaves.
        /// </summary>
        Vector2 bg1Position;
        Vector2 bg2Position;
        /// <summary>
        /// Captured once in LoadContent and reused for the coin projection and the avatar update;
        /// it is not read again if the viewport changes.
        /// </summary>
        float aspectRatio;

        Random random = new Random();

        TickerTapeTextured tickertape;
        Texture2D blankTex;
        #endregion

        #region MenuEnum

        enum Menus
        {
            Main,
            NewGame,
            Options,
            Credits

        }

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public MenuScreen()
        {
            // Half-second transitions; the TransitionAlpha they produce fades every backdrop layer
            // in Draw.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            // The ContentManager is created only on the first call, so a repeated LoadContent
            // reuses it.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            // The camera sits 2.5 units out along +X at height 0.75 and looks back toward the
            // origin, where the coins spawn and fall.
            currentCamera = new Camera3D();
            currentCamera.Name = "";
            currentCamera.Target = new Vector3(0.0f, 0.75f, 0.3f);
            currentCamera.Position = new Vector3(2.5f, 0.75f, 0.3f);
            
            aspectRatio = ScreenManager.GraphicsDevice.Viewport.AspectRatio;

            // Each coin gets an integer spin of 1 to 4 radians per second and a height of 4 to 9,
            // because Next's upper bound is exclusive. Its X and Z are separate random fractions
            // times one shared side value in -2..2. For example, side -2 with fractions 0.5 and
            // 0.25 gives X -1 and Z -0.5, and side 0 puts the coin on the vertical axis.
            for (int i = 0; i < MAXDROPPINGCOINS; i++)
            {
                DroppingCoin coin = new DroppingCoin();
                coin.RotateSpeed = random.Next(1, 5);
                int side = random.Next(-2, 3);
                coin.Position = new Vector3((float)random.NextDouble() * side, random.Next(4, 10),
                    (float)random.NextDouble() * side);

                droppingCoins.Add(coin);

            }

            // The second tile starts exactly one texture width to the right of the first, so the
            // two form a continuous strip.
            bg1Position = Vector2.Zero;
            bg2Position = new Vector2(ScreenManager.ScrollingBackGroundTex.Width, 0);

            // The ticker starts at x 1290, with its y at the bottom edge of the title-safe area.
            tickertape = new TickerTapeTextured(ScreenManager.ABLogo, 
                new Vector2(1290f, 
                            ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Y +
                                        ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Height));

            // This texture is handed to menu.Draw each frame and is released by content.Unload in
            // UnloadContent.
            blankTex = content.Load<Texture2D>(@"Assets\textures\whitePixel");
            // Built last, because the item positions need the title-safe area and the height of
            // ScreenManager.SelectedTex.
            NewMainMenu();
        }

        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        {
            // Releases only what this screen's own ContentManager loaded, which is blankTex; the
            // assets read from ScreenManager belong to it.
            content.Unload();
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the state of the background screen. Unlike most screens, this
        /// should not transition off even if it has been covered by another screen:
        /// it is supposed to be covered, after all!
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {

            // Runs every frame, even when another screen has focus, so the avatar keeps animating
            // behind dialogs and loading screens.
            ScreenManager.RunningDude.Update(gameTime, currentCamera,aspectRatio, true);

            // Because scrolling happens only in the Run state, the backdrop stops while a faint or
            // laugh reaction set in HandleInput plays.
            if (ScreenManager.RunningDude.CurrentType == AnimationType.Run)
            {
                // Each call moves one tile and wraps it if needed. The second call sees the first
                // tile's position as already moved this frame.
                UpdateBackground(ref bg1Position, ref bg2Position);
                UpdateBackground(ref bg2Position, ref bg1Position);
            }

            // Indexing instead of foreach lets the loop replace a coin in the list while walking
            // it.
            for (int i = 0; i < droppingCoins.Count; i++)
            {
                // A coin that drops below y -2 is replaced by a fresh one, using the same random
                // rules as LoadContent, so the shower never runs out.
                if (droppingCoins[i].Position.Y < -2.0f)
                {
                    droppingCoins[i] = new DroppingCoin();

                    droppingCoins[i].RotateSpeed = random.Next(1, 5);

                    int side = random.Next(-2, 3);
                    droppingCoins[i].Position = new Vector3((float)random.NextDouble() * side, random.Next(4, 10),
                        (float)random.NextDouble() * side);

                }

                // Both spin and fall scale by elapsed seconds. At 60 frames per second a coin
                // drops 0.981/60 ≈ 0.016 units, and a coin with speed 3 turns 0.05 radians each
                // frame.
                droppingCoins[i].Rotation.Y += droppingCoins[i].RotateSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                droppingCoins[i].Position.Y -= GRAVITY * (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            // The menu and the ticker keep updating even when this screen is covered.
            menu.Update(gameTime);

            tickertape.Update(gameTime);

            // Always passes false for coveredByOtherScreen, whatever the caller gave, so the base
            // update treats this screen as uncovered.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        /// <summary>
        /// Moves one tile left by SCROLLSPEED and wraps it once it lies wholly past the left edge.
        /// With a texture 1280 wide, a tile at x -1281 moves to the other tile's x plus 1275, so
        /// the two copies overlap by 5 pixels.
        /// </summary>
        private void UpdateBackground(ref Vector2 position, ref Vector2 otherPos)
        {
            position.X -= SCROLLSPEED;

            if (position.X < -ScreenManager.ScrollingBackGroundTex.Width)
                position.X = otherPos.X + ScreenManager.ScrollingBackGroundTex.Width - 5.0f;
        }

        /// <summary>
        /// Lets the game respond to player input. Unlike the Update method,
        /// this will only be called when the gameplay screen is active.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // Each button check is independent, so several actions can fire in the same frame.
            PlayerIndex pl;            
            // Both trigger reactions fire only while the avatar is running, so a press during a
            // faint or laugh is ignored.
            if (input.IsNewButtonPress(Buttons.RightTrigger, null, out pl) && ScreenManager.RunningDude.CurrentType == AnimationType.Run)
            {
                ScreenManager.SoundBank.PlayCue("singleShot");

                ScreenManager.RunningDude.CurrentType = AnimationType.Faint;                
            }

            if (input.IsNewButtonPress(Buttons.LeftTrigger, null, out pl) && ScreenManager.RunningDude.CurrentType == AnimationType.Run)
            {
                ScreenManager.SoundBank.PlayCue("fart");
                
                ScreenManager.RunningDude.CurrentType = AnimationType.Laugh;                
            }            

            // The D-pad and the left stick both move the selection, with the same sound.
            if (input.IsNewButtonPress(Buttons.DPadDown, null, out pl) ||      // Move down
                input.IsNewButtonPress(Buttons.LeftThumbstickDown, null, out pl))
            {
                ScreenManager.SoundBank.PlayCue("swoosh");

                menu.NextMenuItem();
            }

            if (input.IsNewButtonPress(Buttons.DPadUp, null, out pl) ||    // Move up
                input.IsNewButtonPress(Buttons.LeftThumbstickUp, null, out pl))
            {
                ScreenManager.SoundBank.PlayCue("swoosh");

                menu.PreviousMenuItem();

            }

            // pl comes from this same IsNewButtonPress call, so the select handler gets the pad
            // that pressed A.
            if (input.IsNewButtonPress(Buttons.A, null, out pl))             // Select
            {
                ScreenManager.SoundBank.PlayCue("metalscrape");

                menu.SelectMenuItem(pl);
            }

            // B is routed to the current item's cancel handler, which in this screen means
            // x_OnCancel for every item.
            if (input.IsNewButtonPress(Buttons.B, null, out pl))             // Cancel
            {
                ScreenManager.SoundBank.PlayCue("metalscrape");
                                
                menu.CancelMenuItem(pl);
            }


            // Back and Start move the camera 0.1 units along Z per press, which shifts the view of
            // the coins only.
            if (input.IsBack(null, out pl))
            {
                currentCamera.Position.Z += 0.1f;

            }
            
            if (input.IsStart(null, out pl))
            {
                currentCamera.Position.Z -= 0.1f;

            }
            
            base.HandleInput(input, gameTime);

        }

        /// <summary>
        /// Draws the background screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Draw order sets the layering: the fill, the two scrolling tiles, the static
            // background, the avatar, the ticker, the coins, and the menu on top.
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);

            // Every backdrop layer uses this alpha, so they all fade together during transitions.
            byte fade = TransitionAlpha;

            // With NonPremultiplied blending, the alpha in each Color below is applied as plain
            // transparency.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // draw the background
            spriteBatch.Draw(ScreenManager.BlankTexture, fullscreen, new Color(Color.White.R, Color.White.G, Color.White.B, fade));

            spriteBatch.Draw(ScreenManager.ScrollingBackGroundTex, bg1Position,
                new Color(Color.White.R, Color.White.G, Color.White.B, fade));
            spriteBatch.Draw(ScreenManager.ScrollingBackGroundTex, bg2Position,
                new Color(Color.White.R, Color.White.G, Color.White.B, fade));

            spriteBatch.Draw(ScreenManager.BackGroundTexture, fullscreen,
                new Color(Color.White.R, Color.White.G, Color.White.B, fade));

            spriteBatch.End();

            // The first batch is ended before the avatar draws and a new one begun after, so the
            // avatar lands between the backdrop and the ticker.
            ScreenManager.RunningDude.Draw(gameTime, false);


            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);



            tickertape.Draw(gameTime, ref spriteBatch);

            spriteBatch.End();

            // The coins draw outside any sprite batch, after the ticker.
            foreach (DroppingCoin coin in droppingCoins)
                DrawCoin(coin);


            // The selected and unselected textures are shared from ScreenManager and passed by
            // reference along with this screen's blankTex.
            menu.Draw(gameTime, ref spriteBatch, ref ScreenManager.SelectedTex,
                ref ScreenManager.NotSelectedTex, ref blankTex);
        }

        /// <summary>
        /// Draws the shared coin model at one coin's pose: bone transform, then COINSCALE, then
        /// spin about Y, then translation to the coin's position, so the spin turns the coin about
        /// its own origin. The bone array, view and projection are rebuilt for every coin on every
        /// frame.
        /// </summary>
        private void DrawCoin(DroppingCoin coin)
        {
            Matrix[] transforms = new Matrix[ScreenManager.MenuCoinModel.Bones.Count];
            ScreenManager.MenuCoinModel.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in ScreenManager.MenuCoinModel.Meshes)
            {                
                foreach(BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.World = transforms[mesh.ParentBone.Index]
                        * Matrix.CreateScale(COINSCALE)
                        * Matrix.CreateRotationY(coin.Rotation.Y)
                        * Matrix.CreateTranslation(coin.Position);

                    effect.View = Matrix.CreateLookAt(currentCamera.Position, currentCamera.Target, Vector3.Up);
                    // 45-degree field of view with near plane 1 and far plane 10000; anything
                    // closer than 1 unit to the camera is clipped.
                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 1.0f, 10000.0f);
                }

                mesh.Draw();
            }

            
        }

        #endregion

        #region Menus

        /// <summary>
        /// Five items are placed 50 pixels right of the title-safe corner and spaced by 0.3 of the
        /// selected texture's height. With a texture 200 high, they sit at y offsets 0, 60, 120,
        /// 180 and 240.
        /// </summary>
        private void NewMainMenu()
        {
            currentMenu = Menus.Main;
            menu = new Menu("Main Menu", ScreenManager.Font70);
            Vector2 pos = new Vector2(
                ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.X,
                ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Y);

            MenuItem item = new MenuItem(pos + new Vector2(50, 0));
            item.Text = "Play";
            item.Description = "Play a new game.";
            // The handlers are shared with the play menu, so each one branches on the currentMenu
            // value set above.
            item.OnSelect += new MenuItem.EventHandler(x_OnSelect1);
            item.OnCancel += new MenuItem.EventHandler(x_OnCancel);
            menu.AddMenuItem(item);

            item = new MenuItem(pos + new Vector2(50, ScreenManager.SelectedTex.Height * 0.3f));
            item.Text = "Credits";
            item.Description = "See who made this game.";
            item.OnSelect += new MenuItem.EventHandler(x_OnSelect3);
            item.OnCancel += new MenuItem.EventHandler(x_OnCancel);
            menu.AddMenuItem(item);

            item = new MenuItem(pos + new Vector2(50, ScreenManager.SelectedTex.Height * 0.3f * 2));
            item.Text = "Tell A Friend";
            item.Description = "My mates will love this game!";
            item.OnSelect += new MenuItem.EventHandler(x_TellAFriend);
            item.OnCancel += new MenuItem.EventHandler(x_OnCancel);
            menu.AddMenuItem(item);

            item = new MenuItem(pos + new Vector2(50, ScreenManager.SelectedTex.Height * 0.3f * 3));
            item.Text = "Change Song";
            item.Description = "I wanna listen to the next cool song...";
            item.OnSelect += new MenuItem.EventHandler(x_OnSelect2);
            item.OnCancel += new MenuItem.EventHandler(x_OnCancel);
            menu.AddMenuItem(item);

            item = new MenuItem(pos + new Vector2(50, ScreenManager.SelectedTex.Height * 0.3f * 4));
            item.Text = "Exit";
            item.Description = "I've played enough and it really is time I went to sleep now.";
            // Exit uses the cancel handler for select too, so choosing it opens the same exit
            // confirmation as pressing B.
            item.OnSelect += new MenuItem.EventHandler(x_OnCancel);
            item.OnCancel += new MenuItem.EventHandler(x_OnCancel);
            menu.AddMenuItem(item);
        }

        /// <summary>
        /// Builds the game-mode menu with the same layout. Setting currentMenu to NewGame makes the
        /// shared handlers start modes instead of acting as main-menu items.
        /// </summary>
        private void NewPlayMenu()
        {
            currentMenu = Menus.NewGame;
            menu = new Menu("Game", ScreenManager.Font70);
            Vector2 pos = new Vector2(
                ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.X,
                ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Y);

            MenuItem item = new MenuItem(pos + new Vector2(50, 0));
            item.Text = "Main Game";
            item.Description = "Play a new game of Avatar Bankers.";
            item.OnSelect += new MenuItem.EventHandler(x_OnSelect1);
            item.OnCancel += new MenuItem.EventHandler(x_OnCancel);
            menu.AddMenuItem(item);

            item = new MenuItem(pos + new Vector2(50, ScreenManager.SelectedTex.Height * 0.3f));
            item.Text = "Relax Time";
            item.Description = "After a hard day bankrupting the economy, why not relax a bit and enjoy your spoils?";
            item.OnSelect += new MenuItem.EventHandler(x_OnSelect2);
            item.OnCancel += new MenuItem.EventHandler(x_OnCancel);
            menu.AddMenuItem(item);

            item = new MenuItem(pos + new Vector2(50, ScreenManager.SelectedTex.Height * 0.3f * 2));
            item.Text = "Banker Sniper";
            item.Description = "It's up to you to stop them greedy bankers stealing all the money...";
            item.OnSelect += new MenuItem.EventHandler(x_OnSelect3);
            item.OnCancel += new MenuItem.EventHandler(x_OnCancel);
            menu.AddMenuItem(item);

            item = new MenuItem(pos + new Vector2(50, ScreenManager.SelectedTex.Height * 0.3f * 3));
            item.Text = "Rare Coins";
            item.Description = "Collect the gold coins as they appear...";
            item.OnSelect += new MenuItem.EventHandler(x_OnSelect4);
            item.OnCancel += new MenuItem.EventHandler(x_OnCancel);
            menu.AddMenuItem(item);

            item = new MenuItem(pos + new Vector2(50, ScreenManager.SelectedTex.Height * 0.3f * 4));
            item.Text = "Invaders";
            item.Description = "Stop the invading bankers......";
            item.OnSelect += new MenuItem.EventHandler(x_OnSelect5);
            item.OnCancel += new MenuItem.EventHandler(x_OnCancel);
            menu.AddMenuItem(item);
            
        }

        #endregion

        #region Events

        /// <summary>
        /// On the main menu this opens the play menu. On the play menu it deactivates the menu and
        /// loads the login screen for the main game.
        /// </summary>
        private void x_OnSelect1(object sender, SelectEventArgs e)
        {
            if (currentMenu == Menus.Main)
                NewPlayMenu();
            else if (currentMenu == Menus.NewGame)
            {
                menu.IsActive = false;

                LoadingScreen.Load(ScreenManager, false, null, new LoginScreen(LoginScreen.GameType.AvatarBanker));


            }
        }

        /// <summary>
        /// With no gamer signed in on the pad that pressed, this shows a message box and returns.
        /// Otherwise it opens that pad's send-message UI with the formatted invite text.
        /// </summary>
        private void x_TellAFriend(object sender, SelectEventArgs e)
        {
            if (currentMenu == Menus.Main)
            {
                if (Gamer.SignedInGamers[e.PlayerIndex] == null)
                {
                    MessageBoxScreen cannotSendMessage = new MessageBoxScreen(
                        Resources.CannotSendMessage, MessageBoxScreen.MsgBoxButtons.Ok);

                    ScreenManager.AddScreen(cannotSendMessage, e.PlayerIndex);

                    return;
                }

                e.PlayerIndex.ShowSendMessage(string.Format(
                    Resources.TellAFriendMessage,
                    Resources.GameName,
                    0));
            }
        }

        /// <summary>
        /// On the main menu it moves to the next theme song and plays it, wrapping to 0 after the
        /// last; with 3 songs, index 2 becomes 3 and is reset to 0. On the play menu it starts the
        /// relax mode outside trial mode and shows a message box inside it.
        /// </summary>
        void x_OnSelect2(object sender, SelectEventArgs e)
        {
            if (currentMenu == Menus.Main)
            {
                ScreenManager.CurrentThemeSong++;

                if (ScreenManager.CurrentThemeSong >= ScreenManager.ThemeMusic.Count)
                    ScreenManager.CurrentThemeSong = 0;

                MediaPlayer.Play(ScreenManager.ThemeMusic[ScreenManager.CurrentThemeSong].Song);
            }
            else if (currentMenu == Menus.NewGame)
            {
                if (!Guide.IsTrialMode)
                {
                    menu.IsActive = false;

                    List<string> gamerTags = new List<string>();

                    foreach (SignedInGamer g in Gamer.SignedInGamers)
                        gamerTags.Add(g.Gamertag);

                    // Unlike the other modes, this load passes true and the pad that pressed, and
                    // hands every signed-in gamertag to the new screen.
                    LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new MassageScreen(gamerTags, true, false));
                }
                else
                {
                    MessageBoxScreen notAvailable = new MessageBoxScreen(Resources.NotAvailableInTrial, MessageBoxScreen.MsgBoxButtons.Ok);
                    notAvailable.Accepted += new EventHandler<PlayerIndexEventArgs>(NotAvailableMessageBoxAccepted);

                    ScreenManager.AddScreen(notAvailable, ControllingPlayer);
                }
            }
        }

        /// <summary>
        /// On the main menu this loads the credits screen. On the play menu it starts Banker
        /// Sniper, gated on trial mode like the other modes.
        /// </summary>
        private void x_OnSelect3(object sender, SelectEventArgs e)
        {
            if (currentMenu == Menus.Main)
            {
                menu.IsActive = false;

                LoadingScreen.Load(ScreenManager, false, null, new CreditScreen());    
            }
            else if (currentMenu == Menus.NewGame)
            {
                if (!Guide.IsTrialMode)
                {
                    menu.IsActive = false;

                    LoadingScreen.Load(ScreenManager, false, null, new LoginScreen(LoginScreen.GameType.Sniper));
                }
                else
                {
                    MessageBoxScreen notAvailable = new MessageBoxScreen(string.Format(Resources.NotAvailableInTrial1,"Banker Sniper"), MessageBoxScreen.MsgBoxButtons.Ok);
                    notAvailable.Accepted += new EventHandler<PlayerIndexEventArgs>(NotAvailableMessageBoxAccepted);

                    ScreenManager.AddScreen(notAvailable, ControllingPlayer);
                }
            }
        }

        /// <summary>
        /// On the play menu this is Rare Coins: loaded outside trial mode, refused with a message
        /// box inside it. On the main menu it exits this screen.
        /// </summary>
        private void x_OnSelect4(object sender, SelectEventArgs e)
        {
            if (currentMenu == Menus.Main)
            {
                ExitScreen();
            }
            else if (currentMenu == Menus.NewGame)
            {
                if (!Guide.IsTrialMode)
                {
                    menu.IsActive = false;

                    LoadingScreen.Load(ScreenManager, false, null, new LoginScreen(LoginScreen.GameType.RareCoins));
                }
                else
                {
                    MessageBoxScreen notAvailable = new MessageBoxScreen(string.Format(Resources.NotAvailableInTrial1, "Rare Coins"), MessageBoxScreen.MsgBoxButtons.Ok);
                    notAvailable.Accepted += new EventHandler<PlayerIndexEventArgs>(NotAvailableMessageBoxAccepted);

                    ScreenManager.AddScreen(notAvailable, ControllingPlayer);
                }
            }
        }

        /// <summary>
        /// Invaders item; it acts only when the play menu is showing.
        /// </summary>
        private void x_OnSelect5(object sender, SelectEventArgs e)
        {
            if (currentMenu == Menus.NewGame)
            {
                if (!Guide.IsTrialMode)
                {
                    menu.IsActive = false;

                    LoadingScreen.Load(ScreenManager, false, null, new LoginScreen(LoginScreen.GameType.Invaders));
                }
                else
                {
                    MessageBoxScreen notAvailable = new MessageBoxScreen(string.Format(Resources.NotAvailableInTrial1, "Invaders"), MessageBoxScreen.MsgBoxButtons.Ok);
                    notAvailable.Accepted += new EventHandler<PlayerIndexEventArgs>(NotAvailableMessageBoxAccepted);

                    ScreenManager.AddScreen(notAvailable, ControllingPlayer);
                }
            }
        }

        /// <summary>
        /// From the main menu, cancel and Exit ask for confirmation. From the play menu they
        /// rebuild the main menu, which also sets currentMenu again.
        /// </summary>
        private void x_OnCancel(object sender, SelectEventArgs e)
        {
            if (currentMenu == Menus.Main)
            {
                MessageBoxScreen exit = new MessageBoxScreen(Resources.ConfirmExit, MessageBoxScreen.MsgBoxButtons.YesNo);
                exit.Accepted += new EventHandler<PlayerIndexEventArgs>(ConfirmExitMessageBoxAccepted);
                ScreenManager.AddScreen(exit, ControllingPlayer);
            }
            else
            {
                currentMenu = Menus.Main;
                NewMainMenu();
            }
        }

        #endregion

        #region MessageBox Messages

        /// <summary>
        /// On the first confirmed exit, this marks the trial over, sets the elapsed trial time to
        /// 420 seconds and loads the trial-over screen. Once TrialOver is already set, a confirmed
        /// exit closes the game.
        /// </summary>
        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            if (!ScreenManager.TrialOver)
            {
                ScreenManager.TrialOver = true;
                ScreenManager.ElapsedTrialTime = 420.0f; // 7 Minutes in seconds

                LoadingScreen.Load(ScreenManager, true, null, new TrialOverScreen());
            }
            else
            {
                ScreenManager.Game.Exit();
            }
        }

        /// <summary>
        /// Attached to every not-available box; accepting the box triggers no further action.
        /// </summary>
        void NotAvailableMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {

        }

        #endregion
    }

}
