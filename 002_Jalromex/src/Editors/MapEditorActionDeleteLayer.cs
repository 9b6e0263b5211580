using Jalromex.World;

namespace Jalromex.Editors
{
    /// <summary>
    /// A map editor action for taking a layer out of the level; undone, the same layer goes back in its place.
    /// </summary>
    class MapEditorActionDeleteLayer : MapEditorAction
    {
        GridLayer mLayer;
        int mLayerIndex;

        public MapEditorActionDeleteLayer(Level level, GridLayer layer, int layerIndex)
            : base("Delete layer", level)
        {
            mLayer = layer;
            mLayerIndex = layerIndex;
        }

        public override void Do()
        {
            Level.Grid.DeleteLayer(mLayerIndex);
        }

        public override void Undo()
        {
            // on top, then down to its place
            Level.Grid.AddLayer(mLayer);
            for (int i = Level.Grid.NumLayers - 1; i > mLayerIndex; i--)
            {
                Level.Grid.SwapLayers(i, i - 1);
            }
        }

        public override void Redo()
        {
            Do();
        }
    }
}
