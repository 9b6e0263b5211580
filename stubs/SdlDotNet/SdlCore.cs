// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
using System;
using System.Runtime.InteropServices;
using Tao.Sdl;

namespace SdlDotNet
{
	/// <summary>
	/// Starts SDL once, the first time any class needs it. Static field initialisers in the
	/// engine read the mouse and keyboard before a window exists, so this happens lazily.
	/// When video cannot start (no display, as in headless test runs) only the timer is
	/// started and VideoReady stays false; nothing throws. SDL is shut down when the process exits.
	/// </summary>
	internal static class SdlCore
	{
		private static readonly bool mVideoReady;

		static SdlCore()
		{
			// On Linux with no X display SDL 1.2 falls back to text-terminal drivers (caca, aalib)
			// that cannot do OpenGL, scribble on the terminal and crash the process at exit,
			// so there video is not started unless SDL_VIDEODRIVER asks for a driver.
			bool noDisplay = RuntimeInformation.IsOSPlatform(OSPlatform.Linux)
				&& string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))
				&& string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SDL_VIDEODRIVER"));
			// Under Mono, SDL now and then fails to open the X display at the first try
			// ("Couldn't open X11 display"), so it is given a few tries.
			for (int tries = 0; !noDisplay && !mVideoReady && tries < 10; tries++)
			{
				mVideoReady = Sdl.SDL_Init(Sdl.SDL_INIT_VIDEO | Sdl.SDL_INIT_TIMER) == 0;
			}
			if (!mVideoReady)
			{
				Sdl.SDL_Init(Sdl.SDL_INIT_TIMER);
			}

			// SDL's timer and audio threads must be stopped before the runtime exits,
			// or the process now and then dies with a segfault on the way out.
			AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
		}

		private static void OnProcessExit(object sender, EventArgs e)
		{
			Sdl.SDL_Quit();
		}

		/// <summary>
		/// Does nothing itself: calling it runs the static constructor (once).
		/// </summary>
		internal static void Initialise()
		{
		}

		internal static bool VideoReady
		{
			get { return mVideoReady; }
		}
	}
}
