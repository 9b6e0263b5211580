using System;

namespace Jalromex.Maths
{
    /// <summary>
    /// A 128 bit storage class representing a quaternion. Includes a number of methods for conversion of angles and slerping.
    /// </summary>
    public struct Quaternion
    {
        private float mX;
        private float mY;
        private float mZ;
        private float mW;

        public float X { get { return mX; } set { mX = value; } }
        public float Y { get { return mY; } set { mY = value; } }
        public float Z { get { return mZ; } set { mZ = value; } }
        public float W { get { return mW; } set { mW = value; } }

        /// <summary>
        /// Construct the quaternion using xyz and w elements
        /// </summary>
        /// <param name="x">x element</param>
        /// <param name="y">y element</param>
        /// <param name="z">z element</param>
        /// <param name="w">w element</param>
        public Quaternion(float x, float y, float z, float w)
        {
            mX = x;
            mY = y;
            mZ = z;
            mW = w;
        }

        /// <summary>
        /// Construct the quaternion from a vector4f
        /// </summary>
        /// <param name="vec4">vector4f object to construct quaternion from</param>
        public Quaternion(Vector4f vec4)
        {
            mX = vec4.X;
            mY = vec4.Y;
            mZ = vec4.Z;
            mW = vec4.W;
        }


        /// <summary>
        /// Return a quaternion with the identity values
        /// </summary>
        public static Quaternion Identity
        {
            get
            {
                return new Quaternion(0.0f, 0.0f, 0.0f, 1.0f);
            }
        }

        /// <summary>
        /// Slerp from one quaternion to another
        /// </summary>
        /// <param name="a">Start</param>
        /// <param name="b">End</param>
        /// <param name="t">Time (0..1)</param>
        public static Quaternion Slerp(ref Quaternion a, ref Quaternion b, float t)
        {
            Quaternion q = new Quaternion();
            float omega = 0.0f, cosom = 0.0f, sinom = 0.0f, scalef = 0.0f, scalet = 0.0f;

            // The 4D dot product of the two quaternions, which equals cos(omega) for unit inputs.
            cosom = a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;

            // When cosom is near -1, the inputs are opposite. Acos would give pi and sin(omega)
            // near zero, so the else branch is taken.
            if ((1.0f + cosom) > Utils.EPSILON)
            {
                // When the inputs are nearly equal, sin(omega) is near zero. Plain linear weights
                // avoid dividing by it, and the result is not renormalised.
                if ((1.0f - cosom) > Utils.EPSILON)
                {
                    omega = (float)Math.Acos(cosom);
                    sinom = (float)Math.Sin(omega);
                    scalef = (float)Math.Sin((1.0f - t) * omega) / sinom;
                    scalet = (float)Math.Sin(t * omega) / sinom;
                }
                else
                {
                    scalef = 1.0f - t;
                    scalet = t;
                }

                q.X = (scalef) * a.X + scalet * b.X;
                q.Y = (scalef) * a.Y + scalet * b.Y;
                q.Z = (scalef) * a.Z + scalet * b.Z;
                q.W = (scalef) * a.W + scalet * b.W;
            }
            else
            {
                // (-y, x, -w, z) is perpendicular to b, since its dot product with b is zero. It
                // gives a direction to rotate through when a and b are opposite.
                q.X = -b.Y;
                q.Y = b.X;
                q.Z = -b.W;
                q.W = b.Z;

                // Weights follow a quarter circle. At t = 0.5, both equal sin(pi/4), about 0.7071.
                scalef = (float)Math.Sin((1.0f - t) * Math.PI / 2.0);
                scalet = (float)Math.Sin(t * Math.PI / 2.0);

                q.X = scalef * a.X + scalet * q.X;
                q.Y = scalef * a.Y + scalet * q.Y;
                q.Z = scalef * a.Z + scalet * q.Z;
                q.W = scalef * a.W + scalet * q.W;
            }

            return q;
        }

