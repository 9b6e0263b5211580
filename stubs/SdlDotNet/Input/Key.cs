// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
using Tao.Sdl;

namespace SdlDotNet.Input
{
	/// <summary>
	/// Keys, numbered as SDL's SDLK codes, so any int from 0 to Last - 1 casts to a Key.
	/// Only the names the project uses are listed.
	/// </summary>
	public enum Key
	{
		Backspace = Sdl.SDLK_BACKSPACE,
		Tab = Sdl.SDLK_TAB,
		Return = Sdl.SDLK_RETURN,
		Escape = Sdl.SDLK_ESCAPE,
		Space = Sdl.SDLK_SPACE,
		One = Sdl.SDLK_1,
		Two = Sdl.SDLK_2,
		Four = Sdl.SDLK_4,
		A = Sdl.SDLK_a,
		C = Sdl.SDLK_c,
		D = Sdl.SDLK_d,
		E = Sdl.SDLK_e,
		F = Sdl.SDLK_f,
		G = Sdl.SDLK_g,
		H = Sdl.SDLK_h,
		I = Sdl.SDLK_i,
		O = Sdl.SDLK_o,
		R = Sdl.SDLK_r,
		S = Sdl.SDLK_s,
		T = Sdl.SDLK_t,
		U = Sdl.SDLK_u,
		W = Sdl.SDLK_w,
		X = Sdl.SDLK_x,
		Y = Sdl.SDLK_y,
		Z = Sdl.SDLK_z,
		Delete = Sdl.SDLK_DELETE,
		KeypadMinus = Sdl.SDLK_KP_MINUS,
		KeypadPlus = Sdl.SDLK_KP_PLUS,
		UpArrow = Sdl.SDLK_UP,
		DownArrow = Sdl.SDLK_DOWN,
		RightArrow = Sdl.SDLK_RIGHT,
		LeftArrow = Sdl.SDLK_LEFT,
		PageUp = Sdl.SDLK_PAGEUP,
		PageDown = Sdl.SDLK_PAGEDOWN,
		F1 = Sdl.SDLK_F1,
		F2 = Sdl.SDLK_F2,
		F3 = Sdl.SDLK_F3,
		F4 = Sdl.SDLK_F4,
		F12 = Sdl.SDLK_F12,
		RightShift = Sdl.SDLK_RSHIFT,
		LeftShift = Sdl.SDLK_LSHIFT,
		RightControl = Sdl.SDLK_RCTRL,
		LeftControl = Sdl.SDLK_LCTRL,
		RightAlt = Sdl.SDLK_RALT,
		LeftAlt = Sdl.SDLK_LALT,
		Last = Sdl.SDLK_LAST
	}
}
