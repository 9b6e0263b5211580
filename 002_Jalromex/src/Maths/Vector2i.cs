/*
 * Integer 2D vector with arithmetic, value equality and conversions to and from System.Drawing's
 * Point and Size.
 */
using System;
using System.Drawing;

namespace Jalromex.Maths
{
	public struct Vector2i
	{
		public int X
		{
			get { return mX; }
			set { mX = value; }
		}

		public int Y
		{
			get { return mY; }
			set { mY = value; }
		}

		public Vector2i(int x, int y)
		{
			mX = x;
			mY = y;
		}

		public Vector2i(Vector2i rhs)
		{
			mX = rhs.mX;
			mY = rhs.mY;
		}

		// Debug/logging support
		public override string ToString()
		{
			return "(" + this.X + "," + this.Y + ")";
		}

		public float Length
		{
			// Only the square root is taken in floating point; the squares are summed as ints.
			get { return (float)Math.Sqrt(X * X + Y * Y); }
		}

		public Point GetAsPoint()
		{
			return new Point(X, Y);
		}

		public static Vector2i operator +(Vector2i lhs, Vector2i rhs)
		{
			return new Vector2i(lhs.X + rhs.X, lhs.Y + rhs.Y);
		}

		public static Vector2i operator -(Vector2i lhs, Vector2i rhs)
		{
			return new Vector2i(lhs.X - rhs.X, lhs.Y - rhs.Y);
		}

		public static bool operator ==(Vector2i lhs, Vector2i rhs)
		{
			return lhs.X == rhs.X && lhs.Y == rhs.Y;
		}

		public static bool operator !=(Vector2i lhs, Vector2i rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object obj)
		{
			// Only a boxed Vector2i can be equal, compared by components like ==.
			return obj is Vector2i && this == (Vector2i)obj;
		}

		public override int GetHashCode()
		{
			// Moves X into the upper bits before mixing in Y; (1,2) gives 65536 ^ 2 = 65538.
			// Vectors equal under == always hash alike.
			return X * 65536 ^ Y;
		}

		/// <summary>
		/// Implicit, because Point holds the same two ints; the conversions back are explicit.
		/// </summary>
		public static implicit operator Point(Vector2i v)
		{
			return new Point(v.X, v.Y);
		}

		public static explicit operator Vector2i(Point p)
		{
			return new Vector2i(p.X, p.Y);
		}

		public static explicit operator Vector2i(Size s)
		{
			// Width becomes X and Height becomes Y.
			return new Vector2i(s.Width, s.Height);
		}

		private int mX;
		private int mY;
	}
}
