using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Jalromex.Editors;
using Jalromex.Entities;
using Jalromex.Maths;
using Jalromex.UI;
using Jalromex.World;
using SdlDotNet.Graphics;
using Xunit;

namespace Tests.Engine
{
	// The map editor's layers need a GL context, so these tests open a window (under Xvfb).
	[Collection("GL world")]
	public class MapEditorTests
	{
		[Fact]
		public void TileEntityMoveAndLayerDeletionAreUndoneAndRedone()
		{
			WorldTests.OpenWindow(64, 64);
			Level level = new Level(new WorldTests.Factory(new DynamicCollision()));
			level.Grid.AddNewLayer();
			level.Grid.AddNewLayer();
			level.Grid.AddNewLayer();
			// Three AddNewLayer calls give three layers (deleting one leaves two), so index 1 sits
			// between the others.
			GridLayer middle = level.Grid.Layer(1);
			GridLayer top = level.Grid.Layer(2);
			ActionManager actions = new ActionManager();

			// one stroke over the same tile twice, with a brush tile the painter goes on changing
			LevelTile brush = new LevelTile();
			brush.mIndex = 3;
			actions.StartNewOperation("Drawing tiles");
			actions.AddAction(new MapEditorActionModifyTile(level, 2, 1, 1, brush));
			// The layer still shows 3 after the brush changes, so the tile put down does not
			// follow later changes to the brush.
			brush.mIndex = 1;
			brush.mSolid = LevelTile.SolidEdges.All;
			Assert.Equal(3, middle.GetTile(2, 1).mIndex);
			actions.AddAction(new MapEditorActionModifyTile(level, 2, 1, 1, brush));
			actions.EndCurrentOperation();
			// Undo takes back the whole operation, to before its first action (index 0, no solid
			// edges). Redo then gives the last action's tile.
			actions.Undo();
			Assert.Equal(0, middle.GetTile(2, 1).mIndex);
			Assert.Equal(LevelTile.SolidEdges.None, middle.GetTile(2, 1).mSolid);
			actions.Redo();
			Assert.Equal(1, middle.GetTile(2, 1).mIndex);
			Assert.Equal(LevelTile.SolidEdges.All, middle.GetTile(2, 1).mSolid);

			Entity entity = level.CreateEntity(1, 10, 20, true, middle);
			// AddAction carries out the move at once, and the entity starts at 10,20.
			actions.AddAction(new MapEditorActionMoveEntity(entity, 50, 60, level));
			Assert.Equal(50, entity.X);
			actions.Undo();
			Assert.Equal(new Vector2i(10, 20), new Vector2i(entity.X, entity.Y));
			actions.Redo();
			Assert.Equal(new Vector2i(50, 60), new Vector2i(entity.X, entity.Y));

			// the middle layer goes, and comes back between the others
			actions.AddAction(new MapEditorActionDeleteLayer(level, middle, 1));
			Assert.Equal(2, level.Grid.NumLayers);
			Assert.Same(top, level.Grid.Layer(1));
			actions.Undo();
			Assert.Equal(3, level.Grid.NumLayers);
			Assert.Same(middle, level.Grid.Layer(1));
			Assert.Same(top, level.Grid.Layer(2));
			actions.Redo();
			Assert.Same(top, level.Grid.Layer(1));
		}

