// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
using Tao.Sdl;

namespace SdlDotNet.Input
{
	public static class Keyboard
	{
		/// <summary>
		/// The text a key stands for: the character itself for printable ASCII codes,
		/// otherwise SDL's name for the key.
		/// </summary>
		public static string KeyboardCharacter(Key key)
		{
			int code = (int)key;
			if (code >= 32 && code < 127)
			{
				return ((char)code).ToString();
			}
			return Sdl.SDL_GetKeyName(code);
		}
	}
}
