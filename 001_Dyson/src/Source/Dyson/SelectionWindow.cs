/*
 * Shows a bottom-centred panel for the currently selected asteroid, and each frame turns mouse
 * input over the game world into highlighting, selecting, deselecting and sending seedlings
 * between asteroids. Update finds the asteroid under the cursor, handles presses and releases, and
 * recomputes the range check. RenderWorld and Draw read the fields Update leaves behind
 * (highlight, drag flags, send mode, send count, range result) to draw arrows, the range ring,
 * counts and the stats text. The panel's buttons send SelectionWindowArgs back to this window, and
 * ReceiveMessage maps their result codes to pausing or planting a tree.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Jalromex;
using Jalromex.Core;

using Jalromex.Input;

using Jalromex.UI;

using Jalromex.Maths;
using Jalromex.Drawing;

namespace Dyson {    
    /// <summary>
    /// Message raised by this window's buttons; Result holds the button's code, which
    /// ReceiveMessage reads as 0 for menu, 1 for defense tree and 2 for Dyson tree. Option is set
    /// only by the second constructor and is not read in this file.
    /// </summary>
    public class SelectionWindowArgs : UiEventArgs {
        public int Result;
        public bool Option;

        public SelectionWindowArgs( int result ) {
            Result = result;
        }
        public SelectionWindowArgs( int result, bool option ) {
            Result = result;
            Option = option;
        }
    }

    class SelectionWindow : Window {
        /// <summary>
        /// Shared by every instance; when false, the end of Update forces mDistCheckPassed to true,
        /// so sends and arrows ignore the range limit.
        /// </summary>
        public static bool EnableDistanceLimit = true;
    
        private Asteroid            mSelectedAsteroid;
        private Asteroid            mHighlightedAsteroid;
        /// <summary>
        /// Kept as a float so a held right button can raise it by fractions each frame; it is
        /// truncated to int when sent or printed, and Update caps it at mNumAvailableAgents.
        /// </summary>
        private float               mSendNumber;
        /// <summary>
        /// Screen point for the blinking sent-count, taken from the target asteroid at the moment
        /// of a send.
        /// </summary>
        private Vector3f            mFlashPos = new Vector3f();
        private float               mSendVel;
        /// <summary>
        /// Copied from the selected asteroid's GetSendDistance on every Update; RenderWorld uses it
        /// as the radius of the range ring.
        /// </summary>
        private float               mSendDist = 10;
        /// <summary>
        /// Frame counter advanced once per Draw while a flash is running; Draw shows the number
        /// when mFlash % 5 &lt; 3, so 3 of every 5 frames.
        /// </summary>
        private int                 mFlash;
        /// <summary>
        /// Seconds of flash left; set to 1 after each send and reduced by the frame time in Update.
        /// </summary>
        private float               mFlashTime;
        /// <summary>
        /// Count returned by SendAgentsToTarget, which can differ from the count requested; this is
        /// the number that flashes.
        /// </summary>
        private int                 mLastSendNumber;
        /// <summary>
        /// True when the selected asteroid has at least one human agent this frame; recomputed at
        /// the start of each Update.
        /// </summary>
        private bool                mAnyAgents;
        /// <summary>
        /// Left-button drag started on the selected asteroid; a release over another asteroid sends
        /// all available agents.
        /// </summary>
        private bool                mDragged;
        /// <summary>
        /// Right-button drag started on the selected asteroid; a release over the same asteroid
        /// enters send mode, and a release over another asteroid sends one agent.
        /// </summary>
        private bool                mRightDragged;
        /// <summary>
        /// True when the current press made the selection; on release it decides whether the
        /// selection is kept or dropped.
        /// </summary>
        private bool                mSelectedThisDrag;
        private int                 mNumAvailableAgents;
        /// <summary>
        /// Counted-send mode, entered by a right press and release on the selected asteroid. In
        /// this mode a left click on another asteroid sends mSendNumber, a right click adds one,
        /// and holding the right button ramps the count up.
        /// </summary>
        private bool                mSendMode;
        /// <summary>
        /// Set at the end of Update, so the release handling earlier in the next Update reads the
        /// previous frame's result.
        /// </summary>
        private bool                mDistCheckPassed;
        /// <summary>
        /// Runs from 0 (panel fully below the screen) to 1 (fully shown) and starts shown.
        /// </summary>
        private float               mSlideTimer = 1;
        /// <summary>
        /// Attributes for the seedling and missile icons on the buttons; Draw eases them toward the
        /// selected asteroid's attributes.
        /// </summary>
        private Attributes          mSeedlingData = new Attributes( 0.5f, 0.5f, 0.5f );

        /// <summary>
        /// Order matters: Draw reads index 0 as seedlings, 1 as name, 2 as core energy, 3 as
        /// attributes and 4 as trees.
        /// </summary>
        private List<Pane>          mPanes = new List< Pane >();

        /// <summary>
        /// Reused vertex buffer; DrawCircle overwrites all 64 entries on each call.
        /// </summary>
        private Vector3f[]          mRingVerts = new Vector3f[ 64 ];

        /// <summary>
        /// Set on selection from the min and max below, growing with the agent count.
        /// </summary>
        private float               mSendCircleRadius;
        private float               mSendCircleRadiusMin = 50;
        private float               mSendCircleRadiusMax = 200;

        private Button              mButtonSeeder;
        private Button              mButtonDefend;

        /// <summary>
        /// Null when nothing is selected.
        /// </summary>
        public Asteroid SelectedAsteroid { get { return mSelectedAsteroid; } }

        /// <summary>
        /// The panel is fixed at 640x72. Its five tooltip panes stay hidden until an asteroid is
        /// selected, and three buttons are anchored along its right edge.
        /// </summary>
        public SelectionWindow( UI ui, Widget parent, Rectangle rect )
            : base( ui, parent, rect ) {
            mSendCircleRadius = mSendCircleRadiusMin;

			Width = 640;
			Height = 72;

			// Centres the panel at the bottom: on a 1280x720 screen, Y = 720 - 72 = 648 and X =
			// 640 - 320 = 320. Update recomputes this each frame with a slide offset.
			mLocalRect.Y = Game.Instance.ScreenHeight - Height;
            mLocalRect.X = Game.Instance.ScreenWidth/2 - Width/2;
            Moveable = false;
            HasCloseButton = false;
            HasHideButton = false;

            // Panes are added in the order that Draw's index lookups expect, so inserting or
            // reordering panes shifts which text lands where.
            Rectangle scoreRect = new Rectangle( 200, 32, 200, 36 );
            mPanes.Add( AddToolTipPane( "This shows how many seedlings are present on this asteroid.".ToUpper(), scoreRect ) );

            scoreRect = new Rectangle( 8, 4, 200, 18 );
            mPanes.Add( AddToolTipPane( "This shows the name of the selected asteroid.".ToUpper(), scoreRect ) );

            scoreRect = new Rectangle( 200, 4, 200, 18 );
            mPanes.Add( AddToolTipPane( "This shows the core energy of the asteroid. If this reaches zero, the asteroid will be lost.".ToUpper(), scoreRect ) );

            scoreRect = new Rectangle( 8, 30, 200, 48 );
            mPanes.Add( AddToolTipPane( "This shows the asteroid's attributes. These will affect all seedlings born here.".ToUpper(), scoreRect ) );

            scoreRect = new Rectangle( 200, 18, 200, 18 );
            mPanes.Add( AddToolTipPane( "This shows how many trees are on this asteroid.".ToUpper(), scoreRect ) );

            // Hidden until a selection is made; selecting shows them and Deselect hides them
            // again.
            foreach( var pane in mPanes ) {
                pane.Hide();
            }

            // The slot index doubles as the result code. With w = 70, the right offsets are menu
            // 0*(70+2)+6 = 6, defend 1*(140+2)+6 = 148 and seeder 2*(140+2)+6 = 290.
            int w = 70;
            mButtonSeeder = AddButton( w*2, 2, null, "Plant a DYSON tree. This costs ".ToUpper() + Globals.Structures.TreeCost + " seedlings.".ToUpper() );
            mButtonDefend = AddButton( w*2, 1, null, "Plant a DEFENSE tree. This costs ".ToUpper() + Globals.StructuresDefense.TreeCost + " seedlings.".ToUpper() );
            var b = AddButton( w, 0, null, "Open the menu and pause the game." );
            b.Text = "MENU";
        }

        /// <summary>
        /// Adds an empty pane that exists only to carry a tooltip over part of the panel; the
        /// caller keeps it so Draw can place text at its position.
        /// </summary>
        private Pane AddToolTipPane( string tooltip, Rectangle r ) {
            var y = new Pane( Manager, this, r );
            y.Tooltip = tooltip;
            AddWidget( y );
            return y;
        }

        /// <summary>
        /// Button height is Height - 8, which is 64 at the fixed size, and it sits 4 px above the
        /// bottom. Index i sets both the release message's Result and the horizontal slot.
        /// </summary>
        private Button AddButton( int width, int i, string text, string tooltip ) {
            Rectangle r = new Rectangle( 0, 0, width, Height - 8 );
            Button mButtonMenu = new Button( Manager, this, r );
            mButtonMenu.Text = text;
            mButtonMenu.TextSize = 2;
            mButtonMenu.Tooltip = tooltip;
            mButtonMenu.Sticky = false;
            // Routes the release back to this window, so ReceiveMessage handles every button.
            mButtonMenu.OnReleasedMessage = new SelectionWindowArgs( i ).WithDestinationWidget( this );
            // Each slot spans width + 2 px, plus a 6 px margin from the right edge.
            mButtonMenu.AnchorOffsetRight = (uint)( i * ( width + 2 ) + 6 );
            mButtonMenu.AnchorH = AnchorH.Right;
            mButtonMenu.AnchorOffsetBottom = 4;
            mButtonMenu.AnchorV = AnchorV.Bottom;
            AddWidget( mButtonMenu );

            return mButtonMenu;
        }

        /// <summary>
        /// The planting codes do nothing while no asteroid is selected. Any message, whatever its
        /// type, is then passed on to the base window.
        /// </summary>
        public override bool ReceiveMessage( Widget SourceWidget, UiEventArgs message ) {
            if( message is SelectionWindowArgs ) {
                SelectionWindowArgs swa = (SelectionWindowArgs)message;
                if( swa.Result == 0 ) {
                    Game.Instance.ColonyGame.TryTogglePause();
                } else if( swa.Result == 1 ) {
                    if( mSelectedAsteroid != null )
                        mSelectedAsteroid.CreateStructureFromAgents( Colony.FACTION_HUMAN, StructureType.Defense );
                } else if( swa.Result == 2 ) {
                    if( mSelectedAsteroid != null )
                        mSelectedAsteroid.CreateStructureFromAgents( Colony.FACTION_HUMAN, StructureType.Dyson );
                }
            }
            
            return base.ReceiveMessage( SourceWidget, message );
        }

        /// <summary>
        /// Only delegates; all mouse handling happens in Update through Game.Mouse.
        /// </summary>
        public override bool HandleInput( KeyboardStateRecorder keys, MouseStateRecorder mouse ) {
            return base.HandleInput( keys, mouse );
        }

        /// <summary>
        /// Call once per frame with the elapsed time. It slides the panel, shows or hides the
        /// planting buttons, finds the asteroid under the cursor, handles presses, hold ramping and
        /// releases, and recomputes the range check that drawing reads.
        /// </summary>
        public void Update( float time ) {
			// Size is reapplied every frame before the position below is derived from it.
			Width = 640;
			Height = 72;
			
            if( mSelectedAsteroid != null ) {
                // At 1.5 per second, sliding from 0 to 1 takes about two thirds of a second; the
                // value is clamped at 1.
                if( mSlideTimer < 1 ) {
                    mSlideTimer += time * 1.5f;
                    if( mSlideTimer > 1 )
                        mSlideTimer = 1;
                }
				
				// Planting buttons show for asteroids the human faction owns, and also for barren
				// ones that are visible.
				bool showButtons = mSelectedAsteroid.Owner == Colony.FACTION_HUMAN;
				if( mSelectedAsteroid.IsBarren() && mSelectedAsteroid.IsVisible() )
					showButtons = true;
				
				if( showButtons ) {
					mButtonDefend.Show();
					mButtonSeeder.Show();
				}
				else {
					mButtonDefend.Hide();
					mButtonSeeder.Hide();
				}
            }
            else {
                // Without an active selection the panel slides away only when AutoHide is nonzero;
                // otherwise it stays where it is.
                if( Globals.P.AutoHide != 0 ) {
                    if( mSlideTimer > 0 ) {
                        mSlideTimer -= time * 1.5f;
                        if( mSlideTimer < 0 )
                            mSlideTimer = 0;
                    }
                }
				
				mButtonDefend.Hide();
				mButtonSeeder.Hide();
            }

            // Sine easing: slide 1 gives sin(pi/2) = 1 and offset 0 (fully shown), slide 0 gives
            // offset 72 (just off screen), and slide 0.5 gives 1 - 0.707 = 0.293 of 72, so 21 px.
            float offT = 1 - (float)Math.Sin( mSlideTimer * Math.PI * 0.5 );
            int offset = (int)( Height * offT );

            mLocalRect.Y = Game.Instance.ScreenHeight - Height + offset;
            mLocalRect.X = Game.Instance.ScreenWidth/2 - Width/2;

            // Counts down below zero; Draw only tests for > 0.
            if( mFlashTime > 0 ) {
                mFlashTime -= time;
            }

            // Recomputed from scratch each frame; it stays null while the cursor is over the panel
            // itself.
            mHighlightedAsteroid = null;

            ColonyGame game = Game.Instance.ColonyGame;
            mAnyAgents = false;
            mNumAvailableAgents = 0;
            if( mSelectedAsteroid != null ) {
                mNumAvailableAgents = mSelectedAsteroid.GetNumAgents( Colony.FACTION_HUMAN );
                if( mNumAvailableAgents > 0 ) {
                    mAnyAgents = true;
                }
            }

            // find which asteroid we are hovering over, if any
            if( !WorldRect.Contains( Game.Mouse.Position.X, Game.Mouse.Position.Y ) ) {
                // Cursor in world coordinates, tested against each candidate asteroid.
                Vector3f pos = game.Camera.GetMouseWorldPos();
                RectangleF screenRect = game.Camera.GetScreenRect();
                // Only buckets under the visible screen are scanned, widened by one before and two
                // after, and clamped to [0, NumBuckets) because the loop ends are exclusive. Both
                // axes use the same GetBucket and NumBuckets.
                int startI = game.GetBucket( screenRect.Left ) - 1;
                if( startI < 0 ) startI = 0;
                int endI = game.GetBucket( screenRect.Right ) + 2;
                if( endI >= game.NumBuckets ) endI = game.NumBuckets;
                int startJ = game.GetBucket( screenRect.Top ) - 1;
                if( startJ < 0 ) startJ = 0;
                int endJ = game.GetBucket( screenRect.Bottom ) + 2;
                if( endJ >= game.NumBuckets ) endJ = game.NumBuckets;

                float scale = game.Camera.Scale;

                // newMinDist goes to TrySelect by ref, and minDist takes its value after every
                // selectable asteroid, so later candidates are compared against it.
                const float fMaxDist = 10000;
                float minDist = fMaxDist;
                float newMinDist = minDist;
                for( int i = startI; i < endI; i++ ) {
                    for( int j = startJ; j < endJ; j++ ) {
                        List<GameEntity> bucket = game.Buckets[ i, j ];
                        foreach( GameEntity entity in bucket ) {
                            if( entity.Type == GameEntity.EntityType.Asteroid && entity.Selectable ) {
                                // An asteroid is highlighted only when TrySelect returns true,
                                // newMinDist is below minDist, the camera scale lies strictly
                                // inside the entity's zoom window, and the cursor falls inside a
                                // circle of the entity's radius.
                                if( entity.TrySelect( pos, ref newMinDist ) ) {
                                    if( newMinDist < minDist ) {
                                        if( scale > entity.MinZoomSelect 
                                        &&  scale < entity.MaxZoomSelect ) {
                                            float clickRadius = entity.Radius;
                                                                                        Circle circle = new Circle( new Vector2f( entity.Position.X, entity.Position.Y ), clickRadius );
                                            if( circle.Contains( new Vector2f( pos.X, pos.Y ) ) ) {
                                                mHighlightedAsteroid = (Asteroid)entity;
                                            }
                                        }
                                    }
                                }
                                minDist = newMinDist;
                            }
                        }
                    }
                }
            }

            // && binds tighter than ||, so a left press always enters, while a right press enters
            // only outside send mode; right presses in send mode are counted further down instead.
            if( Game.Mouse.LButtonJustPressed || Game.Mouse.RButtonJustPressed && !mSendMode ) {
                bool newSelection = false;
                if( mSelectedAsteroid != null ) {
                    // sending units
                    if( mHighlightedAsteroid != mSelectedAsteroid && mAnyAgents && mSendMode ) {
                        if( mHighlightedAsteroid != null ) {
                            float sendDist = mSelectedAsteroid.GetSendDistance();
                            if( mHighlightedAsteroid.DistanceTo( mSelectedAsteroid ) < sendDist + mHighlightedAsteroid.Radius ) {
                                int sent = mSelectedAsteroid.SendAgentsToTarget( Colony.FACTION_HUMAN, (int)mSendNumber, mHighlightedAsteroid );
                                // Stops channel 0 first so quick repeated sends restart the sound
                                // rather than overlap.
                                Game.Instance.SendSounds.KillChannel( 0 );
                                Game.Instance.SendSounds.PlaySound( "send", Globals.Asteroids.SendVolume );
                                // Stops the same click that sent from also selecting the target
                                // below.
                                newSelection = true;
                                mFlashTime = 1;
                                mLastSendNumber = sent;
                                mFlashPos = mHighlightedAsteroid.Position;
                            }
                        }
                    }
                    // adding plain old units
                    else {
                        // A press on the selected asteroid starts a drag: a right press starts the
                        // count at 1, a left press starts a full send. A press on empty space
                        // drops the selection.
                        mSelectedThisDrag = false;
                        if( mHighlightedAsteroid == mSelectedAsteroid ) {
                            if( Game.Mouse.RButtonJustPressed ) {
                                mRightDragged = true;
                                mSendNumber = 1;
                            }
                            else
                                mDragged = true;
                        }
                        if( mHighlightedAsteroid == null ) {
                            Deselect();
                        }
                    }
                }

                // selecting new asteroid
                if( newSelection == false && mHighlightedAsteroid != null && mHighlightedAsteroid != mSelectedAsteroid ) {
                    mSelectedAsteroid = mHighlightedAsteroid;
                    foreach( var pane in mPanes ) {
                        pane.Show();
                    }

                    mNumAvailableAgents = mSelectedAsteroid.GetNumAgents( Colony.FACTION_HUMAN ); 
                    float d = (float)mNumAvailableAgents / 500;
                    // For example, with 250 agents d = 0.5, so the radius is asteroid radius + 50
                    // + 150*0.5, which is the asteroid radius + 125.
                    mSendCircleRadius = mSelectedAsteroid.Radius + mSendCircleRadiusMin +(mSendCircleRadiusMax - mSendCircleRadiusMin)*d;
                    
                    mSelectedAsteroid.Select();
                    mSelectedThisDrag = true;
                    if( Game.Mouse.RButtonJustPressed ) {
                        mRightDragged = true;
                        mSendNumber = 1;
                    }
                    else
                        mDragged = true;
                    mSendNumber = 1;
                }

                // Any press handled here leaves send mode, whether or not it sent.
                mSendMode = false;
            }

            if( Game.Mouse.RButtonJustPressed && mSendMode ) {
                mSendNumber += 1;
            }
            // Holding right in send mode adds 0.1 to the speed each frame, then adds speed*time to
            // the count; at 60 fps, after ten frames the count has grown by about
            // (0.1+...+1.0)/60, which is 0.09.
            if( Game.Mouse.RButtonHeld && mSendMode ) { 
                mSendVel += 0.1f;
                mSendNumber += mSendVel * time;
            }
            else {
                mSendVel = 0;
            }
            // Caps the count at the agents available, so it drops to 0 when none are left.
            if( mSendNumber > mNumAvailableAgents ) {
                mSendNumber = mNumAvailableAgents;
            }
            
            // Release handling runs only once both buttons are up; the drag flags are cleared at
            // the end whether or not a drag was active.
            if( !Game.Mouse.LButtonHeld && !Game.Mouse.RButtonHeld ) {
                if( mDragged || mRightDragged ) {

                    if( mHighlightedAsteroid != null ) {
                        if( mHighlightedAsteroid == mSelectedAsteroid ) {
                            // Releasing a right drag on the same asteroid enters send mode at a
                            // count of 1; releasing a left drag there changes nothing.
                            if( mSelectedThisDrag || mRightDragged ) {
                                if( mRightDragged ) {
                                    mSendMode = true;
                                    mSendNumber = 1;
                                }
                            }
                        }
                        else {
                            // Release over another asteroid: a left drag sends every available
                            // agent and a right drag sends one, both only if the previous frame's
                            // range check passed.
                            if( mNumAvailableAgents > 0 && mDistCheckPassed ) {
                                int sendNum = 1;
                                if( mDragged ) sendNum = mNumAvailableAgents;
                                int sent = mSelectedAsteroid.SendAgentsToTarget( Colony.FACTION_HUMAN, sendNum, mHighlightedAsteroid );
                                Game.Instance.SendSounds.KillChannel( 0 );
                                Game.Instance.SendSounds.PlaySound( "send", Globals.Asteroids.SendVolume   );
                                mFlashTime = 1;
                                mLastSendNumber = sent;
                                mFlashPos = mHighlightedAsteroid.Position;
                            }
                            // deselect from the original selection if you drag not on a different asteroid
                            if( mSelectedThisDrag ) {
                                Deselect();
                            }
                        }
                    }
                    else {
                        // Releasing over empty space keeps a selection made by this press, but
                        // drops one made earlier.
                        if( !mSelectedThisDrag ) {
                            Deselect();
                        }
                    }
                }
                mRightDragged = false;
                mDragged = false;
            }

            // Range for the next frame's release and for drawing: against a highlighted asteroid
            // it compares centre distance with range plus target radius; otherwise it compares the
            // cursor's distance from the selected asteroid with the range alone.
            if( mSelectedAsteroid != null ) {
                mDistCheckPassed = false;

                float far = mSelectedAsteroid.GetSendDistance();
                mSendDist = far;
                if( mHighlightedAsteroid != null ) {
                    mDistCheckPassed = mHighlightedAsteroid.DistanceTo( mSelectedAsteroid ) < far + mHighlightedAsteroid.Radius;
                }
                else {
                    Vector3f pos = game.Camera.GetMouseWorldPos();
                    Vector3f dir = pos - mSelectedAsteroid.Position;
                    mDistCheckPassed = dir.Length < far;
                }

                if( !EnableDistanceLimit ) mDistCheckPassed = true;
            }
        }

        /// <summary>
        /// Draws in world space: the send-mode arrow, the drag arrow to the cursor and the range
        /// ring. Line width and arrowhead size are divided by the camera scale passed in.
        /// </summary>
        public void RenderWorld( float scale ) {
            float aspectScale = 0.5f / scale;

            ColorF arrowcol = new ColorF(0.8f,0.2f,0.1f,0.9f);

            // Send-mode arrow runs from the selected asteroid to the highlighted one, only when no
            // drag is active, agents exist and the target is in range.
            if( mHighlightedAsteroid != null ) {
                if( !mDragged && !mRightDragged ) {
                    if( mSendMode ) {
                        if( mSelectedAsteroid != null ) {
                            if( mSelectedAsteroid != mHighlightedAsteroid ) {
                                if( mAnyAgents && mDistCheckPassed ) {
                                    Game.DrawTexturedLine( Game.TextureIndex.Point, mSelectedAsteroid.Position, mHighlightedAsteroid.Position, aspectScale, arrowcol );

                                    Vector3f dir = mHighlightedAsteroid.Position - mSelectedAsteroid.Position;
                                    dir.Normalize();
                                    float angle = dir.Direction;
                                    // Arrowhead strokes leave at ±0.75*pi (±135°) from the travel
                                    // direction and are 30/scale long, starting 1.5/scale back
                                    // from the target's centre. The angle constructor is used the
                                    // same way in DrawCircle to trace the ring.
                                    Vector3f off = new Vector3f( angle + (float)( Math.PI * 0.75 ) );
                                    off *= 30.0f / scale;

                                    Vector3f pos = mHighlightedAsteroid.Position - dir * ( 1.5f / scale );
                                    Game.DrawTexturedLine( Game.TextureIndex.Point, pos, pos + off, aspectScale, arrowcol );

                                    off = new Vector3f( angle - (float)( Math.PI * 0.75 ) );
                                    off *= 30.0f / scale;
                                    Game.DrawTexturedLine( Game.TextureIndex.Point, pos, pos + off, aspectScale, arrowcol );
                                }
                            }
                        }
                    }
                }
            }

            ColonyGame game = Game.Instance.ColonyGame;
            Vector3f mousePos = game.Camera.GetMouseWorldPos();

            // Drag arrow to the cursor appears only once the cursor leaves the selected asteroid's
            // radius, and only when the human faction owns it or has agents there.
            if( mDragged || mRightDragged ) {
                if( mSelectedAsteroid != null ) {
                    if( mSelectedAsteroid.Owner == Colony.FACTION_HUMAN || mSelectedAsteroid.GetNumAgents( Colony.FACTION_HUMAN ) > 0 ) {
                        if( ( mousePos - mSelectedAsteroid.Position ).Length > mSelectedAsteroid.Radius && mDistCheckPassed ) {
                            Game.DrawTexturedLine( Game.TextureIndex.Point, mSelectedAsteroid.Position, mousePos, aspectScale, arrowcol );

                            Vector3f dir = mousePos - mSelectedAsteroid.Position;
                            dir.Normalize();
                            float angle = dir.Direction;
                            Vector3f off = new Vector3f( angle + (float)( Math.PI * 0.75 ) );
                            off *= 30.0f / scale;

                            Vector3f pos = mousePos - dir * ( 1.5f / scale );
                            Game.DrawTexturedLine( Game.TextureIndex.Point, pos, pos + off, aspectScale,arrowcol );

                            off = new Vector3f( angle - (float)( Math.PI * 0.75 ) );
                            off *= 30.0f / scale;

                            Game.DrawTexturedLine( Game.TextureIndex.Point, pos, pos + off, aspectScale, arrowcol );
                        }
                    }
                }
            }
            
            // Range ring of radius mSendDist appears while in send mode or dragging.
            if( mSendMode || mRightDragged || mDragged ) {
                if( mSelectedAsteroid != null ) {

                    if( mSelectedAsteroid.Owner == Colony.FACTION_HUMAN || mSelectedAsteroid.GetNumAgents( Colony.FACTION_HUMAN ) > 0 ) {
                        Vector3f pos = mSelectedAsteroid.Position;
                        float rad = mSendDist;
                        DrawCircle( aspectScale, ref arrowcol, ref pos, rad );
                    }
                }
            }
        }

        /// <summary>
        /// Fills the 64 ring vertices at steps of 2*pi/64, about 0.098 rad, then draws them as one
        /// polygon.
        /// </summary>
        private void DrawCircle( float arrowscale, ref ColorF arrowcol, ref Vector3f pos, float rad ) {
            int ringPoints = mRingVerts.Length;

            float dt = (float)( 2 * Math.PI / ringPoints );
            float t = 0;
            for( int i = 0; i < ringPoints; i++ ) {
                ref Vector3f v = ref mRingVerts[ i ];
                v = pos + new Vector3f( t ) * rad;
                t += dt;
            }
            Game.DrawPolygon( Game.TextureIndex.Point, mRingVerts, ringPoints, arrowcol, arrowscale );
        }

        /// <summary>
        /// Draws screen-space overlays (highlight spot, send counts, sent-count flash), then the
        /// panel's stats, leader line and button icons for the selected asteroid.
        /// </summary>
        public override void Draw() {
            ColorF col0 = new ColorF( 0.3f, 0.3f, 0.3f, 0.8f );

            ColonyGame game = Game.Instance.ColonyGame;
            // Nothing, not even the base window, is drawn while no game is running.
            if( game == null ) return;

            base.Draw();

            if( mHighlightedAsteroid != null ) {
                Vector2f scr = game.GetScreenCoords(  mHighlightedAsteroid.Position );
                Game.DrawSprite( Game.TextureIndex.Spot, new Vector3f( scr.X, scr.Y, 0 ), 64, 1, new ColorF( 1, 1, 1, 0.75f ) );

                if( mSelectedAsteroid != null ) {
                    if( mSelectedAsteroid.Owner == Colony.FACTION_HUMAN || mSelectedAsteroid.GetNumAgents( Colony.FACTION_HUMAN ) > 0 ) {
                        if( mSelectedAsteroid != mHighlightedAsteroid ) {
                            // Shows the pending send count above a different, in-range target
                            // while in send mode.
                            if( mAnyAgents && mDistCheckPassed && !mDragged && !mRightDragged && mSendMode ) {
                                Game.Font.PrintString( ( (int)mSendNumber ).ToString(), (int)scr.X - 10, (int)scr.Y - 40, System.Drawing.Color.DarkRed, false, 3.0f, true );
                            }
                        }
                    }
                }
            }

            // || binds looser than &&, so this is true with no highlight, or when the highlight is
            // the selected asteroid and the human faction owns it or has agents there; the count
            // is then drawn at the cursor.
            if( mHighlightedAsteroid == null
                ||
                ( mHighlightedAsteroid == mSelectedAsteroid )
                && ( mSelectedAsteroid != null )
                && (mSelectedAsteroid.Owner == Colony.FACTION_HUMAN || mSelectedAsteroid.GetNumAgents( Colony.FACTION_HUMAN ) > 0)
            ) {
                if( mSendMode && mDistCheckPassed ) {
                    Game.Font.PrintString( ( (int)mSendNumber ).ToString(), Game.Mouse.X - 10, Game.Mouse.Y - 40, System.Drawing.Color.DarkRed, false, 3.0f, true );
                }
            }

            if( mDragged || mRightDragged ) {
                if( mSelectedAsteroid != mHighlightedAsteroid && mDistCheckPassed ) {
                    if( mSelectedAsteroid.Owner == Colony.FACTION_HUMAN || mSelectedAsteroid.GetNumAgents( Colony.FACTION_HUMAN ) > 0 ) {
                        // During a right drag mSendNumber was set to 1 on press, so this shows 1,
                        // or 0 when none are available; a left drag shows all available, matching
                        // what the release sends.
                        int num = (int)Math.Min( mSendNumber, mNumAvailableAgents );
                        if( mDragged ) num = mNumAvailableAgents;
                        Game.Font.PrintString( ( num ).ToString(), Game.Mouse.X - 10, Game.Mouse.Y - 40, System.Drawing.Color.DarkRed, false, 3.0f, true );
                    }
                }
            }

            // Blinks the last sent count at the target's screen position while mFlashTime is
            // positive.
            if( mFlashTime > 0 ) {
                mFlash++;
                if( mFlash % 5 < 3 ) {
                    Vector2f scr = game.GetScreenCoords( mFlashPos );
                    Game.Font.BatchString( mLastSendNumber.ToString(), new Vector3f( scr.X - 10, scr.Y - 40, 10 ), new ColorF( Color.DarkRed ), false, 3.0f );
                }
            }

            // A leader line joins the asteroid's screen position to the panel's top edge, with its
            // end clamped to within 8 px of the panel's sides.
            if( mSelectedAsteroid != null ) {
                float alpha = 0.95f;
                ColorF white = new ColorF( 1, 1, 1, 0.9f * alpha );
				RectangleF r = mLocalRect;
                
                col0.A = alpha;

                Vector2f scr = game.GetScreenCoords( mSelectedAsteroid.Position );
                Vector3f screen = new Vector3f( scr.X, scr.Y, 0 );
                Game.DrawSprite( Game.TextureIndex.CircleFill, screen, 5, 1, col0 );

                float mx = scr.X;
                if( mx < r.Left + 8 ) {
                    mx = r.Left + 8;
                }
                if( mx > r.Right - 8 ) {
                    mx = r.Right - 8;
                }

                Game.DrawLine( screen, new Vector3f( mx, r.Y + 3, 0 ), col0, 2 );
                Batcher.Instance.Flush();

                const int z = 10;

                // Text anchors are the pane positions plus the window's world position; name and
                // core text are raised by 4 px.
                Vector3f t0name = new Vector3f( mPanes[ 1 ].X + WorldPosition.X, mPanes[ 1 ].Y + WorldPosition.Y - 4, z );
                Vector3f t0statsT = new Vector3f( mPanes[ 3 ].X + WorldPosition.X, mPanes[ 3 ].Y + WorldPosition.Y, z );
                Vector3f t0core = new Vector3f( mPanes[ 2 ].X + WorldPosition.X, mPanes[ 2 ].Y + WorldPosition.Y - 4, z );
                Vector3f t0seed = new Vector3f( mPanes[ 0 ].X + WorldPosition.X, mPanes[ 0 ].Y + WorldPosition.Y, z );
                Vector3f t0trees = new Vector3f( mPanes[ 4 ].X + WorldPosition.X, mPanes[ 4 ].Y + WorldPosition.Y, z );

                // Undiscovered asteroids show only this label, with no stats.
                if( !mSelectedAsteroid.IsVisible() ) {
                    Game.Font.BatchString( "UNDISCOVERED", t0name, white, false, 2 );
                }
                else {
                    Game.Font.BatchString( mSelectedAsteroid.Name, t0name, white, false, 2 );

                    // Attribute bars are 80 px at a value of 1; for example, Energy 0.5 gives a 40
                    // px bar.
                    float width = 80;
                    float energyW = mSelectedAsteroid.Attribs.Energy * width;
                    float strengthW = mSelectedAsteroid.Attribs.Strength * width;
                    float speedW = mSelectedAsteroid.Attribs.Speed * width;
                    
                    int sy = (int)t0statsT.Y;
                    ColorF energyC = new ColorF( 1, 1, 0.5f, 0.9f * alpha ); 
                    string energyStr = "ENERGY: ";
                    string strengthStr = "STRENGTH: ";
                    string speedStr = "SPEED: ";
                    float S = 2;

                    // Labels sit 13 px above their bar row, and rows step down 14 px each.
                    float txpos = sy - 13;

                    // Bars start after the widest of the three labels, so all three line up.
                    float txc = Math.Max( Game.Font.GetStringWidth( energyStr, S ), Game.Font.GetStringWidth( strengthStr, S ) );
                    txc = Math.Max( txc, Game.Font.GetStringWidth( speedStr, S ) );
                    txc += t0statsT.X;
                    
                    Game.Font.BatchString( energyStr, new Vector3f( t0statsT.X, txpos, z ), energyC, false, S );
                    Game.DrawTexturedLine( Game.TextureIndex.Pixel, new Vector3f( txc, sy, z ), new Vector3f( (int)( txc+energyW ), sy, z ), 4.0f, energyC );
                    sy += 14;
                    txpos += 14;
                    ColorF strengthC = new ColorF( 1, 0.5f, 0.5f, 0.9f * alpha );
                    Game.Font.BatchString( strengthStr, new Vector3f( t0statsT.X, txpos, z ), strengthC, false, S );
                    Game.DrawTexturedLine( Game.TextureIndex.Pixel, new Vector3f( txc, sy, z ), new Vector3f( (int)( txc+strengthW ), sy, z ), 4.0f, strengthC );
                    sy += 14;
                    txpos += 14;
                    ColorF speedC = new ColorF( 0.5f, 0.5f, 1, 0.9f * alpha );
                    Game.Font.BatchString( speedStr, new Vector3f( t0statsT.X, txpos, z ), speedC, false, S );
                    Game.DrawTexturedLine( Game.TextureIndex.Pixel, new Vector3f( txc, sy, z ), new Vector3f( (int)( txc+speedW ), sy, z ), 4.0f, speedC );
                    
                    // Core health is shown times 100 and truncated, so 0.756 displays as 75.
                    Game.Font.BatchString( "CORE ENERGY: " + (int)( mSelectedAsteroid.CoreHealth * 100 ), t0core, white, false, 2 );					
                    Game.Font.BatchString( "TREES: " + mSelectedAsteroid.Structures.Count + " / " + Globals.Asteroids.MaxNumStructures, t0trees, white, false, 2 );
					Game.Font.BatchString( "SEEDLINGS: " + mSelectedAsteroid.GetNumAgents( Colony.FACTION_HUMAN ).ToString(), t0seed + new Vector3f( 0, 0, 0 ), white, false, 2 );
					
					// Enemy count sums agents of every faction except the human one.
					int numFactions = ColonyGame.NumFactions;
					int numEnemy = 0;
					for( int i = 0; i < numFactions; i++ ) {
						if( i != Colony.FACTION_HUMAN ) {
							numEnemy += mSelectedAsteroid.GetNumAgents( i );
						}
					}
                    Game.Font.BatchString( "ENEMIES: " + numEnemy, t0seed + new Vector3f( 0, 14, 0 ), white, false, 2 );
				}

                Batcher.Instance.Flush();
            }
            
            // Icon colour uses the human faction only when there is structure space and enough
            // seedlings for a Dyson tree; otherwise it uses faction 0's colour.
            int faction = 0;
            if( mSelectedAsteroid != null ) {
                faction = Colony.FACTION_HUMAN;
                // check if human has space
                if( !mSelectedAsteroid.AvailableStructureSpace() || mSelectedAsteroid.GetNumAgents( Colony.FACTION_HUMAN ) < Globals.Structures.TreeCost ) {
                    faction = 0;
                }
            }

            ColorF col1 = ColonyGame.GetFactionColour( faction, 0 );
            col1.A = 0.2f;
            if( !mButtonSeeder.Hidden && mSelectedAsteroid != null ) {
                // Moves 10% of the remaining gap each Draw; easing from 0.5 toward 1.0 gives 0.55,
                // then 0.595, and so on.
                mSeedlingData.mData += ( mSelectedAsteroid.Attribs.mData - mSeedlingData.mData ) * 0.1f;
                Vector3f mid = new Vector3f( mButtonSeeder.X + mButtonSeeder.Width / 2, mButtonSeeder.Y + mButtonSeeder.Height / 2, 0 );
                Vector3f off = new Vector3f( mButtonSeeder.Width / 2, 0, 0 );
                mid.X += WorldPosition.X;
                mid.Y += WorldPosition.Y;

                mid.Y += 3;
                float aspect = 1.2f;
                Game.DrawSprite( Game.TextureIndex.Spot, mid - off, mid + off, col1, col1, aspect, aspect ); 

                mid.Y += 5;
                Agent.DrawSeedling( mSeedlingData, 1, mid, faction, 0, 0, 1, 1.57079f, 1 );
            }

            // Same test for the defense button, using the defense tree cost.
            faction = 0;
            if( mSelectedAsteroid != null ) {
                faction = Colony.FACTION_HUMAN;
                // check if human has space
                if( !mSelectedAsteroid.AvailableStructureSpace() || mSelectedAsteroid.GetNumAgents( Colony.FACTION_HUMAN ) < Globals.StructuresDefense.TreeCost ) {
                    faction = 0;
                }
            }

            col1 = ColonyGame.GetFactionColour( faction, 0 );
            col1.A = 0.2f;
            if( !mButtonDefend.Hidden && mSelectedAsteroid != null ) {
                Vector3f mid = new Vector3f( mButtonDefend.X + mButtonDefend.Width / 2, mButtonDefend.Y + mButtonDefend.Height / 2, 0 );
                Vector3f off = new Vector3f( mButtonDefend.Width / 2, 0, 0 );
                mid.X += WorldPosition.X;
                mid.Y += WorldPosition.Y;

                float aspect = 1.2f;

                mid.Y += 3;
                Game.DrawSprite( Game.TextureIndex.Spot, mid - off, mid + off, col1, col1, aspect, aspect );
                mid.Y += 3;
                // The missile icon reuses the eased seedling attributes.
                Missile.DrawMissile( mSeedlingData, 1, mid, faction, 0, 0, 1, 4.71238f, 1 );
            }

            Batcher.Instance.Flush();
        }

        /// <summary>
        /// Clears the selection and every drag and send-mode flag, and hides the tooltip panes, so
        /// no pending send survives it.
        /// </summary>
        private void Deselect() {
            mSelectedAsteroid = null;
            mSendMode = false;
            mDragged = false;
            mRightDragged = false;
            mSelectedThisDrag = false;
            mNumAvailableAgents = 0;
            mSendMode = false;
            foreach( var pane in mPanes ) {
                pane.Hide();
            }

        }
    }
}