		// Drives the editor as a user does: its toolbox buttons and file dialogs, and mouse and keys sent to its window through X.
		[Fact]
		public void EditorPaintsATileUndoesAndRedoesItSavesAndLoadsTheMapAndResizesALayer()
		{
			WorldTests.OpenWindow(800, 600);
			// the editor reads its font, skins and tilesets from Resources/ in the working folder: the engine's, beside the tests
			try
			{
				MapEditor editor = NewMapEditor();
				X11 x = new X11();

				// the tileset (32x32 tiles), loaded into the layer through the toolbox and the file dialog
				UseFileDialog(editor, "loadtileset", "tiles.tileset");
				// Tiles are 32 wide, which is the divisor in the grid sums below.
				Assert.Equal(32, editor.Level.Grid.Layer(0).TileSet.TileWidth);

				// tile 2 picked with the right button in the tile palette (at 520,320; the tiles from 512,324)
				x.Move(580, 337);
				Frame(editor);
				// There is a frame after each event, so the press and the release reach the editor
				// on separate updates.
				x.Button(3, true);
				Frame(editor);
				x.Button(3, false);
				Frame(editor);

				// and painted with the left one on the map, where the view's middle shows the camera's target (400,300)
				x.Move(200, 450);
				Frame(editor);
				x.Button(1, true);
				Frame(editor);
				// The button is held for two frames, as a drag at one point.
				Frame(editor);
				x.Button(1, false);
				Frame(editor);
				GridLayer layer = editor.Level.Grid.Layer(0);
				Rectangle view = ((TabWindow)Window(editor, "MapViewer")).CurrentTab.ViewPane;
				// The pointer, less the view's middle, plus the camera target gives a map pixel,
				// and dividing by 32 gives the tile. For example, a view at 0,0 of 800x600 gives
				// (200-400+400)/32 = 6 and (450-300+300)/32 = 14.
				int gridX = (200 - view.X - view.Width / 2 + 400) / 32;
				int gridY = (450 - view.Y - view.Height / 2 + 300) / 32;
				Assert.Equal(2, layer.GetTile(gridX, gridY).mIndex);
				// Exactly one tile is painted in the whole layer, though the button was down for
				// two frames.
				Assert.Equal(1, Enumerable.Range(0, layer.Width * layer.Height).Count(i => layer.GetTile(i % layer.Width, i / layer.Width).mIndex != 0));

				Type(editor, x, 'u');
				Assert.Equal(0, layer.GetTile(gridX, gridY).mIndex);
				Type(editor, x, 'i');
				Assert.Equal(2, layer.GetTile(gridX, gridY).mIndex);

				// saved, painted over, and loaded back
				UseFileDialog(editor, "savemap", "map.xml");
				// The paint is undone after the save, so only the loaded file can bring tile 2
				// back.
				Type(editor, x, 'u');
				Assert.Equal(0, layer.GetTile(gridX, gridY).mIndex);
				UseFileDialog(editor, "loadmap", "map.xml");
				Frame(editor);
				// The dialog's name is saved and loaded under Resources/levels in the working
				// folder.
				Assert.Equal("Resources/levels/map.xml", editor.LevelFilename);
				Assert.Equal(2, editor.Level.Grid.Layer(0).GetTile(gridX, gridY).mIndex);
				Assert.True(editor.Level.Grid.Layer(0).TileSet.Initialised);

				// the layer made 8 tiles wide through its dialog
				ButtonNamed(Window(editor, "Toolbox").Pane, "layersize").Press();
				Frame(editor);
				// Single fails unless exactly one such dialog is open.
				LayerPropertiesDialog sizeDialog = editor.mUI.RootWidget.Children.OfType<LayerPropertiesDialog>().Single();
				// Only the first entry, the width, is set; the height stays 32.
				sizeDialog.Pane.Children.OfType<TextEntryWidget>().First().Text = "8";
				sizeDialog.Pane.Children.OfType<Button>().First(b => b.Text == "OK").Press();
				Assert.Equal(8, editor.Level.Grid.Layer(0).Width);
				Assert.Equal(32, editor.Level.Grid.Layer(0).Height);
				Frame(editor);
				// A frame at the new width must raise no error window.
				Assert.False(editor.mUI.ContainsWindow("ErrorWindow"));
			}
			finally
			{
				// The saved map is deleted even when an assertion fails.
				File.Delete("Resources/levels/map.xml");
			}
		}

		// A key pressed for a frame and let go
		private static void Type(MapEditor editor, X11 x, char key)
		{
			x.Key(key, true);
			Frame(editor);
			x.Key(key, false);
			Frame(editor);
		}

		// Clicks a toolbox button, names the file in the dialog it opens and clicks OK
		private static void UseFileDialog(MapEditor editor, string button, string filename)
		{
			ButtonNamed(Window(editor, "Toolbox").Pane, button).Press();
			FileDialog dialog = (FileDialog)Window(editor, "FileDialog");
			dialog.SetFilename(filename);
			dialog.Pane.Children.OfType<Button>().First(b => b.Text == "OK").Press();
		}

		private static Window Window(MapEditor editor, string name)
		{
			// First throws when no open window has the name, which fails the test there.
			return (Window)editor.mUI.RootWidget.Children.First(w => w.Name == name);
		}

		private static Button ButtonNamed(Widget parent, string name)
		{
			return parent.Children.OfType<Button>().First(b => b.Name == name);
		}

		// One frame: SDL takes the window's events, the editor updates
		private static void Frame(MapEditor editor)
		{
			// Pumping before Update brings the events sent through X into SDL's state for this
			// frame.
			X11.SDL_PumpEvents();
			// Every frame advances by a fixed step of 1/60 s.
			editor.Update(1 / 60.0f);
		}

