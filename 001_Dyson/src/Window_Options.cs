/*
 * Builds a fixed 400x400 options window that starts hidden and edits the shared settings in
 * Globals.P. The constructor lays out rows from top to bottom, passing a running y offset through
 * the Add helpers so each row sits below the last. Sticky toggle buttons send Button messages
 * whose Data[0] picks the setting and whose Data[1] is 1 on press and 0 on release, and
 * ReceiveMessage writes that value into Globals.P. Update reads the two tooltip sliders back,
 * stores the delays in seconds and refreshes the labels. DONE hides the window and saves the
 * settings.
 */
using System;
using Jalromex.UI;
using Jalromex;
using Jalromex.Core;


namespace ProcGenGame {
	class OptionsWindow : Window {

		/// <summary>
		/// This slider holds the UI tooltip delay in milliseconds, from 0 to 2000, and Update
		/// copies its AbsoluteX into Globals.P.ToolTipWait.
		/// </summary>
		ScrollBarX mToolTipTimeScroller = null;
		TextWidget mToolTipTimeResult = null;

		/// <summary>
		/// This slider uses the same range for the asteroid tooltip delay, which Update stores in
		/// Globals.P.ToolTipWaitUI.
		/// </summary>
		ScrollBarX mToolTipTimeScroller2 = null;
		TextWidget mToolTipTimeResult2 = null;


		/// <summary>
		/// The label is left empty when built; Update fills it so it shows the current MusicOn
		/// state.
		/// </summary>
		TextWidget mMusicText = null;

		TextWidget mAutoHideText = null;

		TextWidget mFullScreenText = null;

		/// <summary>
		/// Divides by 2000, the slider's DataWidth, to turn milliseconds into a fraction of the
		/// track: 500 ms gives 0.25.
		/// </summary>
		public void SetToolTipTime(int ms) {
			mToolTipTimeScroller.Scroll((float)ms / 2000f);
		}

		public void SetToolTipTime2(int ms) {
			mToolTipTimeScroller2.Scroll((float)ms / 2000f);
		}


		public OptionsWindow(UI manager): base(manager, null, new System.Drawing.Rectangle(0, 0, 400, 400)) {
			
			HasCloseButton = false;
			HasHideButton = false;
			Title = "OPTIONS";
			Resizeable = false;
			Hidden = true;
			Moveable = true;
			AlwaysOnTop = true; //why not?		
			
			
			int doneButtonHeight = 64;
			
			Button b = new Button(Manager, Pane, new System.Drawing.Rectangle(0, 0, 96, doneButtonHeight));
			b.AnchorH = AnchorH.Centre;
			b.AnchorV = AnchorV.Bottom;
			b.Text = "DONE";
			b.TextSize = 2f;

			b.OnReleasedMessage = new Message();
			b.OnReleasedMessage.Type = MessageType.Button;
			// Id 1 is the case ReceiveMessage treats as close, which hides the window and saves.
			b.OnReleasedMessage.Data[0] = 1;

			Pane.AddWidget(b);

			// Running vertical offset in pixels; each helper places its row at y and then moves y
			// down by the row's height plus a 4-pixel gap.
			int y = 20;

			y = AddToolTips(y);

			// b is reassigned to each new toggle. The DONE button has already been added to the
			// pane, so it stays on screen.
			AddMusic(ref b, ref y);			
			AddAutoHide(ref b, ref y);
			AddFullScreen(ref b, ref y);
		}

		void AddAutoHide(ref Button b, ref int y) {
			b = new Button(Manager, Pane, new System.Drawing.Rectangle(0, y, 32, 32));
			b.Sticky = true;
			// Pressing the sticky button here makes the window open showing the stored setting.
			if (Globals.P.AutoHide != 0) {
				b.Press();
			}

			// Id 2 sends 0 on release and 1 on press, and ReceiveMessage copies Data[1] straight
			// into Globals.P.AutoHide.
			b.OnReleasedMessage = new Message();
			b.OnReleasedMessage.Type = MessageType.Button;
			b.OnReleasedMessage.Data[0] = 2;
			b.OnReleasedMessage.Data[1] = 0;
			b.OnPressedMessage = new Message();
			b.OnPressedMessage.Type = MessageType.Button;
			b.OnPressedMessage.Data[0] = 2;
			b.OnPressedMessage.Data[1] = 1;

			Pane.AddWidget(b);

			mAutoHideText = new TextWidget(Manager, Pane, new System.Drawing.Rectangle(40, y, Width - 48, 32));
			mAutoHideText.TextColour = new ColorF(1f, 1f, 1f, 1f);
			mAutoHideText.TextScale = 2f;
			mAutoHideText.Mask = false;

			Pane.AddWidget(mAutoHideText);

			mAutoHideText.AddString("AUTOHIDE THE INFO BAR");

			y += mAutoHideText.Height + 4;
		}

