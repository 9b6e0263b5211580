/*
 * Records one undoable edit to a single tile's data in a tileset: the constructor snapshots the
 * tile's current data, Do copies the new tile into it, Undo copies the snapshot back, and Redo
 * repeats Do.
 */
using Jalromex;
using Jalromex.Maths;
using Jalromex.Core;
using Jalromex.World;
using Jalromex.Drawing;
using Jalromex.Input;

namespace Jalromex.Editors
{
    class MapEditorActionModifyTilesetData : MapEditorAction
    {
        private int mTileIndex;
        private LevelTile mPreviousTile;
        private LevelTile mNewTile;
        private TileSet mTileSet;

        public MapEditorActionModifyTilesetData(TileSet tileset, int gridX, int gridY, LevelTile newTile, Level level)
            : base("Modify tileset collision", level)
        {
            mTileSet = tileset;
            // Row-major index; for a tileset 8 wide, cell (3, 2) becomes 2 * 8 + 3 = 19.
            mTileIndex = gridY * tileset.Width + gridX;
            mPreviousTile = new LevelTile();
            mPreviousTile.Set( tileset.GetTileData(mTileIndex) );
            mNewTile = newTile;
        }

        public override void Do()
        {
            mTileSet.GetTileData(mTileIndex).Set(mNewTile);
        }

        public override void Undo()
        {
            mTileSet.GetTileData(mTileIndex).Set(mPreviousTile);
        }

        public override void Redo()
        {
            Do();
        }
    }
}
