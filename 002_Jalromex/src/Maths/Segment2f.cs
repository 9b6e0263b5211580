using System;

namespace Jalromex.Maths
{
	/// A 2D line segment between two points
	public struct Segment2f
	{
		public Vector2f Start
		{
			get { return mStart; }
			set { mStart = value; }
		}

		public Vector2f End
		{
			get { return mEnd; }
			set { mEnd = value; }
		}

		public Segment2f(Vector2f start, Vector2f end)
		{
			mStart = start;
			mEnd = end;
		}

		public float Length
		{
			get { return (mEnd - mStart).Length; }
		}

		/// True if any part of the segment lies within the circle
		public bool Intersects(Circle circle)
		{
			Vector2f dir = mEnd - mStart;
			float t = 0;
			if (dir.LengthSquared > 0)
			{
				t = (circle.Position - mStart).DotProduct(dir) / dir.LengthSquared;
				Utils.Clamp(ref t, 0, 1);
			}
			Vector2f closest = mStart + dir * t;
			return (circle.Position - closest).LengthSquared <= circle.Radius * circle.Radius;
		}

		public bool Intersects(Segment2f other)
		{
			Vector2f intersection = Vector2f.Zero;
			return Intersects(other, ref intersection);
		}

		/// True if the two segments cross; the crossing point is returned in intersection
		public bool Intersects(Segment2f other, ref Vector2f intersection)
		{
			Vector2f r = mEnd - mStart;
			Vector2f s = other.mEnd - other.mStart;
			float denominator = r.X * s.Y - r.Y * s.X;
			if (denominator == 0)
			{
				// Parallel segments never cross at a single point
				return false;
			}

			Vector2f diff = other.mStart - mStart;
			float t = (diff.X * s.Y - diff.Y * s.X) / denominator;
			float u = (diff.X * r.Y - diff.Y * r.X) / denominator;
			if (t < 0 || t > 1 || u < 0 || u > 1)
			{
				return false;
			}

			intersection = mStart + r * t;
			return true;
		}

		private Vector2f mStart;
		private Vector2f mEnd;
	}
}
