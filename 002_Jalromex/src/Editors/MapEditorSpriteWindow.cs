/*
 * Lays the entities out in one row inside the window's pane, each in a place its box size plus
 * spacing wide, shifted by a pan offset. HandleInput turns middle-button drags into panning and
 * right clicks into a selection message; Draw clips to the pane, draws each entity in its place
 * and outlines the selected one. Both go through EntityRect, so hit tests match what is drawn.
 */
using System;
using System.Collections.Generic;
using Jalromex.Debugging;
using Jalromex.Input;
using System.Drawing;
using Jalromex.Entities;
using Jalromex.UI;
using Jalromex.Maths;

namespace Jalromex.Editors {
    /// <summary>
    /// The entity palette: one of each entity the factory makes, side by side. Right click picks one
    /// for the MapEditor to place (a SpriteViewer message with the entity); middle drag pans.
    /// </summary>
    public class MapEditorSpriteWindow : Window {
        #region Fields
        // Space around each entity
        private const int Spacing = 4;

        private List<Entity> mEntities = new List<Entity>();
        /// <summary>
        /// Index of the last picked entity, -1 until one is picked; only Draw reads it.
        /// </summary>
        private int mSelected = -1;
        private bool mDrag = false;
        private Vector2i mOffset = new Vector2i(0, 0);
        #endregion

        #region Properties
        private Rectangle ViewPane {
            get {
                return Pane.WorldRect;
            }
        }
        #endregion

        #region Constructors
        public MapEditorSpriteWindow( UI.UI manager, Widget parent, Rectangle rect )
            : base( manager, parent, rect ) {
        }
        #endregion

        #region Methods
        public void AddEntity( Entity entity ) {
            mEntities.Add( entity );
        }

        // Screen rectangle of an entity's place in the palette: its box with the spacing round it
        private Rectangle EntityRect( int index ) {
            Rectangle view = ViewPane;
            int x = view.X + mOffset.X;
            for( int i = 0; i < index; i++ ) {
                // Places are summed from the left: with boxes 10 and 20 wide, entity 2 starts 10 +
                // 8 + 20 + 8 = 46 pixels right of the pane's X plus the offset.
                x += mEntities[i].Box().Width + 2 * Spacing;
            }
            Rectangle box = mEntities[index].Box();
            return new Rectangle( x, view.Y + mOffset.Y, box.Width + 2 * Spacing, box.Height + 2 * Spacing );
        }

        public override bool HandleInput( Jalromex.Input.KeyboardStateRecorder keys, Jalromex.Input.MouseStateRecorder mouse ) {
            if( mDrag ) {
                if( !mouse.MButtonHeld ) {
                    mDrag = false;
                } else {
                    //pan
                    mOffset.X += mouse.Movement.X;
                    mOffset.Y += mouse.Movement.Y;
                    SdlDotNet.Input.Mouse.MousePositionChange = (Point)new Vector2i( -mouse.Movement.X, -mouse.Movement.Y );
                    // While panning, the recorded position is set back to the previous one and the
                    // input is claimed.
                    mouse.Position = new Vector2i( mouse.PrevX, mouse.PrevY );
                    return true;
                }
            }

            // The base handler runs first; the pane checks after it can still claim the input.
            bool result = base.HandleInput( keys, mouse );

            if( ViewPane.Contains( (Point)mouse.Position ) ) {
                if( mouse.MButtonJustPressed ) {
                    mDrag = true;
                    result = true;
                } else if( mouse.RButtonJustPressed ) {
                    for( int i = 0; i < mEntities.Count; i++ ) {
                        // The loop does not stop at a hit; each hit sends the index and the
                        // entity, and mSelected keeps the last.
                        if( EntityRect( i ).Contains( (Point)mouse.Position ) ) {
                            mSelected = i;
                            Manager.DeliverMessage( this, new MapEditorEventArgs( MapEditor.MapEditorMessages.SpriteViewer, i, mEntities[i] ) );
                        }
                    }
                    // A right click in the pane is claimed even when it hits no entity.
                    result = true;
                }
            }

            return result;
        }

        public override void Draw() {
            base.Draw();
            StartMask( ViewPane );
            for( int i = 0; i < mEntities.Count; i++ ) {
                Entity entity = mEntities[i];
                Rectangle place = EntityRect( i );
                // An entity at X 0 whose box starts at X -3, in a place at X 46, is drawn at 46 +
                // 4 + 3 = 53, putting its box's corner at 50, just inside the spacing.
                Rectangle box = entity.Box();

                // the entity's position, where its box's corner comes to the place's inner corner
                entity.Draw( place.X + Spacing + entity.X - box.X, place.Y + Spacing + entity.Y - box.Y, 0.0f, 1.0f, Color.White );

                if( i == mSelected ) {
                    // The outline covers the whole place, spacing included.
                    VectorRenderer.DrawRectNow( place, Color.White );
                }
            }
            EndMask();
        }
        #endregion
    }
}
