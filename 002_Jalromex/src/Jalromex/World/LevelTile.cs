using System;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace Jalromex.World
{
    /// <summary>
    /// One cell of a tile grid, and the data a tileset keeps for each of its tiles:
    /// which tile of the tileset (0 is the empty tile), which of its edges are solid,
    /// how it is flipped and turned (in quarter turns) and the colour it is tinted with.
    /// </summary>
    public class LevelTile
    {
        [Flags]
        public enum SolidEdges
        {
            None = 0,
            Top = 1,
            Right = 2,
            Bottom = 4,
            Left = 8,
            All = Top | Right | Bottom | Left
        }

        public int mIndex = 0;
        public SolidEdges mSolid = SolidEdges.None;
        public bool mFlipX = false;
        public bool mFlipY = false;
        public int mRotation = 0;
        private Color mColor = Color.White;

        public Color Color
        {
            get
            {
                return mColor;
            }
        }

        public void Set(LevelTile tile)
        {
            mIndex = tile.mIndex;
            mSolid = tile.mSolid;
            mFlipX = tile.mFlipX;
            mFlipY = tile.mFlipY;
            mRotation = tile.mRotation;
            mColor = tile.mColor;
        }

        /// <summary>
        /// Reads a tile element written by Save: &lt;tile index="3" solid="Top, Left" flipx="False" flipy="False" rotation="1"/&gt;,
        /// with a colour attribute (ARGB in hex) only when the tile is tinted.
        /// </summary>
        public void Load(XmlElement tileNode)
        {
            mIndex = int.Parse(tileNode.GetAttribute("index"));
            mSolid = (SolidEdges)Enum.Parse(typeof(SolidEdges), tileNode.GetAttribute("solid"));
            mFlipX = bool.Parse(tileNode.GetAttribute("flipx"));
            mFlipY = bool.Parse(tileNode.GetAttribute("flipy"));
            mRotation = int.Parse(tileNode.GetAttribute("rotation"));
            mColor = Color.White;
            if (tileNode.HasAttribute("colour"))
            {
                mColor = Color.FromArgb(int.Parse(tileNode.GetAttribute("colour"), NumberStyles.HexNumber));
            }
        }

        public void Save(XmlDocument xd, XmlElement parentNode)
        {
            XmlElement tileNode = xd.CreateElement("tile");
            tileNode.SetAttribute("index", mIndex.ToString());
            tileNode.SetAttribute("solid", mSolid.ToString());
            tileNode.SetAttribute("flipx", mFlipX.ToString());
            tileNode.SetAttribute("flipy", mFlipY.ToString());
            tileNode.SetAttribute("rotation", mRotation.ToString());
            if (mColor.ToArgb() != Color.White.ToArgb())
            {
                tileNode.SetAttribute("colour", mColor.ToArgb().ToString("x8"));
            }
            parentNode.AppendChild(tileNode);
        }
    }
}
