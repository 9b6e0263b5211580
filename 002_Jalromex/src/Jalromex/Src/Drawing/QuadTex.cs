using Jalromex.Maths;

namespace Jalromex.Drawing
{
    /// <summary>
    /// A textured quad: four corners at depth Z, and two sets of texture coordinates for them.
    /// </summary>
    public class QuadTex
    {
        public Vector2f P1, P2, P3, P4;
        public float Z;
        public Vector2f T1, T2, T3, T4;
        public Vector2f T1p, T2p, T3p, T4p;
    }
}
