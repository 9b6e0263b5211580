using System;
using System.Collections.Generic;
using SdlDotNet.Audio;
using Tao.Sdl;

namespace Jalromex.Audio
{
	/// A named collection of sounds with its own fixed range of mixer channels.
	/// Channel numbers given to and returned by a bank count from 0 within the bank.
	/// Volumes and pans are 0..255; the manager's Volume scales them.
	/// Sounds that could not be loaded (no file, or no sound device) play as nothing.
	public class SoundBank
	{
		private class Sound
		{
			public string File;
			public IntPtr Chunk;
		}

		/// <param name="numChannels">The maximum number of sounds that can play from this bank at the same time</param>
		/// <param name="name">The lookup name of the bank</param>
		/// <param name="manager">The manager whose volume applies to the bank</param>
		public SoundBank(int numChannels, string name, SoundManager manager)
		{
			mName = name;
			mManager = manager;
			mNumChannels = numChannels;
			mFirstChannel = sNextChannel;
			sNextChannel += numChannels;
		}

		/// The number of sounds that loaded successfully
		public int NumLoadedSounds
		{
			get
			{
				int count = 0;
				foreach (Sound sound in mSounds.Values)
				{
					if (sound.Chunk != IntPtr.Zero)
						count++;
				}
				return count;
			}
		}

		/// Adds a sound to the bank (or replaces the one by that name); Load() loads it.
		public void AddSound(string file, string name)
		{
			Sound old;
			if (mSounds.TryGetValue(name, out old))
				SdlMixer.Mix_FreeChunk(old.Chunk);

			Sound sound = new Sound();
			sound.File = file;
			mSounds[name] = sound;
		}

		/// Loads every sound not loaded yet.
		public void Load()
		{
			foreach (Sound sound in mSounds.Values)
			{
				if (sound.Chunk != IntPtr.Zero)
					continue;

				sound.Chunk = SdlMixer.Mix_LoadWAV(sound.File);
				int frequency, channels;
				short format;
				if (sound.Chunk == IntPtr.Zero && SdlMixer.Mix_QuerySpec(out frequency, out format, out channels) != 0)
					Console.Error.WriteLine("Sound bank '" + mName + "': could not load '" + sound.File + "': " + SdlMixer.Mix_GetError());
			}
		}

		/// Frees the loaded sounds (stopping them), keeping their names for another Load().
		public void Unload()
		{
			foreach (Sound sound in mSounds.Values)
			{
				SdlMixer.Mix_FreeChunk(sound.Chunk);
				sound.Chunk = IntPtr.Zero;
			}
		}

		/// Frees and forgets all the sounds.
		public void Clear()
		{
			Unload();
			mSounds.Clear();
		}

		/// Plays a sound once in a free channel of the bank.
		/// <returns>The channel, or -1 if none was free or the sound is not loaded</returns>
		public int PlaySound(string name, int volume)
		{
			return PlaySound(name, volume, 255, 255);
		}

		/// Plays a sound once in a free channel of the bank, panned by the balance of leftPan and rightPan.
		/// <returns>The channel, or -1 if none was free or the sound is not loaded</returns>
		public int PlaySound(string name, int volume, int leftPan, int rightPan)
		{
			Sound sound;
			int channel = -1;
			if (!mSounds.TryGetValue(name, out sound) || !GetFreeChannel(ref channel))
				return -1;

			SetChannelVolume(channel, volume);
			if (SdlMixer.Mix_PlayChannel(mFirstChannel + channel, sound.Chunk, 0) == -1)
				return -1;

			// The pans only give the balance: the louder side plays at full volume.
			int loudest = Math.Max(leftPan, rightPan);
			if (loudest > 0)
				SdlMixer.Mix_SetPanning(mFirstChannel + channel, (byte)(leftPan * 255 / loudest), (byte)(rightPan * 255 / loudest));
			return channel;
		}

		/// Plays a sound in the given channel, repeating it loops times, or until stopped when loops is 0.
		public void PlayLoopedSoundInChannel(int channel, string name, int loops)
		{
			Sound sound;
			if (mSounds.TryGetValue(name, out sound))
				SdlMixer.Mix_PlayChannel(mFirstChannel + channel, sound.Chunk, loops > 0 ? loops : -1);
		}

		/// Finds a channel of the bank that is not playing.
		/// <returns>Whether there was one</returns>
		public bool GetFreeChannel(ref int channel)
		{
			for (int i = 0; i < mNumChannels; i++)
			{
				if (ChannelFree(i))
				{
					channel = i;
					return true;
				}
			}
			return false;
		}

		public bool ChannelFree(int channel)
		{
			return SdlMixer.Mix_Playing(mFirstChannel + channel) == 0;
		}

		public Channel GetChannel(int channel)
		{
			return new Channel(mFirstChannel + channel);
		}

		public void SetChannelVolume(int channel, int volume)
		{
			SdlMixer.Mix_Volume(mFirstChannel + channel, (int)(volume * mManager.Volume * SdlMixer.MIX_MAX_VOLUME / 255));
		}

		public void KillChannel(int channel)
		{
			SdlMixer.Mix_HaltChannel(mFirstChannel + channel);
		}

		public void FadeOutAll(int milliseconds)
		{
			for (int i = 0; i < mNumChannels; i++)
				SdlMixer.Mix_FadeOutChannel(mFirstChannel + i, milliseconds);
		}

		// The next mixer channel not yet given to a bank
		private static int sNextChannel = 0;

		private string mName;
		private SoundManager mManager;
		private int mFirstChannel;
		private int mNumChannels;
		private Dictionary<string, Sound> mSounds = new Dictionary<string, Sound>();
	}
}
