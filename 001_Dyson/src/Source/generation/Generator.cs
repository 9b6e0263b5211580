using SdlDotNet.Graphics;
using System.Drawing;
using Jalromex.Core;
using Jalromex.Maths;

namespace ProcGenGame.Generation
{
    /// <summary>
    /// Allows the implementation of a generation algorithm, which can be split up
    /// over several iterations until the resource is successfully created.
    /// </summary>
    public class Generator
    {
        

        protected bool mCompleted;

        /// <summary>
        /// How many iterations have been used so far
        /// </summary>
        protected int mSteps;

        /// <summary>
        /// The number of iterations to complete the generation process
        /// </summary>
        protected int mNumSteps;

        /// <summary>
        /// The name of the generator
        /// </summary>
        public string Name;

        /// <summary>
        /// Creates a new Generator
        /// </summary>
        /// <param name="Steps">The number of steps the generator has to take</param>
        public Generator(int Steps, string name)
        {
            mSteps = 0;
            mNumSteps = Steps;
            this.Name = name;
        }

        /// <summary>
        /// Whether the generation process has completed
        /// </summary>
        public bool Completed
        {
            get
            {
                return mCompleted;
            }
        }

        /// <summary>
        /// Cause the next iteration of the generation to take place
        /// </summary>
        /// <returns>Whether the generation has completed after this iteration</returns>
        public virtual bool Iterate()
        {
            // Completion is tested with equality, so it is reported once, on step mNumSteps.
            // Further calls keep counting and return false. A step count of 0 or less never
            // completes.
            mSteps++;
            if (mSteps == mNumSteps)
            {
                mCompleted = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// gets the proportion of the generation that has been completed so far
        /// </summary>
        public float ProportionDone
        {
            get
            {
                // For example, 50 of 200 steps gives 0.25. This is float division, so zero steps
                // yields NaN rather than an exception.
                return (float)mSteps / (float)mNumSteps;
            }
        }
    }

    /// <summary>
    /// a generator for texture resources
    /// </summary>
    class TextureGenerator : Generator
    {

        /// <summary>
        /// Result of this generator will be a texture
        /// </summary>
        protected int mWidth;
        /// <summary>
        /// Result of this generator will be a texture
        /// </summary>
        protected int mHeight;

        /// <summary>
        /// Current x-value of the texture generation
        /// </summary>
        protected int mX;

        /// <summary>
        /// Current y-value of the texture generation
        /// </summary>
        protected int mY;

        /// <summary>
        /// The surface that results from this generation process
        /// </summary>
        protected Surface mSurface;

        /// <summary>
        /// Cached half-width of the texture
        /// </summary>
        protected float mHalfWidth;

        /// <summary>
        /// Cached half-height of the texture
        /// </summary>
        protected float mHalfHeight;

        /// <summary>
        /// Signifies whether the texture is symmetric about the centre
        /// </summary>
        protected bool mXYSymmetry;

        protected TextureResource mTexture;

        /// <summary>
        /// creates a new texture generator
        /// </summary>
        public TextureGenerator(ref TextureResource t, int width, int height, bool xysymmetry) :
            base(xysymmetry ? width / 2 * (height / 2) : width * height, t.Name)
        {
            mTexture = t;

            // With symmetry only the top-left quarter is visited. A 64x32 texture takes 32 * 16 =
            // 512 steps instead of 2048.
            mXYSymmetry = xysymmetry;

            mWidth = width;
            mHeight = height;

            // Integer division happens before the float conversion, so width 65 gives 32, not
            // 32.5.
            mHalfWidth = width / 2;
            mHalfHeight = height / 2;

            // A 32-bit surface with red, green, blue and alpha masks from the lowest byte up.
            // unchecked is needed because 0xff000000 exceeds int.MaxValue.
            t.Surface = new Surface(mWidth, mHeight, 32, 0xff, 0xff00, 0xff0000, unchecked((int)0xff000000));
            mSurface = t.Surface;
        }

        /// <summary>
        /// do the generation
        /// </summary>
        public override bool Iterate()
        {
            bool completion = base.Iterate();
            // The cursor moves in row-major order after the step is counted, wrapping at half the
            // width when symmetric.
            mX++;
            if (mX == (mXYSymmetry ? mWidth / 2 : mWidth))
            {
                mX = 0;
                mY++;
            }
            return completion;
        }
    }

    class CurvedRectGenerator : TextureGenerator
    {
        float mMinRadius;
        float mMaxRadius;
        float mBorder;

        ColorF mColour;

        public CurvedRectGenerator(ref TextureResource t, int width, int height, float border, float minradius, float maxradius, ColorF col) :
            base(ref t, width, height, true)
        {
            mMinRadius = minradius;
            mMaxRadius = maxradius;
            mBorder = border;
            mColour = col;
        }

        public override bool  Iterate()
        {
            // Each step colours one pixel of the top-left quarter and mirrors it into all four
            // corners. The surface is locked only around that one pixel, and only if it requires
            // locking.
            if (mSurface.MustLock) { mSurface.Lock(); }
	        float alpha;
            int calpha;

	        RectangleF border = new RectangleF(mBorder, mBorder, mWidth - (2 * mBorder), mHeight - (2 * mBorder));

	        Vector2f thisPoint = new Vector2f(mX, mY);
	        float thisDist = thisPoint.DistanceTo(border);
	
	        if (thisDist > mMaxRadius)
	        {
		        alpha = 0;
	        }
	        else if (thisDist > mMinRadius)
	        {
		        // Alpha is 1 within mMinRadius of the rectangle inset by mBorder and falls
		        // linearly to 0 at mMaxRadius. With radii 2 and 6, a distance of 4 gives 0.5.
		        alpha = (mMaxRadius - mMinRadius - (thisDist - mMinRadius)) / (mMaxRadius - mMinRadius);
	        }
	        else
	        {
		        alpha = 1.0f;
	        }

            // The value is scaled by the colour's own alpha, so 0.5 with an A of 1 gives 127.
            calpha = (int)((float)(alpha * 255) * mColour.A);
	
	        Color col = Color.FromArgb(calpha, mColour.GetColor());
            
	        mSurface.Draw(new Point(mX, mY), col);
	        mSurface.Draw(new Point(mWidth - mX - 1, mY), col);
	        mSurface.Draw(new Point(mWidth - mX - 1, mHeight - mY - 1), col);
	        mSurface.Draw(new Point(mX, mHeight - mY - 1), col);


            if (mSurface.MustLock) { mSurface.Unlock(); }
	
	        // The base call runs after drawing, so mX and mY still refer to the pixel just drawn.
	        return base.Iterate();
        }
    }
}
