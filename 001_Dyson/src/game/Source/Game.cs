/*
 * Runs the game: the constructor opens an OpenGL window, Main builds the single instance, and Go
 * creates the texture table, font, UI, settings and sound banks before handing control to the SDL
 * event loop. Each tick, OnTick reads input, updates the UI, then dispatches on a state that moves
 * from Pregen, which runs the texture generators a slice at a time, to Menu and Game.
 * PostPregenerationInit runs once the generators finish; it turns every surface into a sprite and
 * builds the UI windows, and the menu, resize and drawing code rely on them. The static draw
 * helpers all write the same four-entry point, UV and colour scratch arrays and then pass them to
 * the batcher, so each call overwrites the previous call's data. When Events.Run returns, Go saves
 * the settings to user.settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Jalromex.Core;
using Jalromex.Maths;

using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Input;

using Tao.OpenGl;

using Jalromex.Drawing;
using Jalromex.Debugging;
using Jalromex.Filing;
using Jalromex.Input;

using Jalromex.Audio;

using Dyson.Generation;
using Jalromex.UI;

namespace Dyson
{
	/// <summary>
	/// The single program object, stored in mInstance by Main. The static helpers read the static
	/// texture table, so they work only after Go has filled it and PostPregenerationInit has built
	/// the sprites.
	/// </summary>
	class Game : Program
	{
		#region Variables

		/// <summary>
		/// Seconds the menu may sit idle before attract mode picks a level. Clicks on the menu and
		/// GoToMainMenu reset the countdown to this value.
		/// </summary>
		private const float mAttractModeTimerDelay = 90f;

		/// <summary>
		/// Path of the bitmap font that Go loads into Font and that DrawLoadingScreen uses to
		/// print.
		/// </summary>
		public override string KnownResourceFilename
		{
			get
			{

				return "Resources/MPL.fnt";
			}
		}

		/// <summary>
		/// Current drawable size. The constructor clamps it to the primary screen's working area,
		/// and it is read back from Video.Screen after a fullscreen mode is set.
		/// </summary>
		private int mScreenWidth = DefaultScreenWidth;
		private int mScreenHeight = DefaultScreenHeight;
		/// <summary>
		/// Windowed size saved when SetFullScreen(true) runs, so SetFullScreen(false) can restore
		/// it.
		/// </summary>
		private int mStoredWindowScreenWidth = DefaultScreenWidth;
		private int mStoredWindowScreenHeight = DefaultScreenHeight;

		/// <summary>
		/// Set by Quit; once true, OnTick returns at its first line and does no more input or GL
		/// work.
		/// </summary>
		private bool mQuit;
		public bool Quitting { get { return mQuit; } }

		/// <summary>
		/// Cached by Go once sound loading is done; the static draw helpers send their quads
		/// through it.
		/// </summary>
		private static Batcher mBatcher = null;

		/// <summary>
		/// Triangles flushed here become the stencil mask in DrawAsteroidRock. It stays null until
		/// PostPregenerationInit creates it.
		/// </summary>
		public static TriBlitter MaskBlitter = null;

		/// <summary>
		/// Target of DrawEnergyLine. It starts null, so it must hold a blitter before that method
		/// runs.
		/// </summary>
		public static Blitter EnergyMaskBlitter = null;

		private static Game mInstance = null;
		public static Game Instance
		{ 
			get 
			{ 
				return mInstance; 
			} 
		}

		/// <summary>
		/// Loaded in Go before the first loading screen; DrawLoadingScreen, the Pregen progress
		/// text and tooltips all print with it.
		/// </summary>
		public static BitmapFont Font;

		/// <summary>
		/// Becomes true at the end of PostPregenerationInit. Until then the window stays
		/// non-resizable and Alt+Enter is ignored.
		/// </summary>
		private bool mReadyToResize = false;
		public bool TexturePregenComplete { get { return mReadyToResize; } }
		public int ScreenWidth { get { return mScreenWidth; } }
		public int ScreenHeight { get { return mScreenHeight; } }

		/// <summary>
		/// Lower bounds OnResize applies before clamping to the working area. If the working area
		/// is smaller, the Min step afterwards wins.
		/// </summary>
		private static readonly int MinScreenWidth = 800;
		private static readonly int MinScreenHeight = 600;
		/// <summary>
		/// Starting window size before the constructor clamps it to the working area.
		/// </summary>
		private static readonly int DefaultScreenWidth = 1280;
		private static readonly int DefaultScreenHeight = 720;

		public int MajorVersion = 1;
		public int MinorVersion = 20;

		/// <summary>
		/// One generator per generated texture, run in list order by the Pregen state.
		/// </summary>
		private List<Generation.Generator> mPregeneratedAssets = new List<Generation.Generator>();

		/// <summary>
		/// Position in mPregeneratedAssets. The progress text casts it to TextureIndex, which names
		/// the right texture only because the generators are added in enum order from Point to
		/// UIButtonHighlight.
		/// </summary>
		private int mGeneratorIndex = 0;

		/// <summary>
		/// One entry per TextureIndex value, indexed by casting the enum. Allocated in Go and
		/// filled by the generators, except Pixel, which Go builds directly.
		/// </summary>
		private static TextureResource[] mTextures = null;

		/// <summary>
		/// Recorders are stepped once per tick at the top of OnTick, so the just-pressed queries
		/// give the same answer anywhere in that tick.
		/// </summary>
		private static MouseStateRecorder mMouse = new MouseStateRecorder();
		public static MouseStateRecorder Mouse { get { return mMouse; } }
		private static KeyboardStateRecorder mKeyboard = new KeyboardStateRecorder();
		public static KeyboardStateRecorder Keys { get { return mKeyboard; } }

		/// <summary>
		/// BackdropColour moves toward TargetBackdropColour by the fraction Globals.P.BGFade each
		/// tick; with a fade of 0.1 and a target red of 0, red goes 1, 0.9, 0.81 and so on.
		/// </summary>
		public ColorF DefaultBackdropColour = new ColorF(1f, 0.98f, 0.92f, 1f);
		public ColorF BackdropColour = new ColorF(1f, 0.98f, 0.92f, 1f);
		public ColorF TargetBackdropColour = new ColorF(1f, 0.98f, 0.92f, 1f);

		/// <summary>
		/// Scratch corners shared by every static draw helper. Each helper overwrites the entries
		/// it needs and then passes the array to a draw call.
		/// </summary>
		private static Vector3f[] mDrawPoints =
        {
			new Vector3f(),
			new Vector3f(),
			new Vector3f(),
			new Vector3f()
		};

		private static Vector2f[] mDrawUVs =
		{
			new Vector2f(),
			new Vector2f(),
			new Vector2f(),
			new Vector2f()
		};

		private static ColorF[] mDrawCols =
		{
			new ColorF(1f, 1f, 1f, 1f),
			new ColorF(1f, 1f, 1f, 1f),
			new ColorF(1f, 1f, 1f, 1f),
			new ColorF(1f, 1f, 1f, 1f)
		};

        /// <summary>
        /// Two independent generators seeded in the constructor; attract mode takes its random
        /// level from GameRandom.
        /// </summary>
        public static Random GameRandom;
        public static Random LevelRandom;

        /// <summary>
        /// Last tick's event arguments, kept so other code can read the frame timing through
        /// TickArgs.
        /// </summary>
        private static TickEventArgs mTickArgs;
		public static TickEventArgs TickArgs { get { return mTickArgs; } }

		public static string Title
		{
			get { return "Dyson"; }
		}

		/// <summary>
		/// Toggled by Ctrl+D in OnTick. While set, F2 and F3 show and hide the var-dir and graph
		/// windows.
		/// </summary>
		public bool DebugMenusEnabled = false;
        
        /// <summary>
        /// The constructor sets this to Resources/ on every platform. Go writes user.settings under
        /// it after the event loop ends.
        /// </summary>
        public static string RootDocsDirectory = "";
        
        //vada holder
        public static VarDir Vada = new VarDir(null);
		
		//menus
		MainMenu mMainMenu;
		/// <summary>
		/// Menu choice latched across ticks, so FadeToLevel keeps being called until the fade
		/// finishes. GoToMainMenu and a failed load reset it to Nothing.
		/// </summary>
		TitleMenuResult mMainMenuResult;
		OptionsWindow mOptionsWindow;

		//members...
		MusicPlayer mMusicPlayer;
		public OptionsWindow OptionsWindow { get { return mOptionsWindow; } }
		public SoundManager SoundManager { get { return mSoundManager; } }
		private SoundManager mSoundManager = new SoundManager();

		//our bank of sounds...
		private SoundBank mSatelliteLoopsBank;
		public SoundBank SatelliteLoops { get { return mSatelliteLoopsBank; } }

		private SoundBank mTreeSounds;
		public SoundBank TreeSounds { get { return mTreeSounds; } }

		private SoundBank mFightSounds;
		public SoundBank FightSounds { get { return mFightSounds; } }

		private SoundBank mLaunchSounds;
		public SoundBank LaunchSounds { get { return mLaunchSounds; } }

		private SoundBank mSendSounds;
		public SoundBank SendSounds { get { return mSendSounds; } }

		//current state
		enum State
		{
			Pregen = 0,
			Menu,
			Game,
			TreeTest,
		};
		/// <summary>
		/// Starts in Pregen; OnTick switches its per-frame work on this value.
		/// </summary>
		private State mState = State.Pregen;

		/// <summary>
		/// Indexes mTextures. Each name from ToString becomes the texture's resource name, and
		/// BuildSprite hashes that name into the batcher id. NumTextures is the count of entries,
		/// not a texture.
		/// </summary>
		public enum TextureIndex
		{
			Point = 0,
			Spot,
			Wing,
			Background,
			Noise,
			CircleFill,
			Ring,
			ThickRing,
			Atmosphere,
			UIWindow,
			UIButton,
			UIButtonPressed,
			UIButtonHighlight,
			Pixel,
			NumTextures,
		}

		//game only exists at one param, other members are persistent.. for now.
		private ColonyGame mGame = null;
		/// <summary>
		/// Holds a game only while one is running. It is set to null when Update reports the game
		/// finished or a level load throws.
		/// </summary>
		public ColonyGame ColonyGame 
		{ 
			get { return mGame; }
			set { mGame = value; }
		}
		private NewTreeTest mTreeTest = null;
		
		//ui
		private static UI mUI = null;
		public static UI UI { get { return mUI; } }
		/// <summary>
		/// True for a tick when mUI.Update reported that it handled the input.
		/// </summary>
		public bool UIInput = false;

		private static NewVarDirWindow mVarDirNew = null;
		public static NewVarDirWindow VarDirNew { get { return mVarDirNew; } }

		private static GraphWindow mGraphWindow = null;
		public static GraphWindow GraphWindow { get { return mGraphWindow; } }

		private HelpModeWindow mHelpWindow = null;
		public HelpModeWindow HelpWindow { get { return mHelpWindow; } }

		/// <summary>
		/// Seconds since the mouse last moved. A tooltip appears once this passes mToolTipDelay.
		/// </summary>
		private float mToolTipTimer = 0f;
		private float mToolTipDelay = 0.5f;
		public float UIToolTipDelay { get { return mToolTipDelay; } set { mToolTipDelay = value; } }

		//fader
		private Fader mFader = new Fader();
		public Fader Fader { get { return mFader; } }
		/// <summary>
		/// Phase flag for FadeToLevel: false means the fade-out has not started yet, true means
		/// wait for the fader and then load. GoToMainMenu clears it.
		/// </summary>
		private bool mFadeWait = false;
		/// <summary>
		/// Passed to the ColonyGame constructor. It is set when the idle timer runs out or when
		/// Ctrl is held as a level is chosen.
		/// </summary>
		private bool mAttractMode = false;
		private float mAttractModeTimer = mAttractModeTimerDelay;

		/// <summary>
		/// Quit confirmation, polled each tick in OnTick; OK ends the event loop and Cancel removes
		/// the dialog.
		/// </summary>
		private Dialog mReallyQuit = null;
		private Dialog mGeneralDialog = null;
		#endregion

		/// <summary>
		/// Runs before Go: sets the culture, key config and random generators, then opens a 32-bit
		/// OpenGL window clamped to the working area.
		/// </summary>
		public Game()
		{
			// Invariant culture keeps float parsing and printing of settings and level values the
			// same on every machine, for example 0.5 rather than 0,5.
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

			if (Environment.OSVersion.Platform != PlatformID.Unix)
			{
				RootDocsDirectory = "";
				if (RootDocsDirectory == "")
				{
					// Go reads Default.xml and user.settings from Resources/, and after the loop
					// it saves into this folder.
					RootDocsDirectory = "Resources/";
				}
				else
				{ 
					// Make sure we have the games directory

					RootDocsDirectory.Replace('\\', '/');
					if (!RootDocsDirectory.EndsWith("/")) { RootDocsDirectory += "/"; }
					RootDocsDirectory += "Game Data/Dyson/";

					if (!System.IO.Directory.Exists(RootDocsDirectory))
					{

						// Create it
						System.IO.Directory.CreateDirectory(RootDocsDirectory);

						// Check to see if the user settings file exists
						if (System.IO.File.Exists("Resources/user.settings"))
						{
							System.IO.File.Copy("Resources/user.settings", RootDocsDirectory + "user.settings");
						}

						// Check to see if the default settings file exists
						if (System.IO.File.Exists("Resources/Default.xml"))
						{
							System.IO.File.Copy("Resources/Default.xml", RootDocsDirectory + "Default.xml");
						}
					}
				}
			}
			else
			{
				// We're on a mac, so we can just use a normal dir
				RootDocsDirectory = "Resources/";
			}

			// Sets up the command-to-key table that TestKeyHeld and TestKeyJustPressed read.
			KeyConfig.Init();

            GameRandom = new Random();
            LevelRandom = new Random();

            // Requests an 8-bit stencil buffer before the mode is set. DrawAsteroidRock draws its
            // mask into it.
            Video.GLSetAttribute(SdlDotNet.Graphics.OpenGLAttr.StencilSize, 8);

			// For example, a 1024x600 working area turns the 1280x720 default into a 1024x600
			// window.
			mScreenWidth = Math.Min(mScreenWidth, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width);
			mScreenHeight = Math.Min(mScreenHeight, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height);

			// The window opens non-resizable; OnResize and SetFullScreen make it resizable only
			// once mReadyToResize is set.
			Video.SetVideoMode(mScreenWidth, mScreenHeight, 32, false, true);
			Video.WindowCaption = Title;
		}

		/// <summary>
		/// Entry point. Go blocks inside Events.Run until the quit path calls
		/// Events.QuitApplication.
		/// </summary>
		[STAThread]
		static void Main()
		{
			mInstance = new Game();
			mInstance.Go();
		}

		/// <summary>
		/// The order of steps matters: textures and generators must exist before the first tick
		/// reaches the Pregen state, the font must load before DrawLoadingScreen prints, the UI
		/// needs the font, and the settings must load before Globals.P values such as ToolTipWait
		/// are read.
		/// </summary>
		private void Go()
		{
			#region Textures
			// Every slot gets a resource named after its enum value. PostPregenerationInit later
			// turns each one into a sprite, so each slot needs a surface by then.
			mTextures = new TextureResource[(int)TextureIndex.NumTextures];

			for (int i = 0; i < (int)TextureIndex.NumTextures; i++)
			{
		        TextureResource t = new TextureResource(((TextureIndex)i).ToString());
				mTextures[i] = t;
				
			}

			// Each generator is handed its mTextures slot by reference. They run in this order,
			// one TextureIndex entry each from Point through UIButtonHighlight, which gives 13
			// generators.
			mPregeneratedAssets.Add(new GlowGenerator(ref mTextures[(int)TextureIndex.Point], 64, 64, 255, 1f, 1f, true, 1f, 0f));
			mPregeneratedAssets.Add(new GlowGenerator(ref mTextures[(int)TextureIndex.Spot], 64, 64, 255, 0, 1f, false, 1f, 1f));
			mPregeneratedAssets.Add(new FilledCircleGenerator(ref mTextures[(int)TextureIndex.Wing], 64, 64, 23, 32, 0.5f, 1f));
			mPregeneratedAssets.Add(new BackgroundGenerator(ref mTextures[(int)TextureIndex.Background], 512, 512));
			mPregeneratedAssets.Add(new PerlinNoiseGenerator(ref mTextures[(int)TextureIndex.Noise], 256, 256, 0.3f, 0.7f));
			mPregeneratedAssets.Add(new FilledCircleGenerator(ref mTextures[(int)TextureIndex.CircleFill], 128, 128, 56, 64, 1f, 1f));
			mPregeneratedAssets.Add(new RingGenerator(ref mTextures[(int)TextureIndex.Ring], 128, 128, 60, 4, 1f, 1f));
			mPregeneratedAssets.Add(new RingGenerator(ref mTextures[(int)TextureIndex.ThickRing], 64, 64, 23, 10, 1f, 1f));
			mPregeneratedAssets.Add(new GlowGenerator(ref mTextures[(int)TextureIndex.Atmosphere], 256, 256, 255, 128, 1f, false, 1f, 0.005f, 52));
            mPregeneratedAssets.Add(new CurvedRectGenerator(ref mTextures[(int)TextureIndex.UIWindow], 32, 32, 8, 6, 8, new ColorF(0.15f, 0.15f, 0.15f, 0.95f)));
            mPregeneratedAssets.Add(new CurvedRectGenerator(ref mTextures[(int)TextureIndex.UIButton], 32, 32, 8, 6, 8, new ColorF(1f, 1f, 1f, 0.8f)));
            mPregeneratedAssets.Add(new CurvedRectGenerator(ref mTextures[(int)TextureIndex.UIButtonPressed], 32, 32, 8, 2, 8, new ColorF(1f, 1f, 1f, 1f)));
            mPregeneratedAssets.Add(new CurvedRectGenerator(ref mTextures[(int)TextureIndex.UIButtonHighlight], 32, 32, 8, 6, 8, new ColorF(1f, 1f, 1f, 0.9f)));

            // Pixel has no generator. It is a 3x1 RGBA surface: transparent white, opaque white,
            // transparent white. Line helpers stretch it across a line's width, so linear
            // filtering fades both edges.
            mTextures[(int)TextureIndex.Pixel].Surface = new Surface(3, 1, 32, 0xff, 0xff00, 0xff0000, unchecked((int)0xff000000));
            mTextures[(int)TextureIndex.Pixel].Surface.Draw(new Point(0,0), Color.FromArgb(0,255,255,255));
            mTextures[(int)TextureIndex.Pixel].Surface.Draw(new Point(1,0), Color.White);
            mTextures[(int)TextureIndex.Pixel].Surface.Draw(new Point(2,0), Color.FromArgb(0,255,255,255));

			GLSurface.Mode2D = true;

			// Each font page gets linear filtering and no depth or alpha test, both on the font's
			// own blitter and on the batcher blitters keyed by the page texture's crc, so text
			// looks the same whichever path draws it.
			Font = new BitmapFont(KnownResourceFilename);
			for (int i = 0; i < Font.NumBlitters; ++i)
			{
				TextureHandle texture = Font.GetBlitter(i).TextureHandle;

				Font.GetBlitter(i).GlMagFilter = Gl.GL_LINEAR;
				Font.GetBlitter(i).GlMinFilter = Gl.GL_LINEAR;
				Font.GetBlitter(i).GlDepthTest = false;
				Font.GetBlitter(i).GlAlphaTest = false;
				Font.GetBlitter(i).GlWriteToDepthBuffer = false;

				Batcher.Instance.Blitter(texture.crc).GlMagFilter = Gl.GL_LINEAR;
				Batcher.Instance.Blitter(texture.crc).GlMinFilter = Gl.GL_LINEAR;
				Batcher.Instance.Blitter(texture.crc).GlDepthTest = false;
				Batcher.Instance.Blitter(texture.crc).GlAlphaTest = false;
				Batcher.Instance.Blitter(texture.crc).GlWriteToDepthBuffer = false;

				Batcher.Instance.AlphaBlitter(texture.crc).GlMagFilter = Gl.GL_LINEAR;
				Batcher.Instance.AlphaBlitter(texture.crc).GlMinFilter = Gl.GL_LINEAR;
				Batcher.Instance.AlphaBlitter(texture.crc).GlDepthTest = false;
				Batcher.Instance.AlphaBlitter(texture.crc).GlAlphaTest = false;
			}

            // Globals must be registered before Globals.P.FontSize and the other Globals.P values
            // are read.
            Globals.Register();
			Font.SetPixelFont(false);
			Font.NormalScale = Globals.P.FontSize;

			// Each call draws one full loading frame and lights one more progress dot; Go calls it
			// 11 times before the loop starts.
			DrawLoadingScreen();
			#endregion

			// The UI covers the whole window at its current size; OnSetVideoMode resizes it after
			// mode changes.
			mUI = new UI(new Rectangle(0, 0, Instance.ScreenWidth, Instance.ScreenHeight), Font);

			//load config
			if (System.IO.File.Exists("Resources/Default.xml"))
			{
				// Defaults are loaded first and user.settings after them, so saved user values are
				// applied on top of the defaults.
				Vada.Load("Resources/Default.xml");
			}

			DrawLoadingScreen();

			if (System.IO.File.Exists("Resources/user.settings"))
			{
				Vada.Load("Resources/user.settings");
			}

			DrawLoadingScreen();
			// Read only after the settings files load, so a saved tooltip delay takes effect.
			mToolTipDelay = Globals.P.ToolTipWait;

			#region Sound
			mSoundManager.Volume = 1.0f;

			// The mixer must be initialised before the music player and the sound banks are
			// created.
			SdlDotNet.Audio.Mixer.Initialize();

			DrawLoadingScreen();

			//music stuff
			mMusicPlayer = new MusicPlayer();
			DrawLoadingScreen();

			//sat loops
			mSatelliteLoopsBank = mSoundManager.CreateNewSoundBank("sats", 10);
			// Sounds are looked up later by key, not by the order they are added, so loop13 may
			// come before loop6.
			mSatelliteLoopsBank.AddSound("Resources/Sattellite_Enemy1_sputnik1.ogg", "loop0");
			mSatelliteLoopsBank.AddSound("Resources/SattelitePlayer_Oscar.ogg", "loop1");
			mSatelliteLoopsBank.AddSound("Resources/explore1norm.ogg", "loop2");
			mSatelliteLoopsBank.AddSound("Resources/vangrd1anew.ogg", "loop3");
			mSatelliteLoopsBank.AddSound("Resources/vangrd1bnew.ogg", "loop4");
			mSatelliteLoopsBank.AddSound("Resources/Sattellite_Enemy2_sputnik1.ogg", "loop5");
                    
			mSatelliteLoopsBank.AddSound("Resources/Sat_2_jovupiac.ogg", "loop13"); //quasar 
			mSatelliteLoopsBank.AddSound("Resources/Sat_3_jcyclo.ogg", "loop6"); //quasar 
			mSatelliteLoopsBank.AddSound("Resources/Sat_4_ewhist.ogg", "loop7"); //ea radio
			mSatelliteLoopsBank.AddSound("Resources/Sat_5_earthakr.ogg", "loop8");
			mSatelliteLoopsBank.AddSound("Resources/Sat_6_epwhist.ogg", "loop9");
			mSatelliteLoopsBank.AddSound("Resources/Sat_7_ear-mhop.ogg", "loop10");
			mSatelliteLoopsBank.AddSound("Resources/Sat_8_earchor.ogg", "loop11");
			mSatelliteLoopsBank.AddSound("Resources/Sat_1_jwhist.ogg", "loop12"); //jupiter radio

			// Each bank needs Load after its AddSound calls before its sounds are used.
			mSatelliteLoopsBank.Load();

			DrawLoadingScreen();
                    
			// Keys tree0 to tree4 are the growth sounds; plant and lose are separate keys in the
			// same bank.
			mTreeSounds = mSoundManager.CreateNewSoundBank("trees", 5);
			mTreeSounds.AddSound("Resources/tree grow 1.ogg", "tree0");
			mTreeSounds.AddSound("Resources/tree grow 2.ogg", "tree1");
			mTreeSounds.AddSound("Resources/tree grow 3.ogg", "tree2");
			mTreeSounds.AddSound("Resources/tree grow 4.ogg", "tree3");
			mTreeSounds.AddSound("Resources/tree grow 5.ogg", "tree4");

			mTreeSounds.AddSound("Resources/growing_sound_norm_low.ogg", "plant");
			mTreeSounds.AddSound("Resources/tree loss.ogg", "lose");

			mTreeSounds.Load();

			DrawLoadingScreen();

			mFightSounds = mSoundManager.CreateNewSoundBank("fight", 10);
			mFightSounds.AddSound("Resources/enemyimpact1.ogg", "fight0");
			mFightSounds.AddSound("Resources/enemyimpact2.ogg", "fight1");
			mFightSounds.AddSound("Resources/enemyimpact3.ogg", "fight2");
			mFightSounds.AddSound("Resources/seed impact.ogg", "death");
			mFightSounds.Load();

			DrawLoadingScreen();

			mLaunchSounds = mSoundManager.CreateNewSoundBank("launch", 10);
			mLaunchSounds.AddSound("Resources/Explode_1.ogg", "missile_explode");
			mLaunchSounds.AddSound("Resources/Launch_1.ogg", "missile_launch");
			mLaunchSounds.Load();

			DrawLoadingScreen();

			mSendSounds = mSoundManager.CreateNewSoundBank("send", 1);
			mSendSounds.AddSound("Resources/send.ogg", "send");
			mSendSounds.Load();

			DrawLoadingScreen();
            #endregion

			// From here the static draw helpers have a batcher to write into.
			mBatcher = Batcher.Instance;

			DrawLoadingScreen();

			#region Events
			// Close requests go to Quit, frames to OnTick and window drags to OnResize. Events.Run
			// blocks until the loop is told to quit.
			Events.Quit += Quit;
			Events.Tick += OnTick;
			Events.VideoResize += OnResize;
			Events.Fps = 60;
			Events.TargetFps = 60;
			Events.Run();
			#endregion
            
            // Runs only after the loop exits. It writes Globals.P.Dir to
            // RootDocsDirectory/user.settings, the same path Go loads user settings from.
            string filename = RootDocsDirectory + "user.settings";
            Vada.Save(Globals.P.Dir, filename);

			string location = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		}

		/// <summary>
		/// Number of loading frames drawn so far; it sets how many dots are lit.
		/// </summary>
		private int mLoadCounter = 0;
		/// <summary>
		/// Draws and presents one frame directly because the event loop is not running yet: a
		/// centred message and a row of 11 dots in which the first mLoadCounter are light blue.
		/// </summary>
		private void DrawLoadingScreen()
		{
			ColorF bgCol = Instance.BackdropColour;
			Gl.glClearColor(bgCol.R, bgCol.G, bgCol.B, 1.0f);
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

			// Scale 2 doubles the font size; the width is measured first so the text can be
			// centred.
			string textToPrint = "LOADING. PLEASE WAIT.";
			float scale = 2;
			int sw = Font.GetStringWidth(textToPrint, scale);
			Font.PrintString(textToPrint, (ScreenWidth - sw) / 2, ScreenHeight / 2, Color.Black, false, scale);

			// With mLoadCounter 2, for example, the row is two light-blue dots, the colour code,
			// then nine more dots drawn in the colour the code selects.
			textToPrint = "";
			for (int i = 0; i < mLoadCounter; i++)
			{
				textToPrint += ".";
			}
			// The inline formatting code changes the colour of every dot after it.
			textToPrint += "{c000000}";
			for (int i = mLoadCounter; i < 11; i++)
			{
				textToPrint += ".";
			}

			scale = 2;
			// The width is measured without formatting so the colour code adds nothing and the row
			// stays centred.
			sw = Font.GetStringWidthNoFormatting(textToPrint, scale);
			// Placed one scaled line height below the message.
			Font.PrintString(textToPrint, (ScreenWidth - sw) / 2, (int)(ScreenHeight/2 + Font.LineHeight *scale), Color.LightBlue, false, scale);

			mLoadCounter++;

			// Swapped immediately so the frame shows while Go is still busy loading.
			Video.GLSwapBuffers();
		}

		/// <summary>
		/// Handles window drags. For example, dragging to 640x480 gives 800x600, then the size is
		/// capped at the working area and the mode is set again.
		/// </summary>
		public void OnResize(object sender, VideoResizeEventArgs args)
        {
			mScreenWidth = Math.Max(MinScreenWidth, args.Width);
			mScreenHeight = Math.Max(MinScreenHeight, args.Height);

			//set the window to this size, or less if it's greater
			mScreenWidth = Math.Min(mScreenWidth, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width);
            // The cap runs after the minimum, so a working area smaller than 800x600 still bounds
            // the window.
            mScreenHeight = Math.Min(mScreenHeight, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height);

			// Globals.P.FullScreen is treated as true whenever it is not 0.
			bool fullscreen = Globals.P.FullScreen != 0;
			bool resizeable = mReadyToResize;
			if (fullscreen)
				resizeable = false;

			// In fullscreen the window is never resizable; otherwise it is resizable only once
			// pregeneration has finished.
			Video.SetVideoMode(mScreenWidth, mScreenHeight, 32, resizeable, true, fullscreen, true);

			// The fullscreen mode may not match the requested size, so the real screen size is
			// read back.
			if(fullscreen)
            {
				mScreenWidth = Video.Screen.Width;
				mScreenHeight = Video.Screen.Height;
			}
			
			Video.WindowCaption = Game.Title;
			
			GLSurface.Mode2D = true;
			// Video resize handling runs first, then OnSetVideoMode lays out the UI for the new
			// size.
			Program.OnVideoResize();

			OnSetVideoMode();
		}
		
		/// <summary>
		/// Lays the UI out for the current size. It reads OptionsWindow, which
		/// PostPregenerationInit creates, so it can run only after that.
		/// </summary>
		public void OnSetVideoMode()
		{
			mUI.Rect = new Rectangle(0, 0, mScreenWidth, mScreenHeight);
			
			// Centres the options window; at 1280 wide with a 400-wide window, X is 440.
			Instance.OptionsWindow.X = mScreenWidth / 2 - Instance.OptionsWindow.Width / 2;
			Instance.OptionsWindow.Y = mScreenHeight / 2 - Instance.OptionsWindow.Height / 2;

			if (Instance.ColonyGame != null)
			{
				// Refreshes the info box layout with zero elapsed time so it picks up the new
				// screen size.
				Instance.ColonyGame.InfoBox.Update(0);
			}
		}

		/// <summary>
		/// Looks up the key bound to the command in KeyConfig and asks the keyboard recorder about
		/// that key.
		/// </summary>
		public bool TestKeyHeld(KeyConfig.Keys command)
		{

			return Keys.KeyHeld(KeyConfig.GetKey(command));
		}

		public bool TestKeyJustPressed(KeyConfig.Keys command)
		{

			return Keys.KeyJustPressed(KeyConfig.GetKey(command));
		}

		/// <summary>
		/// Called for the window's quit event. It marks quitting, stops the music and ends the
		/// event loop.
		/// </summary>
		private void Quit(object sender, QuitEventArgs e)
		{
			mQuit = true;
			mMusicPlayer.Kill();
			Events.QuitApplication();
		}
		
        /// <summary>
        /// One frame. Input recorders, music, backdrop fade and fader update first; the UI gets
        /// first chance at input; the current state updates and renders; then the UI, tooltip and
        /// fader are drawn in screen space and the buffers are swapped.
        /// </summary>
        private void OnTick(object sender, TickEventArgs args)
		{
            // Ticks that arrive after Quit do nothing, so no more GL work or music updates happen.
            if (mQuit) return;

            // Stored before anything else runs so code called later in the tick sees this frame's
            // arguments.
            mTickArgs = args;
			mMouse.Update();
			mKeyboard.Update();

			mMusicPlayer.Update();

            float bgFadeRate = Globals.P.BGFade;
			// Moves a fixed fraction of the remaining gap each tick, so the colour slows as it
			// nears the target.
			BackdropColour += (TargetBackdropColour - BackdropColour) * bgFadeRate;


			float seconds = args.SecondsElapsed;
			float millis = seconds * 1000;

			// Alt+Enter only flips Globals.P.FullScreen through ToggleFullScreen; no video mode is
			// set here.
			if (mReadyToResize)
			{
				if (mKeyboard.KeyHeld(Key.RightAlt) || mKeyboard.KeyHeld(Key.LeftAlt))
				{
					if (mKeyboard.KeyJustPressed(Key.Return))
					{
						ToggleFullScreen();
					}
				}
			}


			//update kinda important bro'
			mFader.Update(seconds);

			//bring up debug menus
			if (Keys.KeyHeld(Key.LeftControl) || Keys.KeyHeld(Key.RightControl))
			{				
				// Ctrl+D toggles the debug menus on and off.
				if (Keys.KeyJustPressed(Key.D))
				{
					DebugMenusEnabled = !DebugMenusEnabled;
				}
			}
			
			if (DebugMenusEnabled)
			{

				// A hidden window is shown and raised to the top of the UI; a visible one is
				// hidden.
				if (Keys.KeyJustPressed(Key.F2))
				{
					if (mVarDirNew.Hidden)
					{
						mVarDirNew.Show();
						mUI.MoveWindowToTop(mVarDirNew);
					}
					else
					{
						mVarDirNew.Hide();
					}
				}

				if (Keys.KeyJustPressed(Key.F3))
				{
					if (mGraphWindow.Hidden)
					{
						mGraphWindow.Show();
						mUI.MoveWindowToTop(mGraphWindow);
					}
					else
					{
						mGraphWindow.Hide();
					}
				}
			}

			UIInput = false;
			// When the UI handles the input, the TreeTest and Menu states skip their own input
			// handling this tick. The Game state does not check this flag.
			bool uiConsumedMouse = false;
			//update ui
			if (mUI.Update(Keys, Mouse))
			{
				UIInput = true;
				uiConsumedMouse = true;
			}

			// On OK the loop is told to quit and the rest of this frame is skipped, including the
			// swap. Cancel only removes the dialog.
			if (mReallyQuit != null)
			{
				if (mReallyQuit.Result == Dialog.DialogResult.OK)
				{
					Events.QuitApplication();
					UI.RemoveWindow(mReallyQuit);
					mReallyQuit = null;
					return;
				}
				else if (mReallyQuit.Result == Dialog.DialogResult.Cancel)
				{
					UI.RemoveWindow(mReallyQuit);
					mReallyQuit = null;
				}
			}


			// Any answer other than NotFinished closes the general dialog.
			if (mGeneralDialog != null)
			{
				if (mGeneralDialog.Result != Dialog.DialogResult.NotFinished)
				{
					UI.RemoveWindow(mGeneralDialog);
					mGeneralDialog = null;
				}
			}




			// Dispatches on the current state. Each branch does its own update and render before
			// the shared screen-space pass below.
			switch (mState)
			{
				// Updates only when the UI left input alone. Escape returns to the menu, drops the
				// test and skips its render.
				case State.TreeTest:
					if (!uiConsumedMouse)
					{
						mTreeTest.Update(seconds);

						if (Keys.KeyJustPressed(Key.Escape))
						{
							GoToMainMenu();
							mTreeTest = null;
							break;
						}
					}

					mTreeTest.Render();
					break;
                
				// Runs the generators within a time budget and draws a progress line over a
				// top-left-origin orthographic projection. The projection is pushed here and
				// popped at the end of the branch.
				case State.Pregen:
					ColorF col = Instance.BackdropColour;
					Gl.glClearColor(col.R, col.G, col.B, 1.0f);
					Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
					Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

					Gl.glViewport(0, 0, Instance.ScreenWidth, Instance.ScreenHeight);
					Gl.glMatrixMode(Gl.GL_MODELVIEW);
					Gl.glLoadIdentity();
					Gl.glMatrixMode(Gl.GL_PROJECTION);
					Gl.glPushMatrix();
					Gl.glLoadIdentity();

					// Bottom is ScreenHeight and top is 0, so y grows downward as in screen
					// pixels.
					Gl.glOrtho(0, ScreenWidth, ScreenHeight, 0, 100, -100);

					// Iterates at least once per tick, then stops when the generator completes or
					// the scaled timer reading exceeds millis, the previous frame's length in
					// milliseconds.
					PrecisionTimer t = new PrecisionTimer();
					t.Start();
					bool cont = true;
					
					Generator gen = mPregeneratedAssets[mGeneratorIndex];

					while (cont)
					{
						gen.Iterate();
						if (gen.Completed) { break; }
						t.Stop();
						double ticks = t.Duration(1); 
						double millis2 = ticks / 1000000;
	                        
						if (millis2 > millis) { break; }
					}

					// Moves on only when the generator is complete, so at most one generator
					// finishes per tick.
					if (gen.Completed) { ++mGeneratorIndex; }

					// After the last generator: sprites and windows are built, the menu is
					// created, and the state changes to Menu, so Pregen work never runs again.
					if (mGeneratorIndex >= mPregeneratedAssets.Count)
					{
						cont = false;
						PostPregenerationInit();
						mMainMenu = new MainMenu();
						GoToMainMenu();

						// Keeps the index in range for the progress text below. With 13 generators
						// it goes from 13 back to 12, so the last line reads UIButtonHighlight, 13
						// of 13.
						mGeneratorIndex = mPregeneratedAssets.Count - 1;

					}

					int percent = (int)(gen.ProportionDone * 100);
					string tex = percent + 
						"% generating asset \"" + ((TextureIndex)mGeneratorIndex).ToString() + "\", " +
						(mGeneratorIndex + 1) + " of " + mPregeneratedAssets.Count;
					int sw = Font.GetStringWidth(tex, 1.0f);
					Font.PrintString(tex, (ScreenWidth - sw) / 2, ScreenHeight / 2, Color.Black, false, 1.0f, true);

					// Queued text and vectors are drawn while this projection is still in place.
					mBatcher.Flush();

					VectorRenderer.Render();

					Gl.glPopMatrix();

					break;
				
				case State.Menu:
					// Any click on the menu restarts the idle countdown.
					if(mMouse.LButtonJustPressed || mMouse.RButtonJustPressed)
					{
						mAttractModeTimer = mAttractModeTimerDelay;
					}

					if (!uiConsumedMouse)
					{
						TitleMenuResult result = mMainMenu.Tick();

						// The countdown runs only while the menu reports nothing. Once it drops
						// below 0, the guard stops any further picks until the timer is reset.
						if (result == TitleMenuResult.Nothing && mAttractModeTimer > 0)
						{
							mAttractModeTimer -= seconds;

							if (mAttractModeTimer < 0)
							{
								// GameRandom.Next(6) returns 0 to 5, so the cast result is one of
								// the values 3 to 8.
								mMainMenuResult = (TitleMenuResult)(3 + GameRandom.Next(6));
								mAttractMode = true;
							}
						}

						// A real menu press replaces any latched result. An open quit dialog is
						// removed from the UI.
						if (result != TitleMenuResult.Nothing)
						{
							mMainMenuResult = result;
							if (mReallyQuit != null)
							{
								mUI.RemoveWindow(mReallyQuit);
							}
						}

						switch (result)
						{
							case TitleMenuResult.Quit:
								// Quit asks for confirmation instead of quitting; the dialog is
								// polled near the top of OnTick.
								mReallyQuit = new Dialog("REALLY QUIT?", true, true);
								mUI.AddWindow(mReallyQuit);
								break;

							case TitleMenuResult.ShowHelp:

								mHelpWindow.Show();
								mHelpWindow.Reset();
								break;

							case TitleMenuResult.Nothing:
								// All good, no menu pressed or UI issue
								break;
						}


						// Switches on the latched result, not this tick's, so FadeToLevel runs
						// every tick until the fade completes and the level loads.
						switch (mMainMenuResult)
						{
							// Level 1 passes playAnyway, so it starts even without a level file;
							// the other levels show a not-found dialog instead.
							case TitleMenuResult.Play:
								FadeToLevel(1, true);
								break;

							case TitleMenuResult.Play2:
								FadeToLevel(2, false);
								break;

							case TitleMenuResult.Play3:
								FadeToLevel(3, false);
								break;

							case TitleMenuResult.Play4:
								FadeToLevel(4, false);
								break;

							case TitleMenuResult.Play5:
								FadeToLevel(5, false);
								break;

							case TitleMenuResult.Play6:
								FadeToLevel(6, false);
								break;
						}
					}

					// The menu renders every tick, even while the UI has the input.
					mMainMenu.Render();

					break;
				
				case State.Game:
					// Update returns true when the game is over: the game is shut down, the menu
					// is entered, the game is dropped and the satellite loops fade out. There is
					// no render on that tick.
					if(mGame.Update(seconds))
					{
						mGame.Shutdown();
						GoToMainMenu();
						mGame = null;
						mSatelliteLoopsBank.FadeOutAll(1000);
					}
					else
					{
						mGame.Render();
					}
					break;
			}



			// Sets up a fresh screen-space projection for the UI regardless of what the state
			// branch left behind. It is pushed here and popped before the swap.
			Gl.glViewport(0, 0, Instance.ScreenWidth, Instance.ScreenHeight);
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glLoadIdentity();
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();

			Gl.glOrtho(0, ScreenWidth, ScreenHeight, 0, 100, -100);


            mUI.Draw();

			// Any mouse movement resets the timer, so a tooltip shows only once the mouse has been
			// still longer than the delay.
			mToolTipTimer += seconds;
			Vector2i m = Mouse.Movement;
			if (m.X != 0 || Mouse.Movement.Y != 0)
			{
				mToolTipTimer = 0;
			}

			// A delay of 0 or below turns tooltips off entirely.
			if (UI.Tooltip != null && UI.Tooltip != "" && mToolTipTimer > mToolTipDelay && mToolTipDelay > 0)
			{
                string tooltipText = UI.Tooltip;
				// The tooltip sits up and to the left of the cursor. If it would overflow on the
				// right, it is pushed back in: on a 1280 screen, a 108-wide tip at mouse X 1250
				// starts at 1172.
				int tooltipX = Mouse.X - 5;
				int tooltipY = Mouse.Y - 15;

				int w = Font.GetStringWidth(tooltipText, 1.0f) + 8;
				if (tooltipX + w > Instance.ScreenWidth)
				{
					tooltipX = Instance.ScreenWidth - w;
				}

				// The box is flushed before the text is printed so the text lands on top of it.
				Game.DrawBox(TextureIndex.UIWindow, 4f, new RectangleF(tooltipX, tooltipY, w, Font.LineHeight), new ColorF(1f, 1f, 1f, 1f));
				Batcher.Instance.Flush();
				Font.PrintString(tooltipText, tooltipX, tooltipY, Color.White, true, 1f);
			}

			Batcher.Instance.Flush();
            Batcher.Instance.Flush();

			// The fader is drawn after everything else, so a fade covers the UI as well.
			mFader.Render();

			Gl.glPopMatrix();
			Video.GLSwapBuffers();
		}

		/// <summary>
		/// Runs in two phases across ticks. The first call starts a one-second fade-out and sets
		/// mFadeWait. Later calls wait for the fader, then load; if loading leaves the state
		/// outside Game, the menu choice is cleared and the screen fades back in.
		/// </summary>
		private void FadeToLevel(int level, bool playAnyway)
		{

			if (!mFadeWait)
			{
				if (!mAttractMode)
				{
					// Holding Ctrl when the fade starts launches the level in attract mode.
					mAttractMode = Keys.KeyHeld(Key.LeftControl);
				}
				mFader.FadeOut(1f);
				mFadeWait = true;
				return;
			}

			if (mFader.Ready)
			{
				LoadAndPlayLevel("Resources/level" + level + ".level", playAnyway);
				// A failed or skipped load leaves the state unchanged. Without this reset the
				// latched result would retry the load every tick.
				if (mState != State.Game)
				{
					mMainMenuResult = TitleMenuResult.Nothing;
					mAttractMode = false;
					mFadeWait = false;
					mFader.FadeIn(2f);
				}
			}
		}

		/// <summary>
		/// Flips Globals.P.FullScreen between 0 and 1; any other nonzero value becomes 0.
		/// </summary>
		private void ToggleFullScreen()
		{
			if(Globals.P.FullScreen == 0)
			{
                Globals.P.FullScreen = 1;
			}
			else
			{
                Globals.P.FullScreen = 0;
			}
		}

		/// <summary>
		/// Going fullscreen stores the windowed size and takes the last entry of Video.ListModes. A
		/// mode whose aspect is exactly 4:3 is passed over and the current size is kept. Leaving
		/// fullscreen restores the stored size, and the window is resizable only once pregeneration
		/// has finished.
		/// </summary>
		public void SetFullScreen(bool fullscreen)
		{

			bool resizable = false;
            if (fullscreen)
			{
				mStoredWindowScreenWidth = mScreenWidth;
				mStoredWindowScreenHeight = mScreenHeight;

				System.Drawing.Size[] wut = Video.ListModes();
				int last = wut.Length - 1;
				// For example, 1920x1080 gives about 1.78 and is used; 1024x768 equals 4f/3f in
				// float, so the window size stays.
				float aspect = (float)wut[last].Width / (float)wut[last].Height;
				if (aspect != (4f / 3f))
				{
					mScreenWidth = wut[last].Width;
					mScreenHeight = wut[last].Height;
				}
			}
			else
			{
				resizable = mReadyToResize;
				mScreenWidth = mStoredWindowScreenWidth;
				mScreenHeight = mStoredWindowScreenHeight;
			}


			// The mode is set from the chosen size, then the real fullscreen size is read back and
			// the UI is laid out again.
			Video.SetVideoMode(mScreenWidth, mScreenHeight, 32, resizable, true, fullscreen, true);

			if (fullscreen)
			{
				mScreenWidth = Video.Screen.Width;
				mScreenHeight = Video.Screen.Height;
			}

			Video.WindowCaption = Game.Title;
			GLSurface.Mode2D = true;
			Program.OnVideoResize();
			OnSetVideoMode();
		}

		/// <summary>
		/// Hides the options window and loads the level file into Vada if it exists. It builds the
		/// ColonyGame when the file loaded or playanyway is set, even if the file is missing. Any
		/// exception leaves mGame null, shows the error message in a dialog and keeps the current
		/// state.
		/// </summary>
		private void LoadAndPlayLevel(string filename, bool playanyway)
		{
			try
			{
				mOptionsWindow.Hide();

                // Starts as playanyway, so the condition below is true when the file exists or
                // playanyway is set.
                bool loadOrPlay = playanyway;
				if (System.IO.File.Exists(filename))
				{
					Vada.Load(filename);
					loadOrPlay = true;
				}
				else
				{
					if (mGeneralDialog != null)
					{
						mUI.RemoveWindow(mGeneralDialog);
					}
					// With playanyway set, a missing file raises no dialog and the game is still
					// built from that filename.
					if (!playanyway)
					{
						mGeneralDialog = new Dialog("Level file " + filename + " not found.", true, false);
						mUI.AddWindow(mGeneralDialog);
					}
				}

				// Override the level if not found and play anyway is true
				if (loadOrPlay || playanyway)
				{
					// The state changes to Game only after the ColonyGame constructor returns, so
					// a throw keeps the menu state.
					mGame = new ColonyGame(filename, mAttractMode);
					mMainMenu.Shutdown();
					mState = State.Game;
				}

			}
			catch (Exception e)
			{
				mGame = null;
				if (mGeneralDialog != null)
				{
					mUI.RemoveWindow(mGeneralDialog);
				}
				
				// Replaces any earlier general dialog, so only one is shown at a time.
				mGeneralDialog = new Dialog("Unable to load level " + filename + " due to the following error:\n" + e.Message, true, false);

				mUI.AddWindow(mGeneralDialog);
			}
		}

		/// <summary>
		/// Returns to the menu with attract mode off, the fade flag cleared, the idle countdown and
		/// latched result reset, and a two-second fade-in. mMainMenu must already exist.
		/// </summary>
		private void GoToMainMenu()
		{
			mAttractMode = false;
			mFader.FadeIn(2f);
			mFadeWait = false;

			mAttractModeTimer = mAttractModeTimerDelay;
			mMainMenuResult = TitleMenuResult.Nothing;
            mState = State.Menu;

			// Init is called on each return to the menu; LoadAndPlayLevel shuts the menu down when
			// a game starts.
			mMainMenu.Init();
		}

		/// <summary>
		/// Writes MaskBlitter's queued triangles into the stencil buffer only, then draws the noise
		/// texture over the whole screen where the stencil equals 1, so the noise shows only inside
		/// those triangles.
		/// </summary>
		public void DrawAsteroidRock()
		{
			// Colour writes are off while the mask is drawn, so only the stencil changes.
			Gl.glColorMask(false, false, false, false);
			Gl.glDisable(Gl.GL_DEPTH_TEST);
			Gl.glEnable(Gl.GL_STENCIL_TEST);

			Gl.glClearColor(0f, 0f, 0f, 1.0f);
			// Only the stencil buffer is cleared; the colour and depth already on screen are kept.
			Gl.glClear(Gl.GL_STENCIL_BUFFER_BIT);

			// Every fragment passes the test and writes reference 1 into the stencil; the depth
			// test is off, so the REPLACE case always applies.
			Gl.glStencilFunc(Gl.GL_ALWAYS, 1, 1);
			Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_REPLACE);

			MaskBlitter.Flush();

			// From here, fragments draw only where the mask wrote 1, and the stencil itself is
			// left unchanged.
			Gl.glStencilFunc(Gl.GL_EQUAL, 1, 1);
			Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_KEEP);

			Gl.glColorMask(true, true, true, true);

			// The screen-space orthographic projection is applied inside a push and pop, so the
			// caller's current matrix comes back afterwards.
			Gl.glPushMatrix();

			Gl.glLoadIdentity();
			Gl.glOrtho(0, ScreenWidth, ScreenHeight, 0, 100, -100);
			
			GLSprite s;
			s = GetSprite(TextureIndex.Noise);
			if (s != null)
			{
				// Full-screen noise at alpha 64 out of 255 gives a faint texture inside the mask.
				s.Draw(new Rectangle(0, 0, mScreenWidth, mScreenHeight), 
					new Rectangle(0, 0, mScreenWidth, mScreenHeight), 
					Color.FromArgb(64, 255, 255, 255), false, false, 0);
			}

			Gl.glPopMatrix();

			// Stencil testing is turned off, but the depth test stays disabled after this call.
			Gl.glDisable(Gl.GL_STENCIL_TEST);
		}
		
		/// <summary>
		/// Runs once, the tick the last generator finishes. It turns every surface into a sprite
		/// and batcher entry, builds the mask blitter and UI skins, creates the hidden debug,
		/// options, graph and help windows, then applies the saved fullscreen setting.
		/// </summary>
		private void PostPregenerationInit()
		{
            ColonyGame.RandomiseTeamColours();

            // Covers every TextureIndex entry, including Pixel, which Go filled directly.
            for (int i = 0; i < (int)TextureIndex.NumTextures; i++)
			{
				TextureResource t = mTextures[i];
				BuildSprite(t.Surface, t.Name, ref t.Handle, ref t.Sprite);
                Blitter b = Batcher.Instance.Blitter(t.Handle);
                b.GlPerspectiveCorrection = Gl.GL_NICEST;
			}

			MaskBlitter = new TriBlitter(0, 4096, true, true);
			MaskBlitter.GlMinFilter = Gl.GL_LINEAR;
			MaskBlitter.GlMagFilter = Gl.GL_LINEAR;

            // The UI skins are cut from the generated rounded-rectangle surfaces with an 8-pixel
            // border.
            mUI.SetBaseWindowImage(new GraphicBox(GetSurface(TextureIndex.UIWindow), 8));
            mUI.SetBaseResizeableWindowImage(new GraphicBox(GetSurface(TextureIndex.UIWindow), 8));
            mUI.SetBaseButtonImage(new GraphicBox(GetSurface(TextureIndex.UIButton), 8));
            mUI.SetBaseButtonPressedImage(new GraphicBox(GetSurface(TextureIndex.UIButtonPressed), 8));
            mUI.SetBaseButtonHighlightImage(new GraphicBox(GetSurface(TextureIndex.UIButtonHighlight), 8));

            // Debug and utility windows are added hidden; F2, F3, the menu and other code show
            // them later.
            NewVarDirWindow vadaWindow = new NewVarDirWindow(mUI, null, new Rectangle(28, 28, 600, 400));
			vadaWindow.Name = "VAR DIR NEW";
			mUI.AddWindow(vadaWindow);
			mVarDirNew = vadaWindow;
			mVarDirNew.Hide();

			mOptionsWindow = new OptionsWindow(mUI);
			mOptionsWindow.Hide();
			mUI.AddWindow(mOptionsWindow);

			mGraphWindow = new GraphWindow(mUI, null, new Rectangle(0, 0, 917, 516));
			mGraphWindow.Hide();
			mUI.AddWindow(mGraphWindow);

			mHelpWindow = new HelpModeWindow();
			mHelpWindow.Hide();
			mUI.AddWindow(mHelpWindow);

			// Enables resizing and Alt+Enter from now on.
			mReadyToResize = true;

            // Must come last: SetFullScreen ends in OnSetVideoMode, which needs mOptionsWindow.
            SetFullScreen(Globals.P.FullScreen != 0);
        }

		/// <summary>
		/// Returns null for an entry whose sprite has not been built yet.
		/// </summary>
		public static GLSprite GetSprite(TextureIndex id)
		{
			TextureResource t = mTextures[(int)id];
			return t.Sprite;
		}

		public static Surface GetSurface(TextureIndex id)
		{
			TextureResource t = mTextures[(int)id];
			return t.Surface;
		}

		public static TextureResource GetTextureResource(TextureIndex id)
		{
			return mTextures[(int)id];
		}

        /// <summary>
        /// Registers the surface with the texture loader under the CRC32 of its name. That crc is
        /// the id every draw helper passes to the batcher. A null surface leaves the handle and
        /// sprite unchanged.
        /// </summary>
        private static void BuildSprite(Surface s, string name, ref TextureHandle h, ref GLSprite sprite)
        {
            if (s == null) { return; }
            h = new TextureHandle();
            h.filename = name;
            h.crc = CRC.GetCrc32(h.filename);
            TextureLoader.Instance.Add(h, s);
            sprite = new GLSprite(s);
            sprite.Refresh();
            // Both the plain and alpha blitters for this id get linear filtering and no depth or
            // alpha testing, the same settings the font pages get in Go.
            Batcher.Instance.Blitter(h.crc).GlMagFilter = Gl.GL_LINEAR;
            Batcher.Instance.Blitter(h.crc).GlMinFilter = Gl.GL_LINEAR;
            Batcher.Instance.Blitter(h.crc).GlDepthTest = false;
            Batcher.Instance.Blitter(h.crc).GlAlphaTest = false;
            Batcher.Instance.Blitter(h.crc).GlWriteToDepthBuffer = false;

            Batcher.Instance.AlphaBlitter(h.crc).GlMagFilter = Gl.GL_LINEAR;
            Batcher.Instance.AlphaBlitter(h.crc).GlMinFilter = Gl.GL_LINEAR;
            Batcher.Instance.AlphaBlitter(h.crc).GlDepthTest = false;
            Batcher.Instance.AlphaBlitter(h.crc).GlAlphaTest = false;
        }

		/// <summary>
		/// Queues an axis-aligned square of half-side size*scale centred on position, tinted by
		/// col; size 50, scale 1 at (100,100) covers 50 to 150 on both axes.
		/// </summary>
		public static void DrawSprite(TextureIndex index, Vector3f position, float size, float scale, ColorF col)
		{
			mDrawCols[0].A = mDrawCols[1].A = col.A;
            mDrawCols[0].R = mDrawCols[1].R = col.R;
            mDrawCols[0].G = mDrawCols[1].G = col.G;
            mDrawCols[0].B = mDrawCols[1].B = col.B;

			mDrawCols[2].A = mDrawCols[3].A = col.A;
            mDrawCols[2].R = mDrawCols[3].R = col.R;
            mDrawCols[2].G = mDrawCols[3].G = col.G;
            mDrawCols[2].B = mDrawCols[3].B = col.B;

			TextureResource tr = mTextures[(int)index];
			// UVs are in texel units from 0 to the surface width; V also uses the width, so the
			// texture is treated as square.
			float width = tr.Surface.Width;
			long id = tr.Handle.crc;

			float singleSize = size * scale;

			float left = position.X - singleSize;
			float right = position.X + singleSize;
			float top = position.Y - singleSize;
			float bottom = position.Y + singleSize;

			mDrawPoints[0].X = left;
			mDrawPoints[0].Y = top;

			mDrawPoints[1].X = right;
			mDrawPoints[1].Y = top;

			mDrawPoints[2].X = right;
			mDrawPoints[2].Y = bottom;

			mDrawPoints[3].X = left;
			mDrawPoints[3].Y = bottom;

			mDrawUVs[0].X = 0;
			mDrawUVs[0].Y = 0;

			mDrawUVs[1].X = width;
			mDrawUVs[1].Y = 0;

			mDrawUVs[2].X = width;
			mDrawUVs[2].Y = width;

			mDrawUVs[3].X = 0;
			mDrawUVs[3].Y = width;

			// The batcher receives the texture id and the four scratch corners.
			mBatcher.Draw(id, mDrawPoints, mDrawUVs, mDrawCols);
		}

		/// <summary>
		/// One-colour overload; it draws through the two-colour version.
		/// </summary>
		public static void DrawLine(Vector3f start, Vector3f end, ColorF col, float scale)
        {
            DrawLine(start, end, col, col, scale);
        }

        /// <summary>
        /// Queues a soft-edged line as one quad. U runs across the line over the Pixel texture's
        /// width, so its transparent end texels fall on the edges. The start corners take colstart
        /// and the end corners take colend.
        /// </summary>
        public static void DrawLine(Vector3f start, Vector3f end, ColorF colstart, ColorF colend, float scale)
        {
            mDrawCols[0] = mDrawCols[3] = colstart;
            mDrawCols[2] = mDrawCols[1] = colend;

            float segment = 0;

			TextureResource tr = mTextures[(int)TextureIndex.Pixel];
			Vector3f d = end - start;
			float width = tr.Surface.Width;
			long id = tr.Handle.crc;

			// Pixel is 3 wide, so the half-thickness is 1.5*scale; scale 2 gives 3 units each
			// side, 6 in all.
			float halfWidth = width / 2;
			Vector3f n = d;
			// Lines shorter than 0.001 are skipped, because a zero direction cannot be normalised.
			if (n.Length < .001f) { return; }
			n.Normalize();
			n *= halfWidth * scale;

			width += segment;

			// The two perpendiculars to the line direction; d1 sets the side of corners 0 and 1,
			// and n1 the side of corners 2 and 3.
			Vector3f n1 = new Vector3f(n.Y, -n.X, 0);
			Vector3f d1 = new Vector3f(-n.Y, n.X, 0);

			mDrawPoints[0] = d1;
			mDrawPoints[0] += start;

			mDrawPoints[1] = d1;
			mDrawPoints[1] += end;

			mDrawPoints[2] = n1;
			mDrawPoints[2] += end;

			mDrawPoints[3] = n1;
			mDrawPoints[3] += start;

			// U is the width on the d1 side and 0 on the n1 side; V runs from 0 at the start to
			// the width at the end.
			mDrawUVs[0].X = width;
			mDrawUVs[0].Y = segment;

			mDrawUVs[1].X = width;
			mDrawUVs[1].Y = width;

			mDrawUVs[2].X = segment;
			mDrawUVs[2].Y = width;

			mDrawUVs[3].X = segment;
			mDrawUVs[3].Y = segment;

            mBatcher.Draw(id, mDrawPoints, mDrawUVs, mDrawCols);
		}

		/// <summary>
		/// Like DrawLine, but the thickness changes along the line: the start corners are scaled by
		/// scalestart and the end corners by scaleend.
		/// </summary>
		public static void DrawLine(Vector3f start, Vector3f end, ColorF colstart, ColorF colend, float scalestart, float scaleend)
		{
			mDrawCols[0] = mDrawCols[3] = colstart;
			mDrawCols[2] = mDrawCols[1] = colend;

			float segment = 0;

			TextureResource tr = mTextures[(int)TextureIndex.Pixel];
			Vector3f d = end - start;
			float width = tr.Surface.Width;
			long id = tr.Handle.crc;

			float halfWidth = width / 2;
			Vector3f n = d;
			if(n.Length < .001f) { return; }
			n.Normalize();
			n *= halfWidth;

			width += segment;

			Vector3f n1 = new Vector3f(n.Y, -n.X, 0);
			Vector3f d1 = new Vector3f(-n.Y, n.X, 0);

			mDrawPoints[0] = d1 * scalestart;
			mDrawPoints[0] += start;

			mDrawPoints[1] = d1 * scaleend;
			mDrawPoints[1] += end;
			// The end corners carry scaleend/scalestart in Z, for example 3 for scales 1 and 3;
			// the start corners keep start's Z.
			mDrawPoints[1].Z = scaleend / scalestart;

			mDrawPoints[2] = n1 * scaleend;
			mDrawPoints[2] += end;
			mDrawPoints[2].Z = scaleend / scalestart;

			mDrawPoints[3] = n1 * scalestart;
			mDrawPoints[3] += start;

			mDrawUVs[0].X = width;
			mDrawUVs[0].Y = segment;

			mDrawUVs[1].X = width;
			mDrawUVs[1].Y = width;

			mDrawUVs[2].X = segment;
			mDrawUVs[2].Y = width;

			mDrawUVs[3].X = segment;
			mDrawUVs[3].Y = segment;

			mBatcher.Draw(id, mDrawPoints, mDrawUVs, mDrawCols);
		}

		/// <summary>
		/// Stretches a whole texture along start to end. Thickness is the texture width times
		/// scalestart at the start and scaleend at the end; a 64-wide Spot at scale 1 reaches 32
		/// units each side.
		/// </summary>
		public static void DrawSprite(TextureIndex tex, Vector3f start, Vector3f end, ColorF colstart, ColorF colend, float scalestart, float scaleend)
		{
			mDrawCols[0] = mDrawCols[3] = colstart;
			mDrawCols[2] = mDrawCols[1] = colend;

			TextureResource tr = mTextures[(int)tex];
			Vector3f d = end - start;
			float width = tr.Surface.Width;
			long id = tr.Handle.crc;

			float halfWidth = width / 2;
			Vector3f n = d;
			if (n.Length < .001f) { return; }
			n.Normalize();
			// Unlike the line helpers, the half-width here is not multiplied by a separate scale;
			// only scalestart and scaleend size the ends.
			n *= halfWidth;

			Vector3f n1 = new Vector3f(n.Y, -n.X, 0);
			Vector3f d1 = new Vector3f(-n.Y, n.X, 0);

			mDrawPoints[0] = d1 * scalestart;
			mDrawPoints[0] += start;

			mDrawPoints[1] = d1 * scaleend;
			mDrawPoints[1] += end;

			mDrawPoints[2] = n1 * scaleend;
			mDrawPoints[2] += end;

			mDrawPoints[3] = n1 * scalestart;
			mDrawPoints[3] += start;

			// U runs along the line and V across it, the reverse of DrawLine's mapping.
			mDrawUVs[0].X = 0;
			mDrawUVs[0].Y = 0;

			mDrawUVs[1].X = width;
			mDrawUVs[1].Y = 0;

			mDrawUVs[2].X = width;
			mDrawUVs[2].Y = width;

			mDrawUVs[3].X = 0;
			mDrawUVs[3].Y = width;

			mBatcher.Draw(id, mDrawPoints, mDrawUVs, mDrawCols);
		}

		/// <summary>
		/// Draws a Spot-textured line through EnergyMaskBlitter. Corners 0 and 1 take colstart and
		/// corners 2 and 3 take colend, so the colour changes across the width, not along the
		/// length.
		/// </summary>
		public static void DrawEnergyLine(Vector3f start, Vector3f end, ColorF colstart, ColorF colend, float scale)
        {
			mDrawCols[0] = mDrawCols[1] = colstart;
			mDrawCols[2] = mDrawCols[3] = colend;

			float segment = 0;

			TextureResource tr = mTextures[(int)TextureIndex.Spot];
			Vector3f d = end - start;
			float width = tr.Surface.Width;
			long id = tr.Handle.crc;

			float halfWidth = width / 2;
			Vector3f n = d;
			if (n.Length < .001f) { return; }
			n.Normalize();
			// Spot is 64 wide, so the half-thickness is 32*scale.
			n *= halfWidth * scale;

			width += segment;

			Vector3f n1 = n * -1;
			Vector3f n2 = new Vector3f(n.Y, -n.X, 0);
			Vector3f n3 = new Vector3f(-n.Y, n.X, 0);

			mDrawPoints[0] = n3;
			mDrawPoints[0] += start;

			mDrawPoints[1] = n3;
			mDrawPoints[1] += end;

			mDrawPoints[2] = n2;
			mDrawPoints[2] += end;

			mDrawPoints[3] = n2;
			mDrawPoints[3] += start;

			mDrawUVs[0].X = width;
			mDrawUVs[0].Y = segment;

			mDrawUVs[1].X = width;
			mDrawUVs[1].Y = width;

			mDrawUVs[2].X = segment;
			mDrawUVs[2].Y = width;

			mDrawUVs[3].X = segment;
			mDrawUVs[3].Y = segment;

			// This blitter takes no texture id; only the points, UVs and colours are passed.
			EnergyMaskBlitter.Draw(mDrawPoints, mDrawUVs, mDrawCols);
        }

		/// <summary>
		/// Nine-slice box. The four corners use the texture's quarters, the four edges and the
		/// middle stretch the centre texel row or column, and the border pieces are border units
		/// thick outside the box.
		/// </summary>
		public static void DrawBox(TextureIndex index, float border, RectangleF box, ColorF colour)
        {
            mDrawCols[0] = colour;
            mDrawCols[1] = colour;
            mDrawCols[2] = colour;
            mDrawCols[3] = colour;

            TextureResource textureResource = GetTextureResource(index);
            long textureID = textureResource.Handle.crc;
            // For the 32-wide UIWindow, middle is 16, so each corner piece squeezes 16 texels into
            // border units; the tooltip's border of 4 gives a 4x4 corner.
            float width = textureResource.Surface.Width;
            float middle = width / 2;
            //top left outside corner
            mDrawPoints[0].X = box.Left; mDrawPoints[0].Y = box.Top; mDrawPoints[0].X -= border; mDrawPoints[0].Y -= border;
            // Top-left corner, from (Left-border, Top-border) to (Left, Top), sampling U and V
            // from 0 to middle.
            mDrawPoints[1].X = box.Left; mDrawPoints[1].Y = box.Top; mDrawPoints[1].Y -= border;
            mDrawPoints[2].X = box.Left; mDrawPoints[2].Y = box.Top;
            mDrawPoints[3].X = box.Left; mDrawPoints[3].Y = box.Top; mDrawPoints[3].X -= border;

            mDrawUVs[0].X = 0; mDrawUVs[0].Y = 0;
            mDrawUVs[1].X = middle; mDrawUVs[1].Y = 0;
            mDrawUVs[2].X = middle; mDrawUVs[2].Y = middle;
            mDrawUVs[3].X = 0; mDrawUVs[3].Y = middle;
            mBatcher.Draw(textureID, mDrawPoints, mDrawUVs, mDrawCols);
            
            //top outside edge
            mDrawPoints[0].X = box.Left;  mDrawPoints[0].Y = box.Top; mDrawPoints[0].Y -= border;
            // Every top-edge U is middle, so one texel column is stretched across the whole box
            // width.
            mDrawPoints[1].X = box.Right; mDrawPoints[1].Y = box.Top; mDrawPoints[1].Y -= border;
            mDrawPoints[2].X = box.Right; mDrawPoints[2].Y = box.Top;
            mDrawPoints[3].X = box.Left;  mDrawPoints[3].Y = box.Top;

            mDrawUVs[0].X = middle; mDrawUVs[0].Y = 0;
            mDrawUVs[1].X = middle; mDrawUVs[1].Y = 0;
            mDrawUVs[2].X = middle; mDrawUVs[2].Y = middle;
            mDrawUVs[3].X = middle; mDrawUVs[3].Y = middle;
            mBatcher.Draw(textureID, mDrawPoints, mDrawUVs, mDrawCols);

            //top right outside corner
            mDrawPoints[0].X = box.Right; mDrawPoints[0].Y = box.Top; mDrawPoints[0].Y -= border;
            // Top-right corner, sampling U from middle to width.
            mDrawPoints[1].X = box.Right; mDrawPoints[1].Y = box.Top; mDrawPoints[1].Y -= border; mDrawPoints[1].X += border;
            mDrawPoints[2].X = box.Right; mDrawPoints[2].Y = box.Top;                             mDrawPoints[2].X += border;
            mDrawPoints[3].X = box.Right; mDrawPoints[3].Y = box.Top;
            mDrawUVs[0].X = middle; mDrawUVs[0].Y = 0;
            mDrawUVs[1].X = width;  mDrawUVs[1].Y = 0;
            mDrawUVs[2].X = width;  mDrawUVs[2].Y = middle;
            mDrawUVs[3].X = middle; mDrawUVs[3].Y = middle;
            mBatcher.Draw(textureID, mDrawPoints, mDrawUVs, mDrawCols);

            //left outside edge
            mDrawPoints[0].X = box.Left;   mDrawPoints[0].Y = box.Top;    mDrawPoints[0].X -= border;
            mDrawPoints[1].X = box.Left;   mDrawPoints[1].Y = box.Top;
            mDrawPoints[2].X = box.Left;   mDrawPoints[2].Y = box.Bottom;
            mDrawPoints[3].X = box.Left;   mDrawPoints[3].Y = box.Bottom; mDrawPoints[3].X -= border;
            // Left edge: U from 0 to middle, V fixed at middle, so one texel row is stretched down
            // the box height.
            mDrawUVs[0].X = 0;      mDrawUVs[0].Y = middle;
            mDrawUVs[1].X = middle; mDrawUVs[1].Y = middle;
            mDrawUVs[2].X = middle; mDrawUVs[2].Y = middle;
            mDrawUVs[3].X = 0;      mDrawUVs[3].Y = middle;
            mBatcher.Draw(textureID, mDrawPoints, mDrawUVs, mDrawCols);

            //middle
            mDrawPoints[0].X = box.Left;  mDrawPoints[0].Y = box.Top;
            // The middle samples the single centre texel and fills the whole box with it.
            mDrawPoints[1].X = box.Right; mDrawPoints[1].Y = box.Top;
            mDrawPoints[2].X = box.Right; mDrawPoints[2].Y = box.Bottom;
            mDrawPoints[3].X = box.Left;  mDrawPoints[3].Y = box.Bottom;
            mDrawUVs[0].X = middle; mDrawUVs[0].Y = middle;
            mDrawUVs[1].X = middle; mDrawUVs[1].Y = middle;
            mDrawUVs[2].X = middle; mDrawUVs[2].Y = middle;
            mDrawUVs[3].X = middle; mDrawUVs[3].Y = middle;
            mBatcher.Draw(textureID, mDrawPoints, mDrawUVs, mDrawCols);

            //right outside edge
            mDrawPoints[0].X = box.Right; mDrawPoints[0].Y = box.Top;
            mDrawPoints[1].X = box.Right; mDrawPoints[1].Y = box.Top;    mDrawPoints[1].X += border;
            mDrawPoints[2].X = box.Right; mDrawPoints[2].Y = box.Bottom; mDrawPoints[2].X += border;
            mDrawPoints[3].X = box.Right; mDrawPoints[3].Y = box.Bottom;
            mDrawUVs[0].X = middle; mDrawUVs[0].Y = middle;
            // Right edge: U from middle to width with V fixed at middle.
            mDrawUVs[1].X = width;  mDrawUVs[1].Y = middle;
            mDrawUVs[2].X = width;  mDrawUVs[2].Y = middle;
            mDrawUVs[3].X = middle; mDrawUVs[3].Y = middle;
            mBatcher.Draw(textureID, mDrawPoints, mDrawUVs, mDrawCols);

            //bottom left outside corner
            mDrawPoints[0].X = box.Left; mDrawPoints[0].Y = box.Bottom; mDrawPoints[0].X -= border;                                 
            mDrawPoints[1].X = box.Left; mDrawPoints[1].Y = box.Bottom;
            mDrawPoints[2].X = box.Left; mDrawPoints[2].Y = box.Bottom;  mDrawPoints[2].Y += border;
            mDrawPoints[3].X = box.Left; mDrawPoints[3].Y = box.Bottom;  mDrawPoints[3].X -= border; mDrawPoints[3].Y += border;
            mDrawUVs[0].X = 0;      mDrawUVs[0].Y = middle;
            mDrawUVs[1].X = middle; mDrawUVs[1].Y = middle;
            // Bottom-left corner: V from middle to width, U from 0 to middle.
            mDrawUVs[2].X = middle; mDrawUVs[2].Y = width;
            mDrawUVs[3].X = 0;      mDrawUVs[3].Y = width;
            mBatcher.Draw(textureID, mDrawPoints, mDrawUVs, mDrawCols);

            //bottom outside edge
            mDrawPoints[0].X = box.Left;  mDrawPoints[0].Y = box.Bottom;
            // Bottom edge: U fixed at middle, V from middle to width.
            mDrawPoints[1].X = box.Right; mDrawPoints[1].Y = box.Bottom;
            mDrawPoints[2].X = box.Right; mDrawPoints[2].Y = box.Bottom; mDrawPoints[2].Y += border;
            mDrawPoints[3].X = box.Left;  mDrawPoints[3].Y = box.Bottom; mDrawPoints[3].Y += border;
            mDrawUVs[0].X = middle; mDrawUVs[0].Y = middle;
            mDrawUVs[1].X = middle; mDrawUVs[1].Y = middle;
            mDrawUVs[2].X = middle; mDrawUVs[2].Y = width;
            mDrawUVs[3].X = middle; mDrawUVs[3].Y = width;

            mBatcher.Draw(textureID, mDrawPoints, mDrawUVs, mDrawCols);

            //bottom right outside corner
            mDrawPoints[0].X = box.Right; mDrawPoints[0].Y = box.Bottom;
            mDrawPoints[1].X = box.Right; mDrawPoints[1].Y = box.Bottom; mDrawPoints[1].X += border;
            mDrawPoints[2].X = box.Right; mDrawPoints[2].Y = box.Bottom; mDrawPoints[2].X += border; mDrawPoints[2].Y += border;
            mDrawPoints[3].X = box.Right; mDrawPoints[3].Y = box.Bottom; mDrawPoints[3].Y += border;
            mDrawUVs[0].X = middle; mDrawUVs[0].Y = middle;
            mDrawUVs[1].X = width;  mDrawUVs[1].Y = middle;
            // Bottom-right corner, sampling the lower-right quarter of the texture.
            mDrawUVs[2].X = width;  mDrawUVs[2].Y = width;
            mDrawUVs[3].X = middle; mDrawUVs[3].Y = width;
            mBatcher.Draw(textureID, mDrawPoints, mDrawUVs, mDrawCols);
        }

        /// <summary>
        /// Two sprites at the same centre: a CircleFill base with a fixed half-size of 50, then a
        /// Spot glow with half-size size*2.
        /// </summary>
        public static void DrawCore(Vector3f position, float size, ColorF col)
		{
            // Both sprites use alpha 0.65 whatever alpha the caller passed.
            col.A = 0.65f;
            DrawSprite(TextureIndex.CircleFill, position, 50, 1.0f, col); //base
            DrawSprite(TextureIndex.Spot, position, size * 2, 1.0f, col); //glow
		}

		/// <summary>
		/// Draws a capped line as three quads sharing corners. The start cap extends behind start
		/// and samples the left half of the texture, the body stretches the centre texel column
		/// from start to end, and the end cap extends past end and samples the right half. The caps
		/// are drawn at half the given alpha and the body at full alpha.
		/// </summary>
		public static void DrawTexturedLine2(TextureIndex tex, Vector3f start, Vector3f end, float scale, ColorF col)
        {
			TextureResource tr = GetTextureResource(tex);
			float originalOpacity = col.A;
			Vector3f d = end - start;
			float width = tr.Surface.Width;
			long id = tr.Handle.crc;

			float halfWidth = width / 2;
			Vector3f n = d;
			if (n.Length < .001f) { return; }
			n.Normalize();
			// Cap length and half-thickness are both halfWidth*scale; a 64-wide texture at scale
			// 0.5 gives 16.
			n *= halfWidth * scale;
			float segment = 0;
			width += segment;
			halfWidth += segment;

			Vector3f n1 = n * -1;
			Vector3f n2 = new Vector3f(n.Y, -n.X, 0);
			Vector3f n3 = new Vector3f(-n.Y, n.X, 0);

			// Start cap: corners 0 and 3 lie one cap length behind start, and corners 1 and 2 lie
			// at start on either side.
			mDrawPoints[0] = n1;
			mDrawPoints[0] += n3;
			mDrawPoints[0] += start;

			mDrawPoints[1] = n3;
			mDrawPoints[1] += start;

			mDrawPoints[2] = n2;
			mDrawPoints[2] += start;

			mDrawPoints[3] = n1;
			mDrawPoints[3] += n2;
			mDrawPoints[3] += start;

			mDrawUVs[0].X = segment;
			mDrawUVs[0].Y = segment;

			mDrawUVs[1].X = halfWidth;
			mDrawUVs[1].Y = segment;

			mDrawUVs[2].X = halfWidth;
			mDrawUVs[2].Y = width;

			mDrawUVs[3].X = segment;
			mDrawUVs[3].Y = width;
			// Caps use half of the caller's alpha.
			col.A = originalOpacity / 2f;
			mDrawCols[0].A = mDrawCols[1].A = col.A;
			mDrawCols[0].R = mDrawCols[1].R = col.R;
			mDrawCols[0].G = mDrawCols[1].G = col.G;
			mDrawCols[0].B = mDrawCols[1].B = col.B;

			mDrawCols[2].A = mDrawCols[3].A = col.A;
			mDrawCols[2].R = mDrawCols[3].R = col.R;
			mDrawCols[2].G = mDrawCols[3].G = col.G;
			mDrawCols[2].B = mDrawCols[3].B = col.B;

			mBatcher.Draw(id, mDrawPoints, mDrawUVs, mDrawCols);

			//side 2
			mDrawPoints[0] = mDrawPoints[1] + d;
			// Corners 1 and 2 are kept at start; moving 0 and 3 by d puts them at end, giving the
			// body quad. Its UVs repeat the centre column.
			mDrawPoints[3] = mDrawPoints[2] + d;
			mDrawUVs[0] = mDrawUVs[1];
			mDrawUVs[3] = mDrawUVs[2];
			// The body is drawn at the caller's full alpha.
			col.A = originalOpacity;
			mDrawCols[0].A = mDrawCols[1].A = col.A;
			mDrawCols[0].R = mDrawCols[1].R = col.R;
			mDrawCols[0].G = mDrawCols[1].G = col.G;
			mDrawCols[0].B = mDrawCols[1].B = col.B;

			mDrawCols[2].A = mDrawCols[3].A = col.A;
			mDrawCols[2].R = mDrawCols[3].R = col.R;
			mDrawCols[2].G = mDrawCols[3].G = col.G;
			mDrawCols[2].B = mDrawCols[3].B = col.B;

			mBatcher.Draw(id, mDrawPoints, mDrawUVs, mDrawCols);
			
			//centre
			mDrawPoints[1] = n;
			// Corners 0 and 3 are kept at end; 1 and 2 move one cap length past end, and U from
			// middle to width samples the right half.
			mDrawPoints[1] += n3;
			mDrawPoints[1] += end;

			mDrawPoints[2] = n;
			mDrawPoints[2] += n2;
			mDrawPoints[2] += end;

			mDrawUVs[1].X = width;
			mDrawUVs[1].Y = 0.5f;

			mDrawUVs[2].X = width;
			mDrawUVs[2].Y = width;
			// The end cap returns to half alpha.
			col.A = originalOpacity / 2f;
			mDrawCols[0].A = mDrawCols[1].A = col.A;
			mDrawCols[0].R = mDrawCols[1].R = col.R;
			mDrawCols[0].G = mDrawCols[1].G = col.G;
			mDrawCols[0].B = mDrawCols[1].B = col.B;

			mDrawCols[2].A = mDrawCols[3].A = col.A;
			mDrawCols[2].R = mDrawCols[3].R = col.R;
			mDrawCols[2].G = mDrawCols[3].G = col.G;
			mDrawCols[2].B = mDrawCols[3].B = col.B;
			
			mBatcher.Draw(id, mDrawPoints, mDrawUVs, mDrawCols);
		}

		/// <summary>
		/// Same three-quad geometry as DrawTexturedLine2, but every quad uses the caller's colour
		/// at full alpha.
		/// </summary>
		public static void DrawTexturedLine(TextureIndex tex, Vector3f start, Vector3f end, float scale, ColorF col)
        {
            mDrawCols[0] = mDrawCols[1] = col;
			mDrawCols[2] = mDrawCols[3] = col;
            
			TextureResource tr = GetTextureResource(tex);
			Vector3f d = end - start;
			float width = tr.Surface.Width;
			long id = tr.Handle.crc;

			float halfWidth = width / 2;
			Vector3f n = d;
			if (n.Length < .001f) { return; }
			n.Normalize();
			n *= halfWidth * scale;
			float segment = 0;
			width += segment;
			halfWidth += segment;

			Vector3f n1 = n * -1;
			Vector3f n2 = new Vector3f(n.Y, -n.X, 0);
			Vector3f n3 = new Vector3f(-n.Y, n.X, 0);

			mDrawPoints[0] = n1;
			mDrawPoints[0] += n3;
			mDrawPoints[0] += start;

			mDrawPoints[1] = n3;
			mDrawPoints[1] += start;

			mDrawPoints[2] = n2;
			mDrawPoints[2] += start;

			mDrawPoints[3] = n1;
			mDrawPoints[3] += n2;
			mDrawPoints[3] += start;

			mDrawUVs[0].X = segment;
			mDrawUVs[0].Y = segment;

			mDrawUVs[1].X = halfWidth;
			mDrawUVs[1].Y = segment;

			mDrawUVs[2].X = halfWidth;
			mDrawUVs[2].Y = width;

			mDrawUVs[3].X = segment;
			mDrawUVs[3].Y = width;

			// Start cap; the body and end cap reuse its corners, as in DrawTexturedLine2.
			mBatcher.Draw(id, mDrawPoints, mDrawUVs, mDrawCols);

			//side 2
			mDrawPoints[0] = mDrawPoints[1] + d;
			mDrawPoints[3] = mDrawPoints[2] + d;
			mDrawUVs[0] = mDrawUVs[1];
			mDrawUVs[3] = mDrawUVs[2];

			mBatcher.Draw(id, mDrawPoints, mDrawUVs, mDrawCols);
			
			//centre
			mDrawPoints[1] = n;
			mDrawPoints[1] += n3;
			mDrawPoints[1] += end;

			mDrawPoints[2] = n;
			mDrawPoints[2] += n2;
			mDrawPoints[2] += end;

			mDrawUVs[1].X = width;
			mDrawUVs[1].Y = 0.5f;

			mDrawUVs[2].X = width;
			mDrawUVs[2].Y = width;

			mBatcher.Draw(id, mDrawPoints, mDrawUVs, mDrawCols);

		}

		/// <summary>
		/// Draws a tapering ribbon of numPoints segments, so points must hold at least numPoints+1
		/// entries. Each segment is a quad of half-thickness scale that starts on the previous
		/// segment's normal, so neighbouring quads share an edge. Every quad samples the centre
		/// texture column across its width.
		/// </summary>
		public static void DrawRoot(TextureIndex tex, Vector3f[] points, int numPoints, ColorF col, float midAlpha, float scale)
		{
			TextureResource rs = GetTextureResource(tex);

			float width = rs.Surface.Width;
			long id = rs.Handle.crc;
			// The texture width sets only the UVs; the ribbon's thickness comes from scale.
			float halfWidth = width / 2f;
			float segment = 0;
			float segmentWidth = width + segment;
			float segmentHalfWidth = halfWidth + segment;
			// Every segment starts at the caller's colour; the last two segments change it for the
			// fade.
			mDrawCols[0] = mDrawCols[1] = mDrawCols[2] = mDrawCols[3] = col;
			//uvs constant
			mDrawUVs[1].X = segmentHalfWidth; mDrawUVs[1].Y = segment;			//left to right across input (segment: because there is a 1px gap at its end that holds mid)
			mDrawUVs[2].X = segmentHalfWidth; mDrawUVs[2].Y = segmentWidth;		//all the way out to the edge

			// Corners copy the edge UVs, so all four sample the centre column from V 0 to the
			// width.
			mDrawUVs[0] = mDrawUVs[1];											//corners USE edges
			mDrawUVs[3] = mDrawUVs[2];											//this makes life SO much easier

			int numLines = numPoints;
			// Replaced by the first segment's own normal at i 0.
			Vector3f oldN = new Vector3f(0f, 1.0f, 0);
			Vector3f midN, oldV, newV;
			Vector3f n = new Vector3f();

			for (int i = 0; i < numLines; i++)
			{
				//points..
				int i1 = i;
				int i2 = i1 + 1;
				int i3 = i2 + 1;

				oldV = points[i1];
				newV = points[i2];
				midN = newV;

				//normal edges..
				Vector3f edge = newV - oldV;

				// At inner points the normal is the perpendicular of the sum of the two
				// neighbouring edges, so a longer edge weighs more. The last segment uses its own
				// edge alone.
				if (i3 <= numLines)
				{
					midN = points[i3];
					Vector3f edge2 = midN - newV;
					n.X = (edge.Y + edge2.Y) / 2f;
					n.Y = -(edge.X + edge2.X) / 2f;
				}
				else
				{
					n.X = edge.Y;
					n.Y = -edge.X;
				}

				// A segment whose normal is near zero is skipped and oldN is not updated, so the
				// next segment continues from the last good normal.
				if (n.Length < .001f) { continue; }
				n.Normalize();

				if (i == 0) { oldN = n; }

				// The start corners use the previous normal and the end corners the current one.
				mDrawPoints[0] = oldV + oldN * scale;				//left side
				mDrawPoints[1] = newV + n * scale;				    //right side
				mDrawPoints[2] = newV - n * scale;                  //right side
				mDrawPoints[3] = oldV - oldN * scale;               //left side

				// Taper example with numPoints 5, alpha 1 and midAlpha 0.5: segments 0 to 2 draw
				// at 1, segment 3 fades from 1 to 0.5, and segment 4 fades from 0.5 to 0.
				if(i == numLines - 2)
				{
					ColorF withAlpha = col;
					withAlpha.A *= midAlpha;
					mDrawCols[1] = withAlpha;
					mDrawCols[2] = withAlpha;
				}
				// The final segment fades from midAlpha to fully transparent; with numPoints 1
				// this is the only segment.
				if(i == numLines - 1)
				{
					ColorF withAlpha = col;
					withAlpha.A *= midAlpha;
					mDrawCols[0] = withAlpha;
					mDrawCols[3] = withAlpha;

					withAlpha.A = 0f;
					mDrawCols[1] = withAlpha;
					mDrawCols[2] = withAlpha;
				}
				//whoop
				mBatcher.Draw(id, mDrawPoints, mDrawUVs, mDrawCols);
				// Carries this segment's end normal to the start of the next quad.
				oldN = n;
			}
		}

		/// <summary>
		/// Draws points.Length-1 quads with half-thickness scale, each perpendicular to its own
		/// edge. Every quad's start reuses the previous segment's normal so neighbours meet. An
		/// array with zero or one point draws nothing.
		/// </summary>
		public static void DrawPolyLine(TextureIndex tex, Vector3f[] points, ColorF col, float scale)
		{
			TextureResource rs = GetTextureResource(tex);
			float width = rs.Surface.Width;
			long id = rs.Handle.crc;
			float halfWidth = width / 2f;
			float segment = 0;
			float segmentWidth = width + segment;
			float segmentHalfWidth = halfWidth + segment;
			mDrawCols[0] = mDrawCols[1] = mDrawCols[2] = mDrawCols[3] = col;
			//uvs constant
			mDrawUVs[1].X = segmentHalfWidth; mDrawUVs[1].Y = segment;			//left to right across input (segment: because there is a 1px gap at its end that holds mid)
			mDrawUVs[2].X = segmentHalfWidth; mDrawUVs[2].Y = segmentWidth;		//all the way out to the edge

			mDrawUVs[0] = mDrawUVs[1];											//corners USE edges
			mDrawUVs[3] = mDrawUVs[2];											//this makes life SO much easier
			
			// For an empty array this is -1, so the loop does not run.
			int numLines = points.Length-1;
			Vector3f oldN = new Vector3f(0f, 1.0f, 0);
			Vector3f oldV, newV;
			Vector3f n;
			for(int i = 0; i < numLines; i++)
			{
				//points..
				int i1 = i;
				int i2 = i1 + 1;

				oldV = points[i1];
				newV = points[i2];

				//normal edges..
				Vector3f edge = newV - oldV;

				// Zero-length segments are skipped and oldN is kept for the next segment.
				if (edge.Length < .001f) { continue; }
				edge.Normalize();

				// Unit perpendicular of the edge, rotated so that (1,0) gives (0,-1).
				n = new Vector3f(edge.Y, -edge.X, 0);

				if (i == 0) { oldN = n; }

				mDrawPoints[0] = oldV + oldN * scale;				//left side
				mDrawPoints[1] = newV + n * scale;				    //right side
				mDrawPoints[2] = newV - n * scale;                  //right side
				mDrawPoints[3] = oldV - oldN * scale;               //left side

				//whoop
				mBatcher.Draw(id, mDrawPoints, mDrawUVs, mDrawCols);
				oldN = n;
			}
		}

		/// <summary>
		/// Draws a closed outline over the first numSegments points with mitred joins. Each
		/// iteration computes the join offset at p2; from the third iteration on, it draws the edge
		/// from p1 to p2 using the previous join at p1. All numSegments edges are covered,
		/// including the one back to the first point.
		/// </summary>
		public static void DrawPolygon(TextureIndex tex, Vector3f[] points, int numSegments, ColorF col, float scale)
		{
			TextureResource rs = GetTextureResource(tex);
			float width = rs.Surface.Width;
			long id = rs.Handle.crc;
			float halfWidth = width / 2f;
			float segment = 0;
			float segmentWidth = width + segment;
			float segmentHalfWidth = halfWidth + segment;
			mDrawCols[0] = mDrawCols[1] = mDrawCols[2] = mDrawCols[3] = col;
			Vector3f oldN = new Vector3f();
			//uvs constant
			mDrawUVs[1].X = segmentHalfWidth; mDrawUVs[1].Y = segment;			//left to right across input (segment: because there is a 1px gap at its end that holds mid)
			mDrawUVs[2].X = segmentHalfWidth; mDrawUVs[2].Y = segmentWidth;		//all the way out to the edge

			mDrawUVs[0] = mDrawUVs[1];											//corners USE edges
			mDrawUVs[3] = mDrawUVs[2];											//makes life easier

			// Two extra passes: the first two iterations only prime the join offset, and the
			// wrapped iterations finish the last edges.
			int numLines = numSegments + 2; //includes connection rule from last to first.
			for(int i = 0; i < numLines; i++)
			{
				//points..
				int i1 = i;
				// Indices wrap by a single subtraction; for numSegments 4, i = 5 gives i1 = 1, i2
				// = 2, i3 = 3.
				if (i1 >= numSegments) { i1 -= numSegments; }
				int i2 = i1 + 1;
				if (i2 >= numSegments) { i2 -= numSegments; }
				int i3 = i2 + 1;
				if (i3 >= numSegments) { i3 -= numSegments; }

				Vector3f p1 = points[i1];
				Vector3f p2 = points[i2];
				Vector3f p3 = points[i3];
				
				//normal edges..
				Vector3f d1 = p2 - p1;
				Vector3f d2 = p3 - p2;

				// A zero-length edge ends the whole call, so the edges after it are not drawn.
				if (d1.Length < .001f) { return;  }
				if (d2.Length < .001f) { return; }

				d1.Normalize();
				d2.Normalize();

				// rads is the turn angle between consecutive edges and k is the cosine of half
				// that angle; the miter offset divides by k.
				float dot = d1.DotProduct(d2);
				double rads = Math.Acos(dot);
				// For a square corner the turn is 90 degrees, so k is about 0.707 and the join
				// reaches about 1.41 times the half-width.
				float k = (float)Math.Cos(rads / 2);
				// Near a 180-degree reversal k tends to 0; holding its size at 0.01 caps the join
				// at 100 times the half-width.
				if(k > -0.01f && k < 0.01f)
				{ k = .01f * Math.Sign(k); }
				// The difference of the unit directions points along the corner's bisector, toward
				// the inside of the turn.
				d2 -= d1;
				d2.Normalize();
				// Half-thickness is the texture half-width times scale, stretched by 1/k at the
				// join.
				d2 *= halfWidth * scale / k;

				if (i == 0) { oldN = d2; }

				//whoop
				if (i > 1)
				{
					// If the previous and current join offsets point in opposite directions, the
					// corners at p2 are swapped so the quad does not cross itself.
					if (oldN.DotProduct(d2) < 0)
					{
						mDrawPoints[0] = p1 + oldN;
						mDrawPoints[1] = p2 - d2;
						mDrawPoints[3] = p1 - oldN;
						mDrawPoints[2] = p2 + d2;
					}
					else
					{
						mDrawPoints[0] = p1 + oldN;             //left side
						mDrawPoints[1] = p2 + d2;				//right side
						mDrawPoints[3] = p1 - oldN;             //left side
						mDrawPoints[2] = p2 - d2;               //right side
					}

					mBatcher.Draw(id, mDrawPoints, mDrawUVs, mDrawCols);
				}
				// Carries this join to the next iteration, where it becomes the offset at that
				// edge's start.
				oldN = d2;
			}
		}

		/// <summary>
		/// Draws a variable-thickness line directly in immediate-mode GL instead of through the
		/// batcher, with a fixed width of 0.75 and projective texture coordinates taken from Z.
		/// </summary>
		public static void DrawLineTest(Vector3f start, Vector3f end, ColorF colstart, ColorF colend, float scalestart, float scaleend)
		{
			mDrawCols[0] = mDrawCols[3] = colstart;
			mDrawCols[2] = mDrawCols[1] = colend;

			float segment = 0;

			TextureResource tr = mTextures[(int)TextureIndex.Pixel];
			Vector3f d = end - start;
			// The width is fixed at 0.75 instead of the Pixel texture's width, and it sets both
			// thickness and UVs.
			float width = 0.75f;
			long id = tr.Handle.crc;

			float halfWidth = width / 2;
			Vector3f n = d;
			if (n.Length < .001f) { return; }
			n.Normalize();
			n *= halfWidth;

			width += segment;

			Vector3f n1 = new Vector3f(n.Y, -n.X, 0);
			Vector3f d1 = new Vector3f(-n.Y, n.X, 0);

			// The start corners have Z 1 and the end corners scaleend/scalestart, for example 2
			// when the thickness doubles.
			mDrawPoints[0] = d1 * scalestart;
			mDrawPoints[0] += start;
			mDrawPoints[0].Z = 1;

			mDrawPoints[1] = d1 * scaleend;
			mDrawPoints[1] += end;
			mDrawPoints[1].Z = scaleend / scalestart;

			mDrawPoints[2] = n1 * scaleend;
			mDrawPoints[2] += end;
			mDrawPoints[2].Z = scaleend / scalestart;

			mDrawPoints[3] = n1 * scalestart;
			mDrawPoints[3] += start;
			mDrawPoints[3].Z = 1;

			mDrawUVs[0].X = width;
			mDrawUVs[0].Y = segment;

			// Only corner 1's U is multiplied by its Z, matching the q it is given below.
			mDrawUVs[1].X = width * mDrawPoints[1].Z;
			mDrawUVs[1].Y = width;

			mDrawUVs[2].X = segment;
			mDrawUVs[2].Y = width;

			mDrawUVs[3].X = segment;
			mDrawUVs[3].Y = segment;

			// RENDER MANUALLY
			// No Z testing or skipping alpha, for use with the stencil buffer or not
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
			// These filter settings apply to whichever texture is bound at this point, since the
			// bind comes after them.
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);

			// The depth and alpha tests are switched off and stay off when this call returns.
			Gl.glDisable(Gl.GL_DEPTH_TEST);
			Gl.glDisable(Gl.GL_ALPHA_TEST);
			// The Pixel sprite's GL texture is bound directly because this draw bypasses the
			// batcher.
			Gl.glBindTexture(Gl.GL_TEXTURE_2D, ((GLSurface)tr.Sprite).TextureId);
			Gl.glBegin(Gl.GL_QUADS);

			for (int i = 0; i < 4; i++)
			{
				// Z is passed as the q texture coordinate, so GL divides s and t by it when
				// sampling, while each vertex is drawn at z 0.
				Gl.glTexCoord4f(mDrawUVs[i].X, mDrawUVs[i].Y, 0f, mDrawPoints[i].Z);
				Gl.glColor4f(mDrawCols[i].R, mDrawCols[i].G, mDrawCols[i].B, mDrawCols[i].A);
				Gl.glVertex3f(mDrawPoints[i].X, mDrawPoints[i].Y, 0f);
			}

			Gl.glEnd();
		}
	}
}
