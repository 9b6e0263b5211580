/*
 * A mutable two-component float vector value type that provides arithmetic operators, length and
 * normalisation, angle conversion, distance to a point or rectangle, reflection and snapping to an
 * eight-way grid direction. Normalize is the shared step behind NormalizedVersion, the Length
 * setter and the Direction getter, so all of these throw MathsException on a zero vector. Because
 * it is a struct, NormalizedVersion and Direction work on a copy and leave the original unchanged.
 */
using System;
using System.Drawing;
using Jalromex.Core;

namespace Jalromex.Maths
{
	public struct Vector2f
	{
		public static Vector2f Zero
		{
			get { return mZero; }
		}
		public static Vector2f Up
		{
			get { return mUp;}
		}
		public static Vector2f Down
		{
			get { return mDown; }
		}
		public static Vector2f Left
		{
			get { return mLeft; }
		}
		public static Vector2f Right
		{
			get { return mRight; }
		}
		public static Vector2f UnitX
		{
			get { return mUnitX; }
		}
		public static Vector2f UnitY
		{
			get { return mUnitY; }
		}
		public static Vector2f Unit
		{
			get { return mUnit; }
		}

		public float X
		{
			get { return mX; }
			set { mX = value; }
		}

		public float Y
		{
			get { return mY; }
			set { mY = value; }
		}

		/// <summary>
		/// Index 0 is X and index 1 is Y. Any other index throws IndexOutOfRangeException.
		/// </summary>
		public float this[int i]
		{
			get
			{
				switch (i)
				{
					case 0:
						return mX;
					case 1:
						return mY;
					default:
						throw new IndexOutOfRangeException("Trying to access out of range in Vector class");
				}
			}
			set
			{
				switch (i)
				{
					case 0:
						mX = value;
						break;
					case 1:
						mY = value;
						break;
					default:
						throw new IndexOutOfRangeException("Trying to access out of range in Vector class");
				}
			}
		}

		public Vector2f(float x, float y)
		{
			mX = x;
			mY = y;        
		}

		/// <summary>
		/// Each case normalises the vector first because GetEightWayGridDir compares X against
		/// unit-circle cosines.
		/// </summary>
		public static void UnitTests()
		{
			Vector2f v = new Vector2f(100, 1); v = v.NormalizedVersion();
			Utils.Assert(v.GetEightWayGridDir() == new Vector2i(1, 0));

			v = new Vector2f(100, 120); v = v.NormalizedVersion();
			Utils.Assert(v.GetEightWayGridDir() == new Vector2i(1, 1));

			v = new Vector2f(5, 100); v = v.NormalizedVersion();
			Utils.Assert(v.GetEightWayGridDir() == new Vector2i(0, 1));

			v = new Vector2f(-100, 100); v = v.NormalizedVersion();
			Utils.Assert(v.GetEightWayGridDir() == new Vector2i(-1, 1));

			v = new Vector2f(-100, 1); v = v.NormalizedVersion();
			Utils.Assert(v.GetEightWayGridDir() == new Vector2i(-1, 0));

			v = new Vector2f(100, -100); v = v.NormalizedVersion();
			Utils.Assert(v.GetEightWayGridDir() == new Vector2i(1, -1));

			v = new Vector2f(100, -100000); v = v.NormalizedVersion();
			Utils.Assert(v.GetEightWayGridDir() == new Vector2i(0, -1));

			v = new Vector2f(-100, -100); v = v.NormalizedVersion();
			Utils.Assert(v.GetEightWayGridDir() == new Vector2i(-1, -1));
		}

		/// <summary>
		/// Builds a unit vector from an angle. For example, π/2 gives roughly (0,1).
		/// </summary>
		public Vector2f(double directionRadians)
		{
			mX = (float)Math.Cos(directionRadians);
			mY = (float)Math.Sin(directionRadians);
		}

		public Vector2f(Vector2f rhs)
		{
			mX = rhs.mX;
			mY = rhs.mY;
		}

		// Debug/logging support
		public override string ToString()
		{
			return "(" + this.X + "," + this.Y + ")";
		}

