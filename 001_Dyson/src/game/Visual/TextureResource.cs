using SdlDotNet.Graphics;
using Jalromex.Filing;
using Jalromex.Maths;
using SdlDotNet.Graphics.Primitives;
using Jalromex.Drawing;

namespace Dyson
{
    /// <summary>
    /// The constructor only records Name; Surface, Handle and Sprite stay null until they are
    /// assigned.
    /// </summary>
    class TextureResource
    {
        #region Public members

        public Surface Surface;
        public TextureHandle Handle;
        public GLSprite Sprite;
        public string Name;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for a TextureResource
        /// </summary>
        /// <param name="name">Filename (relative or absolute) to the texture</param>
        public TextureResource(string name)
        {
            Name = name;
        }

        #endregion
    }
}
