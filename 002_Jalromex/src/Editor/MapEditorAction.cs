using Jalromex;
using Jalromex.Maths;
using Jalromex.Core;
using Jalromex.World;
using Jalromex.Drawing;
using Jalromex.Input;
using Jalromex.AI;

namespace Jalromex.Editors
{
    class MapEditorActionResizeLayer : MapEditorAction
    {
        private int mLayerIndex;
        private int mNewWidth;
        private int mNewHeight;
        private GridLayer mCopyOfOldLayer;

        /// <param name="level">reference to level, for Do, Undo, Redo to work with</param>
        /// <param name="layerIndex">layer to resize</param>
        /// <param name="newWidth">new width of the layer</param>
        /// <param name="newHeight">new height of the layer</param>
        public MapEditorActionResizeLayer(Level level, int layerIndex, int newWidth, int newHeight)
            : base("Delete Layer", level)
        {
            mNewWidth = newWidth;
            mNewHeight = newHeight;
            mLayerIndex = layerIndex;
            // The snapshot is taken here, before Do runs, so Undo brings back the layer as it
            // stood when this action was built.
            mCopyOfOldLayer = Level.Grid.Layer(mLayerIndex).Duplicate();
        }

        public override void Do()
        {
            Level.Grid.Layer( mLayerIndex ).SetSize( mNewWidth, mNewHeight );
        }

        public override void Undo()
        {
            // Undo swaps in the whole saved layer instead of resizing back, so tiles cut off by a
            // shrink return with their contents.
            Level.Grid.SetLayer( mLayerIndex, mCopyOfOldLayer.Duplicate() );
        }

        public override void Redo()
        {
            // Redo resizes the layer that Undo restored.
            Do();
        }
    }
}
