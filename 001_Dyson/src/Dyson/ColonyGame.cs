/*
 * Builds and runs one level of an asteroid-belt strategy game, with its world state, per-frame
 * update and rendering. The constructor loads the level, shuffles faction colours, creates empires
 * and AIs, scatters and links the asteroids, and places each faction's starting base and
 * seedlings. It then sizes a square grid of spatial buckets from the asteroid extent. Update runs
 * every frame and settles camera, dialogs and pause; unless paused it calls GameUpdate, which
 * scales the time step and advances the level, AIs, network, asteroids and object pools. Render
 * draws the entities held in buckets near the screen, then screen-space overlays. The static
 * faction count, rendering mask and colour table are shared by all instances and are filled by
 * CreateFactions and RandomiseTeamColours.
 */
using System;
using System.Collections.Generic;
using Tao.OpenGl;
using SdlDotNet;
using System.Drawing;
using SdlDotNet.Input;
using Jalromex.Maths;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.UI;
using Jalromex.Debugging;
using SdlDotNet.Graphics;

namespace Dyson
{
    /// <summary>
    /// Game.Instance.ColonyGame is pointed at the instance during construction, and Shutdown
    /// removes the UI windows the constructor added.
    /// </summary>
    internal class ColonyGame
    {
        /// <summary>
        /// Only the first call starts the one-second fade, so repeated calls from Update do not
        /// restart it. Update returns true once mQuit is set and the fader reports ready.
        /// </summary>
        public void Quit()
        {
            if (!mQuit)
                Game.Instance.Fader.FadeOut(1.0f);
            mQuit = true;
        }

        /// <summary>
        /// Set by Quit and never cleared; Update combines it with the fader state to report that
        /// the game may be torn down.
        /// </summary>
        private bool mQuit;

        /// <summary>
        /// Multiplier applied to every clamped time step in GameUpdate. It starts at 1, and the
        /// keypad keys move it between 1 and 30 when debug menus are enabled.
        /// </summary>
        private int mTimeSkip = 1;

        // Update area
        private List<Asteroid> mAsteroids;
        /// <summary>
        /// Created in the constructor with this game and updated once per GameUpdate, after the AIs
        /// and before the asteroids.
        /// </summary>
        public AsteroidNetwork Network;

        public List<Asteroid> Asteroids
        {
            get { return mAsteroids; }
        }
        /// <summary>
        /// Read from the list on every use, so loops follow asteroids added during setup without a
        /// separate counter.
        /// </summary>
        private int mNumAsteroids { get { return mAsteroids.Count; } }
        /// <summary>
        /// Centre radius of the belt, from BELTRADIUS. SpreadOutAsteroids also pushes any moveable
        /// asteroid lying inside this radius out onto it.
        /// </summary>
        private float mRadius;
        /// <summary>
        /// Full belt width; only half of it, in mBeltRadius, is used as the spread either side of
        /// mRadius.
        /// </summary>
        private float mBeltWidth;
        /// <summary>
        /// Half the belt width, passed to CreateAsteroidRing as the variance. Asteroid distances
        /// from the centre therefore fall between mRadius - width/2 and mRadius + width/2,
        /// truncated to integers by Random.Next.
        /// </summary>
        private float mBeltRadius;
        /// <summary>
        /// Side length of the square, centred on the origin, that the bucket grid covers. It is
        /// twice the largest absolute padded asteroid coordinate.
        /// </summary>
        private float mPlayAreaSize;
        /// <summary>
        /// Round-robin index: GameUpdate advances it by one each frame, wraps it at the asteroid
        /// count, and runs CheckAgents only on the asteroid at this index.
        /// </summary>
        public int AsteroidTicker;

        /// <summary>
        /// Fixed-capacity pools created in the constructor: 4000 particles, 500 explosions, 500
        /// missiles, 4000 grass. Each pool is updated once per GameUpdate.
        /// </summary>
        private Pool<Particle> mParticles;
        private Pool<Explosion> mExplosions;
        public Pool<Explosion> Explosions
        {
            get { return mExplosions; }
            set { mExplosions = value; }
        }
        private Pool<Missile> mMissiles;
        public Pool<Missile> Missiles
        {
            get { return mMissiles; }
            set { mMissiles = value; }
        }
        private Pool<Grass> mGrass;
        public Pool<Grass> Grass
        {
            get { return mGrass; }
            set { mGrass = value; }
        }

        #region Pseudo-DLL access functions - DEPRECATED
        /// <summary>
        /// Clears the faction's bit in RenderingMask. With the default value 2, binary 10,
        /// MaskFaction(1) leaves 0.
        /// </summary>
        public static void MaskFaction(int faction)
        {
            RenderingMask &= ~(1 << faction);
        }
        /// <summary>
        /// Sets the faction's bit in RenderingMask. From the default 2, UnmaskFaction(0) gives 3.
        /// </summary>
        public static void UnmaskFaction(int faction)
        {
            RenderingMask |= (1 << faction);
        }
        #endregion

        /// <summary>
        /// Total game time advanced so far. It only grows inside GameUpdate, so it stops while
        /// paused and includes the time-skip multiplier.
        /// </summary>
        public double Time { get { return mTimeCount; } }
        /// <summary>
        /// Accumulated in GameUpdate and shown to one decimal place in the debug overlay.
        /// </summary>
        private double mTimeCount;
        /// <summary>
        /// Shutdown removes each tooltip in this list from the UI.
        /// </summary>
        private List<AsteroidToolTip> mOverlayAsteroidToolTips = new List<AsteroidToolTip>();
        /// <summary>
        /// Source of every agent, whether seedling or grey goo, handed out by GetAgent. Its active
        /// count is shown in the debug overlay.
        /// </summary>
        private Pool<Agent> mAgentPool;

        /// <summary>
        /// Created before the asteroids so the constructor can centre it on the first asteroid and
        /// then on the human start. Update moves it every frame, even while paused.
        /// </summary>
        private Camera mCamera;

        public Camera Camera
        {
            get { return mCamera; }
        }

        /// <summary>
        /// When true, Update calls Camera.LimitTo with mEmpires[1] every frame; when false it calls
        /// Delimit.
        /// </summary>
        private bool mLimitCamera = true;
        public bool LimitCamera
        {
            get { return mLimitCamera; }
            set { mLimitCamera = value; }
        }

        #region Buckets
        /// <summary>
        /// World units per bucket side, fixed at 500 once the asteroid extent is known.
        /// </summary>
        private float mBucketSize;
        /// <summary>
        /// Buckets per axis: mPlayAreaSize / mBucketSize, truncated. The grid is mNumBuckets by
        /// mNumBuckets.
        /// </summary>
        private int mNumBuckets;
        public int NumBuckets
        {
            get { return mNumBuckets; }
        }
        /// <summary>
        /// Grid of entity lists indexed [x, y] by GetBucket of world X and Y. The constructor uses
        /// a 1x1 grid during setup and replaces it with the full grid after the asteroids are
        /// placed.
        /// </summary>
        private List<GameEntity>[,] mBuckets;
        public List<GameEntity>[,] Buckets
        {
            get { return mBuckets; }
        }
        #endregion

        // Performance
        public double ParseTime;
        /// <summary>
        /// Reset to zero at the start of each GameUpdate. It is shown as the route part of the
        /// update time, and the rest of the update time is listed as other.
        /// </summary>
        public double AStarParseTime;
        /// <summary>
        /// Milliseconds spent in Render, measured with PrecisionTimer and zeroed at the start of
        /// each call. LastRenderTime keeps the previous frame's total, because the current one is
        /// still running when the overlay text is drawn.
        /// </summary>
        private double RenderTime;
        private double LastRenderTime;
        /// <summary>
        /// Same scheme as the render timers, but for GameUpdate. The overlay prints UpdateTime
        /// itself, since the update has finished by the time Render runs.
        /// </summary>
        private double UpdateTime;
        private double LastUpdateTime;

