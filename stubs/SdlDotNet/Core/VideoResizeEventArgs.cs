// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
using System;

namespace SdlDotNet.Core
{
	public class VideoResizeEventArgs : EventArgs
	{
		private int mWidth;
		private int mHeight;

		public VideoResizeEventArgs(int width, int height)
		{
			mWidth = width;
			mHeight = height;
		}

		public int Width
		{
			get { return mWidth; }
		}

		public int Height
		{
			get { return mHeight; }
		}
	}
}
