/*
 * Loads one background track by name from the Resources/Audio/BGM folder as an .ogg file and plays
 * it.
 */
using SdlDotNet.Audio;

namespace Jalromex.Audio
{
	internal class MusicSegment
	{
		private Music mMusic;

		internal MusicSegment(string filename)
		{
			mMusic = new Music("Resources/Audio/BGM/" + filename + ".ogg");
		}

		internal void Play()
		{
			mMusic.Play(1);
		}
	}
}