		// Sends pointer and key events to SDL's window as the X server would
		internal class X11
		{
			[DllImport("libSDL-1.2.so.0")]
			static extern int SDL_GetWMInfo(byte[] info);

			[DllImport("libSDL-1.2.so.0")]
			public static extern void SDL_PumpEvents();

			[DllImport("libX11.so.6")]
			static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr eventMask, byte[] xevent);

			[DllImport("libX11.so.6")]
			static extern int XSync(IntPtr display, bool discard);

			[DllImport("libX11.so.6")]
			static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);

			[DllImport("libX11.so.6")]
			static extern int XResizeWindow(IntPtr display, IntPtr window, uint width, uint height);

			const int KeyPress = 2, KeyRelease = 3, ButtonPress = 4, ButtonRelease = 5, MotionNotify = 6;

			IntPtr mDisplay;
			IntPtr mWindow;		// takes the pointer's events
			IntPtr mWmWindow;	// takes the keys

			public X11()
			{
				// SDL_SysWMinfo: version (1.2.15), subsystem, then x11 display, window, lock, unlock, fswindow, wmwindow
				byte[] info = new byte[64];
				info[0] = 1;
				info[1] = 2;
				info[2] = 15;
				// SDL_GetWMInfo returns 1 when it has filled the structure, and it needs the
				// version bytes set first.
				Assert.Equal(1, SDL_GetWMInfo(info));
				// On LP64 the 3 version bytes and the 4-byte subsystem fill bytes 0 to 7. The
				// 8-byte fields then follow: display at 8, window 16, lock 24, unlock 32, fswindow
				// 40 and wmwindow 48.
				mDisplay = new IntPtr(BitConverter.ToInt64(info, 8));
				mWindow = new IntPtr(BitConverter.ToInt64(info, 16));
				mWmWindow = new IntPtr(BitConverter.ToInt64(info, 48));
			}

			public void Move(int x, int y)
			{
				// 1 << 6 is X's PointerMotionMask.
				Send(mWindow, MotionNotify, 1 << 6, x, y, 0);
			}

			public void Button(int button, bool down)
			{
				// 1 << 2 and 1 << 3 are ButtonPressMask and ButtonReleaseMask. The detail is X's
				// button number: 1 is left and 3 is right.
				Send(mWindow, down ? ButtonPress : ButtonRelease, down ? 1 << 2 : 1 << 3, 0, 0, (uint)button);
			}

			public void Key(char key, bool down)
			{
				// For letters the X keysym is the character's code, so the char converts directly.
				// Keys go to the WM window, not the pointer's.
				uint code = XKeysymToKeycode(mDisplay, new IntPtr(key));
				Send(mWmWindow, down ? KeyPress : KeyRelease, down ? 1 << 0 : 1 << 1, 0, 0, code);
			}

			// The window resized as a window manager does it: the server then tells SDL (a ConfigureNotify)
			public void Resize(int width, int height)
			{
				XResizeWindow(mDisplay, mWmWindow, (uint)width, (uint)height);
				// XSync has the server carry out the resize before the next pump.
				XSync(mDisplay, false);
			}

