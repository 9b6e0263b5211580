/*
 * Keeps a 4x4 float transform in a 16-element array that starts as identity and is read or written
 * through flat or row/column indexers. The [i, j] indexer maps to element i*4+j, and the product,
 * LoadTranslation and Rotate all follow that layout. Rotate overwrites all 16 entries, while
 * LoadTranslation touches only the translation slots, so call Rotate before LoadTranslation to
 * keep both.
 */
using System;

namespace Jalromex.Maths
{
    public class Matrix
    {
        /// <summary>
        /// Returns the instance's own backing array, so writes through it change this matrix.
        /// </summary>
        public float[] Data
        {
            get { return mData; }
        }
        public float[] mData = new float[]{ 
            1, 0, 0, 0,
            0, 1, 0, 0,
            0, 0, 1, 0,
            0, 0, 0, 1};

        public Matrix()
        {
            
        }

        /// <summary>
        /// Copies the 16 values into this instance's own array, so later edits to either matrix do
        /// not affect the other.
        /// </summary>
        public Matrix(Matrix m)
        {
            for (int i = 0; i < 16; ++i)
            {
                mData[i] = m.mData[i];
            }
        }

        /// <summary>
        /// Reads the first 16 entries; a shorter array throws IndexOutOfRangeException.
        /// </summary>
        public Matrix(float[] m)
        {
            for (int i = 0; i < 16; ++i)
            {
                mData[i] = m[i];
            }
        }

        public void SetIdentity()
        {
            mData[0] = 1;
            mData[4] = 0;
            mData[8] = 0;
            mData[12] = 0;
            mData[1] = 0;
            mData[5] = 1;
            mData[9] = 0;
            mData[13] = 0;
            mData[2] = 0;
            mData[6] = 0;
            mData[10] = 1;
            mData[14] = 0;
            mData[3] = 0;
            mData[7] = 0;
            mData[11] = 0;
            mData[15] = 1;
        }

        /// <summary>
        /// Writes elements 12, 13 and 14, which are this[3,0], this[3,1] and this[3,2]; the rest of
        /// the matrix is left as it was.
        /// </summary>
        public void LoadTranslation(Vector3f translation)
        {
            mData[12] = translation.X;
            mData[13] = translation.Y;
            mData[14] = translation.Z;
        }

        /// <summary>
        /// Element [j,i] is the dot product of row j of a with column i of b, so a*b and b*a
        /// generally differ.
        /// </summary>
        public static Matrix operator *(Matrix a, Matrix b)
        {
            Matrix c = new Matrix();
            for (int j = 0; j < 4; ++j)
            {
                for (int i = 0; i < 4; ++i)
                {
                    c[j, i] = a[j, 0] * b[0, i] + a[j, 1] * b[1, i] + a[j, 2] * b[2, i] + a[j, 3] * b[3, i];
                }
            }
            return c;
        }

        public float this[int i]
        {
            get
            {
                return mData[i];
            }
            set
            {
                mData[i] = value;
            }
        }

        public float this[int i, int j]
        {
            get
            {
                return mData[i * 4 + j];
            }
            set
            {
                mData[i * 4 + j] = value;
            }
        }

        /// <summary>
        /// Builds a rotation of angle radians about axis; the result is a pure rotation only if
        /// axis has length 1. Row 3 is reset to 0,0,0,1, which discards any earlier translation.
        /// </summary>
        public void Rotate(Vector3f axis, float angle)
        {
            float x = axis.X;
            float y = axis.Y;
            float z = axis.Z;
            float c = (float)System.Math.Cos((double)angle);
            float s = (float)System.Math.Sin((double)angle);
            this[0, 0] = x * x * (1.0f - c) + c;
            this[0, 1] = x * y * (1.0f - c) + z * s;
            this[0, 2] = x * z * (1.0f - c) - y * s;
            this[0, 3] = 0.0f;
            this[1, 0] = y * x * (1.0f - c) - z * s;
            this[1, 1] = y * y * (1.0f - c) + c;
            this[1, 2] = y * z * (1.0f - c) + x * s;
            this[1, 3] = 0.0f;
            this[2, 0] = z * x * (1.0f - c) + y * s;
            this[2, 1] = z * y * (1.0f - c) - x * s;
            this[2, 2] = z * z * (1.0f - c) + c;
            this[2, 3] = 0.0f;
            this[3, 0] = 0.0f;
            this[3, 1] = 0.0f;
            this[3, 2] = 0.0f;
            this[3, 3] = 1.0f;
        }
    }
}
