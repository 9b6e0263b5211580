/*
 * Builds a 400x400 options window that starts hidden and can be moved, and whose controls edit the
 * shared Globals.P settings. The constructor stacks widgets downward by passing a y position
 * through the Add helpers, each advancing it by a widget height plus a 4-pixel gap. The DONE
 * button is instead anchored bottom-right. Sticky toggle buttons send OptionsWindowArgs with true
 * on press and false on release, and ReceiveMessage writes these into the settings. Update
 * rebuilds the readout texts every frame and copies both slider positions back into the tooltip
 * wait settings.
 */
using System.Drawing;
using Jalromex.UI;
using Jalromex.Core;

namespace Dyson
{
	class OptionsWindow : Window
	{
		public OptionsWindow(UI manager)
			: base(manager, null, new Rectangle(0, 0, 400, 400))
		{
			// Set up the window.
			this.HasCloseButton = false;
			this.HasHideButton = false;
			this.Title = "OPTIONS";
			this.Resizeable = false;
			this.Hidden = true;
			this.Moveable = true;
			this.AlwaysOnTop = true;

			// This height applies only to the DONE button; the toggle buttons below use 32.
			int height = 64;

			// Add the done button
			Button b = new Button(Manager, this.Pane, new Rectangle(0, 0, 96, height));
			b.AnchorH = AnchorH.Right;
			b.AnchorV = AnchorV.Bottom;
			b.Text = "DONE";
			b.TextSize = 2.0f;
			b.OnReleasedMessage = new OptionsWindowArgs(OptionsWindowArgs.ResultCode_Done).WithDestinationWidget(this);
			this.Pane.AddWidget(b);
			int ypos = 20;

			// Add tooltip sliders
			ypos = AddToolTips(ypos);
			AddMusic(ref b, ref ypos);
			AddAutoHide(ref b, ref ypos);
			AddFullScreen(ref b, ref ypos);
			// Sends itself a resize message so the anchored widgets, such as DONE at bottom-right
			// and the fill-width sliders, are laid out for the window's size.
			this.ReceiveMessage(this, new OnResizeEventArgs().WithDestinationWidget(this));
		}

		#region UI creation code

		/// <summary>
		/// Presses the sticky button at creation when AutoHide is nonzero, so the button starts in
		/// step with the stored setting.
		/// </summary>
		private void AddAutoHide(ref Button b, ref int y)
		{
			// Add button 1
			b = new Button(Manager, this.Pane, new Rectangle(0, y, 32, 32));
			b.Sticky = true;
			if (Globals.P.AutoHide != 0)
			{
				b.Press();
			}
			b.OnReleasedMessage = new OptionsWindowArgs(OptionsWindowArgs.ResultCode_AutoHide, false).WithDestinationWidget(this);
			b.OnPressedMessage = new OptionsWindowArgs(OptionsWindowArgs.ResultCode_AutoHide, true).WithDestinationWidget(this);
			this.Pane.AddWidget(b);

			// Add text 1
			mAutoHideText = new TextWidget(Manager, this.Pane,
				new Rectangle(40, y, this.Width - 48, 32));
			mAutoHideText.TextColour = new ColorF(1.0f, 1.0f, 1.0f, 1.0f);
			mAutoHideText.TextScale = 2.0f;
			mAutoHideText.Mask = false;
			this.Pane.AddWidget(mAutoHideText);
			mAutoHideText.AddString("AUTOHIDE THE INFO BAR");
			y += mAutoHideText.Height + 4;
		}

		private void AddFullScreen(ref Button b, ref int y)
		{
			// Add button 1
			b = new Button(Manager, this.Pane, new Rectangle(0, y, 32, 32));
			b.Sticky = true;
			if (Globals.P.FullScreen != 0)
			{
				b.Press();
			}
			b.OnReleasedMessage = new OptionsWindowArgs(OptionsWindowArgs.ResultCode_FullScreen, false).WithDestinationWidget(this);
			b.OnPressedMessage = new OptionsWindowArgs(OptionsWindowArgs.ResultCode_FullScreen, true).WithDestinationWidget(this);
			this.Pane.AddWidget(b);

			// Add text 1
			mFullScreenText = new TextWidget(Manager, this.Pane,
				new Rectangle(40, y, this.Width - 48, 32));
			mFullScreenText.TextColour = new ColorF(1.0f, 1.0f, 1.0f, 1.0f);
			mFullScreenText.TextScale = 2.0f;
			mFullScreenText.Mask = false;
			this.Pane.AddWidget(mFullScreenText);
			mFullScreenText.AddString("FULLSCREEN MODE");
			y += mFullScreenText.Height + 4;
		}

