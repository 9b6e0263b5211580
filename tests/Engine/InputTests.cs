/*
 * Checks the mouse and keyboard recorders' just-pressed, just-released and held states, and that
 * disabling the UI clears them. No real events are pumped; each frame of input is written into the
 * recorders' private fields by reflection.
 */
using System.Reflection;
using System.Drawing;
using Jalromex.Drawing;
using Jalromex.Input;
using Jalromex.UI;
using SdlDotNet.Input;
using Xunit;

namespace Tests.Engine
{
	public class InputTests
	{
		// Input seam, as in UITests: a frame of input written into the recorders' private state.
		static readonly FieldInfo MouseState = typeof(MouseStateRecorder).GetField("mState", BindingFlags.NonPublic | BindingFlags.Instance);
		/// <summary>
		/// mStates is a two-dimensional array indexed by state row and key, and mCurrentState names
		/// the row that holds this frame's keys.
		/// </summary>
		static readonly FieldInfo KeyStates = typeof(KeyboardStateRecorder).GetField("mStates", BindingFlags.NonPublic | BindingFlags.Instance);
		static readonly FieldInfo CurrentKeyState = typeof(KeyboardStateRecorder).GetField("mCurrentState", BindingFlags.NonPublic | BindingFlags.Instance);

		MouseStateRecorder mMouse = new MouseStateRecorder();
		KeyboardStateRecorder mKeys = new KeyboardStateRecorder();

		void Frame(bool leftDown, bool rightDown)
		{
			MouseStateSlice state = mMouse.GetState();
			// The old current state moves to Previous before the new buttons are set. Just-pressed
			// and just-released compare those two, so without this step they would never change.
			state.Previous = state.Current;
			state.Current.LButtonDown = leftDown;
			state.Current.RButtonDown = rightDown;
			MouseState.SetValue(mMouse, state);
		}

		[Fact]
		public void SnapshotKeepsItsFrameAndDisablingTheUIFlushesButtonsAndKeys()
		{
			Frame(true, false);
			// This slice is kept from the first frame. At the end, its LButtonHeld is still true
			// although the recorder itself was flushed.
			MouseStateSlice pressed = mMouse.GetState();
			Frame(false, true);

			Assert.True(pressed.LButtonJustPressed);
			Assert.True(mMouse.LButtonJustReleased);
			Assert.True(mMouse.RButtonJustPressed);

			// Update runs first, and the key is then written into the row mCurrentState names, so
			// KeyJustPressed sees Space as new.
			mKeys.Update();
			((bool[,])KeyStates.GetValue(mKeys))[(int)CurrentKeyState.GetValue(mKeys), (int)Key.Space] = true;
			Assert.True(mKeys.KeyJustPressed(Key.Space));

			// before its first Update the UI has no recorders to flush
			UI ui = new UI(new Rectangle(0, 0, 800, 600), new BitmapFont("Resources/fonts/nekofont.fnt"));
			ui.Enabled = false;
			ui.Enabled = true;
			// The UI gets its recorders from this Update. Disabling it afterwards clears the held
			// and just-changed mouse buttons and the held keys.
			ui.Update(mKeys, mMouse);
			ui.Enabled = false;

			Assert.False(mMouse.RButtonHeld);
			Assert.False(mMouse.LButtonJustReleased);
			Assert.False(mMouse.RButtonJustPressed);
			Assert.False(mKeys.KeyHeld(Key.Space));
			Assert.True(pressed.LButtonHeld);
		}
	}
}
