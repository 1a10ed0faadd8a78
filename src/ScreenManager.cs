/*
 * Acts as one XNA drawable component that owns a stack of GameScreen objects, plus the audio,
 * fonts, textures and 3D scene assets that screens read through its public members. Initialize
 * builds the XACT audio objects and then calls base.Initialize, which runs LoadContent.
 * LoadContent loads the assets, lays out the city scene as one shared Object3D per kind with lists
 * of positions, and loads content for screens added earlier. Each Update walks the screens from
 * topmost to bottom, so only the top active screen gets input and non-popup screens mark the ones
 * beneath as covered. Draw renders the non-hidden screens bottom first, and a trial-mode timer
 * runs in both Update and Draw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;

using CustomAvatarAnimation;


namespace AvatarBanker
{
    /// <summary>
    /// The screens list is ordered bottom to top. AddScreen appends, so the newest screen is
    /// topmost. Update visits the list from the end backwards, while Draw goes from the start so
    /// later screens paint over earlier ones.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        /// <summary>
        /// These are public constants. Within this class only TRIALTIME is read, in Update and
        /// Draw.
        /// </summary>
        public const float DROPWADEVERY = 6.0f;
        public const float REQUIREDTIMEINBAILOUTZONE = 5.0f;
        public const int MINJUNKBONDS = 1250;
        public const int MAXAIOFFLOADATTEMPTS = 2;
        public const float AIBAILOUTPROBABILITY = 0.0001f;
        public const float DISPLAYSTATUSFOR = 3.0f;
        public const float STATUSSIZE = 0.05f;
        public const float BUTTONSIZE = 0.05f;
        public const float NUMBERSIZE = 0.1f;
        public const float STATUSPOSITIONADJUST = 1.35f;
        public const float TIMEBETWEENBAILOUTS = 10.0f;

        public const float SKULLDURATION = 15;
        public const float SNIPEDURATION = 30;
        public const float FARTDURATION = 8;
        public const float INVADERDURATION = 30;

        public const float TIMETILLGROAN = 1.25f;
        public const float BOWLERSCALE = 0.025f;
        public const float BOWLERZOFFSET = -2.285f;
        public const float MINZOOM = 5f;
        public const float MAXZOOM = 30f;
        /// <summary>
        /// Trial length in seconds; 420 is seven minutes. Update ends the trial when
        /// ElapsedTrialTime reaches it, and Draw shows the whole seconds that remain.
        /// </summary>
        public const float TRIALTIME = 420.0f;
        /// <summary>
        /// Number of crowd avatars AddCrowdDudes builds. Each loop index picks a fixed position and
        /// an animation by switch case.
        /// </summary>
        private const int CROWDDUDES = 3;
        /// <summary>
        /// Added to the x coordinate of every road and pavement piece placed inside a loop,
        /// shifting those rows by 2 units. The two hand-placed straight road pieces and the pieces
        /// along the z run at x 15.61528 do not get it.
        /// </summary>
        private const float GROUNDXADJUST = 2f;

        /// <summary>
        /// Gold coin in an Object3D at the origin with scale 0.25, built in LoadContent. The same
        /// asset is also loaded into MenuCoinModel and Coin, and ContentManager returns its cached
        /// Model for repeated loads of one name.
        /// </summary>
        private Object3D coinModel;
        public Texture2D BlankTexture { get { return blankTexture; } }
        public Object3D CoinModel { get { return coinModel; } }
        
        private SpriteBatch spriteBatch;
        private SpriteFont font;

        private Texture2D blankTexture;
        private Texture2D smallA;
        private Texture2D smallB;
        private Texture2D smallX;
        private Texture2D smallY;
        private Texture2D smallRB;
        private Texture2D smallLB;
        private Texture2D smallBack;
        private Texture2D smallStart;
        private Texture2D messageBox;
        
        private bool isInitialized;
        private bool traceEnabled;
        
        /// <summary>
        /// Screens in draw order, the last being topmost. Screens join through AddScreen and leave
        /// through RemoveScreen.
        /// </summary>
        private List<GameScreen> screens = new List<GameScreen>();
        /// <summary>
        /// Per-frame copy of screens that Update consumes from the end. Screens can then be added
        /// or removed during a screen's Update without changing the list being walked.
        /// </summary>
        private List<GameScreen> screensToUpdate = new List<GameScreen>();

        /// <summary>
        /// Refreshed once at the start of each Update and handed only to the screen that takes
        /// input focus that frame.
        /// </summary>
        private InputState input = new InputState();
        
        /// <summary>
        /// A public pool of 27 entries, while FemaleNames has 26, so an index must be checked
        /// against the Length of the list it is used with.
        /// </summary>
        public string[] MaleNames = {
            "Frank Lee",  
            "Telly Vision",
            "Carl Board",
            "Hank A Chief", 
            "Cofe Mug", 
            "Jammie Dodger",
            "Phil Terr",
            "Barry Cade",
            "Al Fresco",
            "Bill Board", 
            "Bill Ding",
            "Brock Lee",
            "Dan Druff",
            "Don Key",
            "Earl E Bird",
            "Jed Dye",
            "Joe Kerr",
            "Lou Zar", 
            "Pepe Roni", 
            "Phil Rupp",
            "Ray Gunn",
            "Ray Zenz",
            "Rick Shaw", 
            "Sonny Day",
            "Tad Moore",
            "Tad Pohl", 
            "Fizzy Hornet"
        };

        public string[] FemaleNames = {
            "May Anne Aze",  
            "May Din China",
            "Julie Duty",
            "Ali Katt", 
            "Eileen Dover", 
            "Cara Van",
            "Ella Vader",
            "Iona Ford",
            "Jo King",
            "Joy Rider", 
            "Kerry Oki",
            "May Day",
            "Sue Flay",
            "Terry Bull",
            "Misty Cupp",
            "May Read",
            "Dusty Carr",
            "Mary Gold", 
            "Annie Key", 
            "Sybil Rights",
            "Anne Teak",
            "Annie Howe",
            "Barb E Dahl", 
            "Brooke Trout",
            "Crystal Ball",
            "Holly Day"
        };

        /// <summary>
        /// Must be assigned through Graphics before LoadContent runs. LoadContent reads
        /// this.graphics.GraphicsDevice, and ViewPortRect also goes through it.
        /// </summary>
        private GraphicsDeviceManager graphics;
        public bool IsSettingsLoaded;
        public  GraphicsDeviceManager Graphics { get { return graphics; } set { graphics = value; } }
        private Viewport origViewport;
        private Viewport newViewport;
        private Rectangle origViewportRect;
        private Rectangle origTitleSafeArea;
        
        /// <summary>
        /// Starts as a default Settings instance. IsSettingsLoaded is a separate public flag that
        /// this class never changes.
        /// </summary>
        private Settings gameSettings = new Settings();
        public Settings GameSettings { get { return gameSettings; } set { gameSettings = value; } }

        private ButtonConfig buttonConfig = new ButtonConfig();
        public ButtonConfig ButtonConfig { get { return buttonConfig; } set { buttonConfig = value; } }

        /// <summary>
        /// Filled in LoadContent with five songs in a fixed order. CurrentThemeSong indexes this
        /// list, so its default of 0 picks the first entry, and any value set must stay below the
        /// count.
        /// </summary>
        public List<ThemeSong> ThemeMusic = new List<ThemeSong>();
        /// <summary>
        /// Created in Initialize, the engine first because both banks are built from it. Update
        /// calls AudioEngine.Update once per frame.
        /// </summary>
        public AudioEngine AudioEngine;
        public WaveBank WaveBank;
        public SoundBank SoundBank;

        public int CurrentThemeSong;
        public Song InGameMusic;

        /// <summary>
        /// Looked up by name in Initialize. SetSFXVolume gives both categories the same level.
        /// </summary>
        private AudioCategory defaultCategory;
        private AudioCategory sfxCategory;

        public PlayerScores PlayerScores = new PlayerScores();

        public bool ScoringExplained = false;
        public bool ScoringActive = false;
        public bool InstructionsShown = false;

        public Texture2D HowToTex = null;
        public Texture2D SelectedTex = null;
        public Texture2D NotSelectedTex = null;
        public Texture2D ZombieBg = null;
        public Texture2D LimboBg = null;
        public Texture2D WelcomeBg = null;
        public Texture2D RelaxBg = null;
        public Texture2D BackGroundTexture;
        public Texture2D ScrollingBackGroundTex;
        public Texture2D NotesTex = null;
        public Texture2D ABLogo = null;

        public SpriteFont Font70 = null;
        public SpriteFont Incised16 = null;
        public SpriteFont Incised20 = null;
        public SpriteFont Incised24 = null;
        public SpriteFont Incised28 = null;

        public Model MenuCoinModel = null;
        
        public AvatarDude RunningDude;

        /// <summary>
        /// Two entries loaded in LoadContent: slot 0 holds the faint animation and slot 1 the run
        /// animation. RunningDude's CustomAnimations uses the same slot numbers.
        /// </summary>
        public CustomAvatarAnimationData[] CustomAnimationData;
        public Vector3 BowlerOffsetLeft = new Vector3(-4.735017F, 0.9980218F, -2.955816F);
        public Vector3 BowlerOffsetRight = new Vector3(4.828094F, 0.9980218F, -2.955816F);
        /// <summary>
        /// Filled once by AddCrowdDudes during LoadContent, holding CROWDDUDES entries.
        /// </summary>
        public List<AvatarDude> CrowdDudes = new List<AvatarDude>();

        /// <summary>
        /// Seconds accumulated only while Guide.IsTrialMode is true. TrialOver becomes true either
        /// when this reaches TRIALTIME, or on the first Update outside trial mode.
        /// </summary>
        public float ElapsedTrialTime = 0;
        public bool TrialOver = false;

        /// <summary>
        /// FlagIndexes holds one entry per texture, at the same index, recording whether that flag
        /// has been handed out by GetRandomFlagIndex.
        /// </summary>
        public List<Texture2D> FlagTextures = new List<Texture2D>();
        public List<FlagIndex> FlagIndexes = new List<FlagIndex>();
        public List<Model> Numbers = new List<Model>();
        public List<Object3D> Suvs = new List<Object3D>();
        /// <summary>
        /// Each scenery kind is one Object3D plus a list of positions. Roads and robots also have a
        /// parallel rotation list of the same count. The matching Transforms array holds that
        /// model's absolute bone transforms, computed once in GetTransforms.
        /// </summary>
        public List<Vector3> Building1Positions = new List<Vector3>();
        public List<Vector3> Building2Positions = new List<Vector3>();
        public List<Vector3> Building3Positions = new List<Vector3>();
        public List<Vector3> PavementPositions = new List<Vector3>();
        public List<Vector3> WadPositions = new List<Vector3>();
        public List<Vector3> RedWadPositions = new List<Vector3>();
        public List<Vector3> RobotPositions = new List<Vector3>();
        public List<float> RobotRotations = new List<float>();
        public List<Vector3> StraightRoadPositions = new List<Vector3>();
        public List<float> StraightRoadRotations = new List<float>();
        public List<Vector3> SuvPositions = new List<Vector3>();
        public List<CoinStats> Coins = new List<CoinStats>();
        public List<CoinStats> RCoins = new List<CoinStats>();

        public Object3D FlagPole;
        public Object3D Skull;
        public Object3D Sniper;
        public Object3D Fart;
        public Object3D Invader;
        public Object3D CentralBank;

        public Object3D Background;

        public Object3D Pedestal1;
        public Object3D Pedestal2;
        public Object3D Pedestal3;
        public Object3D Pedestal4;

        public Model AModel = null;
        public Model BModel = null;
        public Model XModel = null;
        public Model YModel = null;
        public Model BowlerHat = null;

        public Model Coin = null;
        public Model RCoin = null;
        public Model Tick = null;
        public Model Cross = null;

        public Object3D Robot;
        public Matrix[] RobotTransforms;
        public Object3D TJunction;
        public Object3D TopTJunction;
        public Object3D StraightRoad;
        public Matrix[] StraightRoadTransforms;
        
        public Object3D Wad;
        public Object3D RedWad;
        public Matrix[] WadTransforms;
        public Matrix[] RedWadTransforms;

        public Object3D Pavement;
        public Matrix[] PavementTransforms;

        public Object3D Building1;
        public Matrix[] Building1Transforms;

        public Object3D Building2;
        public Matrix[] Building2Transforms;

        public Object3D Building3;
        public Matrix[] Building3Transforms;

        public Object3D RoadBlockPanel;
        public List<Vector3> RoadBlockPositions = new List<Vector3>();
        public Matrix[] RoadBlockTransforms;

        public PowerUpObject TheSkull = new PowerUpObject();
        public PowerUpObject TheSniper = new PowerUpObject();
        public PowerUpObject TheFart = new PowerUpObject();
        public PowerUpObject TheInvader = new PowerUpObject();

        public Matrix View;
        public Matrix Projection;

        public List<MiniGameScore> MiniGameScores = new List<MiniGameScore>();

        public bool SkullUsedInTrial = false;
        public bool SniperUsedInTrial = false;
        public bool FartUsedInTrial = false;
        public bool InvaderUsedInTrial = false;

        private ContentManager content;

        private Random random = new Random();

        /// <summary>
        /// Reads the current device viewport each time it is accessed, so it reflects any viewport
        /// set later rather than the one captured in LoadContent.
        /// </summary>
        public Microsoft.Xna.Framework.Graphics.Viewport ViewPort { get { return base.GraphicsDevice.Viewport; } }
        public Microsoft.Xna.Framework.Graphics.Viewport OrigViewport { get { return origViewport; } set { origViewport = value; } }
        public Microsoft.Xna.Framework.Graphics.Viewport NewViewport { get { return newViewport; } set { newViewport = value; } }
        /// <summary>
        /// Always starts at 0,0 with the current viewport's size. OrigViewportRect, by contrast,
        /// keeps the original viewport's X and Y.
        /// </summary>
        public Rectangle ViewPortRect 
        { 
            get 
            { 
                return new Rectangle(0,0,graphics.GraphicsDevice.Viewport.Width, graphics.GraphicsDevice.Viewport.Height); 
            } 
        }

        public Rectangle OrigViewportRect { get { return origViewportRect; } set { origViewportRect = value; } }
        public Rectangle OrigTitleSafeArea { get { return origTitleSafeArea; } set { origTitleSafeArea = value; } }
        public Texture2D SmallA { get { return smallA; } }
        public Texture2D SmallB { get { return smallB; } }
        public Texture2D SmallX { get { return smallX; } }
        public Texture2D SmallY { get { return smallY; } }
        public Texture2D SmallRB { get { return smallRB; } }
        public Texture2D SmallLB { get { return smallLB; } }
        public Texture2D SmallBack { get { return smallBack; } }
        public Texture2D SmallStart { get { return smallStart; } }
        public Texture2D MessageBox { get { return messageBox; } }

        public SpriteBatch SpriteBatch { get { return spriteBatch; } }
        public SpriteFont Font { get { return font; } }

        public bool TraceEnabled
        {
            get { return traceEnabled; }
            set { traceEnabled = value; }
        }

        /// <summary>
        /// Only passes the game to the base component. Graphics must still be assigned before
        /// LoadContent runs.
        /// </summary>
        public ScreenManager(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// base.Initialize is called after the audio setup. For a DrawableGameComponent it runs
        /// LoadContent, which loads the screens already in the list.
        /// </summary>
        public override void Initialize()
        {
            // The XACT engine must exist before the wave bank and sound bank, because both are
            // constructed from it.
            AudioEngine = new AudioEngine("Content\\Assets\\Audio\\audio.xgs");
            WaveBank = new WaveBank(AudioEngine, "Content\\Assets\\Audio\\wb.xwb");
            SoundBank = new SoundBank(AudioEngine, "Content\\Assets\\Audio\\sb.xsb");

            defaultCategory = AudioEngine.GetCategory("Default");
            sfxCategory = AudioEngine.GetCategory("SoundFX");

            buttonConfig.Initialize();

            base.Initialize();
           
            // Set only after base.Initialize, so screens added earlier are loaded once by the loop
            // in LoadContent. Screens added from now on are loaded directly in AddScreen.
            isInitialized = true;
        }

        /// <summary>
        /// Loads all shared assets from Game.Content, captures the starting viewport, builds the
        /// crowd and scene, and then loads content for any screens already added. Graphics must
        /// already be set.
        /// </summary>
        protected override void LoadContent()
        {
            // Culls triangles wound counter-clockwise on screen for all later 3D drawing.
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

            content = Game.Content;

            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Sets the level on a 0 to 100 scale, so 20 becomes a MediaPlayer volume of 0.2.
            SetMusicVolume(20);

            ThemeMusic.Add(new ThemeSong(content.Load<Song>("Assets\\Audio\\Wavs\\Comeuppance"), "Comeuppance", "Assets\\Audio\\Wavs\\Comeuppance"));
            ThemeMusic.Add(new ThemeSong(content.Load<Song>("Assets\\Audio\\Wavs\\Make_The_Bankers_Pay"), "Make The Bankers Pay", "Assets\\Audio\\Wavs\\Make_The_Bankers_Pay"));
            ThemeMusic.Add(new ThemeSong(content.Load<Song>("Assets\\Audio\\Wavs\\Zombie_Banks"), "Zombie Banks", "Assets\\Audio\\Wavs\\Zombie_Banks"));
            ThemeMusic.Add(new ThemeSong(content.Load<Song>("Assets\\Audio\\Wavs\\Evil_Bankers"), "Evil Bankers", "Assets\\Audio\\Wavs\\Evil_Bankers"));
            ThemeMusic.Add(new ThemeSong(content.Load<Song>("Assets\\Audio\\Wavs\\Vigilante"), "Vigilante", "Assets\\Audio\\Wavs\\Vigilante"));

            InGameMusic = content.Load<Song>("Assets\\Audio\\Wavs\\Shiny Tech2");

            // Starts the current theme song only when nothing is active, so a song already playing
            // is not restarted.
            if (MediaPlayer.Queue.ActiveSong == null)
            {
                MediaPlayer.Play(ThemeMusic[CurrentThemeSong].Song);
            }

            SelectedTex = content.Load<Texture2D>("Assets\\other\\textbox_lit");
            NotSelectedTex = content.Load<Texture2D>("Assets\\other\\textbox_unlit");
            Font70 = content.Load<SpriteFont>(@"Assets\fonts\calibri70");
            Incised16 = content.Load<SpriteFont>("Assets\\fonts\\Incised16");
            Incised20 = content.Load<SpriteFont>("Assets\\fonts\\Incised20");
            Incised24 = content.Load<SpriteFont>("Assets\\fonts\\Incised24");
            Incised28 = content.Load<SpriteFont>("Assets\\fonts\\Incised28");
            MenuCoinModel = content.Load<Model>("Assets\\3DModels\\coins\\gold_coin");
            HowToTex = content.Load<Texture2D>("Assets\\BackGrounds\\howto");
            BackGroundTexture = content.Load<Texture2D>("Assets\\BackGrounds\\MenuBackGround");
            ScrollingBackGroundTex = content.Load<Texture2D>("Assets\\BackGrounds\\city_scene");
            NotesTex = content.Load<Texture2D>("Assets\\BackGrounds\\notes");
            ABLogo = content.Load<Texture2D>("Assets\\Splash\\AB_logo");
            ZombieBg = content.Load<Texture2D>("Assets\\BackGrounds\\scare");
            LimboBg = content.Load<Texture2D>("Assets\\BackGrounds\\limboBg");
            WelcomeBg = content.Load<Texture2D>("Assets\\BackGrounds\\welcomeBg");
            RelaxBg = content.Load<Texture2D>("Assets\\BackGrounds\\relaxBg");
            font = content.Load<SpriteFont>(@"Assets\fonts\calibri24");
            blankTexture = content.Load<Texture2D>(@"Assets\textures\blank");
            smallA = content.Load<Texture2D>(@"Assets\buttons\A");
            smallB = content.Load<Texture2D>(@"Assets\buttons\B");
            smallX = content.Load<Texture2D>(@"Assets\buttons\X");
            smallY = content.Load<Texture2D>(@"Assets\buttons\Y");
            smallLB = content.Load<Texture2D>(@"Assets\buttons\LB");
            smallRB = content.Load<Texture2D>(@"Assets\buttons\RB");
            smallBack = content.Load<Texture2D>(@"Assets\buttons\back");
            smallStart = content.Load<Texture2D>(@"Assets\buttons\start");
            messageBox = content.Load<Texture2D>(@"Assets\messageBox");

            coinModel = new Object3D();
            coinModel.Model = content.Load<Model>("Assets\\3DModels\\coins\\gold_coin");
            coinModel.Position = Vector3.Zero;
            coinModel.Scale = 0.25f;

            // The slot order matters: Update copies slot 1 into the run player and slot 0 into the
            // faint player by the same indices.
            CustomAnimationData = new CustomAvatarAnimationData[2];
            CustomAnimationData[1] = content.Load<CustomAvatarAnimationData>("Assets\\avataranimations\\Run");
            CustomAnimationData[0] = content.Load<CustomAvatarAnimationData>("Assets\\avataranimations\\Faint");

            // Captures the viewport and title-safe area as they are at load time. OrigViewport and
            // OrigViewportRect keep these values even if the viewport changes later.
            origViewport = this.graphics.GraphicsDevice.Viewport;
            origTitleSafeArea = this.graphics.GraphicsDevice.Viewport.TitleSafeArea;
            origViewportRect = new Rectangle(origViewport.X, origViewport.Y, origViewport.Width, origViewport.Height);

            // Crowd avatars and scene assets are built before the screen loop, so screens loading
            // content here can already read them.
            AddCrowdDudes();
            
            LoadAssets();

            // Covers screens added before Initialize finished. AddScreen skipped their LoadContent
            // while isInitialized was false.
            foreach (GameScreen screen in screens)
            {
                screen.LoadContent();
            }
        }

        /// <summary>
        /// Unloads each screen's content. The manager's own assets came from Game.Content and are
        /// not released here.
        /// </summary>
        protected override void UnloadContent()
        {
            foreach (GameScreen screen in screens)
            {
                screen.UnloadContent();
            }
        }

        /// <summary>
        /// Runs the trial timer, creates RunningDude on first use, refreshes input, and then
        /// updates the screens from top to bottom. Only the first active screen found gets input,
        /// and each non-popup screen marks all screens below it as covered.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Trial time advances only in trial mode. Once it reaches TRIALTIME, the TrialOver
            // check lets the trial-over screen be loaded just once.
            if (Guide.IsTrialMode)
            {
                ElapsedTrialTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (ElapsedTrialTime >= TRIALTIME &&  TrialOver == false)
                {
                    TrialOver = true;
                    LoadingScreen.Load(this, true, null, new TrialOverScreen());
                }
            }
            else
            {
                // Outside trial mode, TrialOver is set on the first Update and stays true.
                if (TrialOver == false)
                {
                    TrialOver = true;
                }
            }

            // Built on the first Update, after LoadContent has filled CustomAnimationData and
            // BowlerHat, which it uses.
            if (RunningDude == null)
            {
                RunningDude = new AvatarDude("Running Dude", Vector3.Zero, new AvatarDescription(Bankers.GetBanker()));
                RunningDude.CustomAnimations[1] = new CustomAvatarAnimationPlayer(CustomAnimationData[1].Name, CustomAnimationData[1].Length, CustomAnimationData[1].Keyframes);
                RunningDude.CustomAnimations[0] = new CustomAvatarAnimationPlayer(CustomAnimationData[0].Name, CustomAnimationData[0].Length, CustomAnimationData[0].Keyframes);
                // Slot i gets the avatar preset whose numeric value is i, for every slot in
                // IdleAnimations.
                for (int i = 0; i < RunningDude.IdleAnimations.Length; i++)
                    RunningDude.IdleAnimations[i] = new AvatarAnimation((AvatarAnimationPreset)i);
                RunningDude.Scale = 1.0f;
                // Turns the avatar to face along the vector (1, 0) before it starts running.
                RunningDude.UpdateAvatarMovementFace(gameTime, new Vector2(1, 0f));
                RunningDude.UseBowler = true;
                RunningDude.BowlerHat.Model = BowlerHat;
                RunningDude.CurrentType = AnimationType.Run;
            }

            input.Update();

            screensToUpdate.Clear();

            foreach (GameScreen screen in screens)
            {
                screensToUpdate.Add(screen);
            }

            // If the game window is not active, every screen is treated as lacking focus, so no
            // screen handles input this frame.
            bool otherScreenHasFocus = !base.Game.IsActive;
            bool coveredByOtherScreen = false;

            // Takes screens from the end of the copy, so the topmost screen is updated first.
            // Example: with screens [Background, Menu, Popup], Popup is visited first.
            while (screensToUpdate.Count > 0)
            {
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                // Every screen is updated, whether or not it gets input, with the focus and cover
                // flags that screens above it have set.
                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                // Only screens transitioning on or active can take focus or cover others. Screens
                // transitioning off, or hidden, let the screens below keep both.
                if (screen.ScreenState == ScreenState.TransitionOn ||
                    screen.ScreenState == ScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input,gameTime);

                        // After the first qualifying screen handles input, no lower screen
                        // receives it this frame.
                        otherScreenHasFocus = true;
                    }

                    // A popup leaves lower screens uncovered. Example: in [Background, Menu,
                    // Popup], Popup takes input and Menu is still uncovered, then Menu covers
                    // Background.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }

            if (traceEnabled)
                TraceScreens();

            // XACT needs a regular engine update for cues and category volumes to take effect.
            AudioEngine.Update();
        }

        /// <summary>
        /// Writes the screens' type names in list order, bottom first, as one comma-separated trace
        /// line.
        /// </summary>
        private void TraceScreens()
        {
            List<string> screenNames = new List<string>();

            foreach (GameScreen screen in screens)
                screenNames.Add(screen.GetType().Name);

            Trace.WriteLine(string.Join(", ", screenNames.ToArray()));
        }

        /// <summary>
        /// Draws screens bottom first, skipping hidden ones. The trial countdown is drawn
        /// afterwards so it sits over all screens.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            foreach (GameScreen screen in screens)
            {
                if (screen.ScreenState == ScreenState.Hidden)
                    continue;

                screen.Draw(gameTime);
            }

           

            // The cast truncates toward zero. At 419.5 s elapsed, 0.5 becomes 0 and "0(s)" shows.
            // At 420.7 s, -0.7 also becomes 0, so the text stays until the remainder falls to -1
            // or below.
            if (Guide.IsTrialMode && ((int)(TRIALTIME - ElapsedTrialTime)) >= 0)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                string text = string.Format("Trial Left: {0}(s)", (int)(TRIALTIME - ElapsedTrialTime));
                // Right-aligns the text against the right edge of the title-safe area, using the
                // measured string width, at the area's top.
                Vector2 pos = new Vector2(ViewPort.TitleSafeArea.X + ViewPort.TitleSafeArea.Width - font.MeasureString(text).X, ViewPort.TitleSafeArea.Y);

                spriteBatch.DrawString(font, text, pos, Color.Red);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// Creates CROWDDUDES avatars with random appearances and an empty name. Each one gets a
        /// fixed position and an animation chosen by its loop index, and is appended to CrowdDudes.
        /// </summary>
        private void AddCrowdDudes()
        {
            Vector3 position = Vector3.Zero;

            for (int cntDudes = 0; cntDudes < CROWDDUDES; cntDudes++)
            {
                AvatarDescription avatarDesc = AvatarDescription.CreateRandom();

                string avatarName = "";
                AvatarDude avatarDude;

                // Index 0 goes to (5.95, -3.79), 1 to (7.32, -4.18) and 2 to (5.16, -4.40), all at
                // z = 0.
                switch (cntDudes)
                {
                    case 0:
                        position = new Vector3(5.9538217f, -3.7870896f, 0.0f);
                        break;
                    case 1:
                        position = new Vector3(7.3235292f, -4.1790032f, 0.0f);
                        break;
                    case 2:
                        position = new Vector3(5.155523f, -4.3966837f, 0.0f);
                        break;
                    case 3:
                        position = new Vector3(3.3709822f, -3.0798714f, 0.0f);
                        break;
                    case 4:
                        position = new Vector3(6.731818f, -2.792887f, 0.0f);
                        break;
                    default:
                        position = Vector3.Zero;
                        break;
                }

                avatarDude = new AvatarDude(avatarName, position, avatarDesc, true);
                avatarDude.Rotation = new Vector3(0, 3, 0);


                // Indexes 0, 1 and 2 get Celebrate1, Celebrate2 and Celebrate3 respectively.
                switch (cntDudes)
                {
                    case 0:
                        avatarDude.CurrentType = AnimationType.Celebrate1;
                        break;
                    case 1:
                        avatarDude.CurrentType = AnimationType.Celebrate2;
                        break;
                    case 2:
                        avatarDude.CurrentType = AnimationType.Celebrate3;
                        break;
                    case 3:
                        avatarDude.CurrentType = AnimationType.Wave;
                        break;
                    case 4:
                        avatarDude.CurrentType = AnimationType.Wave;
                        break;
                }

                CrowdDudes.Add(avatarDude);
            }
        }

        /// <summary>
        /// The scenery loaders fill the Object3D fields that GetTransforms reads at the end.
        /// GetTransforms therefore has to stay last, after Wad and RedWad are also created.
        /// </summary>
        private void LoadAssets()
        {
            LoadBuildings();
            LoadRoadBlockPanels();
            LoadRoad();
            LoadPavement();
            LoadRobots();

            Tick = content.Load<Model>("Assets\\3DModels\\status\\tick");
            Cross = content.Load<Model>("Assets\\3DModels\\status\\cross");
            AModel = content.Load<Model>("Assets\\3DModels\\buttons\\button_A");
            BModel = content.Load<Model>("Assets\\3DModels\\buttons\\button_B");
            XModel = content.Load<Model>("Assets\\3DModels\\buttons\\button_X");
            YModel = content.Load<Model>("Assets\\3DModels\\buttons\\button_Y");
            BowlerHat = content.Load<Model>("Assets\\3DModels\\banks\\bowler");
            
            // The flag pole is turned 180 degrees about Y and shared by every flag texture.
            FlagPole = new Object3D();
            FlagPole.Model = content.Load<Model>(@"Assets\3DModels\flags\flagpole");
            FlagPole.Position = new Vector3(0, 0, 0);
            FlagPole.Rotation.Y = MathHelper.ToRadians(180);
            FlagPole.Scale = 0.25f;

            // Ten flag textures in a fixed order; an index from GetRandomFlagIndex selects one of
            // these.
            FlagTextures.Add(content.Load<Texture2D>(@"Assets\3DModels\flags\au"));
            FlagTextures.Add(content.Load<Texture2D>(@"Assets\3DModels\flags\ch"));
            FlagTextures.Add(content.Load<Texture2D>(@"Assets\3DModels\flags\de"));
            FlagTextures.Add(content.Load<Texture2D>(@"Assets\3DModels\flags\eu"));
            FlagTextures.Add(content.Load<Texture2D>(@"Assets\3DModels\flags\fr"));
            FlagTextures.Add(content.Load<Texture2D>(@"Assets\3DModels\flags\hk"));
            FlagTextures.Add(content.Load<Texture2D>(@"Assets\3DModels\flags\rs"));
            FlagTextures.Add(content.Load<Texture2D>(@"Assets\3DModels\flags\sa"));
            FlagTextures.Add(content.Load<Texture2D>(@"Assets\3DModels\flags\uk"));
            FlagTextures.Add(content.Load<Texture2D>(@"Assets\3DModels\flags\us"));

            // Has to run after the textures are added, because it makes one index entry per
            // texture.
            InitFlagIndexes();

            // The four power-up tokens share the same setup: origin position, no Y rotation and
            // scale 0.07.
            Skull = new Object3D();
            Skull.Model = content.Load<Model>(@"Assets\3DModels\powerups\skull_token_box");
            Skull.Position = new Vector3(0, 0, 0);
            Skull.Rotation.Y = 0;
            Skull.Scale = 0.07f;

            Sniper = new Object3D();
            Sniper.Model = content.Load<Model>(@"Assets\3DModels\powerups\crosshairs_token");
            Sniper.Position = new Vector3(0, 0, 0);
            Sniper.Rotation.Y = 0;
            Sniper.Scale = 0.07f;

            Fart = new Object3D();
            Fart.Model = content.Load<Model>(@"Assets\3DModels\powerups\can_token");
            Fart.Position = new Vector3(0, 0, 0);
            Fart.Rotation.Y = 0;
            Fart.Scale = 0.07f;

            Invader = new Object3D();
            Invader.Model = content.Load<Model>(@"Assets\3DModels\powerups\invader_token");
            Invader.Position = new Vector3(0, 0, 0);
            Invader.Rotation.Y = 0;
            Invader.Scale = 0.07f;

            // WadPositions and RedWadPositions are reset to empty lists here and are not filled in
            // this class.
            Wad = new Object3D();
            WadPositions = new List<Vector3>();
            Wad.Model = content.Load<Model>("Assets\\3DModels\\notes\\wad");
            Wad.Position = new Vector3(14.361843f, 1, -8.440153f);
            Wad.Rotation.Y = 0f;
            Wad.Scale = 0.5f;

            RedWad = new Object3D();
            RedWadPositions = new List<Vector3>();
            RedWad.Model = content.Load<Model>("Assets\\3DModels\\notes\\redwad");
            RedWad.Position = new Vector3(14.361843f, 1, -8.440153f);
            RedWad.Rotation.Y = 0f;
            RedWad.Scale = 0.5f;

            LoadVehicles();
            Coin = content.Load<Model>("Assets\\3DModels\\coins\\gold_coin");
            RCoin = content.Load<Model>("Assets\\3DModels\\coins\\red_coin");

            Background = new Object3D();
            Background.Model = content.Load<Model>("Assets\\3DModels\\background\\Sunset");
            Background.Position = new Vector3(0.0f, 29.490015f, -137.71478f);
            Background.Rotation.Y = 0f;
            Background.Scale = 5f;

            // Numbers[0] to Numbers[9] hold the digit models and Numbers[10] the minus sign, so a
            // digit's value is its own index.
            for (int cnt = 0; cnt < 10; cnt++)
            {
                Numbers.Add(content.Load<Model>("Assets\\3DModels\\numbers\\" + cnt));
            }

            Numbers.Add(content.Load<Model>("Assets\\3DModels\\numbers\\minus"));

            LoadPedestals();
            GetTransforms();
        }

        /// <summary>
        /// Adds six SUVs, each with its own colour model, scale 0.0075 and a fixed place.
        /// -1.5707961 is about -pi/2 radians, so the first two face the opposite way to the two
        /// rotated by ToRadians(90).
        /// </summary>
        private void LoadVehicles()
        {
            Object3D tempSuv = new Object3D();

            tempSuv.Model = content.Load<Model>("Assets\\3DModels\\suv\\blue\\L200-C4D\\suv");
            tempSuv.Position = new Vector3(18.914644f, 0, 2.8978815f);
            tempSuv.Scale = 0.0075f;
            tempSuv.Rotation.Y = -1.5707961f;
            Suvs.Add(tempSuv);

            tempSuv = new Object3D();
            tempSuv.Model = content.Load<Model>("Assets\\3DModels\\suv\\clean\\L200-C4D\\suv");
            tempSuv.Position = new Vector3(18.78432f, 0, -2.091445f);
            tempSuv.Scale = 0.0075f;
            tempSuv.Rotation.Y = -1.5707961f;
            Suvs.Add(tempSuv);

            tempSuv = new Object3D();
            tempSuv.Model = content.Load<Model>("Assets\\3DModels\\suv\\dirty\\L200-C4D\\suv");
            tempSuv.Position = new Vector3(-18.99709f, 0, 7.489575f);
            tempSuv.Scale = 0.0075f;
            tempSuv.Rotation.Y = MathHelper.ToRadians(90.0f);
            Suvs.Add(tempSuv);

            tempSuv = new Object3D();
            tempSuv.Model = content.Load<Model>("Assets\\3DModels\\suv\\green\\L200-C4D\\suv");
            tempSuv.Position = new Vector3(-18.99709f, 0, 11.47194f);
            tempSuv.Scale = 0.0075f;
            tempSuv.Rotation.Y = MathHelper.ToRadians(90.0f);
            Suvs.Add(tempSuv);

            tempSuv = new Object3D();
            tempSuv.Model = content.Load<Model>("Assets\\3DModels\\suv\\red\\L200-C4D\\suv");
            tempSuv.Position = new Vector3(13.30087f, 0, -17.47348f);
            tempSuv.Scale = 0.0075f;
            tempSuv.Rotation.Y = 0;
            Suvs.Add(tempSuv);

            tempSuv = new Object3D();
            tempSuv.Model = content.Load<Model>("Assets\\3DModels\\suv\\silver\\L200-C4D\\suv");
            tempSuv.Position = new Vector3(8.582727f, 0, -17.47348f);
            tempSuv.Scale = 0.0075f;
            tempSuv.Rotation.Y = 0;
            Suvs.Add(tempSuv);
        }
        
        /// <summary>
        /// Four pedestals use one cached podium Model, each with its own Object3D. They sit at x of
        /// -6.5, -2, 2 and 6.5, symmetric about 0, at the same height.
        /// </summary>
        private void LoadPedestals()
        {
            Pedestal1 = new Object3D();
            Pedestal1.Model = content.Load<Model>("Assets\\3DModels\\podiums\\podium_2");
            Pedestal1.Scale = 0.25f;
            Pedestal1.Position = new Vector3(-6.5f, -2.5133057f, 0f);

            Pedestal2 = new Object3D();
            Pedestal2.Model = content.Load<Model>("Assets\\3DModels\\podiums\\podium_2");
            Pedestal2.Scale = 0.25f;
            Pedestal2.Position = new Vector3(-2f, -2.5133057f, 0f);

            Pedestal3 = new Object3D();
            Pedestal3.Model = content.Load<Model>("Assets\\3DModels\\podiums\\podium_2");
            Pedestal3.Scale = 0.25f;
            Pedestal3.Position = new Vector3(2f, -2.5133057f, 0f);

            Pedestal4 = new Object3D();
            Pedestal4.Model = content.Load<Model>("Assets\\3DModels\\podiums\\podium_2");
            Pedestal4.Scale = 0.25f;
            Pedestal4.Position = new Vector3(6.5f, -2.5133057f, 0f);
        }

        /// <summary>
        /// Reads the Model of all nine scenery objects, so each of them must be created before this
        /// runs.
        /// </summary>
        private void GetTransforms()
        {
            RobotTransforms = GetMatrixTransforms(this.Robot.Model);
            StraightRoadTransforms = GetMatrixTransforms(this.StraightRoad.Model);
            RoadBlockTransforms = GetMatrixTransforms(this.RoadBlockPanel.Model);
            PavementTransforms = GetMatrixTransforms(this.Pavement.Model);
            Building1Transforms = GetMatrixTransforms(this.Building1.Model);
            Building2Transforms = GetMatrixTransforms(this.Building2.Model);
            Building3Transforms = GetMatrixTransforms(this.Building3.Model);
            WadTransforms = GetMatrixTransforms(this.Wad.Model);
            RedWadTransforms = GetMatrixTransforms(this.RedWad.Model);
        }
        
        /// <summary>
        /// Places the central bank and three building kinds with two positions each.
        /// Building1Positions is recreated here, while Building2Positions and Building3Positions
        /// are appended to, so a second call would add two more of each.
        /// </summary>
        private void LoadBuildings()
        {
            CentralBank = new Object3D();
            CentralBank.Model = content.Load<Model>("Assets\\3DModels\\banks\\centralbank");
            CentralBank.Position = new Vector3(-5.14546f, 6.502375f, -24.76783f);
            CentralBank.Scale = 0.75f;

            Building1Positions = new List<Vector3>();
            Building1 = new Object3D();
            Building1.Model = content.Load<Model>("Assets\\3DModels\\buildings\\B116");
            Building1.Position = new Vector3(-7.6170273f, -1.0f, -88.56334f);
            Building1.Rotation.Y = 0;
            Building1.Scale = 0.1f;
            Building1Positions.Add(new Vector3(43.395763f, -1f, -91.60872f));
            Building1Positions.Add(new Vector3(43.317062f, -1f, -70.14977f));

            Building2 = new Object3D();
            Building2.Model = content.Load<Model>("Assets\\3DModels\\buildings\\B74");
            Building2.Position = Vector3.Zero;
            Building2.Rotation.Y = MathHelper.ToRadians(90);
            Building2.Scale = 2.5f;
            Building2Positions.Add(new Vector3(21.870216f, 2.1643353f, -126.175705f));
            Building2Positions.Add(new Vector3(33.799755f, 2.1643353f, -126.175705f));

            Building3 = new Object3D();
            Building3.Model = content.Load<Model>("Assets\\3DModels\\buildings\\SkyA");
            Building3.Position = Vector3.Zero;
            Building3.Rotation.Y = MathHelper.ToRadians(45);
            Building3.Scale = 0.04f;
            Building3Positions.Add(new Vector3(38.36086f, 67.83722f, -29.9548779f));
            Building3Positions.Add(new Vector3(-23.0925922f, 67.83722f, -24.95828f));
        }

        /// <summary>
        /// Builds the T-junction pieces and the straight-road positions, 2 + 6 + 19 = 27 in all,
        /// each with a rotation at the same index in StraightRoadRotations.
        /// </summary>
        private void LoadRoad()
        {
            TJunction = new Object3D();
            TJunction.Model = content.Load<Model>("Assets\\3DModels\\road\\Quad Bi-T");
            TJunction.Position = new Vector3(15.611309f, 0f, 4.3127522f);
            TJunction.Scale = 0.018f;

            TopTJunction = new Object3D();
            TopTJunction.Model = content.Load<Model>("Assets\\3DModels\\road\\Quad Bi-T");
            TopTJunction.Position = new Vector3(15.611309f, 0f, -107.607f);
            TopTJunction.Rotation.Y = MathHelper.ToRadians(180);
            TopTJunction.Scale = 0.018f;

            StraightRoad = new Object3D();
            StraightRoad.Model = content.Load<Model>("Assets\\3DModels\\road\\Quad Bi-Directional");
            StraightRoad.Position = new Vector3(15.611309f, 0f, 4.3127522f);
            StraightRoad.Scale = 0.018f;

            float initialX = 0.0f;
            float initialZ = 0.0f;

            Vector3 tempPos = new  Vector3(32.38543f, 0.0f,4.3127522f);

            StraightRoadPositions.Add(tempPos);
            StraightRoadRotations.Add(0.0f);

            tempPos = new  Vector3(-1.1589973f, 0.0f,4.3127522f);

            StraightRoadPositions.Add(tempPos);
            StraightRoadRotations.Add(MathHelper.ToRadians(180.0f));

            // A row along -x at z = 4.3127522, with pieces 4.528471 apart. The first piece lands
            // at -7.668405 + 2 = -5.668405 and the sixth at -5.668405 - 5 × 4.528471 = -28.310760.
            initialX = -7.668405f;
            for (int cntPaving = 0; cntPaving < 6; cntPaving++)
            {
                StraightRoadPositions.Add(new Vector3(initialX + GROUNDXADJUST, 0.0f, 4.3127522f));
                StraightRoadRotations.Add(MathHelper.ToRadians(180.0f));
                initialX -= (4.528471f);
            }
            
            // A column along -z at x 15.61528, rotated 90 degrees. It starts at z -12.509108 and
            // the 19th piece ends at -12.509108 - 18 × 4.528471 = -94.021586.
            initialZ = -12.509108F;
            for (int cntPaving = 0; cntPaving < 19; cntPaving++)
            {
                StraightRoadPositions.Add(new Vector3(15.61528f, 0f, initialZ));
                StraightRoadRotations.Add(MathHelper.ToRadians(90.0f));
                initialZ -= (4.528471f);
            }
        }

        /// <summary>
        /// Creates one shared traffic-light model and three placements. Each RobotPositions entry
        /// pairs with the RobotRotations entry at the same index: 180, -90 and 90 degrees.
        /// </summary>
        private void LoadRobots()
        {
            this.Robot = new Object3D();
            this.Robot.Model = content.Load<Model>(@"Assets\3DModels\playarea\trafficlight");
            this.Robot.Position = new Vector3(5.924205f, 0.0f, -5.7677f);
            this.Robot.Scale = 0.012f;

            Vector3 tempPos = new Vector3(5.924205f, 0.0f, -5.7677f);

            RobotPositions.Add(tempPos);
            RobotRotations.Add(MathHelper.ToRadians(180.0f));

            tempPos = new Vector3(5.924205f, 0.0f, 14.007632f);

            RobotPositions.Add(tempPos);
            RobotRotations.Add(MathHelper.ToRadians(-90.0f));

            tempPos = new Vector3(25.27341f, 0.0f, -5.7677f);

            RobotPositions.Add(tempPos);
            RobotRotations.Add(MathHelper.ToRadians(90.0f));
        }

        /// <summary>
        /// Lays out 35 pavement tiles in six runs spaced 9.686888 apart, each with GROUNDXADJUST
        /// added to x.
        /// </summary>
        private void LoadPavement()
        {
            Pavement = new Object3D();
            PavementPositions = new List<Vector3>();
            Pavement.Model = content.Load<Model>("Assets\\3DModels\\road\\Pavement");
            Pavement.Position = new Vector3(16.361843f, 1, -8.440153f);
            Pavement.Rotation.Y = 0f;
            Pavement.Scale = 2f;

            float initialX = 0.0f;
            float initialZ = 0.0f;


            // A row moving +x at z 19.34655. Five tiles run from x -19.084923 to -19.084923 + 4 ×
            // 9.686888 = 19.662629.
            initialX = -21.084923f;
            initialZ = 19.34655f;
            for (int cnt = 0; cnt < 5; cnt++)
            {
                PavementPositions.Add(new Vector3(initialX + GROUNDXADJUST, 0, initialZ));
                initialX += 9.686888f;
            }

            // Two rows of four tiles moving -x, at z -10.562421 and -20.24931, both starting from
            // x 0.5623844 after the adjust.
            initialX = -1.4376156f;
            initialZ = -10.562421f;
            for (int cnt = 0; cnt < 4; cnt++)
            {
                PavementPositions.Add(new Vector3(initialX + GROUNDXADJUST, 0, initialZ));
                initialX -= 9.686888f;
            }


            initialX = -1.4376156f;
            initialZ = -20.24931f;
            for (int cnt = 0; cnt < 4; cnt++)
            {
                PavementPositions.Add(new Vector3(initialX + GROUNDXADJUST, 0, initialZ));
                initialX -= 9.686888f;
            }

            // Eight tiles moving -z at x 0.5623844, starting at z -29.936195.
            initialX = -1.4376156f;
            initialZ = -29.936195f;

            for (int cnt = 0; cnt < 8; cnt++)
            {
                PavementPositions.Add(new Vector3(initialX + GROUNDXADJUST, 0, initialZ));
                initialZ -= 9.686888f;
            }

            // Ten tiles moving -z at x 30.60763. They run from z -10.562421 to -10.562421 - 9 ×
            // 9.686888 = -97.744413.
            initialX = 28.60763f;
            initialZ = -10.562421f;
            for (int cnt = 0; cnt < 10; cnt++)
            {
                PavementPositions.Add(new Vector3(initialX + GROUNDXADJUST, 0, initialZ));
                initialZ -= 9.686888f;
            }

            // Four tiles moving +x along z -122.98886, starting at x 2.352803.
            initialX = 0.352803f;
            initialZ = -122.98886f;
            for (int cnt = 0; cnt < 4; cnt++)
            {
                PavementPositions.Add(new Vector3(initialX + GROUNDXADJUST, 0, initialZ));
                initialX += 9.686888f;
            }
        }

        /// <summary>
        /// Places 20 road blocks: 10 at x 15.113966 and 10 mirrored at x -15.113966. Along z they
        /// step 2.3581288 from -8.440153 to -8.440153 + 9 × 2.3581288 = 12.7830062.
        /// </summary>
        private void LoadRoadBlockPanels()
        {
            RoadBlockPanel = new Object3D();
            RoadBlockPositions = new List<Vector3>();
            RoadBlockPanel.Model = content.Load<Model>("Assets\\3DModels\\playarea\\roadblock");
            RoadBlockPanel.Position = new Vector3(14.361843f, -0.054265138f, -8.440153f);
            RoadBlockPanel.Rotation.Y = -1.5707955f;
            RoadBlockPanel.Scale = 0.0035f;

            float zPos = 0.0f;

            zPos = -8.440153f;
            for (int cnt = 0; cnt < 10; cnt++)
            {
                RoadBlockPositions.Add(new Vector3(15.113966f, -0.054265138f, zPos));
                zPos += 2.3581288f;
            }

            zPos = -8.440153f;
            for (int cnt = 0; cnt < 10; cnt++)
            {
                RoadBlockPositions.Add(new Vector3(-15.113966f, -0.054265138f, zPos));
                zPos += 2.3581288f;
            }
        }

        /// <summary>
        /// Sizes the array to the model's bone count and fills it with each bone's transform
        /// combined with its parents' transforms. A shorter array would be rejected by
        /// CopyAbsoluteBoneTransformsTo.
        /// </summary>
        private Matrix[] GetMatrixTransforms(Model model)
        {
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            return transforms;
        }

        /// <summary>
        /// Takes a 0 to 100 value and divides it by 100 for MediaPlayer. For example, 75 becomes
        /// 0.75.
        /// </summary>
        public void SetMusicVolume(float musicVolume)
        {
            MediaPlayer.Volume = musicVolume / 100;
        }

        /// <summary>
        /// Same 0 to 100 scale as music, applied equally to the Default and SoundFX categories. For
        /// example, 40 sets both to 0.4.
        /// </summary>
        public void SetSFXVolume(float sfxVolume)
        {
            defaultCategory.SetVolume(sfxVolume /100);
            sfxCategory.SetVolume(sfxVolume /100);
        }

        /// <summary>
        /// Links the screen to this manager and clears its exit flag, then appends it as the
        /// topmost screen. The screen loads its content right away only once initialization is
        /// done; before that, LoadContent does it.
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.IsExiting = false;
            
            if (isInitialized)
            {
                screen.LoadContent();
            }

            screens.Add(screen);
        }

        /// <summary>
        /// Unloads the screen's content only after initialization, matching AddScreen.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            if (isInitialized)
            {
                screen.UnloadContent();
            }

            screens.Remove(screen);
            // Also dropping the screen from the per-frame copy stops a screen removed during
            // Update from being updated later in the same frame.
            screensToUpdate.Remove(screen);
        }

        /// <summary>
        /// Returns a copy, so callers can add or remove screens while iterating over the result.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }

        /// <summary>
        /// Covers the whole current viewport with black at the given alpha, where 0 leaves the
        /// scene unchanged and 255 hides it fully. It opens and closes its own sprite batch, so it
        /// must be called outside another Begin/End pair.
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            spriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), new Color((byte)0, (byte)0, (byte)0, (byte)alpha));
                      
            spriteBatch.End();
        }

        /// <summary>
        /// Rebuilds the list with one entry per loaded flag texture, each at its own index and
        /// marked 'N' for not yet used.
        /// </summary>
        public void InitFlagIndexes()
        {
            FlagIndexes = new List<FlagIndex>();

            for (int cnt = 0; cnt < FlagTextures.Count; cnt++)
            {
                FlagIndex flagIndex = new FlagIndex();
                flagIndex.Index = cnt;
                flagIndex.Used = 'N';
                FlagIndexes.Add(flagIndex);
            }
        }

        /// <summary>
        /// Marks every flag unused again without rebuilding the list, so the indexes keep matching
        /// FlagTextures.
        /// </summary>
        public void ResetFlagIndexes()
        {
            for (int cnt = 0; cnt < FlagIndexes.Count; cnt++)
            {
                FlagIndexes[cnt].Used = 'N';
            }
        }

        /// <summary>
        /// Draws random indexes until it hits one marked 'N', marks it 'Y' and returns it. This
        /// relies on at least one entry still being unused; ResetFlagIndexes clears the marks. With
        /// 10 flags, 10 calls without a reset return each index exactly once.
        /// </summary>
        public int GetRandomFlagIndex()
        {
            bool gotRandom = false;

            int index = 0;

            while (!gotRandom)
            {
                int tempIndex = random.Next(FlagIndexes.Count);

                if (FlagIndexes[tempIndex].Used == 'N')
                {
                    FlagIndexes[tempIndex].Used = 'Y';
                    index = tempIndex;
                    break;
                }
             }

             return index;
        }
    }
}
