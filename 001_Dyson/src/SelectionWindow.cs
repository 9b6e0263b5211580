/*
 * Runs the asteroid info panel at the bottom of the screen and the mouse commands that select an
 * asteroid and send seedlings from it. Update must run each frame before RenderWorld and Draw. It
 * slides the panel, finds the asteroid under the mouse through the game's spatial buckets, and
 * turns clicks, drags and releases into selection, send mode and SendAgentsToTarget calls. It also
 * recomputes the distance check that both draw methods and the next release read. RenderWorld
 * draws world-space arrows and the range ring. Draw draws the panel text, attribute bars, counts
 * and tree-button icons. ReceiveMessage handles button presses, keyed by the index passed to
 * AddButton.
 */
using System;
using System.Collections.Generic;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using Drawing=System.Drawing;
using Jalromex;
using Jalromex.Maths;
using Jalromex.Collision;
using Jalromex.Drawing;
using Jalromex.Input;
using Jalromex.UI;
using Jalromex.Resources;
using Jalromex.Core;
using Tao.OpenGl;

namespace ProcGenGame
{
	class SelectionWindow : Window
	{
		public Asteroid SelectedAsteroid
		{
			get { return mSelectedAsteroid;
			}
		}

		Asteroid mSelectedAsteroid;
		Asteroid mHighlightedAsteroid;

		Vector3f mFlashPos = new Vector3f();
		/// <summary>
		/// Held as a float so that a held right button can add fractional amounts each frame. It is
		/// truncated to an int when shown or sent, and clamped to the available agents in Update.
		/// </summary>
		float mSendNumber;
		float mSendVel;
		int mFlash;
		/// <summary>
		/// Counts down in seconds from 1.0 after a send. While it is positive, Draw blinks the last
		/// sent count at mFlashPos.
		/// </summary>
		float mFlashTime;
		float mSendDist = 10.0f;
		int mLastSendNumber;
		bool mAnyAgents;
		bool mDragged;
		bool mRightDragged;
		/// <summary>
		/// True when the current press selected a new asteroid. This decides whether releasing the
		/// button deselects again.
		/// </summary>
		bool mSelectedThisDrag;
		int mNumAvailableAgents;
		bool mSendMode;
		/// <summary>
		/// Computed at the end of Update and read by RenderWorld, Draw and the next Update's
		/// release handling.
		/// </summary>
		bool mDistCheckPassed;
		/// <summary>
		/// Static, so it applies to every window. When false, the distance check always passes.
		/// </summary>
		public static bool EnableDistanceLimit=true;
		
		/// <summary>
		/// Runs from 0 (panel slid fully below the screen) to 1 (panel fully shown). It starts
		/// shown.
		/// </summary>
		float mSlideTimer = 1.0f;

		Button mButtonSeeder;
		Button mButtonDefend;
		/// <summary>
		/// Eased toward the selected asteroid's attributes in Draw, so the seedling icon on the
		/// Dyson button changes smoothly between selections.
		/// </summary>
		Attributes mSeedlingData = new Attributes( 0.5f,0.5f,0.5f );

		/// <summary>
		/// The order of the panes matters: Draw reads them by index. 0 is seedlings, 1 is name, 2
		/// is core energy, 3 is attributes and 4 is trees.
		/// </summary>
		List<Pane> mPanes = new List<Pane>();

