/*
 * An empty class whose only member is a constructor that does nothing.
 */
using Jalromex;
using Jalromex.Maths;
using Jalromex.Drawing;
using Jalromex.Input;
using Jalromex.UI;
using SdlDotNet.Core;

namespace ProcGenGame
{
	class HelpMode
	{
		public HelpMode()
		{
		}
	}
}
