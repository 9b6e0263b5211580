/*
 * Plays a list of music tracks one after another, loading each on a background thread. State moves
 * from Stopped to Loading when a load starts and to Playing when it finishes. The static Instance
 * is how the thread-start method Loader reaches the player, so it is set in the constructor before
 * the first PlayTune. Update moves to the next track when the channel becomes free and eases the
 * volume toward the music setting.
 */
using System;
using System.Collections.Generic;
using Jalromex.Audio;

namespace Dyson {
	class MusicPlayer {
		private enum State {
			Stopped,
			Loading,
			Playing
		}

		static public MusicPlayer Instance;

		private State mState = State.Stopped;
		private System.Threading.Thread mLoadingThread = null;

		private int mTuneIndex = 0;
		private List<string> mTuneFilenames = new List<string>();

		private SoundBank mMusicBank;
		private SoundManager mSoundManager;
		private int mMusicChannel = -1;
		private float mMusicVol = 1.0f;

		public string CurrentFile {
			get { return mTuneFilenames[mTuneIndex]; }
		}

		public SoundBank MusicBank {
			get { return mMusicBank; }
		}

		/// <summary>
		/// Runs on the loading thread: it stops the current track, loads the chosen file under the
		/// name "tune", then finishes on that same thread.
		/// </summary>
		static public void Loader() {
			MusicPlayer.Instance.StopPlaying();
			MusicPlayer.Instance.MusicBank.AddSound(MusicPlayer.Instance.CurrentFile, "tune");
			MusicPlayer.Instance.MusicBank.Load();

			MusicPlayer.Instance.OnFinishedLoading();
		}

		public MusicPlayer() {
			mSoundManager = Game.Instance.SoundManager;
			mMusicBank = mSoundManager.CreateNewSoundBank("music", 1);

			mTuneFilenames.Add("Resources/milieu - empty space_Norm_Lowest.ogg");
			mTuneFilenames.Add("Resources/milieu - open_norm_Lowest.ogg");
			mTuneFilenames.Add("Resources/slow bloom_2_Norm_Low_Lowest.ogg");
			mTuneFilenames.Add("Resources/meander_2_Norm_Low_Lowest.ogg");

			// The starting volume comes from the setting's integer value; Update later eases it
			// toward the setting's float value.
			mMusicVol = Globals.P.MusicOn.Int;
			
			Instance = this;
			
			PlayTune(Game.GameRandom.Next() % mTuneFilenames.Count);
		}

		public void Update() {
			// A free channel while in the Playing state means the track has ended, so the next
			// index is requested; PlayTune wraps it with a modulo.
			if (mState == State.Playing && mMusicChannel != -1 && mMusicBank.ChannelFree(mMusicChannel)) PlayTune(mTuneIndex + 1);

			if (mMusicChannel != -1) {
				// The volume moves 1% of the remaining gap per call, then is scaled to 0–255 for
				// the channel.
				mMusicVol += (Globals.P.MusicOn.Float - mMusicVol) * 0.01f;

				int v = (int)(mMusicVol * 255f);

				mMusicBank.SetChannelVolume(mMusicChannel, v);
			}
		}

		public void PlayTune(int tune) {
			// Requests made while a track is loading are dropped, not queued.
			if (mState == State.Loading) return;

			tune = tune % mTuneFilenames.Count;

			mTuneIndex = tune;

			if (mState == State.Playing) StopPlaying();

			mState = State.Loading;

			System.Threading.ThreadStart ts = new System.Threading.ThreadStart(Loader);
			mLoadingThread = new System.Threading.Thread(ts);
			mLoadingThread.Start();
		}

		public void StopPlaying() {
			if (mMusicChannel != -1) {
				mMusicBank.KillChannel(mMusicChannel);
				mMusicChannel = -1;
				// The bank is unloaded and cleared so that the next load adds only the new track.
				mMusicBank.Unload();
				mMusicBank.Clear();
			}
		}

		public void Kill() {
			if(mLoadingThread != null) { 
				// Aborts any loading thread that is still running before stopping playback.
				mLoadingThread.Abort();
			}

			mLoadingThread = null;
			StopPlaying();
		}

		public void OnFinishedLoading() {
			// While the game is quitting, this returns before changing anything, so the state
			// stays Loading.
			if (Game.Instance.Quitting) return;

			mState = State.Playing;
			if (mMusicBank.GetFreeChannel(ref mMusicChannel)) {
				int v = (int)(mMusicVol * 255f);

				try {
					// The channel returned by PlaySound replaces the one reported by
					// GetFreeChannel. If playback throws, a random track is requested instead; the
					// state is already Playing, so the request is not dropped.
					mMusicChannel = mMusicBank.PlaySound("tune", v);
				} catch {
					PlayTune(Game.GameRandom.Next() % mTuneFilenames.Count);
				}
			}
		}
	}
}
