/*
 * Undoable edit that switches one layer's tileset between two tile sizes. The constructor records
 * the current size of layer layerIndex, Do applies the new size, and Undo restores the recorded
 * one.
 */
using Jalromex.World;

namespace Jalromex.Editors
{
    /// <summary>
    /// A map editor action for changing the tile size of a tileset.
    /// </summary>
    class MapEditorActionChangeTileSize : MapEditorAction
    {
        int mLayerIndex;
        int mOldWidth;
        int mOldHeight;
        int mNewWidth;
        int mNewHeight;

        public MapEditorActionChangeTileSize(Level level, int layerIndex, int newWidth, int newHeight)
            : base("Change tile size", level)
        {
            mLayerIndex = layerIndex;
            // The old size is read when the action is built, so it must be constructed before the
            // tileset is resized; Redo simply repeats Do.
            mOldWidth = Level.Grid.Layer(mLayerIndex).TileSet.TileWidth;
            mOldHeight = Level.Grid.Layer(mLayerIndex).TileSet.TileHeight;
            mNewWidth = newWidth;
            mNewHeight = newHeight;
        }

        public override void Do()
        {
            Level.Grid.Layer(mLayerIndex).TileSet.SetTileSize(mNewWidth, mNewHeight);
        }

        public override void Undo()
        {
            Level.Grid.Layer(mLayerIndex).TileSet.SetTileSize(mOldWidth, mOldHeight);
        }

        public override void Redo()
        {
            Do();
        }
    }
}
