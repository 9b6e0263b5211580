// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
using Tao.Sdl;

namespace SdlDotNet.Graphics
{
	/// <summary>
	/// OpenGL attributes for Video.GLSetAttribute; the values are SDL's SDL_GLattr numbers.
	/// </summary>
	public enum OpenGLAttr
	{
		/// <summary>
		/// Only StencilSize is defined in this stub; SdlDotNet's OpenGLAttr also names the other
		/// SDL_GLattr values.
		/// </summary>
		StencilSize = Sdl.SDL_GL_STENCIL_SIZE
	}
}
