// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
using System;
using Tao.Sdl;

namespace SdlDotNet.Audio
{
	public static class Mixer
	{
		// Enough mixer channels for all the sound banks that one process makes: the game's take 37, and a bank
		// keeps its channels for good.
		private const int ChannelCount = 128;

		private static bool mOpen;

		/// <summary>
		/// Opens the sound device. If there is none, says so on stderr and leaves sound off;
		/// the Channel and Music calls then do nothing.
		/// </summary>
		public static void Initialize()
		{
			SdlCore.Initialise();
			if (Sdl.SDL_InitSubSystem(Sdl.SDL_INIT_AUDIO) != 0)
			{
				Console.Error.WriteLine("No sound: SDL audio did not start: " + Sdl.SDL_GetError());
				return;
			}
			if (SdlMixer.Mix_OpenAudio(SdlMixer.MIX_DEFAULT_FREQUENCY, (short)SdlMixer.MIX_DEFAULT_FORMAT, 2, 1024) != 0)
			{
				Console.Error.WriteLine("No sound: Mix_OpenAudio failed: " + SdlMixer.Mix_GetError());
				return;
			}
			SdlMixer.Mix_AllocateChannels(ChannelCount);
			mOpen = true;
		}

		internal static bool IsOpen
		{
			get { return mOpen; }
		}
	}
}
