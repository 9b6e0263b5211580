/*
 * Runs a tile and entity map editor over a Level. It builds the toolbox, layer tab view, help
 * window and two palettes, and takes their messages through MessageHandler. Mouse and keyboard
 * state becomes edits that are grouped into undoable operations by an ActionManager. Each frame,
 * Update samples input, maps the selected tab to mCurrentLayer, updates the UI and camera, and
 * handles hotkeys; Draw renders the UI and the tooltip. MapContact and DrawOntoMap messages are
 * routed by mMapMode to tile painting and copying, collision painting or entity editing. These
 * paths share mCurrentLayer, the brush grid mDrawLayer, mCopyRect2 and the multi-purpose
 * mPaintGridX/mPaintGridY.
 */
using System;
using System.Drawing;

using System.Collections.Generic;

using Jalromex;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.Drawing;
using Jalromex.Input;
using Jalromex.World;
using Jalromex.Debugging;

using Jalromex.Entities;

using Jalromex.UI;

namespace Jalromex.Editors
{
	/// <summary>
	/// Tile and sprite based map editor
	/// </summary>
	public class MapEditor
	{
		#region definitions
		/// <summary>
		/// Values carried in the Data of a MapContact message. HandleMapContactMessage casts Data
		/// to this enum, and in Tiles mode sends Over, Pressed, Held and Released to MapOver,
		/// MapClicked, MapDragged and MapReleased.
		/// </summary>
		public enum MapContactMessages
		{
			Over,
			Pressed,
			Held,
			Released
		}
		
		/// <summary>
		/// Data values of TileViewer messages, switched on in HandleTileSetWindowMessage. GrabTiles
		/// carries a Rectangle in tile cells. SetCollision and UnsetCollision carry a Rectangle
		/// whose Location is a tile cell and whose Size is read as a position inside that tile.
		/// </summary>
		public enum MapTileSetWindowMessages
		{
			GrabTiles,
			CollisionDrawingStart,
			CollisionDrawingEnd,
			SetCollision,
			UnsetCollision
		}
		
		/// <summary>
		/// Message kinds held in MapEditorEventArgs.Message, which MessageHandler switches on to
		/// pick a handler.
		/// </summary>
		public enum MapEditorMessages
		{
			ButtonDepressed,
			DrawOntoMap,
			FileDialog,
			MapContact,
			TileViewer,
			LayerSizeEdit,
			SpriteViewer,
			TileSizeEdit
		}
		
		/// <summary>
		/// Stored in mFileDialogOperation when a dialog opens, so that HandleFileDialogMessage
		/// knows what to do with the filename that comes back.
		/// </summary>
		public enum MapEditorFileDialogOperations
		{
			LoadMap,
			SaveMap,
			LoadTileSet,
			SaveTileSet,
			NewTileSet
		}
		
		/// <summary>
		/// Values from LoadMap to SetLayerSize match the rows of mButtonInfo by position, and each
		/// one is the Data that its toolbox button sends back. NumButtons (15) is the loop bound in
		/// CreateToolbox, and Select (-1) lies outside that range, so no button is created for it.
		/// Reordering this enum without reordering mButtonInfo would attach the wrong tooltips and
		/// images to the wrong actions.
		/// </summary>
		public enum ButtonID
		{
			Select = -1,
			LoadMap,
			SaveMap,
			LoadTileset,
			SaveTileset,
			TilesetBitmap,
			EditTileset,
			PaintTiles,
			PaintCollision,
			EditSprites,
			NewLayer,
			DeleteLayer,
			LayerUp,
			LayerDown,
			TileSize,
			SetLayerSize,
			NumButtons
		}

		/// <summary>
		/// Chooses how HandleMapContactMessage and DrawOntoMap treat the pointer: tile brush,
		/// collision painting or entity editing.
		/// </summary>
		private enum MapModeType
		{
			Tiles,
			Collision,
			Sprites
		}
		#endregion

		#region members
		/// <summary>
		/// The toolbox's PaintTiles, PaintCollision and EditSprites buttons switch this mode; the
		/// editor starts in tile painting.
		/// </summary>
		private MapModeType mMapMode = MapModeType.Tiles;
		
		public UI.UI mUI = null;
		/// <summary>
		/// Holds one tab per layer plus the "All" tab at index 0, listed top-most layer first;
		/// UpdateCurrentLayerIndex turns the selected tab into a layer index.
		/// </summary>
		private TabWindow mLayerTabWindow = null;

		private Window mHelpWindow = null;
		private TextWidget mHelpWidget = null;

		/// <summary>
		/// Tile palette. Update points its TileSet at the current layer's tile set every frame.
		/// </summary>
		private MapEditorTileSetWindow mTileDisplay = null;
		/// <summary>
		/// Entity palette. It holds one sample entity per type from the factory, and picking one
		/// sets mBrushEntity.
		/// </summary>
		private MapEditorSpriteWindow mSpriteDisplay = null;

		private Window mToolbox = null;

		/// <summary>
		/// Column 0 is the tooltip; column 1 is both the button name and the image suffix. Row 0,
		/// for example, gives the image path "Resources/bitmaps/ui/button_loadmap.png".
		/// </summary>
		private string[,] mButtonInfo = new string[,] {
			{ "Load a map", "loadmap" },
			{ "Save this map", "savemap" },
			{ "Load a tileset", "loadtileset" },
			{ "Save this tileset", "savetileset" },
			{ "Start a new tile set with a new bitmap", "newtileset" },
			{ "Edit this tile set's properties", "edittileset" },
			{ "Paint tiles", "painttiles" },
			{ "Paint collision", "paintcollision" },
			{ "Edit entities", "entities" },			
			{ "New layer", "newlayer" },
			{ "Delete this layer", "deletelayer" },
			{ "Move layer towards front", "layerforward" },
			{ "Move layer towards back", "layerback" },
			{ "Change tile size", "tilesize" },
			{ "Change layer size", "layersize" }
		};

		private Camera2D mCamera = null;

		private BitmapFont mFont = null;
		
		/// <summary>
		/// The keyboard and mouse recorders are sampled once at the start of Update, and every
		/// "just pressed" and "held" test in this class reads them.
		/// </summary>
		private KeyboardStateRecorder mControllers = new KeyboardStateRecorder();
		private MouseStateRecorder mMouse = new MouseStateRecorder();

		/// <summary>
		/// The O key cycles this through 1, 2, 0 and back to 1.
		/// </summary>
		private int mRenderOnionLayers = 1;
		
		/// <summary>
		/// The C key toggles this, and the DrawCollision property exposes it.
		/// </summary>
		private bool mDrawCollision = true;

		/// <summary>
		/// Filled in the constructor with one GLSprite per layer, keyed by that layer's tile set
		/// surface. The layers must have distinct surface objects, because Dictionary.Add throws on
		/// a repeated key.
		/// </summary>
		private Dictionary<SdlDotNet.Graphics.Surface, GLSprite> mTileSetSprites = 
			new Dictionary<SdlDotNet.Graphics.Surface, GLSprite>();

		private ActionManager mActionManager = new ActionManager();

		private GraphicBox mTooltipBox = null;

		/// <summary>
		/// The selected entity's position when a drag began. EditSprites puts the entity back there
		/// before recording the move, so undo returns the entity to this point.
		/// </summary>
		private int mClickX = 0;
		private int mClickY = 0;
		
		/// <summary>
		/// These two fields serve several purposes: the last cell painted (sentinels -1 or -10000
		/// force the first paint), the anchor cell of a right-button copy in tile mode, and the
		/// entity-minus-pointer offset while dragging an entity.
		/// </summary>
		private int mPaintGridX = 0;
		private int mPaintGridY = 0;
		
		/// <summary>
		/// The brush: a small grid of tiles stamped by left-drag in tile mode. The constructor
		/// makes it 1x1. It is resized by copying from the map or the palette, and MapUpdate gives
		/// it a tile set when it has none.
		/// </summary>
		private GridLayer mDrawLayer = new GridLayer(null);

		/// <summary>
		/// Copy region in grid cells, set while the right button is dragged over the map. An X of
		/// -1 means no copy is waiting to be taken into the brush.
		/// </summary>
		private System.Drawing.Rectangle mCopyRect2 = new System.Drawing.Rectangle(-1, -1, 0, 0);

		private GraphicBox mDragBox = null;
		
		/// <summary>
		/// A null value stands for a new, unsaved level; SaveMap pre-fills the save dialog with
		/// this name.
		/// </summary>
		private string mCurrentLevelFilename = null;

		/// <summary>
		/// Only one file dialog can be open at a time (see CreateFileDialog), so one stored
		/// operation is enough to route its result.
		/// </summary>
		private MapEditorFileDialogOperations mFileDialogOperation;
		
		//new way to work out what to render
		private Level mLevel = null;

		/// <summary>
		/// Index into mLevel.Grid, recomputed from the tab index on every Update. It is -1 when the
		/// level has no layers.
		/// </summary>
		private int mCurrentLayer = 0;

		/// <summary>
		/// Screen point at which OnButtonUpdate takes the tile set image to be centred when turning
		/// clicks into tile set cells.
		/// </summary>
		int mTileSetX = 400;
		int mTileSetY = 300;

		EntityFactory mFactory = null;

		/// <summary>
		/// The entity picked by left click in Sprites mode: it is dragged, snapped, outlined in
		/// DrawOntoMap and deleted with Backspace.
		/// </summary>
		Entity mSelectedEntity;
		/// <summary>
		/// The entity type used for new placements. It comes from the palette or from a right-click
		/// on the map, and it is cleared when an existing entity is selected.
		/// </summary>
		Entity mBrushEntity;

		bool mDrawInstructions = true;

		/// <summary>
		/// Result of mUI.Update for the current frame. When true, the hotkeys are skipped and
		/// CanDrawToMap returns false.
		/// </summary>
		bool mUIOverride = false;
		#endregion

		#region properties
		/// <summary>
		/// Each tab pane is built with the camera, so a new camera has to be followed by a rebuild
		/// of the tabs to reach the panes.
		/// </summary>
		public Camera2D Camera
		{
			set { mCamera = value; ResetTabPane(); }
		}
		
		public bool DrawCollision
		{
			get { return mDrawCollision; }
		}
		
		/// <summary>
		/// Setting null starts a fresh Level with one empty layer and rebuilds the tabs; setting a
		/// path loads that file through LoadMap.
		/// </summary>
		public string LevelFilename
		{
			get{ return mCurrentLevelFilename;}
			set
			{
				mCurrentLevelFilename = value;

				if(value == null)
				{
					mLevel = new Level(mFactory);
					mLevel.Grid.AddNewLayer();
					OnMapLoad();
				}else
				{
					LoadMap(mCurrentLevelFilename);
				}
			}
		}

		public Level Level
		{
			get { return mLevel; }
		}
		#endregion