		public SelectionWindow( UI ui, Widget parent, Drawing.Rectangle rect ) : base( ui, parent, rect )
		{
			mSendCircleRadius = mSendCircleRadiusMin;

			Width = 640;
			Height = 72;

			// Centres the panel on the bottom edge. For example, a 1280x720 screen gives X = 640 -
			// 320 = 320 and Y = 720 - 72 = 648.
			mLocalRect.Y = Game.Instance.ScreenHeight - Height;
			mLocalRect.X = (int)Game.Instance.ScreenWidth/2 - Width/2;

			Moveable = false;
			HasCloseButton = false;
			HasHideButton = false;

			Drawing.Rectangle r = new Drawing.Rectangle( 200,32,200,36 );
			mPanes.Add( AddToolTipPane( "This shows how many seedlings are present on this asteroid.".ToUpper(),r ) );
			r = new Drawing.Rectangle( 8,4,200,18 );
			mPanes.Add( AddToolTipPane( "This shows the name of the selected asteroid.".ToUpper(),r ) );
			r = new Drawing.Rectangle( 200,4,200,18 );
			mPanes.Add( AddToolTipPane( "This shows the core energy of the asteroid. If this reaches zero, the asteroid will be lost.".ToUpper(),r ) );
			r = new Drawing.Rectangle( 8,30,200,48 );
			mPanes.Add( AddToolTipPane( "This shows the asteroid's attributes. These will affect all seedlings born here.".ToUpper(),r ) );
			r = new Drawing.Rectangle( 200,18,200,18 );
			mPanes.Add( AddToolTipPane( "This shows how many trees are on this asteroid.".ToUpper(),r ) );

			// The tooltip panes stay hidden until an asteroid is selected, and Deselect hides them
			// again.
			foreach( Pane pane in mPanes )
			{
				pane.Hide();
			}


			const int BW = 70;

			// The second argument is the button index. It sets the position from the right and the
			// message value that ReceiveMessage switches on: 0 is menu, 1 is defence tree, 2 is
			// Dyson tree.
			mButtonSeeder = AddButton( BW, 2, null, "Plant a DYSON tree. This costs ".ToUpper() + Globals.Structures.TreeCost + " seedlings.".ToUpper() );
			mButtonDefend = AddButton( BW, 1, null, "Plant a DEFENSE tree. This costs ".ToUpper() + Globals.Structures.TreeCost + " seedlings.".ToUpper() );

			Button menuButton = AddButton( BW, 0, null, "Open the menu and pause the game." );
			menuButton.Text = "MENU";
		}

		/// <summary>
		/// Creates an invisible area that only carries a tooltip over one region of the panel.
		/// </summary>
		Pane AddToolTipPane( string tooltip, Drawing.Rectangle r )
		{
			Pane pane = new Pane( Manager, this, r );
			pane.Tooltip = tooltip;
			AddWidget( pane );
			return pane;
		}

		/// <summary>
		/// Buttons are anchored to the bottom-right corner. The right offset is i*(width+2)+6, so
		/// with width 70 the indices 0, 1 and 2 sit 6, 78 and 150 pixels from the right edge, with
		/// 2 pixels between them.
		/// </summary>
		Button AddButton( int width, int i, string text, string tooltip )
		{
			Button b = new Button( Manager, this, new Drawing.Rectangle( 0,0, width, Height - 8) );

			b.Text = text;
			b.TextSize = 2.0f;
			b.Tooltip = tooltip;

			b.Sticky = false;
			b.OnReleasedMessage = new Message();
			b.OnReleasedMessage.Type = MessageType.None;
			// Data[0] of 0 marks the message as coming from this panel's buttons. Data[1] carries
			// the index.
			b.OnReleasedMessage.Data[0] = 0;
			b.OnReleasedMessage.Data[1] = i;

			b.AnchorOffsetRight = (uint)(i*(width+2) + 6);
			b.AnchorH = AnchorH.Right;
			b.AnchorOffsetBottom = 4;
			b.AnchorV = AnchorV.Bottom;
			AddWidget( b );

			return b;
		}

		/// <summary>
		/// Handles the release messages of the three buttons. Both tree buttons do nothing when no
		/// asteroid is selected. The message is still passed to the base class afterwards.
		/// </summary>
		public override bool ReceiveMessage(Widget SourceWidget,Message message)
		{
			switch( message.Type )
			{
				case MessageType.None:
				{
					if( message.Data[0] == 0 )
					{
						switch( message.Data[1] )
						{
							case 0:
							{
								Game.Instance.ColonyGame.TryTogglePause();
								break;
							}
							case 1:
							{
								if( mSelectedAsteroid != null )
								{
									mSelectedAsteroid.CreateStructureFromAgents( 1, StructureType.DefenseTree );
								}
								break;
							}
							case 2:
							{
								if( mSelectedAsteroid != null )
								{
									mSelectedAsteroid.CreateStructureFromAgents( 1, StructureType.DysonTree );
								}
								break;
							}
						}
					}
					break;
				}
				default:
					break;
			}

			return base.ReceiveMessage(SourceWidget, message);
		}
		
		public override bool HandleInput(KeyboardStateRecorder keys,MouseStateRecorder mouse)
		{
			return base.HandleInput(keys, mouse);
		}

		/// <summary>
		/// A reused buffer of 64 points for the range ring that DrawCircle fills in.
		/// </summary>
		Vector3f[] mRingVerts = new Vector3f[64];

		float mSendCircleRadius;
		float mSendCircleRadiusMin = 50.0f;
		float mSendCircleRadiusMax = 200.0f;

