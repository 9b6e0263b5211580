using System.Collections.Generic;

namespace Jalromex.World
{
    /// <summary>
    /// The stack of GridLayers a level is made of, layer 0 first.
    /// </summary>
    public class LevelGrid
    {
        /// <summary>
        /// Size in tiles of a new layer
        /// </summary>
        private const int NewLayerWidth = 32;
        private const int NewLayerHeight = 32;

        private Level mLevel;
        private List<GridLayer> mLayers = new List<GridLayer>();

        public LevelGrid(Level level)
        {
            mLevel = level;
        }

        public int NumLayers
        {
            get
            {
                return mLayers.Count;
            }
        }

        /// <summary>
        /// The layer, or null when there is none at that index
        /// </summary>
        public GridLayer Layer(int index)
        {
            if (index < 0 || index >= mLayers.Count)
                return null;

            return mLayers[index];
        }

        /// <summary>
        /// Adds an empty layer on top, without a tileset
        /// </summary>
        public void AddNewLayer()
        {
            GridLayer layer = new GridLayer(mLevel);
            layer.SetSize(NewLayerWidth, NewLayerHeight);
            mLayers.Add(layer);
        }

        internal void AddLayer(GridLayer layer)
        {
            mLayers.Add(layer);
        }

        public void DeleteLayer(int index)
        {
            mLayers.RemoveAt(index);
        }

        public void SetLayer(int index, GridLayer layer)
        {
            mLayers[index] = layer;
        }

        public void SwapLayers(int indexA, int indexB)
        {
            GridLayer layer = mLayers[indexA];
            mLayers[indexA] = mLayers[indexB];
            mLayers[indexB] = layer;
        }

        /// <summary>
        /// Is the tile position inside the layer?
        /// </summary>
        public bool IsInGridTile(int gridX, int gridY, int layerIndex)
        {
            GridLayer layer = Layer(layerIndex);
            if (layer == null)
                return false;

            return gridX >= 0 && gridY >= 0 && gridX < layer.Width && gridY < layer.Height;
        }

        /// <summary>
        /// Is the world (pixel) position on one of the layer's tiles?
        /// </summary>
        public bool IsInGridWorld(int worldX, int worldY, int layerIndex)
        {
            GridLayer layer = Layer(layerIndex);
            if (layer == null || worldX < 0 || worldY < 0)
                return false;

            return IsInGridTile(worldX / layer.TileSet.TileWidth, worldY / layer.TileSet.TileHeight, layerIndex);
        }
    }
}
