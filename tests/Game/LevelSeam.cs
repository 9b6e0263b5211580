using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dyson;
using Jalromex.Audio;
using Jalromex.UI;
using SdlDotNet.Core;
using SdlDotNet.Input;

namespace Tests.Game
{
	// Stands in for the running program while a level plays, without a window: GameSeam (an uninitialised Game as
	// Game.Instance, the game's font, a headless Game.UI) plus the Game members that its constructor and Go() set up
	// and a level uses: the 1280x720 screen, the key bindings, the fader (with pregeneration marked done, so that it
	// runs), the five sound banks with no sounds in them (every sound call then plays nothing), the tick arguments.
	// The tutorial is marked seen so that the level does not open it. Frame() is one frame of the program with the
	// mouse resting at (MouseX, MouseY): the UI, then the level, then the fader, as Game.OnTick does.
	sealed class LevelSeam : IDisposable
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		public readonly GameSeam Seam = new GameSeam();
		public Dyson.Game Game { get { return Seam.Game; } }
		public int MouseX, MouseY;

		// Made once, as the program does: a bank keeps its mixer channels for good
		static readonly SoundManager Sounds = new SoundManager();
		/// <summary>
		/// The sizes are passed as given. Each bank is only filled with sounds by the program
		/// itself.
		/// </summary>
		static readonly SoundBank[] Banks =
		{
			Sounds.CreateNewSoundBank("sats", 10), Sounds.CreateNewSoundBank("trees", 5), Sounds.CreateNewSoundBank("fight", 10),
			Sounds.CreateNewSoundBank("launch", 10), Sounds.CreateNewSoundBank("send", 1),
		};

		/// <summary>
		/// A level changes these statics (level 1 sets 3 factions), so Dispose puts them back.
		/// </summary>
		readonly int mOldNumFactions = ColonyGame.NumFactions;
		readonly int mOldRenderingMask = ColonyGame.RenderingMask;

		public LevelSeam()
		{
			Set("mScreenWidth", 1280);
			Set("mScreenHeight", 720);
			Set("mFader", new Fader());
			Set("mReadyToResize", true);
			Set("mSatelliteLoopsBank", Banks[0]);
			Set("mTreeSounds", Banks[1]);
			Set("mFightSounds", Banks[2]);
			Set("mLaunchSounds", Banks[3]);
			Set("mSendSounds", Banks[4]);
			// Matches the 0.05 s that Frame passes to the level: 20 ticks a second.
			typeof(Dyson.Game).GetField("mTickArgs", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new TickEventArgs(0.05f, 20));
			KeyConfig.Init();
			// Set after GameSeam has registered the settings, which would otherwise reset it to
			// unseen.
			Globals.P.SeenHelp = 1;
		}

		public void Dispose()
		{
			ColonyGame.NumFactions = mOldNumFactions;
			ColonyGame.RenderingMask = mOldRenderingMask;
			Seam.Dispose();
		}

		public void Set(string field, object value)
		{
			// GetField returns null for a name it cannot find, so a misspelt field fails here with
			// a NullReferenceException.
			typeof(Dyson.Game).GetField(field, Private).SetValue(Game, value);
		}

		public object Get(string field)
		{
			return typeof(Dyson.Game).GetField(field, Private).GetValue(Game);
		}

		// Loads the level as Game.LoadAndPlayLevel does
		public ColonyGame Play(string file)
		{
			Dyson.Game.Vada.Load(file);
			return new ColonyGame(file, false);
		}

		// One frame of 1/20 s with these keys down: the UI, the level, the fader; returns what ColonyGame.Update does
		public bool Frame(ColonyGame game, params Key[] keysDown)
		{
			Seam.Frame(MouseX, MouseY, false, keysDown);
			// The level updates after the UI and before the fader, the same order as Game.OnTick.
			bool done = game.Update(0.05f);
			Game.Fader.Update(0.05f);
			return done;
		}

		// Plays frames until the condition holds; false if it did not within the given game time
		public bool PlayUntil(ColonyGame game, Func<bool> condition, float seconds)
		{
			// The 0.05f steps add up with rounding, so the frame count is close to seconds × 20
			// (about 80 for 4 s) but may be one off. The condition is checked once more after the
			// last frame.
			for (float t = 0; t < seconds; t += 0.05f)
			{
				if (condition())
				{
					return true;
				}
				Frame(game);
			}
			return condition();
		}

		// The lines of the dialogs on the UI, topmost last
		public List<string> DialogLines()
		{
			List<string> lines = new List<string>();
			foreach (Dialog d in Seam.UI.RootWidget.Children.OfType<Dialog>())
			{
				// A dialog holds either a single message or a TextWidget of lines, and the single
				// message is checked first.
				string single = (string)typeof(Dialog).GetField("mSingleMessage", Private).GetValue(d);
				if (single != null)
				{
					lines.Add(single);
				}
				else
				{
					TextWidget text = (TextWidget)typeof(Dialog).GetField("mMessage", Private).GetValue(d);
					lines.AddRange((List<string>)typeof(TextWidget).GetField("mText", Private).GetValue(text));
				}
			}
			return lines;
		}
	}
}
