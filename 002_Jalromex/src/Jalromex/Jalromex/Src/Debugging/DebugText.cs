using System;
using System.Drawing;

using SdlDotNet.Graphics;
using Tao.OpenGl;

using Jalromex;
using Jalromex.Drawing;
using Jalromex.Maths;
using Jalromex.World;

namespace Jalromex.Debugging
{
    /// <summary>
    /// Strings queued during a frame into a fixed static buffer and printed together by Render.
    /// </summary>
    public class DebugText
    {
        private static readonly int mMaxStringsPerFrame = 128;

        private struct ToRender
        {
            public string         mText;
            public Vector2i       mPosition;
            public Color          mColor;
        }

        /// <summary>
        /// Capacity is fixed at mMaxStringsPerFrame and is never grown.
        /// </summary>
        static private ToRender[]   mStrings = new ToRender[mMaxStringsPerFrame];
        static private int          mNumStrings = 0;

        static private BitmapFont mFont = null;

        /// <summary>
        /// Default font
        /// </summary>
        public static BitmapFont Font { get { return mFont; } }

        /// <summary>
        /// Camera to reference in the case of DrawString calls that use world-space coords.
        /// </summary>
        private static Camera2D mCamera = null;
        public static Camera2D Camera
        {
            get { return mCamera; }
            set { mCamera = value; }
        }

        /// <summary>
        /// helper 
        /// </summary>
        static public void Init(BitmapFont font)
        {
            mFont = font;
        }

        /// <summary>
        /// Add a string to the buffer of things to draw within the current frame
        /// </summary>
        static public void DrawString(string text, Vector2i position, Color colour)
        {
            // A full buffer is printed straight away rather than dropping the string, so those
            // strings are drawn before the rest of the frame's.
            if (mNumStrings == mMaxStringsPerFrame)
                Render();
            mStrings[mNumStrings].mText = text;
            mStrings[mNumStrings].mPosition = position;
            mStrings[mNumStrings].mColor = colour;
            ++mNumStrings;
        }

        /// <summary>
        /// Add a string to the buffer of things to draw within the current frame
        /// </summary>
        static public void DrawStringWorldSpace(string text, Vector2i position, Color colour)
        {
            // Needs Camera set first. The conversion uses the current video screen size.
            position = mCamera.WorldToScreen(position, Video.Screen.Size);
            DrawString(text, position, colour);
        }

        /// <summary>
        /// Draw all the strings sent to this class since the last call to Render()
        /// </summary>
        static public void Render()
        {
            // Throws only when something is queued; with no font and an empty buffer Render does
            // nothing.
            if (mFont == null && mNumStrings > 0)
                throw new Exception("Please initialise this class with a valid BitmapFont.");

            for (int i = 0; i < mNumStrings; ++i)
            {
                mFont.PrintString(mStrings[i].mText, mStrings[i].mPosition.X, mStrings[i].mPosition.Y, mStrings[i].mColor);
            }
            // Emptied after every Render, so strings must be queued again each frame.
            mNumStrings = 0;
        }
    }
}
