/*
 * Fills a greyscale value-noise texture, one pixel per Iterate call. The constructor fills seven
 * grids of random values, each twice as coarse as the last. Each pixel averages one bilinear
 * sample from every grid and maps the result into the given min to max range.
 */
using System;
using System.Drawing;

namespace ProcGenGame.Generation
{
    class PerlinNoiseGenerator : TextureGenerator
    {
        const int NUM_LAYERS = 7;
        float[][,] mLayers;
        int mNumLayers;
        float mMin;
        float mRange;

        public PerlinNoiseGenerator(ref TextureResource t, int width, int height, float min, float max)
            : base(ref t, width, height, false)
        {
            mRange = max - min;
            mMin = min;

            mNumLayers = NUM_LAYERS;

            mLayers = new float[mNumLayers][,];

            for (int z = 0; z < mNumLayers; ++z)
            {
                // Cell size doubles per layer, from 2 up to 128 pixels; a 256-wide texture gives
                // grids from 128 cells wide down to 2.
                int h = z + 1;
                h = (int)Math.Pow(2, h);
                int w = mWidth / h;
                int t2 = mHeight / h;

                mLayers[z] = new float[w,t2];
                for (int x = 0; x < w; ++x)
                    for (int y = 0; y < t2; ++y)
                        mLayers[z][x, y] = (float)Game.GameRandom.NextDouble();
            }
        }

        float GetValue(int layer, int x, int y)
        {
            int h = layer + 1;
            h = (int)Math.Pow(2, h);
            int w = mWidth / h;
            int t = mHeight / h;

            int x1 = x / h;
            int y1 = y / h;

            // The fraction runs from 1/h to 1, not from 0: with h = 4 and x = 6, x1 is 1 and x2 is
            // (2 + 1) / 4 = 0.75.
            float x2 = ((float)(x % h) + 1f) / h;

            // Neighbour indices wrap with modulo, so the last cell blends toward the first and the
            // noise tiles.
            int u = (x1 + 1) % w;
            int v = (y1 + 1) % t;

            float x3 = mLayers[layer][x1, y1] + (mLayers[layer][u, y1] - mLayers[layer][x1, y1]) * x2;
            float x4 = mLayers[layer][x1, v] + (mLayers[layer][u, v] - mLayers[layer][x1, v]) * x2;

            float y2 = ((float)(y % h) + 1) / h;

            float result = x3 + (x4 - x3) * y2;

            return result;
        }

        
        public override bool Iterate()
        {
            if (mSurface.MustLock)
                mSurface.Lock();

            float val = 0f;
            for (int x = 0; x < mNumLayers; x++)
            {
                val += GetValue(x, mX, mY);
                
            }
            val /= mNumLayers;

            // The average lies in [0, 1), so val ends in [min, max); min below 0 or max above 1
            // gives a grey outside 0 to 255, which Color.FromArgb rejects with an exception.
            val = mMin + val * mRange;

            int c = (int)(val*255f);

            mSurface.Draw(new Point(mX, mY), Color.FromArgb(255, c, c, c));

            if (mSurface.MustLock)
                mSurface.Unlock();

            return base.Iterate();
        }
    }
}
