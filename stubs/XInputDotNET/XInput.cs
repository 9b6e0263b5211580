// Stand-in for XInputDotNET (a Windows-only XInput binding that no registry serves), written from the project's only caller, Controller360.
namespace XInputDotNET
{
	public static class XInput
	{
		/// <summary>
		/// The state of the pad of the given player (0-3), or null when no pad is connected. There is no XInput here, so no pad is ever connected.
		/// </summary>
		public static GamePad GetPadState(int playerIndex)
		{
			return null;
		}
	}
}
