// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
using Tao.Sdl;

namespace SdlDotNet.Audio
{
	/// <summary>
	/// One mixer channel, by number. SDL_mixer ignores numbers it has not allocated,
	/// so these calls are harmless with sound off.
	/// </summary>
	public class Channel
	{
		private int mChannelNumber;

		public Channel(int channelNumber)
		{
			mChannelNumber = channelNumber;
		}

		public void Stop()
		{
			SdlMixer.Mix_HaltChannel(mChannelNumber);
		}

		/// <summary>
		/// Left and right loudness, 0 to 255 each.
		/// </summary>
		public void SetPanning(int left, int right)
		{
			SdlMixer.Mix_SetPanning(mChannelNumber, (byte)left, (byte)right);
		}

		/// <summary>
		/// 0 to 128 (SDL_mixer's MIX_MAX_VOLUME).
		/// </summary>
		public int Volume
		{
			get { return SdlMixer.Mix_Volume(mChannelNumber, -1); }
			set { SdlMixer.Mix_Volume(mChannelNumber, value); }
		}
	}
}