        // User input etc.
        private GameEntity mSelectedEntity;
        public GameEntity SelectedEntity
        {
            get { return mSelectedEntity; }
        }
        /// <summary>
        /// Number of factions without an EnemyAI: 0 in demo mode, 1 otherwise. CreateFactions uses
        /// it to offset AI owners and size mAIs.
        /// </summary>
        private int mNumHumans = 1;
        /// <summary>
        /// Debug overlay level, cycled 0, 1, 2, 0 by F12. Level 1 draws asteroid info and
        /// statistics text, and level 2 also draws bucket boundaries.
        /// </summary>
        private int mRenderDebugInfo;
        public int DebugInfo
        {
            get { return mRenderDebugInfo; }
        }
        private SelectionWindow mMenu;
        public SelectionWindow InfoBox
        {
            get { return mMenu; }
        }
        /// <summary>
        /// Indexed by faction number. Slot 0 is always the rogue AI, and slot 1 is the human Empire
        /// outside demo mode.
        /// </summary>
        private Empire[] mEmpires;
        /// <summary>
        /// Static and overwritten by each CreateFactions call. The faction loops in the constructor
        /// and SpreadOutAsteroids read it.
        /// </summary>
        public static int NumFactions = 3;
        /// <summary>
        /// Bitmask with one bit per faction, changed by MaskFaction and UnmaskFaction.
        /// </summary>
        public static int RenderingMask = 2;
        /// <summary>
        /// Returns null for any faction at or above NumFactions. Otherwise it returns the empire in
        /// that slot.
        /// </summary>
        public Empire GetEmpire(int faction)
        {
            if (faction < NumFactions)
                return mEmpires[faction];
            return null;
        }
        /// <summary>
        /// Searches by Owner rather than by index, because AI 0 is reassigned to owner 0 and the
        /// others are offset by mNumHumans. Returns null for the human faction or an unknown one.
        /// </summary>
        public EnemyAI GetAI(int faction)
        {
            for (int i = 0; i < mAIs.Length; i++)
            {
                if (mAIs[i].Owner == faction)
                    return mAIs[i];
            }
            return null;
        }
        /// <summary>
        /// Holds NumFactions - mNumHumans entries. Entry 0 is the rogue AI with owner 0, and entry
        /// i (i &gt;= 1) owns faction i + mNumHumans.
        /// </summary>
        private EnemyAI[] mAIs;
        private int mNumAIs;
        /// <summary>
        /// Starting asteroids per faction. CreateFactions sets every entry to 1, and the
        /// constructor hands each faction that many free asteroids in list order.
        /// </summary>
        public int[] mNumStartingAsteroids;

        /// <summary>
        /// Rows are owners and columns are five shades. Row 0 is the rogue colour, and rows 1 to
        /// palette height hold the team colours after shuffling; GetFactionColour(owner) reads
        /// column 1.
        /// </summary>
        private static Jalromex.Core.ColorF[,] mFactionColours;
        /// <summary>
        /// Loaded once from the team palette image on the first RandomiseTeamColours call. Each
        /// pixel row is one team, and its first five pixels are that team's shades.
        /// </summary>
        private static Surface mFactionPalette = null;

        /// <summary>
        /// Example with a 4-row palette and PlayerColour 2: row 2 goes to owner 1, start = 2, end =
        /// 5. If the random colourNum is 4, row 0 goes to owner 4, the counter wraps to 2, row 1
        /// goes to owner 2, and row 3 goes to owner 3. With PlayerColour -1 every row is rotated
        /// into owners 1 to 4.
        /// </summary>
        public static void RandomiseTeamColours()
        {
            if (mFactionPalette == null)
                mFactionPalette = new Surface("Resources/teams.png");

            int numTeams = mFactionPalette.Height;
            mFactionColours = new ColorF[numTeams + 1, 5];

            // create colours for rogue AI feeding
            mFactionColours[0, 0] = new Jalromex.Core.ColorF(0.5f, 0.46f, 0.4f, 0.5f);
            mFactionColours[0, 1] = new Jalromex.Core.ColorF(0.5f, 0.46f, 0.4f, 0.5f);
            mFactionColours[0, 2] = new Jalromex.Core.ColorF(0.5f, 0.46f, 0.4f, 0.5f);
            mFactionColours[0, 3] = new Jalromex.Core.ColorF(0.5f, 0.46f, 0.4f, 0.5f);
            mFactionColours[0, 4] = new Jalromex.Core.ColorF(0.5f, 0.46f, 0.4f, 0.5f);

            // what colour is the player?
            int playerColour = Math.Min(Globals.P.PlayerColour, numTeams);
            // start and end bound the owner slots that the rotation fills. When the player has a
            // fixed colour, slot 1 is reserved, so rotation runs over 2 to numTeams.
            int start = 1;
            int end = numTeams + 1;
            if (playerColour != -1)
            {
                ReadTeamColour(1, playerColour);
                start = 2;
            }

            // A random starting slot rotates which AI owner gets which palette row each level.
            // Rows always stay in order, and the player's row is skipped.
            int colourNum = Game.LevelRandom.Next(end - start) + start;
            for (int i = 0; i < numTeams; i++)
            {
                if (i != playerColour)
                {
                    ReadTeamColour(colourNum, i);
                    colourNum++;

                    // Wraps back to the first free slot. Exactly end - start rows remain after
                    // skipping the player's row, so each slot in the range is written once.
                    if (colourNum == end)
                        colourNum = start;
                }
            }
        }

        /// <summary>
        /// Copies pixels x = 0 to 4 of palette row y into the owner's row of mFactionColours,
        /// forcing alpha to 0.8.
        /// </summary>
        private static void ReadTeamColour(int owner, int y)
        {
            for (int i = 0; i < 5; i++)
            {
                ColorF c = new ColorF(mFactionPalette.GetPixel(new Point(i, y)));
                c.A = 0.8f;
                mFactionColours[owner, i] = c;
            }
        }
        /// <summary>
        /// Reads the palette directly, ignoring the shuffle, so it gives a team's colour by palette
        /// row. mFactionPalette must already be loaded by RandomiseTeamColours.
        /// </summary>
        public static ColorF GetStaticTeamColour(int team, int colourIndex)
        {
            ColorF c = new ColorF(mFactionPalette.GetPixel(new Point(colourIndex, team)));
            c.A = 0.8f;
            return c;
        }
        /// <summary>
        /// Palette row count, which is one less than GetNumFactionColours because that table adds
        /// the rogue row 0.
        /// </summary>
        public static int GetNumStaticTeamColours()
        {
            return mFactionPalette.Height;
        }
        /// <summary>
        /// Builds a colour with alpha 200 out of 255 from 0 to 255 components.
        /// </summary>
        private Jalromex.Core.ColorF MakeColorF(int r, int g, int b)
        {
            Jalromex.Core.ColorF c = new ColorF(Color.FromArgb(200, r, g, b));
            return c;
        }
        
        /// <summary>
        /// Recomputed in Update from dialogs, the help window and the pause menu while no win/lose
        /// message exists. When true, Update skips GameUpdate and Render skips the world info box.
        /// </summary>
        private bool mPaused;
        private PauseMenuNew mPauseMenuNew;
        public PauseMenuNew PauseMenu { get { return mPauseMenuNew; } }
        public int FightSoundTimer;
        /// <summary>
        /// Incremented once per Update call, whether paused or not.
        /// </summary>
        private int mFrameCounter;
        private DebugWindow mDebugWindow;
        /// <summary>
        /// Once WinGame or LoseGame sets this, Update stops recomputing mPaused and TryTogglePause
        /// does nothing, so the game stays frozen behind the message.
        /// </summary>
        private WinLoseMessageWindow mGameOverMessage;
        /// <summary>
        /// At most one general dialog at a time. ShowDialog replaces any existing one, and Update
        /// removes it when it has a result or Escape is pressed.
        /// </summary>
        private Dialog mGeneralDialog;
        private AsteroidToolTip mAsteroidToolTip;
        private HelpModeWindow mHelpWindow;

