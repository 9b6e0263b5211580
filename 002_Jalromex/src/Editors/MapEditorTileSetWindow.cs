/*
 * Shows a tileset image in a pane inside the window, where the user picks tiles for the map editor
 * and marks which tile edges are solid. Pressing the middle button pans the image. Pressing the
 * right button pins a corner tile, and dragging it grows a tile rectangle that is sent to the
 * editor as GrabTiles on release. In collision mode, a left or right press sends
 * CollisionDrawingStart, then SetCollision or UnsetCollision while the button is down, then
 * CollisionDrawingEnd. Draw paints the image, an optional overlay of solid edges and the current
 * selection box, all using the same pane origin, offset and zoom that HandleInput uses to find the
 * tile under the mouse.
 */
using System;
using Jalromex.Debugging;
using Jalromex.Input;
using System.Drawing;
using Tao.OpenGl;
using Jalromex.World;
using Jalromex.UI;
using Jalromex.Maths;
using Jalromex.Core;

namespace Jalromex.Editors {
    public class MapEditorTileSetWindow : Window {
        #region Fields
        /// <summary>
        /// The only use of the editor here is reading its DrawCollision flag in Draw.
        /// </summary>
        private MapEditor mEditor = null;
        private TileSet mTileSet;
        /// <summary>
        /// Screen pixels per tileset pixel. It scales both the drawn image and the mouse-to-tile
        /// conversion, so the two always agree.
        /// </summary>
        private float mZoom = 1.0f;

        private enum TileSetWindowMessages {
            ZoomIn,
            ZoomOut,
            CollisionOn,
            CollisionOff
        };

        /// <summary>
        /// While true, HandleInput keeps the mouse for the running gesture (pan, selection or
        /// collision painting) and skips Window's own input handling until the button is released.
        /// </summary>
        private bool mStealFocus = false;
        private int mMouseTileX, mMouseTileY;
        /// <summary>
        /// Pointer position within the hovered tile, in unzoomed tileset pixels, measured from the
        /// tile's top-left corner.
        /// </summary>
        private Point mMouseInTile;
        /// <summary>
        /// Tile where the right button went down. It stays as one corner of the selection while the
        /// other corner follows the mouse.
        /// </summary>
        private int mPinTileX, mPinTileY;
        /// <summary>
        /// Selection in tile units, not pixels. An X of -1 means nothing is selected, and Draw
        /// tests for this before drawing the box.
        /// </summary>
        private Rectangle mTileRect = new Rectangle();
        private bool mCollisionMode = false;
        private bool mDrag = false;
        /// <summary>
        /// Pixel offset of the image's top-left corner from the pane origin. The starting value
        /// (-10,-10) places the image 10 pixels up and to the left of the pane origin.
        /// </summary>
        private Vector2i mOffset = new Vector2i(-10, -10);
        #endregion

        #region Properties
        public TileSet TileSet {
            get { return mTileSet; }
            set { mTileSet = value; }
        }
        public bool CollisionMode {
            get { return mCollisionMode; }
            set { mCollisionMode = value; }
        }
        /// <summary>
        /// The image area is inset 2 pixels on the left, right and bottom and 14 pixels at the top.
        /// HandleInput and Draw hard-code the same (2,14) origin.
        /// </summary>
        private Rectangle ViewPane {
            get {
                return new Rectangle(WorldPosition.X + 2, WorldPosition.Y + 14, Width - 4, Height - 16);
            }
        }
        #endregion

        #region Constructors
        public MapEditorTileSetWindow( UI.UI manager, Widget parent, Rectangle rect, MapEditor editor, TileSet set )
            : base( manager, parent, rect ) {
            TileSet = set;
            // Starts with no selection, so no box is drawn until the first right-click.
            mTileRect.X = -1;
            mEditor = editor;
        }
        #endregion

        #region Methods
        public override void Update() {
            base.Update();
        }

