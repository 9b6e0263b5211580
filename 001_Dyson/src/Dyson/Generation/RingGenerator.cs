/*
 * Builds a ring texture with a glow, writing one pixel per Iterate call and mirroring it into all
 * four quadrants. Each pixel's alpha depends on how far its scaled distance from the centre is
 * from mTargetRadius. Within 1 unit of the ring it is opaque, out to mGlowRadius it falls off as
 * 1/r², and beyond that it is clear. Different X and Y scales stretch the ring into an ellipse.
 */
using System;
using Jalromex.Core;
using Jalromex.Maths;
using System.Drawing;

namespace Dyson.Generation
{
    class RingGenerator : TextureGenerator
    {
        public RingGenerator(ref TextureResource t, int width, int height,float targetRadius,float glowRadius,float yScale,float xScale)
            : base(ref t, width, height,true)
        {
            mYScale = yScale;
            mXScale = xScale;
            mTargetRadius = targetRadius;
            mGlowRadius = glowRadius;
        }

        public override bool Iterate()
        {
            if (this.mSurface.MustLock)
            {
                this.mSurface.Lock();
            }
            int a;
            int b = 255;
            float alpha;

            // Offsets from the centre are divided by the axis scales, so a larger scale stretches
            // the ring along that axis.
            float d = (mHalfWidth - mX)/ mXScale;
            float e = (mHeight / 2 - mY)/mYScale;
            float r = (float)(Math.Sqrt(d * d + e * e));

            r = Math.Abs(mTargetRadius - r);

            if ( r > mGlowRadius)
            {
                alpha = 0.0f;
            }
            else if (r > 1f)
            {
                // For example, a pixel 2 units from the ring gets an alpha of 0.25, which is
                // stored as 63.
                alpha = 1f / (r*r);
            }
            else
            {
                alpha = 1f;
            }

            a = (int)((alpha)*255);
            Color color = Color.FromArgb(a, b, b, b);


            // The same colour is written to the mirrored pixel in each quadrant. This relies on
            // the ring being symmetric about both axes.
            this.mSurface.Draw(new Point(mX, mY), color);
            this.mSurface.Draw(new Point(mWidth - mX - 1, mY), color);
            this.mSurface.Draw(new Point(mWidth - mX - 1, mHeight - mY - 1), color);
            this.mSurface.Draw(new Point(mX, mHeight - mY - 1), color);
          
            if (this.mSurface.MustLock)
            {
                this.mSurface.Unlock();
            }

            return base.Iterate();


        }

        private float mTargetRadius;
        private float mGlowRadius;
        private float mYScale;
        private float mXScale;
    }
}
