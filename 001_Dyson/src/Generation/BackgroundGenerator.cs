/*
 * Each Iterate call computes the colour for one pixel at (mX, mY) from its distance to the centre,
 * then writes it to that pixel and its three mirror images. The surface is locked around the
 * writes when it requires locking.
 */
using System;
using System.Drawing;

namespace Dyson.Generation
{
    /// <summary>
    /// Generates a background texture that fades from the centre outwards, mirrored into all four quadrants.
    /// </summary>
    class BackgroundGenerator: TextureGenerator
    {
        public BackgroundGenerator(ref TextureResource t, int width, int height)
            : base(ref t, width, height, true)
        {
        }

        public override bool Iterate()
        {
            if (mSurface.MustLock)
                mSurface.Lock();

            int alpha;
            int grey = 0;
            float fade;

            float dx = mHalfWidth - mX;
            float dy = mHeight / 2 - mY;
            float dist = (float)Math.Sqrt(dx * dx + dy * dy) * 0.7f;

            fade = (float)Math.Cos(dist / mHalfWidth * Math.PI * 0.5);

            if (fade < 0)
                fade = 0;

            // At the centre, fade is 1 and alpha is 0. Where 0.7 × distance reaches the half
            // width, the cosine is 0 and alpha is 255, and negative cosines are clamped to give
            // 255 too.
            alpha = (int)((1 - fade) * 255);

            Color c = Color.FromArgb(alpha, grey, grey, grey);

            mSurface.Draw(new Point(mX, mY), c);
            mSurface.Draw(new Point(mWidth - mX - 1, mY), c);
            mSurface.Draw(new Point(mWidth - mX - 1, mHeight - mY - 1), c);
            mSurface.Draw(new Point(mX, mHeight - mY - 1), c);

            if (mSurface.MustLock)
                mSurface.Unlock();

            return base.Iterate();
        }
    }
}