        /// <summary>
        /// Stays true until Update first runs GameUpdate. The constructor sets it back after its
        /// own two priming updates.
        /// </summary>
        public bool NeverUpdated { get { return mNeverUpdated; } }
        private bool mNeverUpdated = true;

        private Level mCurrentLevel;
        private bool mDemoMode;

        public bool DemoMode
        {
            get { return mDemoMode; }
        }

        /// <summary>
        /// The order matters. Factions are created before the asteroid loops that read NumFactions
        /// and mNumStartingAsteroids, the pools exist before the level and asteroid setup takes
        /// agents from them, and the bucket grid is sized only after every asteroid position is
        /// final.
        /// </summary>
        public ColonyGame(string levelFileName, bool demoMode)
        {
            Game.Instance.Fader.FadeIn(2.0f);

            mDemoMode = demoMode;
            mCurrentLevel = new Level();
            mCurrentLevel.LoadLevel(levelFileName);

            // From here on, Game.Instance.ColonyGame refers to this instance; factions, camera,
            // pools and asteroids are all built after this point.
            Game.Instance.ColonyGame = this;
            RandomiseTeamColours();

            int minf = Globals.G.ENEMYFACTIONSMIN;
            int maxf = Globals.G.ENEMYFACTIONSMAX;
            CreateFactions(minf, maxf, demoMode);

            mCamera = new Camera(this);
            mRadius = Globals.G.BELTRADIUS;
            mBeltWidth = Globals.G.BELTWIDTH;
            mBeltRadius = mBeltWidth/2;
            mAsteroids = new List<Asteroid>(Globals.G.ASTEROIDS);
            // A 1x1 grid stands in during setup, before the asteroid extent that sizes the real
            // grid is known.
            mBuckets = new List<GameEntity>[1, 1];
            mBuckets[0, 0] = new List<GameEntity>(10);

            // create pools
            mAgentPool = new Pool<Agent>(4000);
            Network = new AsteroidNetwork(this);
            mParticles = new Pool<Particle>(4000);
            mExplosions = new Pool<Explosion>(500);
            mMissiles = new Pool<Missile>(500);
            mGrass = new Pool<Grass>(4000);
            // Runs after the pools exist and before SetUpAsteroids. CreateAsteroidRing only adds
            // the count still missing from Globals.G.ASTEROIDS, so asteroids already in the list
            // count toward that total.
            mCurrentLevel.Create();

            // create asteroids and seedlings
            SetUpAsteroids();
            // The camera position is the negated world point that appears at the screen centre;
            // GetScreenCoords adds it back. The default view is the first asteroid.
            mCamera.Position = mCamera.Target = mAsteroids[0].Position * -1;
            // start only moves forward across all factions, so each faction takes the next
            // asteroids in list order, and the while loop skips any asteroid that already has a
            // structure.
            int start = 0;
            // Starts at 1 because faction 0, the rogue faction, gets no starting asteroid.
            for (int faction = 1; faction < NumFactions; faction++)
            {
                int seedlings;
                if (faction == Colony.FACTION_HUMAN)
                {
                    seedlings = Globals.G.STARTINGSEEDLINGSPLAYER;
                }
                else
                {
                    seedlings = Globals.G.STARTINGSEEDLINGS;
                }
                for (int i = 0; i < mNumStartingAsteroids[faction]; i++)
                {
                    while ((start < mNumAsteroids) && (mAsteroids[start].Structures.Count > 0))
                    {
                        start++;
                    }
                    // When every asteroid is taken, the remaining starting asteroids for this
                    // faction are skipped rather than placed.
                    if (start == mNumAsteroids)
                        continue;
                    mAsteroids[start].Owner = faction;
                    // Only the human's first asteroid gets fixed 0.5 attributes, and the camera is
                    // centred on it, replacing the default view.
                    if ((faction == Colony.FACTION_HUMAN) && i == 0)
                    {
                        mAsteroids[start].Activate(new Attributes(0.5f, 0.5f, 0.5f));
                        mCamera.Position = mCamera.Target = mAsteroids[start].Position * -1;
                    }
                    // one of these to start with
                    mAsteroids[start].AddStructure(StructureType.Dyson, faction, true);
                    mAsteroids[start].Reveal(faction);
                    // Each seedling sits at a random angle on a circle 5 units outside the
                    // asteroid surface, with X from the sine and Y from the cosine. It faces that
                    // angle and starts at scale 0.1; when the pool returns null the seedling is
                    // skipped.
                    for (int j = 0; j < seedlings; j++)
                    {
                        // create some random seedlings
                        Agent a = GetAgent(mAsteroids[start].Attribs);
                        if (a != null)
                        {
                            Vector3f position = mAsteroids[start].Position;
                            float facing = (float)(Game.LevelRandom.NextDouble() * Math.PI * 2);
                            float radius = mAsteroids[start].Radius + 5;
                            position.X += (float)Math.Sin(facing) * radius;
                            position.Y += (float)Math.Cos(facing) * radius;
                            a.Activate(mAsteroids[start], mAsteroids[start].Owner);
                            a.Position = position;
                            a.FacingAngle = facing;

                            a.StartScale = 0.1f;
                        }
                    }
                }
            }
            // Every asteroid still without a structure becomes faction 0's and is revealed to
            // faction 0.
            for (int i = 0; i < mNumAsteroids; i++)
            {
                if (mAsteroids[i].Structures.Count == 0)
                {
                    mAsteroids[i].Owner = 0;
                    mAsteroids[i].Reveal(0);
                }
            }
            // create grey goo on some of the asteroids
            for (int i = 0; i < mNumAsteroids; i++)
            {
                if (mAsteroids[i].Owner == 0 && mAsteroids[i].GetNumAgents(0) == 0
                    && Game.LevelRandom.NextDouble() * 100 < Globals.G.GreysProbability)
                {
                    int num = Game.LevelRandom.Next(Globals.G.GreysMin, Globals.G.GreysMax);
                    for (int j = 0; j < num; j++)
                    {
                        // create a bit of grey goo
                        Agent a = GetAgent(mAsteroids[i].Attribs);
                        if (a != null)
                        {
                            Vector3f position = mAsteroids[i].Position;
                            float facing = (float)(Game.LevelRandom.NextDouble() * Math.PI * 2);
                            float radius = mAsteroids[i].Radius + 50;
                            position.X += (float)Math.Sin(facing) * radius;
                            position.Y += (float)Math.Cos(facing) * radius;
                            a.Activate(mAsteroids[i], 0);
                            a.Position = position;
                        }
                    }
                }
            }
            // find minimum and maximum 
            float minx = 111111, maxx = -111111, miny = 111111, maxy = -111111;
            foreach (Asteroid a in mAsteroids)
            {
                minx = Math.Min(minx, a.Position.X - Globals.Asteroids.MaxRadius * 5);
                maxx = Math.Max(maxx, a.Position.X + Globals.Asteroids.MaxRadius * 5);
                miny = Math.Min(miny, a.Position.Y - Globals.Asteroids.MaxRadius * 5);
                maxy = Math.Max(maxy, a.Position.Y + Globals.Asteroids.MaxRadius * 5);
            }
            // Example: x from -3000 to 2500 and y from -1800 to 2200 give a largest magnitude of
            // 3000 and a size of 6000, so there are 12 buckets per axis. A size of 6100 also gives
            // 12, because of truncation, and GetBucket clamps the extra strip into the last
            // bucket.
            mPlayAreaSize = Math.Max(Math.Max(Math.Abs(maxx), Math.Abs(minx)),
                Math.Max(Math.Abs(maxy), Math.Abs(miny))) * 2;
            mBucketSize = 500;
            mNumBuckets = (int)(mPlayAreaSize / mBucketSize);
            mBuckets = new List<GameEntity>[mNumBuckets, mNumBuckets];
            for (int x = 0; x < mNumBuckets; x++)
                for (int y = 0; y < mNumBuckets; y++)
                    mBuckets[x, y] = new List<GameEntity>(10);

            {
                // The pause menu, debug window, selection box, tooltip and help window are added
                // to the UI once here and removed again in Shutdown.
                mPauseMenuNew = new PauseMenuNew();
                Game.UI.AddWindow(mPauseMenuNew);

                // make and add windows (for tooltips etc.)
                mDebugWindow = new DebugWindow(Game.UI, null, new Rectangle(0,0,450,250));
                mDebugWindow.Hide();
                Game.UI.AddWindow(mDebugWindow);
                mMenu = new SelectionWindow(Game.UI, null, new Rectangle(0, 0, 400, 64));
                Game.UI.AddWindow(mMenu);
                // The selection window gets one small update right after it is added, before the
                // first frame.
                mMenu.Update(0.01f);

                mAsteroidToolTip = new AsteroidToolTip();
                mAsteroidToolTip.Hide();
                Game.UI.AddWindow(mAsteroidToolTip);

                mHelpWindow = new HelpModeWindow();
                mHelpWindow.Hide();
                Game.UI.AddWindow(mHelpWindow);

                // The UI is updated once with the current keys and mouse before the two priming
                // game updates.
                Game.UI.Update(Game.Keys, Game.Mouse);

                // update everything once without moving time on
                GameUpdate(0.0f, true);
                GameUpdate(0.0f, true);
                mNeverUpdated = true;
            }
        }

