/*
 * Describes where an animation's frames sit on a sprite sheet: a texture name, a frame size, a
 * starting cell in that grid, a frame count, a looping flag and an anchor position, which
 * Animation.FromInitData turns into frames. The four constructors differ only in taking a square
 * size or a Size and in defaulting the anchor to BottomCentre, and all of them end in Init.
 */
namespace Jalromex.Animationery
{
    using System.Drawing;

    // used to predefine data for an animation
    public class AnimInitData
    {
        public AnimInitData(string textureName, int squareSize, int startX, int startY, int numFrames, bool looping)
            : this(textureName, new Size(squareSize, squareSize), startX, startY, numFrames, looping, HandlePos.BottomCentre)
        { }

        public AnimInitData(string textureName, Size size, int startX, int startY, int numFrames, bool looping)
            : this(textureName, size, startX, startY, numFrames, looping, HandlePos.BottomCentre)
        { }

        public AnimInitData(string textureName, Size size, int startX, int startY, int numFrames, bool looping, HandlePos handlePos)
        {
            Init(textureName, size, startX, startY, numFrames, looping, handlePos);
        }

        public AnimInitData(string textureName, int squareSize, int startX, int startY, int numFrames, bool looping, HandlePos handlePos)
        {
            Init(textureName, new Size(squareSize, squareSize), startX, startY, numFrames, looping, handlePos);
        }

        void Init(string textureName, Size size, int startX, int startY, int numFrames, bool looping, HandlePos handlePos)
        {
            mTextureName = textureName;
            mSize = size;
            mStartX = startX;
            mStartY = startY;
            mNumFrames = numFrames;
            mHandlePos = handlePos;
            mLooping = looping;
        }

        /// <summary>
        /// Returns a shallow copy with the suffix appended to its texture name, e.g. "hero" plus
        /// "_red" gives "hero_red", and leaves this instance's name unchanged.
        /// </summary>
        public AnimInitData WithTextureSuffix(string suffix)
        {
            AnimInitData copy = (AnimInitData)MemberwiseClone();
            copy.mTextureName += suffix;
            return copy;
        }

        public string mTextureName;

        public Size mSize;

        /// <summary>
        /// The start is a cell index, not pixels; FromInitData multiplies it by the frame size.
        /// </summary>
        public int mStartX;
        public int mStartY;

        public int mNumFrames;

        public enum HandlePos
        {
            TopCentre,
            Centre,
            BottomCentre,
            LowerCentre,
        }

        public HandlePos mHandlePos;

        public bool mLooping;
    }
}
