/*
 * Exercises the grid world engine: Dynamics stepped against solid tile edges and against each
 * other, a Level saved to a file and loaded back, and editor actions done and undone through an
 * ActionManager, down to a tileset saved and reloaded. Tests that add layers call OpenWindow
 * first. Every Level is built on the nested Factory, which turns each created entity into a 16x16
 * Dynamic and hands it to the DynamicCollision it was given. The collision test keeps that
 * instance so it can run entity collision on it directly.
 */
using System;
using System.IO;
using Jalromex.Editors;
using Jalromex.Entities;
using Jalromex.Maths;
using Jalromex.World;
using SdlDotNet.Graphics;
using Xunit;

namespace Tests.Engine
{
	// A GridLayer asks GL for its extensions when it is made, so the tests that build layers open a GL window
	// (they need a display: Xvfb): they run on their own, after the tests that run side by side.
	[CollectionDefinition("GL world", DisableParallelization = true)]
	public class GLWorldCollection
	{
	}

	[Collection("GL world")]
	public class WorldTests
	{
		// Makes 16x16 Dynamics (position at the bottom centre of the box) and registers them for entity collision;
		// MapEditorTests uses it too
		internal class Factory : EntityFactory
		{
			public Factory(DynamicCollision dc)
				: base(dc)
			{
			}

			/// <summary>
			/// type and id pass straight to the Dynamic, while width and height are fixed at 16, so
			/// every entity these tests create has the same box whatever its type.
			/// </summary>
			public override Entity CreateEntitySetId(int type, int id, int x, int y, bool active, GridLayer layer)
			{
				EI_Dynamic init = new EI_Dynamic();
				init.mWidth = 16;
				init.mHeight = 16;
				Dynamic dynamic = new Dynamic(type, id, init);
				dynamic.Position = new Vector2f(x, y);
				dynamic.Active = active;
				dynamic.Layer = layer;
				mDynamicCollision.AddDynamic(dynamic);
				return dynamic;
			}

			/// <summary>
			/// Offers only type 1, the type every test here creates.
			/// </summary>
			public override int[] GetEntitySet()
			{
				return new int[] { 1 };
			}
		}

		[Fact]
		public void DynamicIsStoppedAtTheSolidEdgesOfTilesAndPassesTheOpenOnes()
		{
			OpenWindow(64, 64);
			Level level = new Level(new Factory(new DynamicCollision()));
			level.Grid.AddNewLayer();
			GridLayer layer = level.Grid.Layer(0);
			// tiles of the default 32 pixels: column 5 (x 160..191) is a wall; column 10 (x 320..351) can be crossed
			// to the right, but is solid on its right edge
			for (int y = 0; y < layer.Height; y++)
			{
				// Set for every row, so the wall and the one-way column span the layer's full
				// height.
				layer.GetTile(5, y).mSolid = LevelTile.SolidEdges.All;
				layer.GetTile(10, y).mSolid = LevelTile.SolidEdges.Right;
			}
			Dynamic walker = (Dynamic)level.CreateEntity(1, 100, 100, true, layer);
			// oneWay starts at x 300, left of column 10 at 320, so moving right it must cross a
			// tile whose only solid edge is the far one.
			Dynamic oneWay = (Dynamic)level.CreateEntity(1, 300, 100, true, layer);
			layer.AddEntity(walker);
			layer.AddEntity(oneWay);

			walker.Velocity = new Vector2f(3, 0);
			oneWay.Velocity = new Vector2f(3, 0);
			// The walker must end flush against column 5, its right edge on x 160 (5 × 32), while
			// oneWay must end wholly beyond column 10's right edge at 352 (10 × 32 + 32).
			Step(layer, 30);
			Assert.Equal(160, walker.Box().Right);
			Assert.Equal(Dynamic.CollisionType.Map, walker.collisionR);
			Assert.True(oneWay.Box().Left > 352);

			// Turned back, oneWay meets that same right edge from outside and stops with its left
			// edge on 352; its left side now reports Map and its right side None.
			oneWay.Velocity = new Vector2f(-3, 0);
			Step(layer, 30);
			Assert.Equal(352, oneWay.Box().Left);
			Assert.Equal(Dynamic.CollisionType.Map, oneWay.collisionL);
			Assert.Equal(Dynamic.CollisionType.None, oneWay.collisionR);
		}