        /// <summary>
        /// NumFactions = 2 + Next(minf, maxf), so it ranges from 2 + minf to 1 + maxf. Outside demo
        /// mode with 4 factions, the AIs own factions 0, 2 and 3, and the empires are [rogue,
        /// human, AI 2, AI 3]. In demo mode with 4 factions the AIs own 0 to 3 and fill the empire
        /// slots by index.
        /// </summary>
        public void CreateFactions(int minf, int maxf, bool demoMode)
        {

            if (demoMode)
            {
                mNumHumans = 0;
            }
            else
            {
                mNumHumans = 1;
            }
            NumFactions = 2 + Game.LevelRandom.Next(minf, maxf);
            mEmpires = new Empire[NumFactions];
            mNumStartingAsteroids = new int[NumFactions];
            for (int i = 0; i < NumFactions; i++)
                mNumStartingAsteroids[i] = 1;

            // make factions and teams
            mNumAIs = NumFactions - mNumHumans;
            mAIs = new EnemyAI[mNumAIs];
            for (int i = 0; i < mNumAIs; i++)
            {
                mAIs[i] = new EnemyAI(i + mNumHumans, this);
            }
            mAIs[0].Owner = 0;
            // Empire.ColonyGame is static and is set before any empire is stored.
            Empire.ColonyGame = this;
            mEmpires[0] = mAIs[0]; // rogue AI

            if (!demoMode)
            {
                mEmpires[1] = new Empire();
                for (int i = 1; i < mNumAIs; i++)
                {
                    mEmpires[i + 1] = mAIs[i];
                }
            }
            else
            {
                for (int i = 1; i < mNumAIs; i++)
                {
                    mEmpires[i] = mAIs[i];
                }
                // In demo mode AI 1 fills empire slot 1 and gets a 15-second grace timer.
                mAIs[1].GraceTimer = 15.0f;
            }
        }

        /// <summary>
        /// Removes the windows the constructor added, any open general dialog and the asteroid
        /// overlay tooltips, then resets the backdrop target to the default colour.
        /// </summary>
        public void Shutdown()
        {
            RemoveGeneralDialog();
            Game.UI.RemoveWindow(mPauseMenuNew);
            Game.UI.RemoveWindow(mDebugWindow);
            Game.UI.RemoveWindow(mMenu);
            Game.UI.RemoveWindow(mAsteroidToolTip);
            Game.UI.RemoveWindow(mHelpWindow);

            // remove all asteroid tool tips
            foreach (AsteroidToolTip a in mOverlayAsteroidToolTips)
            {
                Game.UI.RemoveWindow(a);
            }
            
            Game.Instance.TargetBackdropColour = Game.Instance.DefaultBackdropColour;
        }

        /// <summary>
        /// Particles are taken from the pool with neutral attributes (1, 1, 1). When the pool
        /// returns null, the particle is silently dropped.
        /// </summary>
        public void Particle(ParticleType p, Jalromex.Maths.Vector3f pos, Jalromex.Maths.Vector3f vel, 
            Jalromex.Core.ColorF col, Jalromex.Core.ColorF col2)
        {
            Particle a = mParticles.Get(new Attributes(1,1,1));
            if (a != null)
            {
                a.Activate(p, pos, vel, col, col2);
            }
        }

        /// <summary>
        /// Same as the overload above, except that Scale is set after Activate.
        /// </summary>
        public void Particle(ParticleType p, Jalromex.Maths.Vector3f pos, Jalromex.Maths.Vector3f vel,
            Jalromex.Core.ColorF col, Jalromex.Core.ColorF col2, float scale)
        {
            Particle a = mParticles.Get(new Attributes(1, 1, 1));
            if (a != null)
            {
                a.Activate(p, pos, vel, col, col2);
                a.Scale = scale;
            }
        }

        #region Asteroids

        /// <summary>
        /// The order matters: rings are created first, then spread apart, then neighbour links are
        /// found on the final positions, and only then is each asteroid initialised.
        /// </summary>
        private void SetUpAsteroids()
        {
            CreateAsteroidRing(Globals.G.ASTEROIDS, new Vector3f(0, 0, 0),
                mRadius, mBeltRadius);
            SpreadOutAsteroids();
            FindAsteroidNeighbours();
            InitialiseAsteroids();
        }

        /// <summary>
        /// Asteroids that are already initialised keep their attributes. Every asteroid, whether
        /// new or not, gets PostInitialise after that.
        /// </summary>
        private void InitialiseAsteroids()
        {
            for (int i = 0; i < mNumAsteroids; i++)
            {
                if (!mAsteroids[i].Initialised)
                {
                    mAsteroids[i].Initialise();
                    mAsteroids[i].Activate(new Attributes(GenAttributeValue(), 
                        GenAttributeValue(), GenAttributeValue()));
                }
                mAsteroids[i].PostInitialise();
            }
        }

        /// <summary>
        /// Picks one of AttributeDivisions evenly spaced values from 0 to 1 and raises any below
        /// AttributeMinimum to that minimum. With 5 divisions, Next(5) gives 0 to 4, and dividing
        /// by 4 gives 0, 0.25, 0.5, 0.75 or 1.
        /// </summary>
        private static float GenAttributeValue()
        {
            float f = Game.LevelRandom.Next(Globals.Asteroids.AttributeDivisions);
            f /= Globals.Asteroids.AttributeDivisions - 1;
            if (f < Globals.Asteroids.AttributeMinimum)
            {
                f = Globals.Asteroids.AttributeMinimum;
            }
            return f;
        }

