using System;
using System.Drawing;
using System.IO;
using Jalromex.Drawing;
using Jalromex.UI;
using Jalromex.UI.Legacy;
using Xunit;

namespace Tests.Engine
{
	// The legacy file list reads SDL's mouse, so it is clicked through X in a window, as in MapEditorTests.
	public class FileListTests
	{
		[Fact]
		public void PickingALongNameShownShortenedReturnsTheRealName()
		{
			// The list reads SDL's mouse, so a window must be open before the list is made and
			// clicked.
			WorldTests.OpenWindow(64, 64);
			string folder = Path.Combine(Path.GetTempPath(), "filelist-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				File.WriteAllText(Path.Combine(folder, "walkingleftslowly.xml"), "");
				BitmapFont font = new BitmapFont("Resources/fonts/nekofont.fnt");
				// 100 pixels wide: the name is shown shortened, as the second entry after "../"
				FileList list = new FileList(folder, "*.xml", new GraphicBox("Resources/bitmaps/ui/raisedbox.png", 3),
					font, new Rectangle(0, 0, 100, 100), "Resources/Bitmaps/UI/raisedboxbar.png");
				MapEditorTests.X11 x = new MapEditorTests.X11();
				x.Move(10, font.LineHeight * 2 + 8 + font.LineHeight / 2);
				x.Button(1, true);
				MapEditorTests.X11.SDL_PumpEvents();
				// Update runs once, while SDL's state has the button down.
				list.Update();
				x.Button(1, false);
				MapEditorTests.X11.SDL_PumpEvents();

				Assert.True(list.Finished);
				// The result is the full path joined with a slash, not the shortened name the list
				// shows.
				Assert.Equal(folder + "/walkingleftslowly.xml", list.Result);
			}
			finally
			{
				// This removes the folder and its file even when an assertion fails.
				Directory.Delete(folder, true);
			}
		}
	}
}
