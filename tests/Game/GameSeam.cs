using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.Serialization;
using Dyson;
using Jalromex.Drawing;
using Jalromex.Input;
using Jalromex.UI;
using SdlDotNet.Input;

namespace Tests.Game
{
	// Stands in for the running program without opening a window: an uninitialised Game (its constructor opens the
	// window) as Game.Instance, the game's font, a headless UI as Game.UI, seeded randoms and the registered settings.
	// The private statics Game.mInstance and Game.mUI are the seam; Dispose puts the old values back.
	// Frame() plays one frame of input through the UI, as Game.OnTick does, with the recorders' state written in.
	sealed class GameSeam : IDisposable
	{
		static readonly FieldInfo InstanceField = typeof(Dyson.Game).GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static);
		static readonly FieldInfo UIField = typeof(Dyson.Game).GetField("mUI", BindingFlags.NonPublic | BindingFlags.Static);
		static readonly FieldInfo MouseState = typeof(MouseStateRecorder).GetField("mState", BindingFlags.NonPublic | BindingFlags.Instance);
		static readonly FieldInfo KeyStates = typeof(KeyboardStateRecorder).GetField("mStates", BindingFlags.NonPublic | BindingFlags.Instance);
		static readonly FieldInfo CurrentKeyState = typeof(KeyboardStateRecorder).GetField("mCurrentState", BindingFlags.NonPublic | BindingFlags.Instance);

		public readonly Dyson.Game Game;
		public readonly UI UI;

		/// <summary>
		/// Field initialisers run before the constructor body, so these hold the values from before
		/// the seam replaces them.
		/// </summary>
		readonly object mOldInstance = InstanceField.GetValue(null);
		readonly object mOldUI = UIField.GetValue(null);
		readonly BitmapFont mOldFont = Dyson.Game.Font;
		readonly string mOldDocs = Dyson.Game.RootDocsDirectory;

		public GameSeam()
		{
			// The constructor is skipped, and so are the field initialisers, so anything a test
			// reads from this Game must be set by hand.
			Game = (Dyson.Game)FormatterServices.GetUninitializedObject(typeof(Dyson.Game));
			Game.MajorVersion = 1;
			Game.MinorVersion = 20;
			InstanceField.SetValue(null, Game);

			Dyson.Game.Font = new BitmapFont("Resources/MPL.fnt");
			UI = new UI(new Rectangle(0, 0, 1280, 720), Dyson.Game.Font);
			UIField.SetValue(null, UI);

			Dyson.Game.GameRandom = new Random(1);
			Dyson.Game.LevelRandom = new Random(2);
			Globals.Register();
		}

		public void Dispose()
		{
			InstanceField.SetValue(null, mOldInstance);
			UIField.SetValue(null, mOldUI);
			Dyson.Game.Font = mOldFont;
			Dyson.Game.RootDocsDirectory = mOldDocs;
			// Registering again resets the settings, so values a test changed do not carry into
			// the next test.
			Globals.Register();
		}

		// Sets the game's key recorder as if these keys were down this frame
		public void HoldKeys(params Key[] keysDown)
		{
			KeyboardStateRecorder keys = Dyson.Game.Keys;
			// The recorder is moved on a frame first, so the keys land in the slot it now calls
			// current. The array is indexed [slot, key].
			keys.Update();
			bool[,] states = (bool[,])KeyStates.GetValue(keys);
			int current = (int)CurrentKeyState.GetValue(keys);
			foreach (Key key in keysDown)
			{
				// Only the listed keys are set here; none is cleared.
				states[current, (int)key] = true;
			}
		}

		// One frame: the mouse at (x, y), the left button down or up, these keys down; then the UI updates
		public void Frame(int x, int y, bool leftDown, params Key[] keysDown)
		{
			MouseStateRecorder mouse = Dyson.Game.Mouse;
			MouseStateSlice state = mouse.GetState();
			// The last frame's state becomes Previous, so a press or release shows as a change
			// between the two.
			state.Previous = state.Current;
			state.Current.X = x;
			state.Current.Y = y;
			state.Current.LButtonDown = leftDown;
			// The edited slice is stored back into the recorder's private field, where the UI
			// reads it.
			MouseState.SetValue(mouse, state);
			HoldKeys(keysDown);

			UI.Update(Dyson.Game.Keys, mouse);
		}

		public void Click(int x, int y)
		{
			// A click needs a down frame and then an up frame at the same spot.
			Frame(x, y, true);
			Frame(x, y, false);
		}

		public void Click(Widget widget)
		{
			Rectangle r = widget.WorldRect;
			// The widget's centre, in screen coordinates.
			Click(r.X + r.Width / 2, r.Y + r.Height / 2);
		}

		public void Type(params Key[] keys)
		{
			foreach (Key key in keys)
			{
				// Each key is down for one frame and up for the next, so a repeated key counts as
				// separate presses.
				Frame(0, 0, false, key);
				Frame(0, 0, false);
			}
		}
	}
}