		[Fact]
		public void DynamicsStopAtEachOtherOnlyWhenTheirCollisionFlagsMatch()
		{
			OpenWindow(64, 64);
			// Kept in a variable, unlike in the other tests, because the end of this test runs
			// entity collision on it directly.
			DynamicCollision dc = new DynamicCollision();
			Level level = new Level(new Factory(dc));
			level.Grid.AddNewLayer();
			GridLayer layer = level.Grid.Layer(0);
			Dynamic mover = (Dynamic)level.CreateEntity(1, 100, 100, true, layer);
			Dynamic block = (Dynamic)level.CreateEntity(1, 140, 100, true, layer);
			Dynamic ghost = (Dynamic)level.CreateEntity(1, 100, 200, true, layer);
			Dynamic other = (Dynamic)level.CreateEntity(1, 140, 200, true, layer);
			layer.AddEntity(mover);
			layer.AddEntity(block);
			layer.AddEntity(ghost);
			layer.AddEntity(other);
			// Only mover's CollidesWith and block's CollisionFlags are set, and that pairing alone
			// stops mover; ghost looks for Type1, but other carries only Type2.
			mover.CollidesWith = CollisionFlags.Type1;
			block.CollisionFlags = CollisionFlags.Type1;
			ghost.CollidesWith = CollisionFlags.Type1;
			other.CollisionFlags = CollisionFlags.Type2;

			mover.Velocity = new Vector2f(2, 0);
			ghost.Velocity = new Vector2f(3, 0);
			// Both pairs start 40 pixels apart (100 and 140) with 16-pixel boxes; the assertions
			// need 20 frames to close mover's gap and to carry ghost past other.
			Step(layer, 20);

			// the mover stops touching the block, and knows it
			Assert.Equal(block.Box().Left, mover.Box().Right);
			Assert.Equal(Dynamic.CollisionType.Object, mover.collisionR);
			Assert.Contains(block, mover.CollidedWith);
			Assert.Contains(block, mover.Touching);
			// the ghost's flags do not meet the other's: it goes through
			Assert.True(ghost.Box().Left > other.Box().Left);
			Assert.Empty(ghost.CollidedWith);

			// touching is not intersecting; overlapping is, when each collides with the other's flags
			dc.UpdateDynamicCollision(1 / 60.0f);
			Assert.False(mover.Intersecting);
			// Each now collides with the other's flags, and block moves 4 pixels left into mover,
			// so the boxes overlap by 4 pixels and the next pass marks both.
			block.CollidesWith = CollisionFlags.Type1;
			mover.CollisionFlags = CollisionFlags.Type1;
			block.Position = new Vector2f(block.Position.X - 4, block.Position.Y);
			dc.UpdateDynamicCollision(1 / 60.0f);
			Assert.True(mover.Intersecting);
			Assert.True(block.Intersecting);
		}

