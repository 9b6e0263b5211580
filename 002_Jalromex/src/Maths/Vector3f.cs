using System;

namespace Jalromex.Maths
{
	public struct Vector3f
	{
		public static Vector3f Zero
		{
			get { return mZero; }
		}
		public static Vector3f UnitZ
		{
			get { return mUnitZ; }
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

		public float Z
		{
			get { return mZ; }
			set { mZ = value; }
		}

		public Vector3f(float x, float y, float z)
		{
			mX = x;
			mY = y;
			mZ = z;
		}

		public Vector3f(float x, float y)
		{
			mX = x;
			mY = y;
			mZ = 0;
		}

		/// A unit vector in the XY plane pointing in the given direction
		public Vector3f(double directionRadians)
		{
			mX = (float)Math.Cos(directionRadians);
			mY = (float)Math.Sin(directionRadians);
			mZ = 0;
		}

		// Debug/logging support
		public override string ToString()
		{
			return "(" + this.X + "," + this.Y + "," + this.Z + ")";
		}

		public static Vector3f operator +(Vector3f lhs, Vector3f rhs)
		{
			return new Vector3f(lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z);
		}

		public static Vector3f operator -(Vector3f lhs, Vector3f rhs)
		{
			return new Vector3f(lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z);
		}

		public static Vector3f operator *(Vector3f lhs, float rhs)
		{
			return new Vector3f(lhs.X * rhs, lhs.Y * rhs, lhs.Z * rhs);
		}

		public static Vector3f operator /(Vector3f lhs, float rhs)
		{
			return new Vector3f(lhs.X / rhs, lhs.Y / rhs, lhs.Z / rhs);
		}

		public float Length
		{
			get
			{
				return (float)Math.Sqrt(LengthSquared);
			}
		}

		public float LengthSquared
		{
			get
			{
				return X*X + Y*Y + Z*Z;
			}
		}

		/// Normalise the vector to unit length. Returns the original length. Should never be called on a zero-length vector.
		public float Normalize()
		{
			float oldLength = Length;
			if (oldLength == 0.0f)
			{
				throw new MathsException("Trying to normalise a zero-length Vector3f");
			}

			X /= oldLength;
			Y /= oldLength;
			Z /= oldLength;

			return oldLength;
		}

		/// Calculate dot product
		public float DotProduct(Vector3f rhs)
		{
			return X * rhs.X + Y * rhs.Y + Z * rhs.Z;
		}

		/// Calculate cross product
		public Vector3f CrossProduct(Vector3f rhs)
		{
			return new Vector3f(Y * rhs.Z - Z * rhs.Y, Z * rhs.X - X * rhs.Z, X * rhs.Y - Y * rhs.X);
		}

		/// Returns the angle of the vector in the XY plane in radians between -pi and pi
		public float Direction
		{
			get
			{
				return (float)Math.Atan2(Y, X);
			}
		}

		public static explicit operator Vector3f(Vector2f v)
		{
			return new Vector3f(v.X, v.Y, 0);
		}

		public static explicit operator Vector2f(Vector3f v)
		{
			return new Vector2f(v.X, v.Y);
		}

		private static Vector3f mZero = new Vector3f(0f, 0f, 0f);
		private static Vector3f mUnitZ = new Vector3f(0f, 0f, 1f);

		private float mX;
		private float mY;
		private float mZ;
	}
}
