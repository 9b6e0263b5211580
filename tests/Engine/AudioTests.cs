/*
 * Exercises sound banks on SDL's mixer. The tests cover loading, playing into a bank's own
 * channels, volume scaling by the manager, and freeing channels. They also check that playing
 * returns -1 when the bank is full, a sound failed to load, or the bank is unloaded. The
 * constructor runs again for each test.
 */
using System;
using Jalromex.Audio;
using SdlDotNet.Audio;
using Xunit;

namespace Tests.Engine
{
	// SDL is process-wide: tests that start it share this collection so they never run at the same time.
	[Collection("SDL")]
	public class AudioTests
	{
		public AudioTests()
		{
			// This must be set before Mixer.Initialize. The dummy driver lets the mixer open
			// without sound hardware, and a driver already named in the environment is kept.
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SDL_AUDIODRIVER")))
			{
				Environment.SetEnvironmentVariable("SDL_AUDIODRIVER", "dummy");
			}
			Mixer.Initialize();
		}

		[Fact]
		public void BankLoadsAndPlaysSoundsInItsOwnChannels()
		{
			SoundManager manager = new SoundManager();
			manager.Volume = 0.5f;
			SoundBank bank = manager.CreateNewSoundBank("test-play", 2);
			bank.AddSound("Data/silence.ogg", "hush");
			bank.Load();
			Assert.Equal(1, bank.NumLoadedSounds);

			// PlaySound returns the bank channel it used (0, then 1), or -1 when nothing played.
			Assert.Equal(0, bank.PlaySound("hush", 255));
			Assert.False(bank.ChannelFree(0));
			Assert.Equal(1, bank.PlaySound("hush", 128, 255, 0));
			// Full volume, halved by the manager, on SDL_mixer's 0..128 scale.
			Assert.Equal(64, bank.GetChannel(0).Volume);

			// Another bank's channel 0 is another mixer channel.
			SoundBank other = manager.CreateNewSoundBank("test-other", 1);
			int channel = -1;
			// channel is passed by ref and set to the free channel found, so its starting -1 is
			// overwritten.
			Assert.True(other.GetFreeChannel(ref channel));
			Assert.Equal(0, channel);

			bank.KillChannel(0);
			Assert.True(bank.ChannelFree(0));
			Assert.True(bank.GetFreeChannel(ref channel));
			Assert.Equal(0, channel);
			bank.Clear();
			Assert.True(bank.ChannelFree(1));
		}

		[Fact]
		public void BankPlaysNothingWhenFullOrNotLoaded()
		{
			SoundBank bank = new SoundManager().CreateNewSoundBank("test-full", 1);
			bank.AddSound("Data/silence.ogg", "hush");
			// This file does not exist, so only one of the two sounds counts as loaded and
			// "missing" plays nothing.
			bank.AddSound("Data/no-such-sound.ogg", "missing");
			bank.Load();
			Assert.Equal(1, bank.NumLoadedSounds);
			Assert.Equal(-1, bank.PlaySound("missing", 255));

			// Looping in the bank's only channel leaves none free, so GetFreeChannel returns false
			// and PlaySound gives -1.
			bank.PlayLoopedSoundInChannel(0, "hush", 0);
			int channel = -1;
			Assert.False(bank.GetFreeChannel(ref channel));
			Assert.Equal(-1, bank.PlaySound("hush", 255));

			// Unloading frees the channel but leaves no sound loaded, so PlaySound still gives -1.
			bank.Unload();
			Assert.True(bank.ChannelFree(0));
			Assert.Equal(-1, bank.PlaySound("hush", 255));
		}
	}
}