        /// <summary>
        /// Convert the specified 4x4 or 3x3 Rotation Matrix to a quaternion
        /// </summary>
        /// <param name="rotMatrix">Matrix to convert</param>
        public Quaternion(Matrix rotMatrix)
        {
            float qtTempFloat = 0.0f;
            Vector4f newquat = Vector4f.Zero;
            // The sum of the diagonal. When it is positive, sqrt(tr + 1) is at least 1, so the
            // next division is well conditioned. For identity, tr = 3, W = 1, the factor is 0.25
            // and X = Y = Z = 0.
            float tr = rotMatrix[0, 0] + rotMatrix[1, 1] + rotMatrix[2, 2];
            if (tr > 0.0f)
            {
                qtTempFloat = (float)Math.Sqrt(tr + 1.0f);
                newquat.W = qtTempFloat * 0.5f;
                qtTempFloat = 0.5f / qtTempFloat;
                // The index order matches ToMatrix4. There, [1,2] - [2,1] is 4wx, and multiplying
                // by 1/(4w) returns x. A round trip returns the quaternion, or its negation when w
                // was negative.
                newquat.X = (rotMatrix[1, 2] - rotMatrix[2, 1]) * qtTempFloat;
                newquat.Y = (rotMatrix[2, 0] - rotMatrix[0, 2]) * qtTempFloat;
                newquat.Z = (rotMatrix[0, 1] - rotMatrix[1, 0]) * qtTempFloat;
            }
            else
            {
                // The largest diagonal element sets the first component, which keeps the square
                // root away from small values. The table maps each index to the next cyclic axis:
                // 0 to 1, 1 to 2, 2 to 0.
                int[] qtAssistTable = { 1, 2, 0 };
                int qtAssistCounter = 0, qtI = 0, qtJ = 0, qtK = 0;
                if (rotMatrix[1, 1] > rotMatrix[0, 0])
                    qtAssistCounter = 1;
                if (rotMatrix[2, 2] > rotMatrix[qtAssistCounter, qtAssistCounter])
                    qtAssistCounter = 2;
                qtI = qtAssistTable[qtAssistCounter];
                qtJ = qtAssistTable[qtI];
                qtTempFloat = (float)Math.Sqrt(rotMatrix[qtAssistCounter, qtAssistCounter] - (rotMatrix[qtI, qtI] + rotMatrix[qtJ,
                qtJ]) + 1.0f);
                // The component for the largest diagonal is set first and the rest are derived
                // from it. Index 3 receives the w term.
                newquat[qtAssistCounter] = qtTempFloat * 0.5f;
                qtTempFloat = 0.5f / qtTempFloat;
                newquat[3] = (rotMatrix[qtI, qtJ] - rotMatrix[qtJ, qtI]) * qtTempFloat;
                newquat[qtI] = (rotMatrix[qtAssistCounter, qtI] + rotMatrix[qtI, qtAssistCounter]) * qtTempFloat;
                newquat[qtJ] = (rotMatrix[qtAssistCounter, qtJ] + rotMatrix[qtJ, qtAssistCounter]) * qtTempFloat;
            }

            // Assigns the whole struct at once, which initialises every field as a struct
            // constructor requires.
            this = new Quaternion(newquat);     
        }


        /// <summary>
        /// Convert this quaternion to an axis-angle representation
        /// </summary>
        /// <param name="axis">Vector to be set as the normal of the quaternion</param>
        /// <param name="radians">Angle to be set in radians representing the quaternion</param>
        public void ToAxisAngle(ref Vector3f axis, ref float radians)
        {
            // For a unit quaternion, 1 - w^2 is sin^2 of the half angle. When it is zero or below,
            // there is no rotation, so X is reported as the axis. This also avoids dividing by
            // zero and calling Acos above 1. For w = 0.7071, scale = 0.5 and radians = pi/2.
            float scale = 1.0f - mW * mW;

            if (scale <= 0.0f)
            {
                axis.X = 1.0f;
                axis.Y = axis.Z = 0.0f;
                radians = 0.0f;
            }
            else
            {
                float inverse = 1.0f / (float)Math.Sqrt(scale);

                axis.X = mX * inverse;
                axis.Y = mY * inverse;
                axis.Z = mZ * inverse;
                radians = 2.0f * (float)Math.Acos(mW);
            }
        }

        /// <summary>
        /// Build a 4x4 matrix from this quaternion
        /// </summary>
        /// <returns>4x4 matrix representing rotation from quaternion</returns>
        public Matrix ToMatrix4()
        {
            float wx, wy, wz, xx, yy, yz, zz, xy, xz;
            // Doubled components make each product below twice the plain product, for example xy =
            // 2xy. This is the factor the rotation formula needs.
            float x2 = mX + mX;
            float y2 = mY + mY;
            float z2 = mZ + mZ;

            xx = mX * x2;
            xy = mX * y2;
            xz = mX * z2;

            yy = mY * y2;
            yz = mY * z2;
            zz = mZ * z2;

            wx = mW * x2;
            wy = mW * y2;
            wz = mW * z2;

            // The rotation occupies the top-left 3x3 block. Translation is zero and [3,3] is 1.
            Matrix m4x4 = new Matrix();
            m4x4[0, 0] = 1.0f - (yy + zz);
            m4x4[0, 1] = xy + wz;
            m4x4[0, 2] = xz - wy;
            m4x4[0, 3] = 0.0f;

            m4x4[1, 0] = xy - wz;
            m4x4[1, 1] = 1.0f - (xx + zz);
            m4x4[1, 2] = yz + wx;
            m4x4[1, 3] = 0.0f;

            m4x4[2, 0] = xz + wy;
            m4x4[2, 1] = yz - wx;
            m4x4[2, 2] = 1.0f - (xx + yy);
            m4x4[2, 3] = 0.0f;

            m4x4[3, 0] = 0.0f;
            m4x4[3, 1] = 0.0f;
            m4x4[3, 2] = 0.0f;
            m4x4[3, 3] = 1.0f;
            return m4x4;
        }
    }
}
