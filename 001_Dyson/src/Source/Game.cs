/*
 * Runs the whole application. The constructor fixes the culture, creates two random generators and
 * opens an OpenGL window. Go builds a texture table, queues procedural generators for most
 * textures, loads settings and sound banks while repainting a loading screen, then blocks in the
 * SDL event loop and saves settings once it returns. Each OnTick updates input, music and the UI,
 * then branches on mState: Pregen runs generators in time-sliced steps, then PostPregenerationInit
 * builds sprites and windows and moves to Menu, which starts levels as ColonyGame runs. The static
 * Draw helpers share three scratch arrays and feed quads to the batcher, so they need the sprites
 * PostPregenerationInit builds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Drawing;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Input;
using Jalromex.Drawing;
using Jalromex.Audio;
using Jalromex.Filing;
using Jalromex.UI;
using Jalromex.Core;
using Jalromex.Input;
using Jalromex.Maths;
using Key = SdlDotNet.Input.Key;
using Rectangle = System.Drawing.Rectangle;
using Tao.OpenGl;
using Surface = SdlDotNet.Graphics.Surface;
using Timer = Jalromex.Core.Timer;
using Point = System.Drawing.Point;

namespace ProcGenGame
{
    /// <summary>
    /// Main stores the single instance in mInstance before calling Go. Much of the drawing and
    /// texture state is static, so the static helpers below work without an instance reference but
    /// depend on Go and PostPregenerationInit having run.
    /// </summary>
    class Game : Jalromex.Core.Program 
    {
        /// <summary>
        /// Returns the same font path that Go loads into Font before the first loading screen.
        /// </summary>
        public override string KnownResourceFilename 
        {
            get { return "Resources/kroeger.fnt";}
        }

        /// <summary>
        /// Lower bounds OnResize clamps to; a resize request of 640x480 becomes 800x540.
        /// </summary>
        private static readonly int MinScreenWidth = 800;
        private static readonly int MinScreenHeight = 540;
        /// <summary>
        /// Starting window size used by the constructor's SetVideoMode, and the windowed size
        /// restored if SetFullScreen(false) runs before any SetFullScreen(true).
        /// </summary>
        private static readonly int DefaultScreenWidth = 864;
        private static readonly int DefaultScreenHeight = 540;

        // Application-level members because we don't know how to draw to
        // different video modes alright.
        int mScreenWidth = DefaultScreenWidth;
        int mScreenHeight = DefaultScreenHeight;
        /// <summary>
        /// Windowed size saved by SetFullScreen(true) so that SetFullScreen(false) can return to
        /// it.
        /// </summary>
        int mStoredWindowScreenWidth = DefaultScreenWidth;
        int mStoredWindowScreenHeight = DefaultScreenHeight;

        /// <summary>
        /// Both are created with default seeding in the constructor, so sequences differ between
        /// runs.
        /// </summary>
        public static Random GameRandom;
        public static Random LevelRandom;
        /// <summary>
        /// Set to true by Ctrl+D in OnTick; nothing here sets it back, so debug keys stay active
        /// for the rest of the run.
        /// </summary>
        public bool DebugMenusEnabled = false;

        bool mQuit;

        /// <summary>
        /// Generators run one after another in list order during the Pregen state; mGeneratorIndex
        /// points at the one in progress.
        /// </summary>
        List<ProcGenGame.Generation.Generator> mPregeneratedAssets = new List<ProcGenGame.Generation.Generator>();
        /// <summary>
        /// Assigned from Batcher.Instance in Go; the static Draw helpers use it, so they must not
        /// be called before that point.
        /// </summary>
        static Batcher mBatcher = null;

        /// <summary>
        /// Created in PostPregenerationInit; DrawAsteroidRock flushes whatever was queued into it
        /// as a stencil mask. DrawEnergyLine sends its quads to EnergyMaskBlitter.
        /// </summary>
        public static TriBlitter MaskBlitter = null;
        public static Blitter    EnergyMaskBlitter = null;
        static Game              mInstance = null;
        public static BitmapFont Font;
        SoundManager             mSoundManager = new SoundManager();
        
        /// <summary>
        /// Index into mPregeneratedAssets; it also names the asset in the Pregen progress text by
        /// casting it to TextureIndex.
        /// </summary>
        int                      mGeneratorIndex = 0;
        /// <summary>
        /// One entry per TextureIndex value, in enum order; created in Go and filled by the
        /// generators or by hand.
        /// </summary>
        static TextureResource[] mTextures = null;
        static MouseStateRecorder    mMouse = new MouseStateRecorder();
        static KeyboardStateRecorder mKeyboard = new KeyboardStateRecorder();
        /// <summary>
        /// Scratch corner arrays for one quad, shared by every Draw helper: each call overwrites
        /// what it needs and passes them to the batcher. Components a helper does not write, such
        /// as Z in DrawSprite, keep whatever the previous call left there.
        /// </summary>
        static Vector3f[]        mDrawPoints = {new Vector3f(), new Vector3f(),new Vector3f(), new Vector3f()};
        static Vector2f[]        mDrawUVs = {new Vector2f(), new Vector2f(),new Vector2f(), new Vector2f()};
        /// <summary>
        /// Start as opaque white; every helper that draws sets all four entries before use.
        /// </summary>
        static ColorF[]          mDrawCols = {new ColorF(1, 1, 1, 1), new ColorF(1, 1, 1, 1),
                                      new ColorF(1, 1, 1, 1), new ColorF(1, 1, 1, 1)};
        /// <summary>
        /// Latest tick arguments, exposed through TickArgs; null until the first tick.
        /// </summary>
        static TickEventArgs     mTickArgs = null;

        /// <summary>
        /// Variable directory loaded from the defaults, user settings and level files, and saved
        /// back to user settings after the event loop ends.
        /// </summary>
        public static VarDir Vada = new VarDir(null);
        MainMenu mMainMenu;
        OptionsWindow mOptionsWindow = null;
        MusicPlayer mMusicPlayer;
        SoundBank mSatelliteLoopsBank;
        SoundBank mTreeSounds;
        SoundBank mFightSounds;
        SoundBank mLaunchSounds;
        SoundBank mSendSounds;

        public ColonyGame ColonyGame { get { return mGame; } set { mGame = value; } }
        /// <summary>
        /// mState is never assigned before the first tick, so it starts at its default, Pregen, the
        /// first member.
        /// </summary>
        enum State
        {
            Pregen,
            Menu,
            Game,
            TreeTest
        }

        /// <summary>
        /// Each value indexes mTextures, and its ToString name becomes the texture resource name
        /// and the source of its CRC handle. NumTextures is the count, 13. The first twelve have
        /// generators added in this same order; Pixel is drawn by hand in Go.
        /// </summary>
        public enum TextureIndex
        {
            Point,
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
            Pixel,
            NumTextures
        }

        State mState;
        ColonyGame mGame;

        NewTreeTest mTreeTest;
        static Jalromex.UI.UI mUI;
        /// <summary>
        /// True for the tick in which mUI.Update reported that the UI consumed input; reset to
        /// false at the start of each tick.
        /// </summary>
        public bool UIInput;
        static NewVarDirWindow mVarDirNew = null;
        static GraphWindow mGraphWindow = null;
        HelpModeWindow mHelpWindow;
        /// <summary>
        /// Quit confirmation; OnTick checks its Result every tick and removes it on OK or Cancel.
        /// </summary>
        Dialog mReallyQuit = null;
        Dialog mGeneralDialog = null;
        /// <summary>
        /// Seconds since the mouse last moved; a tooltip shows once it exceeds mToolTipDelay.
        /// </summary>
        float mToolTipTimer = 0;

        /// <summary>
        /// Number of DrawLoadingScreen calls so far; drives how many progress dots are lit.
        /// </summary>
        int mLoadCounter = 0;

        // Game infermation
        public int MajorVersion = 1;
        public int MinorVersion = 8;

        // Member properties.
        public bool Quitting { get { return mQuit; } }
        public static Game Instance { get { return mInstance; } }
        public int ScreenWidth { get { return mScreenWidth; } }
        public int ScreenHeight { get { return mScreenHeight; } }
        public static MouseStateRecorder Mouse { get { return mMouse; } }
        public static KeyboardStateRecorder Keys { get { return mKeyboard; } }
        public static TickEventArgs TickArgs { get { return mTickArgs; } }
        public OptionsWindow OptionsWindow { get { return mOptionsWindow; } }
        public SoundManager SoundManager { get { return mSoundManager; } }
        public SoundBank SatelliteLoops { get { return mSatelliteLoopsBank; } }
        public SoundBank TreeSounds { get { return mTreeSounds; } }
        public SoundBank FightSounds { get { return mFightSounds; } }
        public SoundBank LaunchSounds { get { return mLaunchSounds; } }
        public SoundBank SendSounds { get { return mSendSounds; } }
        public static Jalromex.UI.UI UI { get { return mUI; } }
        public static NewVarDirWindow VarDirNew { get { return mVarDirNew; } }
        public static GraphWindow GraphWindow { get { return mGraphWindow; } }
        public float UIToolTipDelay { get { return mToolTipDelay; } set { mToolTipDelay = value; } }
        
        /// <summary>
        /// In seconds. Go overwrites it with Globals.P.ToolTipWait, and a value of zero or less
        /// turns tooltips off, because OnTick also requires mToolTipDelay &gt; 0.
        /// </summary>
        float mToolTipDelay = 0.5f;
        
        /// <summary>
        /// Requests an 8-bit stencil buffer before SetVideoMode creates the window, because GL
        /// attributes are read when the context is made; DrawAsteroidRock relies on that stencil.
        /// </summary>
        public Game() 
        {
            // Makes culture-sensitive formatting and parsing on this thread, such as decimal
            // points in settings files, independent of the system locale.
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            GameRandom = new Random();
            LevelRandom = new Random();

            // Set any required key-value attributes.
            Video.GLSetAttribute(OpenGLAttr.StencilSize, 8);

            // Create a window "context".
            Video.SetVideoMode(mScreenWidth, mScreenHeight, 32, true, true, false, true, true);
            // Title is reapplied after every SetVideoMode call in OnResize and SetFullScreen as
            // well.
            Video.WindowCaption = Title;
        }

        // Application entry point.
        [STAThread]        
        static void Main() 
        {
            // Instance must be set before Go runs, because Go reads Instance.ScreenWidth when it
            // builds the UI.
            mInstance = new Game();
            mInstance.Go();
        }
        
        /// <summary>
        /// Does all startup in a fixed order: textures and generators, font, settings, sound,
        /// batcher and UI, event handlers. It then blocks in Events.Run and saves settings once the
        /// loop exits. Generators only run later, in OnTick.
        /// </summary>
        void Go()
        {
            // Make textures to draw.
            mTextures = new TextureResource[(int)TextureIndex.NumTextures];
            for (int i = 0; i < (int)TextureIndex.NumTextures; i++)
            {
                // The enum name becomes the resource name; BuildSprite later hashes it into the
                // handle CRC.
                TextureResource t = new TextureResource(((TextureIndex)i).ToString());
                mTextures[i] = t;
            }
            
            // Create generators for assets to be pregenerated
            // and entered into the texture loader.
            mPregeneratedAssets.Add(new ProcGenGame.Generation.GlowGenerator(ref mTextures[(int)TextureIndex.Point], 64, 64, 255, 1.0f, 1.0f, true, 1.0f));
            // Each generator gets its mTextures slot by ref. The Add order matches TextureIndex
            // order, and the progress text relies on that when it names the current asset through
            // (TextureIndex)mGeneratorIndex.
            mPregeneratedAssets.Add(new ProcGenGame.Generation.GlowGenerator(ref mTextures[(int)TextureIndex.Spot], 64, 64, 255, 0f, 1.0f, false, 1.0f, 1f));
            mPregeneratedAssets.Add(new ProcGenGame.Generation.FilledCircleGenerator(ref mTextures[(int)TextureIndex.Wing], 64, 64, 23, 32, 0.5f, 1));
            mPregeneratedAssets.Add(new ProcGenGame.Generation.BackgroundGenerator(ref mTextures[(int)TextureIndex.Background],512,512));
            mPregeneratedAssets.Add(new ProcGenGame.Generation.PerlinNoiseGenerator(ref mTextures[(int)TextureIndex.Noise],256,256,0.3f,0.7f));
            mPregeneratedAssets.Add(new ProcGenGame.Generation.FilledCircleGenerator(ref mTextures[(int)TextureIndex.CircleFill], 128, 128, 56, 64, 1f, 1f));
            mPregeneratedAssets.Add(new ProcGenGame.Generation.RingGenerator(ref mTextures[(int)TextureIndex.Ring], 128, 128, 60, 4f, 1f, 1f));
            mPregeneratedAssets.Add(new ProcGenGame.Generation.RingGenerator(ref mTextures[(int)TextureIndex.ThickRing], 64, 64, 23, 10, 1f, 1f));
            mPregeneratedAssets.Add(new ProcGenGame.Generation.GlowGenerator(ref mTextures[(int)TextureIndex.Atmosphere], 256, 256, 255, 128.0f, 1.0f, false, 1.0f, 0.005f, 52));
            mPregeneratedAssets.Add(new ProcGenGame.Generation.CurvedRectGenerator(ref mTextures[(int)TextureIndex.UIWindow], 32, 32, 8, 6f, 8f, new ColorF(0.15f, 0.15f, 0.15f, 0.85f)));
            mPregeneratedAssets.Add(new ProcGenGame.Generation.CurvedRectGenerator(ref mTextures[(int)TextureIndex.UIButton], 32, 32, 8, 6f, 8f, new ColorF(1f, 1f, 1f, 0.8f)));
            mPregeneratedAssets.Add(new ProcGenGame.Generation.CurvedRectGenerator(ref mTextures[(int)TextureIndex.UIButtonPressed], 32, 32, 8, 4f, 8f, new ColorF(1f, 1f, 1f, 0.9f)));
            // A 3x1, 32-bit surface with one bit mask per channel; unchecked is needed because the
            // alpha mask does not fit in a signed int. The two end pixels are transparent white
            // and the middle pixel is opaque white. BuildSprite later sets linear filtering, so
            // sampling across the width fades in and out, which gives the lines drawn with it soft
            // edges.
            mTextures[(int)TextureIndex.Pixel].Surface = new Surface(3, 1, 32, 0x000000ff, 0x0000ff00, 0x00ff0000, unchecked((int)0xff000000));
            mTextures[(int)TextureIndex.Pixel].Surface.Draw(new Point(0, 0), Color.FromArgb(0,255,255,255));            
            mTextures[(int)TextureIndex.Pixel].Surface.Draw(new Point(1, 0), Color.White);            
            mTextures[(int)TextureIndex.Pixel].Surface.Draw(new Point(2, 0), Color.FromArgb(0, 255, 255, 255));

            // Make sure that the current GL Surface is choosen.
            GLSurface.Mode2D = true;

            // The font must exist before the first DrawLoadingScreen, which measures and prints
            // with it.
            Font = new BitmapFont("Resources/kroeger.fnt");
            // Each call repaints the whole loading screen and lights one more dot, because the
            // event loop is not running yet and nothing else would present a frame.
            DrawLoadingScreen();
            Globals.Register();
            // A missing file is simply skipped. The user settings file is loaded after the
            // defaults.
            if (File.Exists("Resources/Default.xml"))
            {
                Vada.Load("Resources/Default.xml");
            }
            DrawLoadingScreen();
            if(File.Exists("Resources/user.settings"))
            {
                Vada.Load("Resources/user.settings");           
            }
            DrawLoadingScreen();
            // Read only after both settings files are loaded, so the stored value is the one used.
            mToolTipDelay = (float)Globals.P.ToolTipWait;
            // Sound manager and sounds
            mSoundManager.Volume = 1;
            // The mixer is initialised before MusicPlayer and the sound banks are created.
            SdlDotNet.Audio.Mixer.Initialize();
            DrawLoadingScreen();
            mMusicPlayer = new MusicPlayer();
            DrawLoadingScreen();
            // Satellite loopy loops.
            mSatelliteLoopsBank = mSoundManager.CreateNewSoundBank("sats", 10);
            mSatelliteLoopsBank.AddSound("Resources/Sattellite_Enemy1_sputnik1.ogg", "loop0");
            mSatelliteLoopsBank.AddSound("Resources/SattelitePlayer_Oscar.ogg", "loop1");
            mSatelliteLoopsBank.AddSound("Resources/explore1norm.ogg", "loop2");
            mSatelliteLoopsBank.AddSound("Resources/vangrd1anew.ogg", "loop3");
            mSatelliteLoopsBank.AddSound("Resources/vangrd1bnew.ogg", "loop4");
            mSatelliteLoopsBank.AddSound("Resources/Sattellite_Enemy2_sputnik1.ogg", "loop5");
            mSatelliteLoopsBank.Load();
            DrawLoadingScreen();
            // Tree noises.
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
            // Fight noises.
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

            // The UI covers the full screen at the current size and uses the loaded font;
            // OnSetVideoMode resizes it later.
            mBatcher = Batcher.Instance;
            mUI = new Jalromex.UI.UI(new Rectangle(0, 0, Instance.ScreenWidth, Instance.ScreenHeight), Font);      

            DrawLoadingScreen();

            // Register event handlers.
            Events.Quit += new EventHandler<QuitEventArgs>(Quit);
            // Handlers are attached only after all setup, so the first tick never sees a
            // half-built UI or missing sound banks.
            Events.Tick += new EventHandler<TickEventArgs>(OnTick);
            Events.VideoResize += new EventHandler<VideoResizeEventArgs>(OnResize);

            // Run the games event loop.
            Events.Fps = 60;
            // At 60 frames per second, SecondsElapsed in OnTick is about 0.0167, which also sets
            // the time budget for each Pregen step.
            Events.TargetFps = 60;
            // Blocks here until Events.QuitApplication is called from Quit or from the quit
            // dialog.
            Events.Run();
            
            // Writes Globals.P.Dir back to the same user settings file that Go loads, so changes
            // made during play carry over to the next start.
            Vada.Save(Globals.P.Dir, "Resources/user.settings");

        }

        /// <summary>
        /// Clears to a cream colour, prints a centred title at scale 2, then prints a row of 11
        /// dots split by an inline font formatting code. The mLoadCounter dots before the code
        /// print in LightBlue and the rest follow the code. On the fourth call (counter 3) the row
        /// is three dots, the code, then eight dots. Go makes 11 calls, so the last one shows 10
        /// dots before the code and 1 after.
        /// </summary>
        void DrawLoadingScreen()
        {
            Gl.glClearColor(1.0f, 0.98f, 0.92f, 1);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);            
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            
            string s = "LOADING. PLEASE WAIT.";
            float scale = 2;
            int width = Font.GetStringWidth(s, scale);
            // Centring: with a 300-pixel-wide string on an 864-pixel screen, x = (864 - 300) / 2 =
            // 282.
            Font.PrintString(s, (mScreenWidth - width) / 2, mScreenHeight / 2, Color.Black, false, 2, false);

            s = "";
            for (int i = 0; i < mLoadCounter; i++)
            {
                s += ".";
            }
            s += "{c000000}";
            for (int i = mLoadCounter; i < 11; i++)
            {
                s += ".";
            }            
            scale = 2f;
            // The width is measured with GetStringWidthNoFormatting so that the inline code is not
            // counted as visible text when the row is centred.
            width = Font.GetStringWidthNoFormatting(s, scale);
            Font.PrintString(s, (mScreenWidth - width) / 2, (int)(mScreenHeight/2 + Font.LineHeight * scale), Color.LightBlue, false, 2, false);
            mLoadCounter++;
            
            // Shows the frame at once, since no event loop is swapping buffers during startup.
            Video.GLSwapBuffers();
        }
        
        
        /// <summary>
        /// Clamps the requested size to the minimums, re-creates the video mode in windowed or
        /// fullscreen form according to the saved setting, and in fullscreen takes the real screen
        /// size. It then lets the base class and OnSetVideoMode adjust to it. A 700x600 request
        /// becomes 800x600 in a window.
        /// </summary>
        public void OnResize(Object sender, VideoResizeEventArgs args)
        {
            mScreenWidth = Math.Max(MinScreenWidth, args.Width);
            mScreenHeight = Math.Max(MinScreenHeight, args.Height);

            // The fullscreen choice comes from settings on every resize; ToggleFullScreen only
            // flips this setting.
            bool fullscreen = (Globals.P.FullScreen != 0);

            Video.SetVideoMode(mScreenWidth, mScreenHeight, 32, !fullscreen, true, fullscreen, true, true);
            if (fullscreen)
            {
                mScreenWidth = Video.Screen.Width;
                mScreenHeight = Video.Screen.Height;
            }
            Video.WindowCaption = Title;

            // Make sure that the current GL Surface is choosen.
            GLSurface.Mode2D = true;

            OnVideoResize();
            OnSetVideoMode();
        }

        /// <summary>
        /// Fits the UI to the new size and recentres the options window. On an 864x540 screen, a
        /// 400x300 window moves to X = 432 - 200 = 232, Y = 270 - 150 = 120. A running game's
        /// InfoBox gets Update(0) so it can adjust without advancing time.
        /// </summary>
        public void OnSetVideoMode()
        {
			mUI.Rect = new Rectangle(0,0,mScreenWidth, mScreenHeight);
            if (Instance.OptionsWindow != null)
            {
                Instance.OptionsWindow.X = mScreenWidth / 2 - Instance.OptionsWindow.Width / 2;
                Instance.OptionsWindow.Y = mScreenHeight / 2 - Instance.OptionsWindow.Height / 2;
            }
            if(Instance.ColonyGame != null)
            {
                Instance.ColonyGame.InfoBox.Update(0);
            }
        }

        // Event handler for application quit.
        void Quit(Object sender, QuitEventArgs e)
        {
            // Setting mQuit makes any later OnTick return at once, before it touches the music
            // player just killed.
            mQuit = true;
            mMusicPlayer.Kill();
            // Tell the SDL event queue to close down.
            Events.QuitApplication();
        }

        // Main run method for the game.
        void OnTick(Object sender, TickEventArgs args)
        {
            // Check the quit flag.
            if( mQuit )
                return;
            // Saved so that other code can read this tick's timing through Game.TickArgs.
            mTickArgs = args;

            // Update class members.
            mMouse.Update();
            // The recorders are updated first, so KeyJustPressed and Mouse.Movement refer to this
            // tick for all the code below.
            mKeyboard.Update();
            mMusicPlayer.Update();
            // t is in seconds since the previous tick. It is passed to game updates, added to the
            // tooltip timer and used as the Pregen time budget.
            float t = args.SecondsElapsed;
            float dt = t * 1000;

			// Alt+Enter only flips Globals.P.FullScreen through ToggleFullScreen; it does not call
			// SetVideoMode itself.
			if (mKeyboard.KeyHeld(Key.RightAlt) || mKeyboard.KeyHeld(Key.LeftAlt))
			{
	            if(mKeyboard.KeyJustPressed(Key.Return))
	            {
					ToggleFullScreen();
	            }
			}
            // Debug menu enabler
            if(Keys.KeyHeld(Key.LeftControl) && Keys.KeyJustPressed(Key.D))
                DebugMenusEnabled = true;
            
            // Test the debug menus.
            if(DebugMenusEnabled)
            {
                // F2 and F3 toggle the debug windows. Both windows are created in
                // PostPregenerationInit, so these keys expect pregeneration to have finished.
                if (Keys.KeyJustPressed(Key.F2))
                {
                    if (mVarDirNew.Hidden)
                        mVarDirNew.Show();
                    else
                        mVarDirNew.Hide();
                }
                if (Keys.KeyJustPressed(Key.F3))
                {
                    if(mGraphWindow.Hidden)
                        mGraphWindow.Show();
                    else
                        mGraphWindow.Hide();
                }
            }

            // Update the user interface.
            UIInput = false;
            // The UI gets input first. When it reports that it used the input, captive stops the
            // menu and tree test from also acting on it this tick. The Game state updates either
            // way.
            bool captive = false;
            if(mUI.Update(Keys, Mouse))
            {
               UIInput = true;
               captive = true;
            }
            
            // OK ends the event loop and returns at once, skipping drawing for this tick. Cancel
            // just removes the dialog. While Result is still None, the dialog stays.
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
            // Any answer to the general dialog closes it; mGeneralDialog is then free for the next
            // message.
            if (mGeneralDialog != null && mGeneralDialog.Result != Dialog.DialogResult.None)
            {
                UI.RemoveWindow(mGeneralDialog);
                mGeneralDialog = null;
            }

            // Update the game.
            switch (mState)
            {
            // The break inside the Escape branch leaves the whole switch, so Render is skipped on
            // the tick mTreeTest is set to null.
            case State.TreeTest:
                if (!captive)
                {
                    mTreeTest.Update(t);
                    if (Keys.KeyJustPressed(Key.Escape))
                    {
                        GoToMainMenu();
                        mTreeTest = null;
                        break;
                    }
                }
                mTreeTest.Render();
                break;
            // Sets up its own top-left origin projection for the progress text. The pushed
            // projection matrix is popped before the case ends.
            case State.Pregen:
                Gl.glClearColor(1.0f, 0.98f, 0.92f, 1);
                Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);                
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

                Gl.glViewport(0, 0, Instance.ScreenWidth, Instance.ScreenHeight);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glLoadIdentity();
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glPushMatrix();
                Gl.glLoadIdentity();
                // Maps x from 0 to the width and y from 0 to the height with the origin at the
                // top-left, so drawing uses screen pixel coordinates.
                Gl.glOrtho(0, Instance.ScreenWidth, Instance.ScreenHeight, 0, 100, -100);

                // "Pregenerate" assets via a co-routine.
                // Any assets that show up too often should be pregenerated to save on texture memory.
                PrecisionTimer ttt = new PrecisionTimer();
                // Time-sliced pregeneration: Iterate is called repeatedly until the current
                // generator completes or the elapsed time exceeds t, the last frame's duration. At
                // 60 frames per second that is about 16.7 ms of work per tick, which keeps the
                // window responsive.
                ttt.Start();
                bool done = true;
                ProcGenGame.Generation.Generator gg = mPregeneratedAssets[mGeneratorIndex];
                while (done)
                {
                    gg.Iterate();
                    if (gg.Completed)
                        break;
                    ttt.Stop();
                    double d = ttt.Duration(TimeScale.USECONDS);
                    double e = d / 1000000.0;
                    if (e > t)
                        break;
                }
                // The loop stops on completion, so at most one generator finishes per tick.
                if (gg.Completed)
                {
                    ++mGeneratorIndex;
                }
                // After the last generator, sprites and windows are built, the menu is created and
                // the state becomes Menu for the next tick. The index is set back to Count - 1 so
                // the progress text below still names a valid asset, for example "12 of 12".
                if (mGeneratorIndex >= mPregeneratedAssets.Count)
                {
                    done = false;
                    PostPregenerationInit();
                    mMainMenu = new MainMenu();
                    GoToMainMenu();
                    mGeneratorIndex = mPregeneratedAssets.Count - 1;
                }
                // ProportionDone 0.456 gives k = 45 after truncation to int.
                int k = (int)(gg.ProportionDone * 100);
                string gs = k.ToString() + "% generating asset \"" + ((TextureIndex)mGeneratorIndex).ToString() + "\", " + (mGeneratorIndex + 1) + " of " + mPregeneratedAssets.Count;
                int w = Font.GetStringWidth(gs);
                Font.PrintString(gs, (mScreenWidth - w) / 2, mScreenHeight / 2, Color.Black);
                // Queued quads are flushed while this projection is still set, before the matrix
                // pop.
                mBatcher.Flush();
                Jalromex.Debugging.VectorRenderer.Render();
                Gl.glPopMatrix();
                break;

            case State.Menu:
                if (!captive)
                {
                    // The menu reacts only when the UI did not capture input, though it is
                    // rendered every tick.
                    TitleMenuResult l = mMainMenu.Tick();

                    // Any real menu choice removes an open quit dialog's window from the UI.
                    if (l != TitleMenuResult.Nothing && mReallyQuit != null)
                    {
                        mUI.RemoveWindow(mReallyQuit);
                    }
                    switch (l)
                    {
                    // Quitting is not immediate: it opens a confirmation dialog whose result is
                    // checked at the top of later ticks.
                    case TitleMenuResult.Quit:
                        mReallyQuit = new Dialog("REALLY QUIT?", true, true);
                        mUI.AddWindow(mReallyQuit);
                        break;
                    case TitleMenuResult.ShowHelp:
                        mHelpWindow.Show();
                        mHelpWindow.Reset();
                        break;
                    // Only level 1 passes playanyway = true, so it starts even without its level
                    // file; levels 2 to 5 need their files to exist.
                    case TitleMenuResult.Play:
                    {
                        LoadAndPlayLevel("Resources/level1.level", true);
                        break;
                    }
                    case TitleMenuResult.Play2:
                    {
                        LoadAndPlayLevel("Resources/level2.level", false);
                        break;
                    }
                    case TitleMenuResult.Play3:
                    {
                        LoadAndPlayLevel("Resources/level3.level", false);
                        break;
                    }
                    case TitleMenuResult.Play4:
                    {
                        LoadAndPlayLevel("Resources/level4.level", false);
                        break;
                    }
                    case TitleMenuResult.Play5:
                    {
                        LoadAndPlayLevel("Resources/level5.level", false);
                        break;
                    }
                    }
                }
                mMainMenu.Render();
                break;

            case State.Game:
                // Update returns true when the game is over. The game is then shut down and
                // cleared, the menu is re-initialised, and satellite loops are faded with
                // FadeOutAll(1000). On that tick Render is skipped.
                if (mGame.Update(t))
                {
                    mGame.Shutdown();
                    GoToMainMenu();
                    mGame = null;
                    mSatelliteLoopsBank.FadeOutAll(1000);
                }
                else
                    mGame.Render();
                break;
            }

            // Resets the viewport and a top-left pixel projection after whatever the state drew,
            // so the UI and tooltip always draw in screen coordinates. This push is popped at the
            // end of the tick.
            Gl.glViewport(0, 0, Instance.ScreenWidth, Instance.ScreenHeight);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glOrtho(0, Instance.ScreenWidth, Instance.ScreenHeight, 0, 100, -100);
            mUI.Draw();
            
            // Tooltip handling
            mToolTipTimer += t;
            // Any mouse movement restarts the tooltip delay, so a tooltip appears only after the
            // pointer has rested.
            Vector2i mouse = Mouse.Movement;
            if(mouse.X != 0 || Mouse.Movement.Y != 0)
            {
                mToolTipTimer = 0.0f;
            }
            // Needs a non-empty tooltip, a rest longer than the delay and a positive delay.
            if (UI.Tooltip != null && UI.Tooltip != "" && mToolTipTimer > mToolTipDelay && mToolTipDelay > 0f)
            {
                string r = UI.Tooltip;
                // Places the box slightly left of and above the pointer. It is clamped on the
                // right only: with an 864-pixel screen, width 208 and mouse X 700, xx = 695 would
                // end at 903, so it moves to 656.
                int xx = Mouse.X - 5;
                int yy = Mouse.Y - 15;
                int width = Font.GetStringWidth(r) + 8;
                if (xx + width > Instance.ScreenWidth)
                {
                    xx = Instance.ScreenWidth - width;
                }
                Game.DrawBox(TextureIndex.UIWindow, 4f, new RectangleF((float)xx, (float)yy, (float)width, (float)Font.LineHeight), new ColorF(1, 1, 1, 1));
                // Flushes the box's queued quads before the text, so the text is drawn on top of
                // the box.
                Batcher.Instance.Flush();
                Font.PrintString(r, xx, yy, Color.White, true);
            }
            Batcher.Instance.Flush();
            Gl.glPopMatrix();
            // Display the back buffer.
            Video.GLSwapBuffers();
        }

		/// <summary>
		/// Flips the setting between 0 and 1; any nonzero value counts as on and becomes 0.
		/// </summary>
		void ToggleFullScreen()
		{
			if (Globals.P.FullScreen == 0)
			{
				Globals.P.FullScreen = 1;
			}
			else
			{
				Globals.P.FullScreen = 0;
			}
		}

		// Force fullscreen mode or exit it.
		public void SetFullScreen(bool fullscreen)
		{
			// When entering fullscreen, the current windowed size is saved, and the last entry of
			// Video.ListModes is used unless its aspect ratio equals the fixed constant. If it
			// does, the current size is kept. ListModes must return at least one mode. When
			// leaving, the saved windowed size is restored. After SetVideoMode, fullscreen takes
			// the real screen size.
			if (fullscreen)
			{
				// get the last mode
				mStoredWindowScreenWidth = mScreenWidth;
				mStoredWindowScreenHeight = mScreenHeight;
				
				Size[] modes = Video.ListModes();
				int i = modes.Length - 1;
				float a = (float)modes[i].Width / (float)modes[i].Height;
				if (a != 1.33333337306976f)
				{
					mScreenWidth = modes[i].Width;
			        mScreenHeight = modes[i].Height;
				}
	        }
	        else
	        {
		        mScreenWidth = mStoredWindowScreenWidth;
		        mScreenHeight = mStoredWindowScreenHeight;
	        }
            Video.SetVideoMode(mScreenWidth, mScreenHeight, 32, !fullscreen, true, fullscreen, true, true);
            if (fullscreen)
            {
                mScreenWidth = Video.Screen.Width;
                mScreenHeight = Video.Screen.Height;
            }
            Video.WindowCaption = Title;

            // Make sure that the current GL Surface is choosen.
            GLSurface.Mode2D = true;

            OnVideoResize();
            OnSetVideoMode();
		}

        /// <summary>
        /// Hides the options window, which must already exist, so this runs only after
        /// PostPregenerationInit. When the file exists it is loaded into Vada and the game starts.
        /// When it is missing, any old general dialog is removed; without playanyway a not-found
        /// dialog opens and nothing starts. With playanyway the game starts anyway and gets the
        /// missing filename.
        /// </summary>
        void LoadAndPlayLevel(string filename, bool playanyway)
		{
			Instance.OptionsWindow.Hide();
            bool couldLoad = playanyway;
            if (File.Exists(filename))
            {
                Vada.Load(filename);
                couldLoad = true;
            }
            else
            {
                if (mGeneralDialog != null)
                    mUI.RemoveWindow(mGeneralDialog);
                if (!playanyway)
                {
                    mGeneralDialog = new Dialog("Level file " + filename + " not found.", true);
                    mUI.AddWindow(mGeneralDialog);
                }
            }
            if (couldLoad || playanyway)
            {
                mGame = new ColonyGame(filename);
                mMainMenu.Shutdown();
                mState = State.Game;
            }      
        }
        
        /// <summary>
        /// mMainMenu must exist; Pregen creates it just before its first call.
        /// </summary>
        void GoToMainMenu()
        {
            mState = State.Menu;
            mMainMenu.Init();
        }

        /// <summary>
        /// Two-pass stencil draw. Colour writes are turned off and stencil value 1 is written
        /// wherever MaskBlitter's queued triangles cover. Colour is then re-enabled and the noise
        /// texture is drawn over the whole screen, passing only where the stencil equals 1. The
        /// noise therefore shows only inside the mask, at alpha 64 of 255. It depends on the
        /// stencil bits requested in the constructor.
        /// </summary>
        public void DrawAsteroidRock()
        {
            Gl.glColorMask(0, 0, 0, 0);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glEnable(Gl.GL_STENCIL_TEST);
            Gl.glClearColor(0, 0, 0, 1);
            Gl.glClear(Gl.GL_STENCIL_BUFFER_BIT);
            Gl.glStencilFunc(Gl.GL_ALWAYS, 1, 0x1);
            Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_REPLACE);
            MaskBlitter.Flush();
            Gl.glStencilFunc(Gl.GL_EQUAL, 1, 1);
            Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_KEEP);
            Gl.glColorMask(1, 1, 1, 1);

            // Draw noise pattern.
            Gl.glPushMatrix();
            // Replaces the current matrix with a full-screen pixel projection for the noise quad;
            // the push and pop restore the caller's matrix afterwards.
            Gl.glLoadIdentity();
            Gl.glOrtho(0, ScreenWidth, ScreenHeight, 0, 100, -100);
            GLSprite s = GetSprite(TextureIndex.Noise);
            // GetSprite returns null when no sprite was built for that slot.
            if (s != null)           
                s.Draw(new Rectangle(0, 0, mScreenWidth, mScreenHeight), new Rectangle(0, 0, mScreenWidth, mScreenHeight), Color.FromArgb(64, 255, 255, 255), false, false, 0);
            Gl.glPopMatrix();
            Gl.glDisable(Gl.GL_STENCIL_TEST);
        }
        
        /// <summary>
        /// Runs once, after every generator has finished. It turns each texture surface into a GL
        /// sprite and a batcher handle, creates the mask blitter, skins the UI with the generated
        /// textures at an 8-pixel border, and creates the debug, options, graph and help windows
        /// hidden. The Draw helpers and the F2/F3 toggles need what is built here.
        /// </summary>
        void PostPregenerationInit()
        {
            ColonyGame.RandomiseTeamColours();

            for (int i = 0; i < (int)TextureIndex.NumTextures; ++i)
            {
                TextureResource t = mTextures[i];
                // BuildSprite returns without touching Handle or Sprite when a slot has no
                // surface.
                BuildSprite(t.Surface, t.Name, ref t.Handle, ref t.Sprite);
                Blitter b = Batcher.Instance.Blitter(t.Handle);
                b.GlPerspectiveCorrection = Gl.GL_NICEST;
            }

            MaskBlitter = new TriBlitter(0, 4096);
            MaskBlitter.GlMinFilter = Gl.GL_LINEAR;
            MaskBlitter.GlMagFilter = Gl.GL_LINEAR;
			            
			mUI.SetBaseWindowImage(new GraphicBox(GetSurface(TextureIndex.UIWindow), 8));
			mUI.SetBaseResizeableWindowImage(new GraphicBox(GetSurface(TextureIndex.UIWindow), 8));
			mUI.SetBaseButtonImage(new GraphicBox(GetSurface(TextureIndex.UIButton), 8));
			mUI.SetBaseButtonPressedImage(new GraphicBox(GetSurface(TextureIndex.UIButtonPressed), 8));
			// Routes UI messages to MessageHandler, which ignores every type it receives.
			mUI.OnMessageEvent += new UI.MessageEventHandler(MessageHandler);
	        
	        NewVarDirWindow v = new NewVarDirWindow(mUI, null, new Rectangle(28, 28, 600, 400));
	        v.Name = "VAR DIR NEW";
	        mUI.AddWindow(v);
	        mVarDirNew = v;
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
        }

        /// <summary>
        /// id must lie below NumTextures. Before PostPregenerationInit the returned sprite is not
        /// built yet.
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
        /// Registers the surface with the texture loader under a handle whose crc is the CRC-32 of
        /// the texture name. The same crc keys the batcher's normal and alpha blitters, which get
        /// linear filtering and no depth or alpha test. A null surface leaves h and sprite as they
        /// were.
        /// </summary>
        static void BuildSprite(Surface s, string name, ref TextureHandle h, ref GLSprite sprite)
        {
            if (s == null)
                return;

            h = new TextureHandle();
            h.filename = name;
            h.crc = Jalromex.Core.CRC.GetCrc32(h.filename);
            Jalromex.Filing.TextureLoader.Instance.Add(h, s);
            sprite = new GLSprite(s);
            sprite.Refresh();
            Batcher.Instance.Blitter((long)h.crc).GlMagFilter = Gl.GL_LINEAR;
            Batcher.Instance.Blitter((long)h.crc).GlMinFilter = Gl.GL_LINEAR;
            Batcher.Instance.Blitter((long)h.crc).GlDepthTest = false;
            Batcher.Instance.Blitter((long)h.crc).GlAlphaTest = false;
            Batcher.Instance.Blitter((long)h.crc).GlWriteToDepthBuffer = false;
            Batcher.Instance.AlphaBlitter((long)h.crc).GlMagFilter = Gl.GL_LINEAR;
            Batcher.Instance.AlphaBlitter((long)h.crc).GlMinFilter = Gl.GL_LINEAR;
            Batcher.Instance.AlphaBlitter((long)h.crc).GlDepthTest = false;
            Batcher.Instance.AlphaBlitter((long)h.crc).GlAlphaTest = false;            
        }

        /// <summary>
        /// Draws an axis-aligned square centred on position with half-side size * scale, mapped
        /// with the whole texture. The variables x and y hold the left and right X edges; a and b
        /// hold the top and bottom Y edges. For position (100, 50), size 10 and scale 2, s = 20,
        /// giving X 80 to 120 and Y 30 to 70. UVs are in texels from 0 to the width, which is also
        /// used for the height, so the texture is taken as square.
        /// </summary>
        public static void DrawSprite(TextureIndex index, Vector3f position, float size, float scale, ColorF col)
        {
            mDrawCols[0] = mDrawCols[1] = col;
            mDrawCols[2] = mDrawCols[3] = col;

            TextureResource t = mTextures[(int)index];
            float r = t.Surface.Width;
            long h = t.Handle.crc;

            // Size of a rect with this texture.
            float s = size * scale;

            // Draw rect using the number of segments specified.
            float x = position.X - s;
            float y = position.X + s;
            float a = position.Y - s;
            float b = position.Y + s;
            mDrawPoints[0].X = x;
            mDrawPoints[0].Y = a;

            mDrawPoints[1].X = y;
            mDrawPoints[1].Y = a;

            mDrawPoints[2].X = y;
            mDrawPoints[2].Y = b;

            mDrawPoints[3].X = x;
            mDrawPoints[3].Y = b;

            mDrawUVs[0].X = 0;
            mDrawUVs[0].Y = 0;

            mDrawUVs[1].X = r;
            mDrawUVs[1].Y = 0;

            mDrawUVs[2].X = r;
            mDrawUVs[2].Y = r;

            mDrawUVs[3].X = 0;
            mDrawUVs[3].Y = r;
            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);
        }

        /// <summary>
        /// Same colour at both ends.
        /// </summary>
        public static void DrawLine(Vector3f start, Vector3f end, ColorF col, float scale)
        {
            DrawLine(start, end, col, col, scale);
        }

        /// <summary>
        /// Builds a quad around the segment whose width is the Pixel texture width times scale. f
        /// is the direction scaled to the half-width, and pp and ppp are its two perpendiculars.
        /// For start (0,0), end (10,0) and scale 2: s = 1.5, f = (3,0), ppp = (0,3), pp = (0,-3),
        /// so the corners are (0,3), (10,3), (10,-3), (0,-3), a quad 6 wide. Texture X runs across
        /// the line, giving the soft edge of the Pixel texture, and colours blend from colstart to
        /// colend along it.
        /// </summary>
        public static void DrawLine(Vector3f start, Vector3f end, ColorF colstart, ColorF colend, float scale)
        {
            mDrawCols[0] = mDrawCols[3] = colstart;
            mDrawCols[2] = mDrawCols[1] = colend;

            float border = 0;
            // Get the texture that will be used to draw with.
            TextureResource t = mTextures[(int)TextureIndex.Pixel];
            Vector3f d = end - start;
            float r = t.Surface.Width;
            long h = t.Handle.crc; 
            float s = r / 2;
            Vector3f f = d;
            // Segments shorter than 0.001 have no usable direction and draw nothing.
            if (f.Length < 0.001f) return;
            f.Normalize();
            f = f * s * scale;
            r += border;
            Vector3f pp = new Vector3f(f.Y, -f.X, 0);
            Vector3f ppp = new Vector3f(-f.Y, f.X, 0);
            mDrawPoints[0] = ppp;
            mDrawPoints[0] += start;
            mDrawPoints[1] = ppp;
            mDrawPoints[1] += end;
            mDrawPoints[2] = pp;
            mDrawPoints[2] += end;
            mDrawPoints[3] = pp;
            mDrawPoints[3] += start;

            mDrawUVs[0].X = r;
            mDrawUVs[0].Y = border;

            mDrawUVs[1].X = r;
            mDrawUVs[1].Y = r;

            mDrawUVs[2].X = border;
            mDrawUVs[2].Y = r;

            mDrawUVs[3].X = border;
            mDrawUVs[3].Y = border;


            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);
        }

        /// <summary>
        /// Tapered version: the half-width is 1.5 * scalestart at start and 1.5 * scaleend at end.
        /// The end corners carry scaleend / scalestart in Z, so scalestart must be nonzero;
        /// scalestart 1 and scaleend 3 give half-widths 1.5 and 4.5, with Z = 3. The start corners
        /// take start.Z, because whole vectors are assigned.
        /// </summary>
        public static void DrawLine(Vector3f start, Vector3f end, ColorF colstart, ColorF colend, float scalestart, float scaleend)
        {
            mDrawCols[0] = mDrawCols[3] = colstart;
            mDrawCols[2] = mDrawCols[1] = colend;

            float border = 0;
            // Get the texture that will be used to draw with.
            TextureResource t = mTextures[(int)TextureIndex.Pixel];
            Vector3f d = end - start;
            float r = t.Surface.Width;
            long h = t.Handle.crc; 
            float s = r / 2;
            Vector3f f = d;
            if (f.Length < 0.001f) return;
            f.Normalize();
            f = f * s;
            r += border;
            Vector3f pp = new Vector3f(f.Y, -f.X, 0);
            Vector3f ppp = new Vector3f(-f.Y, f.X, 0);

            mDrawPoints[0] = ppp * scalestart;
            mDrawPoints[0] += start;
            mDrawPoints[1] = ppp * scaleend;
            mDrawPoints[1] += end;
            mDrawPoints[1].Z = scaleend / scalestart;
            mDrawPoints[2] = pp * scaleend;
            mDrawPoints[2] += end;
            mDrawPoints[2].Z = scaleend / scalestart;
            mDrawPoints[3] = pp * scalestart;
            mDrawPoints[3] += start;

            mDrawUVs[0].X = r;
            mDrawUVs[0].Y = border;

            mDrawUVs[1].X = r;
            mDrawUVs[1].Y = r;

            mDrawUVs[2].X = border;
            mDrawUVs[2].Y = r;

            mDrawUVs[3].X = border;
            mDrawUVs[3].Y = border;


            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);
        }
        
        /// <summary>
        /// Like the tapered line, but the half-width is half the chosen texture's width, scaled at
        /// each end. The whole texture is mapped with its X axis running from start to end, so a
        /// sprite is stretched along the segment.
        /// </summary>
        public static void DrawSprite(TextureIndex tex, Vector3f start, Vector3f end, ColorF colstart, ColorF colend, float scalestart, float scaleend)
        {
            mDrawCols[0] = mDrawCols[3] = colstart;
            mDrawCols[2] = mDrawCols[1] = colend;
            // Get the texture that will be used to draw with.
            TextureResource t = mTextures[(int)tex];
            Vector3f d = end - start;
            float r = t.Surface.Width;
            long h = t.Handle.crc;
            float s = r / 2;
            Vector3f f = d;
            if (f.Length < 0.001f) return;
            f.Normalize();
            f = f * s;
            Vector3f pp = new Vector3f(f.Y, -f.X, 0);
            Vector3f ppp = new Vector3f(-f.Y, f.X, 0);
            mDrawPoints[0] = ppp * scalestart;
            mDrawPoints[0] += start;
            mDrawPoints[1] = ppp * scaleend;
            mDrawPoints[1] += end;
            mDrawPoints[2] = pp * scaleend;
            mDrawPoints[2] += end;
            mDrawPoints[3] = pp * scalestart;
            mDrawPoints[3] += start;

            mDrawUVs[0].X = 0;
            mDrawUVs[0].Y = 0;

            mDrawUVs[1].X = r;
            mDrawUVs[1].Y = 0;

            mDrawUVs[2].X = r;
            mDrawUVs[2].Y = r;

            mDrawUVs[3].X = 0;
            mDrawUVs[3].Y = r;


            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);
        }

        /// <summary>
        /// Uses the Spot texture width for its thickness and sends the quad to EnergyMaskBlitter
        /// rather than a batcher handle. Corners 0 and 1 get colstart and 2 and 3 get colend, so
        /// the colour changes across the line's width, not along it.
        /// </summary>
        public static void DrawEnergyLine(Vector3f start, Vector3f end, ColorF colstart, ColorF colend, float scale)
        {
            mDrawCols[0] = mDrawCols[1] = colstart;
            mDrawCols[2] = mDrawCols[3] = colend;

            float border = 0;
            // Get the texture that will be used to draw with.
            TextureResource t = mTextures[(int)TextureIndex.Spot];
            Vector3f d = end - start;
            float r = t.Surface.Width;
            float s = r / 2;
            Vector3f f = d;
            if (f.Length < 0.001f) return;
            f.Normalize();
            f = f * s * scale;
            r += border;
            Vector3f pp = new Vector3f(f.Y, -f.X, 0);
            Vector3f ppp = new Vector3f(-f.Y, f.X, 0);
            mDrawPoints[0] = ppp;
            mDrawPoints[0] += start;
            mDrawPoints[1] = ppp;
            mDrawPoints[1] += end;
            mDrawPoints[2] = pp;
            mDrawPoints[2] += end;
            mDrawPoints[3] = pp;
            mDrawPoints[3] += start;

            mDrawUVs[0].X = r;
            mDrawUVs[0].Y = border;

            mDrawUVs[1].X = r;
            mDrawUVs[1].Y = r;

            mDrawUVs[2].X = border;
            mDrawUVs[2].Y = r;

            mDrawUVs[3].X = border;
            mDrawUVs[3].Y = border;

            EnergyMaskBlitter.Draw(mDrawPoints, mDrawUVs, mDrawCols);
        }
        
        /// <summary>
        /// Nine-slice box. The texture is split at half its width. The four corners are
        /// border-sized quads outside the box that sample full texture quadrants. The edges and the
        /// centre stretch a single texel row, column or point at half. On the 32-pixel UIWindow
        /// texture with border 4, each corner draws a 4x4 quad from a 16x16 quadrant, and the outer
        /// size is the box grown by 4 on every side.
        /// </summary>
        public static void DrawBox(TextureIndex index, float border, RectangleF box, ColorF colour)
        {
            mDrawCols[0] = mDrawCols[1] = colour;
            mDrawCols[2] = mDrawCols[3] = colour;

            TextureResource t = GetTextureResource(index);
            long h = t.Handle.crc;
            float size = t.Surface.Width;
            float half = size / 2;

            //top left corners
            mDrawPoints[0].X = box.Left;
            mDrawPoints[0].Y = box.Top;
            mDrawPoints[0].X -= border;
            mDrawPoints[0].Y -= border;
            mDrawPoints[1].X = box.Left;
            mDrawPoints[1].Y = box.Top;
            mDrawPoints[1].Y -= border;
            mDrawPoints[2].X = box.Left;
            mDrawPoints[2].Y = box.Top;
            mDrawPoints[3].X = box.Left;
            mDrawPoints[3].Y = box.Top;
            mDrawPoints[3].X -= border;

            mDrawUVs[0].X = 0;
            mDrawUVs[0].Y = 0;
            mDrawUVs[1].X = half;
            mDrawUVs[1].Y = 0;
            mDrawUVs[2].X = half;
            mDrawUVs[2].Y = half;
            mDrawUVs[3].X = 0;
            mDrawUVs[3].Y = half;

            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);

            // Top Edge
            mDrawPoints[0].X = box.Left;
            mDrawPoints[0].Y = box.Top;
            mDrawPoints[0].Y -= border;
            mDrawPoints[1].X = box.Right;
            mDrawPoints[1].Y = box.Top;
            mDrawPoints[1].Y -= border;
            mDrawPoints[2].X = box.Right;
            mDrawPoints[2].Y = box.Top;
            mDrawPoints[3].X = box.Left;
            mDrawPoints[3].Y = box.Top;

            // The UV X is fixed at half and Y runs from 0 to half, so one texel column is
            // stretched along the top edge.
            mDrawUVs[0].X = half;
            mDrawUVs[0].Y = 0;
            mDrawUVs[1].X = half;
            mDrawUVs[1].Y = 0;
            mDrawUVs[2].X = half;
            mDrawUVs[2].Y = half;
            mDrawUVs[3].X = half;
            mDrawUVs[3].Y = half;

            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);


            // TopRight corners
            mDrawPoints[0].X = box.Right;
            mDrawPoints[0].Y = box.Top;
            mDrawPoints[0].Y -= border;
            mDrawPoints[1].X = box.Right;
            mDrawPoints[1].Y = box.Top;
            mDrawPoints[1].Y -= border;
            mDrawPoints[1].X += border;
            mDrawPoints[2].X = box.Right;
            mDrawPoints[2].Y = box.Top;
            mDrawPoints[2].X += border;
            mDrawPoints[3].X = box.Right;
            mDrawPoints[3].Y = box.Top;

            mDrawUVs[0].X = half;
            mDrawUVs[0].Y = 0;
            mDrawUVs[1].X = size;
            mDrawUVs[1].Y = 0;
            mDrawUVs[2].X = size;
            mDrawUVs[2].Y = half;
            mDrawUVs[3].X = half;
            mDrawUVs[3].Y = half;

            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);


            // Left Edge
            mDrawPoints[0].X = box.Left;
            mDrawPoints[0].Y = box.Top;
            mDrawPoints[0].X -= border;
            mDrawPoints[1].X = box.Left;
            mDrawPoints[1].Y = box.Top;
            mDrawPoints[2].X = box.Left;
            mDrawPoints[2].Y = box.Bottom;
            mDrawPoints[3].X = box.Left;
            mDrawPoints[3].Y = box.Bottom;
            mDrawPoints[3].X -= border;

            mDrawUVs[0].X = 0;
            mDrawUVs[0].Y = half;
            mDrawUVs[1].X = half;
            mDrawUVs[1].Y = half;
            mDrawUVs[2].X = half;
            mDrawUVs[2].Y = half;
            mDrawUVs[3].X = 0;
            mDrawUVs[3].Y = half;

            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);

            // Centre: all four UVs sit at (half, half), so the box interior is one texel's colour.
            mDrawPoints[0].X = box.Left;
            mDrawPoints[0].Y = box.Top;
            mDrawPoints[1].X = box.Right;
            mDrawPoints[1].Y = box.Top;
            mDrawPoints[2].X = box.Right;
            mDrawPoints[2].Y = box.Bottom;
            mDrawPoints[3].X = box.Left;
            mDrawPoints[3].Y = box.Bottom;


            mDrawUVs[0].X = half;
            mDrawUVs[0].Y = half;
            mDrawUVs[1].X = half;
            mDrawUVs[1].Y = half;
            mDrawUVs[2].X = half;
            mDrawUVs[2].Y = half;
            mDrawUVs[3].X = half;
            mDrawUVs[3].Y = half;

            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);

            // Right Edge
            mDrawPoints[0].X = box.Right;
            mDrawPoints[0].Y = box.Top;
            mDrawPoints[1].X = box.Right;
            mDrawPoints[1].Y = box.Top;
            mDrawPoints[1].X += border;
            mDrawPoints[2].X = box.Right;
            mDrawPoints[2].Y = box.Bottom;
            mDrawPoints[2].X += border;
            mDrawPoints[3].X = box.Right;
            mDrawPoints[3].Y = box.Bottom;

            mDrawUVs[0].X = half;
            mDrawUVs[0].Y = half;
            mDrawUVs[1].X = size;
            mDrawUVs[1].Y = half;
            mDrawUVs[2].X = size;
            mDrawUVs[2].Y = half;
            mDrawUVs[3].X = half;
            mDrawUVs[3].Y = half;

            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);

            // Bottom left corners
            mDrawPoints[0].X = box.Left;
            mDrawPoints[0].Y = box.Bottom;
            mDrawPoints[0].X -= border;
            mDrawPoints[1].X = box.Left;
            mDrawPoints[1].Y = box.Bottom;
            mDrawPoints[2].X = box.Left;
            mDrawPoints[2].Y = box.Bottom;
            mDrawPoints[2].Y += border;
            mDrawPoints[3].X = box.Left;
            mDrawPoints[3].Y = box.Bottom;
            mDrawPoints[3].X -= border;
            mDrawPoints[3].Y += border;

            mDrawUVs[0].X = 0;
            mDrawUVs[0].Y = half;
            mDrawUVs[1].X = half;
            mDrawUVs[1].Y = half;
            mDrawUVs[2].X = half;
            mDrawUVs[2].Y = size;
            mDrawUVs[3].X = 0;
            mDrawUVs[3].Y = size;

            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);

            // Bottom edge, the mirror of the top edge, sampling the column at half from half to
            // size.
            mDrawPoints[0].X = box.Left;
            mDrawPoints[0].Y = box.Bottom;
            mDrawPoints[1].X = box.Right;
            mDrawPoints[1].Y = box.Bottom;
            mDrawPoints[2].X = box.Right;
            mDrawPoints[2].Y = box.Bottom;
            mDrawPoints[2].Y += border;
            mDrawPoints[3].X = box.Left;
            mDrawPoints[3].Y = box.Bottom;
            mDrawPoints[3].Y += border;

            mDrawUVs[0].X = half;
            mDrawUVs[0].Y = half;
            mDrawUVs[1].X = half;
            mDrawUVs[1].Y = half;
            mDrawUVs[2].X = half;
            mDrawUVs[2].Y = size;
            mDrawUVs[3].X = half;
            mDrawUVs[3].Y = size;

            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);


            //Bottom right corners
            mDrawPoints[0].X = box.Right;
            mDrawPoints[0].Y = box.Bottom;
            mDrawPoints[1].X = box.Right;
            mDrawPoints[1].Y = box.Bottom;
            mDrawPoints[1].X += border;
            mDrawPoints[2].X = box.Right;
            mDrawPoints[2].Y = box.Bottom;
            mDrawPoints[2].X += border;
            mDrawPoints[2].Y += border;
            mDrawPoints[3].X = box.Right;
            mDrawPoints[3].Y = box.Bottom;
            mDrawPoints[3].Y += border;

            mDrawUVs[0].X = half;
            mDrawUVs[0].Y = half;
            mDrawUVs[1].X = size;
            mDrawUVs[1].Y = half;
            mDrawUVs[2].X = size;
            mDrawUVs[2].Y = size;
            mDrawUVs[3].X = half;
            mDrawUVs[3].Y = size;

            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);


        }

        /// <summary>
        /// Draws a filled circle at 70% of size with the given colour at alpha 0.65, then a white
        /// Spot glow at full size on top.
        /// </summary>
        public static void DrawCore(Vector3f position, float size, ColorF col)
        {
            col.A = 0.65f;
            DrawSprite(TextureIndex.CircleFill, position, size * 0.7f, 1f, col);
            DrawSprite(TextureIndex.Spot, position, size, 1f, new ColorF(1, 1, 1, 1));
        }

        /// <summary>
        /// Draws three quads along the segment. The start cap reaches half the texture width times
        /// scale back from start and samples the left half of the texture. The body from start to
        /// end samples only the centre column. The end cap reaches the same distance past end and
        /// samples from the centre to the right edge. The caps use half the colour's alpha and the
        /// body uses the full alpha. For a 64-pixel texture at scale 0.5, each cap reaches 16 units
        /// beyond its end and the line is 32 wide.
        /// </summary>
        public static void DrawTexturedLine2(TextureIndex tex, Vector3f start, Vector3f end, float scale, ColorF col)
        {
            TextureResource t = GetTextureResource(tex);
            float astart = col.A;
            Vector3f d = end - start;
            float r = t.Surface.Width;
            long h = t.Handle.crc; 
            float s = r / 2;

            Vector3f f = d;
            if (f.Length < 0.001f) return;
            f.Normalize();
            f = f * s * scale;
            float border = 0;
            r += border;
            s += border;
            Vector3f g = f * -1;
            Vector3f pp = new Vector3f(f.Y, -f.X, 0);
            Vector3f ppp = new Vector3f(-f.Y, f.X, 0);
            mDrawPoints[0] = g;
            mDrawPoints[0] += ppp;
            mDrawPoints[0] += start;
            mDrawPoints[1] = ppp;
            mDrawPoints[1] += start;
            mDrawPoints[2] = pp;
            mDrawPoints[2] += start;
            mDrawPoints[3] = g;
            mDrawPoints[3] += pp;
            mDrawPoints[3] += start;

            mDrawUVs[0].X = border;
            mDrawUVs[0].Y = border;

            mDrawUVs[1].X = s;
            mDrawUVs[1].Y = border;

            mDrawUVs[2].X = s;
            mDrawUVs[2].Y = r;

            mDrawUVs[3].X = border;
            mDrawUVs[3].Y = r;

            col.A = astart / 2;
            mDrawCols[0] = mDrawCols[1] = col;
            mDrawCols[2] = mDrawCols[3] = col;
            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);

            // The body reuses the cap's inner edge: its far corners are those points moved by d,
            // and its UVs all sit on the centre column.
            mDrawPoints[0] = mDrawPoints[1] + d;
            mDrawPoints[3] = mDrawPoints[2] + d;
            mDrawUVs[0] = mDrawUVs[1];
            mDrawUVs[3] = mDrawUVs[2];
            col.A = astart;
            mDrawCols[0] = mDrawCols[1] = col;
            mDrawCols[2] = mDrawCols[3] = col;
            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);
            
            mDrawPoints[1] = f;
            mDrawPoints[1] += ppp;
            mDrawPoints[1] += end;
            mDrawPoints[2] = f;
            mDrawPoints[2] += pp;
            mDrawPoints[2] += end;

            mDrawUVs[1].X = r;
            mDrawUVs[1].Y = 0.5f;

            mDrawUVs[2].X = r;
            mDrawUVs[2].Y = r;

            col.A = astart/2;
            mDrawCols[0] = mDrawCols[1] = col;
            mDrawCols[2] = mDrawCols[3] = col;
            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);
        }

        /// <summary>
        /// Same three-quad cap, body and cap layout as DrawTexturedLine2, but every quad uses col
        /// unchanged.
        /// </summary>
        public static void DrawTexturedLine(TextureIndex tex, Vector3f start, Vector3f end, float scale, ColorF col)
        {
            mDrawCols[0] = mDrawCols[1] = col;
            mDrawCols[2] = mDrawCols[3] = col;

            // Get the texture that will be used to draw with.
            TextureResource t = GetTextureResource(tex);
            Vector3f d = end - start;
            float r = t.Surface.Width;
            long h = t.Handle.crc; 
            float s = r / 2;

            Vector3f f = d;
            if (f.Length < 0.001f) return;
            f.Normalize();
            f = f * s * scale;
            float border = 0;
            r += border;
            s += border;
            Vector3f g = f * -1;
            Vector3f pp = new Vector3f(f.Y, -f.X, 0);
            Vector3f ppp = new Vector3f(-f.Y, f.X, 0);
            mDrawPoints[0] = g;
            mDrawPoints[0] += ppp;
            mDrawPoints[0] += start;
            mDrawPoints[1] = ppp;
            mDrawPoints[1] += start;
            mDrawPoints[2] = pp;
            mDrawPoints[2] += start;
            mDrawPoints[3] = g;
            mDrawPoints[3] += pp;
            mDrawPoints[3] += start;

            mDrawUVs[0].X = border;
            mDrawUVs[0].Y = border;

            mDrawUVs[1].X = s;
            mDrawUVs[1].Y = border;

            mDrawUVs[2].X = s;
            mDrawUVs[2].Y = r;

            mDrawUVs[3].X = border;
            mDrawUVs[3].Y = r;


            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);

            mDrawPoints[0] = mDrawPoints[1] + d;
            mDrawPoints[3] = mDrawPoints[2] + d;
            mDrawUVs[0] = mDrawUVs[1];
            mDrawUVs[3] = mDrawUVs[2];
            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);
            
            mDrawPoints[1] = f;
            mDrawPoints[1] += ppp;
            mDrawPoints[1] += end;
            mDrawPoints[2] = f;
            mDrawPoints[2] += pp;
            mDrawPoints[2] += end;

            mDrawUVs[1].X = r;
            mDrawUVs[1].Y = 0.5f;

            mDrawUVs[2].X = r;
            mDrawUVs[2].Y = r;

            mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);
        }
        
        public static void DrawPolyLine(TextureResource t, Vector3f[] points, ColorF col, float scale)
        {
        }

        /// <summary>
        /// Strokes a closed outline through the first numSegments points; points must hold at least
        /// that many. Each joint gets a miter offset: L and M are the unit incoming and outgoing
        /// edges, and the offset runs along M - L with length s * scale / cos(half the turn angle),
        /// so the stroke stays the same width through the corner. On a right-angled square, P is
        /// about 0.707 and the offset is about 1.414 * s * scale. A zero-length edge stops the
        /// whole drawing there.
        /// </summary>
        public static void DrawPolygon(TextureIndex tex, Vector3f[] points, int numSegments, ColorF col, float scale)
        {
            // Get the texture that will be used to draw with.
            TextureResource t = GetTextureResource(tex);
            float r = t.Surface.Width;
            long h = t.Handle.crc; 
            float s = r / 2;
            float border = 0;
            r += border;
            s += border;

            ColorF col1 = col, col2 = col, col3 = col, col4 = col;
            mDrawCols[0] = col1; mDrawCols[1] = col2;
            mDrawCols[2] = col3; mDrawCols[3] = col4;


            Vector3f prev = new Vector3f();
            mDrawUVs[1].X = s;
            mDrawUVs[1].Y = border;
            mDrawUVs[2].X = s;
            mDrawUVs[2].Y = r;
            mDrawUVs[0] = mDrawUVs[1];
            mDrawUVs[3] = mDrawUVs[2];
            
            for (int lp = 0; lp < numSegments + 2; ++lp)
            {
                int I = lp;
                if (I >= numSegments)
                    I -= numSegments;
                int J = I + 1;
                if (J >= numSegments)
                    J -= numSegments;
                int K = J + 1;
                if (K >= numSegments)
                    K -= numSegments;
                Vector3f p1 = points[I];
                Vector3f p2 = points[J];
                Vector3f p3 = points[K];
                Vector3f L = p2 - p1;
                Vector3f M = p3 - p2;
                if (L.Length < 0.001f ) return;
                if (M.Length < 0.001f ) return;
                L.Normalize();
                M.Normalize();
                float N = L.DotProduct(M);
                double O = (double)Math.Acos(N);
                float P = (float)Math.Cos(O * 0.5);
                // Keeps the divisor away from zero on very sharp turns, capping the miter at 100
                // times the half-width.
                if (P > -0.01f && P < 0.01f)
                    P = 0.01f * Math.Sign(P);
                M -= L;
                M.Normalize();
                M *= s * scale / P;

                if (lp == 0)
                    prev = M;

                if(lp > 1)
                {
                    // When the two miters point to opposite sides, the signs at p2 are swapped so
                    // that the quad's corners stay on matching sides and the quad does not twist.
                    if(prev.DotProduct(M) < 0)
                    {
                        mDrawPoints[0] = p1 + prev;
                        mDrawPoints[1] = p2 - M;
                        mDrawPoints[3] = p1 - prev;
                        mDrawPoints[2] = p2 + M;
                    }
                    else
                    {
                        mDrawPoints[0] = p1 + prev;
                        mDrawPoints[1] = p2 + M;
                        mDrawPoints[3] = p1 - prev;
                        mDrawPoints[2] = p2 - M;
                    }
                    mBatcher.Draw(h, mDrawPoints, mDrawUVs, mDrawCols);
                }
                prev = M;
            }
        }

        /// <summary>
        /// Draws a tapered line in immediate-mode GL instead of through the batcher, with a fixed
        /// width of 0.75 times the scales. Each corner's Z is sent as the q texture coordinate, so
        /// GL divides s and t by it per fragment. This is projective interpolation across a
        /// trapezoid: 1 at the start and scaleend / scalestart at the end. Corner 1's X coordinate
        /// is pre-multiplied by that ratio.
        /// </summary>
        public static void DrawLineTest(Vector3f start, Vector3f end, ColorF colstart, ColorF colend, float scalestart, float scaleend)
        {
	        mDrawCols[0] = mDrawCols[3] = colstart;
	        mDrawCols[2] = mDrawCols[1] = colend;
	        
	        float border = 0;
	        // Get the texture that will be used to draw with.
	        TextureResource t = mTextures[(int)TextureIndex.Pixel];
	        Vector3f d = end - start;
	        float r = 0.75f;
	        float s = r / 2;
	        Vector3f f = d;
	        if (f.Length < 0.001f) return;
	        f.Normalize();
	        f *= s;
	        r += border;
	        Vector3f pp = new Vector3f(f.Y, -f.X, 0);
	        Vector3f ppp = new Vector3f(-f.Y, f.X, 0);
	        
	        mDrawPoints[0] = ppp * scalestart;
	        mDrawPoints[0] += start;
	        mDrawPoints[0].Z = 1;
	        mDrawPoints[1] = ppp * scaleend;
	        mDrawPoints[1] += end;
	        mDrawPoints[1].Z = scaleend / scalestart;
	        mDrawPoints[2] = pp * scaleend;
	        mDrawPoints[2] += end;
	        mDrawPoints[2].Z = scaleend / scalestart;
	        mDrawPoints[3] = pp * scalestart;
	        mDrawPoints[3] += start;
	        mDrawPoints[3].Z = 1;
	        // Hack.
	        mDrawUVs[0].X = r;
	        mDrawUVs[0].Y = border;
	        
	        mDrawUVs[1].X = r * mDrawPoints[1].Z;
	        mDrawUVs[1].Y = r;
	        
	        mDrawUVs[2].X = border;
	        mDrawUVs[2].Y = r;
	        
	        mDrawUVs[3].X = border;
	        mDrawUVs[3].Y = border;
	        
	        
			// lets make our hack
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_ALPHA_TEST);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, t.Sprite.TextureId);
            Gl.glBegin(Gl.GL_QUADS);
            for(int i=0; i<4; ++i)
            { 
                Gl.glTexCoord4f(mDrawUVs[i].X, mDrawUVs[i].Y, 0, mDrawPoints[i].Z);
                Gl.glColor4f(mDrawCols[i].R, mDrawCols[i].G, mDrawCols[i].B, mDrawCols[i].A);
                Gl.glVertex3f(mDrawPoints[i].X, mDrawPoints[i].Y, 0);
            }
            Gl.glEnd();
        }

		/// <summary>
		/// Used as the window caption by the constructor, OnResize and SetFullScreen.
		/// </summary>
		public static string Title {
			get { return "Dyson"; }
		}

        /// <summary>
        /// Receives every UI message through the event PostPregenerationInit attaches. Each listed
        /// type breaks with no action, and other types fall through the switch, so messages have no
        /// effect here.
        /// </summary>
        public void MessageHandler(Widget sender, Message message)
        {
	        switch (message.Type)
	        {
	        case MessageType.Clicked:
			    break;
	        case MessageType.Selection:
			    break;
	        case MessageType.Show:
			    break;
	        case MessageType.Hide:
			    break;
	        case MessageType.PropertyChanged:
			    break;
			}
        }
    }
}