		void AddFullScreen(ref Button b, ref int y) {
			b = new Button(Manager, Pane, new System.Drawing.Rectangle(0, y, 32, 32));
			b.Sticky = true;
			if (Globals.P.FullScreen != 0) {
				b.Press();
			}

			// Id 3 works the same way for Globals.P.FullScreen.
			b.OnReleasedMessage = new Message();
			b.OnReleasedMessage.Type = MessageType.Button;
			b.OnReleasedMessage.Data[0] = 3;
			b.OnReleasedMessage.Data[1] = 0;
			b.OnPressedMessage = new Message();
			b.OnPressedMessage.Type = MessageType.Button;
			b.OnPressedMessage.Data[0] = 3;
			b.OnPressedMessage.Data[1] = 1;

			Pane.AddWidget(b);

			mFullScreenText = new TextWidget(Manager, Pane, new System.Drawing.Rectangle(40, y, Width - 48, 32));
			mFullScreenText.TextColour = new ColorF(1f, 1f, 1f, 1f);
			mFullScreenText.TextScale = 2f;
			mFullScreenText.Mask = false;

			Pane.AddWidget(mFullScreenText);

			mFullScreenText.AddString("FULLSCREEN MODE");

			y += mFullScreenText.Height + 4;
		}

		int AddToolTips(int y) {
			// The slider starts with zero width. AnchorH.Fill with 4-pixel offsets on each side
			// stretches it across the pane.
			mToolTipTimeScroller = new ScrollBarX(Manager, Pane, new System.Drawing.Rectangle(0, y, 0, 16));
			mToolTipTimeScroller.Height = 16;
			mToolTipTimeScroller.DataWidth = 2000;
			mToolTipTimeScroller.AnchorH = AnchorH.Fill;
			mToolTipTimeScroller.AnchorOffsetLeft = 4;
			mToolTipTimeScroller.AnchorOffsetRight = 4;

			// The anchor is recalibrated before the stored delay is applied, so the scroll
			// position is set on the slider at its filled width.
			Message message = new Message();
			message.Type = MessageType.OnAnchorRecalibrate;
			mToolTipTimeScroller.ReceiveMessage(null, message);
			mToolTipTimeScroller.Recalibrate();
			// ToolTipWait is kept in seconds: 0.75 becomes 750 ms, which is 0.375 of the track.
			SetToolTipTime((int)(Globals.P.ToolTipWait * 1000f));

			Pane.AddWidget(mToolTipTimeScroller);

			y += mToolTipTimeScroller.Height + 4;

			// This two-line label is 60 pixels tall, and Update fills it with the delay and the
			// note that 0 disables it.
			mToolTipTimeResult = new TextWidget(Manager, Pane, new System.Drawing.Rectangle(8, y, Width - 16, 60));
			mToolTipTimeResult.TextColour = new ColorF(1f, 1f, 1f, 1f);
			mToolTipTimeResult.TextScale = 2f;
			mToolTipTimeResult.Mask = false;

			Pane.AddWidget(mToolTipTimeResult);

			y += mToolTipTimeResult.Height + 4;



			mToolTipTimeScroller2 = new ScrollBarX(Manager, Pane, new System.Drawing.Rectangle(0, y, 0, 16));
			mToolTipTimeScroller2.Height = 16;
			mToolTipTimeScroller2.DataWidth = 2000;
			mToolTipTimeScroller2.AnchorH = AnchorH.Fill;
			mToolTipTimeScroller2.AnchorOffsetLeft = 4;
			mToolTipTimeScroller2.AnchorOffsetRight = 4;

			message = new Message();
			message.Type = MessageType.OnAnchorRecalibrate;
			mToolTipTimeScroller2.ReceiveMessage(null, message);
			mToolTipTimeScroller2.Recalibrate();
			// The second slider loads from ToolTipWaitUI, the same field Update writes from this
			// slider.
			SetToolTipTime2((int)(Globals.P.ToolTipWaitUI * 1000f));

			Pane.AddWidget(mToolTipTimeScroller2);

			y += mToolTipTimeScroller2.Height + 4;

			mToolTipTimeResult2 = new TextWidget(Manager, Pane, new System.Drawing.Rectangle(8, y, Width - 16, 60));
			mToolTipTimeResult2.TextColour = new ColorF(1f, 1f, 1f, 1f);
			mToolTipTimeResult2.TextScale = 2f;
			mToolTipTimeResult2.Mask = false;

			Pane.AddWidget(mToolTipTimeResult2);

			y += mToolTipTimeResult2.Height + 4;



			// The toggle rows start at this y, below the last label.
			return y;
		}