		/// <summary>
		/// Per-frame logic. Its steps share fields, and the order below matters: hover detection,
		/// then press handling, then the send count, then release handling, and finally the
		/// distance check, which is used by the next frame's release.
		/// </summary>
		public void Update(float time)
		{
			Width = 640;
			Height = 72;

			//animate panel
			if( mSelectedAsteroid != null )
			{
				// The timer moves 1.5 units per second, so a full slide in or out takes about 0.67
				// seconds.
				if( mSlideTimer < 1.0f )
				{
					mSlideTimer += time*1.5f;
					if( mSlideTimer > 1.0f ) mSlideTimer = 1.0f;
				}

				// The tree buttons are shown only for asteroids whose Owner is 1.
				if( mSelectedAsteroid.Owner == 1 )
				{
					mButtonDefend.Show();
					mButtonSeeder.Show();
				}
				else
				{
					mButtonDefend.Hide();
					mButtonSeeder.Hide();
				}
			}
			else
			{
				// The panel slides away only when AutoHide is set. Otherwise it stays on screen
				// with no selection.
				if( (Globals.P.AutoHide != 0) && (mSlideTimer>0.0f) )
				{
					mSlideTimer -= time*1.5f;
					if( mSlideTimer < 0.0f ) mSlideTimer = 0.0f;
				}

				mButtonDefend.Hide();
				mButtonSeeder.Hide();
			}

			// An ease curve. a = 1 - sin(t*pi/2), so t=1 gives offset 0 (fully shown), t=0 gives
			// offset Height (72, fully off screen), and t=0.5 gives a≈0.293 and offset 21.
			float a = 1.0f-(float)Math.Sin(mSlideTimer*Math.PI*0.5f);
		
			int offset = (int)(Height*a);
			
			mLocalRect.Y = Game.Instance.ScreenHeight-Height + offset;
			mLocalRect.X = (int)Game.Instance.ScreenWidth/2 - Width/2;


			if( mFlashTime > 0.0f )
			{
				mFlashTime -= time;
			}

			// The highlight is recomputed from scratch every frame. It stays null while the mouse
			// is over the panel itself.
			mHighlightedAsteroid = null;
			ColonyGame g = Game.Instance.ColonyGame;

			mAnyAgents=false;
			mNumAvailableAgents = 0;
			
			if( mSelectedAsteroid != null )
			{	
				mNumAvailableAgents = mSelectedAsteroid.GetNumAgents(Globals.Factions.Player);
				if( mNumAvailableAgents > 0 ) mAnyAgents = true;
			}

			// The world is searched only when the cursor is outside this window's rectangle.
			if( !WorldRect.Contains( Game.Mouse.Position.X, Game.Mouse.Position.Y) )
			{
				Vector3f pos = g.Camera.GetMouseWorldPos();
				
				Drawing.RectangleF rect = g.Camera.GetScreenRect();

				// The visible rectangle's bucket range is widened by one bucket before and two
				// after, then clamped to [0, NumBuckets]. The loops use <, so the upper bound
				// NumBuckets stays in range.
				int minBX = (int)g.GetBucket(rect.Left) - 1;
				if(minBX < 0) { minBX = 0; }

				int maxBX = (int)g.GetBucket(rect.Right) + 2;
				if(maxBX >= g.NumBuckets) { maxBX = g.NumBuckets; }
		
				int minBY = (int)g.GetBucket(rect.Top) - 1;
				if(minBY < 0) { minBY = 0; }

				int maxBY = (int)g.GetBucket(rect.Bottom) + 2;
				if(maxBY >= g.NumBuckets) { maxBY = g.NumBuckets; }

				float scale = g.Camera.Scale;

				float minDist = 10000.0f;
				float dist = minDist;

				for(int bx=minBX;bx<maxBX; bx++)
				{
					for(int by=minBY;by<maxBY; by++)
					{
						List< GameEntity > el = g.Buckets[bx,by];

						foreach( GameEntity e in el )
						{
							if( e.Type == GameEntity.EntityType.Asteroid && e.Selectable )
							{
								Asteroid asteroid = (Asteroid)e;
								// TrySelect takes dist by reference and may update it. An asteroid
								// becomes the highlight only if it also passes the camera-scale
								// window and the mouse lies inside its radius circle.
								if( asteroid.TrySelect( pos, ref dist ) )
								{
									if( dist < minDist )
									if( scale > asteroid.MinZoomSelect && scale < asteroid.MaxZoomSelect )
									{
										float r = asteroid.Radius;
										Circle selectionCollider = new Circle( new Vector2f(asteroid.Position.X,asteroid.Position.Y), r );
										if( selectionCollider.Contains( new Vector2f( pos.X, pos.Y ) ) )
										{
											mHighlightedAsteroid = asteroid;
										}
									}
								}
								minDist = dist;
							}
						}
					}
				}
			}

			// A right press counts as a new press only outside send mode. Inside send mode it
			// instead increments the count below.
			if( Game.Mouse.LButtonJustPressed || (Game.Mouse.RButtonJustPressed && mSendMode ==false) )
			{
				bool sent = false;
				if( mSelectedAsteroid != null )
				{
					// In send mode, a click on another asteroid within send distance plus that
					// target's radius sends the chosen count and starts the flash.
					if( (mHighlightedAsteroid != mSelectedAsteroid) && mAnyAgents && mSendMode==true )
					{
						if( mHighlightedAsteroid != null )
						{
							float dist = mSelectedAsteroid.GetSendDistance();

							if( mHighlightedAsteroid.DistanceTo( mSelectedAsteroid ) < dist + mHighlightedAsteroid.Radius )
							{
								mSelectedAsteroid.SendAgentsToTarget( Globals.Factions.Player, (int)mSendNumber, mHighlightedAsteroid );
								Game.Instance.SendSounds.KillChannel(0);
								Game.Instance.SendSounds.PlaySound("send",Globals.Menu.SendVolume);
								sent=true;

								mFlashTime = 1.0f;
								mLastSendNumber = (int)mSendNumber;
								mFlashPos = mHighlightedAsteroid.Position;
							}
						}
					}
					else
					{
						// Outside send mode, pressing on the selected asteroid starts a drag
						// (right or left), and pressing on empty space deselects.
						mSelectedThisDrag=false;
						if( mHighlightedAsteroid == mSelectedAsteroid )
						{
							if( Game.Mouse.RButtonJustPressed )
							{
								mRightDragged = true;
								mSendNumber = 1;
							}
							else
							{
								mDragged = true;
							}
						}
						if( mHighlightedAsteroid == null )
						{
							Deselect();
						}
					}
				}

				// A press on a different asteroid selects it, unless this press has just sent
				// agents to it.
				if( (sent==false) && (mHighlightedAsteroid != null ) && (mHighlightedAsteroid != mSelectedAsteroid) )
				{
					mSelectedAsteroid = mHighlightedAsteroid;

					foreach( Pane pane in mPanes )
					{
						pane.Show();
					}

					mNumAvailableAgents = mSelectedAsteroid.GetNumAgents(Globals.Factions.Player);
					// The ring radius grows with the number of agents and is not capped. For
					// example, radius 20 with 250 agents gives 20 + 50 + 150*0.5 = 145, and 1000
					// agents gives 370.
					float sendRatio = mNumAvailableAgents/500.0f;
					mSendCircleRadius = mSelectedAsteroid.Radius+mSendCircleRadiusMin + (mSendCircleRadiusMax-mSendCircleRadiusMin)*sendRatio;

					mSelectedAsteroid.Select();

					mSelectedThisDrag = true;
					if( Game.Mouse.RButtonJustPressed )
					{
						mRightDragged = true;
						mSendNumber = 1;
					}
					else
					{
						mDragged = true;
					}
					mSendNumber = 1;
				}

				// Any handled press leaves send mode. Only the release logic below can turn it on
				// again.
				mSendMode = false;
			}

			if( Game.Mouse.RButtonJustPressed )
			{
				if( mSendMode )
				{
					mSendNumber ++;
				}
			}
			// Holding the right button accelerates the count. The speed rises by 0.1 per Update
			// call and the count rises by speed times the frame time. The speed resets when the
			// button is released.
			if( Game.Mouse.RButtonHeld )
			{
				if( mSendMode )
				{
					mSendVel+=0.1f;
					mSendNumber+=mSendVel*time;
				}
			}
			else
			{
				mSendVel = 0.0f;
			}

			// The clamp also forces the count down to 0 when no agents are available.
			if( mSendNumber > mNumAvailableAgents )
			{
				mSendNumber = mNumAvailableAgents;
			}

			// Release handling runs once both buttons are up after a drag. The first else below
			// pairs with the equality test (released over another asteroid). The last else pairs
			// with the null test (released over nothing).
			if( Game.Mouse.LButtonHeld == false && Game.Mouse.RButtonHeld == false )
			if( mDragged || mRightDragged )
			{
				if( mHighlightedAsteroid != null )
				if( mHighlightedAsteroid == mSelectedAsteroid ) 
				{
					// This is true only for a right drag, so only a right drag released back on
					// the selected asteroid enters send mode, starting at 1.
					if( ( mSelectedThisDrag || mRightDragged ) && mRightDragged )
					{
						mSendMode = true;
						mSendNumber = 1;
					}
				}
				else
				{
					// This uses mDistCheckPassed from the end of the previous Update. A left drag
					// sends every available agent, and a right drag sends one.
					if( mNumAvailableAgents>0 && mDistCheckPassed == true )
					{
						int num = 1;
						if( mDragged )
						{
							num = mNumAvailableAgents;
						}
						mSelectedAsteroid.SendAgentsToTarget( Globals.Factions.Player, num, mHighlightedAsteroid );
						Game.Instance.SendSounds.KillChannel(0);
						Game.Instance.SendSounds.PlaySound("send",Globals.Menu.SendVolume);

						mFlashTime = 1.0f;
						mLastSendNumber = num;
						mFlashPos = mHighlightedAsteroid.Position;
					}
					// A drag that began by selecting this asteroid does not keep the selection
					// after sending.
					if( mSelectedThisDrag )
					{
						Deselect();
					}
				}
				else
				{
					// Releasing over empty space drops a selection that existed before this press.
					// A selection made by this press survives.
					if( mSelectedThisDrag == false )
					{
						Deselect();
					}
				}

				mRightDragged = false;
				mDragged = false;
			}

			if( mSelectedAsteroid != null )
			{
				mDistCheckPassed = false;
				float dist = mSelectedAsteroid.GetSendDistance();
				mSendDist = dist;

				if( mHighlightedAsteroid != null )
				{
					// A target counts as in range when its centre is within send distance plus its
					// own radius. Without a target, the mouse point itself must be within the send
					// distance.
					mDistCheckPassed = (mHighlightedAsteroid.DistanceTo( mSelectedAsteroid ) < dist+mHighlightedAsteroid.Radius);
				}
				else
				{
					Vector3f mousePos = g.Camera.GetMouseWorldPos();
					Vector3f d = mousePos - mSelectedAsteroid.Position;

					mDistCheckPassed = (d.Length<mSendDist);
				}

				if( EnableDistanceLimit == false )
				{
					mDistCheckPassed = true;
				}

			}
		}

