// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
using System;

namespace SdlDotNet.Core
{
	public class TickEventArgs : EventArgs
	{
		private float mSecondsElapsed;
		private int mFps;

		public TickEventArgs(float secondsElapsed, int fps)
		{
			mSecondsElapsed = secondsElapsed;
			mFps = fps;
		}

		/// <summary>
		/// Time since the previous tick.
		/// </summary>
		public float SecondsElapsed
		{
			get { return mSecondsElapsed; }
		}

		public int Fps
		{
			get { return mFps; }
		}
	}
}