		void AddMusic(ref Button b, ref int y) {
			b = new Button(Manager, Pane, new System.Drawing.Rectangle(0, y, 32, 32));
			b.Sticky = true;
			if (Globals.P.MusicOn.Int != 0) {
				b.Press();
			}

			b.OnReleasedMessage = new Message();
			b.OnReleasedMessage.Type = MessageType.Button;
			// Id 0 is the music toggle, and ReceiveMessage passes Data[1] to MusicOn.Set.
			b.OnReleasedMessage.Data[0] = 0;
			b.OnReleasedMessage.Data[1] = 0;
			b.OnPressedMessage = new Message();
			b.OnPressedMessage.Type = MessageType.Button;
			b.OnPressedMessage.Data[0] = 0;
			b.OnPressedMessage.Data[1] = 1;

			Pane.AddWidget(b);

			mMusicText = new TextWidget(Manager, Pane, new System.Drawing.Rectangle(40, y, Width - 48, 32));
			mMusicText.TextColour = new ColorF(1f, 1f, 1f, 1f);
			mMusicText.TextScale = 2f;
			mMusicText.Mask = false;

			Pane.AddWidget(mMusicText);

			y += mMusicText.Height + 4;
		}

		/// <summary>
		/// Rebuilds the labels and writes the slider values back each time it runs, so Globals.P
		/// follows the sliders without waiting for DONE.
		/// </summary>
		public override void Update() {
			base.Update();

			mToolTipTimeResult.Clear();
			mToolTipTimeResult.AddString("UI TOOLTIP DELAY: " + mToolTipTimeScroller.AbsoluteX.ToString() + "ms");
			mToolTipTimeResult.AddString("(SET TO 0 TO DISABLE)");

			mToolTipTimeResult2.Clear();
			mToolTipTimeResult2.AddString("ASTEROID TOOLTIP DELAY: " + mToolTipTimeScroller2.AbsoluteX.ToString() + "ms");
			mToolTipTimeResult2.AddString("(SET TO 0 TO DISABLE)");

			mMusicText.Clear();
			mMusicText.AddString("TOGGLE MUSIC (CURRENTLY: " + (Globals.P.MusicOn.Int != 0 ? "ON)" : "OFF)"));

			// AbsoluteX is shown as milliseconds, and dividing by 1000 stores seconds: 1500
			// becomes 1.5.
			Globals.P.ToolTipWait = (float)(mToolTipTimeScroller.AbsoluteX) / 1000f;
			Globals.P.ToolTipWaitUI = (float)(mToolTipTimeScroller2.AbsoluteX) / 1000f;
		}

		/// <summary>
		/// Handles the Button ids set up above and returns true to mark them handled. Other message
		/// types and ids fall through to the base window.
		/// </summary>
		public override bool ReceiveMessage(Jalromex.UI.Widget SourceWidget, Jalromex.UI.Message message) {
			if (message.Type == MessageType.Button) {
				switch (message.Data[0]) {
					case 0: //music toggle
						Globals.P.MusicOn.Set(message.Data[1]);
						return true;
					case 1: //close
						Hide();
						// The save runs after the window hides and writes the values that Update
						// and the toggles have already put into Globals.P.
						Game.Vada.Save(Globals.P.Dir, "Resources/user.settings");
						return true;
					case 2:
						Globals.P.AutoHide = message.Data[1];
						return true;
					case 3:
						Globals.P.FullScreen = message.Data[1];
						return true;
				}
			}

			return base.ReceiveMessage(SourceWidget, message);
		}
	}
}
