/*
 * Four-float vector with public fields that can also be indexed 0 to 3.
 */
using System;

namespace Jalromex.Maths
{
	public struct Vector4f
	{
		public static Vector4f Zero
		{
			// Each call returns a fresh default struct with all four components zero.
			get { return new Vector4f(); }
		}

		public float X;
		public float Y;
		public float Z;
		public float W;

		public float this[int i]
		{
			get
			{
				// Index 0 to 3 maps to X, Y, Z, W in that order; any other index throws.
				switch (i)
				{
					case 0: return X;
					case 1: return Y;
					case 2: return Z;
					case 3: return W;
					default:
						throw new IndexOutOfRangeException("Trying to access out of range in Vector4f");
				}
			}
			set
			{
				switch (i)
				{
					case 0: X = value; break;
					case 1: Y = value; break;
					case 2: Z = value; break;
					case 3: W = value; break;
					default:
						throw new IndexOutOfRangeException("Trying to access out of range in Vector4f");
				}
			}
		}
	}
}
