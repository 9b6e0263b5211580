using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;

using Jalromex.Drawing;
using Jalromex.Filing;

namespace Jalromex.World
{
    /// <summary>
    /// An image cut into tiles of one size, numbered along the rows from the top left, with the
    /// LevelTile data (solid edges...) that each tile starts with when it is put into a grid.
    /// A tileset is saved beside its image, under the image's name with the extension ".tileset":
    /// &lt;tileset image="tiles.png" tilewidth="32" tileheight="32"&gt; and a &lt;tile&gt; element per tile, in order.
    /// </summary>
    public class TileSet
    {
        private TextureHandle mTextureHandle;
        private SdlDotNet.Graphics.Surface mSurface = null;
        private GLSprite mSprite = null;
        private int mTileWidth = 32;
        private int mTileHeight = 32;
        private List<LevelTile> mTileData = new List<LevelTile>();

        #region Properties
        /// <summary>
        /// Whether it has an image
        /// </summary>
        public bool Initialised
        {
            get
            {
                return mSurface != null;
            }
        }

        /// <summary>
        /// Number of tiles across the image
        /// </summary>
        public int Width
        {
            get
            {
                return Initialised ? mSurface.Width / mTileWidth : 0;
            }
        }

        /// <summary>
        /// Number of tiles down the image
        /// </summary>
        public int Height
        {
            get
            {
                return Initialised ? mSurface.Height / mTileHeight : 0;
            }
        }

        public int TileWidth
        {
            get
            {
                return mTileWidth;
            }
        }

        public int TileHeight
        {
            get
            {
                return mTileHeight;
            }
        }

        public SdlDotNet.Graphics.Surface Surface
        {
            get
            {
                return mSurface;
            }
        }

        public GLSprite Sprite
        {
            get
            {
                return mSprite;
            }
        }

        public TextureHandle TextureHandle
        {
            get
            {
                return mTextureHandle;
            }
        }
        #endregion

        /// <summary>
        /// Loads a tileset file, and the image it names through the TextureLoader.
        /// A name given without the .tileset extension (or with the image's) gets it.
        /// </summary>
        public void Load(string name)
        {
            string filename = Path.ChangeExtension(name, ".tileset");
            XmlDocument xd = new XmlDocument();
            xd.Load(filename);
            XmlElement tileSetNode = xd.DocumentElement;

            string image = Path.Combine(Path.GetDirectoryName(filename), tileSetNode.GetAttribute("image"));
            mTextureHandle = TextureLoader.Instance.Load(image);
            mSurface = TextureLoader.Instance.GetTexture(mTextureHandle);
            mSprite = new GLSprite(mSurface);
            mTileWidth = int.Parse(tileSetNode.GetAttribute("tilewidth"));
            mTileHeight = int.Parse(tileSetNode.GetAttribute("tileheight"));

            mTileData.Clear();
            foreach (XmlElement tileNode in tileSetNode.GetElementsByTagName("tile"))
            {
                LevelTile tile = new LevelTile();
                tile.Load(tileNode);
                mTileData.Add(tile);
            }
            AddMissingTileData();
        }

        /// <summary>
        /// Saves the tileset beside its image (one without an image has nothing to save)
        /// </summary>
        public void Save()
        {
            if (!Initialised)
                return;

            XmlDocument xd = new XmlDocument();
            XmlElement tileSetNode = xd.CreateElement("tileset");
            tileSetNode.SetAttribute("image", Path.GetFileName(mTextureHandle.filename));
            tileSetNode.SetAttribute("tilewidth", mTileWidth.ToString());
            tileSetNode.SetAttribute("tileheight", mTileHeight.ToString());
            for (int i = 0; i < Width * Height; i++)
            {
                mTileData[i].Save(xd, tileSetNode);
            }
            xd.AppendChild(tileSetNode);
            xd.Save(GetFilenameFromTexturename(true));
        }

        /// <summary>
        /// The tileset's file name, made from its image's: as the image was named (relative), or in full.
        /// Empty when it has no image.
        /// </summary>
        public string GetFilenameFromTexturename(bool relative)
        {
            if (!Initialised)
                return "";

            string filename = Path.ChangeExtension(mTextureHandle.filename, ".tileset");
            return relative ? filename : Path.GetFullPath(filename);
        }

        public Rectangle GetTileSourceRect(int index)
        {
            return new Rectangle((index % Width) * mTileWidth, (index / Width) * mTileHeight, mTileWidth, mTileHeight);
        }

        /// <summary>
        /// The data of a tile: callers change it in place
        /// </summary>
        public LevelTile GetTileData(int index)
        {
            return mTileData[index];
        }

        /// <summary>
        /// Cuts the image into tiles of another size. The data of each tile number is kept
        /// (also for numbers the new size leaves out, for a change back).
        /// </summary>
        public void SetTileSize(int width, int height)
        {
            mTileWidth = width;
            mTileHeight = height;
            AddMissingTileData();
        }

        /// <summary>
        /// Makes this tileset the same as another: the same image, tile size and (copied) tile data
        /// </summary>
        public void CopyFrom(TileSet tileSet)
        {
            mTextureHandle = tileSet.mTextureHandle;
            mSurface = tileSet.mSurface;
            mSprite = tileSet.mSprite;
            mTileWidth = tileSet.mTileWidth;
            mTileHeight = tileSet.mTileHeight;

            mTileData.Clear();
            foreach (LevelTile data in tileSet.mTileData)
            {
                LevelTile tile = new LevelTile();
                tile.Set(data);
                mTileData.Add(tile);
            }
        }

        /// <summary>
        /// Has the other another image, tile size, or other data for one of its tiles?
        /// </summary>
        public bool DiffersFrom(TileSet tileSet)
        {
            if (mSurface != tileSet.mSurface || mTileWidth != tileSet.mTileWidth || mTileHeight != tileSet.mTileHeight)
                return true;

            for (int i = 0; i < Width * Height; i++)
            {
                LevelTile a = mTileData[i];
                LevelTile b = tileSet.mTileData[i];
                if (a.mIndex != b.mIndex || a.mSolid != b.mSolid || a.mFlipX != b.mFlipX || a.mFlipY != b.mFlipY
                    || a.mRotation != b.mRotation || a.Color.ToArgb() != b.Color.ToArgb())
                    return true;
            }
            return false;
        }

        private void AddMissingTileData()
        {
            for (int i = mTileData.Count; i < Width * Height; i++)
            {
                LevelTile tile = new LevelTile();
                tile.mIndex = i;
                mTileData.Add(tile);
            }
        }
    }
}