		public static Vector2f operator +(Vector2f lhs, Vector2f rhs)
		{
			return new Vector2f(lhs.X + rhs.X, lhs.Y + rhs.Y);
		}

		public static Vector2f operator -(Vector2f inVec)
		{
			return new Vector2f(-inVec.X, -inVec.Y);
		}

		public static Vector2f operator -(Vector2f lhs, Vector2f rhs)
		{
			return new Vector2f(lhs.X - rhs.X, lhs.Y - rhs.Y);
		}

		public static Vector2f operator *(Vector2f lhs, float rhs)
		{
			return new Vector2f(lhs.X * rhs, lhs.Y * rhs);
		}

		public static Vector2f operator /(Vector2f lhs, float rhs)
		{
			return new Vector2f(lhs.X / rhs, lhs.Y / rhs);
		}

		public static Vector2f operator *(float lhs, Vector2f rhs)
		{
			return rhs * lhs;
		}

		public float Length
		{
			get
			{
				return (float)Math.Sqrt(LengthSquared);
			}
			set
			{
				// A zero vector has no direction to scale along, so it throws instead of
				// normalising. For example, (3,4) set to length 10 normalises to (0.6,0.8) and
				// then becomes (6,8).
				if (Length == 0)
				{
					throw new MathsException("Trying to set the length of a zero-length (no direction) Vector2f");
				}

				Normalize();
				this = this * value;

				return;
			}
		}

		public float LengthSquared
		{
			get
			{
				return X*X + Y*Y;
			}
		}

		public bool IsZero()
		{
			return X == 0 && Y == 0;
		}

		/// Return a new normalized version
		public Vector2f NormalizedVersion()
		{
			// Copies the struct so that only the copy is normalised.
			Vector2f v = this;
			v.Normalize();
			return v;
		}

		/// Normalise the vector to unit length. Returns the original length. Should never be called on a zero-length vector.
		public float Normalize()
		{
			// For example, (3,4) becomes (0.6,0.8) and the call returns 5.
			float oldLength = Length;
			if (oldLength == 0.0f)
			{
				throw new MathsException("Trying to normalise a zero-length Vector2f");
			}

			X /= oldLength;
			Y  /= oldLength;
			
			return oldLength;
		}

		/// Return a perpendicular vector
		public Vector2f ArbitraryPerpendicular()
		{
			// (x,y) * (-y,x)
			return new Vector2f(-Y, X);
		}

		/// Return a perpendicular vector obeying the 'right-hand rule'
		public Vector2f PerpendicularRight()
		{
			// The vector is lifted to 3D, crossed with the Z axis and then cast back to 2D.
			Vector3f z = ((Vector3f)this).CrossProduct(Vector3f.UnitZ);
			return (Vector2f)z;
		}
		
		/// Calculate dot product
		public float DotProduct(Vector2f rhs)
		{
			return X * rhs.X + Y * rhs.Y;
		}
		
		/// Zero all elements in the vector
		public void SetZero()
		{
			X = 0;
			Y = 0;
		}

		/// Returns a cardinal angle for a directional vector in posh radians between -pi and pi
		public float Direction
		{
			get
			{				
				// Make a local normalized copy so we don't mess around with *this
				Vector2f v = new Vector2f(this);
				// Normalising this copy throws on a zero vector. The result of Atan2 lies in the
				// range -π to π.
				v.Normalize();
				return (float)Math.Atan2(v.Y, v.X);
			}
			set
			{
				// Replaces the vector with a unit vector at the given angle, so any previous
				// length is lost.
				mX = (float)Math.Cos(value);
				mY = (float)Math.Sin(value);
			}
		}

		/// Cast to a Vector2i by truncating towards zero
		public static explicit operator Vector2i(Vector2f floatVector)
		{
			// For example, (1.9, -1.9) becomes (1, -1).
			return new Vector2i((int)floatVector.X, (int)floatVector.Y);
		}

