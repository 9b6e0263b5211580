/*
 * Exercises the UI headless through the parts the editor builds on: button clicks reaching a
 * window's handler, text entry, the file dialog, text lists, hidden windows and buttons, cancelled
 * and sticky clicks, closing, and dragging to move or resize. Each test places windows on the UI
 * held in this instance's fields, then feeds it frames through Frame, which writes mouse and key
 * state into the recorders by reflection before calling UI.Update. Results are read from the
 * messages a RecordingWindow collects or from widget positions, sizes and text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Jalromex.Drawing;
using Jalromex.Input;
using Jalromex.UI;
using SdlDotNet.Input;
using Xunit;

namespace Tests.Engine
{
	// The UI runs headless here with the engine's font (14-pixel lines) and no skins, so windows have no frame
	// and a title bar is 18 pixels high.
	public class UITests
	{
		/// <summary>
		/// Empty message types, told apart only by their type when the tests check what arrived.
		/// </summary>
		class Clicked : UiEventArgs
		{
		}

		class Down : UiEventArgs
		{
		}

		class Up : UiEventArgs
		{
		}

		// A window that notes the messages that reach its handler
		class RecordingWindow : Window
		{
			/// <summary>
			/// Parallel lists: the message and the widget that sent it sit at the same index.
			/// </summary>
			public List<UiEventArgs> Received = new List<UiEventArgs>();
			public List<Widget> Sources = new List<Widget>();

			public RecordingWindow(UI ui, Rectangle rect)
				: base(ui, null, rect)
			{
			}

			public override bool ReceiveMessage(Widget source, UiEventArgs message)
			{
				// Resize messages are left out, so the lists hold only the messages the tests
				// count.
				if (!(message is OnResizeEventArgs))
				{
					Received.Add(message);
					Sources.Add(source);
				}
				// Every message still goes on to the base handler, which the close test relies on
				// to remove the window.
				return base.ReceiveMessage(source, message);
			}
		}

		// Input seam: the recorders read SDL in their Update, which headless sees no mouse or keys,
		// so a frame of input is written into their private state as Update would leave it.
		static readonly FieldInfo MouseState = typeof(MouseStateRecorder).GetField("mState", BindingFlags.NonPublic | BindingFlags.Instance);
		/// <summary>
		/// A table of key flags indexed by slot and key value; the slot in use is read from the
		/// field below.
		/// </summary>
		static readonly FieldInfo KeyStates = typeof(KeyboardStateRecorder).GetField("mStates", BindingFlags.NonPublic | BindingFlags.Instance);
		static readonly FieldInfo CurrentKeyState = typeof(KeyboardStateRecorder).GetField("mCurrentState", BindingFlags.NonPublic | BindingFlags.Instance);

		/// <summary>
		/// The font's 14-pixel lines set the text list's line height used in the selection test.
		/// </summary>
		UI mUI = new UI(new Rectangle(0, 0, 800, 600), new BitmapFont("Resources/fonts/nekofont.fnt"));
		MouseStateRecorder mMouse = new MouseStateRecorder();
		KeyboardStateRecorder mKeys = new KeyboardStateRecorder();

		// One frame: the mouse at (x, y) with the left button down or up, and these keys down
		bool Frame(int x, int y, bool leftDown, params Key[] keysDown)
		{
			MouseStateSlice state = mMouse.GetState();
			// The last frame's state becomes the previous one, so the UI can see a button go down
			// or up between frames.
			state.Previous = state.Current;
			state.Current.X = x;
			state.Current.Y = y;
			state.Current.LButtonDown = leftDown;
			MouseState.SetValue(mMouse, state);

			// Update runs first, and only then are the wanted keys set in the slot it leaves
			// current, so UI.Update sees them.
			mKeys.Update();
			bool[,] keys = (bool[,])KeyStates.GetValue(mKeys);
			int current = (int)CurrentKeyState.GetValue(mKeys);
			foreach (Key key in keysDown)
			{
				// Keys are indexed by their Key value; the tests cast characters, such as
				// (Key)'1', to type text.
				keys[current, (int)key] = true;
			}

			return mUI.Update(mKeys, mMouse);
		}

		void Click(int x, int y)
		{
			// A press frame then a release frame at one point; a button sends its message on the
			// release.
			Frame(x, y, true);
			Frame(x, y, false);
		}

		void Click(Widget widget)
		{
			Rectangle r = widget.WorldRect;
			// The middle of the widget's world rectangle.
			Click(r.X + r.Width / 2, r.Y + r.Height / 2);
		}

		[Fact]
		public void ClickOnAButtonInAWindowReachesTheWindowsMessageHandler()
		{
			RecordingWindow window = new RecordingWindow(mUI, new Rectangle(100, 100, 200, 150));
			Button button = new Button(mUI, window.Pane, new Rectangle(10, 10, 60, 20));
			button.OnReleasedMessage = new Clicked().WithDestinationWidget(window);
			window.Pane.AddWidget(button);
			mUI.AddWindow(window);

			// The pane starts below the 18-pixel title bar, so the button spans (110, 128)-(170, 148)
			Assert.True(Frame(120, 140, true));
			Assert.Empty(window.Received);
			Assert.True(Frame(120, 140, false));

			Assert.IsType<Clicked>(Assert.Single(window.Received));
			Assert.Same(button, window.Sources[0]);
			Assert.False(Frame(120, 140, false));
		}

		[Fact]
		public void TextTypedIntoAFocusedTextEntryWidgetEndsUpInItsText()
		{
			Window window = new Window(mUI, null, new Rectangle(100, 100, 200, 150));
			// Only digits, the dot and the minus sign may be typed.
			List<int> chars = "0123456789.-".Select(c => (int)c).ToList();
			TextEntryWidget entry = new TextEntryWidget(mUI, window.Pane, new Rectangle(10, 10, 100, 25), chars);
			window.Pane.AddWidget(entry);
			mUI.AddWindow(window);

			// Keys sent before the entry has focus add nothing.
			Frame(120, 140, false, Key.One);
			Assert.Equal("", entry.Text);

			Click(entry);
			Assert.Same(entry, mUI.FocusWidget);

			Frame(0, 0, false, (Key)'1');
			Frame(0, 0, false, (Key)'2');
			// 'a' is not an allowed character and is dropped; '5' goes in and Backspace takes it
			// out, leaving "12.".
			Frame(0, 0, false, (Key)'a');
			Frame(0, 0, false, (Key)'.');
			Frame(0, 0, false, (Key)'5');
			Frame(0, 0, false, Key.Backspace);
			Assert.Equal("12.", entry.Text);
			Assert.False(entry.Finished);

			// Return finishes the entry, and keys after it no longer change the text.
			Frame(0, 0, false, Key.Return);
			Frame(0, 0, false, (Key)'7');
			Assert.True(entry.Finished);
			Assert.Equal("12.", entry.Text);
		}

		[Fact]
		public void FileDialogListsTheMatchingFilesAndSendsTheChosenOneToItsTarget()
		{
			// A folder of its own under the temp path, so the listing holds only the files made
			// here.
			string dir = Path.Combine(Path.GetTempPath(), "UITests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				File.WriteAllText(Path.Combine(dir, "b.xml"), "");
				File.WriteAllText(Path.Combine(dir, "a.xml"), "");
				File.WriteAllText(Path.Combine(dir, "notes.txt"), "");
				// A folder whose name matches the mask, as well as a file that does not match.
				Directory.CreateDirectory(Path.Combine(dir, "folder.xml"));

				RecordingWindow target = new RecordingWindow(mUI, new Rectangle(0, 0, 10, 10));
				FileDialog dialog = new FileDialog(mUI, null, target, new Rectangle(100, 100, 300, 300));
				dialog.FileMask = "*.xml";
				dialog.BasePath = dir;
				mUI.AddWindow(dialog);
				Frame(0, 0, false);

				List<Button> files = dialog.Pane.Children.OfType<Button>().Where(b => b.Text != "OK").ToList();
				// Only the two matching files are listed, in name order though b.xml was written
				// first.
				Assert.Equal(new[] { "a.xml", "b.xml" }, files.Select(b => b.Text));

				Click(files[1]);
				// Picking a file sends nothing yet; the OK button sends it with its full path and
				// takes the dialog out of the UI.
				Assert.Empty(target.Received);
				Click(dialog.Pane.Children.OfType<Button>().Single(b => b.Text == "OK"));

				FileDialogSelect select = Assert.IsType<FileDialogSelect>(Assert.Single(target.Received));
				Assert.Equal(Path.Combine(dir, "b.xml"), select.Filename);
				Assert.DoesNotContain(dialog, mUI.RootWidget.Children);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		// A click on a line of a text list selects it; once the list is cleared nothing is selected
		[Fact]
		public void ClickSelectsALineOfATextListAndClearingTheListDropsIt()
		{
			Window window = new Window(mUI, null, new Rectangle(100, 100, 200, 150));
			TextListWidget list = new TextListWidget(mUI, window.Pane, new Rectangle(10, 10, 180, 100));
			list.AddStrings(new[] { "ONE", "TWO" });
			window.Pane.AddWidget(list);
			mUI.AddWindow(window);

			// The pane starts at y 118, and the list at (110,128) in world space; y 132 falls on
			// the first 14-pixel line, "ONE".
			Click(112, 132);
			Assert.Equal("ONE", list.Result);
			list.Clear();
			// Clearing the list also clears its selection.
			Assert.Null(list.Result);
		}

		[Fact]
		public void HiddenWindowsAndHiddenButtonsTakeNoClicks()
		{
			RecordingWindow below = new RecordingWindow(mUI, new Rectangle(100, 100, 200, 150));
			Button belowButton = new Button(mUI, below.Pane, new Rectangle(10, 10, 60, 20));
			belowButton.OnReleasedMessage = new Clicked().WithDestinationWidget(below);
			below.Pane.AddWidget(belowButton);
			mUI.AddWindow(below);

			// Added later with the same rectangle, this window lies over the lower one.
			RecordingWindow above = new RecordingWindow(mUI, new Rectangle(100, 100, 200, 150));
			Button aboveButton = new Button(mUI, above.Pane, new Rectangle(10, 10, 60, 20));
			aboveButton.OnReleasedMessage = new Clicked().WithDestinationWidget(above);
			above.Pane.AddWidget(aboveButton);
			mUI.AddWindow(above);

			above.Hide();
			// Hidden, it lets the click through to the lower window's button.
			Click(120, 140);
			Assert.Single(below.Received);
			Assert.Empty(above.Received);

			// Shown again it covers the lower window, but its hidden button does nothing
			above.Show();
			aboveButton.Hide();
			Click(120, 140);
			// The lower window's count is still one, so the shown upper window blocks the click
			// although its button is hidden.
			Assert.Single(below.Received);
			Assert.Empty(above.Received);
		}

		[Fact]
		public void ReleasingOffAButtonCancelsTheClick()
		{
			RecordingWindow window = new RecordingWindow(mUI, new Rectangle(100, 100, 200, 150));
			Button button = new Button(mUI, window.Pane, new Rectangle(10, 10, 60, 20));
			button.OnReleasedMessage = new Clicked().WithDestinationWidget(window);
			window.Pane.AddWidget(button);
			mUI.AddWindow(window);

			// Down on the button, dragged out of the window and let go there
			Frame(120, 140, true);
			// The press began on the button, so frames stay taken while the button is held, even
			// outside the window.
			Assert.True(Frame(500, 500, true));
			Assert.True(Frame(500, 500, false));
			Assert.Empty(window.Received);

			// The button is up again, so the next click is an ordinary one
			Click(120, 140);
			Assert.Single(window.Received);
		}

		[Fact]
		public void StickyButtonTogglesBetweenItsPressedAndReleasedMessages()
		{
			RecordingWindow window = new RecordingWindow(mUI, new Rectangle(100, 100, 200, 150));
			Button button = new Button(mUI, window.Pane, new Rectangle(10, 10, 60, 20));
			button.Sticky = true;
			button.OnPressedMessage = new Down().WithDestinationWidget(window);
			button.OnReleasedMessage = new Up().WithDestinationWidget(window);
			window.Pane.AddWidget(button);
			mUI.AddWindow(window);

			// The first click sends the pressed message, the second the released one, and Press
			// from code toggles it down again as a click would.
			Click(120, 140);
			Assert.IsType<Down>(Assert.Single(window.Received));
			Click(120, 140);
			button.Press();

			Assert.Collection(window.Received,
				m => Assert.IsType<Down>(m),
				m => Assert.IsType<Up>(m),
				m => Assert.IsType<Down>(m));
		}

		[Fact]
		public void MessageWithoutADestinationClimbsToTheWindowAndACloseEventRemovesIt()
		{
			RecordingWindow window = new RecordingWindow(mUI, new Rectangle(100, 100, 200, 150));
			Button cancel = new Button(mUI, window.Pane, new Rectangle(10, 10, 60, 20));
			// The message has no destination widget, so it climbs from the button to its window,
			// whose base handler removes the window.
			cancel.OnReleasedMessage = new CloseEventArgs();
			window.Pane.AddWidget(cancel);
			mUI.AddWindow(window);

			Click(120, 140);

			Assert.IsType<CloseEventArgs>(Assert.Single(window.Received));
			Assert.DoesNotContain(window, mUI.RootWidget.Children);
			// The window is gone, so a press on the same spot is not taken.
			Assert.False(Frame(120, 140, true));
		}

		[Fact]
		public void DraggingTheTitleBarMovesTheWindow()
		{
			Window window = new Window(mUI, null, new Rectangle(100, 100, 200, 150));
			window.Title = "Moving";
			mUI.AddWindow(window);

			// (150,105) is in the 18-pixel title bar; the release frame's point (170,135) still
			// moves the window, 20 right and 30 down, to (120,130), while the move with the button
			// up does not.
			Frame(150, 105, true);
			Frame(160, 120, true);
			Frame(170, 135, false);
			Frame(300, 300, false);

			Assert.Equal(new Point(120, 130), new Point(window.X, window.Y));
		}

		[Fact]
		public void DraggingTheCornerResizesTheWindowAndAnchoredWidgetsFollow()
		{
			Window window = new Window(mUI, null, new Rectangle(100, 100, 200, 150));
			window.Title = "Resizing";
			window.HasCloseButton = false;
			window.Resizeable = true;

			// Anchored right and bottom with 5-pixel offsets in the 200 x 132 pane: x = 200 - 5 -
			// 40 = 155, y = 132 - 5 - 20 = 107.
			Button corner = new Button(mUI, window.Pane, new Rectangle(0, 0, 40, 20));
			corner.AnchorH = AnchorH.Right;
			corner.AnchorV = AnchorV.Bottom;
			corner.AnchorOffsetRight = 5;
			corner.AnchorOffsetBottom = 5;
			window.Pane.AddWidget(corner);

			ScrollBarX bar = new ScrollBarX(mUI, window.Pane, new Rectangle(0, 0, 0, 16));
			bar.AnchorH = AnchorH.Fill;
			// Filling the width less 10 on each side: 200 - 20 = 180.
			bar.AnchorOffsetLeft = 10;
			bar.AnchorOffsetRight = 10;
			window.Pane.AddWidget(bar);
			mUI.AddWindow(window);

			// The pane is 200 x 132 below the title bar
			Frame(0, 0, false);
			Assert.Equal(new Rectangle(155, 107, 40, 20), corner.LocalRect);
			Assert.Equal(180, bar.Width);

			// (299,249) is the window's bottom-right pixel; dragging it by 50 and 30 makes the
			// window 250 x 180.
			Frame(299, 249, true);
			Frame(349, 279, true);
			Frame(349, 279, false);

			Assert.Equal(new Size(250, 180), new Size(window.Width, window.Height));
			// The pane is now 250 x 162, so the corner button goes to 250 - 45 = 205 and 162 - 25
			// = 137, and the bar widens to 250 - 20 = 230.
			Assert.Equal(new Rectangle(205, 137, 40, 20), corner.LocalRect);
			Assert.Equal(230, bar.Width);
		}
	}
}