		/// <summary>
		/// Each slider adds 16+4 and each readout 60+4, so y grows by 168; starting from 20 it
		/// returns 188.
		/// </summary>
		private int AddToolTips(int y)
		{
			// The width of 0 is a placeholder, since AnchorH.Fill with 4-pixel offsets sets the
			// horizontal extent.
			mToolTipTimeScroller = new ScrollBarX(Manager, this.Pane, new Rectangle(0, y, 0, 16));
			mToolTipTimeScroller.Height = 16;
			mToolTipTimeScroller.DataWidth = 2000;
			mToolTipTimeScroller.AnchorH = AnchorH.Fill;
			mToolTipTimeScroller.AnchorOffsetLeft = 4;
			mToolTipTimeScroller.AnchorOffsetRight = 4;
			// Settings hold seconds, so they are converted to milliseconds; for example, 0.5 s
			// becomes 500 ms, which SetToolTipTime turns into Scroll(0.25).
			SetToolTipTime((int)(Globals.P.ToolTipWait * 1000));
			this.Pane.AddWidget(mToolTipTimeScroller);
			y += mToolTipTimeScroller.Height + 4;

			mToolTipTimeResult = new TextWidget(Manager, this.Pane,
				new Rectangle(8, y, this.Width - 16, 60));
			mToolTipTimeResult.TextColour = new ColorF(1.0f, 1.0f, 1.0f, 1.0f);
			mToolTipTimeResult.TextScale = 2.0f;
			mToolTipTimeResult.Mask = false;
			this.Pane.AddWidget(mToolTipTimeResult);
			y += mToolTipTimeResult.Height + 4;
		
			mToolTipTimeScroller2 = new ScrollBarX(Manager, this.Pane, new Rectangle(0, y, 0, 16));
			mToolTipTimeScroller2.Height = 16;
			mToolTipTimeScroller2.DataWidth = 2000;
			mToolTipTimeScroller2.AnchorH = AnchorH.Fill;
			mToolTipTimeScroller2.AnchorOffsetLeft = 4;
			mToolTipTimeScroller2.AnchorOffsetRight = 4;
			SetToolTipTime2((int)(Globals.P.ToolTipWaitUI * 1000));
			this.Pane.AddWidget(mToolTipTimeScroller2);
			y += mToolTipTimeScroller2.Height + 4;

			mToolTipTimeResult2 = new TextWidget(Manager, this.Pane,
				new Rectangle(8, y, this.Width - 16, 60));
			mToolTipTimeResult2.TextColour = new ColorF(1.0f, 1.0f, 1.0f, 1.0f);
			mToolTipTimeResult2.TextScale = 2.0f;
			mToolTipTimeResult2.Mask = false;
			this.Pane.AddWidget(mToolTipTimeResult2);
			y += mToolTipTimeResult2.Height + 4;


			return y;
		}

		/// <summary>
		/// No string is added here; Update writes this label every frame so it shows the current
		/// music state.
		/// </summary>
		private void AddMusic(ref Button b, ref int y)
		{
			// Add button 1
			b = new Button(Manager, this.Pane, new Rectangle(0, y, 32, 32));
			b.Sticky = true;
			if (Globals.P.MusicOn.Int != 0)
			{
				b.Press();
			}
			b.OnReleasedMessage = new OptionsWindowArgs(OptionsWindowArgs.ResultCode_Music, false).WithDestinationWidget(this);
			b.OnPressedMessage = new OptionsWindowArgs(OptionsWindowArgs.ResultCode_Music, true).WithDestinationWidget(this);
			this.Pane.AddWidget(b);

			// Add text 1
			mMusicText = new TextWidget(Manager, this.Pane,
				new Rectangle(40, y, this.Width - 48, 32));
			mMusicText.TextColour = new ColorF(1.0f, 1.0f, 1.0f, 1.0f);
			mMusicText.TextScale = 2.0f;
			mMusicText.Mask = false;
			this.Pane.AddWidget(mMusicText);
			y += mMusicText.Height + 4;
		}

