/*
 * Paints a soft white disc into a texture, one pixel per Iterate call, using the alpha channel for
 * intensity. The distance from the centre is divided by separate X and Y scales, so unequal scales
 * stretch the disc into an ellipse. Alpha is 255 inside the minimum radius and 0 beyond the
 * maximum, and it falls off in a straight line in between. Each computed value is written to four
 * pixels mirrored across both centre lines.
 */
using System;
using System.Drawing;
using Tao.OpenGl;
using Jalromex.Drawing;
using Jalromex.Maths;
using Jalromex.Core;

namespace Dyson.Generation {
	class FilledCircleGenerator : TextureGenerator {
		private float mMinRadius;
		private float mMaxRadius;
		private float mYScale;
		private float mXScale;

		/// <summary>
		/// The base constructor receives the texture, the size and a flag of true.
		/// </summary>
		public FilledCircleGenerator(ref TextureResource t, int width, int height, float minradius, float maxradius, float yScale, float xScale) :
			base(ref t, width, height, true) {

			mYScale = yScale;
			mXScale = xScale;

			mMinRadius = minradius;
			mMaxRadius = maxradius;
		}

		public override bool Iterate() {
			// The surface is locked only when it reports that it needs it, and it is unlocked the
			// same way before returning.
			if (mSurface.MustLock) mSurface.Lock();
			int intensity;
			const int col = 255;
			float intense;

			float dx = (mHalfWidth - mX) / mXScale;
			float dy = ((float)(mHeight / 2) - mY) / mYScale;
			float dist = (float)Math.Sqrt(dx * dx + dy * dy);


			if (dist > mMaxRadius) {
				intense = 0;
			}
			else if (dist > mMinRadius) {
				// Straight-line falloff from 1 at the inner radius to 0 at the outer one: with min
				// 10, max 20 and distance 15, this gives (10 − 5) / 10 = 0.5, so alpha is 127.
				intense = ((mMaxRadius - mMinRadius) - (dist - mMinRadius)) / (mMaxRadius - mMinRadius);
				
			}
			else {
				intense = 1;
			}

			intensity = (int)(intense * 255.0f);

			// White at every pixel, with the computed intensity as alpha, so the disc is only
			// visible through blending.
			Color middle = Color.FromArgb(intensity,col,col,col);
			mSurface.Draw(new Point(mX, mY), middle);
			// The mirrored copies use width − x − 1 and height − y − 1 so that the mirror of pixel
			// 0 is the last pixel.
			mSurface.Draw(new Point(mWidth - mX - 1, mY), middle);
			mSurface.Draw(new Point(mWidth - mX - 1, mHeight - mY - 1), middle);
			mSurface.Draw(new Point(mX, mHeight - mY - 1), middle);

			if (mSurface.MustLock) mSurface.Unlock();

			return base.Iterate();
		}
	}
}
