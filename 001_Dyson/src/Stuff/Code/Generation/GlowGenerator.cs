/*
 * Builds a radial glow texture one pixel at a time: each Iterate call works out the current
 * pixel's distance from the centre and turns it into a brightness. The brightness uses inverse
 * distance, an optional sine falloff and an optional added term. It is stored as alpha over a
 * fixed grey level, and each value is written to four mirror-image pixels. The surface is locked
 * around the writes when required, and the base Iterate result is returned.
 */
using System;
using System.Drawing;

namespace Dyson.Generation
{
    class GlowGenerator : TextureGenerator
    {
        /// <summary>
        /// Grey level used for R, G and B alike; the glow itself is carried in alpha.
        /// </summary>
        int mCol;
        float mInvDistStrength;
        float mGlowRad;
        bool mCentrePixel;
        float mSinFalloff;
        float mCosBrightness;
        float mMinRad;

        public GlowGenerator(ref TextureResource t, int width, int height, int col, float invDistStrength, float glowRadMul, bool centrePixel,
            float sinFalloff, float cosBrightness)
            : base(ref t, width, height, false)
        {
            mCosBrightness = cosBrightness;
            mSinFalloff = sinFalloff;
            mCentrePixel = centrePixel;
            // Scales the distance, so a larger multiplier makes the glow fall off faster.
            mGlowRad = glowRadMul;
            mCol = col;
            mInvDistStrength = invDistStrength;
        }

        public GlowGenerator(ref TextureResource t, int width, int height, int col, float invDistStrength, float glowRadMul, bool centrePixel,
            float sinFalloff, float cosBrightness, float minrad)
            : this(ref t, width, height, col, invDistStrength, glowRadMul, centrePixel, sinFalloff, cosBrightness)
        {
            // Pixels whose scaled distance is below this are left unwritten; the other constructor
            // leaves it at 0, so nothing is skipped there.
            mMinRad = minrad;
        }

        public override bool Iterate()
        {
            if (mSurface.MustLock)
            {
                mSurface.Lock();
            }

            // work out distance from the centre
            float x = mHalfWidth - mX;
            float y = (float)((mHeight / 2) - mY);
            float rad = (float)Math.Sqrt(x * x + y * y) * mGlowRad;

            // The surface is unlocked before the early return, since Iterate locks it on entry.
            if (rad < mMinRad)
            {
                if (mSurface.MustLock)
                {
                    mSurface.Unlock();
                }

                return base.Iterate();
            }

            float distColour;
            float invDistStrength = mInvDistStrength;

            // treat zero values carefully

            if (rad > 0)
            {
                distColour = 1.0f / rad;
            }
            else
            {
                // At the exact centre, full strength replaces invDistStrength only when
                // mCentrePixel is set.
                if (mCentrePixel)
                {
                    invDistStrength = 1.0f;
                }
                distColour = 1.0f;
            }

            // cap colour strength
            if (distColour > 1)
            {
                distColour = 1;
            }

            int colour;

            // sinousodial falloff
            float falloff = 1.0f;

            // r maps distance to an angle that reaches π/2 at half the width. Sine falloff runs
            // from mSinFalloff at the centre to 0 there; a rad of half of mHalfWidth gives about
            // 0.29 × mSinFalloff.
            float r = (float)(rad / mHalfWidth * Math.PI * 0.5f);
            if (mSinFalloff > 0)
            {
                falloff = (1.0f - (float)Math.Sin(r)) * mSinFalloff;
                if (falloff < 0 || rad > mHalfWidth)
                {
                    falloff = 0;
                }
            }

            // work out the colour to display here
            colour = (int)(invDistStrength * distColour * 255 * falloff);

            // Only whether mCosBrightness is positive matters; inside half the width it adds
            // falloff × 255.
            if (mCosBrightness > 0 && r < Math.PI * 0.5f)
            {
                colour += (int)(falloff * 255);
            }

            if (colour > 255)
            {
                colour = 255;
            }
            if (colour < 0)
            {
                colour = 0;
            }
            Color col = Color.FromArgb(colour, mCol, mCol, mCol);

            // these four colours are the same distance from the glow centre
            mSurface.Draw(new Point(mX, mY), col);
            // Pixels mirrored across both axes are the same distance from the centre, so they
            // share this colour.
            mSurface.Draw(new Point(mWidth - mX - 1, mY), col);
            mSurface.Draw(new Point(mWidth - mX - 1, mHeight - mY - 1), col);
            mSurface.Draw(new Point(mX, mHeight - mY - 1), col);

            // done

            if (mSurface.MustLock)
            {
                mSurface.Unlock();
            }

            return base.Iterate();
        }
    }
}
