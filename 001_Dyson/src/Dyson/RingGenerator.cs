/*
 * Fills a texture with a white glowing ring whose opacity falls off with distance from a target
 * radius, stretched on each axis by its own scale. Each Iterate call computes the pixel at the
 * base generator's current position and mirrors it into all four quadrants, relying on the ring's
 * symmetry, then defers to the base Iterate.
 */
using System;
using System.Drawing;

using Jalromex.Maths;

namespace ProcGenGame.Generation
{
    class RingGenerator : TextureGenerator
    {
        float mTargetRadius;
        float mGlowRadius;

        float mYScale, mXScale;

        public RingGenerator(ref TextureResource t, int width, int height, float targetRadius, float glowRadius, float yScale, float xScale)
            : base(ref t, width, height, true)
        {
            mYScale = yScale;
            mXScale = xScale;
            mTargetRadius = targetRadius;
            mGlowRadius = glowRadius;
        }

        public override bool Iterate()
        {
            if (mSurface.MustLock)
            {
                mSurface.Lock();
            }

            int intensity;
            const int maxIntensity = 255;
            float glow;
            // Offsets from the texture centre are divided by the axis scales, so a larger scale
            // stretches the ring along that axis.
            float normX = ((float)mHalfWidth - (float)mX)/mXScale;
            float normY = ((float)(mHeight / 2) - (float)mY)/mYScale;               
            float dist = (float)Math.Sqrt(normX * normX + normY * normY);

            // dist becomes the distance from the ring line rather than from the centre.
            dist = Math.Abs(mTargetRadius - dist);

            if (dist > mGlowRadius)
            {
                glow = 0.0f;
            }
            else if (dist > 1.0f)
            {
                // Glow stays full within 1 unit of the ring, then falls as inverse square out to
                // mGlowRadius. Example: 2 units off the ring gives 0.25, so alpha is 63.
                glow = 1.0f / (dist * dist);                
            }
            else
            {
                glow = 1.0f;
            }

            intensity = (int)(glow * 255.0f);

            Color c = Color.FromArgb(intensity, maxIntensity, maxIntensity, maxIntensity);

            // Writes the same colour to the three mirrored positions as well.
            mSurface.Draw(new Point(mX, mY), c);

            mSurface.Draw(new Point(mWidth - mX - 1, mY), c);

            mSurface.Draw(new Point(mWidth - mX - 1, mHeight - mY - 1), c);

            mSurface.Draw(new Point(mX, mHeight - mY - 1), c);

            if (mSurface.MustLock)
            {
                mSurface.Unlock();
            }                

            return base.Iterate();
        }
    }
}
