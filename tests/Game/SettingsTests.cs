using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Dyson;
using Jalromex.Maths;
using Jalromex.UI;
using SdlDotNet.Input;
using Xunit;

namespace Tests.Game
{
	[Collection("Game")]
	public class SettingsTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so every test gets its own empty folder.
		/// Dispose deletes it with its files.
		/// </summary>
		readonly string mFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

		public void Dispose()
		{
			Directory.Delete(mFolder, true);
		}

		// OPTIONS DONE and leaving the program save PROGRAM as user.settings; the next start loads it over the defaults
		[Fact]
		public void TheProgramSettingsAreSavedAloneAndReadBackOverTheDefaults()
		{
			string file = Path.Combine(mFolder, "user.settings");
			Globals.Register();
			Globals.P.PlayerColour = 4;
			Globals.P.ToolTipWait = 1.5f;
			Globals.P.AutoHide = 1;
			Globals.P.MusicOn.Set(0);
			Globals.P.SeenHelp = 1;
			// A GAME value is changed too: after the reload it is back to its default of 52, which
			// shows that only PROGRAM was saved.
			Dyson.Game.Vada["GAME"]["ASTEROIDS"].Set(30);

			Dyson.Game.Vada.Save(Globals.P.Dir, file);

			XmlDocument saved = new XmlDocument();
			saved.Load(file);
			XmlElement root = saved.DocumentElement;
			Assert.Equal("DysonSettings", root.Name);
			Assert.Equal("0.3", root.GetAttribute("version"));
			// Single fails if the root has more than one child, so PROGRAM must be the only dir
			// written.
			Assert.Equal("PROGRAM", ((XmlElement)root.ChildNodes.Cast<XmlNode>().Single()).GetAttribute("name"));

			// Registering resets the settings to their defaults (PlayerColour -1), so the values
			// checked below can only come from the file.
			Globals.Register();
			Assert.Equal(-1, Globals.P.PlayerColour);
			Dyson.Game.Vada.Load(file);

			Assert.Equal(4, Globals.P.PlayerColour);
			Assert.Equal(1.5f, Globals.P.ToolTipWait);
			Assert.Equal(1, Globals.P.AutoHide);
			Assert.Equal(0, Globals.P.MusicOn.Int);
			Assert.Equal(1, Globals.P.SeenHelp);
			Assert.Equal(52, Globals.G.ASTEROIDS);
		}

		// Started with a user.settings of another version, the game reaches its title menu with the error dialog on top,
		// and no value of that file is taken
		[Fact]
		public void ASettingsFileRejectedAtStartShowsItsDialogOnTheTitleMenu()
		{
			// Version 0.2 is not the 0.3 the game writes, so the whole file is rejected,
			// PLAYERCOLOUR 5 included.
			File.WriteAllText("Resources/user.settings", "<?xml version=\"1.0\"?><DysonSettings version=\"0.2\"><dir name=\"PROGRAM\"><dir name=\"PLAYERCOLOUR\" type=\"int\" value=\"5\"/></dir></DysonSettings>");
			StartupTests.StartToTitleMenu(AtTheTitleMenu());

			IEnumerable<object> AtTheTitleMenu()
			{
				// The last visible child of the root is the topmost window.
				Assert.IsType<Dialog>(Dyson.Game.UI.RootWidget.Children.Last(w => !w.Hidden));
				Assert.Equal(-1, Globals.P.PlayerColour);
				yield break;
			}
		}

