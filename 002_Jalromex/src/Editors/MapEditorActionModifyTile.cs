using Jalromex.World;

namespace Jalromex.Editors
{
    /// <summary>
    /// A map editor action for changing one tile of a layer.
    /// </summary>
    class MapEditorActionModifyTile : MapEditorAction
    {
        int mGridX;
        int mGridY;
        int mLayerIndex;
        LevelTile mOldTile = new LevelTile();
        LevelTile mNewTile = new LevelTile();

        /// <param name="tile">the tile's new data, copied (the caller may go on changing it)</param>
        public MapEditorActionModifyTile(Level level, int gridX, int gridY, int layerIndex, LevelTile tile)
            : base("Modify tile", level)
        {
            mGridX = gridX;
            mGridY = gridY;
            mLayerIndex = layerIndex;
            mOldTile.Set(Level.Grid.Layer(mLayerIndex).GetTile(mGridX, mGridY));
            mNewTile.Set(tile);
        }

        public override void Do()
        {
            SetTile(mNewTile);
        }

        public override void Undo()
        {
            SetTile(mOldTile);
        }

        public override void Redo()
        {
            Do();
        }

        private void SetTile(LevelTile tile)
        {
            GridLayer layer = Level.Grid.Layer(mLayerIndex);
            layer.GetTile(mGridX, mGridY).Set(tile);
            layer.SetAltered();
        }
    }
}
