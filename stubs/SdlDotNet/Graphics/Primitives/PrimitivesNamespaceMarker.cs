// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
namespace SdlDotNet.Graphics.Primitives
{
	/// <summary>
	/// No project file uses anything from this namespace, but some files have
	/// "using SdlDotNet.Graphics.Primitives;", and a namespace only exists in a compiled
	/// library if it holds a type. This empty class is that type; its name is chosen to
	/// clash with nothing.
	/// </summary>
	public static class PrimitivesNamespaceMarker
	{
	}
}