		#region constructors
		public MapEditor(EntityFactory ef):this(ef, null) {}

		/// <summary>
		/// The order matters. The level must exist before the tile set sprites are built, and the
		/// camera, font and UI must exist before CreateUI, because ResetTabPane hands mLevel and
		/// mCamera to each tab pane.
		/// </summary>
		public MapEditor(EntityFactory ef, Level level)
		{
            mFactory = ef;

            if (level == null)
            {
                mLevel = new Level(ef);
            }
            else
            {
                mLevel = level;
            }

            // One GLSprite per existing layer's tile set surface; a new Level supplies whatever
            // layers its own constructor creates.
            int numLayers = mLevel.Grid.NumLayers;

            for (int i = 0; i < numLayers; i++)
            {
                mTileSetSprites.Add(mLevel.Grid.Layer(i).TileSet.Surface,
                    new GLSprite(mLevel.Grid.Layer(i).TileSet.Surface));
            }

            mCamera = new Camera2D();
            // The same starting view that Reset restores when a map is loaded.
            mCamera.Target = new Vector2f(400, 300);

            mFont = new BitmapFont("Resources/fonts/nekofont.fnt");

            // The UI area is fixed at 800x600, while the map view and toolbox use the live screen
            // size.
            mUI = new UI.UI(new Rectangle(0, 0, 800, 600), mFont);

            // The raised box serves three roles: base window image, base button image, and the
            // tooltip background drawn in Draw.
            mTooltipBox = new GraphicBox("Resources/bitmaps/ui/raisedbox.png", 3);
            mUI.SetBaseWindowImage(mTooltipBox);

            GraphicBox pressed = new GraphicBox("Resources/bitmaps/ui/pressedbox.png", 3);
            mUI.SetBaseButtonImage(mTooltipBox);
            mUI.SetBaseButtonPressedImage(pressed);

            mDragBox = new GraphicBox("Resources/bitmaps/ui/lineborder.png", 2);

            // A one-cell brush, so tile painting has a valid size before anything has been grabbed
            // or copied.
            mDrawLayer.SetSize(1, 1);

            CreateUI();
        }
		#endregion

		#region private
		#region UI creation
		/// <summary>
		/// The message handler is subscribed first, so that messages raised by any window created
		/// below reach MapEditor.
		/// </summary>
		private void CreateUI()
		{
			mUI.OnMessageEvent += new UI.UI.MessageEventHandler(MessageHandler);
			
			CreateToolbox();
			
			CreateMapView();

			CreateHelpWindow();

			#region tilesetview
			CreateTileViewer();
			#endregion
			
			#region spriteview
			CreateSpriteViewer ();
			#endregion
		}

		void CreateSpriteViewer()
		{
			// A strip along the bottom of an 800x600 screen (y 520, height 80); it stays hidden
			// until Sprites mode or Tab shows it.
			mSpriteDisplay = new MapEditorSpriteWindow(mUI, null, 
			    new System.Drawing.Rectangle(0, 520, 800, 80));
			
			mSpriteDisplay.Resizeable = true;
			mSpriteDisplay.AlwaysOnTop = true;
			mSpriteDisplay.HasCloseButton = false;
			mSpriteDisplay.Moveable = true;
			mSpriteDisplay.Name = "SpriteView";
			mSpriteDisplay.Title = "Entity palette";
			mSpriteDisplay.Tooltip = "Right click to pipette an entity - toggle with tab";

			mUI.AddWindow(mSpriteDisplay);
			
			mSpriteDisplay.Hide ();
			
			// One sample entity per type in the factory's set, made at (0,0) with the flag set to
			// true, so the palette can show them and hand one over as the brush.
			int[] types = mFactory.GetEntitySet();

			int type;
			foreach (int i in types)
			{
				type = i;

				mSpriteDisplay.AddEntity(mFactory.CreateEntity(type, 0, 0, true,
				    null));
			}
		}
		

		void CreateTileViewer()
		{
			// The tile palette gets a reference to this editor, and its TileSet starts null until
			// the first Update gives it the current layer's tile set.
			mTileDisplay = new MapEditorTileSetWindow(mUI, null, 
			    new System.Drawing.Rectangle(520, 320, 260, 270), this, null);
			
			mTileDisplay.AlwaysOnTop = true;
			mTileDisplay.HasCloseButton = false;
			mTileDisplay.Moveable = true;
			mTileDisplay.Name = "TileSetViewer";
			mTileDisplay.Resizeable = true;
			mTileDisplay.TileSet = null;
			mTileDisplay.Title = "Tile set";
			mTileDisplay.Tooltip = "Grab tiles with RMB - toggle window with tab";

			mUI.AddWindow(mTileDisplay);
		}

		void CreateHelpWindow()
		{
			// The help window starts visible, which matches mDrawInstructions starting true; the H
			// key keeps the two in step.
			Window w = new Window(mUI, null, new System.Drawing.Rectangle(100, 100, 556, 156));

			w.AlwaysOnTop = true;
			w.Moveable = true;
			w.Resizeable = true;
			w.Name = "Help";
			w.Title = "Help";
			w.Tooltip = "Help window - toggle with 'h'";
			mHelpWindow = w;

			mUI.AddWindow(w);

			//make up some text

			mHelpWidget = new TextWidget(mUI, w, new System.Drawing.Rectangle(3, 16, 550, 150));
			mHelpWidget.Name = "HelpText";
			mHelpWidget.Tooltip = "Help text - toggle with 'h'";
			mHelpWidget.AnchorH = AnchorH.Fill;
			mHelpWidget.AnchorV = AnchorV.Fill;

			w.Pane.AddWidget(mHelpWidget);

			mHelpWidget.AddString("Feel free to resize this window by dragging the corners.");
			mHelpWidget.AddString("Space / Middle mouse / cursors - scroll view.");
			mHelpWidget.AddString("C - toggle collision rendering.");
			mHelpWidget.AddString("T - toggle toolbox.");
			mHelpWidget.AddString("Tab - toggle palette.");
			mHelpWidget.AddString("H - toggle this window.");
			mHelpWidget.AddString("----");
			mHelpWidget.AddString("Editing in the 'all layers' tab will operate on the top-most layer.");
			mHelpWidget.AddString("Right mouse button is used as a pipette.");
			mHelpWidget.AddString("Left mouse button is used to paint tiles, or in Entity mode to drag entities or to place new ones.");
			mHelpWidget.AddString("The palette may also be resized.");
		}

		void CreateMapView()
		{
			// The map view covers the whole screen and cannot be moved; the other windows float
			// above it.
			TabWindow tw = new TabWindow(mUI, null, 
			    new System.Drawing.Rectangle(0, 0, SdlDotNet.Graphics.Video.Screen.Width, 
			    SdlDotNet.Graphics.Video.Screen.Height));

			tw.Moveable = false;
			tw.Name = "MapViewer";
			tw.Title = "Map viewer";

			mLayerTabWindow = tw;

			mUI.AddWindow(mLayerTabWindow);			

			// The layer tabs can only be built once mLayerTabWindow is set, because ResetTabPane
			// reads its size and fills it.
			ResetTabPane();
		}

		private void CreateToolbox()
		{
			// Sits against the right screen edge, 69 pixels wide, which fits two 32-pixel buttons
			// side by side.
			Window w = new Window(mUI, null, 
			    new System.Drawing.Rectangle(SdlDotNet.Graphics.Video.Screen.Width - 70, 0, 69, 300));

			w.Moveable = true;
			w.Name = "Toolbox";
			w.Title = "toolbox";
			w.AlwaysOnTop = true;
			w.Tooltip = "T - show/hide";

			mToolbox = w;
			
			mUI.AddWindow(w);
			
			Vector2i pos = new Vector2i(3, 14);

			int countX = 0;

			// Lays the buttons out in two columns. Buttons are 32 pixels but step by 31, so
			// neighbouring borders overlap by one pixel.
			for (int i = 0; i < (int)ButtonID.NumButtons; i++)
			{			
				Button b = new Button(mUI, w, new System.Drawing.Rectangle(pos.GetAsPoint(), new System.Drawing.Size(32, 32)));
				b.Name = mButtonInfo[i, 1];
				b.Image = string.Format("Resources/bitmaps/ui/button_{0}.png", mButtonInfo[i, 1]);
				b.Tooltip = mButtonInfo[i, 0];
				// The button index goes out as Data, and MessageHandler casts it back to ButtonID
				// before calling OnButtonDepressed.
				b.OnPressedMessage = new MapEditorEventArgs(MapEditorMessages.ButtonDepressed, i, null);
				
				w.Pane.AddWidget(b);
				
				pos.X += 31;
				
				countX++;
				
				// After every second button the position returns to the left column and moves down
				// a row. Button 0 sits at (3,14), button 1 at (34,14) and button 2 at (3,45); the
				// fifteenth sits at (3,231).
				if(countX == 2)
				{
					countX = 0;

					pos.X -= (2 * 31);
					pos.Y += 31;
				}
			}
		}

		#endregion		
		#region editor logic
		/// <summary>
		/// Puts the view back at its starting point and empties undo and redo, so the next map
		/// starts with no history and no selected or brush entity.
		/// </summary>
		private void Reset()
		{
            mCamera.Target = new Vector2f(400, 300);
            mActionManager.Clear();

            mSelectedEntity = null;
            mBrushEntity = null;
        }
        #endregion

		#region accessed over UI
		#region main

