/*
 * Runs the title screen. Tick is called each frame to handle menu choices, show dialogs and report
 * the choice to the caller. Render clears the screen and draws the title, version and credit text
 * and a faint background. A version check goes through several steps: the menu asks for it, a
 * confirmation dialog appears, and OK starts an asynchronous download. The completion handler
 * parses the reply and stores an action, which the next Tick runs to show the result dialog. Init
 * and Shutdown add and remove the colour picker window and switch the title menu on and off, so
 * they must be called as a pair.
 */
using System;
using System.Drawing;
using System.Net;
using Jalromex;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.Drawing;
using Tao.OpenGl;

namespace Dyson {
	class MainMenu {
		private enum VersionConnectionResult {
			NotYetAttempted,
			Error,
			NewVersion,
			CurrentVersion
		}

		/// <summary>
		/// Outcome of the last version download, set by DownloadComplete and read by the result
		/// action.
		/// </summary>
		private VersionConnectionResult mVCResult;
		private string mConnectionException;

		private string mConnectionText = "";

		// Shows the version result dialog; set by the download callback (a worker thread), run by Tick on the game's thread.
		private Action mShowVersionResult;

		/// <summary>
		/// A single WebClient is reused for every check; its completion handler is attached once,
		/// in the constructor.
		/// </summary>
		private WebClient wc = new WebClient();

		private Dialog mReallyCheck;
		private Dialog mVersionResult;

		private ColourPickerWindow mColourPickerWindow;

		private TitleMenuNew mNewMenu = new TitleMenuNew();

		public MainMenu() {
			wc.DownloadDataCompleted += new DownloadDataCompletedEventHandler(DownloadComplete);
		}

		public void Init() {
			mNewMenu.Activate();

			mColourPickerWindow = new ColourPickerWindow(Game.UI);
			Game.UI.AddWindow(mColourPickerWindow);
		}

		public void Shutdown() {
			mNewMenu.Deactivate();

			Game.UI.RemoveWindow(mColourPickerWindow);
			mColourPickerWindow = null;
		}

		public TitleMenuResult Tick() {
			TitleMenuResult result = TitleMenuResult.Nothing;

			// The pending action is cleared right after it runs, so a result dialog is created
			// only once per download.
			if (mShowVersionResult != null) {
				mShowVersionResult();
				mShowVersionResult = null;
			}

			// Really check for version?
			if (mReallyCheck != null) {
				if (mReallyCheck.Result == Dialog.DialogResult.OK) {
					// Do it.
					if (!wc.IsBusy) {
						wc.DownloadDataAsync(new Uri("http://www.colony-updates.example/files/dysonversion.txt"));
					}

					Game.UI.RemoveWindow(mReallyCheck);
					mReallyCheck = null;

					// Returns early, so the result dialog and the menu's choice are not handled
					// until the next Tick.
					return TitleMenuResult.VersionCheck;
				} else if (mReallyCheck.Result == Dialog.DialogResult.Cancel) {
					Game.UI.RemoveWindow(mReallyCheck);
					mReallyCheck = null;
				}
			}

			// Version check result thing.
			if (mVersionResult != null) {
				// The result dialog is removed as soon as it has any answer other than
				// NotFinished.
				if (mVersionResult.Result != Dialog.DialogResult.NotFinished) {
					Game.UI.RemoveWindow(mVersionResult);
					mVersionResult = null;
				}
			}

			switch (mNewMenu.Result) {
				case TitleMenuResult.Options:
					// The options window is centred only while it is hidden, so a window already
					// on screen keeps its position.
					if (Game.Instance.OptionsWindow.Hidden) {
						Game.Instance.OptionsWindow.X = Game.Instance.ScreenWidth / 2 - Game.Instance.OptionsWindow.Width / 2;
						Game.Instance.OptionsWindow.Y = Game.Instance.ScreenHeight / 2 - Game.Instance.OptionsWindow.Height / 2;
						Game.Instance.OptionsWindow.Update();
					}
					
					Game.Instance.OptionsWindow.Show();
					break;
				case TitleMenuResult.VersionCheck:
					// Any earlier confirmation dialog is removed first, so only one is registered
					// with the UI.
					if (mReallyCheck != null) Game.UI.RemoveWindow(mReallyCheck);

					mReallyCheck = new Dialog("CONNECT TO THE INTERNET AND CHECK FOR A NEW VERSION?", true, true);
					Game.UI.AddWindow(mReallyCheck);

					break;
				case TitleMenuResult.Nothing:
					break;
			}

			result = mNewMenu.Result;
			// The menu's result is reset after it is read, so each choice is reported to the
			// caller once.
			mNewMenu.Result = TitleMenuResult.Nothing;

			return result;
		}