        /// <summary>
        /// Move the asteroids around until no two or closer than MINASTEROIDSEPARATION
        /// </summary>
        private void SpreadOutAsteroids()
        {
            // Each pass compares every ordered pair, so a close pair is pushed twice per pass. The
            // loop stops early after a pass with no overlaps, or gives up after 1000 passes.
            int runs = 0;
            while (runs++ < 1000)
            {
                bool changed = false;
                for (int i = 0; i < mNumAsteroids; i++)
                {
                    for (int j = 0; j < mNumAsteroids; j++)
                    {
                        if (j != i)
                        {
                            Vector3f d = mAsteroids[i].Position - mAsteroids[j].Position;
                            float min = Globals.G.MINASTEROIDSEPARATION;
                            float dist = d.Length;
                            // Pairs at exactly the same position have no direction to push along
                            // and are left alone.
                            if (dist < min && dist > 0)
                            {
                                d.Normalize();
                                // By default each asteroid moves min/4 along the unit vector d,
                                // opening the gap by min/2. If one of them is fixed, the other
                                // moves the full min/2. If both are fixed, neither moves.
                                float aSmall = .5f;
                                float aBig = .5f;
                                if (!mAsteroids[i].Moveable)
                                {
                                    aSmall = 0f;
                                    aBig *= 2;
                                }
                                if (!mAsteroids[j].Moveable)
                                {
                                    aBig = 0f;
                                    aSmall *= 2;
                                }
                                if (!mAsteroids[j].Moveable && !mAsteroids[i].Moveable)
                                {
                                    aBig = 0f;
                                    aSmall = 0f;
                                }
                                Vector3f move = d * aSmall * min / 2;
                                mAsteroids[i].Position += move;
                                // Agents of every faction, roots and structures are shifted by the
                                // same vector, so everything on the asteroid stays in place
                                // relative to it.
                                for (int k = 0; k < NumFactions; k++)
                                {
                                    DeferredList<Agent> agentsList = mAsteroids[i].Agents(k);
                                    if (agentsList != null)
                                        foreach (Agent a in agentsList)
                                        {
                                            a.Position += move;
                                        }
                                }
                                mAsteroids[i].MoveRoots(move);
                                foreach (Structure str in mAsteroids[i].Structures)
                                {
                                    str.Position += move;
                                }
                                move = d * aBig * min / 2;
                                mAsteroids[j].Position -= move;
                                for (int k = 0; k < NumFactions; k++)
                                {
                                    DeferredList<Agent> agentsList = mAsteroids[j].Agents(k);
                                    if (agentsList != null)
                                        foreach (Agent a in agentsList)
                                        {
                                            a.Position -= move;
                                        }
                                }
                                // Asteroid j moved by -move, so its roots get the negated vector.
                                mAsteroids[j].MoveRoots(move * -1);
                                foreach (Structure str in mAsteroids[j].Structures)
                                {
                                    str.Position -= move;
                                }
                                changed = true;
                            }
                        }
                    }
                    // A moveable asteroid pushed inside the belt radius is scaled back out onto
                    // it. With mRadius 1000, a position at length 800 becomes length 1000 in the
                    // same direction. This does not count as a change for the early exit.
                    if (mAsteroids[i].Moveable && mAsteroids[i].Position.Length < mRadius)
                    {
                        mAsteroids[i].Position.Normalize();
                        mAsteroids[i].Position *= mRadius;
                    }
                }
                if (!changed)
                {
                    return;
                }
            }
            // done '1000' updates... didn't manage to spread out the asteroids
        }



        /// <summary>
        /// Make a circle of Asteroids
        /// </summary>
        /// <param name="numAsteroids">Number to make</param>
        /// <param name="position">At this position</param>
        /// <param name="centreRadius">arranged in a ring with approximate radius of this</param>
        /// <param name="ringRadius">and approximate variance in that radius</param>
        private void CreateAsteroidRing(int numAsteroids, Jalromex.Maths.Vector3f position,
            float centreRadius, float ringRadius)
        {
            // Only the shortfall is created: two-thirds, rounded up, at random angles, and a
            // third, rounded down, on evenly spaced angles. With 30 missing, 20 go at random
            // angles and 10 at 36-degree steps.
            int numAstDifference = numAsteroids - mAsteroids.Count;
            int ringCount = numAstDifference / 3;

            for (int i = 0, Max = numAstDifference - ringCount; i < Max; i++)
            {
                // generate a position from circle
                float radius = Game.LevelRandom.Next((int)(centreRadius - ringRadius), (int)(centreRadius + ringRadius));
                float t = (float)(Game.LevelRandom.NextDouble() * Math.PI * 2);
                Vector3f newPos = position + new Vector3f(t) * radius;
                mAsteroids.Add(new Asteroid(newPos));
            }

            // small ring so they stay inside the belt
            float Angle = 0f;
            float AngleStep = (float)(Math.PI * 2) / ringCount;
            for (int i = 0; i < ringCount; i++)
            {
                float t = Angle;
                // Jitter of up to a sixth of a step either side of the even angle.
                t += AngleStep / 3 * ((float)Game.LevelRandom.NextDouble() - 0.5f);
                float radius = (float)Game.LevelRandom.Next((int)(centreRadius - ringRadius), (int)(centreRadius + ringRadius));
                Vector3f newPos = position + new Vector3f(t) * radius;
                mAsteroids.Add(new Asteroid(newPos));
                Angle += AngleStep;
            }
        }

        /// <summary>
        /// After FindNeighbours, each link i-a is compared with every link j-b that shares no
        /// endpoint with it. A link longer than MAXASTEROIDNEIGHBOURDIST is dropped at both ends.
        /// Of two crossing links, the longer is dropped; if a 300-unit link crosses a 400-unit one,
        /// the 400-unit one goes, and equal lengths keep both.
        /// </summary>
        private void FindAsteroidNeighbours()
        {
            int MaxAstDist = Globals.G.MAXASTEROIDNEIGHBOURDIST;
            for (int i = 0; i < mNumAsteroids; i++)
            {
                mAsteroids[i].FindNeighbours(mAsteroids);
            }
            for (int i = 0; i < mNumAsteroids; i++)
            {
                Vector2f ast1a = new Vector2f(mAsteroids[i].Position.X, mAsteroids[i].Position.Y);
                foreach (Asteroid a in mAsteroids[i].Neighbours)
                {
                    Vector2f ast1b = new Vector2f(a.Position.X, a.Position.Y);
                    // go through the rest of the asteroids
                    for (int j = 0; j < mNumAsteroids; j++)
                    {
                        if (j != i && mAsteroids[j] != a)
                        {
                            Vector2f ast2a = new Vector2f(mAsteroids[j].Position.X, mAsteroids[j].Position.Y);
                            foreach (Asteroid b in mAsteroids[j].Neighbours)
                            {
                                if (a != b && b != mAsteroids[i])
                                {
                                    // see if two neighbours leases collide
                                    Vector2f ast2b = new Vector2f(b.Position.X, b.Position.Y);
                                    Vector3f r = new Vector3f(ast1b.X - ast1a.X, ast1b.Y - ast1a.Y, 0f);
                                    Vector3f t = new Vector3f(ast2b.X - ast2a.X, ast2b.Y - ast2a.Y, 0f);
                                    float leaseR = r.Length;
                                    float leaseT = t.Length;

                                    if (leaseT > MaxAstDist)
                                    {
                                        // Direct removal is possible here because b's list is
                                        // never the one being enumerated, since b differs from
                                        // asteroid i. Asteroid j's list is being enumerated, so
                                        // its side is deferred.
                                        b.Neighbours.Remove(mAsteroids[j]);
                                        mAsteroids[j].Neighbours.RemoveDeferred(b);
                                    }
                                    if (leaseR > MaxAstDist)
                                    {
                                        // a's list can be edited at once because a is never
                                        // asteroid j. Asteroid i's list is the outer enumeration,
                                        // so its side is deferred until after its links are
                                        // checked.
                                        a.Neighbours.Remove(mAsteroids[i]);
                                        mAsteroids[i].Neighbours.RemoveDeferred(a);
                                    }
                                    Segment2f seg1 = new Segment2f(ast1a, ast1b);
                                    Segment2f seg2 = new Segment2f(ast2a, ast2b);
                                    if (seg1.Intersects(seg2))
                                    {
                                        // remove longest 
                                        if (leaseR < leaseT)
                                        {
                                            b.Neighbours.Remove(mAsteroids[j]);
                                            mAsteroids[j].Neighbours.RemoveDeferred(b);
                                        }
                                        if (leaseT < leaseR)
                                        {
                                            a.Neighbours.Remove(mAsteroids[i]);
                                            mAsteroids[i].Neighbours.RemoveDeferred(a);
                                        }
                                    }
                                }
                            }
                            // process deferred after every run of 'j' to avoid running this inner loop
                            // too many times.
                            mAsteroids[j].Neighbours.ProcessDeferred();
                        }
                    }
                }
                mAsteroids[i].Neighbours.ProcessDeferred();
            }
        }