		/// <summary>
		/// Draws in world space. Line widths use 0.5/scale and arrowhead sizes use 30/scale, so at
		/// scale 2 a line is 0.25 wide with heads 15 long.
		/// </summary>
		public void RenderWorld( float scale )
		{
			float dropScale = 0.5f/scale;

			ColorF col = new ColorF( 0.8f,0.2f,0.1f,0.9f );

			// The send-mode arrow is drawn only when every condition holds: a distinct target
			// under the mouse, no drag in progress, agents available and the target in range.
			if( mHighlightedAsteroid != null )
			if( mDragged == false && mRightDragged == false )
			if( mSendMode )
			if( mSelectedAsteroid != null )
			if( mSelectedAsteroid != mHighlightedAsteroid )
			if( mAnyAgents )
			if( mDistCheckPassed )
			{
				Game.DrawTexturedLine( Game.TextureIndex.Point, mSelectedAsteroid.Position, mHighlightedAsteroid.Position, dropScale, col );

				Vector3f lineDir = mHighlightedAsteroid.Position-mSelectedAsteroid.Position;
				lineDir.Normalize();

				float lineAngle = lineDir.Direction;

				// Each head stroke points 135 degrees away from the line direction, one on each
				// side. The tip sits 1.5/scale back from the end point.
				Vector3f arrowVec = new Vector3f((double)(lineAngle + Math.PI*0.75f));
				arrowVec*=30.0f/scale;

				Vector3f ppos = mHighlightedAsteroid.Position-lineDir*(1.5f/scale); 
				Game.DrawTexturedLine( Game.TextureIndex.Point, ppos, ppos+arrowVec, dropScale, col ); 
				arrowVec = new Vector3f((double)(lineAngle - Math.PI*0.75f));
				arrowVec*=30.0f/scale;
				Game.DrawTexturedLine( Game.TextureIndex.Point, ppos, ppos+arrowVec, dropScale, col ); 
				
			}

			ColonyGame g = Game.Instance.ColonyGame;
			Vector3f mousePos = g.Camera.GetMouseWorldPos();
			if( mDragged || mRightDragged )
			{
				if( mSelectedAsteroid != null && mSelectedAsteroid.Owner == Globals.Factions.Player )
				{
					Vector3f d = mousePos - mSelectedAsteroid.Position;
					// The drag arrow is drawn only once the mouse leaves the selected asteroid's
					// radius and the mouse or target is in range.
					if( d.Length>mSelectedAsteroid.Radius && mDistCheckPassed )
					{
						Game.DrawTexturedLine( Game.TextureIndex.Point, mSelectedAsteroid.Position, mousePos, dropScale, col );

						Vector3f lineDir = mousePos-mSelectedAsteroid.Position;
						lineDir.Normalize();

						float lineAngle = lineDir.Direction;

						Vector3f arrowVec = new Vector3f((double)(lineAngle + Math.PI*0.75f));
						arrowVec*=30.0f/scale;

						Vector3f ppos = mousePos-lineDir*(1.5f/scale);                        
						Game.DrawTexturedLine( Game.TextureIndex.Point, ppos, ppos+arrowVec, dropScale, col );                        
						arrowVec = new Vector3f((double)(lineAngle - Math.PI*0.75f));
						arrowVec*=30.0f/scale;
						Game.DrawTexturedLine( Game.TextureIndex.Point, ppos, ppos+arrowVec, dropScale, col );                        
					}
				}
			}

			// The ring shows the current send distance around a player-owned selection.
			if( mSendMode || mRightDragged || mDragged )
			{
				if( mSelectedAsteroid != null && mSelectedAsteroid.Owner == Globals.Factions.Player )
				{
					Vector3f centrePos = mSelectedAsteroid.Position;
					float r = mSendDist;
					DrawCircle( dropScale, ref col, ref centrePos, r );
				}
			}
		}

