/*
 * Builds a texture of a rectangle with soft rounded edges, with the same colour throughout. Each
 * Iterate call takes the current position (mX, mY) and measures its distance to a rectangle inset
 * by the border. It draws that pixel and its mirror images in the other three corners. Alpha is
 * full within the minimum radius, zero beyond the maximum, and falls off linearly between.
 */
using Jalromex.Core;
using System.Drawing;
using Jalromex.Maths;


namespace Dyson.Generation
{
	class CurvedRectGenerator : TextureGenerator
	{
		float mMinRadius;
		float mMaxRadius;
		float mBorder;
		ColorF mColour;
		
		public CurvedRectGenerator(ref TextureResource t, int width, int height, float border, float minradius, float maxradius, ColorF col):
			base(ref t, width, height, true)
		{
			mMinRadius = minradius;
			mMaxRadius = maxradius;
			mBorder = border;
			mColour = col;
		}
	
		public override bool Iterate()
		{
			if(mSurface.MustLock)
				mSurface.Lock();
	
			int intensity;
			float T;
            RectangleF rect = new RectangleF(mBorder, mBorder, mWidth - 2.0f * mBorder, mHeight - 2.0f * mBorder);
			Vector2f v = new Vector2f(mX, mY);			
			float distance = v.DistanceTo(rect);
			
			// Example: with min 4, max 12 and distance 8, T = (12 - 4 - (8 - 4)) / 8 = 0.5, which
			// is the same as (max - distance) / (max - min).
			if(distance > mMaxRadius)
				T = 0.0f;
			else if(distance > mMinRadius)
				T = (mMaxRadius-mMinRadius-(distance-mMinRadius))/(mMaxRadius - mMinRadius);
			else
				T = 1.0f;
			
			// The ramp is scaled by the colour's own alpha, so T of 1 with an alpha of 0.5 gives
			// an intensity of 127.
			intensity = (int)(T*255.0f*mColour.A);
			Color c = Color.FromArgb(intensity, mColour.GetColor());
			
			mSurface.Draw(new Point(mX, mY), c);
            mSurface.Draw(new Point(mWidth - mX - 1, mY), c);
            mSurface.Draw(new Point(mWidth - mX - 1, mHeight - mY - 1), c);
            mSurface.Draw(new Point(mX, mHeight - mY - 1), c);

			if(mSurface.MustLock)
				mSurface.Unlock();
			
			return base.Iterate();
		}
	}
}