        #endregion


        /// <summary>
        /// Passes the attributes on to the agent pool. Callers in this class check for null before
        /// using the result.
        /// </summary>
        public Agent GetAgent(Attributes a)
        {
            return mAgentPool.Get(a);
        }

        /// <summary>
        /// Linear search over all asteroids that ignores any farther than 100000 units. Returns
        /// null when the list is empty or nothing is within that range.
        /// </summary>
        public Asteroid GetNearestAsteroid(Vector3f position)
        {
            float min = 100000;
            float dist = min;
            Asteroid closest = null;
            for(int i = 0; i < mNumAsteroids; i++)
            {
                if (mAsteroids[i] != null)
                {
                    dist = (position - mAsteroids[i].Position).Length;
                    if (dist < min)
                    {
                        min = dist;
                        closest = mAsteroids[i];
                    }
                }
            }
            return closest;
        }

        /// <summary>
        /// Example: scale 0.5, camera (-200, 100), point (400, 0) on an 800x600 screen gives X =
        /// (400 - 200) * 0.5 + 400 = 500 and Y = (0 + 100) * 0.5 + 300 = 350.
        /// </summary>
        public Vector2f GetScreenCoords(Vector3f position)
        {
            float scale = mCamera.Scale;
            float X = (position.X + mCamera.Position.X) * scale + Game.Instance.ScreenWidth / 2;
            float Y = (position.Y + mCamera.Position.Y) * scale + Game.Instance.ScreenHeight / 2;
            return new Vector2f(X, Y);
        }

        #region Buckets
        /// <summary>
        /// Shifts the coordinate so the play area starts at 0, then divides by the bucket size and
        /// clamps to the grid. With a 6000 area and 500 buckets, -2600 gives 0.8, which is bucket
        /// 0; 2999 gives bucket 11; 4000 gives 14, clamped to 11.
        /// </summary>
        public int GetBucket(float XorY)
        {
            XorY += mPlayAreaSize / 2;
            XorY /= mBucketSize;
            int n = (int)XorY;
            if (n < 0)
                n = 0;
            if (n >= mNumBuckets)
                n = mNumBuckets - 1;
            return n;
        }

        /// <summary>
        /// Fills the caller's 3x3 array with the bucket and its eight neighbours, with the centre
        /// at [1, 1]. Entries that fall outside the grid are set to null, so callers must skip
        /// nulls.
        /// </summary>
        public void GetLocalArea(ref List<GameEntity>[,] area, int bucketX, int bucketY)
        {
            int x = 0, y = 0;
            for (int X = bucketX - 1; X <= bucketX + 1; X++)
            {
                y = 0;
                for (int Y = bucketY - 1; Y <= bucketY + 1; Y++)
                {
                    // out of bounds of the map
                    if (X < 0 || Y < 0 || X >= mNumBuckets || Y >= mNumBuckets)
                        area[x, y] = null;
                    else
                        area[x, y] = mBuckets[X, Y];
                    y++;
                }
                x++;
            }
        }
        #endregion

        /// <summary>
        /// Any existing dialog is removed first, so only one general dialog exists. While it is
        /// open, Update keeps the game paused.
        /// </summary>
        public void ShowDialog(List<string> message, bool OK, bool Cancel)
        {
            RemoveGeneralDialog();
            mGeneralDialog = new Dialog(message, OK, Cancel);
            Game.UI.AddWindow(mGeneralDialog);
        }

        private void RemoveGeneralDialog()
        {
            if (mGeneralDialog != null)
            {
                Game.UI.RemoveWindow(mGeneralDialog);
                mGeneralDialog = null;
            }
        }

        /// <summary>
        /// Returns true once Quit has run and the fade-out has finished. The camera and dialogs are
        /// updated even while paused, and only GameUpdate is skipped.
        /// </summary>
        public bool Update(float time)
        {
            // The help window opens automatically on the first non-demo game, and the flag is set
            // so it does not open again.
            if (Globals.P.SeenHelp == 0 && !mDemoMode)
            {
                OpenHelp();
                Globals.P.SeenHelp = 1;
            }

            // Captured before the UI reacts this frame and passed to GameUpdate, which skips the
            // selection-window update when input belongs to the UI.
            bool InputStolen = Game.Instance.UIInput;

            // update camera 
            mCamera.Update(time);

            if (Game.Instance.DebugMenusEnabled)
            {
                if (Game.Keys.KeyJustPressed(Key.F4))
                {
                    if (mDebugWindow.Hidden)
                    {
                        mDebugWindow.Show();
                    }
                    else
                    {
                        mDebugWindow.Hide();
                    }
                }
            }
            mFrameCounter++;

            // decrement sound timer
            if (FightSoundTimer > 0)
                FightSoundTimer--;
            // Slot 1 is the human empire outside demo mode and an AI in demo mode.
            if (mLimitCamera)
                mCamera.LimitTo(mEmpires[1], time);
            else
                mCamera.Delimit();

            if (mDemoMode && mCurrentLevel.Finished)
            {
                Quit();
            }
            if (mGeneralDialog != null)
            {
                // Escape closes an open dialog instead of toggling pause. Closing a dialog after
                // the level has finished ends the game.
                if (mGeneralDialog.Result != Dialog.DialogResult.NotFinished || Game.Keys.KeyJustPressed(Key.Escape))
                {
                    Game.UI.RemoveWindow(mGeneralDialog);
                    mGeneralDialog = null;
                    if (mCurrentLevel.Finished)
                    {
                        Quit();
                    }
                }
            }
            else
            {
                if (Game.Keys.KeyJustPressed(Key.Escape))
                {
                    TryTogglePause();
                }
            }
            // Pause is forced while a dialog is open; otherwise, once the help window is hidden or
            // closing, it follows the pause menu's visibility. While help is open, the value set
            // by OpenHelp stands.
            if (mGameOverMessage == null)
            {
                if (mGeneralDialog != null)
                {
                    mPaused = true;
                }
                else if (mHelpWindow.Hidden || mHelpWindow.Closing)
                {
                    mPaused = !mPauseMenuNew.Hidden;
                }
            }

            if (!mPaused)
            {
                time = GameUpdate(time, InputStolen);
            }
            return (mQuit && Game.Instance.Fader.Ready);
        }

