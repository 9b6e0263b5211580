/*
 * Names drawing primitive kinds, from points to quads, numbered 0 through 6.
 */
using Jalromex.Maths;

namespace Jalromex.Drawing
{
    enum PrimitiveType
    {
        Points	    = 0x0000,
        Lines		= 0x0001,
        LineStrips  = 0x0002,
        Triangles	= 0x0003,
        TriangleStrips = 0x0004,
        TriangleFans = 0x0005,
        Quads        = 0x0006,
    };
}
