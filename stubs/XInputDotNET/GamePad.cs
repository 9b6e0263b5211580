// Stand-in for XInputDotNET (a Windows-only XInput binding that no registry serves), written from the project's only caller, Controller360.
namespace XInputDotNET
{
	/// <summary>
	/// The state of one pad as XInput reports it: stick axes -32768..32767, triggers 0..255, button bits.
	/// </summary>
	public class GamePad
	{
		public short sThumbLX;
		public short sThumbLY;
		public short sThumbRX;
		public short sThumbRY;
		public byte bLeftTrigger;
		public byte bRightTrigger;
		public ushort wButtons;
	}
}