		// F2: click GAME, then ASTEROIDS, type a new value and Return; SAVE, name the file, OK: the whole tree is written there
		[Fact]
		public void TheSettingsEditorEditsAValueAndSavesTheTreeToTheNamedFile()
		{
			using (GameSeam seam = new GameSeam())
			{
				// Saves go to the test's folder; GameSeam restores the old directory when it is
				// disposed.
				Dyson.Game.RootDocsDirectory = mFolder + "/";
				NewVarDirWindow editor = new NewVarDirWindow(seam.UI, null, new System.Drawing.Rectangle(28, 28, 600, 900));
				seam.UI.AddWindow(editor);
				seam.Frame(0, 0, false);

				// columns 140 wide, rows 32 high, from 16,16 in the pane; a dir's children start on its own row
				int game = Dyson.Game.Vada.GetDirNames().IndexOf("GAME");
				int asteroids = Dyson.Game.Vada["GAME"].GetDirNames().IndexOf("ASTEROIDS");
				Vector2i pane = editor.Pane.WorldPosition;
				seam.Click(pane.X + 16 + 70, pane.Y + 16 + 32 * game + 16);
				seam.Click(pane.X + 16 + 140 + 70, pane.Y + 16 + 32 * (game + asteroids) + 16);
				// The backspaces clear the old value. SDL's key codes for digits are their
				// characters.
				seam.Type(Key.Backspace, Key.Backspace, Key.Backspace, (Key)'3', (Key)'0', Key.Return);
				seam.Frame(0, 0, false);
				Assert.Equal(30, Globals.G.ASTEROIDS);

				seam.Click(editor.Children.OfType<Button>().Single(b => b.Text == "SAVE"));
				FileDialog save = seam.UI.RootWidget.Children.OfType<FileDialog>().Single();
				save.SetFilename("edited");
				seam.Frame(0, 0, false);
				seam.Click(save.Pane.Children.OfType<Button>().Single(b => b.Text == "OK"));

				string file = Path.Combine(mFolder, "edited.xml");
				Assert.True(File.Exists(file));
				Globals.Register();
				Dyson.Game.Vada.Load(file);
				Assert.Equal(30, Globals.G.ASTEROIDS);
				// The whole tree was saved: GAME comes back as 30, and PROGRAM comes back with its
				// default PlayerColour of -1.
				Assert.Equal(-1, Globals.P.PlayerColour);
			}
		}

		// F2 SAVE onto a file that exists, its name typed without .xml: the editor asks first. CANCEL keeps that file and
		// the editor takes input again; the next save asks about its own name, and OK overwrites that file alone.
		[Fact]
		public void TheSettingsEditorAsksBeforeOverwritingAndWorksOnAfterCancel()
		{
			using (GameSeam seam = new GameSeam())
			{
				Dyson.Game.RootDocsDirectory = mFolder + "/";
				// Both files exist before the saves, so each save has to ask first.
				File.WriteAllText(Path.Combine(mFolder, "first.xml"), "kept");
				File.WriteAllText(Path.Combine(mFolder, "second.xml"), "kept");
				NewVarDirWindow editor = new NewVarDirWindow(seam.UI, null, new System.Drawing.Rectangle(28, 28, 600, 900));
				seam.UI.AddWindow(editor);
				seam.Frame(0, 0, false);

				foreach (string name in new[] { "first", "second" })
				{
					seam.Click(editor.Children.OfType<Button>().Single(b => b.Text == "SAVE"));
					FileDialog save = seam.UI.RootWidget.Children.OfType<FileDialog>().Single();
					save.SetFilename(name);
					seam.Frame(0, 0, false);
					seam.Click(save.Pane.Children.OfType<Button>().Single(b => b.Text == "OK"));
					// A frame lets the confirm window appear before it is looked up.
					seam.Frame(0, 0, false);
					Window confirm = seam.UI.RootWidget.Children.OfType<Window>().Single(w => w.Name == "confirm");
					// CANCEL for the first name and OK for the second.
					seam.Click(confirm.Pane.Children.OfType<Button>().Single(b => b.Text == (name == "first" ? "CANCEL" : "OK")));
				}

				// CANCEL left the first file as it was. OK replaced the second with the settings
				// XML.
				Assert.Equal("kept", File.ReadAllText(Path.Combine(mFolder, "first.xml")));
				Assert.StartsWith("<?xml", File.ReadAllText(Path.Combine(mFolder, "second.xml")));
			}
		}
	}
}