		#endregion UI creation code

		#region Exposed methods

		/// <summary>
		/// Maps milliseconds to a fraction of the 2000-wide slider range; for example, 1000 ms
		/// gives Scroll(0.5).
		/// </summary>
		public void SetToolTipTime(int ms)
		{
			mToolTipTimeScroller.Scroll(ms/2000.0f);
		}

		public void SetToolTipTime2(int ms)
		{
			mToolTipTimeScroller2.Scroll(ms/2000.0f);
		}

		#endregion Exposed methods

		#region Variables

		ScrollBarX mToolTipTimeScroller;
		TextWidget mToolTipTimeResult;
		ScrollBarX mToolTipTimeScroller2;
		TextWidget mToolTipTimeResult2;
		TextWidget mMusicText;
		TextWidget mAutoHideText;
		TextWidget mFullScreenText;

		#endregion

		/// <summary>
		/// On the first Update after construction, the slider positions are set again from the
		/// settings. The readouts are then cleared and refilled so they match the sliders.
		/// </summary>
		public override void Update()
		{
			base.Update();
			if (mFirstFrame)
			{
				SetToolTipTime((int)(Globals.P.ToolTipWait * 1000));
				SetToolTipTime2((int)(Globals.P.ToolTipWaitUI * 1000));
				mFirstFrame = false;
			}

			// Update the UI tooltip readout string
			mToolTipTimeResult.Clear();
			mToolTipTimeResult.AddString("UI TOOLTIP DELAY: " + 
				mToolTipTimeScroller.AbsoluteX.ToString() + "ms");
			mToolTipTimeResult.AddString("(SET TO 0 TO DISABLE)");

			// Update the tooltip readout string
			mToolTipTimeResult2.Clear();
			mToolTipTimeResult2.AddString("ASTEROID TOOLTIP DELAY: " + 
				mToolTipTimeScroller2.AbsoluteX.ToString() + "ms");
			mToolTipTimeResult2.AddString("(SET TO 0 TO DISABLE)");

			// Update the music readout string
			mMusicText.Clear();
			mMusicText.AddString("TOGGLE MUSIC (CURRENTLY: " + 
				(Globals.P.MusicOn.Int != 0 ? "ON)" : "OFF)"));

			// Update the ToolTip readout variable
			Globals.P.ToolTipWait = mToolTipTimeScroller.AbsoluteX / 1000.0f;
			Globals.P.ToolTipWaitUI = mToolTipTimeScroller2.AbsoluteX / 1000.0f;
		}

		/// <summary>
		/// Cleared after the first Update, so the settings are pushed into the sliders only once.
		/// </summary>
		bool mFirstFrame = true;

		/// <summary>
		/// Handles the four OptionsWindowArgs result codes and consumes them. Any other code, and
		/// any other message type, goes to the base window.
		/// </summary>
		public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
		{
			if (message is OptionsWindowArgs)
			{
				OptionsWindowArgs owa = (OptionsWindowArgs)message;
				switch (owa.Result)
				{
					case OptionsWindowArgs.ResultCode_Music:
						// Music is changed through MusicOn.Set, while the other toggles assign
						// plain ints.
						Globals.P.MusicOn.Set(owa.Option ? 1 : 0);
						return true;
					case OptionsWindowArgs.ResultCode_Done:
						this.Hide();
						// The window is hidden before saving, so it stays closed even if the save
						// fails. A failure is reported in a Dialog showing the exception message
						// instead of being thrown on.
						string TempPath = Game.RootDocsDirectory + "user.settings";
						try
						{
							Game.Vada.Save(Globals.P.Dir, TempPath);
						}
						catch (System.Exception e)
						{
							Game.UI.AddWindow(new Dialog(
								"Couldn't save the options file.\nThe error reported was:\n" + e.Message));
						}
						return true;
					case OptionsWindowArgs.ResultCode_AutoHide:
						Globals.P.AutoHide = owa.Option ? 1 : 0;
						return true;
					case OptionsWindowArgs.ResultCode_FullScreen:
						Globals.P.FullScreen = owa.Option ? 1 : 0;
						return true;
				}
			}
			return base.ReceiveMessage(SourceWidget, message);
		}
	}
}
