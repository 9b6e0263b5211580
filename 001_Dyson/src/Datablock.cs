/*
 * Plain value struct pairing an X/Y position with an angle and a distance.
 */
using Jalromex.Maths;

namespace ProcGenGame.Generation
{
    public struct Datablock
    {
        public float X;
        public float Y;
        public float Angle;
        public float Distance;
    }
}
