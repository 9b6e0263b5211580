// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
using Tao.Sdl;

namespace SdlDotNet.Input
{
	/// <summary>
	/// Mouse buttons, numbered as SDL numbers them.
	/// </summary>
	public enum MouseButton
	{
		PrimaryButton = Sdl.SDL_BUTTON_LEFT,
		MiddleButton = Sdl.SDL_BUTTON_MIDDLE,
		SecondaryButton = Sdl.SDL_BUTTON_RIGHT,
		WheelUp = Sdl.SDL_BUTTON_WHEELUP,
		WheelDown = Sdl.SDL_BUTTON_WHEELDOWN
	}
}