        /// <summary>
        /// The step is clamped to 1/20 s and then multiplied by mTimeSkip. A 0.1 s frame with skip
        /// 3 therefore advances 0.15 s, and the largest possible step is 1.5 s.
        /// </summary>
        private float GameUpdate(float time, bool InputStolen)
        {
            mNeverUpdated = false;
            // clamp to minimum Fps
            if (time > (1 / 20.0f))
            {
                time = 1 / 20.0f;
            }

            time *= mTimeSkip;

            mCurrentLevel.Update(time);

            mTimeCount += time;

            float CameraScale = mCamera.Scale;

            LastUpdateTime = UpdateTime;
            UpdateTime = 0;
            AStarParseTime = 0;
            AsteroidTicker++;
            if (AsteroidTicker == mNumAsteroids)
                AsteroidTicker = 0;
            PrecisionTimer p = new PrecisionTimer();
            p.Start();
            
            // Asteroid lists are refreshed, and every empire's seedling count is zeroed, before
            // the AI, asteroid and pool updates run this frame.
            Empire.UpdateAsteroidLists(mEmpires);

            foreach (Empire e in mEmpires)
                e.NumSeedlings = 0;
            for (int i = 0; i < mNumAIs; i++)
            {
                mAIs[i].Update(time);
            }
            if (!InputStolen)
            {
                mMenu.Update(time);
            }
            Network.Update(time);
            for (int i = 0; i < mNumAsteroids; i++)
            {
                if (mAsteroids[i] != null)
                {
                    mAsteroids[i].Update(time);
                }
            }
            mAsteroids[AsteroidTicker].CheckAgents();
            mAgentPool.Update(time);
            mParticles.Update(time);
            mMissiles.Update(time);
            mGrass.Update(time);
            mExplosions.Update(time);

            // F12 cycles the debug level 0, 1, 2, 0, and the keypad plus and minus keys move
            // mTimeSkip within 1 to 30.
            if (Game.Instance.DebugMenusEnabled)
            {
                if (Game.Keys.KeyJustPressed(Key.F12))
                {
                    mRenderDebugInfo++;
                    if (mRenderDebugInfo == 0x3)
                        mRenderDebugInfo = 0;
                }
                if (Game.Keys.KeyJustPressed(Key.KeypadPlus) && mTimeSkip < 30)
                {
                    mTimeSkip++;
                }
                if (Game.Keys.KeyJustPressed(Key.KeypadMinus) && mTimeSkip > 1)
                {
                    mTimeSkip--;
                }
            }

            p.Stop();
            double dTicks = p.Duration(1);
            double ms = dTicks / 1000000;
            UpdateTime += ms;
            return time;
        }

        /// <summary>
        /// Ignored once a win/lose message exists, so the pause menu cannot be toggled after the
        /// game ends.
        /// </summary>
        public void TryTogglePause()
        {
            if (mGameOverMessage == null)
            {
                mPauseMenuNew.Toggle();
            }
        }

        /// <summary>
        /// Clearing mPaused lets the next Update derive pause from the pause menu again.
        /// </summary>
        public void CloseHelp()
        {
            mHelpWindow.Close();
            if (mPaused)
                mPaused = false;
        }

        /// <summary>
        /// Resets the help window and pauses. Update leaves mPaused alone while the help window is
        /// open.
        /// </summary>
        public void OpenHelp()
        {
            mHelpWindow.Reset();
            if (!mPaused)
                mPaused = true;
        }

        /// <summary>
        /// Adds the lose message and pauses. Because mGameOverMessage is now set, Update stops
        /// recomputing the pause state.
        /// </summary>
        private void LoseGame()
        {
            mGameOverMessage = new WinLoseMessageWindow(false);
            Game.UI.AddWindow(mGameOverMessage);
            mPaused = true;
        }

        /// <summary>
        /// Same as LoseGame but with the win message.
        /// </summary>
        private void WinGame()
        {
            mGameOverMessage = new WinLoseMessageWindow(true);
            Game.UI.AddWindow(mGameOverMessage);
            mPaused = true;
        }

