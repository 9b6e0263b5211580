/*
 * Walks all four directions clockwise once, back to UP, and checks each turn and flip against
 * Direction4's direction vectors.
 */
using System;
using Jalromex.Core;
using Jalromex.Maths;
using Xunit;

namespace Tests.Engine
{
	public class DirectionTests
	{
		[Fact]
		public void RotatingClockwiseTurnsTheScreenVectorAQuarterTurn()
		{
			Direction dir = Direction.UP;
			for (int i = 0; i < 4; ++i)
			{
				Vector2f v = Direction4.DirectionAsVector(dir);
				Direction next = Direction4.RotateDirectionClockwise(dir);
				Vector2f w = Direction4.DirectionAsVector(next);

				// y points down the screen, so clockwise takes (x, y) to (-y, x)
				Assert.Equal(-v.Y, w.X);
				Assert.Equal(v.X, w.Y);
				// Each clockwise step must also undo an anticlockwise one, and two clockwise steps
				// must equal a flip.
				Assert.Equal(dir, Direction4.RotateDirectionAntiClockwise(next));
				Assert.Equal(Direction4.FlipDirection(dir), Direction4.RotateDirectionClockwise(next));
				dir = next;
			}
			Assert.Equal(Direction.UP, dir);

			// CompassDir.North gives the same vector as UP. NONE has no vector, so asking for it
			// throws.
			Assert.Equal(Direction4.DirectionAsVector(Direction.UP), Direction4.DirectionAsVector(CompassDir.North));
			Assert.Equal(CompassDir.West, Direction4.FlipDirection(CompassDir.East));
			Assert.Throws<Exception>(() => Direction4.DirectionAsVector(Direction.NONE));
		}
	}
}
