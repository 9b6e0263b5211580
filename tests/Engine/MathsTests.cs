/*
 * Checks the engine's geometry and rotation types against cases worked out by hand: segments
 * against boxes, boxes against boxes (overlap, intersection and union areas), circles against
 * rectangles, rotation matrices to quaternions and back, halfway slerp, and a plane's side test.
 * Each test builds its own values and only asserts on what the maths types return, so the tests
 * share no state.
 */
using System.Drawing;
using Jalromex.Maths;
using Xunit;

namespace Tests.Engine
{
	public class MathsTests
	{
		[Fact]
		public void SegmentThroughBoxWithBothEndsOutsideIntersectsIt()
		{
			// The two vectors are opposite corners; the area test below shows this, since
			// (0,0)-(10,10) against (5,5)-(20,15) gives areas that only corner pairs explain.
			BoundingBox2D box = new BoundingBox2D(new Vector2f(0, 0), new Vector2f(10, 10));

			// A horizontal line at y 5 that runs from left of the box to right of it counts as
			// intersecting, though neither end lies inside.
			Assert.True(box.Intersects(new Segment2f(new Vector2f(-5, 5), new Vector2f(15, 5))));
			Assert.True(box.Intersects(new Segment2f(new Vector2f(5, 5), new Vector2f(50, 50))));
			// The vertical line x = -5 stays left of the box over its whole length.
			Assert.False(box.Intersects(new Segment2f(new Vector2f(-5, -5), new Vector2f(-5, 20))));
			// A segment wholly inside, touching no edge, still intersects.
			Assert.True(box.Intersects(new Segment2f(new Vector2f(2, 2), new Vector2f(8, 8))));
		}

		[Fact]
		public void BoxIntersectionAndUnionSpanTheRightArea()
		{
			BoundingBox2D a = new BoundingBox2D(new Vector2f(0, 0), new Vector2f(10, 10));
			BoundingBox2D b = new BoundingBox2D(new Vector2f(5, 5), new Vector2f(20, 15));

			Assert.True(a.Intersects(b));
			// The overlap is (5,5)-(10,10), so 5 x 5 = 25; the union is the enclosing box
			// (0,0)-(20,15), so 20 x 15 = 300, not the sum of the two areas.
			Assert.Equal(25, a.Intersection(b).Area);
			Assert.Equal(300, a.Union(b).Area);
			Assert.False(a.Intersects(new BoundingBox2D(new Vector2f(11, 11), new Vector2f(12, 12))));
		}

		[Fact]
		public void BoxesIntersectWhenTheirRangesOverlapThoughNoCornerIsInTheOther()
		{
			BoundingBox2D small = new BoundingBox2D(new Vector2f(4, 4), new Vector2f(6, 6));
			BoundingBox2D wide = new BoundingBox2D(new Vector2f(-5, 4), new Vector2f(15, 6));

			// A box wholly inside another intersects it.
			Assert.True(small.Intersects(new BoundingBox2D(new Vector2f(0, 0), new Vector2f(10, 10))));
			// The wide box and the tall one cross like a plus sign: no corner of either lies in
			// the other, yet x ranges and y ranges both overlap.
			Assert.True(wide.Intersects(new BoundingBox2D(new Vector2f(4, -5), new Vector2f(6, 15))));
			// The x ranges still overlap, but y 4-6 and 7-15 do not, so there is no intersection.
			Assert.False(wide.Intersects(new BoundingBox2D(new Vector2f(4, 7), new Vector2f(6, 15))));
		}

		[Fact]
		public void CircleIntersectsRectangleByItsNearestPoint()
		{
			Circle c = new Circle(new Vector2f(0, 0), 5);

			// The rectangle's point nearest the centre is (3,3), at sqrt(18), about 4.24, inside
			// radius 5; from (4,4) it is sqrt(32), about 5.66, outside.
			Assert.True(c.Intersects(new Rectangle(3, 3, 10, 10)));
			Assert.False(c.Intersects(new Rectangle(4, 4, 10, 10)));
			Assert.True(c.Intersects(new RectangleF(-1, -1, 2, 2)));

			Vector2f correction = Vector2f.Zero;
			float penetration;
			// The nearest point of this strip is (4,0), 4 from the centre, so it overlaps; moved
			// to x 6 it lies 6 away and misses.
			Assert.True(c.Intersects(new RectangleF(4, -10, 10, 20), ref correction, out penetration));
			Assert.True(penetration > 0);
			Assert.False(c.Intersects(new RectangleF(6, -10, 10, 20), ref correction, out penetration));
		}

		[Theory]
		[InlineData(0f, 0f, 1f, 1.0f)]
		[InlineData(1f, 0f, 0f, 2.9f)]
		public void RotationMatrixTurnsIntoTheSameQuaternionRotation(float x, float y, float z, float angle)
		{
			Matrix m = new Matrix();
			m.Rotate(new Vector3f(x, y, z), angle);

			Quaternion q = new Quaternion(m);
			Vector3f axis = Vector3f.Zero;
			float radians = 0;
			q.ToAxisAngle(ref axis, ref radians);

			// The axis and angle read back from the quaternion, and the matrix rebuilt from it,
			// must match the original to three decimals.
			Assert.Equal(angle, radians, 3);
			Assert.Equal(x, axis.X, 3);
			Assert.Equal(y, axis.Y, 3);
			Assert.Equal(z, axis.Z, 3);
			Matrix back = q.ToMatrix4();
			for (int i = 0; i < 16; ++i)
			{
				Assert.Equal(m[i], back[i], 3);
			}
		}

		[Fact]
		public void SlerpHalfwayGivesHalfTheRotation()
		{
			Matrix m = new Matrix();
			m.Rotate(new Vector3f(0, 0, 1), 1.5f);
			Quaternion start = Quaternion.Identity;
			Quaternion end = new Quaternion(m);

			Quaternion half = Quaternion.Slerp(ref start, ref end, 0.5f);
			Vector3f axis = Vector3f.Zero;
			float radians = 0;
			half.ToAxisAngle(ref axis, ref radians);

			// Halfway from no rotation to 1.5 radians about z is 0.75 radians about the same axis.
			Assert.Equal(0.75f, radians, 3);
			Assert.Equal(1f, axis.Z, 3);
		}

		[Fact]
		public void PlaneTellsTheSideOfAPointAndSolvesForX()
		{
			// The plane is 2x + 0y + 0z - 4 = 0, that is x = 2, so y and z never change the side.
			Plane p = new Plane();
			p.a = 2;
			p.b = 0;
			p.c = 0;
			p.d = -4;

			// At (3,0,0) the expression is 2*3 - 4 = 2, positive; at (1,7,7) it is 2 - 4 = -2.
			Assert.True(p.Side(new Vector3f(3, 0, 0)) > 0);
			Assert.True(p.Side(new Vector3f(1, 7, 7)) < 0);
			Assert.Equal(2, p.GetX(5, 5));
			p.Normalise();
			// The test expects Normalise to scale the normal (2,0,0) to length 1, so the plane
			// becomes x - 2 = 0 and the side of (3,0,0) is exactly 1.
			Assert.Equal(1, p.Side(new Vector3f(3, 0, 0)), 5);
		}
	}
}
