using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Jalromex.Animationery;
using Jalromex.Editors;
using Jalromex.Maths;
using Xunit;

namespace Tests.Engine
{
	public class AnimationTests
	{
		[Fact]
		public void FramesAdvanceOnlyWhilePlayingForwardsAndStopOrLoopAtTheEnd()
		{
			// FromInitData reads Resources/bitmaps/<name>.png; tiles.png is a strip of four 16x16 frames
			string name = "anim" + Guid.NewGuid().ToString("N");
			string texture = "Resources/bitmaps/" + name + ".png";
			Directory.CreateDirectory("Resources/bitmaps");
			File.Copy("Data/tiles.png", texture);
			try
			{
				Animation anim = Animation.FromInitData(new AnimInitData(name, 16, 0, 0, 4, false));
				Assert.Equal(4, anim.GetNumFrames());
				// Frame 3 starts at x = 3 * 16 = 48 in the strip.
				Assert.Equal(new Rectangle(48, 0, 16, 16), anim.GetFrame(3).frame);

				// made stopped on the first frame: time does not move it
				anim.Update(1000);
				Assert.Equal(0, anim.CurrentFrame);

				anim.Reset();
				anim.Play();
				anim.Update(66);	// a frame shows for 66 ms: not past it yet
				Assert.Equal(0, anim.CurrentFrame);
				Assert.False(anim.FreshFrame);
				anim.Update(1);
				// 66 + 1 = 67 ms is past the 66 ms a frame lasts.
				Assert.Equal(1, anim.CurrentFrame);
				Assert.True(anim.FreshFrame);

				anim.Pause();
				anim.Update(1000);
				Assert.Equal(1, anim.CurrentFrame);
				Assert.False(anim.FreshFrame);
				anim.Unpause();
				anim.Update(66);	// the millisecond left over counts
				anim.Update(66);
				// 1 + 66 + 66 = 133 ms from frame 1 moves two frames on.
				Assert.Equal(3, anim.CurrentFrame);

				// not looping: stops on the last frame
				anim.Update(66);
				Assert.Equal(3, anim.CurrentFrame);
				Assert.True(anim.IsFinished());

				// looping: back to the first frame, one loop played
				anim.SetLooping(true);
				anim.Play();
				anim.Update(66);
				Assert.Equal(0, anim.CurrentFrame);
				Assert.Equal(1, anim.GetNumLoopsPlayed());
				Assert.Equal(Animation.PlaybackType.Forwards, anim.Playback);
			}
			finally
			{
				File.Delete(texture);
			}
		}