		/// <summary>
		/// Writes 64 evenly spaced points (a step of 2*pi/64 ≈ 0.098 rad) into mRingVerts in place
		/// through a ref local, then draws them as one polygon.
		/// </summary>
		void DrawCircle( float arrowscale, ref ColorF arrowcol, ref Vector3f pos, float rad )
		{
			int num = mRingVerts.Length;

			float step = (2.0f*3.14159265f)/num;

			float ph = 0.0f;
			for( int q=0;q<num;q++ )
			{
				ref Vector3f v = ref mRingVerts[q];
				v = pos+new Vector3f( ph )*rad;
				ph += step;
			}

			Game.DrawPolygon( Game.TextureIndex.Point, mRingVerts, num, arrowcol, arrowscale );
		}

		/// <summary>
		/// Screen-space drawing. It uses state that Update left behind, and it draws nothing until
		/// a ColonyGame exists.
		/// </summary>
		public override void Draw()
		{
			ColorF col = new ColorF( 0.3f, 0.3f, 0.3f, 0.8f );

			ColonyGame cg = Game.Instance.ColonyGame;
			if( cg == null ) return;

			base.Draw();

			Vector2f screenPos;
			if( mHighlightedAsteroid != null )
			{
				screenPos = cg.GetScreenCoords( mHighlightedAsteroid.Position );
				Game.DrawSprite( Game.TextureIndex.Spot, new Vector3f( screenPos.X, screenPos.Y, 0 ), 64, 1.0f, new ColorF( 1.0f, 1.0f, 1.0f, 0.75f ) );
				if( mSelectedAsteroid != null )
				if( mSelectedAsteroid.Owner == Globals.Factions.Player )
				if( mSelectedAsteroid != mHighlightedAsteroid )
				if( mAnyAgents )
				if ( mDragged == false && mRightDragged == false )
				if( mSendMode )
				if( mDistCheckPassed )
				{
					Game.Font.PrintString(((int)mSendNumber ).ToString(), (int)screenPos.X-10, (int)screenPos.Y-40, Drawing.Color.DarkRed, false,3f,true);
				}
			}

			// Outside a target, or while hovering the player's own selection, the send count
			// follows the mouse cursor instead.
			if( mHighlightedAsteroid == null || ( mHighlightedAsteroid == mSelectedAsteroid && mSelectedAsteroid != null && mSelectedAsteroid.Owner == Globals.Factions.Player ) )
			{
				if( mSendMode )
				if( mDistCheckPassed )
				{
						Game.Font.PrintString(((int)mSendNumber ).ToString(), (int)(Game.Mouse.X-10), (int)(Game.Mouse.Y-40), Drawing.Color.DarkRed, false,3f,true);
				}
			}

			if( mDragged || mRightDragged )
			{
				if( mSelectedAsteroid != mHighlightedAsteroid )
				if( mDistCheckPassed )
				if( mSelectedAsteroid.Owner == Globals.Factions.Player )
				{
					// During a drag, a left drag shows every available agent and a right drag
					// shows the capped right-button count.
					int num = Math.Min( (int)mSendNumber, mNumAvailableAgents );
					if( mDragged )
					{
						num = mNumAvailableAgents;
					}
					Game.Font.PrintString( num.ToString(), (int)(Game.Mouse.X-10), (int)(Game.Mouse.Y-40), Drawing.Color.DarkRed, false,3f,true);
				}
			}

			if( mFlashTime > 0.0f )
			{
				// mFlash advances once per Draw call, so the text shows on 3 of every 5 frames
				// while mFlashTime is positive.
				mFlash++;
				if( mFlash%5 < 3 )
				{
					screenPos = cg.GetScreenCoords( mFlashPos );
					Game.Font.BatchString( mLastSendNumber.ToString(), new Vector3f(screenPos.X-10,screenPos.Y-40,10.0f), new ColorF(Drawing.Color.DarkRed), false,3f);
				}
			}

			if( mSelectedAsteroid != null )
			{
				float a = 0.95f;
				ColorF selectedColor = new ColorF(1,1,1, 0.9f*a);
				Drawing.RectangleF rect = Drawing.RectangleF.FromLTRB( mLocalRect.X, mLocalRect.Y, mLocalRect.Right, mLocalRect.Bottom );
				col.A = a;

				Vector2f pos = cg.GetScreenCoords( mSelectedAsteroid.Position );
				Vector3f ppos = new Vector3f( pos.X, pos.Y, 0.0f );
				Game.DrawSprite( Game.TextureIndex.CircleFill, ppos, 5, 1 ,col );

				// The leader line runs from the asteroid's screen point to the panel top. Its x is
				// clamped to 8 pixels inside the panel's edges.
				float xx = pos.X;
				if( xx < rect.Left+8 )
				{
					xx = rect.Left+8;
				}
				if( xx > rect.Right-8 )
				{
					xx = rect.Right-8;
				}
				Game.DrawLine( ppos, new Vector3f( xx, rect.Y+3, 0 ), col, 2 );

				Batcher.Instance.Flush();

				// From here on, pos.X is reused as the z depth (10) for the batched text and bars.
				pos.X = 10.0f;

				Vector3f p1 = new Vector3f( mPanes[1].X+WorldPosition.X, mPanes[1].Y+WorldPosition.Y-4, pos.X );
				Vector3f p2 = new Vector3f( mPanes[3].X+WorldPosition.X, mPanes[3].Y+WorldPosition.Y, pos.X );
				Vector3f p3 = new Vector3f( mPanes[2].X+WorldPosition.X, mPanes[2].Y+WorldPosition.Y-4, pos.X );
				Vector3f p4 = new Vector3f( mPanes[0].X+WorldPosition.X, mPanes[0].Y+WorldPosition.Y, pos.X );
				Vector3f p5 = new Vector3f( mPanes[4].X+WorldPosition.X, mPanes[4].Y+WorldPosition.Y, pos.X );

				if( mSelectedAsteroid.IsVisible() == false )
				{
					Game.Font.BatchString("UNDISCOVERED", p1, selectedColor, false, 2.0f );
				}
				else
				{
					Game.Font.BatchString(mSelectedAsteroid.Name,p1, selectedColor, false, 2.0f );

					// Each attribute is drawn as a bar 80 pixels per unit, so 0.5 gives 40 pixels.
					// Bars start after the widest label, rows are 14 pixels apart, and each label
					// sits 13 pixels above its bar.
					float mult = 80;
					float e = mSelectedAsteroid.Attribs.Energy*mult;
					float s = mSelectedAsteroid.Attribs.Strength*mult;
					float v = mSelectedAsteroid.Attribs.Speed*mult;

					int py = (int)p2.Y;

					ColorF eco = new ColorF(1, 1, 0.5f, 0.9f*a);

					string eName = "ENERGY: ";
					string sName = "STRENGTH: ";
					string vName = "SPEED: ";

					float sz = 2.0f;
					float h = py-13;

					float x1 = Math.Max( Game.Font.GetStringWidth( eName,sz ), Game.Font.GetStringWidth( sName,sz ) );
					x1 = Math.Max( x1, Game.Font.GetStringWidth( vName,sz ) );
					x1 += p2.X;

					Game.Font.BatchString(eName, new Vector3f(p2.X, h,pos.X), eco, false, sz );
					Game.DrawTexturedLine( Game.TextureIndex.Pixel, new Vector3f(x1, py, pos.X), new Vector3f( (int)(x1+e), py, pos.X ), 4.0f, eco );
					py+=14; h+=14;

					eco = new ColorF(1, 0.5f, 0.5f, 0.9f*a);
					Game.Font.BatchString(sName, new Vector3f(p2.X, h,pos.X),eco, false, sz);
					Game.DrawTexturedLine( Game.TextureIndex.Pixel, new Vector3f(x1, py, pos.X), new Vector3f( (int)(x1+s), py, pos.X ), 4.0f, eco );
					py+=14; h+=14;

					eco = new ColorF(0.5f, 0.5f, 1, 0.9f*a);
					Game.Font.BatchString(vName, new Vector3f(p2.X, h,pos.X),eco, false, sz);
					Game.DrawTexturedLine( Game.TextureIndex.Pixel, new Vector3f(x1, py, pos.X), new Vector3f( (int)(x1+v), py, pos.X ), 4.0f, eco );

					// The core value is multiplied by 100 and truncated, so 0.456 shows as 45.
					Game.Font.BatchString("CORE ENERGY: " + (int)(mSelectedAsteroid.CoreHealth*100.0f), p3, selectedColor );
					
					Game.Font.BatchString("TREES: " + mSelectedAsteroid.Structures.Count + " / " + Globals.Asteroids.MaxNumStructures, p5, selectedColor );

					Game.Font.BatchString("SEEDLINGS: " + mSelectedAsteroid.GetNumAgents(Globals.Factions.Player).ToString(), p4 + new Vector3f(0,0,0), selectedColor );
					int numf = ColonyGame.NumFactions;
					int numEnemies = 0;
					// Enemies are the agents of every faction index except 1.
					for( int n=0;n<numf;n++ )
					{
						if( n != 1 )
						{
							numEnemies += mSelectedAsteroid.GetNumAgents(n);
						}
					}
					Game.Font.BatchString("ENEMIES: " + numEnemies,p4 + new Vector3f(0,14,0), selectedColor );
				}

				Batcher.Instance.Flush();
			}

			int faction = 0;
			if( mSelectedAsteroid != null )
			{
				faction = mSelectedAsteroid.Owner;
				// The icons fall back to faction 0's colour when the asteroid has no room for a
				// structure or its owner has fewer agents than a tree costs.
				if( mSelectedAsteroid.AvailableStructureSpace() == false  || mSelectedAsteroid.GetNumAgents( mSelectedAsteroid.Owner ) < Globals.Structures.TreeCost )
				{
					faction = 0;
				}
			}

			ColorF fillCol = ColonyGame.GetFactionColour( faction,0 );
			fillCol.A = 0.2f;
			
			if( mButtonSeeder.Hidden == false && mSelectedAsteroid != null )
			{
				// Moves 10% of the remaining difference toward the target each frame. For example,
				// 0.5 heading to 1.0 becomes 0.55 and then 0.595.
				mSeedlingData.mData += (mSelectedAsteroid.Attribs.mData-mSeedlingData.mData)*0.1f;
				Vector3f pp = new Vector3f( mButtonSeeder.X+mButtonSeeder.Width/2, mButtonSeeder.Y+mButtonSeeder.Height/2, 0 );
				
				Vector3f offset = new Vector3f( mButtonSeeder.Width/2, 0,0 );

				pp.X += WorldPosition.X;
				pp.Y += WorldPosition.Y;

				pp.Y += 3;
				
				float r = 1.2f;

				Game.DrawSprite( Game.TextureIndex.Spot, pp-offset, pp+offset, fillCol, fillCol,r,r );
				
				pp.Y += 5;

				// The angle is about pi/2. The missile on the defence button uses about 3*pi/2.
				Agent.DrawSeedling( mSeedlingData,1, pp, faction, 0, 0, 1.0f, 1.57079f );
			}

			if( mButtonDefend.Hidden == false && mSelectedAsteroid != null )
			{
				Vector3f pp = new Vector3f( mButtonDefend.X+mButtonDefend.Width/2, mButtonDefend.Y+mButtonDefend.Height/2, 0 );
				
				Vector3f offset = new Vector3f( mButtonDefend.Width/2, 0,0 );

				pp.X += WorldPosition.X;
				pp.Y += WorldPosition.Y;

				float r = 1.2f;

				pp.Y += 3;
				Game.DrawSprite( Game.TextureIndex.Spot, pp-offset, pp+offset, fillCol, fillCol,r,r );
				
				pp.Y += 3;

				Missile.DrawMissile( mSeedlingData,1, pp, faction, 0, 0, 1.0f, 4.71238f );
			}

			Batcher.Instance.Flush();
		}

		/// <summary>
		/// Clears the selection and all drag and send-mode state, and hides the tooltip panes.
		/// </summary>
		void Deselect()
		{
			mSelectedAsteroid = null;
			mSendMode = false;
			mDragged = false;
			mRightDragged = false;
			mSelectedThisDrag = false;

			mNumAvailableAgents = 0;
			mSendMode = false;

			foreach( Pane pane in mPanes )
			{
				pane.Hide();
			}
		}
	}
}
