using System;

namespace Jalromex.Maths
{
	/// The six clipping planes of a projection matrix (OpenGL column-major layout)
	public class Frustum
	{
		public void GenerateFrom(Matrix m)
		{
			// Each plane is the fourth row of the matrix plus or minus one of the other rows
			mLeft = MakePlane(m, 0, 1);
			mRight = MakePlane(m, 0, -1);
			mBottom = MakePlane(m, 1, 1);
			mTop = MakePlane(m, 1, -1);
			mNear = MakePlane(m, 2, 1);
			mFar = MakePlane(m, 2, -1);
		}

		/// The left and right edges of the view at the given height and depth
		public void GetXBounds(float y, float z, ref float left, ref float right)
		{
			left = mLeft.GetX(y, z);
			right = mRight.GetX(y, z);
		}

		/// The top and bottom edges of the view at the given x and depth
		public void GetYBounds(float x, float z, ref float top, ref float bottom)
		{
			top = mTop.GetY(x, z);
			bottom = mBottom.GetY(x, z);
		}

		public bool Contains(Vector3f point)
		{
			return mLeft.Side(point) >= 0 && mRight.Side(point) >= 0 &&
				mBottom.Side(point) >= 0 && mTop.Side(point) >= 0 &&
				mNear.Side(point) >= 0 && mFar.Side(point) >= 0;
		}

		private static Plane MakePlane(Matrix m, int row, float sign)
		{
			Plane p = new Plane();
			p.a = m[3] + sign * m[row];
			p.b = m[7] + sign * m[4 + row];
			p.c = m[11] + sign * m[8 + row];
			p.d = m[15] + sign * m[12 + row];
			return p;
		}

		private Plane mLeft;
		private Plane mRight;
		private Plane mBottom;
		private Plane mTop;
		private Plane mNear;
		private Plane mFar;
	}
}
