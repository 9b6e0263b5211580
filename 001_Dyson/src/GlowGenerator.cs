/*
 * Builds a radial glow texture one pixel per Iterate call. The pixel's distance from the centre is
 * scaled by the glow multiplier and turned into alpha from an inverse-distance term, an optional
 * sine falloff and an optional brightness boost. The result is a grey of level mCol, written to
 * the pixel and its three mirror images, before deferring to the base Iterate.
 */
using System;
using System.Drawing;

namespace ProcGenGame.Generation
{
    class GlowGenerator : TextureGenerator
    {
        #region Member vars

        int mCol;
        float mInvDistStrength;
        float mGlowRad;
        bool mCentrePixel;
        float mSinFalloff;
        float mCosBrightness;
        /// <summary>
        /// Pixels whose scaled distance is below this are skipped; the shorter constructor leaves
        /// it at 0, so no pixel is skipped.
        /// </summary>
        float mMinRad;
        #endregion


        public GlowGenerator(ref TextureResource t, int width, int height, 
            int col, float invDistStrength, float glowRadMul, 
            bool centrePixel, float sinFalloff, float cosBrightness, float minrad) :
            this(ref t, width, height, col, invDistStrength, glowRadMul, centrePixel, sinFalloff, cosBrightness)
		{
            mMinRad = minrad;
		}

        public GlowGenerator(ref TextureResource t, int width, int height,
            int col, float invDistStrength, float glowRadMul,
            bool centrePixel, float sinFalloff, float cosBrightness)
            : base(ref t, width, height, false)
		{
            mCosBrightness = cosBrightness;
            mSinFalloff = sinFalloff;
            mCentrePixel = centrePixel;
			mGlowRad = glowRadMul;
			mCol = col;
			mInvDistStrength = invDistStrength;
		}

        public override bool Iterate()
        {
            // Locks only when the surface requires it for direct pixel writes, unlocking after the
            // draws.
            if (mSurface.MustLock)
                mSurface.Lock();
            float fx = mHalfWidth - mX;
            float fy = (mHeight / 2) - mY;
            float originalDist = (float)Math.Sqrt(fx * fx + fy * fy);

            float scaledDist = originalDist * mGlowRad;
            if (scaledDist >= mMinRad)
            {
                float c;
                float strength = mInvDistStrength;
                if (scaledDist > 0.0f)
                {
                    c = 1.0f / scaledDist;
                }
                else
                {
                    // At the exact centre, c would divide by zero, so it is set to 1, and
                    // centrePixel forces full strength.
                    if (mCentrePixel)
                        strength = 1.0f;
                    c = 1.0f;
                }
                // Caps inverse distance for distances under 1: a scaled distance of 0.5 gives c =
                // 2, clamped to 1.
                if (c > 1.0f)
                    c = 1.0f;
				

                int b;
                float sinFalloff = 1.0f;
                // Maps scaled distance 0..mHalfWidth to an angle 0..π/2. At half of mHalfWidth,
                // ang is π/4 and the falloff is (1 − 0.707) × mSinFalloff. Beyond mHalfWidth it is
                // zeroed. With mSinFalloff ≤ 0 the factor stays 1.
                float ang = (float)(scaledDist / (mHalfWidth) * Math.PI * 0.5);
                if (mSinFalloff > 0)
                {
                    sinFalloff = (1 - (float)Math.Sin(ang)) * mSinFalloff;
                    if (sinFalloff < 0 || scaledDist > mHalfWidth)
                        sinFalloff = 0.0f;
                }
                b = (int)(strength * c * 255.0f * sinFalloff);
                // The boost adds the falloff as extra alpha before the 0..255 clamp.
                if (mCosBrightness > 0 && ang < Math.PI / 2)
                {
                    b += (int)(sinFalloff * 255.0f);
                }
                if (b > 255)
                    b = 255;
                if (b < 0)
                    b = 0;
                Color colour = Color.FromArgb(b, mCol, mCol, mCol);
                // The same colour is written mirrored across both centre lines, giving a symmetric
                // texture.
                mSurface.Draw(new Point(mX, mY), colour);
                mSurface.Draw(new Point(mWidth - mX - 1, mY), colour);
                mSurface.Draw(new Point(mWidth - mX - 1, mHeight - mY - 1), colour);
                mSurface.Draw(new Point(mX, mHeight - mY - 1), colour);
            }
            if (mSurface.MustLock)
                mSurface.Unlock();
            return base.Iterate();
        }
    }
}