		public void Render() {
			ColorF backdrop = Game.Instance.BackdropColour;
			Tao.OpenGl.Gl.glClearColor(backdrop.R, backdrop.G, backdrop.B, 1.0f);
			Tao.OpenGl.Gl.glClear(Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT | Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT);
			Tao.OpenGl.Gl.glBlendFunc(Tao.OpenGl.Gl.GL_SRC_ALPHA, Tao.OpenGl.Gl.GL_ONE_MINUS_SRC_ALPHA);

			// When the help window is open and not closing, only the clear is done and the menu is
			// not drawn.
			if (Game.Instance.HelpWindow != null && Game.Instance.HelpWindow.IsVisible && !Game.Instance.HelpWindow.Closing) return;

			Gl.glViewport(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight);
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glLoadIdentity();

			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glLoadIdentity();
			// The projection puts y = 0 at the top of the screen and y = height at the bottom, so
			// the text positions below count down from the top edge.
			Gl.glOrtho(0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight, 0, 100, -100);

			float scale = 2;

			int lineheight = (int)(12f * scale);
			// The left margin is 50 pixels plus 2% of the screen width, so a 1000-pixel screen
			// gives 70; lines are 12 × 2 = 24 pixels apart.
			int xpos = 50 + (int)(Game.Instance.ScreenWidth * 0.02f);

			Game.Font.PrintString("DYSON", xpos, (Game.Instance.ScreenHeight) / 4, Color.DarkBlue, false, scale, true);

			Game.Font.PrintString("v" + Game.Instance.MajorVersion + "." + Game.Instance.MinorVersion.ToString("00") + " IGF Showfloor build.", 4, Game.Instance.ScreenHeight - lineheight * 2, Color.DarkBlue, false, scale, true);
			Game.Font.PrintString("----WORK IN PROGRESS---- For update news please visit WWW.COLONY-UPDATES.EXAMPLE", 4, Game.Instance.ScreenHeight - lineheight, Color.DarkBlue, false, scale, true);

			int ypos = Game.Instance.ScreenHeight / 2;
			Game.Font.PrintString("by", xpos, ypos, Color.Black, scale);
			ypos += lineheight;
			Game.Font.PrintString("SAM HOLLOWAY", xpos, ypos, Color.Maroon, scale);
			ypos += lineheight;
			Game.Font.PrintString("PAT LINDQVIST", xpos, ypos, Color.Maroon, scale);
			ypos += lineheight;
			ypos += lineheight;
			ypos += lineheight;
			Game.Font.PrintString("music and sound by", xpos, ypos, Color.Black, scale);
			ypos += lineheight;
			Game.Font.PrintString("NORTHWIND", xpos, ypos, Color.Maroon, scale);
			ypos += lineheight;

			int width = Game.Font.GetStringWidth(mConnectionText, 1f);
			ColorF con = new ColorF(0, 0, 0, 0.8f);
			float centrex = Game.Instance.ScreenWidth / 2;
			// The connection text is centred horizontally, 14 pixels from the top.
			Game.Font.BatchString(mConnectionText, new Vector3f(centrex - width / 2, 14, -20), con, false, 1.0f);

			GLSprite background = Game.GetSprite(Game.TextureIndex.Background);
			// The background image is stretched from a 512×512 source area over the whole screen
			// with alpha 50, so it appears faint.
			if (background != null) background.Draw(new Rectangle(0, 0, 512, 512), new Rectangle(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight), Color.FromArgb(50, 255, 255, 255), false, false, 0);

			Batcher.Instance.Flush();
			Batcher.Instance.Flush();
		}

		private void DownloadComplete(object sender, DownloadDataCompletedEventArgs args) {

			int majorversion = Game.Instance.MajorVersion;
			int minorversion = Game.Instance.MinorVersion;

			// End the asynchrounous thing.
			wc.CancelAsync();

			// See what we've got.
			if (args.Error != null) {
				mVCResult = VersionConnectionResult.Error;
				mConnectionException = args.Error.Message;
			} else if (args.Result != null) {
				byte[] data = args.Result;

				// Each byte is an ASCII digit, so subtracting 48 (the code for '0') gives its
				// value. Bytes 0, 2 and 3 are read, so a reply of "1.05" gives major 1 and minor 0
				// × 10 + 5 = 5.
				majorversion = data[0] - 48;
				byte minhi = (byte)(data[2] - 48);
				byte minlow = (byte)(data[3] - 48);

				minorversion = minhi * 10 + minlow;

				// A version is newer if its major number is higher, or if the major numbers are
				// equal and its minor number is higher.
				if (majorversion > Game.Instance.MajorVersion || (majorversion == Game.Instance.MajorVersion && minorversion > Game.Instance.MinorVersion)) {
					mVCResult = VersionConnectionResult.NewVersion;
				} else {
					mVCResult = VersionConnectionResult.CurrentVersion;
				}
			} else {
				mVCResult = VersionConnectionResult.Error;
				mConnectionException = args.Error.Message;
			}

			// The dialog is built in an action rather than here; the parsed version numbers are
			// captured for the download link text.
			mShowVersionResult = delegate {
			switch (mVCResult) {
				case VersionConnectionResult.CurrentVersion:
					// A dialog is created only if no result dialog is open, so an open one is
					// never replaced.
					if (mVersionResult == null) {
						mVersionResult = new Dialog("YOUR VERSION IS UP-TO-DATE.", true, false);
						Game.UI.AddWindow(mVersionResult);
					}
					break;
				case VersionConnectionResult.NewVersion:
					if (mVersionResult == null) {
						mVersionResult = new Dialog(new System.Collections.Generic.List<string>(new string[] { "A NEW VERSION IS AVAILABLE.", "PLEASE DOWNLOAD FROM", "http://www.colony-updates.example/files/Dyson" + majorversion + "" + minorversion.ToString("00") + ".exe", "NOTE: CASE SENSITIVE URL!" }), true, false);
						Game.UI.AddWindow(mVersionResult);
					}
					break;
				case VersionConnectionResult.Error:
					if (mVersionResult == null) {
						mVersionResult = new Dialog("THERE WAS AN ERROR: " + mConnectionException, true, false);
						Game.UI.AddWindow(mVersionResult);
					}
					break;
			}
			};
		}
	}
}
