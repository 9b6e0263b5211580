// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
using System;
using Tao.Sdl;
using SdlDotNet.Input;

namespace SdlDotNet.Core
{
	public static class Events
	{
		public static event EventHandler<QuitEventArgs> Quit;
		public static event EventHandler<TickEventArgs> Tick;
		public static event EventHandler<VideoResizeEventArgs> VideoResize;
		public static event EventHandler<MouseButtonEventArgs> MouseButtonDown;
		public static event EventHandler<MouseButtonEventArgs> MouseButtonUp;

		private static int mFps;
		private static int mTargetFps;
		private static bool mQuitRequested;

		static Events()
		{
			SdlCore.Initialise();
		}

		/// <summary>
		/// Frames per second: holds what was set until Run has measured a full second,
		/// then the measured rate (updated once a second).
		/// </summary>
		public static int Fps
		{
			get { return mFps; }
			set { mFps = value; }
		}

		/// <summary>
		/// Run holds the loop to this many frames a second (0 means no limit).
		/// </summary>
		public static int TargetFps
		{
			get { return mTargetFps; }
			set { mTargetFps = value; }
		}

		/// <summary>
		/// Ends Run after the current event or tick handler returns.
		/// </summary>
		public static void QuitApplication()
		{
			mQuitRequested = true;
		}

		/// <summary>
		/// The main loop: handles SDL events, raises Tick once a frame, and waits to hold
		/// the frame rate to TargetFps. Returns when QuitApplication is called.
		/// </summary>
		public static void Run()
		{
			mQuitRequested = false;
			int lastTick = Sdl.SDL_GetTicks();
			int secondStart = lastTick;
			int framesThisSecond = 0;

			while (!mQuitRequested)
			{
				int frameStart = Sdl.SDL_GetTicks();

				Sdl.SDL_Event ev;
				while (!mQuitRequested && Sdl.SDL_PollEvent(out ev) != 0)
				{
					Dispatch(ev);
				}
				if (mQuitRequested)
				{
					break;
				}

				int now = Sdl.SDL_GetTicks();
				framesThisSecond++;
				if (now - secondStart >= 1000)
				{
					mFps = framesThisSecond * 1000 / (now - secondStart);
					framesThisSecond = 0;
					secondStart = now;
				}

				TickEventArgs args = new TickEventArgs((now - lastTick) / 1000.0f, mFps);
				lastTick = now;
				if (Tick != null)
				{
					Tick(null, args);
				}

				if (mTargetFps > 0)
				{
					int spent = Sdl.SDL_GetTicks() - frameStart;
					int frameTime = 1000 / mTargetFps;
					if (spent < frameTime)
					{
						Sdl.SDL_Delay(frameTime - spent);
					}
				}
			}
		}

		private static void Dispatch(Sdl.SDL_Event ev)
		{
			switch (ev.type)
			{
				case Sdl.SDL_QUIT:
					if (Quit != null)
					{
						Quit(null, new QuitEventArgs());
					}
					break;
				case Sdl.SDL_VIDEORESIZE:
					if (VideoResize != null)
					{
						VideoResize(null, new VideoResizeEventArgs(ev.resize.w, ev.resize.h));
					}
					break;
				case Sdl.SDL_MOUSEBUTTONDOWN:
					if (MouseButtonDown != null)
					{
						MouseButtonDown(null, new MouseButtonEventArgs((MouseButton)ev.button.button, ev.button.state == Sdl.SDL_PRESSED));
					}
					break;
				case Sdl.SDL_MOUSEBUTTONUP:
					if (MouseButtonUp != null)
					{
						MouseButtonUp(null, new MouseButtonEventArgs((MouseButton)ev.button.button, ev.button.state == Sdl.SDL_PRESSED));
					}
					break;
			}
		}
	}
}
