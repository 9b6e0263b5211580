using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Dyson;
using Dyson.Generation;
using Jalromex.Audio;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.UI;
using Tests.Engine;
using SdlDotNet.Audio;
using SdlDotNet.Core;
using Xunit;

namespace Tests.Game
{
	[Collection("Game")]
	public class StartupTests
	{
		// A user.settings of a player who has seen the tutorial, so that no level opens it
		internal const string TutorialSeen = "<?xml version=\"1.0\"?><DysonSettings version=\"0.3\"><dir name=\"PROGRAM\"><dir name=\"SEENHELP\" type=\"int\" value=\"1\"/></dir></DysonSettings>";

		// Main's start: the game opens its window and loads its font, settings and sounds, then generates its 13 textures
		// one tick after another, and shows the title menu
		[Fact]
		public void TheGameStartsToItsTitleMenu()
		{
			StartToTitleMenu(new object[0]);
		}

		// Starts the game as Main does and runs its loop until the title menu is up. From then on each tick first takes
		// the next step of the script (what a step sends through X reaches the game in the tick after); when the script
		// ends, the game quits as the window's close does. Its handlers then leave the events, and its sound banks give
		// back their mixer channels (a bank keeps them for the process's life), so the next start runs alone as in a
		// process of its own. Returns the user.settings there is after the game has gone (null if none) and deletes it.
		internal static string StartToTitleMenu(IEnumerable<object> script)
		{
			// The game opens an SDL window, so without an X display it cannot start; this names
			// the cause instead of leaving an SDL error.
			Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")), "This test needs a display: run it under Xvfb with DISPLAY set");
			const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
			FieldInfo state = typeof(Dyson.Game).GetField("mState", Private);
			FieldInfo nextChannel = typeof(SoundBank).GetField("sNextChannel", BindingFlags.NonPublic | BindingFlags.Static);
			// The channel counter is read before the start, so that afterwards only the channels
			// this run's banks took are stopped and handed back.
			int firstChannel = (int)nextChannel.GetValue(null);
			Dyson.Game game = new Dyson.Game();
			// Set before Go so that Game.Instance, as the script steps use it, is this game.
			typeof(Dyson.Game).GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, game);
			IEnumerator<object> steps = script.GetEnumerator();
			int ticks = 0;
			bool atMenu = false;
			EventHandler<TickEventArgs> watch = (sender, args) =>
			{
				// atMenu latches: once the menu has shown, the script runs to its end even after
				// the state leaves Menu for a level.
				atMenu = atMenu || state.GetValue(game).ToString() == "Menu";
				// Before the menu the loop is cut off after 3000 ticks, so a start that never
				// reaches it fails at Assert.True(atMenu) instead of hanging.
				if (atMenu ? !steps.MoveNext() : ++ticks == 3000)
				{
					Events.QuitApplication();
				}
			};
			Events.Tick += watch;
			string saved;
			try
			{
				typeof(Dyson.Game).GetMethod("Go", Private).Invoke(game, null);
				Assert.True(atMenu);
			}
			catch (TargetInvocationException e)
			{
				// Script steps run inside the game's tick, so their failed asserts come out of Go
				// wrapped; this rethrows the inner exception with its own stack.
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
			finally
			{
				Events.Tick -= watch;
				// Called on every way out, also after a failure, with no sender or args as the
				// quit event's handler gets none.
				typeof(Dyson.Game).GetMethod("Quit", Private).Invoke(game, new object[] { null, null });
				// The game's handlers stay on the static Events otherwise, and the next start's
				// ticks would reach this game too. CreateDelegate is needed as OnTick and Quit are
				// not public.
				Events.Tick -= (EventHandler<TickEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<TickEventArgs>), game, "OnTick");
				Events.VideoResize -= game.OnResize;
				Events.Quit -= (EventHandler<QuitEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<QuitEventArgs>), game, "Quit");
				for (int channel = firstChannel; channel < (int)nextChannel.GetValue(null); channel++)
				{
					new Channel(channel).Stop();
				}
				// Resetting the counter lets the next start's banks take the same channels again.
				nextChannel.SetValue(null, firstChannel);
				saved = File.Exists("Resources/user.settings") ? File.ReadAllText("Resources/user.settings") : null;
				// Deleted so the next start has no settings unless its test writes them.
				File.Delete("Resources/user.settings");
			}
			return saved;
		}

		// Script steps: a left click through X in the middle of a widget, the button held for two ticks
		internal static IEnumerable<object> Click(MapEditorTests.X11 x, Widget widget)
		{
			Rectangle r = widget.WorldRect;
			x.Move(r.X + r.Width / 2, r.Y + r.Height / 2);
			// Press and release reach the game in different ticks; the three ticks after the
			// release let the click take effect before the next step.
			x.Button(1, true);
			yield return null;
			yield return null;
			x.Button(1, false);
			yield return null;
			yield return null;
			yield return null;
		}

		// Script steps: these keys (X keysyms) held down together through X for some ticks, then let go
		internal static IEnumerable<object> Hold(MapEditorTests.X11 x, int ticks, params int[] keysyms)
		{
			foreach (int key in keysyms)
			{
				x.Key((char)key, true);
			}
			for (int i = 0; i < ticks; i++)
			{
				yield return null;
			}
			foreach (int key in keysyms)
			{
				x.Key((char)key, false);
			}
			yield return null;
			yield return null;
		}

		// The button of that text on the UI's windows
		internal static Button ButtonOnUI(string text)
		{
			// Only the root's children, grandchildren and great-grandchildren are searched; First
			// throws if no button there has that text.
			return Dyson.Game.UI.RootWidget.Children.SelectMany(w => w.Children.Concat(w.Children.SelectMany(c => c.Children))).OfType<Button>().First(b => b.Text == text);
		}

		// On the title menu the pointer over the seedling shows a ring of colour spots; a click on the third past the
		// random one makes that colour the player's, and PLAY LEVEL 2 starts the level with the player's team in it
		[Fact]
		public void AColourPickedOnTheTitleMenuIsThePlayersTeamColourInTheNextLevel()
		{
			// Written before the start, since the game loads its settings while it starts.
			File.WriteAllText("Resources/user.settings", TutorialSeen);
			StartToTitleMenu(PickAndPlay());

			IEnumerable<object> PickAndPlay()
			{
				MapEditorTests.X11 x = new MapEditorTests.X11();
				// At 800x600 the seedling is at (240, 200).
				int seedlingX = (int)(Dyson.Game.Instance.ScreenWidth / 3.33f);
				int seedlingY = Dyson.Game.Instance.ScreenHeight / 3;
				x.Move(seedlingX, seedlingY);
				for (int i = 0; i < 10; i++)
				{
					yield return null;
				}
				// the spots lie 96 from the seedling's top right, 2 pi / 9 apart from spot 0 (random) on the right
				double angle = 3 * Math.PI * 2 / 9;
				// 3 × 2π / 9 is 2π/3: the offset is (12 − 48, −12 + 83), so at 800x600 the pointer
				// goes to (204, 271).
				x.Move(seedlingX + 12 + (int)Math.Round(96 * Math.Cos(angle)), seedlingY - 12 + (int)Math.Round(96 * Math.Sin(angle)));
				x.Button(1, true);
				yield return null;
				x.Button(1, false);
				yield return null;
				yield return null;
				Assert.Equal(2, Globals.P.PlayerColour);

				foreach (object step in Click(x, ButtonOnUI("PLAY LEVEL 2"))) yield return step;
				foreach (object step in UntilALevelPlays()) yield return step;
				for (int i = 0; i < 5; i++)
				{
					Assert.Equal(ColonyGame.GetStaticTeamColour(2, i), ColonyGame.GetFactionColour(1, i));
				}
			}
		}

		// QUIT asks first: CANCEL closes the question and the game runs on; OK ends the loop, and the game writes
		// user.settings as it goes
		[Fact]
		public void QuitAsksFirstAndOKEndsTheGameSavingItsSettings()
		{
			// saved is read after the game has gone, from the file it wrote on OK.
			string saved = StartToTitleMenu(QuitCancelThenOK());
			Assert.Contains("<dir name=\"PROGRAM\">", saved);

			IEnumerable<object> QuitCancelThenOK()
			{
				MapEditorTests.X11 x = new MapEditorTests.X11();
				foreach (object step in Click(x, ButtonOnUI("QUIT"))) yield return step;
				foreach (object step in Click(x, ButtonOnUI("CANCEL"))) yield return step;
				Assert.Empty(Dyson.Game.UI.RootWidget.Children.OfType<Dialog>());
				foreach (object step in Click(x, ButtonOnUI("QUIT"))) yield return step;
				// The question alone writes nothing; only OK does.
				Assert.False(File.Exists("Resources/user.settings"));
				foreach (object step in Click(x, ButtonOnUI("OK"))) yield return step;
				// OK quits within the click's steps, so the enumerator is never advanced to here
				// unless the game ran on.
				Assert.Fail("the game ran on after OK");
			}
		}

		// Left Ctrl held on PLAY LEVEL 1 starts the attract mode: the tutorial neither opens nor counts as seen, and the
		// AI plays team 1, sending its seedlings off
		[Fact]
		public void CtrlOnPlayLevelOneStartsTheDemoWithoutTheTutorial()
		{
			StartToTitleMenu(CtrlPlay());

			IEnumerable<object> CtrlPlay()
			{
				MapEditorTests.X11 x = new MapEditorTests.X11();
				// Pressed before the click and let go after it, so Ctrl is down for both press and
				// release.
				x.Key((char)0xffe3, true);
				foreach (object step in Click(x, ButtonOnUI("PLAY LEVEL 1"))) yield return step;
				x.Key((char)0xffe3, false);
				foreach (object step in UntilALevelPlays()) yield return step;
				// the AI's first move comes after 30 s of play: Ctrl+D, then keypad + 14 times plays 15 times as fast
				foreach (object step in Hold(x, 1, 0xffe3, 'd')) yield return step;
				for (int i = 0; i < 14; i++)
				{
					foreach (object step in Hold(x, 1, 0xffab)) yield return step;
				}
				Assert.All(Dyson.Game.UI.RootWidget.Children.OfType<HelpModeWindow>(), help => Assert.True(help.Hidden));
				Assert.Equal(0, Globals.P.SeenHelp);
				ColonyGame level = Dyson.Game.Instance.ColonyGame;
				// Ticks until some seedling of team 1 targets an asteroid other than the one it is
				// on, at most 600.
				for (int ticks = 0; !level.Asteroids.Any(a => a.Agents(1).Any(s => s.TargetAsteroid != null && s.TargetAsteroid != s.CurrentAsteroid)); ticks++)
				{
					Assert.True(ticks < 600, "team 1's seedlings were not sent anywhere");
					yield return null;
				}
			}
		}

		// The window resized to 600x400 is held at 800x600 and the UI takes that size; Alt+Enter goes full screen and back
		[Fact]
		public void TheWindowIsHeldAtItsLeastSizeAndAltEnterTogglesFullScreen()
		{
			StartToTitleMenu(ResizeThenAltEnter());

			IEnumerable<object> ResizeThenAltEnter()
			{
				MapEditorTests.X11 x = new MapEditorTests.X11();
				x.Resize(600, 400);
				yield return null;
				yield return null;
				Assert.Equal(new Size(800, 600), new Size(Dyson.Game.Instance.ScreenWidth, Dyson.Game.Instance.ScreenHeight));
				Assert.Equal(new Rectangle(0, 0, 800, 600), Dyson.Game.UI.Rect);
				// Each hold is one toggle, so the second brings the window back.
				foreach (object step in Hold(x, 2, 0xffe9, 0xff0d)) yield return step;
				Assert.Equal(1, Globals.P.FullScreen);
				foreach (object step in Hold(x, 2, 0xffe9, 0xff0d)) yield return step;
				Assert.Equal(0, Globals.P.FullScreen);
			}
		}

		// Script steps: ticks until the level that the title menu started plays (the fader fades out for a second first)
		internal static IEnumerable<object> UntilALevelPlays()
		{
			for (int ticks = 0; Dyson.Game.Instance.ColonyGame == null; ticks++)
			{
				Assert.True(ticks < 600, "no level started");
				yield return null;
			}
		}

		/// <summary>
		/// The generators need no game loop: Iterate is called until Completed, as the startup does
		/// one tick after another.
		/// </summary>
		[Fact]
		public void StartupTextureGeneratorsFillTheirSurfaces()
		{
			TextureResource glow = new TextureResource("Point");
			TextureResource circle = new TextureResource("CircleFill");
			TextureResource ring = new TextureResource("Ring");
			TextureResource button = new TextureResource("UIButton");
			Generator[] generators =
			{
				new GlowGenerator(ref glow, 64, 64, 255, 1f, 1f, true, 1f, 0f),
				new FilledCircleGenerator(ref circle, 128, 128, 56, 64, 1f, 1f),
				new RingGenerator(ref ring, 128, 128, 60, 4, 1f, 1f),
				new CurvedRectGenerator(ref button, 32, 32, 8, 6, 8, new ColorF(1f, 1f, 1f, 0.8f)),
			};
			foreach (Generator g in generators)
			{
				while (!g.Completed)
				{
					g.Iterate();
				}
			}

			Assert.True(glow.Surface.GetPixel(new Point(32, 32)).A > glow.Surface.GetPixel(new Point(40, 32)).A);
			Assert.Equal(0, glow.Surface.GetPixel(new Point(0, 0)).A);
			Assert.Equal(255, circle.Surface.GetPixel(new Point(64, 64)).A);
			Assert.Equal(0, circle.Surface.GetPixel(new Point(0, 0)).A);
			// (64, 4) is 60 pixels above the middle (64, 64) of the 128x128 ring surface.
			Assert.True(ring.Surface.GetPixel(new Point(64, 4)).A > ring.Surface.GetPixel(new Point(64, 64)).A);
			// 204 is 0.8 of 255, the alpha given to the button's colour.
			Assert.Equal(204, button.Surface.GetPixel(new Point(16, 16)).A);
			Assert.Equal(0, button.Surface.GetPixel(new Point(0, 0)).A);
		}
	}
}
