/*
 * Builds a soft-edged white ellipse texture, one pixel per Iterate call, with each pixel's alpha
 * set from its distance to the centre. Every value is written to four mirror positions, so the
 * result is symmetric about both centre lines. mXScale and mYScale divide the offsets per axis,
 * stretching the circle into an ellipse.
 */
using System;
using System.Drawing;

namespace ProcGenGame.Generation
{
    class FilledCircleGenerator : TextureGenerator
    {
        float mMinRadius, mMaxRadius;
        float mYScale;
        float mXScale;

        public FilledCircleGenerator(ref TextureResource t, int width, int height, float minradius, float maxradius,
            float yScale, float xScale) : base(ref t, width, height, true)
        {
            mYScale = yScale;
            mXScale = xScale;
            mMinRadius = minradius;
            mMaxRadius = maxradius;
        }

        public override bool Iterate()
        {
            if (mSurface.MustLock)
                mSurface.Lock();

            int alpha;
            int c = 255;

            float x = (float)(mHalfWidth - mX) / mXScale;
            float y = (float)((mHeight / 2) - mY) / mYScale;

            float dist = (float)(Math.Sqrt(x * x + y * y));
            float r;
            if (dist > mMaxRadius)
            {
                r = 0f;
            }
            else if (dist > mMinRadius)
            {
                // Linear falloff between the radii: with min 10, max 30 and distance 20, r is (20
                // - 10) / 20 = 0.5 and alpha is 127. Inside min the pixel is opaque, and beyond
                // max it is transparent.
                r = ((mMaxRadius - mMinRadius) - (dist - mMinRadius)) / (mMaxRadius - mMinRadius);
            }
            else
            {
                r = 1f;
            }

            alpha = (int)(r * 255f);

            Color color = Color.FromArgb(alpha, c, c, c);

            mSurface.Draw(new Point(mX, mY), color);
            mSurface.Draw(new Point(mWidth - mX - 1, mY), color);
            mSurface.Draw(new Point(mWidth - mX - 1, mHeight - mY - 1), color);
            mSurface.Draw(new Point(mX, mHeight - mY - 1), color);

            if (mSurface.MustLock)
                mSurface.Unlock();

            return base.Iterate();
        }
    }
}
