// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
using System;
using Tao.Sdl;

namespace SdlDotNet.Audio
{
	/// <summary>
	/// A piece of music (e.g. an .ogg file). With sound off it loads nothing and plays nothing.
	/// </summary>
	public class Music
	{
		private IntPtr mHandle;

		public Music(string file)
		{
			if (!Mixer.IsOpen)
			{
				return;
			}
			mHandle = SdlMixer.Mix_LoadMUS(file);
			if (mHandle == IntPtr.Zero)
			{
				throw new System.IO.IOException("Could not load music '" + file + "': " + SdlMixer.Mix_GetError());
			}
		}

		public void Play(int loops)
		{
			if (mHandle != IntPtr.Zero)
			{
				SdlMixer.Mix_PlayMusic(mHandle, loops);
			}
		}
	}
}
