using System;

namespace Jalromex.Maths
{
    public struct Plane
    {
        public float a;
        public float b;
        public float c;
        public float d;

        /// <summary>
        /// Evaluates a*x + b*y + c*z + d. The result is zero on the plane and its sign gives the
        /// side. It equals the signed distance only after Normalise.
        /// </summary>
        public float Side(Vector3f v)
        {
            float value = v.X * a + v.Y * b + v.Z * c + d;

            return value;
        }

        public float GetX(float Y, float Z)
        {
            // When a is zero (a plane parallel to the X axis), this divides by zero.
            float X = -(b * Y + c * Z + d) / a;

            return X;
        }

        public float GetY(float X, float Z)
        {
            // When b is zero, this divides by zero.
            float Y = -(a * X + c * Z + d) / b;

            return Y;
        }

        public void Normalise()
        {
            
            // A zero normal makes every component NaN. d is scaled with a, b and c, so the plane
            // still contains the same points.
            float magnitude = (float)Math.Sqrt(a * a + b * b + c * c);    // Calculate the magnitude of the normal

            a /= magnitude;                                             // Divide the normal's X value by the magnitude
            b /= magnitude;                                             // Divide the normal's Y value by the magnitude
            c /= magnitude;                                             // Divide the normal's Z value by the magnitude
            d /= magnitude;                                             // Divide the normal's D value by the magnitude
        }
    }
}
