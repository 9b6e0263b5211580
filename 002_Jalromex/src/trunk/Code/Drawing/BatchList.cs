/*
 * Declares an empty abstract internal class in the drawing namespace.
 */
using Tao.OpenGl;
using SdlDotNet.Graphics;

namespace Jalromex.Drawing
{
    abstract class BatchList
    {
    }
}