        public override bool HandleInput( Jalromex.Input.KeyboardStateRecorder keys, Jalromex.Input.MouseStateRecorder mouse ) {
            if( TileSet != null ) {
                // Moves to the pane origin, matching ViewPane and the dest rectangle in Draw.
                Vector2i pos = WorldPosition;
                pos.X += 2;
                pos.Y += 14;

                float fx = mouse.X - pos.X - mOffset.X;
                float fy = mouse.Y - pos.Y - mOffset.Y;

                // Example: window at (100,50), mouse at (150,100), default offset, 16x16 tiles,
                // zoom 1. Then pos is (102,64), fx = 150-102+10 = 58 and fy = 46, so the hovered
                // tile is (3,2).
                mMouseTileX = (int)( fx / ( TileSet.TileWidth * mZoom ) );
                mMouseTileY = (int)( fy / ( TileSet.TileHeight * mZoom ) );

                // Clamping keeps the tile inside the tileset, so lookups by tile stay in range.
                // For a pointer outside the image, this leaves mMouseInTile below zero or past the
                // tile size.
                if( mMouseTileX < 0 ) mMouseTileX = 0;
                if( mMouseTileX >= TileSet.Width ) mMouseTileX = TileSet.Width - 1;
                if( mMouseTileY < 0 ) mMouseTileY = 0;
                if( mMouseTileY >= TileSet.Height ) mMouseTileY = TileSet.Height - 1;

                // Continuing the example: (58-48, 46-32) gives (10,14) within tile (3,2).
                mMouseInTile = new Point( (int)( fx / mZoom ) - mMouseTileX * TileSet.TileWidth, (int)( fy / mZoom ) - mMouseTileY * TileSet.TileHeight );

            }

            // Each branch below returns true, so Window never sees input while a gesture owns the
            // mouse.
            if( mStealFocus ) {
                if( mDrag ) {
                    if( !mouse.MButtonHeld ) {
                        mStealFocus = false;
                        mDrag = false;
                    } else {
                        //pan
                        mOffset.X -= mouse.Movement.X;
                        mOffset.Y -= mouse.Movement.Y;
                        // Feeds SdlDotNet the opposite of this frame's movement and puts the
                        // recorded position back to the previous one, so the pointer is held where
                        // panning began while the image moves.
                        SdlDotNet.Input.Mouse.MousePositionChange = (Point)new Vector2i( -mouse.Movement.X, -mouse.Movement.Y );
                        mouse.Position = new Vector2i( mouse.PrevX, mouse.PrevY );

                        return true;
                    }
                } else {
                    if( !mCollisionMode ) {
                        if( mouse.RButtonHeld ) {
                            // Orders the rectangle so X and Y are the smaller corner and the sizes
                            // count tiles inclusively. Example: pin (5,2) and mouse (3,4) give
                            // X=3, Width=3, Y=2, Height=3.
                            if( mMouseTileX < mPinTileX ) {
                                mTileRect.X = mMouseTileX;
                                mTileRect.Width = mPinTileX - mMouseTileX + 1;
                            } else {
                                mTileRect.X = mPinTileX;
                                mTileRect.Width = mMouseTileX - mPinTileX + 1;
                            }
                            if( mMouseTileY < mPinTileY ) {
                                mTileRect.Y = mMouseTileY;
                                mTileRect.Height = mPinTileY - mMouseTileY + 1;
                            } else {
                                mTileRect.Y = mPinTileY;
                                mTileRect.Height = mMouseTileY - mPinTileY + 1;
                            }

                            return true;
                        }

                        //selection made: the editor takes those tiles to paint with
                        mStealFocus = false;
                        // mTileRect is left as it is, so the selection box stays drawn after the
                        // tiles are handed over.
                        Manager.DeliverMessage( this, new MapEditorEventArgs( MapEditor.MapEditorMessages.TileViewer,
                            (int)MapEditor.MapTileSetWindowMessages.GrabTiles, mTileRect ) );
                        return true;
                    } else {
                        //the tile edge nearest the mouse made solid (left button) or not (right), until the button comes up
                        if( mouse.LButtonHeld || mouse.RButtonHeld || mouse.LButtonJustReleased || mouse.RButtonJustReleased ) {
                            // Left takes precedence when both buttons are down. The Rectangle only
                            // carries four numbers: the tile coordinates, then the in-tile point
                            // as width and height.
                            MapEditor.MapTileSetWindowMessages set = ( mouse.LButtonHeld || mouse.LButtonJustReleased ) ?
                                MapEditor.MapTileSetWindowMessages.SetCollision : MapEditor.MapTileSetWindowMessages.UnsetCollision;
                            Manager.DeliverMessage( this, new MapEditorEventArgs( MapEditor.MapEditorMessages.TileViewer, (int)set,
                                new Rectangle( mMouseTileX, mMouseTileY, mMouseInTile.X, mMouseInTile.Y ) ) );
                        }
                        // On the release frame, the last Set or Unset message is sent first and
                        // CollisionDrawingEnd right after it.
                        if( !mouse.LButtonHeld && !mouse.RButtonHeld ) {
                            mStealFocus = false;
                            Manager.DeliverMessage( this, new MapEditorEventArgs( MapEditor.MapEditorMessages.TileViewer,
                                (int)MapEditor.MapTileSetWindowMessages.CollisionDrawingEnd, null ) );
                        }
                        return true;
                    }
                }

            }
            // Reached only when no gesture owns the mouse. The checks below can turn a false
            // result into true when they start a gesture.
            bool result = base.HandleInput( keys, mouse );

            if( ViewPane.Contains( (Point)mouse.Position ) ) {
                // A middle press starts panning in either mode and takes precedence over any other
                // button pressed on the same frame.
                if( mouse.MButtonJustPressed ) {
                    result = true;
                    mStealFocus = true;
                    mDrag = true;
                } else if( !mCollisionMode ) {
                    // Starts a one-tile selection at the hovered tile and pins it as the fixed
                    // corner for the drag.
                    if( mouse.RButtonJustPressed ) {
                        mDrag = false;
                        mStealFocus = true;
                        mTileRect.X = mMouseTileX;
                        mTileRect.Y = mMouseTileY;

                        mTileRect.Width = 1;
                        mTileRect.Height = 1;
                        mPinTileX = mMouseTileX;
                        mPinTileY = mMouseTileY;
                        result = true;
                    }
                } else if( mMouseTileX >= 0 && ( mouse.LButtonJustPressed || mouse.RButtonJustPressed ) ) {
                    mDrag = false;
                    mStealFocus = true;
                    Manager.DeliverMessage( this, new MapEditorEventArgs( MapEditor.MapEditorMessages.TileViewer,
                        (int)MapEditor.MapTileSetWindowMessages.CollisionDrawingStart, null ) );
                    result = true;
                }
            }

            return result;
        }

