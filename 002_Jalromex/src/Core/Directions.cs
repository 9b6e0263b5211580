using System;
using System.Drawing;
using Jalromex.Maths;

namespace Jalromex.Core
{
    /// <summary>
    /// Defines 4 compass directions, so NORTH points up, SOUTH points down, EAST points right, and WEST points left
    /// </summary>
    public struct Direction4
    {
        /// <returns>A directional indicator that points in the direction of the specified compass heading</returns>
        public static Vector2f DirectionAsVector(CompassDir dir)
        {
            // The cast maps by numeric value, so each CompassDir must share its number with the
            // matching Direction.
            return DirectionAsVector((Direction)dir);
        }

        /// <returns>A directional indicator that points in the specified direction.</returns>
        public static Vector2f DirectionAsVector(Direction dir)
        {
            // Y grows downward here: DOWN is +1 and UP is -1.
            switch (dir) {
                case Direction.DOWN:
                    return new Vector2f(0.0f, 1.0f);
                case Direction.UP:
                    return new Vector2f(0.0f, -1.0f);
                case Direction.LEFT:
                    return new Vector2f(-1.0f, 0.0f);
                case Direction.RIGHT:
                    return new Vector2f(1.0f, 0.0f);
                default:
                    throw new Exception("Bad supplied direction");
            }
        }

        /// <returns>A Size of 1 in the given direction's x/y components respectively.</returns>
        public static Size DirectionAsSize(Direction dir)
        {
            switch (dir) {
                case Direction.DOWN:
                    return new Size(0, 1);
                case Direction.UP:
                    return new Size(0, -1);
                case Direction.LEFT:
                    return new Size(-1, 0);
                case Direction.RIGHT:
                    return new Size(1, 0);
                default:
                    throw new Exception("Bad supplied direction");
            }
        }

        /// <returns>The direction that points in the opposite direction to the given one</returns>
        public static CompassDir FlipDirection(CompassDir dir)
        {
            // This relies on the same shared numbering in both directions of the cast.
            return (CompassDir)FlipDirection((Direction)dir);
        }

        /// <returns>The direction that points in the opposite direction to the given one</returns>
        public static Direction FlipDirection(Direction dir)
        {
            switch (dir) {
                case Direction.DOWN:
                    return Direction.UP;
                case Direction.UP:
                    return Direction.DOWN;
                case Direction.LEFT:
                    return Direction.RIGHT;
                case Direction.RIGHT:
                    return Direction.LEFT;
                default:
                    throw new Exception("Bad supplied direction");
            }
        }

        /// <returns>Either Direction.LEFT or Direction.RIGHT, depending on whether the vector is 
        /// closest to pointing left or pointing right. Excludes the possibility of being up or down.</returns>
        public static Direction VectorIsLeftOrRight(Vector2f vec)
        {
            // X exactly 0, including a zero vector, counts as RIGHT.
            if (vec.X < 0.0) {
                return Direction.LEFT;
            } else {
                return Direction.RIGHT;
            }
        }

        /// <returns>Either Direction.UP or Direction.DOWN, depending on whether the vector is 
        /// closest to pointing up or pointing down. Excludes the possibility of being left or right.</returns>
        public static Direction VectorIsUpOrDown(Vector2f vec)
        {
            // Y exactly 0 counts as DOWN.
            if (vec.Y < 0.0) {
                return Direction.UP;
            } else {
                return Direction.DOWN;
            }
        }

        /// <returns>A directional indicator that points in the specified direction.</returns>
        public static Vector2f VectorFromDirection(Direction dir)
        {
            // This gives the same vectors as DirectionAsVector(Direction), so change the two
            // together.
            switch (dir) {
                case Direction.DOWN:
                    return new Vector2f(0.0f, 1.0f);
                case Direction.UP:
                    return new Vector2f(0.0f, -1.0f);
                case Direction.LEFT:
                    return new Vector2f(-1.0f, 0.0f);
                case Direction.RIGHT:
                    return new Vector2f(1.0f, 0.0f);
                default:
                    throw new Exception("Bad supplied direction");
            }
        }

        /// <returns>The horizontal direction of travel (i.e. -1 or 1) indicated by a direction
        /// in Sprite DIRregions</returns>
        public static int DirectionAsHorizontalSign(Direction dir)
        {
            // Vertical directions give 0 rather than ±1.
            switch (dir) {
                case Direction.DOWN:
                    return 0;
                case Direction.UP:
                    return 0;
                case Direction.LEFT:
                    return -1;
                case Direction.RIGHT:
                    return 1;
                default:
                    throw new Exception("Bad supplied direction");
            }
        }

        /// <returns>The vertical direction of travel (i.e. -1 or 1) indicated by a direction
        /// in Sprite DIRregions</returns>
        public static int DirectionAsVerticalSign(Direction dir)
        {
            switch (dir) {
                case Direction.UP:
                    return -1;
                case Direction.DOWN:
                    return 1;
                case Direction.LEFT:
                    return 0;
                case Direction.RIGHT:
                    return 0;
                default:
                    throw new Exception("Bad supplied direction");
            }
        }

        public static Direction RotateDirectionClockwise(Direction dir)
        {
            // This assumes Direction values are 0 to 3 in clockwise order. Value 3 wraps to 0.
            int cast = (int)dir;
            cast++;
            if (cast > 3) cast = 0;            
            return (Direction)cast;
        }

        public static Direction RotateDirectionAntiClockwise(Direction dir)
        {
            int cast = (int)dir;
            cast--;
            // Value 0 wraps to 3.
            if (cast < 0) cast = 3;
            return (Direction)cast;
        }

        // Table containing circular directions in table_size^-1 degree increments
        public static float[] circularDirectionTableX = {
			0,  // North
			1,  // East
			0,  // South
			-1, // West
			0.7f,  // North East
			0.7f,  // South East 
			-0.7f, // South West
			-0.7f  // North West
		};

        /// <summary>
        /// Entries pair with circularDirectionTableX by index, and -1 means north because Y grows
        /// downward. Diagonals use ±0.7 on both axes, so their length is about 0.99, not exactly 1.
        /// </summary>
        public static float[] circularDirectionTableY = {
			-1,				
			0,  			
			1,  			
			0,
			-0.7f, 
			0.7f,
			0.7f,
			-0.7f
		};

        // Table containing grid directions in an eight-way 'adjacency' layout
        public static int[] eightWayDirTableX =
        {  
            0,
            1,
            1,
            1,
            0,
            -1,
            -1,
            -1
        };

        /// <summary>
        /// Entries pair with eightWayDirTableX by index, starting at (0,1). Each following index is
        /// the next neighbour around the ring, 45 degrees on: (1,1), (1,0), (1,-1) and so on.
        /// </summary>
        public static int[] eightWayDirTableY = 
        { 
            1,
            1,
            0,
            -1,
            -1,
            -1,
            0,
            1
        };
    }
}
