/*
 * Undoable replacement of a tileset's contents. The constructor fills two private TileSet
 * instances with CopyFrom, one from the tileset as it is now and one from the requested contents,
 * and Do and Undo copy one of them back into the live tileset.
 */
using Jalromex.World;

namespace Jalromex.Editors
{
    class MapEditorActionModifyEntireTileset : MapEditorAction
    {
        private TileSet mPreviousTileset;
        private TileSet mNewTileset;
        private TileSet mTileSet;

        public MapEditorActionModifyEntireTileset(TileSet tilesetToModify, TileSet newTileset, Level level)
            : base("Modify tileset", level)
        {

            mTileSet = tilesetToModify;
            mPreviousTileset = new TileSet();
            mPreviousTileset.CopyFrom(tilesetToModify);

            mNewTileset = new TileSet();
            mNewTileset.CopyFrom(newTileset);
        }

        public override void Do()
        {
            mTileSet.CopyFrom(mNewTileset);
        }

        public override void Undo()
        {
            mTileSet.CopyFrom(mPreviousTileset);
        }

        public override void Redo()
        {
            Do();
        }
    }
}