		/// Get a point between two others. Returns 'a' when s== 0.0f; returns 'b' when s==1.0f
		public static Vector2f Lerp(Vector2f a, Vector2f b, float s)
		{
			// For example, a=(0,0), b=(4,2) and s=0.5 gives (2,1). Values of s outside 0..1
			// extrapolate beyond the two points.
			return a + (b - a) * s;
		}

		public float DistanceTo(Vector2f pos)
		{
			Segment2f seg = new Segment2f(this, pos);
			return seg.Length;
		}

		public float DistanceTo(RectangleF rect)
		{
			Segment2f line;
			// Treats Top as the smaller Y. A point beyond a corner measures to that corner, a
			// point beside an edge measures the gap along one axis, and a point inside returns 0.
			// For example, point (0,0) against a rectangle at (2,3) goes to corner (2,3), giving
			// about 3.61.
			if (mX < rect.Left)
			{
				if (mY < rect.Top)
				{
					line = new Segment2f(this, new Vector2f(rect.Left, rect.Top));
					return line.Length;
				}
				else if (mY > rect.Bottom)
				{
					line = new Segment2f(this, new Vector2f(rect.Left, rect.Bottom));
					return line.Length;
				}
				else
				{
					return rect.Left - mX;
				}
			}
			else if (mX > rect.Right)
			{
				if (mY < rect.Top)
				{
					line = new Segment2f(this, new Vector2f(rect.Right, rect.Top));
					return line.Length;
				}
				else if (mY > rect.Bottom)
				{
					line = new Segment2f(this, new Vector2f(rect.Right, rect.Bottom));
					return line.Length;
				}
				else
				{
					return mX - rect.Right;
				}
			}
			else
			{
				if (mY < rect.Top)
				{
					return rect.Top - mY;
				}
				else if (mY > rect.Bottom)
				{
					return mY - rect.Bottom;
				}
				else
				{
					return 0;
				}
			}
		}

		public void Reflect(Vector2f Normal)
		{
			// Computes v - 2(v·n)n, which mirrors the vector across the normal when the normal is
			// unit length. For example, v=(1,-1) and n=(0,1) gives (1,1).
			this = this - 2f * (Normal * DotProduct(Normal));
		}

		public Vector2i GetEightWayGridDir()
		{
			int nextX;
			int nextY;

			// Work out where we are in terms of unit vector space.
			// HalfAngleWidth is half the width of a single direction 'hit' zone
			double halfAngleWidth = (Math.PI / 4) / 2;

			// Picks the column from X alone, using the cosines of 22.5°, 67.5°, 112.5° and 157.5°
			// (about 0.924, 0.383, -0.383 and -0.924). This expects a unit vector. For example,
			// normalised (100,120) has X≈0.64, which gives (1,1).
			if (X > Math.Cos(halfAngleWidth))
			{
				nextX = 1;
				nextY = 0;
			}
			else if (X > Math.Cos(halfAngleWidth * 3))
			{
				nextX = 1;
				nextY = 1;
			}
			else if (X > Math.Cos(halfAngleWidth * 5))
			{
				nextX = 0;
				nextY = 1;
			}
			else if (X > Math.Cos(halfAngleWidth * 7))
			{
				nextX = -1;
				nextY = 1;
			}
			else
			{
				nextX = -1;
				nextY = 0;
			}

			// Determine which Y to use
			if (Y < 0)
			{
				nextY = -nextY;
			}

			return new Vector2i(nextX, nextY);
		}

		private static Vector2f mZero = new Vector2f(0f, 0f);
		private static Vector2f mUp = new Vector2f(0f, 1f);
		private static Vector2f mDown = new Vector2f(0f, -1f);
		private static Vector2f mLeft = new Vector2f(-1f, 0f);
		private static Vector2f mRight = new Vector2f(1f, 0f);

		private static Vector2f mUnitX = new Vector2f(1f, 0f);
		private static Vector2f mUnitY = new Vector2f(0f, 1f);
		private static Vector2f mUnit = new Vector2f(1f, 1f);

		private float mX;
		private float mY;
	}
}