		/// <summary>
		/// Per-frame entry point. Input is sampled first, the layer index is worked out before the
		/// UI runs, and hotkeys are taken only when the UI did not consume the input. Exceptions
		/// are shown in an error window instead of leaving Update.
		/// </summary>
		public void Update(float TimeInterval)
		{
            try
            {
                mControllers.Update();
                mMouse.Update();

                // Worked out before mUI.Update, so messages raised while the UI updates (map
                // contact, button presses) already see this frame's layer.
                UpdateCurrentLayerIndex();

                mUIOverride = mUI.Update(mControllers, mMouse);

                // Clearing TargetEntity every frame leaves the camera steered only by Target,
                // which KeyboardInput moves.
                mCamera.TargetEntity = null;
                mCamera.Update(TimeInterval);

                if (!mUIOverride)
                {
                    KeyboardInput();
                }

                // mCurrentLayer is -1 when there are no layers: tab 0 maps to NumLayers - 1, which
                // is 0 - 1.
                if (mCurrentLayer > -1)
                {
                    if (mLevel.Grid != null && mLevel.Grid.Layer(mCurrentLayer) != null)
                    {
                        if (mTileDisplay != null)
                        {
                            // The tile palette always shows the tile set of the layer being
                            // edited, including after tab changes, undo and tile set loads.
                            mTileDisplay.TileSet = mLevel.Grid.Layer(mCurrentLayer).TileSet;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorWindow(e);
            }
        }

        /// <summary>
        /// Hotkeys for scrolling, zooming, toggling windows, undo and redo, and onion layers.
        /// Update calls it only when the UI did not claim the input this frame.
        /// </summary>
        private void KeyboardInput()
        {
            Vector2f extraCamMove = new Vector2f(0, 0);

            // Space or middle-button drag pans by the mouse delta in world units, so 10 pixels at
            // zoom 2 pans 5 units. The pointer is then moved back by the same delta, and the
            // recorded position is reset to the previous frame's, so the cursor stays in place
            // while the view scrolls.
            if (mControllers.KeyHeld(SdlDotNet.Input.Key.Space) || mMouse.MButtonHeld)
            {
                extraCamMove += new Vector2f(((float)mMouse.Movement.X) / mCamera.Zoom,
                    ((float)mMouse.Movement.Y) / mCamera.Zoom);

                SdlDotNet.Input.Mouse.MousePositionChange = new Vector2i(-mMouse.Movement.X,
                    -mMouse.Movement.Y).GetAsPoint();

                mMouse.Position =
                    new Vector2i(mMouse.PrevX, mMouse.PrevY);
            }

            // Each arrow key adds 8 world units per frame; two arrows together move diagonally,
            // and opposite arrows cancel out.
            if (mControllers.KeyHeld(SdlDotNet.Input.Key.LeftArrow)) extraCamMove.X -= 8;
            if (mControllers.KeyHeld(SdlDotNet.Input.Key.RightArrow)) extraCamMove.X += 8;
            if (mControllers.KeyHeld(SdlDotNet.Input.Key.UpArrow)) extraCamMove.Y -= 8;
            if (mControllers.KeyHeld(SdlDotNet.Input.Key.DownArrow)) extraCamMove.Y += 8;

            mCamera.Target = mCamera.Target + extraCamMove;

            if (mControllers.KeyJustPressed(SdlDotNet.Input.Key.W)) mCamera.ZoomOut();
            if (mControllers.KeyJustPressed(SdlDotNet.Input.Key.E)) mCamera.ZoomIn();

            if (mControllers.KeyJustPressed(SdlDotNet.Input.Key.C))
            {
                mDrawCollision = !mDrawCollision;
            }

            //help
            if (mControllers.KeyJustPressed(SdlDotNet.Input.Key.H))
            {
                mDrawInstructions = !mDrawInstructions;

                if (mDrawInstructions)
                {
                    mHelpWindow.Show();
                }
                else
                {
                    mHelpWindow.Hide();
                }
            }

            // Tab toggles the palette for the current mode: the entity palette in Sprites mode,
            // and the tile palette in Tiles and Collision modes.
            if (mControllers.KeyJustPressed(SdlDotNet.Input.Key.Tab))
            {
                if (mMapMode == MapModeType.Sprites)
                {
                    if (mSpriteDisplay.Hidden)
                    {
                        mSpriteDisplay.Show();
                    }
                    else
                    {
                        mSpriteDisplay.Hide();
                    }
                }
                else
                {
                    if (mTileDisplay != null)
                    {
                        if (mTileDisplay.Hidden)
                        {
                            mTileDisplay.Show();
                        }
                        else
                        {
                            mTileDisplay.Hide();
                        }
                    }
                }
            }

            if (mControllers.KeyJustPressed(SdlDotNet.Input.Key.T))
            {
                if (mToolbox.Hidden) mToolbox.Show();
                else mToolbox.Hide();
            }

            // The layer count is taken before undo and redo so a change in the count can be
            // detected afterwards.
            int layers = mLevel.Grid.NumLayers;

            // Undo and redo are refused while a mouse button is held, so an operation still being
            // built by a drag is not undone partway.
            if (mControllers.KeyJustPressed(SdlDotNet.Input.Key.U) && !mMouse.LButtonHeld && !mMouse.RButtonHeld)
            {
                mActionManager.Undo();
            }

            if (mControllers.KeyJustPressed(SdlDotNet.Input.Key.I) && !mMouse.LButtonHeld && !mMouse.RButtonHeld)
            {
                mActionManager.Redo();
            }

            //an undone or redone new or deleted layer needs its tabs as well
            if (mLevel.Grid.NumLayers != layers) ResetTabPane();

            if (mControllers.KeyJustPressed(SdlDotNet.Input.Key.O))
            {
                mRenderOnionLayers++;

                // The onion count cycles 1, 2, 0 and back to 1.
                if (mRenderOnionLayers == 3) mRenderOnionLayers = 0;
            }
        }

        /// <summary>
        /// The tabs are listed top-most layer first, after the "All" tab. With 3 layers the tabs
        /// are All, Layer 2, Layer 1 and Layer 0. Tab 0 and tab 1 both give layer 2, and tab 3
        /// gives layer 0, from NumLayers - index.
        /// </summary>
        private void UpdateCurrentLayerIndex()
        {
            mCurrentLayer = mLayerTabWindow.CurrentTabIndex;

            if (mCurrentLayer == 0)
            {
                mCurrentLayer = mLevel.Grid.NumLayers - 1;
            }
            else
            {
                mCurrentLayer = mLevel.Grid.NumLayers - mCurrentLayer;
            }
        }

		#endregion
		#region buttons handlers

		/// <summary>
		/// Per-frame handling for a toolbox ButtonID. Only EditTileset, PaintCollision and
		/// EditSprites act here; the other cases do nothing.
		/// </summary>
		private void OnButtonUpdate(ButtonID button)
		{
            //this needs to be calculated for edits only, otherwise we
            //can continue updating when the mouse leaves the window
            int MouseWorldX = 0;
            int MouseWorldY = 0;

            // The pointer is converted to world coordinates against the whole screen size. The
            // map-contact handlers use the current tab's view pane instead.
            Vector2i mouseWorld = mCamera.ScreenToWorld(
                mMouse.Position, SdlDotNet.Graphics.Video.Screen.Size);

            MouseWorldX = mouseWorld.X;
            MouseWorldY = mouseWorld.Y;

            switch (button)
            {
                case ButtonID.LoadMap:
                    {
                        break;
                    }

                case ButtonID.SaveMap:
                    {
                        break;
                    }

                case ButtonID.LoadTileset:
                    {
                        break;
                    }

                case ButtonID.TilesetBitmap:
                    {
                        break;
                    }

                case ButtonID.EditTileset:
                    {
                        if (mLevel.Grid.Layer(mCurrentLayer) == null)
                        {
                            MessageBox("Please load a map or create a new layer.");
                            break;
                        }

                        SdlDotNet.Graphics.Surface surface = null;

                        // Collision can only be edited on a tile set that is loaded and
                        // initialised and that has a surface.
                        if (mLevel.Grid.Layer(mCurrentLayer).TileSet != null &&
                            mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
                        {
                            surface = mLevel.Grid.Layer(mCurrentLayer).TileSet.Surface;

                            if (surface != null)
                            {
                                // A new operation starts on the first press of either button, and
                                // only when no operation is open and the UI is not holding the
                                // pointer. All the cells touched by the drag then undo as one
                                // step.
                                if ((mMouse.LButtonJustPressed || mMouse.RButtonJustPressed) && !mActionManager.OperationPending
                                    && CanDrawToMap)
                                {
                                    mActionManager.StartNewOperation("Editing tile set collision");
                                    // -1 lies outside the tile set, so the first cell under the
                                    // pointer is never skipped as already painted.
                                    mPaintGridX = -1;
                                    mPaintGridY = -1;
                                }

                                if (mMouse.LButtonHeld)
                                {
                                    // The tile set image is taken to be drawn centred on
                                    // (mTileSetX, mTileSetY) at camera zoom. For a 256-pixel-wide
                                    // surface at zoom 1 the left edge is 272, so with 32-pixel
                                    // tiles a pointer at x 340 gives cell (340-272)/32 = 2. The
                                    // cast truncates toward zero, so offsets between -1 and 0
                                    // tiles also give cell 0.
                                    int worldextentx = (int)(surface.Width * mCamera.Zoom);
                                    int worldextenty = (int)(surface.Height * mCamera.Zoom);

                                    int gridX = (int)((mMouse.X - (mTileSetX - worldextentx / 2)) /
                                        (mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth * mCamera.Zoom));

                                    int gridY = (int)((mMouse.Y - (mTileSetY - worldextenty / 2)) /
                                        (mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight * mCamera.Zoom));

                                    // An action is added only when the pointer enters a new cell,
                                    // so holding the button still does not pile up duplicate
                                    // actions.
                                    if (mPaintGridX != gridX || mPaintGridY != gridY)
                                    {
                                        mPaintGridX = gridX;
                                        mPaintGridY = gridY;

                                        // The tile set's Width and Height count tiles, matching
                                        // the row-major index gridY * Width + gridX used to fetch
                                        // the tile data.
                                        if (gridX >= 0 && gridX < mLevel.Grid.Layer(mCurrentLayer).TileSet.Width
                                            && gridY >= 0 && gridY < mLevel.Grid.Layer(mCurrentLayer).TileSet.Height)
                                        {
                                            // The tile set's data is copied into a fresh
                                            // LevelTile, made fully solid, and applied through an
                                            // action so it can be undone.
                                            LevelTile t = new LevelTile();
                                            t.Set(mLevel.Grid.Layer(mCurrentLayer).TileSet.GetTileData(
                                                gridY * mLevel.Grid.Layer(mCurrentLayer).TileSet.Width + gridX));
                                            t.mSolid = LevelTile.SolidEdges.All;

                                            mActionManager.AddAction(new MapEditorActionModifyTilesetData(
                                                mLevel.Grid.Layer(mCurrentLayer).TileSet, gridX, gridY, t, mLevel));
                                        }
                                    }
                                }

                                // The right button does the same hit test but clears all solid
                                // edges.
                                if (mMouse.RButtonHeld)
                                {
                                    int worldextentx = (int)(surface.Width * mCamera.Zoom);
                                    int worldextenty = (int)(surface.Height * mCamera.Zoom);

                                    int gridX = (int)((mMouse.X - (mTileSetX - worldextentx / 2)) /
                                        (mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth * mCamera.Zoom));

                                    int gridY = (int)((mMouse.Y - (mTileSetY - worldextenty / 2)) /
                                        (mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight * mCamera.Zoom));

                                    if (mPaintGridX != gridX || mPaintGridY != gridY)
                                    {
                                        mPaintGridX = gridX;
                                        mPaintGridY = gridY;

                                        if (gridX >= 0 && gridX < mLevel.Grid.Layer(mCurrentLayer).TileSet.Width
                                            && gridY >= 0 && gridY < mLevel.Grid.Layer(mCurrentLayer).TileSet.Height)
                                        {
                                            LevelTile t = new LevelTile();
                                            t.Set(mLevel.Grid.Layer(mCurrentLayer).TileSet.GetTileData(
                                                gridY * mLevel.Grid.Layer(mCurrentLayer).TileSet.Width + gridX));
                                            t.mSolid = LevelTile.SolidEdges.None;

                                            mActionManager.AddAction(new MapEditorActionModifyTilesetData(
                                                mLevel.Grid.Layer(mCurrentLayer).TileSet, gridX, gridY, t, mLevel));
                                        }
                                    }
                                }

                                // The operation stays open until both buttons are up, so a press
                                // and drag with either button forms a single undo step.
                                if (mActionManager.OperationPending && !mMouse.RButtonHeld && !mMouse.LButtonHeld)
                                {
                                    mActionManager.EndCurrentOperation();
                                }
                            }
                        }
                        break;
                    }

                case ButtonID.PaintTiles:
                    {
                        break;
                    }

                case ButtonID.PaintCollision:
                    {
                        // This path passes screen-derived world coordinates;
                        // HandleMapContactMessage calls PaintCollision with pane-relative ones.
                        PaintCollision(MouseWorldX, MouseWorldY);
                        break;
                    }

                case ButtonID.EditSprites:
                    {
                        if (mLevel.Grid.Layer(mCurrentLayer) == null)
                        {
                            MessageBox("Please load a map or create a new layer.");
                            break;
                        }

                        bool mousePosValid = CanDrawToMap;

                        // With both buttons held, the entity editor is not run for that frame.
                        if (mMouse.RButtonHeld && mMouse.LButtonHeld)
                        {
                            break;
                        }

                        EditSprites(MouseWorldX, MouseWorldY, mousePosValid);

                        break;
                    }

                case ButtonID.NewLayer:
                    {
                        break;
                    }

                case ButtonID.DeleteLayer:
                    {
                        break;
                    }

                case ButtonID.LayerUp:
                    {
                        break;
                    }

                case ButtonID.LayerDown:
                    {
                        break;
                    }

                case ButtonID.TileSize:
                    {
                        break;
                    }

                case ButtonID.SetLayerSize:
                    {
                        break;
                    }

                default:
                    break;
            }
        }

        /// <summary>
        /// Paints map collision under the pointer. The left button makes cells fully solid and the
        /// right button clears them. The stroke is one operation, opened on the first press and
        /// closed once both buttons are up.
        /// </summary>
        private void PaintCollision(int MouseWorldX, int MouseWorldY)
        {
            if (mLevel.Grid.Layer(mCurrentLayer) == null)
            {
                MessageBox("Please load a map or create a new layer.");
                return;
            }

            if ((mMouse.LButtonJustPressed || mMouse.RButtonJustPressed) && !mActionManager.OperationPending)
            {
                mActionManager.StartNewOperation("Drawing collision");
                // Sentinel values, so the first cell under the pointer is not taken as already
                // painted.
                mPaintGridX = -1;
                mPaintGridY = -1;
            }

            if (mMouse.LButtonHeld)
            {
                PaintMapCollision(MouseWorldX, MouseWorldY, LevelTile.SolidEdges.All);
            }

            // If both buttons are held, the left call marks the cell first, so this call sees an
            // unchanged cell and adds nothing.
            if (mMouse.RButtonHeld)
            {
                PaintMapCollision(MouseWorldX, MouseWorldY, LevelTile.SolidEdges.None);
            }

            if (mActionManager.OperationPending && !mMouse.RButtonHeld && !mMouse.LButtonHeld)
            {
                mActionManager.EndCurrentOperation();
            }
        }

        /// <summary>
        /// Turns the world position into a grid cell and, on entering a new cell inside the grid,
        /// records a copy of that map tile with the given solid edges.
        /// </summary>
        private void PaintMapCollision(int mouseWorldX, int mouseWorldY, LevelTile.SolidEdges solid)
        {
            GridLayer layer = mLevel.Grid.Layer(mCurrentLayer);

            // Integer division by the tile size gives the cell, so with 32-pixel tiles world
            // (70,40) is cell (2,1).
            int gridX = mouseWorldX / layer.TileSet.TileWidth;
            int gridY = mouseWorldY / layer.TileSet.TileHeight;

            // IsInGridWorld takes the pointer's world coordinates, not the cell, and nothing is
            // recorded outside the layer.
            if (mLevel.Grid.IsInGridWorld(mouseWorldX, mouseWorldY, mCurrentLayer))
            {
                if (mPaintGridX != gridX || mPaintGridY != gridY)
                {
                    mPaintGridX = gridX;
                    mPaintGridY = gridY;

                    if (layer.TileSet != null && layer.TileSet.Initialised)
                    {
                        LevelTile t = new LevelTile();
                        t.Set(layer.GetTile(gridX, gridY));
                        t.mSolid = solid;

                        // The action holds the layer index and cell, so undo restores the tile on
                        // this same layer even if the user switches tabs.
                        mActionManager.AddAction(new MapEditorActionModifyTile(
                            mLevel, gridX, gridY, mCurrentLayer, t));
                    }
                }
            }
        }

        /// <summary>
        /// Entity editing. Backspace deletes the selection; left click selects and drags, or places
        /// the brush entity; G snaps to the tile grid; right click picks the brush from the map.
        /// Moves update the entity live while dragging, and a single move action is recorded on
        /// release.
        /// </summary>
        private void EditSprites(int MouseWorldX, int MouseWorldY, bool mousePosValid)
        {
            //delete sprite
            if (mControllers.KeyJustPressed(SdlDotNet.Input.Key.Backspace))
            {
                if (mSelectedEntity != null)
                {
                    // Deletion is a one-action operation, and the selection is dropped so nothing
                    // keeps editing the removed entity.
                    mActionManager.StartNewOperation("Delete Entity");
                    mActionManager.AddAction(new MapEditorActionDeleteEntity(
                        mSelectedEntity, mCurrentLayer, mLevel));
                    mActionManager.EndCurrentOperation();

                    mSelectedEntity = null;
                }
            }

            //deal with the click if appropriate
            if (mMouse.LButtonJustPressed && !mControllers.KeyHeld(SdlDotNet.Input.Key.Tab) && mousePosValid)
            {
                if (mSelectedEntity == null)
                {
                    mSelectedEntity = mLevel.Grid.Layer(mCurrentLayer).GetFirstEntity(MouseWorldX, MouseWorldY);
                }
                else
                {
                    // With a selection already made, a click asks for the next entity after it at
                    // this point, so repeated clicks cycle through overlapping entities.
                    mSelectedEntity = mLevel.Grid.Layer(mCurrentLayer).GetNextEntity(mSelectedEntity, MouseWorldX, MouseWorldY);
                }

                if (mSelectedEntity != null)
                {
                    // Entity (100,50) clicked at (110,60) stores an offset of (-10,-10). Dragging
                    // the pointer to (200,160) then places the entity at (190,150), keeping the
                    // grab point under the cursor.
                    mClickX = mSelectedEntity.X;
                    mClickY = mSelectedEntity.Y;

                    mPaintGridX = mSelectedEntity.X - MouseWorldX;
                    mPaintGridY = mSelectedEntity.Y - MouseWorldY;

                    mActionManager.StartNewOperation("Move entity");

                    // Selecting drops the brush, so clicks that find no entity create nothing
                    // until a new brush is picked by right-click or from the palette.
                    mBrushEntity = null;
                }
                else
                {
                    //create a new sprite at that location if we have one in the tile palette

                    if (mBrushEntity != null)
                    {
                        int setX = MouseWorldX;
                        int setY = MouseWorldY;

                        // Snapping rounds to the nearest grid point: with 32-pixel tiles x 47
                        // gives (47+16)/32 = 1, so 32, and x 48 gives 2, so 64.
                        if (mControllers.KeyHeld(SdlDotNet.Input.Key.G))
                        {
                            int gridWidth = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
                            int gridHeight = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;

                            int gridX = (setX + gridWidth / 2) / gridWidth;
                            int gridY = (setY + gridHeight / 2) / gridHeight;

                            setX = gridX * gridWidth;
                            setY = gridY * gridHeight;
                        }


                        // Only the brush's Type is used, so a new entity of that type is made at
                        // the chosen point on the current layer.
                        mActionManager.StartNewOperation("Create Entity");
                        mActionManager.AddAction(new MapEditorActionCreateEntity(
                            mBrushEntity.Type, 0, setX, setY, true,
                            mCurrentLayer, mLevel));
                        mActionManager.EndCurrentOperation();
                    }
                }
            }

            // Holding G with the left button up snaps the selection once. After that its position
            // already equals the snapped one, so no further actions are added.
            if (!mMouse.LButtonHeld && mControllers.KeyHeld(SdlDotNet.Input.Key.G))
            {
                if (mSelectedEntity != null)
                {
                    int oldX = mSelectedEntity.X;
                    int oldY = mSelectedEntity.Y;

                    int gridWidth = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
                    int gridHeight = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;

                    int gridX = (mSelectedEntity.X + gridWidth / 2) / gridWidth;
                    int gridY = (mSelectedEntity.Y + gridHeight / 2) / gridHeight;

                    int x = gridX * gridWidth;
                    int y = gridY * gridHeight;

                    if (x != oldX || y != oldY)
                    {
                        mActionManager.StartNewOperation("Snap Entity to grid");
                        mActionManager.AddAction(new MapEditorActionMoveEntity(
                            mSelectedEntity, x, y, mLevel));
                        mActionManager.EndCurrentOperation();
                    }
                }
            }

            // While dragging, the position is set directly and no action is recorded; the whole
            // move is recorded when the button is released.
            if (mMouse.LButtonHeld && mousePosValid)
            {
                if (mSelectedEntity != null)
                {
                    if (mControllers.KeyHeld(SdlDotNet.Input.Key.G))
                    {
                        int gridWidth = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
                        int gridHeight = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;

                        int gridX = (MouseWorldX + mPaintGridX + gridWidth / 2) / gridWidth;
                        int gridY = (MouseWorldY + mPaintGridY + gridHeight / 2) / gridHeight;

                        mSelectedEntity.Position = new Vector2f(gridX * gridWidth, gridY * gridHeight);
                    }
                    else
                    {
                        mSelectedEntity.Position = new Vector2f(MouseWorldX + mPaintGridX, MouseWorldY + mPaintGridY);
                    }
                }
            }
            else
            {
                // Left button up with an operation open finishes a drag that started by selecting
                // an entity.
                if (mActionManager.OperationPending)
                {
                    //add drag-end action

                    if (mSelectedEntity != null)
                    {
                        if (mClickX != MouseWorldX || mClickY != MouseWorldY)
                        {
                            // The entity is put back at its start position first, so the move
                            // action is recorded from there to the dropped position, pointer plus
                            // grab offset.
                            mSelectedEntity.Position = new Vector2f(mClickX, mClickY);

                            mActionManager.AddAction(new MapEditorActionMoveEntity(
                                mSelectedEntity, MouseWorldX + mPaintGridX, MouseWorldY +
                                mPaintGridY, mLevel));
                        }

                        mActionManager.EndCurrentOperation();
                    }
                }
            }

            // Right click picks the first entity under the pointer as the brush; on empty space
            // the brush becomes null.
            if (mMouse.RButtonJustPressed && mousePosValid)
            {
                //pipette an item to draw with from the map itself
                Entity e = mLevel.Grid.Layer(mCurrentLayer).GetFirstEntity(MouseWorldX, MouseWorldY);
                mBrushEntity = e;
            }
        }

        /// <summary>
        /// Handles a press on the map in tile mode. The pointer is taken into world space as
        /// (pointer - pane origin) / zoom + the pane's world left, so pane X 2, pointer X 202, zoom
        /// 2 and world left 100 give 200.
        /// </summary>
        private void MapClicked()
        {
            GridLayer beforeDraw = mLevel.Grid.Layer(mCurrentLayer).Duplicate();

            //world coord of pane
            if (mLevel.Grid.Layer(mCurrentLayer).TileSet != null &&
                mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
            {
                Rectangle currentPane = mLayerTabWindow.CurrentTab.ViewPane;

                //world coords of centre of pane
                Vector2i centre = mCamera.GetWorldOrigin(currentPane.Size);

                //screen rect in world units of our pane
                Rectangle localWorldRect =
                    mCamera.GetScreenWindowInWorldCoords(currentPane.Size);

                int localMouseX =
                    (int)((mMouse.X - currentPane.X) / mCamera.Zoom) + localWorldRect.X;

                int localMouseY =
                    (int)((mMouse.Y - currentPane.Y) / mCamera.Zoom) + localWorldRect.Y;

                // The left button opens a "Drawing tiles" operation, and the -10000 sentinel keeps
                // the first dragged cell from being taken as already painted.
                if (mMouse.LButtonJustPressed && !mActionManager.OperationPending)
                {
                    mActionManager.StartNewOperation("Drawing tiles");
                    mPaintGridX = -10000;
                    mPaintGridY = -10000;
                }
                else if (mMouse.RButtonJustPressed && !mActionManager.OperationPending)
                {
                    //start copy
                    int gridX = localMouseX / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
                    int gridY = localMouseY / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;

                    mPaintGridX = gridX;
                    mPaintGridY = gridY;
                }
            }
        }

        /// <summary>
        /// Handles held buttons in tile mode. The left button stamps the brush with its top-left on
        /// the pointer's cell whenever that cell changes. The right button, with no paint operation
        /// open, stretches mCopyRect2 from the anchor to the pointer.
        /// </summary>
        private void MapDragged()
        {
            //world coord of pane
            if (mLevel.Grid.Layer(mCurrentLayer).TileSet != null &&
                mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
            {
                Rectangle currentPane = mLayerTabWindow.CurrentTab.ViewPane;

                //world coords of centre of pane
                Vector2i centre = mCamera.GetWorldOrigin(currentPane.Size);

                //screen rect in world units of our pane
                Rectangle localWorldRect =
                    mCamera.GetScreenWindowInWorldCoords(currentPane.Size);

                int localMouseX =
                    (int)((mMouse.X - currentPane.X) / mCamera.Zoom) + localWorldRect.X;

                int localMouseY =
                    (int)((mMouse.Y - currentPane.Y) / mCamera.Zoom) + localWorldRect.Y;

                int gridX = localMouseX / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
                int gridY = localMouseY / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;

                /* paint */
                if (mMouse.LButtonHeld && mActionManager.OperationPending)
                {
                    //clamp to grid and forward draw into map

                    if (mPaintGridX != gridX || mPaintGridY != gridY)
                    {
                        mPaintGridX = gridX;
                        mPaintGridY = gridY;

                        if (mLevel.Grid.Layer(mCurrentLayer).TileSet != null &&
                            mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
                        {
                            //add an action, drawing the intended tilesize of tiles

                            LevelTile t;

                            // Each brush cell becomes its own action in the open operation. A 2x2
                            // brush at cell (5,5) writes cells (5,5), (6,5), (5,6) and (6,6).
                            for (int i = 0; i < mDrawLayer.Width; i++)
                            {
                                for (int j = 0; j < mDrawLayer.Height; j++)
                                {
                                    // Cells that would fall off the layer are skipped, so a brush
                                    // at the grid edge is clipped instead of failing.
                                    if (mLevel.Grid.IsInGridTile(gridX + i, gridY + j, mCurrentLayer))
                                    {
                                        t = mDrawLayer.GetTile(i, j);

                                        mActionManager.AddAction(new MapEditorActionModifyTile(
                                            mLevel, gridX + i, gridY + j, mCurrentLayer, t));
                                    }
                                }
                            }
                        }
                    }
                }

                //copy from map
                if (!mActionManager.OperationPending)
                {
                    if (mMouse.RButtonHeld)
                    {
                        #region copying

                        // The rectangle includes both the anchor cell and the pointer's cell,
                        // whichever order they are in. Anchor (5,3) with pointer (2,4) gives X 2,
                        // width 4, Y 3, height 2.
                        if (gridX >= mPaintGridX)
                        {
                            mCopyRect2.X = mPaintGridX;
                            mCopyRect2.Width = (gridX - mPaintGridX) + 1;
                        }
                        else
                        {
                            mCopyRect2.X = gridX;
                            mCopyRect2.Width = (mPaintGridX - gridX) + 1;
                        }

                        if (gridY >= mPaintGridY)
                        {
                            mCopyRect2.Y = mPaintGridY;
                            mCopyRect2.Height = (gridY - mPaintGridY) + 1;
                        }
                        else
                        {
                            mCopyRect2.Y = gridY;
                            mCopyRect2.Height = (mPaintGridY - gridY) + 1;
                        }

                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// Runs after every tile-mode contact message. It gives the brush grid a tile set on first
        /// use and keeps that tile set matched to the current layer's, so the brush previews and
        /// stamps with the same tiles.
        /// </summary>
        private void MapUpdate()
        {
            #region update local editing grid
            //update local editing grid
            if (mDrawLayer.TileSet == null)
            {
                mDrawLayer.LoadTileset("default");
            }

            //blit across the drawLayer if there is one
            if (mLevel.Grid.Layer(mCurrentLayer) != null &&
                mLevel.Grid.Layer(mCurrentLayer).TileSet != null)
            {
                if (mLevel.Grid.Layer(mCurrentLayer).TileSet.DiffersFrom(mDrawLayer.TileSet))
                {
                    // Copying only when DiffersFrom reports a difference avoids a copy every
                    // frame.
                    mDrawLayer.TileSet.CopyFrom(mLevel.Grid.Layer(mCurrentLayer).TileSet);
                }
            }
            #endregion
        }

        /// <summary>
        /// While the pointer hovers with no buttons held and the UI is not capturing, Z rotates the
        /// brush (counter-clockwise with Shift), X flips it horizontally and Y flips it vertically.
        /// </summary>
        private void MapOver()
        {
            if (!mUIOverride)
            {
                if (!mMouse.LButtonHeld && !mMouse.RButtonHeld)
                {
                    if (mControllers.KeyJustPressed(SdlDotNet.Input.Key.Z))
                    {
                        bool ccw =
                            mControllers.KeyHeld(SdlDotNet.Input.Key.LeftShift)
                            || mControllers.KeyHeld(SdlDotNet.Input.Key.RightShift);

                        mDrawLayer.Rotate(ccw);
                    }

                    if (mControllers.KeyJustPressed(SdlDotNet.Input.Key.X))
                    {
                        mDrawLayer.FlipX();
                    }

                    if (mControllers.KeyJustPressed(SdlDotNet.Input.Key.Y))
                    {
                        mDrawLayer.FlipY();
                    }
                }
            }
        }

        /// <summary>
        /// On release it first closes any tile-painting operation. Once the right button is up with
        /// no operation open, it turns a pending copy rectangle into the new brush.
        /// </summary>
        private void MapReleased()
        {
            if (mActionManager.OperationPending && !mMouse.LButtonHeld)
            {
                mActionManager.EndCurrentOperation();
            }

            if (!mMouse.RButtonHeld && !mActionManager.OperationPending)
            {
                // X is above -1 only after MapDragged filled the rectangle during a right-button
                // hold.
                if (mCopyRect2.X > -1)
                {
                    // A width or height below 1 is negated, and X or Y is shifted by the old value
                    // before the copy.
                    if (mCopyRect2.Width < 1)
                    {
                        mCopyRect2.X -= mCopyRect2.Width;
                        mCopyRect2.Width = -mCopyRect2.Width;
                    }
                    if (mCopyRect2.Height < 1)
                    {
                        mCopyRect2.Y -= mCopyRect2.Height;
                        mCopyRect2.Height = -mCopyRect2.Height;
                    }

                    // The brush is resized to the rectangle, and each cell gets the data of the
                    // matching map tile, copied cell by cell from the rectangle's top-left.
                    mDrawLayer.SetSize(mCopyRect2.Width, mCopyRect2.Height);

                    for (int i = 0; i < mCopyRect2.Width; i++)
                    {
                        for (int j = 0; j < mCopyRect2.Height; j++)
                        {
                            mDrawLayer.GetTile(i, j).Set(
                                mLevel.Grid.Layer(mCurrentLayer).GetTile(mCopyRect2.X + i, mCopyRect2.Y + j));
                        }
                    }

                    // Resets the marker, so the next right release copies nothing until another
                    // drag fills the rectangle.
                    mCopyRect2.X = -1;
                    mCopyRect2.Y = -1;
                }
            }
        }

		#endregion

		#region Map saving and loading
		/// <summary>
		/// Empties history and view state, loads the file into the existing Level, loads its
		/// resources and rebuilds the layer tabs. Any failure is shown in an error window.
		/// </summary>
		private void LoadMap(string fileToLoad)
		{
            try
            {
                Reset();

                mLevel.Load(fileToLoad);
                mLevel.LoadResources();

                OnMapLoad();
            }
            catch (Exception e)
            {
                ErrorWindow(e);
            }
        }

        #endregion

		/// <summary>
		/// One-shot responses to toolbox presses. Some open file dialogs or size dialogs, some
		/// record layer actions, and some switch the editing mode and palette.
		/// </summary>
		private void OnButtonDepressed(ButtonID button)
		{
            switch (button)
            {
                case ButtonID.LoadMap:
                    {
                        string path = "Resources/levels";
                        string mask = "*.xml";

                        CreateFileDialog(path, mask, MapEditorFileDialogOperations.LoadMap,
                            null);

                        break;
                    }

                case ButtonID.LoadTileset:
                    {
                        string path = "Resources/bitmaps/tilesets";
                        string mask = "*.tileset";

                        CreateFileDialog(path, mask, MapEditorFileDialogOperations.LoadTileSet,
                            null);

                        break;
                    }

                case ButtonID.TilesetBitmap:
                    {
                        string path = "Resources/bitmaps/tilesets";
                        string mask = "*.*";

                        CreateFileDialog(path, mask, MapEditorFileDialogOperations.NewTileSet,
                            null);

                        break;
                    }

                case ButtonID.SaveMap:
                    {
                        string path = "Resources/levels";
                        string mask = "*.xml";

                        // Saving pre-fills the dialog with the current level filename; for a new
                        // level that is null and nothing is pre-filled.
                        CreateFileDialog(path, mask, MapEditorFileDialogOperations.SaveMap,
                            mCurrentLevelFilename);

                        break;
                    }

                case ButtonID.TileSize:
                    {
                        int index = mLayerTabWindow.CurrentTabIndex;

                        // Selecting tab 1 leaves the target layer unchanged:
                        // UpdateCurrentLayerIndex maps tab 0 and tab 1 to the same top-most layer,
                        // so mCurrentLayer already names it.
                        if (index == 0)
                        {
                            mLayerTabWindow.CurrentTabIndex = 1;
                        }

                        int width = 200;
                        int height = 120;

                        // The dialog is 200x120, centred on the screen, and opens with the current
                        // layer's tile size. HandleTileSizeEditMessage applies the result, reading
                        // a layer index from Data and a Size from DataObject.
                        TileSizeDialog tsd = new TileSizeDialog(mUI, null, new System.Drawing.Rectangle(
                            SdlDotNet.Graphics.Video.Screen.Width / 2 - width / 2,
                            SdlDotNet.Graphics.Video.Screen.Height / 2 - height / 2, width, height));

                        tsd.LayerIndex = mCurrentLayer;
                        tsd.CurrentWidth = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
                        tsd.CurrentHeight = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;

                        mUI.AddWindow(tsd);

                        break;
                    }

                case ButtonID.SetLayerSize:
                    {
                        int index = mLayerTabWindow.CurrentTabIndex;

                        if (index == 0)
                        {
                            mLayerTabWindow.CurrentTabIndex = 1;
                        }

                        int width = 200;
                        int height = 120;

                        // Opens with the current layer's size in tiles. HandleLayerSizeEditMessage
                        // records the change as a resize action.
                        LayerPropertiesDialog tsd = new LayerPropertiesDialog(mUI, null, new System.Drawing.Rectangle(
                            SdlDotNet.Graphics.Video.Screen.Width / 2 - width / 2,
                            SdlDotNet.Graphics.Video.Screen.Height / 2 - height / 2, width, height));

                        tsd.LayerIndex = mCurrentLayer;
                        tsd.CurrentWidth = mLevel.Grid.Layer(mCurrentLayer).Width;
                        tsd.CurrentHeight = mLevel.Grid.Layer(mCurrentLayer).Height;

                        mUI.AddWindow(tsd);
                        break;
                    }


                case ButtonID.SaveTileset:
                    {
                        string path = "Resources/levels";
                        string mask = "*.tileset";

                        CreateFileDialog(path, mask, MapEditorFileDialogOperations.SaveTileSet,
                            null);

                        break;
                    }

                case ButtonID.NewLayer:
                    {
                        // Layer creation is one undoable operation, and the tabs are rebuilt
                        // afterwards so the new layer gets its tab.
                        mActionManager.StartNewOperation("New Layer");
                        mActionManager.AddAction(new MapEditorActionNewLayer(mLevel));
                        mActionManager.EndCurrentOperation();

                        OnNewLayer();

                        break;
                    }

                case ButtonID.DeleteLayer:
                    {
                        // Tab 0 is the "All" view, not a layer, so deletion is refused there.
                        int index = mLayerTabWindow.CurrentTabIndex;

                        //don't allow this to delete index zero the "all pane"
                        if (index == 0)
                        {
                            return;
                        }
                        else
                        {
                            //b/c the tab window counts the tab panes from the tab pane
                            //buttons upward, we have to jump through hoops to get our index

                            if (mLevel.Grid.Layer(mCurrentLayer) != null)
                            {
                                mActionManager.StartNewOperation("Delete layer");
                                mActionManager.AddAction(new MapEditorActionDeleteLayer(mLevel,
                                    mLevel.Grid.Layer(mCurrentLayer), mCurrentLayer));
                                mActionManager.EndCurrentOperation();

                                // Keeps the index inside the layer list after deletion: with 3
                                // layers, deleting layer 2 leaves 2 layers, so the index drops to
                                // 1.
                                if (mCurrentLayer >= mLevel.Grid.NumLayers && mCurrentLayer > 0)
                                    mCurrentLayer--;
                            }

                            OnDeleteLayer();
                            break;
                        }
                    }

                case ButtonID.LayerDown:
                    {
                        int index = mLayerTabWindow.CurrentTabIndex;

                        if (index == 0)
                        {
                            return;
                        }
                        else
                        {
                            // The swap is made directly on the grid, outside the action manager,
                            // and the tabs are rebuilt to show the new order.
                            mLevel.Grid.SwapLayers(mCurrentLayer, mCurrentLayer - 1);
                            ResetTabPane();
                        }
                        break;
                    }

                case ButtonID.LayerUp:
                    {
                        int index = mLayerTabWindow.CurrentTabIndex;

                        if (index == 0)
                        {
                            break;
                        }
                        else
                        {
                            mLevel.Grid.SwapLayers(mCurrentLayer, mCurrentLayer + 1);
                            ResetTabPane();
                        }

                        break;
                    }

                case ButtonID.PaintTiles:
                    {
                        // The tile palette is shown only if the entity palette was open, so
                        // whether a palette is visible carries across the mode change.
                        mMapMode = MapModeType.Tiles;

                        if (!mSpriteDisplay.Hidden)
                        {
                            mTileDisplay.Show();
                        }

                        mSpriteDisplay.Hide();
                        break;
                    }

                case ButtonID.PaintCollision:
                    {
                        // Collision mode changes no palette; the Tab key then toggles the tile
                        // palette.
                        mMapMode = MapModeType.Collision;
                        break;
                    }

                case ButtonID.EditTileset:
                    {
                        // Toggles the tile palette between picking tiles and editing their
                        // collision.
                        mTileDisplay.CollisionMode = !mTileDisplay.CollisionMode;
                        break;
                    }

                case ButtonID.EditSprites:
                    {
                        // The reverse of PaintTiles: the entity palette replaces the tile palette
                        // only if the tile palette was visible.
                        mMapMode = MapModeType.Sprites;

                        if (!mTileDisplay.Hidden)
                        {
                            mSpriteDisplay.Show();
                        }

                        mTileDisplay.Hide();
                        break;
                    }

                default:
                    break;
            }
        }

        /// <summary>
        /// Opens the single file dialog, centred horizontally at y 100, and remembers which
        /// operation its result belongs to.
        /// </summary>
        private void CreateFileDialog(string path, string mask, 
            MapEditorFileDialogOperations operation, string filename)
        {
            string name = "FileDialog";

            // If the dialog is already open this returns before changing mFileDialogOperation, so
            // the open dialog keeps its original operation.
            if (mUI.ContainsWindow(name)) return;

            int width = 250;

            FileDialog fd = new FileDialog(mUI, null, null, new System.Drawing.Rectangle(
                SdlDotNet.Graphics.Video.Screen.Width / 2 - width / 2, 100, width, 350));

            fd.AlwaysOnTop = true;

            fd.BasePath = path;
            fd.HasCloseButton = true;
            fd.FileMask = mask;
            fd.Moveable = true;
            fd.Resizeable = false;
            fd.Title = "Files";
            fd.Name = name;
            mFileDialogOperation = operation;

            mUI.AddWindow(fd);

            if (filename != null)
            {
                fd.SetFilename(filename);
            }
        }
        #endregion

		#region external drawing
		/// <summary>
		/// Draws the UI, then a tooltip box 24 pixels below and right of the pointer, pushed back
		/// inside the right and bottom screen edges.
		/// </summary>
		public void Draw()
		{
            mUI.Draw();

            if (mUI.TooltipWidget != null)
            {
                string tooltip = mUI.TooltipWidget.Tooltip;

                if (tooltip != null)
                {
                    int w = mUI.Font.GetStringWidth(tooltip);

                    Rectangle bounds = new Rectangle(mMouse.X + 24,
                        mMouse.Y + 24, w, mUI.Font.LineHeight);

                    //clamp
                    if (bounds.Right > SdlDotNet.Graphics.Video.Screen.Rectangle.Right)
                    {
                        // On an 800-pixel screen with the pointer at x 760 and a 100-pixel
                        // tooltip, X starts at 784 and the right edge at 884, so the box moves
                        // left by 84 to X 700.
                        bounds.X = bounds.X - (bounds.Right -
                            SdlDotNet.Graphics.Video.Screen.Rectangle.Right);
                    }

                    if (bounds.Bottom > SdlDotNet.Graphics.Video.Screen.Rectangle.Bottom)
                    {
                        bounds.Y = bounds.Y - (bounds.Bottom -
                            SdlDotNet.Graphics.Video.Screen.Rectangle.Bottom);
                    }

                    mTooltipBox.Draw(bounds,
                        new ColorF(0.75f, 0.75f, 0.75f, 0.75f));

                    mUI.Font.PrintString(tooltip, bounds.X,
                        bounds.Y, Color.White, true);
                }
            }
        }
        
		/// <summary>
		/// Draws the editing previews over the current map pane: in Sprites mode the selection
		/// outline and the brush entity, in Tiles mode the copy rectangle or the brush grid. It is
		/// run when a DrawOntoMap message arrives, and errors go to an error window.
		/// </summary>
		void DrawOntoMap()
		{
            try
            {
                int extraX = 0;
                int extraY = 0;

                Rectangle currentPane = mLayerTabWindow.CurrentTab.ViewPane;

                //world coords of centre of pane
                Vector2i centre = mCamera.GetWorldOrigin(currentPane.Size);

                //screen rect in world units of our pane
                Rectangle localWorldRect =
                    mCamera.GetScreenWindowInWorldCoords(currentPane.Size);

                // The same pane-relative world conversion as in MapClicked, here split into a
                // scaled pane offset plus the pane's world left.
                int mouseScreenX = ((int)((mMouse.X - currentPane.X) / mCamera.Zoom));

                int MouseWorldX =
                    mouseScreenX + localWorldRect.X;

                int mouseScreenY = ((int)((mMouse.Y - currentPane.Y) / mCamera.Zoom));

                int MouseWorldY =
                    mouseScreenY + localWorldRect.Y;

                switch (mMapMode)
                {
                    #region Sprite mode
                    case MapModeType.Sprites:
                        {
                            //draw box around the sprite we have clicked on
                            if (mSelectedEntity != null)
                            {
                                // The entity box is taken from world to screen by scaling by zoom,
                                // then adding the pane's world-origin position and the pane
                                // offset. Box X 50 at zoom 2 with centre X 300 and pane X 2 lands
                                // at 402.
                                Rectangle r = mSelectedEntity.Box();
                                r.X = (int)(r.X * mCamera.Zoom);
                                r.Y = (int)(r.Y * mCamera.Zoom);

                                r.X += centre.X;
                                r.Y += centre.Y;

                                r.X += currentPane.X;
                                r.Y += currentPane.Y;

                                r.Width = (int)(r.Width * mCamera.Zoom);
                                r.Height = (int)(r.Height * mCamera.Zoom);

                                VectorRenderer.DrawRectNow(r, Color.White);

                                // A second rectangle, one pixel inside the first, gives a
                                // two-pixel outline.
                                r.X += 1;
                                r.Y += 1;
                                r.Width -= 2;
                                r.Height -= 2;

                                VectorRenderer.DrawRectNow(r, Color.White);
                            }

                            if (mBrushEntity != null)
                            {
                                extraX = MouseWorldX;
                                extraY = MouseWorldY;

                                // With G held the preview snaps exactly as EditSprites does when
                                // placing, so what is shown is where the entity will go.
                                if (mControllers.KeyHeld(SdlDotNet.Input.Key.G))
                                {
                                    int gridWidth = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
                                    int gridHeight = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;

                                    int gridX = (extraX + gridWidth / 2) / gridWidth;
                                    int gridY = (extraY + gridHeight / 2) / gridHeight;

                                    extraX = gridX * gridWidth;
                                    extraY = gridY * gridHeight;
                                }

                                // The brush entity is drawn at its world position turned into
                                // screen space, scaled by the zoom.
                                mBrushEntity.Draw((int)(extraX *
                                    mCamera.Zoom + centre.X + currentPane.X),
                                    (int)(extraY * mCamera.Zoom + centre.Y + currentPane.Y),
                                    0.0f, mCamera.Zoom, Color.FromArgb(255, 255, 255, 255));
                            }


                            break;
                        }
                    #endregion

                    #region Tiles mode
                    case MapModeType.Tiles:
                        {
                            //we have to manually render the GridLayer & the tile copy stuff

                            if (!mControllers.KeyHeld(SdlDotNet.Input.Key.Tab))
                            {
                                if (mLevel.Grid.Layer(mCurrentLayer) != null)
                                {
                                    if (mLevel.Grid.Layer(mCurrentLayer).TileSet != null &&
                                        mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
                                    {
                                        int gridmousex =
                                            MouseWorldX / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;

                                        int gridmousey =
                                            MouseWorldY / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;

                                        if (mMouse.RButtonHeld)
                                        {
                                            // While the right button is held the copy rectangle is
                                            // outlined, its cell position and size scaled by tile
                                            // size and zoom into pane space.
                                            extraX = currentPane.X + centre.X + (int)(mCopyRect2.X * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth * mCamera.Zoom);
                                            extraY = currentPane.Y + centre.Y + (int)(mCopyRect2.Y * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight * mCamera.Zoom);

                                            VectorRenderer.DrawRectNow(new Rectangle(extraX, extraY, (int)(mCopyRect2.Width *
                                                mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth * mCamera.Zoom),
                                                (int)(mCopyRect2.Height * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight * mCamera.Zoom))
                                                , Color.FromArgb(255, 255, 255, 255));
                                        }
                                        else
                                        {
                                            // Otherwise the brush grid is drawn with its top-left
                                            // on the pointer's cell, where a left-drag will stamp
                                            // it.
                                            extraX = currentPane.X + centre.X + (int)(gridmousex * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth * mCamera.Zoom);
                                            extraY = currentPane.Y + centre.Y + (int)(gridmousey * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight * mCamera.Zoom);
                                            mDrawLayer.Draw(currentPane, new Vector2i(extraX, extraY), 0.0f, mCamera.Zoom, Color.White, false);
                                        }
                                    }
                                }
                            }

                            break;
                        }
                    #endregion
                }

                DrawInstructions();
            }
            catch (Exception e)
            {
                ErrorWindow(e);
            }
        }

		void DrawInstructions()
		{
        }
        #endregion
		#region Window Utility
		/// <summary>
		/// Shows a message in a movable window with a fixed title.
		/// </summary>
		private void MessageBox(string message)
		{
			MessageWindow("A message to you!", message);
		}
		

		/// <summary>
		/// Map edits are refused in any frame in which the UI claimed the input.
		/// </summary>
		private bool CanDrawToMap
        {
            get
            {
                if (mUIOverride) return false;
                return true;
            }
        }
        #endregion 

		#region UI Event handlers

		/// <summary>
		/// Routes UI messages. File dialog results are checked first because they are not
		/// MapEditorEventArgs. Any other message that is not a MapEditorEventArgs is ignored, and
		/// the rest are dispatched by their Message kind.
		/// </summary>
		public void MessageHandler(object sender, UI.UiEventArgs m)
        {
            if (m is FileDialogSelect)
            {
                // The filename is routed by the operation saved when the dialog opened.
                HandleFileDialogMessage(mFileDialogOperation, ((FileDialogSelect)m).Filename);
                return;
            }

            MapEditorEventArgs message = m as MapEditorEventArgs;

            if (message == null)
            {
                return;
            }

            switch (message.Message)
            {
                case MapEditorMessages.ButtonDepressed:
                    {
                        OnButtonDepressed((ButtonID)message.Data);
                        break;
                    }

                case MapEditorMessages.DrawOntoMap:
                    {
                        DrawOntoMap();
                        break;
                    }

                case MapEditorMessages.MapContact:
                    {
                        HandleMapContactMessage(message.Data, message.DataObject);
                        break;
                    }

                case MapEditorMessages.TileViewer:
                    {
                        HandleTileSetWindowMessage(message.Data, message.DataObject);
                        break;
                    }

                case MapEditorMessages.LayerSizeEdit:
                    {
                        HandleLayerSizeEditMessage(message.Data, message.DataObject);
                        break;
                    }

                case MapEditorMessages.SpriteViewer:
                    {
                        // A palette pick hands over the sample entity, and later clicks on empty
                        // map place new entities of its Type.
                        mBrushEntity = (Entity)message.DataObject;
                        break;
                    }

                case MapEditorMessages.TileSizeEdit:
                    {
                        HandleTileSizeEditMessage(message.Data, message.DataObject);
                        break;
                    }
            }
        }

        /// <summary>
        /// Carries out the file operation chosen when the dialog was opened, using the selected
        /// filename.
        /// </summary>
        void HandleFileDialogMessage(MapEditorFileDialogOperations operation, string filename)
        {
            switch (operation)
            {
                case MapEditorFileDialogOperations.LoadMap:
                    {
                        // Goes through the LevelFilename setter, so loading also runs Reset,
                        // resource loading and the tab rebuild.
                        LevelFilename = filename;
                        break;
                    }

                case MapEditorFileDialogOperations.SaveMap:
                    {
                        SaveMap(filename);
                        break;
                    }

                case MapEditorFileDialogOperations.NewTileSet:
                    {
                        //a tileset of tiles of the default size for the bitmap, unless it has one
                        string tileSetFile = System.IO.Path.ChangeExtension(filename, ".tileset");

                        if (!System.IO.File.Exists(tileSetFile))
                        {
                            System.IO.File.WriteAllText(tileSetFile, string.Format(
                                "<tileset image=\"{0}\" tilewidth=\"32\" tileheight=\"32\" />", System.IO.Path.GetFileName(filename)));
                        }

                        // Continues into the LoadTileSet case, which needs a current layer to
                        // receive the tile set.
                        goto case MapEditorFileDialogOperations.LoadTileSet;
                    }

                case MapEditorFileDialogOperations.LoadTileSet:
                    {
                        if (mLevel.Grid.Layer(mCurrentLayer) == null)
                        {
                            MessageBox("Please load a map or create a new layer.");
                            break;
                        }

                        // The file is loaded into a separate TileSet, and an action then puts its
                        // contents into the current layer's tile set, so the change can be undone.
                        TileSet tileSet = new TileSet();
                        tileSet.Load(filename);

                        mActionManager.AddAction(new MapEditorActionModifyEntireTileset(
                            mLevel.Grid.Layer(mCurrentLayer).TileSet, tileSet, mLevel));
                        break;
                    }

                case MapEditorFileDialogOperations.SaveTileSet:
                    {
                        if (mLevel.Grid.Layer(mCurrentLayer) == null)
                        {
                            MessageBox("Please load a map or create a new layer.");
                            break;
                        }

                        mLevel.Grid.Layer(mCurrentLayer).TileSet.Save();
                        break;
                    }
            }
        }

        /// <summary>
        /// Data is the layer index and DataObject a Size in pixels. The change is one undoable
        /// operation, and the brush's tile set is then refreshed from the current layer's.
        /// </summary>
        void HandleTileSizeEditMessage(int data2, object dataObject)
        {
            int w = ((System.Drawing.Size)dataObject).Width;
            int h = ((System.Drawing.Size)dataObject).Height;

            mActionManager.StartNewOperation("Modify tile size");
            mActionManager.AddAction(new MapEditorActionChangeTileSize(
                mLevel, data2, w, h));
            mActionManager.EndCurrentOperation();

            //update tileDrawLayer
            mDrawLayer.TileSet.CopyFrom(mLevel.Grid.Layer(mCurrentLayer).TileSet);
        }

        /// <summary>
        /// Data is the layer index and DataObject the new size as a Size; the resize is recorded as
        /// one undoable operation.
        /// </summary>
        void HandleLayerSizeEditMessage(int data2, object dataObject)
        {
            int w = ((System.Drawing.Size)dataObject).Width;
            int h = ((System.Drawing.Size)dataObject).Height;

            mActionManager.StartNewOperation("Modify layer size");
            mActionManager.AddAction(new MapEditorActionResizeLayer(
                mLevel, data2, w, h));
            mActionManager.EndCurrentOperation();
        }

        void HandleTileSetWindowMessage(int data2, object dataObject)
        {
            switch ((MapEditor.MapTileSetWindowMessages)data2)
            {
                case MapTileSetWindowMessages.GrabTiles:
                    {
                        if (dataObject != null)
                        {
                            // The rectangle counts tile set cells; each brush cell takes tile data
                            // (copyRect.Y + y) * Width + (copyRect.X + x). In an 8-wide tile set,
                            // rectangle (2,1,2,2) fills the brush with tiles 10, 11, 18 and 19.
                            System.Drawing.Rectangle copyRect = (System.Drawing.Rectangle)dataObject;

                            // An X of -1 means the palette has no selection, and the brush is left
                            // as it is.
                            if (copyRect.X > -1)
                            {
                                //handy for drawing tiles copied from the palette
                                mDrawLayer.SetSize(copyRect.Width, copyRect.Height);

                                for (int x = 0; x < copyRect.Width; x++)
                                {
                                    for (int y = 0; y < copyRect.Height; y++)
                                    {
                                        mDrawLayer.GetTile(x, y).Set(
                                            mLevel.Grid.Layer(mCurrentLayer).TileSet.GetTileData(
                                            (copyRect.Y + y) * mLevel.Grid.Layer(mCurrentLayer).TileSet.Width +
                                            (copyRect.X + x)));
                                    }
                                }
                            }
                        }
                        break;
                    }

                case MapTileSetWindowMessages.CollisionDrawingStart:
                    {
                        // The tile palette brackets its Set and Unset messages with this start and
                        // end, so one collision stroke undoes as a single step.
                        mActionManager.StartNewOperation("Editing tileset collision");
                        break;
                    }


                case MapTileSetWindowMessages.CollisionDrawingEnd:
                    {
                        mActionManager.EndCurrentOperation();
                        break;
                    }

                case MapTileSetWindowMessages.SetCollision:
                    {
                        bool set = true;
                        TileViewerSetCollision(dataObject, set);

                        break;
                    }

                case MapTileSetWindowMessages.UnsetCollision:
                    {
                        bool set = false;
                        TileViewerSetCollision(dataObject, set);
                        break;
                    }
            }
        }

        /// <summary>
        /// Flips one solid edge of a tile set tile. Which edge is picked from the pointer position
        /// inside the tile, and the change is copied onto matching tiles in the current layer and
        /// the brush so they show it at once.
        /// </summary>
        void TileViewerSetCollision(object dataObject, bool set)
        {
            GridLayer layer = mLevel.Grid.Layer(mCurrentLayer);

            TileSet tileSet = layer.TileSet;

            System.Drawing.Rectangle subTile = (System.Drawing.Rectangle)dataObject;

            Vector2i loc = (Vector2i)subTile.Location;
            // Location is the tile's cell in the tile set, and Size is read as the pointer's
            // offset inside that tile.
            Vector2i s = new Vector2i((Vector2i)subTile.Size);

            int tileIndex = (loc.Y * tileSet.Width) + loc.X;

            LevelTile t = tileSet.GetTileData(tileIndex);

            LevelTile.SolidEdges edge = LevelTile.SolidEdges.None;

            //see which edge we are closest to
            if (s.X > s.Y)
            {
                if (s.Y < tileSet.TileWidth - s.X)
                {
                    edge = LevelTile.SolidEdges.Top;
                }
                else
                {
                    edge = LevelTile.SolidEdges.Right;
                }
            }
            else
            {
                if (s.Y < tileSet.TileWidth - s.X)
                {
                    edge = LevelTile.SolidEdges.Left;
                }
                else
                {
                    edge = LevelTile.SolidEdges.Bottom;
                }
            }

            // An action is added only when the edge bit actually changes, so sweeping over a tile
            // already in the wanted state adds nothing.
            if ((set && ((t.mSolid & edge) == 0)) ||
                (!set && ((t.mSolid & edge) != 0)))
            {
                LevelTile u = new LevelTile();
                u.Set(t);

                if (set)
                {
                    // Setting ORs the edge into the existing mask; clearing ANDs with its
                    // complement, leaving the other edges as they were.
                    u.mSolid = t.mSolid | edge;
                }
                else
                {
                    u.mSolid = t.mSolid & ~edge;
                }

                mActionManager.AddAction(new MapEditorActionModifyTilesetData(
                    tileSet, loc.X, loc.Y, u, mLevel));

                //quick fix... we need to update our local rendering
                ToggleCollisionUpdateLayerTiles(layer, t.mIndex, t.mSolid);
                ToggleCollisionUpdateLayerTiles(mDrawLayer, t.mIndex, t.mSolid);
            }
        }

        /// <summary>
        /// Writes the given solid mask onto every cell of the layer whose tile index matches.
        /// </summary>
        void ToggleCollisionUpdateLayerTiles(GridLayer layer, int index,
            LevelTile.SolidEdges solid)
        {
            for (int x = 0; x < layer.Width; x++)
            {
                for (int y = 0; y < layer.Height; y++)
                {
                    if (layer.GetTile(x, y).mIndex == index)
                    {
                        layer.GetTile(x, y).mSolid = solid;
                    }
                }
            }
        }

        /// <summary>
        /// Routes map contact by mode. Tiles mode dispatches on the contact kind and then runs
        /// MapUpdate. Collision and Sprites modes work out the pointer's world position in the
        /// current pane, then paint collision or edit entities, always passing the position as
        /// valid.
        /// </summary>
        private void HandleMapContactMessage(int data2, object dataObject)
        {
            switch (mMapMode)
            {
                case MapModeType.Tiles:
                    {
                        switch ((MapContactMessages)data2)
                        {
                            case MapContactMessages.Held:
                                {
                                    MapDragged();
                                    break;
                                }

                            case MapContactMessages.Over:
                                {
                                    MapOver();
                                    break;
                                }


                            case MapContactMessages.Pressed:
                                {
                                    MapClicked();
                                    break;
                                }

                            case MapContactMessages.Released:
                                {
                                    MapReleased();
                                    break;
                                }

                        }
                        // Runs after every tile-mode contact message, whatever its kind.
                        MapUpdate();

                        break;
                    }

                case MapModeType.Collision:
                case MapModeType.Sprites:
                    {
                        #region Sprites

                        // Same conversion as MapClicked: (pointer - pane origin) / zoom + the
                        // pane's world left.
                        Rectangle currentPane = mLayerTabWindow.CurrentTab.ViewPane;

                        //world coords of centre of pane
                        Vector2i centre = mCamera.GetWorldOrigin(currentPane.Size);

                        //screen rect in world units of our pane
                        Rectangle localWorldRect =
                            mCamera.GetScreenWindowInWorldCoords(currentPane.Size);

                        int localMouseX =
                            (int)((mMouse.X - currentPane.X) / mCamera.Zoom) + localWorldRect.X;

                        int localMouseY =
                            (int)((mMouse.Y - currentPane.Y) / mCamera.Zoom) + localWorldRect.Y;

                        if (mMapMode == MapModeType.Collision)
                        {
                            PaintCollision(localMouseX, localMouseY);
                            break;
                        }

                        EditSprites(localMouseX, localMouseY, true);

                        #endregion

                        break;
                    }

            }
        }

        /// <summary>
        /// Saves the level file, then every layer's tile set. The first failure stops the remaining
        /// saves and is shown in an error window.
        /// </summary>
        void SaveMap(string dataString)
        {
            try
            {
                mLevel.Save(dataString);

                for (int i = 0; i < mLevel.Grid.NumLayers; i++)
                {
                    mLevel.Grid.Layer(i).TileSet.Save();
                }
            }
            catch (Exception e)
            {
                ErrorWindow(e);
            }
        }

        void OnNewLayer()
        {
            ResetTabPane();
        }

        void OnDeleteLayer()
        {
            ResetTabPane();
        }

        void OnMapLoad()
        {
            ResetTabPane();
        }
		#endregion

		#region miscellanious
		/// <summary>
		/// Rebuilds all layer tabs from the grid. Tab width is (window width - 2 * border) /
		/// (layers + 1), held between 16 and 100. At 800 wide with border 3 and 3 layers that is
		/// 794/4 = 198, so 100; with 60 layers it is 13, so 16.
		/// </summary>
		private void ResetTabPane()
		{
            int index = mLayerTabWindow.CurrentTabIndex;

            int layers = mLevel.Grid.NumLayers;

            int w = (mLayerTabWindow.Width - (2 * mUI.BaseWindowImage.Border)) / (layers + 1);

            if (w < 16) w = 16;
            if (w > 100) w = 100;


            // The panes start below two lines of text plus 6 pixels and are 32 pixels shorter than
            // the window.
            Rectangle client = new Rectangle(2,
                mUI.Font.LineHeight * 2 + 6,
                mLayerTabWindow.Width - 4, mLayerTabWindow.Height - (32));


            mLayerTabWindow.Clear();

            //make these from our layers
            if (layers > 0)
            {
                // Layers are added top-most first, so tab k (after "All" is inserted at 0) shows
                // layer NumLayers - k, the mapping UpdateCurrentLayerIndex relies on.
                int i = layers - 1;
                while (i >= 0)
                {
                    MapEditorTabPane cp = new MapEditorTabPane(mUI, mLayerTabWindow,
                        client, mLevel, mCamera, i, this);

                    cp.Name = string.Format("LayerTabPane{0}", i);
                    cp.TabWidth = w;
                    cp.Title = string.Format("Layer {0}", i);
                    cp.Tooltip = string.Format("Show layer {0}", i);

                    mLayerTabWindow.AddTab(cp);
                    i--;
                }

                //always add the all one
                MapEditorTabPane b = new MapEditorTabPane(mUI, mLayerTabWindow,
                        client, mLevel, mCamera, -1, this);

                b.Name = "LayerTabPaneAll";
                b.TabWidth = w;
                b.Title = "All";
                b.Tooltip = "Show all layers";

                mLayerTabWindow.InsertTab(b, 0, true);
            }
        }

        /// <summary>
        /// Builds a 400x150 window centred on the screen, with the message in a text widget below
        /// the title bar filling the rest. On an 800x600 screen it sits at (200,225).
        /// </summary>
        private void MessageWindow(string title, string message)
        {
            int width = 400;

            Window errorWin = new Window(mUI, null, new System.Drawing.Rectangle(
                SdlDotNet.Graphics.Video.Screen.Width / 2 - width / 2,
                SdlDotNet.Graphics.Video.Screen.Height / 2 - 75, width, 150));

            errorWin.AlwaysOnTop = true;
            errorWin.Moveable = true;
            // Every message window shares the name "ErrorWindow", whichever title it shows.
            errorWin.Name = "ErrorWindow";
            errorWin.Resizeable = true;
            errorWin.Title = title;
            errorWin.HasCloseButton = true;

            TextWidget tw = new TextWidget(mUI, errorWin, new System.Drawing.Rectangle(
                mUI.BaseWindowImage.Border, mUI.BaseWindowImage.Border + mUI.Font.LineHeight + 4,
                errorWin.Width - mUI.BaseWindowImage.Border * 2,
                errorWin.Height - (mUI.BaseWindowImage.Border + mUI.Font.LineHeight + 4)));

            tw.Name = "Text";

            tw.AnchorH = AnchorH.Fill;
            tw.AnchorV = AnchorV.Fill;

            tw.AddString(message);

            errorWin.Pane.AddWidget(tw);

            mUI.AddWindowDeferred(errorWin);
        }

        /// <summary>
        /// Joins the message of the exception and of each inner exception, one per line, and shows
        /// them together under an error title.
        /// </summary>
        private void ErrorWindow(System.Exception e)
        {
            string messageString = e.Message;

            System.Exception inner = e.InnerException;

            while (inner != null)
            {
                messageString += "\n";
                messageString += inner.Message;

                inner = inner.InnerException;
            }

            MessageWindow("Editor error:", messageString);
        }
        #endregion
        #endregion
    }
}
