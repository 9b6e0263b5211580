/*
 * Groups a texture's surface, file handle and sprite under a name; only the name is set on
 * construction.
 */
using Jalromex.Drawing;

namespace ProcGenGame
{
    internal class TextureResource
    {
        public SdlDotNet.Graphics.Surface Surface;
        public Jalromex.Filing.TextureHandle Handle;
        public GLSprite Sprite;
        public string Name;

        public TextureResource(string name)
        {
            Name = name;
        }
    }
}
