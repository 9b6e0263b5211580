/*
 * Declares an internal Batch class that holds only a private enum naming three ways to send
 * geometry to OpenGL.
 */
using Tao.OpenGl;
using SdlDotNet.Graphics;


using Jalromex.Filing;
using Jalromex.Maths;
using Jalromex.Core;

namespace Jalromex.Drawing
{
    class Batch
    {
        private enum HardwareImplementation
        {
            ImmediateMode,
            VertexArray,
            VertexBufferObject
        }
    }
}