        /// <summary>
        /// Nothing is drawn while the help window is open and not closing. The timing covers the
        /// whole call and lands in RenderTime.
        /// </summary>
        public void Render()
        {
            if (!mHelpWindow.Hidden && !mHelpWindow.Closing)
            {
                return;
            }
            ParseTime = 0;
            float CameraScale = mCamera.Scale;
            LastRenderTime = RenderTime;
            RenderTime = 0;
            PrecisionTimer p = new PrecisionTimer();
            p.Start();
            int minBucketX, maxBucketX, minBucketY, maxBucketY;
            Jalromex.Core.ColorF c = Game.Instance.BackdropColour;
            Gl.glClearColor(c.R, c.G, c.B, 1);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glViewport(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight);
            {
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glLoadIdentity();
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glPushMatrix();
                Gl.glLoadIdentity();
                // Screen-space orthographic projection with y pointing down (top 0, bottom screen
                // height), pushed twice. SetView applies the camera to the inner copy for world
                // drawing; after the inner pop, the plain screen projection is used for the title,
                // debug text and backdrop.
                Gl.glOrtho(0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight, 0, 100, -100);
                Gl.glPushMatrix();
                mCamera.SetView();
                // Inverse of the zoom, passed to DrawLine for the bucket lines; scale 2 gives 0.5.
                float f = 1f / CameraScale;
                {
                    // render spatial buckets
                    RectangleF screenRect = mCamera.GetScreenRect();
                    // The visible bucket range is widened by one bucket on the low side and two on
                    // the high side, then clamped to the grid.
                    minBucketX = GetBucket(screenRect.Left) - 1;
                    if (minBucketX < 0)
                        minBucketX = 0;
                    maxBucketX = GetBucket(screenRect.Right) + 2;
                    if (maxBucketX >= mNumBuckets)
                        maxBucketX = mNumBuckets - 1;
                    minBucketY = GetBucket(screenRect.Top) - 1;
                    if (minBucketY < 0)
                        minBucketY = 0;
                    maxBucketY = GetBucket(screenRect.Bottom) + 2;
                    if (maxBucketY >= mNumBuckets)
                        maxBucketY = mNumBuckets - 1;

                    for (int x = minBucketX; x <= maxBucketX; x++)
                    {
                        for (int y = minBucketY; y <= maxBucketY; y++)
                        {
                            List<GameEntity> list = mBuckets[x, y];
                            foreach (GameEntity e in list)
                            {
                                if (e.Active)
                                {
                                    e.Render(CameraScale);
                                }
                            }
                        }
                    }
                }
                // render bucket boundaries
                {
                    int b;
                    // Line b sits at (b - mNumBuckets / 2) * mBucketSize. With 12 buckets of 500
                    // units, b = 0 lies at -3000. The loops run to max + 1 to draw the far edge of
                    // the last visible bucket.
                    if (mRenderDebugInfo > 1)
                    {
                        for (b = minBucketX; b <= maxBucketX + 1; b++)
                        {
                            Vector3f from = new Vector3f((b - mNumBuckets / 2) * mBucketSize, -mPlayAreaSize / 2, 0);
                            Vector3f to = new Vector3f((b - mNumBuckets / 2) * mBucketSize, mPlayAreaSize / 2, 0);
                            Game.DrawLine(from, to, new ColorF(0.3f, 0, 0, 0.3f), f);
                        }
                        for (b = minBucketY; b <= maxBucketY + 1; b++)
                        {
                            Vector3f from = new Vector3f(-mPlayAreaSize / 2, (b - mNumBuckets / 2) * mBucketSize, 0);
                            Vector3f to = new Vector3f(mPlayAreaSize / 2, (b - mNumBuckets / 2) * mBucketSize, 0);
                            Game.DrawLine(from, to, new ColorF(0.3f, 0, 0, 0.3f), f);
                        }
                    }
                    Game.Instance.DrawAsteroidRock();
                    // render info box in the worldspace
                    if (!mPaused)
                    {
                        mMenu.RenderWorld(CameraScale);
                    }

                    // Queued world geometry is flushed before the pop, while the camera view is
                    // still applied.
                    Batcher.Instance.Flush();
                    VectorRenderer.Render();

                    Gl.glPopMatrix();

                    // The demo title is drawn in screen space over two Spot sprites, with a flush
                    // before the text and another after it.
                    if (DemoMode)
                    {
                        Game.DrawSprite(Game.TextureIndex.Spot,
                            new Vector3f(-100 * 2.3f, 65 * 2, 0),
                            new Vector3f(210 * 2, 65 * 2, 0),
                            new ColorF(1, 1, 1, 1), new ColorF(1, 1, 1, 1), 5, 5);

                        Game.DrawSprite(Game.TextureIndex.Spot,
                            new Vector3f(-65 * 2, 65 * 2, 0),
                            new Vector3f(260 * 2, 65 * 2, 0),
                            new ColorF(1, 1, 1, 1), new ColorF(1, 1, 1, 1), 5, 5);
                        Batcher.Instance.Flush();
                        Game.Font.Draw("Dyson",
                            new RectangleF(50, 0, 300, 200),
                            BitmapFont.HorizontalJustification.Left, BitmapFont.VerticalJustification.Middle,
                            0, new ColorF(0, 0, 0, 1), 6, true);
                        
                        Game.Font.Draw("www.asteroid-colony.example",
                            new RectangleF(50, 50, 300, 200),
                            BitmapFont.HorizontalJustification.Left, BitmapFont.VerticalJustification.Middle,
                            0, new ColorF(0, 0, 0, 1), 3, true);

                        Batcher.Instance.Flush();
                    }

                    // Each text row is 10 pixels below the last, counted by i. The loaded file
                    // name is centred at the top, and asteroid info is drawn only for asteroids on
                    // screen.
                    if (mRenderDebugInfo > 0)
                    {
                        Vector2f mouse;
                        if (mRenderDebugInfo > 0)
                        {
                            mouse = GetScreenCoords(new Vector3f(0, 0, 0));
                            if (mRenderDebugInfo > 0)
                            {
                                for (int index = 0; index < mNumAsteroids; index++)
                                {
                                    if (mCamera.IsOnScreen(mAsteroids[index].Position))
                                    {
                                        mouse = GetScreenCoords(mAsteroids[index].Position);
                                        mAsteroids[index].DrawInfo(1f, CameraScale);
                                    }
                                }
                            }

                            int i = 0;
                            Game.Font.PrintString(Game.Vada.LastLoadedFile, Game.Instance.ScreenWidth / 2 - Game.Font.GetStringWidth(Game.Vada.LastLoadedFile) / 2,
                                i * 10, System.Drawing.Color.Black);
                            Game.Font.PrintString("fps: " + Game.TickArgs.Fps, 10, i * 10, System.Drawing.Color.Black);
                            Game.Font.PrintString("time: " + mTimeCount.ToString("#.#"), 110, i * 10, System.Drawing.Color.Black);
                            if (mTimeSkip > 1)
                            {
                                Game.Font.PrintString("timeskip: " + mTimeSkip, 210, i * 10, System.Drawing.Color.Black);
                            }
                            i++;
                            Game.Font.PrintString("scale: " + mCamera.Scale.ToString("#.###"), 10, i * 10, System.Drawing.Color.Black);
                            i++;
                            int parts = mParticles.NumActives;
                            Game.Font.PrintString("particles: " + parts, 10, i * 10, System.Drawing.Color.Black);
                            i++;
                            int numLeases = mAgentPool.NumActives;
                            Game.Font.PrintString("agents: " + numLeases, 10, i * 10, System.Drawing.Color.Black);
                            i++;
                            i++;

                            // The update time is from this frame, but the render time is
                            // LastRenderTime, since this frame's render is still being timed.
                            Game.Font.PrintString("UPDATE: " + UpdateTime.ToString("00.00") + "ms", 10, i * 10, System.Drawing.Color.MidnightBlue);
                            i++;
                            Game.Font.PrintString("  - routes: " + AStarParseTime.ToString("#.#") + "ms", 10, i * 10, System.Drawing.Color.MidnightBlue);
                            i++;

                            Game.Font.PrintString("  - other: " + (UpdateTime - AStarParseTime).ToString("#.#") + "ms", 10, i * 10, System.Drawing.Color.MidnightBlue);
                            i++;
                            Game.Font.PrintString("RENDER: " + LastRenderTime.ToString("#.#") + "ms", 10, i * 10, System.Drawing.Color.MidnightBlue);
                            i++;
                            Game.Font.PrintString("  - parse L-systems: " + ParseTime.ToString("#.#") + "ms", 10, i * 10, System.Drawing.Color.MidnightBlue);
                            i++;
                            Game.Font.PrintString("  - other: " + (LastRenderTime - ParseTime).ToString("#.#") + "ms", 10, i * 10, System.Drawing.Color.MidnightBlue);
                            i++;

                            i++;
                            foreach (EnemyAI ai in mAIs)
                            {
                                Game.Font.PrintString("AI " + ai.Owner, 10, i * 10, Color.Black);
                                i++;
                                Game.Font.PrintString("Last decision: " + ai.LastDecision, 10, i * 10, Color.Black);
                                i++;
                                Game.Font.PrintString("Asteroids: " + ai.Asteroids.Count, 10, i * 10, Color.Black);
                                i++;
                                Game.Font.PrintString("Armies: " + ai.mArmies.Count, 10, i * 10, Color.Black);

                                // A line in the AI's faction colour runs from the AI's text row to
                                // each of its army asteroids, converted to screen coordinates.
                                foreach (Asteroid army in ai.mArmies)
                                {
                                    mouse = GetScreenCoords(army.Position);
                                    Game.DrawLine(new Vector3f(100, (float)(i * 10 + 5), 0), new Vector3f(mouse.X, mouse.Y, 0), GetFactionColour(ai.Owner), 1.0f);
                                }
                                i++;
                            }
                            mCurrentLevel.RenderScreen();
                        }
                    }
                    // The backdrop is drawn last, stretching its 512x512 source over the whole
                    // screen at alpha 50 out of 255.
                    GLSprite bkg = Game.GetSprite(Game.TextureIndex.Background);
                    if (bkg != null)
                    {
                        bkg.Draw(new Rectangle(0, 0, 512, 512), new Rectangle(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight),
                           System.Drawing.Color.FromArgb(50, 255, 255, 255), false, false, 0);
                    }

                    Batcher.Instance.Flush();
                }
                Gl.glPopMatrix();
                p.Stop();
                double dTicks = p.Duration(1);
                double ms = dTicks / 1000000;
                RenderTime += ms;
            }
        }

        /// <summary>
        /// Returns shade 1 of the owner's row; the owner must lie between 0 and the palette height.
        /// </summary>
        public static ColorF GetFactionColour(int Owner)
        {
            return mFactionColours[Owner, 1];
        }
        public static ColorF GetFactionColour(int Owner, int colour)
        {
            return mFactionColours[Owner, colour];
        }

        /// <summary>
        /// One more than the palette height, because row 0 holds the rogue colour.
        /// </summary>
        public static int GetNumFactionColours()
        {
            return mFactionColours.GetLength(0);
        }

        /// <summary>
        /// Indexes mAIs by faction - 1. Outside demo mode, AI k (k &gt;= 1) owns faction k + 1, so
        /// faction 2 maps to mAIs[1], and faction 1 maps to the rogue AI at mAIs[0].
        /// </summary>
        public bool EnemyDiscovered(int faction)
        {
            return mAIs[faction - 1].Discovered;
        }

        public void SetEnemyDiscovered(int faction)
        {
            mAIs[faction - 1].Discovered = true;
        }
    }
}
