/*
 * Finds the data folder and makes it the working directory, then runs a single game instance over
 * SDL with an OpenGL window. Construction fixes the working folder, the window centring variable
 * and the video mode in that order, and Run registers SDL event handlers and blocks in the event
 * loop. Each tick refreshes the shared static mouse and keyboard state, handles Alt+Enter
 * fullscreen switching, and then calls Update, PreRender, Render and PostRender in turn. Video
 * mode changes go through SetVideoMode, which redoes the OpenGL viewport and raises the static
 * OnVideoResize callback.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Audio;

using Jalromex.Maths;
using Jalromex.Debugging;
using Jalromex.Input;
using Tao.OpenGl;

namespace Jalromex.Core
{
    public abstract class Program
    {
        /// <summary>
        /// This is read from the base constructor, before the derived constructor body runs, so an
        /// override must not depend on fields that body sets.
        /// </summary>
        public abstract string KnownResourceFilename { get; }
        private string mDataPath = "";
        public Program()
        {
            SetupDataPath(KnownResourceFilename);
            // Set after the data path search but before Game's constructor sets the video mode, so
            // SDL sees it when the window is created.
            System.Environment.SetEnvironmentVariable("SDL_VIDEO_CENTERED", "1", EnvironmentVariableTarget.Process);
        }
        
        protected void SetupDataPath(string testFilename)
        {
            bool found = false;
            // Tries the current folder and then up to five parent levels; for example, the third
            // attempt checks "../../" plus the file name.
            for (int i = 0; i < 6; ++i)
            {
                if (File.Exists(Path.Combine(mDataPath, testFilename)) == false)
                {
                    mDataPath = "../" + mDataPath;
                }
                else
                {
                    found = true;
                    break;
                }
            }
            // After six misses the search stops and throws instead of changing the working
            // directory.
            if (found == false)
            {
                throw new FileNotFoundException();
            }
            if (mDataPath != "")
            {
                Directory.SetCurrentDirectory(mDataPath);
            }
            else
            {
                Directory.SetCurrentDirectory(".");
            }
        }

        public static string DataPath
        {
            get 
            {
                throw new Exception("Jalromex.Core.Program.DataPath has been deprecated. The application working folder should "
                    + "now be automatically set. No calls to DataPath should be necessary.");
            }
        }



        public delegate void OnVideoResizeEvent();
        /// <summary>
        /// Static callback raised at the end of every SetVideoMode call, so subscribers hear about
        /// the initial mode, resizes and fullscreen toggles.
        /// </summary>
        public static OnVideoResizeEvent OnVideoResize = null;
    }

    /// <summary>
    /// Wraps the (s)dl goop a bit.
    /// </summary>
    public abstract class Game : Program
    {

        #region static data members
        /// <summary>
        /// Set by the first Game constructor; any later construction throws.
        /// </summary>
        private static Game mInstance = null;
        private static MouseStateRecorder mMouse = new MouseStateRecorder();
        private static KeyboardStateRecorder mKeyboard = new KeyboardStateRecorder();
        #endregion

        #region data members
        private int mScreenWidthMin = 320;
        private int mScreenHeightMin = 240;
        private int mScreenWidth;
        private int mScreenHeight;
        private bool mFullscreen = false;
        private bool mResizeable = false;
        /// <summary>
        /// When true, GLSetup keeps the viewport size from ResetVideoMode and only centres it in
        /// the window.
        /// </summary>
        private bool mLockViewportSize = true;
        private int mViewportWidth;
        private int mViewportHeight;
        private int mViewportOffsetX;
        private int mViewportOffsetY;
        private bool mQuit = false;

        private static TickEventArgs mTickArgs;

        /// <summary>
        /// Windowed size saved when switching to fullscreen and restored when switching back.
        /// </summary>
        private int mStoredWindowScreenWidth;
        private int mStoredWindowScreenHeight;
        #endregion

        #region public properties
        public abstract string Title { get; }
        public static Game Instance { get { return mInstance; } }
        public int ScreenWidthMin{set {mScreenWidthMin = value;}}
        public int ScreenHeightMin{set {mScreenHeightMin = value;}}
        public int ScreenWidth{get{return mScreenWidth;}}
        public int ScreenHeight{get{return mScreenHeight;}}
        public int ViewportWidth{get{return mViewportWidth;}}
        public int ViewportHeight{get{return mViewportHeight;}}
        public int ViewportOffsetX { get { return mViewportOffsetX; } }
        public int ViewportOffsetY { get { return mViewportOffsetY; } }
        
        public static MouseStateRecorder Mouse { get { return mMouse; } }
        public static KeyboardStateRecorder Keys { get { return mKeyboard; } }
        public static TickEventArgs TickArgs { get { return mTickArgs; } }
        #endregion

        #region constructor
        /// <summary>
        /// Ctor.
        /// </summary>
        public Game(int screenWidth, int screenHeight, bool fullscreen, bool resizeable)
        {
            if (mInstance != null) throw new Exception("Only allowed one Game.");
            mInstance = this;

            // Makes number formatting and parsing on this thread use the invariant culture,
            // whatever the machine's locale.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

            ResetVideoMode(screenWidth, screenHeight, fullscreen, resizeable);
        }
        #endregion

        #region public methods
        /// <summary>
        /// Run our test. Returns when complete.
        /// </summary>
        public void Run()
        {
            // Runs before the handlers are registered, so subclass setup is done before the first
            // tick arrives.
            Initialise(); // subclass init

            // register events we listen to
            Events.Quit += new EventHandler<QuitEventArgs>(Quit);
            Events.Tick += new EventHandler<TickEventArgs>(OnTick);
            Events.VideoResize += new EventHandler<VideoResizeEventArgs>(OnResize);

            Events.Fps = 60;
            Events.TargetFps = 60;
            // Blocks until Events.QuitApplication is called, so code after Run does not execute
            // while the game is running.
            Events.Run();
        }


        public void ResetVideoMode(int screenWidth, int screenHeight)
        {
            ResetVideoMode(screenWidth, screenHeight, mFullscreen, mResizeable);
        }

        /// <summary>
        /// Resets the viewport to the full screen size and locks it only for non-resizeable
        /// windows.
        /// </summary>
        protected void ResetVideoMode(int screenWidth, int screenHeight, bool fullscreen, bool resizeable)
        {
            mStoredWindowScreenHeight = mScreenHeight = screenHeight;
            mStoredWindowScreenWidth = mScreenWidth = screenWidth;

            mViewportWidth = mScreenWidth;
            mViewportHeight = mScreenHeight;

            mFullscreen = fullscreen;
            mResizeable = resizeable;
            mLockViewportSize = !mResizeable;

            SetVideoMode();
        }

        /// <summary>
        /// Subclass init.
        /// </summary>
        public virtual void Initialise()
        {
            // Overrides that do not call the base method skip this mixer setup.
            Mixer.Initialize();
        }

        private void OnResize(object sender, VideoResizeEventArgs args)
        {           
            // Clamps to the minimum first and the working area second, so the working area wins
            // when it is smaller; for example, a requested 2500 wide on a 1920 wide working area
            // becomes 1920.
            mScreenWidth = Math.Max(mScreenWidthMin, args.Width);
            mScreenHeight = Math.Max(mScreenHeightMin, args.Height);

            mScreenWidth = Math.Min(mScreenWidth, Screen.PrimaryScreen.WorkingArea.Width);
            mScreenHeight = Math.Min(mScreenHeight, Screen.PrimaryScreen.WorkingArea.Height);

            SetVideoMode();
        }

        /// <summary>
        /// Subclass shutdown.
        /// </summary>
        public virtual void Shutdown()
        {
        }

        /// <summary>
        /// SDL quit event handler that forwards to the public Quit.
        /// </summary>
        private void Quit(object sender, QuitEventArgs e)
        {
            Quit();
        }

        /// <summary>
        /// Shutdown runs first, and mQuit is set before the loop is stopped so any later tick
        /// returns at once.
        /// </summary>
        public void Quit()
        {
            Shutdown();
            mQuit = true;
            Events.QuitApplication();
        }

        protected void SetVideoMode()
        {
            // The resizeable flag is passed only for windowed modes.
            SdlDotNet.Graphics.Video.SetVideoMode(mScreenWidth, mScreenHeight, 32,
                mFullscreen == false && mResizeable, 
                true, // Present only. Needed when using SetViewport? GLSwapBuffers.
                mFullscreen, // fullscreen?
                true, // open gl
                true);
            // In fullscreen SDL may pick a different size, so the actual surface size replaces the
            // requested one.
            if (mFullscreen)
            {
                mScreenWidth = Video.Screen.Width;
                mScreenHeight = Video.Screen.Height;
            }
            string s = "Changing video mode to " + mScreenWidth + "x" + mScreenHeight + " 32 bit";
            if (mFullscreen) s += " fullscreen";
            s += ".";
            Console.WriteLine(s);

            GLSetup();
            

            SdlDotNet.Graphics.Video.WindowCaption = Title;

            if (OnVideoResize != null)
            {
                OnVideoResize();
            }
        }

        /// <summary>
        /// Overrides should call the base method to keep the viewport and offsets in step with the
        /// screen.
        /// </summary>
        public virtual void GLSetup()
        {
            Jalromex.Drawing.GLSurface.Mode2D = true;

            if (!mLockViewportSize)
            {
                mViewportWidth = ScreenWidth;
                mViewportHeight = ScreenHeight;
            }
            int w = mViewportWidth, h = mViewportHeight;
            int orthoCenterX = ScreenWidth / 2;
            int orthoCenterY = ScreenHeight / 2;

            // Centres the viewport in the window; for example, a 1024x768 screen with an 800x600
            // viewport gives offsets 112,84.
            mViewportOffsetX = orthoCenterX - w / 2;
            mViewportOffsetY = orthoCenterY - h / 2;

            Console.WriteLine("Setting viewport at " + mViewportOffsetX + "," + mViewportOffsetY + " with size " + w + "," + h + ".");

            string extensions = Tao.OpenGl.Gl.glGetString(Gl.GL_EXTENSIONS);
            Console.WriteLine(extensions);
            bool multiTextEnabled = extensions.Contains("GL_ARB_multitexture");


            int[] temp = new int[1];
            Tao.OpenGl.Gl.glGetIntegerv(Gl.GL_MAX_TEXTURE_UNITS_ARB, temp);
            int textureUnitsAvail = temp[0];
            Console.WriteLine("Texture Units available = " + textureUnitsAvail);

            Gl.glViewport(mViewportOffsetX, mViewportOffsetY, w, h);
            
        }

        private void OnTick(object sender, TickEventArgs args)
        {
            if (mQuit) return;
            mTickArgs = args;
            mMouse.Update();
            // Shifts mouse coordinates by the viewport offset so they line up with the centred
            // viewport.
            mMouse.X += mViewportOffsetX;
            mMouse.Y += mViewportOffsetY;

            mKeyboard.Update();

            // calc elapsed time
            float time = args.SecondsElapsed;
            float timeMs = time * 1000.0f;

            // bit hacky, but it's handy to have fullscreen shortcut keys.
            if ((mKeyboard.KeyHeld(SdlDotNet.Input.Key.LeftAlt) || mKeyboard.KeyHeld(SdlDotNet.Input.Key.RightAlt))
                && mKeyboard.KeyJustPressed(SdlDotNet.Input.Key.Return))
            {
                // Alt+Enter flips fullscreen; the windowed size is stored before changing and
                // restored when leaving fullscreen.
                mFullscreen = !mFullscreen;
      
                if (mFullscreen)
                {
                    mStoredWindowScreenWidth = mScreenWidth;
                    mStoredWindowScreenHeight = mScreenHeight;

                    // special check for 4:3 screens...
                    Size[] modes = SdlDotNet.Graphics.Video.ListModes();
                    // Uses the last listed mode. If its aspect ratio is exactly 4:3, the windowed
                    // size is kept as the request and SetVideoMode then takes the actual
                    // fullscreen surface size.
                    int lastModeIndex = modes.Length - 1;
                    float aspect = modes[lastModeIndex].Width / (float)modes[lastModeIndex].Height;
                    if (aspect != 4.0f/3.0f)
                    {
                        mScreenWidth = modes[lastModeIndex].Width;
                        mScreenHeight = modes[lastModeIndex].Height;
                    }
                    
                }
                else
                {
                    mScreenWidth = mStoredWindowScreenWidth;
                    mScreenHeight = mStoredWindowScreenHeight;
                }
                
                SetVideoMode();
            }
    
            Update(time);
            // Checked again so that quitting during Update skips rendering for that tick.
            if (mQuit) return;
            PreRender();
            Render();

            PostRender();
        }

        /// <summary>
        /// Call game update logic. Time is in seconds.
        /// </summary>
        /// <param name="time">Time in seconds.</param>
        public virtual void Update(float time)
        {
        }

        public virtual void Render()
        {
        }

        protected virtual void PreRender()
        {
            
            // Clear the colour and depth buffers
            Tao.OpenGl.Gl.glDepthMask(true);
            // glClear respects the depth mask, so the mask is enabled first or the depth buffer
            // would not be cleared.
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
        }

        protected virtual void PostRender()
        {
            // Vector and debug text are drawn after Render so they appear on top, and the buffers
            // are then swapped to show the frame.
            VectorRenderer.Render();
            DebugText.Render();
            Video.GLSwapBuffers();
        }
        #endregion
    }
}
