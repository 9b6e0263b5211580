/*
 * Tests the title menu's version check against a local stub update server. Each theory case writes
 * a version file into a temporary root, starts the server on it, and reads the server's port from
 * its first output line. CheckForANewVersion makes that port the default web proxy, clicks the
 * check button, sends OK to the confirm dialog, and polls the menu's private outcome until the
 * worker thread reports. One more Tick then shows the result dialog, whose lines are returned. The
 * proxy and synchronization context are restored afterwards.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Dyson;
using Jalromex.UI;
using Xunit;

namespace Tests.Game
{
	// CHECK FOR A NEW VERSION on the title menu, OK in the dialog that asks, and the answer of the update server
	// (stubs/UpdateServer, started on a free port of 127.0.0.1) shown in a dialog. The game's WebClient reaches it as
	// its HTTP proxy, as http_proxy does for a run of the game. Seams: MainMenu's private title menu, outcome and result dialog.
	[Collection("Game")]
	public class VersionCheckTests
	{
		/// <summary>
		/// These are read by reflection. The outcome field is polled while the check runs, and the
		/// result field holds the dialog that the Tick after the answer puts on the UI.
		/// </summary>
		static readonly FieldInfo MenuField = typeof(MainMenu).GetField("mNewMenu", BindingFlags.NonPublic | BindingFlags.Instance);
		static readonly FieldInfo OutcomeField = typeof(MainMenu).GetField("mVCResult", BindingFlags.NonPublic | BindingFlags.Instance);
		static readonly FieldInfo ResultField = typeof(MainMenu).GetField("mVersionResult", BindingFlags.NonPublic | BindingFlags.Instance);
		static readonly FieldInfo SingleMessage = typeof(Dialog).GetField("mSingleMessage", BindingFlags.NonPublic | BindingFlags.Instance);
		static readonly FieldInfo MessageWidget = typeof(Dialog).GetField("mMessage", BindingFlags.NonPublic | BindingFlags.Instance);
		static readonly FieldInfo TextLines = typeof(TextWidget).GetField("mText", BindingFlags.NonPublic | BindingFlags.Instance);

		/// <summary>
		/// A served version above the game's own gives its download link. One at or below it, such
		/// as 0.30, gives the up-to-date text.
		/// </summary>
		[Theory]
		[InlineData("1.20", "YOUR VERSION IS UP-TO-DATE.")]
		[InlineData("1.30", "http://www.colony-updates.example/files/Dyson130.exe")]
		[InlineData("2.00", "http://www.colony-updates.example/files/Dyson200.exe")]
		[InlineData("0.30", "YOUR VERSION IS UP-TO-DATE.")]
		public void TheVersionTheServerReportsIsComparedWithTheGamesOwn(string served, string shown)
		{
			// Each case has its own random folder, so one served file never leaks into the next
			// case.
			string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(root, "files"));
			File.WriteAllText(Path.Combine(root, "files", "dysonversion.txt"), served + "\n");

			using (Process server = StartServer(root))
			{
				try
				{
					// The server is started on port 0, so it picks its own port. It reports that
					// port as the last colon-separated field of its first output line.
					int port = int.Parse(server.StandardOutput.ReadLine().Split(':').Last(), CultureInfo.InvariantCulture);
					Assert.Contains(shown, CheckForANewVersion(port));
				}
				finally
				{
					server.Kill();
					Directory.Delete(root, true);
				}
			}
		}

		[Fact]
		public void WithoutTheServerTheCheckShowsTheError()
		{
			// Binding to port 0 and stopping at once yields a port with nothing listening, so the
			// request fails and the error dialog appears.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();

			Assert.StartsWith("THERE WAS AN ERROR: ", CheckForANewVersion(port).Single());
		}

		// The lines of the dialog the check ends with
		static List<string> CheckForANewVersion(int proxyPort)
		{
			IWebProxy oldProxy = WebRequest.DefaultWebProxy;
			SynchronizationContext oldContext = SynchronizationContext.Current;
			using (GameSeam seam = new GameSeam())
			{
				try
				{
					// Every request the game makes goes to the stub through this proxy, whatever
					// host it names.
					WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", proxyPort);
					SynchronizationContext.SetSynchronizationContext(null);

					MainMenu menu = new MainMenu();
					Window title = (Window)MenuField.GetValue(menu);
					Button check = title.Children.OfType<Button>().Single(b => b.Text == "CHECK FOR A NEW VERSION OF DYSON");
					// Sends the button's release message straight to the window, as a mouse click
					// would.
					title.ReceiveMessage(check, check.OnReleasedMessage);
					Assert.Equal(TitleMenuResult.VersionCheck, menu.Tick());
					// The first Tick opens the dialog that asks. OK sent to it starts the check,
					// and the menu still reports VersionCheck.
					seam.UI.RootWidget.Children.OfType<Dialog>().Single().ReceiveMessage(null, new DialogResultOK());
					Assert.Equal(TitleMenuResult.VersionCheck, menu.Tick());

					// the answer comes on a worker thread, which must leave the UI alone: the next Tick shows it
					Stopwatch wait = Stopwatch.StartNew();
					// Polls every 20 ms for up to 20 s.
					while (OutcomeField.GetValue(menu).ToString() == "NotYetAttempted" && wait.ElapsedMilliseconds < 20000)
					{
						Thread.Sleep(20);
					}
					// Waits a little longer so that a worker touching the UI would show up here as
					// a dialog.
					Thread.Sleep(200);
					Assert.Empty(seam.UI.RootWidget.Children.OfType<Dialog>());
					menu.Tick();

					Dialog result = (Dialog)ResultField.GetValue(menu);
					Assert.NotNull(result);
					Assert.Same(result, seam.UI.RootWidget.Children.OfType<Dialog>().Single());
					// A dialog holds either one message or the lines of its text widget.
					if (SingleMessage.GetValue(result) != null)
					{
						return new List<string> { (string)SingleMessage.GetValue(result) };
					}
					return (List<string>)TextLines.GetValue(MessageWidget.GetValue(result));
				}
				finally
				{
					WebRequest.DefaultWebProxy = oldProxy;
					SynchronizationContext.SetSynchronizationContext(oldContext);
				}
			}
		}

		static Process StartServer(string root)
		{
			string dir = Directory.GetCurrentDirectory();
			// Walks up from the working directory to the first folder that holds the stub.
			while (!File.Exists(Path.Combine(dir, "stubs", "UpdateServer", "update_server.py")))
			{
				dir = Path.GetDirectoryName(dir);
			}

			ProcessStartInfo start = new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", "UpdateServer", "update_server.py") + "\" 0 \"" + root + "\"");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			return Process.Start(start);
		}
	}
}
