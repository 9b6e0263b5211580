using System.Collections.Generic;
using SdlDotNet.Audio;
using Jalromex.Core;
using SdlDotNet.Core;

namespace Jalromex.Audio
{
	public class SoundManager
	{
		public float Volume
		{
			get
			{
				return mVolume;
			}
			set
			{
				mVolume = value;
				// Out-of-range values are clamped, e.g. 1.5 becomes 1 and -0.2 becomes 0.
				if (mVolume < 0f)
					mVolume = 0f;
				if (mVolume > 1f)
					mVolume = 1f;
			}
		}

		/// Create a new sound bank or return the existing one by the same name.
		/// <param name="numChannels">The maximum number of sounds that will playing from this bank at the same time</param>
		/// <param name="name">The lookup name for the new sound bank</param>
		public SoundBank CreateNewSoundBank(string name, int numChannels)
		{
			// An existing bank with this name is returned as is, and the numChannels passed here
			// is ignored.
			if (!mSoundBanks.ContainsKey(name))
			{
				mSoundBanks.Add(name, new SoundBank(numChannels, name, this));
			}

			return mSoundBanks[name];
		}

		/// <returns>The sound bank by the given name</returns>
		public SoundBank GetBank(string name)
		{
			// Unknown names give null rather than an exception, so callers must check.
			if (mSoundBanks.ContainsKey(name))
				return mSoundBanks[name];
			else
				return null;
		}

		protected float mVolume = 0.7f;
		protected Dictionary<string, SoundBank> mSoundBanks = new Dictionary<string, SoundBank>();
	}
}