		[Fact]
		public void AnAnimationIsSavedAndLoadedBackWithItsFramesTextureAndLooping()
		{
			// A temporary folder of its own, deleted with everything in it afterwards.
			string folder = Path.Combine(Path.GetTempPath(), "anim-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				string texture = Path.Combine(folder, "strip.png");
				File.Copy("Data/tiles.png", texture);
				Animation anim = new Animation();
				anim.LoadTexture(texture);

				Frame first = new Frame();
				first.duration = 120;
				first.frame = new Rectangle(16, 0, 16, 16);
				first.handle = new Vector2i(-8, 2);
				first.movement = new Rectangle(0, 0, 4, -1);
				first.rects[2] = new Rectangle(1, 2, 3, 4);
				anim.AddFrame(first);
				// the editor's copy buttons: a copy that is then changed leaves the first frame as it was
				Frame second = new Frame();
				// The asserts on the loaded frames show CopyFrom copies the rects array rather
				// than sharing it. A shared array would change the first frame as well.
				second.CopyFrom(first);
				second.duration = 40;
				// Rectangle is a struct, but an array element is a variable, so this changes the
				// stored rectangle itself.
				second.rects[2].Width = 9;
				anim.AddFrame(second);
				anim.SetLooping(true);

				// Save takes the path without an extension and writes walk.xml.
				anim.Save(Path.Combine(folder, "walk"));
				Animation loaded = new Animation();
				loaded.Load(Path.Combine(folder, "walk.xml"));

				// The texture is stored as the full path given to LoadTexture.
				Assert.Equal(texture, loaded.GetTextureName());
				Assert.True(loaded.IsLooping());
				Assert.Equal(2, loaded.GetNumFrames());
				Frame a = loaded.GetFrame(0);
				Assert.Equal(120, a.duration);
				Assert.Equal(new Rectangle(16, 0, 16, 16), a.frame);
				Assert.Equal(new Vector2i(-8, 2), a.handle);
				Assert.Equal(new Rectangle(0, 0, 4, -1), a.movement);
				// Only slot 2 was set; the other three slots come back as Rectangle.Empty.
				Assert.Equal(new Rectangle[] { Rectangle.Empty, Rectangle.Empty, new Rectangle(1, 2, 3, 4), Rectangle.Empty }, a.rects);
				Frame b = loaded.GetFrame(1);
				Assert.Equal(40, b.duration);
				Assert.Equal(new Rectangle(1, 2, 9, 4), b.rects[2]);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		// The animation editor driven as a user does, through its buttons (a strip of 32-pixel buttons along the top) and keys
		// sent to its window through X: two frames added and the last one's duration typed in; the duration entry left by
		// pressing Save, the animation saved under a typed name, a frame deleted, and the animation loaded back from the file list
		[Fact]
		public void EditorSetsAFramesDurationAndSavesTheAnimationAndLoadsItBack()
		{
			WorldTests.OpenWindow(800, 600);
			AnimationEditor editor = new AnimationEditor();
			editor.LoadResources();	// from Resources/ in the working folder: the engine's, beside the tests
			// Reflection reads the private field mAnimation, so renaming that field breaks this
			// test.
			FieldInfo animation = typeof(AnimationEditor).GetField("mAnimation", BindingFlags.NonPublic | BindingFlags.Instance);
			MapEditorTests.X11 x = new MapEditorTests.X11();
			void Frame()
			{
				MapEditorTests.X11.SDL_PumpEvents();
				editor.Update();
			}
			void Click(int pointX, int pointY)
			{
				x.Move(pointX, pointY);
				x.Button(1, true);
				Frame();
				Frame();
				x.Button(1, false);
				Frame();
			}
			void Press(AnimationEditor.ButtonID button)
			{
				// Button n covers x from n * 32 to n * 32 + 31, and this clicks its centre: n * 32
				// + 16, 16.
				Click((int)button * 32 + 16, 16);
			}
			void Type(string keys)
			{
				foreach (char key in keys)
				{
					x.Key(key, true);
					Frame();
					x.Key(key, false);
					Frame();
				}
			}
			// 0xff0d is the X11 keysym for Return. It goes through the same char path as the typed
			// letters.
			const string Return = "\uff0d";
			try
			{
				Frame();
				Press(AnimationEditor.ButtonID.AddFrame);
				Press(AnimationEditor.ButtonID.AddFrame);
				Press(AnimationEditor.ButtonID.SetDuration);
				Type("250" + Return);
				Animation anim = (Animation)animation.GetValue(editor);
				// The two added frames plus the one the editor starts with make 3. The typed
				// duration goes to the last frame.
				Assert.Equal(3, anim.GetNumFrames());
				Assert.Equal(250, anim.GetFrame(2).duration);

				Press(AnimationEditor.ButtonID.SetDuration);
				Press(AnimationEditor.ButtonID.SaveAnim);
				Type("walk" + Return);
				// The file goes to Resources/Animations relative to the working folder, and the
				// finally block deletes it.
				Assert.True(File.Exists("Resources/Animations/walk.xml"));
				// Leaving the entry by pressing Save keeps the 250 typed earlier.
				Assert.Equal(250, anim.GetFrame(2).duration);

				Press(AnimationEditor.ButtonID.DeleteThisFrame);
				Assert.Equal(2, anim.GetNumFrames());
				// the list (at 220,220) shows "../" and then the file, a row of 16 pixels each, under a header of 20
				Press(AnimationEditor.ButtonID.LoadAnim);
				// The header ends at y = 240 and the "../" row at 256, so y = 262 falls in the
				// file's row (256 to 271).
				Click(230, 262);
				Frame();
				// anim is the object read before the load. These asserts pass only if loading
				// refills that same Animation rather than replacing the field.
				Assert.Equal(3, anim.GetNumFrames());
				Assert.Equal(250, anim.GetFrame(2).duration);
			}
			finally
			{
				File.Delete("Resources/Animations/walk.xml");
			}
		}

		[Fact]
		public void LoadingAMissingAnimationFails()
		{
			string path = Path.Combine(Path.GetTempPath(), "no-such-animation-" + Guid.NewGuid().ToString("N"));
			FileNotFoundException error = Assert.Throws<FileNotFoundException>(() => new Animation().Load(path));
			// Load adds ".xml" to the path it is given, and the exception names that full file.
			Assert.Equal(path + ".xml", error.FileName);
		}
	}
}