        public override void Draw() {
            base.Draw();
            StartMask();
            if( TileSet != null && TileSet.Surface != null ) {
                Vector2i pos = WorldPosition;
                // The image is scaled as a whole from the surface size, so tile edges line up with
                // the mouse-to-tile conversion at the same zoom.
                int imageWidth = (int)( TileSet.Surface.Width * mZoom );
                int imageHeight = (int)( TileSet.Surface.Height * mZoom );

                // Same (2,14) pane origin plus pan offset that HandleInput subtracts from the
                // mouse.
                Rectangle dest = new Rectangle( 2 + pos.X + mOffset.X, 14 + pos.Y + mOffset.Y, imageWidth, imageHeight );
                ColorF color = new ColorF( 1, 1, 1, 1 );

                if( TileSet.Sprite != null ) {
                    TileSet.Sprite.Draw( new Rectangle( 0, 0, TileSet.Surface.Width, TileSet.Surface.Height ), dest, color.GetColor(), false, false, 0 );
                }

                if( mEditor.DrawCollision ) {
                    // Unbinds any texture so the overlay triangles are drawn in plain vertex
                    // colours.
                    Gl.glBindTexture( Gl.GL_TEXTURE_2D, 0 );
                    Gl.glBegin( Gl.GL_TRIANGLES );

                    int tileWidth = (int)( TileSet.TileWidth * mZoom );
                    int tileHeight = (int)( TileSet.TileHeight * mZoom );
                    for( int x = 0; x < TileSet.Width; x++ ) {
                        for( int y = 0; y < TileSet.Height; y++ ) {
                            // Tile data is stored row by row: the index is y times the tileset
                            // width plus x.
                            LevelTile.SolidEdges solidity = TileSet.GetTileData( y * TileSet.Width + x ).mSolid;
                            if( solidity != LevelTile.SolidEdges.None ) {
                                int targetX = x * tileWidth;
                                int targetY = y * tileHeight;

                                // Each tile is split into four triangles from its centre to one
                                // edge. The centre is transparent, and an edge's corners turn 70%
                                // red only if that edge is solid, so solid edges fade in towards
                                // the border while other triangles stay invisible.
                                Gl.glColor4f( 0, 0, 0, 0 );
                                Gl.glVertex2i( dest.X + targetX + tileWidth / 2, dest.Y + targetY + tileHeight / 2 );

                                if( ( solidity & LevelTile.SolidEdges.Top ) != 0 )
                                    Gl.glColor4f( 1, 0, 0, 0.7f );
                                Gl.glVertex2i( dest.X + targetX, dest.Y + targetY );
                                Gl.glVertex2i( dest.X + targetX + tileWidth, dest.Y + targetY );

                                Gl.glColor4f( 0, 0, 0, 0 );
                                Gl.glVertex2i( dest.X + targetX + tileWidth / 2, dest.Y + targetY + tileHeight / 2 );

                                if( ( solidity & LevelTile.SolidEdges.Right ) != 0 )
                                    Gl.glColor4f( 1, 0, 0, 0.7f );
                                Gl.glVertex2i( dest.X + targetX + tileWidth, dest.Y + targetY );
                                Gl.glVertex2i( dest.X + targetX + tileWidth, dest.Y + targetY + tileHeight );

                                Gl.glColor4f( 0, 0, 0, 0 );
                                Gl.glVertex2i( dest.X + targetX + tileWidth / 2, dest.Y + targetY + tileHeight / 2 );

                                if( ( solidity & LevelTile.SolidEdges.Bottom ) != 0 )
                                    Gl.glColor4f( 1, 0, 0, 0.7f );
                                Gl.glVertex2i( dest.X + targetX + tileWidth, dest.Y + targetY + tileHeight );
                                Gl.glVertex2i( dest.X + targetX, dest.Y + targetY + tileHeight );

                                Gl.glColor4f( 0, 0, 0, 0 );
                                Gl.glVertex2i( dest.X + targetX + tileWidth / 2, dest.Y + targetY + tileHeight / 2 );
                                if( ( solidity & LevelTile.SolidEdges.Left ) != 0 )
                                    Gl.glColor4f( 1, 0, 0, 0.7f );
                                Gl.glVertex2i( dest.X + targetX, dest.Y + targetY + tileHeight );
                                Gl.glVertex2i( dest.X + targetX, dest.Y + targetY );
                            }
                        }
                    }

                    Gl.glEnd();
                }

                // Example: X=3 with 16-pixel tiles at zoom 1 puts the box 48 pixels right of the
                // image origin, and Width=2 makes it 32 pixels wide.
                if( mTileRect.X >= 0 ) {
                    int boxX = dest.X + (int)( mTileRect.X * TileSet.TileWidth * mZoom );
                    int boxY = dest.Y + (int)( mTileRect.Y * TileSet.TileHeight * mZoom );

                    VectorRenderer.DrawRectNow( new Rectangle( boxX, boxY,
                       (int)( mTileRect.Width * TileSet.TileWidth * mZoom ), (int)( mTileRect.Height * TileSet.TileHeight * mZoom ) ),
                        color.GetColor() );


                }
            }
            EndMask();
        }

        /// <summary>
        /// Adds no handling of its own. This window only sends messages, through
        /// Manager.DeliverMessage, and passes every incoming message to Window.
        /// </summary>
        public override bool ReceiveMessage( Widget SourceWidget, UiEventArgs message ) {
            return base.ReceiveMessage( SourceWidget, message );
        }
        #endregion
    }
}
