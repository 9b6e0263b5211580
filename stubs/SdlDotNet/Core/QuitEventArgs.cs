// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
using System;

namespace SdlDotNet.Core
{
	public class QuitEventArgs : EventArgs
	{
	}
}