			// An XButtonEvent, XKeyEvent or XMotionEvent (LP64 layout): type, ..., window at 32, x and y at 64, button or keycode at 84
			void Send(IntPtr window, int type, long mask, int x, int y, uint detail)
			{
				// 192 bytes is the size of an XEvent on LP64.
				byte[] xevent = new byte[192];
				BitConverter.GetBytes(type).CopyTo(xevent, 0);
				// send_event at 16 and same_screen at 88 are both set true.
				BitConverter.GetBytes(1).CopyTo(xevent, 16);
				BitConverter.GetBytes(mDisplay.ToInt64()).CopyTo(xevent, 24);
				BitConverter.GetBytes(window.ToInt64()).CopyTo(xevent, 32);
				BitConverter.GetBytes(x).CopyTo(xevent, 64);
				BitConverter.GetBytes(y).CopyTo(xevent, 68);
				BitConverter.GetBytes(detail).CopyTo(xevent, 84);
				BitConverter.GetBytes(1).CopyTo(xevent, 88);
				// With propagate false the event goes only to the given window. XSync has the
				// server queue it before SDL pumps.
				XSendEvent(mDisplay, window, false, new IntPtr(mask), xevent);
				XSync(mDisplay, false);
			}
		}

		// Collision through the toolbox as a user gives it: a left drag on the map in Collision mode, and a left click
		// near a tile's top edge in the palette in its collision mode; each is undone by U.
		[Fact]
		public void EditorPaintsCollisionOnTheMapAndOnATileEdgeAndUndoesEach()
		{
			WorldTests.OpenWindow(800, 600);
			MapEditor editor = NewMapEditor();
			X11 x = new X11();
			// the default tileset (one tile), as a layer saved without one loads it
			GridLayer layer = editor.Level.Grid.Layer(0);
			layer.LoadTileset("");

			ButtonNamed(Window(editor, "Toolbox").Pane, "paintcollision").Press();
			Click(editor, x, 200, 450);
			Rectangle view = ((TabWindow)Window(editor, "MapViewer")).CurrentTab.ViewPane;
			// This is the same pixel-to-tile sum as in the painting test.
			int gridX = (200 - view.X - view.Width / 2 + 400) / 32;
			int gridY = (450 - view.Y - view.Height / 2 + 300) / 32;
			Assert.Equal(LevelTile.SolidEdges.All, layer.GetTile(gridX, gridY).mSolid);
			Type(editor, x, 'u');
			Assert.Equal(LevelTile.SolidEdges.None, layer.GetTile(gridX, gridY).mSolid);

			// the palette (at 520,320) shows the tile from 512,324
			ButtonNamed(Window(editor, "Toolbox").Pane, "edittileset").Press();
			// The click is 16 px across the 32-wide tile and 13 down. Its nearest edge is the top,
			// 13 away, against 16 from either side and 19 from the bottom.
			Click(editor, x, 528, 337);
			Assert.Equal(LevelTile.SolidEdges.Top, layer.TileSet.GetTileData(0).mSolid);
			Type(editor, x, 'u');
			Assert.Equal(LevelTile.SolidEdges.None, layer.TileSet.GetTileData(0).mSolid);
		}

		// A new layer undone: the tab of layer 0, clicked, paints into it (before the tabs were rebuilt, it painted into no layer)
		[Fact]
		public void EditorPaintsInTheTabOfALayerAfterANewLayerIsUndone()
		{
			WorldTests.OpenWindow(800, 600);
			MapEditor editor = NewMapEditor();
			ButtonNamed(Window(editor, "Toolbox").Pane, "newlayer").Press();
			Frame(editor);
			X11 x = new X11();
			Type(editor, x, 'u');
			Assert.Equal(1, editor.Level.Grid.NumLayers);

			TabPane tab = Window(editor, "MapViewer").Children.OfType<TabPane>().Single(t => t.Title == "Layer 0");
			// The click lands 4 px inside the tab's own rectangle, in window coordinates.
			Click(editor, x, tab.WorldPosition.X + tab.TabRectLocal.X + 4, tab.WorldPosition.Y + tab.TabRectLocal.Y + 4);
			Assert.Same(tab, ((TabWindow)Window(editor, "MapViewer")).CurrentTab);
			Click(editor, x, 200, 450);
			Assert.False(editor.mUI.ContainsWindow("ErrorWindow"));
		}

		// A new map's layer has no tileset: saved, it names none, and loaded back it has the default one
		[Fact]
		public void EditorLoadsBackAMapWithALayerWithoutATileset()
		{
			WorldTests.OpenWindow(800, 600);
			MapEditor editor = NewMapEditor();
			try
			{
				UseFileDialog(editor, "savemap", "emptylayer.xml");
				// An empty tileset attribute names no tileset.
				Assert.Contains("tileset=\"\"", File.ReadAllText("Resources/levels/emptylayer.xml"));
				UseFileDialog(editor, "loadmap", "emptylayer.xml");
				Frame(editor);
				Assert.False(editor.mUI.ContainsWindow("ErrorWindow"));
				Assert.True(editor.Level.Grid.Layer(0).TileSet.Initialised);
			}
			finally
			{
				File.Delete("Resources/levels/emptylayer.xml");
			}
		}

		// The editor on a new map of one layer
		private static MapEditor NewMapEditor()
		{
			MapEditor editor = new MapEditor(new WorldTests.Factory(new DynamicCollision()));
			editor.LevelFilename = null;
			Frame(editor);
			return editor;
		}

		// A left click at a point, held for two frames
		private static void Click(MapEditor editor, X11 x, int pointX, int pointY)
		{
			x.Move(pointX, pointY);
			// The pointer moves before the press, so the press lands at the point.
			x.Button(1, true);
			Frame(editor);
			Frame(editor);
			x.Button(1, false);
			Frame(editor);
		}
	}
}
