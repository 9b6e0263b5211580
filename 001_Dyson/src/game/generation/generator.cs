/*
 * Builds things step by step so the work can be spread over many frames. Generator only counts
 * steps and reports completion and progress. TextureGenerator creates the target surface and walks
 * a pixel cursor in row order, one pixel per step. PerlinNoiseGenerator fills that surface with
 * greyscale value noise, made by averaging seven random lattices of decreasing resolution with
 * bilinear interpolation.
 */
using System;
using System.Threading;
using SdlDotNet.Graphics;
using Tao.OpenGl;
using System.Drawing;

namespace Dyson.Generation
{
    public class Generator
    {
        #region fields

        protected bool mCompleted;
        protected int mSteps;
        protected int mNumSteps;

        public string Name;

        #endregion

        #region methods

        public Generator(int Steps, string name)
        {
            mSteps = 0;
            mNumSteps = Steps;

            Name = name;
        }

        #endregion

        #region accessors

        public bool Completed
        {
            get { return mCompleted; }
        }

        #endregion

        /// <summary>
        /// Returns true only on the call that brings the count to mNumSteps. Further calls keep
        /// counting and return false, while Completed stays true.
        /// </summary>
        public virtual bool Iterate()
        {

            mSteps++;
            if (mSteps == mNumSteps)
            {
                mCompleted = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The fraction of steps done, for example 50 of 200 gives 0.25.
        /// </summary>
        public float ProportionDone
        {
            get { return (float)mSteps / (float)mNumSteps; }
        }
    }


    class TextureGenerator : Generator
    {
        protected int mWidth;
        protected int mHeight;

        protected int mX;
        protected int mY;

        protected Surface mSurface;

        protected float mHalfWidth;
        protected float mHalfHeight;

        protected bool mXYSymmetry;

        protected TextureResource mTexture;

        

        /// <summary>
        /// With symmetry only a quarter of the pixels are stepped, for example 256x256 gives
        /// 128*128 = 16384 steps instead of 65536. The step count is the same size as the area the
        /// cursor covers.
        /// </summary>
        public TextureGenerator(ref TextureResource t, int width, int height, bool xysymmetry):
            base(xysymmetry? (width / 2) * (height / 2): width * height, t.Name)
        {
            mTexture = t;

            mXYSymmetry = xysymmetry;

            mWidth = width;
            mHeight = height;

            mHalfWidth = width / 2;
            mHalfHeight = height / 2;

            // The new 32-bit surface is stored on the resource itself, so the resource holds the
            // image as it is filled.
            t.Surface = new Surface(mWidth, mHeight, 32, 0xff, 0xff00, 0xff0000, unchecked((int)0xff000000));
            mSurface = t.Surface;
        }

        /// <summary>
        /// The counter advances first, then the cursor moves one pixel right. At the row end (half
        /// width with symmetry) it wraps to x 0 on the next row.
        /// </summary>
        public override bool Iterate()
        {
            bool result = base.Iterate();
            mX++;

            if (mX == (mXYSymmetry? mWidth / 2: mWidth))
            {
                mX = 0;
                mY++;
            }

            return result;
        }
    }

    class PerlinNoiseGenerator : TextureGenerator
    {
        /// <summary>
        /// Layer i is a grid of random values of size width/2^(i+1) by height/2^(i+1). For a
        /// 256-wide texture the layers run from 128 down to 2 cells across.
        /// </summary>
        float[][,] mLayers;
        int mNumLayers;

        float mMin;
        float mRange;

        public PerlinNoiseGenerator(ref TextureResource t, int width, int height, float min, float max):
            base(ref t, width, height, false)
        {
            mRange = max - min;
            mMin = min;
            mNumLayers = 7;
            mLayers = new float[mNumLayers][,];
            for (int i = 0; i < mNumLayers; i++)
            {
                int layer = i + 1;
                layer = (int)Math.Pow(2, layer);
                int w = mWidth / layer;
                int h = mHeight / layer;
                mLayers[i] = new float[w, h];
                for (int x = 0; x < w; x++)
                    for (int y = 0; y < h; y++)
                    {
                        mLayers[i][x, y] = (float)Game.GameRandom.NextDouble();
                    }
            }
        }

        float GetValue(int layer, int x, int y)
        {
            int sublayer = layer + 1;

            sublayer = (int)Math.Pow(2, sublayer);
            int w = mWidth / sublayer;
            int h = mHeight / sublayer;

            int baseX = x / sublayer;
            int baseY = y / sublayer;

            // Fractions run from 1/s to 1, not from 0. For example, with s = 2 and x = 3, the base
            // cell is 1 and the fraction is (1+1)/2 = 1, so the value is taken fully from the next
            // cell.
            float interpX = ((float)(x % sublayer) + 1.0f) / (float)sublayer;
            // Neighbour cells wrap around with modulo, so the last cell blends with the first.
            int baseNextX = (baseX + 1) % w;
            int baseNextY = (baseY + 1) % h;

            float xMin = mLayers[layer][baseX, baseY] + ((mLayers[layer][baseNextX, baseY] - mLayers[layer][baseX, baseY]) * interpX);
            float xMax = mLayers[layer][baseX, baseNextY] + ((mLayers[layer][baseNextX, baseNextY] - mLayers[layer][baseX, baseNextY]) * interpX);
            
            float interpY = ((float)(y % sublayer) + 1.0f) / (float)sublayer;
            float value = xMin + (xMax - xMin) * interpY;

            return value;
        }

        public override bool Iterate()
        {
            // The surface is locked only when it requires it, and only around this one pixel
            // write.
            if (mSurface.MustLock)
                mSurface.Lock();
            float v = 0;
            for (int i = 0; i < mNumLayers; i++)
            {
                v += GetValue(i, mX, mY);
            }
            // The layer average, still in 0..1, is mapped to min..max and then to a 0..255 grey
            // level. For example, min 0.2, max 0.8 and average 0.5 give 0.5 and a grey of 127.
            v /= mNumLayers;
            v = mMin + v * mRange;

            int intv = (int)(v * 0xff);

            mSurface.Draw(new Point(mX, mY), Color.FromArgb(0xff, intv, intv, intv));

            if (mSurface.MustLock)
                mSurface.Unlock();
            // The pixel is drawn at the cursor before the base call advances it, so the first step
            // paints (0, 0).
            return base.Iterate();
        }
    }
}
