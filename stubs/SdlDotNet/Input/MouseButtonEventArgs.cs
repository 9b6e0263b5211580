// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
using System;

namespace SdlDotNet.Input
{
	public class MouseButtonEventArgs : EventArgs
	{
		private MouseButton mButton;
		private bool mButtonPressed;

		public MouseButtonEventArgs(MouseButton button, bool buttonPressed)
		{
			mButton = button;
			mButtonPressed = buttonPressed;
		}

		public MouseButton Button
		{
			get { return mButton; }
		}

		/// <summary>
		/// True when the button went down, false when it came up.
		/// </summary>
		public bool ButtonPressed
		{
			get { return mButtonPressed; }
		}
	}
}