		[Fact]
		public void LevelIsSavedAndLoadedBackWithItsLayersTilesAndEntities()
		{
			OpenWindow(64, 64);
			Level level = new Level(new Factory(new DynamicCollision()));
			level.Grid.AddNewLayer();
			level.Grid.AddNewLayer();
			GridLayer ground = level.Grid.Layer(0);
			// 5 x 4 tiles, unlike the 32 x 32 a new layer has in the action test, so the loaded
			// size shows that the size was saved.
			ground.SetSize(5, 4);
			ground.LoadTileset("Data/tiles.tileset");
			LevelTile tile = ground.GetTile(2, 3);
			// The solid edges, flip and rotation written after Set make every checked field differ
			// from a blank tile; tile (1, 3) stays blank and must come back with index 0.
			tile.Set(ground.TileSet.GetTileData(3));
			tile.mSolid = LevelTile.SolidEdges.Top | LevelTile.SolidEdges.Left;
			tile.mFlipX = true;
			tile.mRotation = 1;
			GridLayer top = level.Grid.Layer(1);
			top.SetSize(3, 2);
			top.LoadTileset("Data/tiles.tileset");
			// Made inactive and given id 7, so both the Active flag and the id can be checked in
			// what was saved.
			top.AddEntity(level.CreateEntitySetId(1, 7, 40, 50, false, top));

			// GetTempFileName creates the file, so finally deletes it whether or not the
			// assertions pass.
			string file = Path.GetTempFileName();
			try
			{
				level.Save(file);
				Level loaded = new Level(new Factory(new DynamicCollision()));
				loaded.Load(file);
				loaded.LoadResources();

				Assert.Equal(2, loaded.Grid.NumLayers);
				GridLayer ground2 = loaded.Grid.Layer(0);
				Assert.Equal(5, ground2.Width);
				Assert.Equal(4, ground2.Height);
				LevelTile tile2 = ground2.GetTile(2, 3);
				Assert.Equal(3, tile2.mIndex);
				Assert.Equal(LevelTile.SolidEdges.Top | LevelTile.SolidEdges.Left, tile2.mSolid);
				Assert.True(tile2.mFlipX);
				Assert.False(tile2.mFlipY);
				Assert.Equal(1, tile2.mRotation);
				Assert.Equal(0, ground2.GetTile(1, 3).mIndex);
				Assert.True(ground2.TileSet.Initialised);
				Assert.Equal(16, ground2.TileSet.TileWidth);
				Assert.Equal("Data/tiles.tileset", ground2.TileSet.GetFilenameFromTexturename(true));

				GridLayer top2 = loaded.Grid.Layer(1);
				Assert.Equal(3, top2.Width);
				Entity entity = Assert.Single(top2.Entities);
				Assert.IsType<Dynamic>(entity);
				Assert.Equal(40, entity.X);
				Assert.Equal(50, entity.Y);
				Assert.False(entity.Active);
				// The id is not read back through the entity; it is only looked for as an
				// attribute in the saved text.
				Assert.Contains("id=\"7\"", File.ReadAllText(file));
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void LayerActionsAreDoneAndUndoneThroughTheActionManager()
		{
			OpenWindow(64, 64);
			Level level = new Level(new Factory(new DynamicCollision()));
			level.Grid.AddNewLayer();
			GridLayer layer = level.Grid.Layer(0);
			layer.LoadTileset("Data/tiles.tileset");
			// (10, 10) lies outside the 4 x 3 resize below, so seeing index 2 again after the undo
			// shows that the tiles cut away are restored.
			layer.GetTile(10, 10).mIndex = 2;
			ActionManager actions = new ActionManager();

			actions.AddAction(new MapEditorActionNewLayer(level));
			Assert.Equal(2, level.Grid.NumLayers);
			actions.Undo();
			Assert.Equal(1, level.Grid.NumLayers);

			// resized, back, again and back again
			actions.AddAction(new MapEditorActionResizeLayer(level, 0, 4, 3));
			Assert.Equal(4, level.Grid.Layer(0).Width);
			actions.Undo();
			Assert.Equal(32, level.Grid.Layer(0).Width);
			actions.Redo();
			Assert.Equal(3, level.Grid.Layer(0).Height);
			actions.Undo();
			Assert.Equal(32, level.Grid.Layer(0).Height);
			Assert.Equal(2, level.Grid.Layer(0).GetTile(10, 10).mIndex);

			// 32-pixel tiles: the tileset's 4 columns of 16 pixels become 2 of 32, and the
			// 32-tile-wide layer spans 32 × 32 = 1024 pixels.
			actions.AddAction(new MapEditorActionChangeTileSize(level, 0, 32, 16));
			Assert.Equal(2, level.Grid.Layer(0).TileSet.Width);
			Assert.Equal(32 * 32, level.Grid.Layer(0).PixelWidth);
			actions.Undo();
			Assert.Equal(16, level.Grid.Layer(0).TileSet.TileWidth);
			Assert.Equal(4, level.Grid.Layer(0).TileSet.Width);

			actions.AddAction(new MapEditorActionCreateEntity(1, 0, 20, 30, true, 0, level));
			Entity created = Assert.Single(level.Grid.Layer(0).Entities);
			actions.Undo();
			Assert.Empty(level.Grid.Layer(0).Entities);
			actions.Redo();
			// Redo puts back the very instance the first do created, not a new one; undoing the
			// delete below does the same.
			Assert.Same(created, Assert.Single(level.Grid.Layer(0).Entities));

			actions.AddAction(new MapEditorActionDeleteEntity(created, 0, level));
			Assert.Empty(level.Grid.Layer(0).Entities);
			actions.Undo();
			Assert.Same(created, Assert.Single(level.Grid.Layer(0).Entities));
		}

		[Fact]
		public void TilesetActionsAreUndoneAndTheTilesetSavedAndLoadedBack()
		{
			// A fresh folder per run holds copies of the tileset and its image, because the test
			// saves the tileset and must not overwrite Data.
			string folder = Path.Combine(Path.GetTempPath(), "tileset-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				File.Copy("Data/tiles.png", Path.Combine(folder, "tiles.png"));
				File.Copy("Data/tiles.tileset", Path.Combine(folder, "tiles.tileset"));
				TileSet tiles = new TileSet();
				tiles.Load(Path.Combine(folder, "tiles"));
				Assert.Equal(4, tiles.Width);
				// Tile 2 sits at x 32 in the first row: 2 × 16 pixels.
				Assert.Equal(new System.Drawing.Rectangle(32, 0, 16, 16), tiles.GetTileSourceRect(2));
				Level level = new Level(new Factory(new DynamicCollision()));
				ActionManager actions = new ActionManager();

				LevelTile open = new LevelTile();
				open.Set(tiles.GetTileData(1));
				open.mSolid = LevelTile.SolidEdges.Bottom;
				actions.AddAction(new MapEditorActionModifyTilesetData(tiles, 1, 0, open, level));
				Assert.Equal(LevelTile.SolidEdges.Bottom, tiles.GetTileData(1).mSolid);
				actions.Undo();
				Assert.Equal(LevelTile.SolidEdges.All, tiles.GetTileData(1).mSolid);

				// a whole other tileset: tiles twice the size, a tile's data changed
				TileSet bigger = new TileSet();
				// bigger gets 32-pixel tiles, so 2 columns, and a Top edge on tile 0, where tiles
				// has None.
				bigger.CopyFrom(tiles);
				bigger.SetTileSize(32, 16);
				bigger.GetTileData(0).mSolid = LevelTile.SolidEdges.Top;
				actions.AddAction(new MapEditorActionModifyEntireTileset(tiles, bigger, level));
				Assert.False(tiles.DiffersFrom(bigger));
				Assert.Equal(2, tiles.Width);
				actions.Undo();
				Assert.True(tiles.DiffersFrom(bigger));
				Assert.Equal(4, tiles.Width);
				Assert.Equal(LevelTile.SolidEdges.None, tiles.GetTileData(0).mSolid);

				// The 32-pixel version goes back before Save, so the reloaded file must show
				// 32-pixel tiles and tile 0's Top edge.
				actions.Redo();
				tiles.Save();
				TileSet loaded = new TileSet();
				loaded.Load(Path.Combine(folder, "tiles.tileset"));
				Assert.False(loaded.DiffersFrom(tiles));
				Assert.Equal(32, loaded.TileWidth);
				Assert.Equal(LevelTile.SolidEdges.Top, loaded.GetTileData(0).mSolid);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		// Moves the layer's entities a number of 60th-of-a-second frames
		private static void Step(GridLayer layer, int frames)
		{
			for (int i = 0; i < frames; i++)
			{
				// A fixed 1/60 s step per frame makes the results depend on frame counts, not on
				// wall-clock time.
				layer.UpdateCollision(1 / 60.0f);
			}
		}

		// Opens a GL window as the game does; it takes a display
		internal static void OpenWindow(int width, int height)
		{
			// Fails with a clear message when no display is set, rather than leaving the failure
			// to SDL.
			Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")), "This test needs a display: run it under Xvfb with DISPLAY set");
			Video.SetVideoMode(width, height, 32, false, false, false, true);
			MapEditorTests.X11.SDL_PumpEvents();	// SDL takes the resize now: a later test would take it as a resize back, and clip the pointer to it
		}
	}
}
