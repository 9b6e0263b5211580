// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
using System;
using Tao.Sdl;

namespace SdlDotNet.Input
{
	/// <summary>
	/// A snapshot of which keys are down, taken by Update. Without SDL video (headless runs)
	/// no key is ever down.
	/// </summary>
	public class KeyboardState
	{
		private byte[] mKeys = new byte[(int)Key.Last];

		/// <param name="update">Take a snapshot now.</param>
		public KeyboardState(bool update)
		{
			if (update)
			{
				Update();
			}
		}

		public void Update()
		{
			if (!SdlCore.VideoReady)
			{
				return;
			}
			int count;
			byte[] keys = Sdl.SDL_GetKeyState(out count);
			Array.Copy(keys, mKeys, Math.Min(keys.Length, mKeys.Length));
		}

		public bool this[Key key]
		{
			get { return mKeys[(int)key] != 0; }
		}
	}
}
