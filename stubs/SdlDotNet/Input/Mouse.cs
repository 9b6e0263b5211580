// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
using System.Drawing;
using Tao.Sdl;

namespace SdlDotNet.Input
{
	/// <summary>
	/// The pointer. Without SDL video (headless runs) it sits at (0, 0) with no button down.
	/// </summary>
	public static class Mouse
	{
		public static Point MousePosition
		{
			get
			{
				if (!SdlCore.VideoReady)
				{
					return Point.Empty;
				}
				int x, y;
				Sdl.SDL_GetMouseState(out x, out y);
				return new Point(x, y);
			}
		}

		public static bool IsButtonPressed(MouseButton button)
		{
			if (!SdlCore.VideoReady)
			{
				return false;
			}
			int x, y;
			return (Sdl.SDL_GetMouseState(out x, out y) & Sdl.SDL_BUTTON((byte)button)) != 0;
		}

		/// <summary>
		/// Moves the pointer by this much from where it is now.
		/// </summary>
		public static Point MousePositionChange
		{
			set
			{
				if (!SdlCore.VideoReady)
				{
					return;
				}
				int x, y;
				Sdl.SDL_GetMouseState(out x, out y);
				Sdl.SDL_WarpMouse((short)(x + value.X), (short)(y + value.Y));
			}
		}
	}
}
