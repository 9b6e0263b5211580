using System;

namespace Jalromex.Maths
{
    /// <summary>
    /// Describes a 2D circle.
    /// </summary>
    public struct Circle
    {
        #region private data members
        private float mRadius; // the circle radius
        private Vector2f mPosition; // the circle center
        #endregion

        #region public properties
        /// <summary>
        /// The circle radius.
        /// </summary>
        public float Radius { get { return mRadius; } set { mRadius = value; } }
        /// <summary>
        /// The circle center.
        /// </summary>
        public Vector2f Position { get { return mPosition; } set { mPosition = value; } }
        /// <summary>
        /// The circle center X coordinate (convenient shortcut to Position.X).
        /// </summary>
        public float X { get { return mPosition.X; } set { mPosition.X = value; } }
        /// <summary>
        /// The circle center Y coordinate (convenient shortcut to Position.Y).
        /// </summary>
        public float Y { get { return mPosition.Y; } set {mPosition.Y = value; } }
        #endregion

        #region constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="position">The position of the circle center.</param>
        /// <param name="radius">The circle radius.</param>
        public Circle(Vector2f position, float radius)
        {
            mPosition = position;
            mRadius = radius;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="rhs">The object to copy.</param>
        public Circle(Circle rhs)
        {
            mPosition = rhs.mPosition;
            mRadius = rhs.mRadius;
        }

        #endregion

        #region public methods
        /// <summary>
        /// Returns true if this Circle entirely contains the point given.
        /// </summary>
        /// <param name="point">The point wanted to test.</param>
        /// <returns>True of the point is entirely within the circle. False otherwise.</returns>
        public bool Contains(Vector2f point)
        {
            // Strict comparison: a point exactly on the circumference counts as outside.
            return (point - mPosition).LengthSquared < mRadius * mRadius;
        }

        /// <summary>
        /// Returns true if the circle overlaps the rectangle, testing against the closest point of the rectangle.
        /// </summary>
        public bool Intersects(System.Drawing.RectangleF rect)
        {
            // Clamping the center into the rectangle gives the rectangle's closest point. If the
            // center is inside, that point is the center itself and the distance is zero.
            float x = X;
            float y = Y;
            if (x < rect.Left) x = rect.Left;
            if (x > rect.Right) x = rect.Right;
            if (y < rect.Top) y = rect.Top;
            if (y > rect.Bottom) y = rect.Bottom;

            float xDiff = x - X;
            float yDiff = y - Y;
            float diffLengthSquared = (xDiff * xDiff + yDiff * yDiff);
            float radiusSquared = Radius * Radius;
            if (diffLengthSquared < radiusSquared)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true if the circle overlaps the rectangle, testing against the closest point of the rectangle.
        /// </summary>
        public bool Intersects(System.Drawing.Rectangle rect)
        {
            // The cast truncates toward zero, so a center at X = -0.5 is tested as if at 0.
            int x = (int)X;
            int y = (int)Y;
            // Rectangle.Right and Bottom are X + Width and Y + Height, so the far edges are
            // included in the clamp.
            if (x < rect.Left) x = rect.Left;
            if (x > rect.Right) x = rect.Right;
            if (y < rect.Top) y = rect.Top;
            if (y > rect.Bottom) y = rect.Bottom;

            float xDiff = x - X;
            float yDiff = y - Y;
            float diffLengthSquared = (xDiff * xDiff + yDiff * yDiff);
            float radiusSquared = Radius * Radius;
            if (diffLengthSquared < radiusSquared)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true if the circle overlaps the rectangle, testing against the closest point of the rectangle.
        /// Also gives the correction vector and the penetration.
        /// </summary>
        public bool Intersects(System.Drawing.RectangleF rect, ref Vector2f correction, out float penetration)
        {
            // correction is only written on a hit. On a miss the caller's value is left as it was.
            float x = X;
            float y = Y;
            if (x < rect.Left) x = rect.Left;
            if (x > rect.Right) x = rect.Right;
            if (y < rect.Top) y = rect.Top;
            if (y > rect.Bottom) y = rect.Bottom;

            float xDiff = x - X;
            float yDiff = y - Y;
            float diffLengthSquared = (xDiff * xDiff + yDiff * yDiff);
            float radiusSquared = Radius * Radius;
            if (diffLengthSquared < radiusSquared)
            {
                // This is a difference of squared lengths, not a distance. Radius 2 with the
                // closest point at distance 1 gives 3.
                penetration = radiusSquared - diffLengthSquared;
                // Points from the closest rectangle point toward the center, which is the
                // direction that pushes the circle out.
                Vector2f v = new Vector2f(-xDiff, - yDiff);
                float length = (float)Math.Sqrt(diffLengthSquared);
                if (length > 0.01f)
                {
                    v.X /= length;
                    v.Y /= length;

                    // Scaled so the center ends up exactly Radius away from the closest point.
                    // Radius 2 at distance 0.5 gives a push of length 1.5.
                    v.X *= Radius - length;
                    v.Y *= Radius - length;

                    correction =v;
                }
                else
                {
                    // With the center on or inside the rectangle the direction is undefined, so
                    // the push falls back to +X by Radius.
                    v.X = Radius;
                    v.Y = 0;
                    correction = v;
                }

                return true;
            }
            else
            {
                penetration = 0;
                return false;
            }
        }
        #endregion
    }
}
