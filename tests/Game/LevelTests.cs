using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Dyson;
using Jalromex.Maths;
using SdlDotNet.Input;
using Tao.OpenGl;
using Tests.Engine;
using Xunit;

namespace Tests.Game
{
	[Collection("Game")]
	public class LevelTests
	{
		// Level 1 as the player plays it: the greeting holds the game until Esc; all 20 seedlings go to the barren
		// neighbour and plant a Dyson tree there (one dies, 14 fly into the ground), its root reaches the core and the
		// asteroid is ours; the win rule holds for 3 s, the level's win text shows, and closing it ends the level
		// after the fade, taking its windows off the UI.
		[Fact]
		public void LevelOneIsWonByPlantingADysonTreeOnTheNeighbour()
		{
			using (LevelSeam s = new LevelSeam())
			{
				ColonyGame game = s.Play("Resources/level1.level");
				// Making a ColonyGame sets it as the game's current level.
				Assert.Same(game, s.Game.ColonyGame);
				Assert.Equal(3, ColonyGame.NumFactions);
				Assert.Equal(8, game.Asteroids.Count);
				Asteroid home = game.Asteroids[0];
				Asteroid target = game.Asteroids[1];
				Assert.Equal(1, home.Owner);
				Assert.IsType<StructureSeeder>(home.Structures.Single());
				Assert.Equal(20, home.GetNumAgents(1));
				Assert.Equal(0, target.Owner);
				Assert.Empty(target.Structures);
				Assert.Equal(2, game.Asteroids[2].Owner);
				Assert.Equal(5, game.Asteroids[2].GetNumAgents(2));
				Assert.All(game.Asteroids.Skip(3), a => Assert.Equal(0, a.Owner));

				Assert.Equal(new[] { "WELCOME TO THE BELT.", "SEND YOUR SEEDLINGS TO THE NEAREST ASTEROID AND PLANT A DYSON TREE THERE." }, s.DialogLines());
				// While the greeting is open a frame leaves the level's time at 0.
				s.Frame(game);
				Assert.Equal(0, game.Time);
				s.Frame(game, Key.Escape);
				// Esc closes the greeting; the frame after it lets time run.
				s.Frame(game);
				Assert.Empty(s.DialogLines());
				Assert.True(game.Time > 0);

				// Asking for 1000 sends only the 20 that are there, and the return value counts
				// them.
				Assert.Equal(20, home.SendAgentsToTarget(1, 1000, target));
				Assert.True(s.PlayUntil(game, () => target.GetNumAgents(1) == 20, 120));
				// Planting takes 15 seedlings at once from the count. The Agents list only drops
				// to 5 once those 15 have gone, hence the wait that follows.
				Assert.NotNull(target.CreateStructureFromAgents(1, StructureType.Dyson));
				Assert.Equal(5, target.GetNumAgents(1));
				Assert.True(s.PlayUntil(game, () => target.Agents(1).Count == 5, 60));

				Assert.True(s.PlayUntil(game, () => target.Owner == 1, 120));
				// The win rule must hold for 3 s before the text shows, so up to 4 s of frames are
				// allowed.
				Assert.True(s.PlayUntil(game, () => s.DialogLines().Count > 0, 4));
				Assert.Equal(new[] { "THE FIRST ASTEROID IS YOURS." }, s.DialogLines());

				// The Esc frame closes the win text and starts the fade. Update returns true only
				// once the fade ends, within 40 frames (2 s).
				Assert.False(s.Frame(game, Key.Escape));
				bool ended = false;
				for (int frame = 0; frame < 40 && !ended; frame++)
				{
					ended = s.Frame(game);
				}
				Assert.True(ended);
				game.Shutdown();
				// Shutdown is what takes the level's windows off the UI.
				Assert.Empty(s.Seam.UI.RootWidget.Children);
			}
		}

		// Holding an arrow key or its WASD twin for ten frames pans the view 5 pixels a frame that way: once the view
		// is at rest the home asteroid has moved 50 pixels the other way on the screen. Holding PgUp or R zooms in and
		// PgDn or F out, about the middle of the screen, so the home asteroid and its neighbour stand further apart.
		[Fact]
		public void ArrowAndWasdKeysPanTheViewAndPageKeysZoomIt()
		{
			// The four arrays run in step, one entry per key: the expected screen move of home in
			// x and y, and the sign of the change in the gap.
			Key[] keys = { Key.RightArrow, Key.D, Key.LeftArrow, Key.A, Key.UpArrow, Key.W, Key.DownArrow, Key.S, Key.PageUp, Key.R, Key.PageDown, Key.F };
			int[] moveX = { -50, -50, 50, 50, 0, 0, 0, 0, 0, 0, 0, 0 };
			int[] moveY = { 0, 0, 0, 0, 50, 50, -50, -50, 0, 0, 0, 0 };
			int[] apart = { 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, -1, -1 };
			using (LevelSeam s = new LevelSeam())
			{
				ColonyGame game = s.Play("Resources/level1.level");
				Asteroid home = game.Asteroids[0];
				Asteroid neighbour = game.Asteroids[1];
				s.Frame(game, Key.Escape);
				for (int i = 0; i < keys.Length; i++)
				{
					Vector2f before = game.GetScreenCoords(home.Position);
					float gap = (game.GetScreenCoords(neighbour.Position) - before).Length;
					// The key is held for 10 frames, then 30 more frames let the view come to rest
					// before it is measured.
					for (int frame = 0; frame < 40; frame++)
					{
						s.Frame(game, frame < 10 ? new[] { keys[i] } : new Key[0]);
					}

					Vector2f after = game.GetScreenCoords(home.Position);
					// Precision 0 compares the moves rounded to whole pixels.
					Assert.Equal(moveX[i], after.X - before.X, 0);
					Assert.Equal(moveY[i], after.Y - before.Y, 0);
					// The change in the gap is rounded to whole pixels before its sign is taken: 1
					// means zoomed in, -1 zoomed out, 0 unchanged.
					Assert.Equal(apart[i], Math.Sign(Math.Round((game.GetScreenCoords(neighbour.Position) - after).Length - gap)));
				}
			}
		}

		// Esc after the greeting opens the PAUSED menu and the level's time stops; RESUME hides it and time goes on.
		// QUIT asks REALLY QUIT?; OK fades the screen out, and after the fade the level's Update returns true, which
		// is what takes the program back to the title menu.
		[Fact]
		public void EscPausesTheLevelAndThePauseMenuResumesOrQuitsIt()
		{
			using (LevelSeam s = new LevelSeam())
			{
				// LevelSeam sets no options window, so one is put on the game here.
				s.Set("mOptionsWindow", new OptionsWindow(s.Seam.UI));
				ColonyGame game = s.Play("Resources/level1.level");
				s.Frame(game, Key.Escape);
				// A frame without Esc comes between the two presses, so the next Esc is a fresh
				// press.
				s.Frame(game);
				Assert.True(game.PauseMenu.Hidden);

				s.Frame(game, Key.Escape);
				Assert.False(game.PauseMenu.Hidden);
				Assert.Equal("PAUSED", game.PauseMenu.Title);
				double paused = game.Time;
				s.Frame(game);
				s.Frame(game);
				// Two frames pass while paused and the time does not move.
				Assert.Equal(paused, game.Time);

				s.Seam.Click(StartupTests.ButtonOnUI("RESUME"));
				Assert.True(game.PauseMenu.Hidden);
				s.Frame(game);
				Assert.True(game.Time > paused);

				s.Frame(game, Key.Escape);
				s.Seam.Click(StartupTests.ButtonOnUI("QUIT"));
				Assert.Equal(new[] { "REALLY QUIT?" }, s.DialogLines());
				s.Seam.Click(StartupTests.ButtonOnUI("OK"));
				// The first frame after OK only starts the fade; the level is not over yet.
				Assert.False(s.Frame(game));
				Assert.Empty(s.DialogLines());
				bool ended = false;
				for (int frame = 0; frame < 40 && !ended; frame++)
				{
					ended = s.Frame(game);
				}
				Assert.True(ended);
			}
		}

		// A missing level file and a level whose elements break Level.Create each show their dialog, and the title
		// menu carries on: the choice is cleared so the load is not tried again every frame, the screen fades back
		// in, and no half-made level is left behind.
		[Fact]
		public void AMissingOrBrokenLevelShowsItsDialogAndTheMenuCarriesOn()
		{
			// FadeToLevel is private and is called directly, with the fade marked done, as if the
			// title menu's fade-out had just finished.
			MethodInfo fadeToLevel = typeof(Dyson.Game).GetMethod("FadeToLevel", BindingFlags.NonPublic | BindingFlags.Instance);
			FieldInfo ready = typeof(Fader).GetField("mReady", BindingFlags.NonPublic | BindingFlags.Instance);
			string broken = "Resources/level9.level";
			// A settings file of the current version 0.3 that loads, but whose element
			// Level.Create cannot build.
			File.WriteAllText(broken, "<?xml version=\"1.0\"?><DysonSettings version=\"0.3\"><colour r=\"10\"/></DysonSettings>");
			try
			{
				using (LevelSeam s = new LevelSeam())
				{
					s.Set("mOptionsWindow", new OptionsWindow(s.Seam.UI));

					// Level 7 has no file; level 9 is the broken file written above.
					string[] expected = { "Level file Resources/level7.level not found.", "Unable to load level " + broken + " due to the following error:" };
					int[] levels = { 7, 9 };
					for (int i = 0; i < 2; i++)
					{
						// Both runs start from the same state: a level chosen and the fade-out
						// complete.
						s.Set("mMainMenuResult", TitleMenuResult.Play2);
						s.Set("mFadeWait", true);
						ready.SetValue(s.Game.Fader, true);

						fadeToLevel.Invoke(s.Game, new object[] { levels[i], false });

						Assert.Null(s.Game.ColonyGame);
						Assert.Equal(TitleMenuResult.Nothing, s.Get("mMainMenuResult"));
						Assert.False((bool)s.Get("mFadeWait"));
						Assert.False(s.Game.Fader.Ready);
						// The last dialog is the newest one. StartsWith is used because the error
						// text follows the fixed start.
						Assert.StartsWith(expected[i], s.DialogLines().Last());
					}
				}
			}
			finally
			{
				// Deleted even on failure, because another test writes and plays the same file
				// name.
				File.Delete(broken);
			}
		}

		// PLAY LEVEL 1 with its file missing plays level 1 anyway, from the defaults: no greeting, the belt of
		// GAME/ASTEROIDS asteroids with one of them the player's
		[Fact]
		public void LevelOneWithoutItsFilePlaysFromTheDefaults()
		{
			MethodInfo fadeToLevel = typeof(Dyson.Game).GetMethod("FadeToLevel", BindingFlags.NonPublic | BindingFlags.Instance);
			FieldInfo ready = typeof(Fader).GetField("mReady", BindingFlags.NonPublic | BindingFlags.Instance);
			// The file is moved rather than deleted, and moved back in finally, because the other
			// tests play level 1.
			File.Move("Resources/level1.level", "Resources/level1.away");
			try
			{
				using (LevelSeam s = new LevelSeam())
				{
					s.Set("mOptionsWindow", new OptionsWindow(s.Seam.UI));
					s.Set("mMainMenu", new MainMenu());
					s.Set("mFadeWait", true);
					ready.SetValue(s.Game.Fader, true);

					fadeToLevel.Invoke(s.Game, new object[] { 1, true });

					ColonyGame game = s.Game.ColonyGame;
					Assert.NotNull(game);
					Assert.Empty(s.DialogLines());
					Assert.Equal(Globals.G.ASTEROIDS, game.Asteroids.Count);
					Assert.Equal(1, game.Asteroids.Count(a => a.Owner == 1));
					game.Shutdown();
				}
			}
			finally
			{
				File.Move("Resources/level1.away", "Resources/level1.level");
			}
		}

		// Every shipped level loads with its own GAME settings, whatever was played before it, and sets up what its
		// file says: the level asteroids first, owned as given, and the belt filled up to GAME/ASTEROIDS.
		[Fact]
		public void EachShippedLevelPlaysFromItsOwnSettings()
		{
			// Both arrays are indexed by level - 1. Levels are played from 6 down to 1, so each
			// one follows a level with other settings.
			int[] asteroids = { 8, 8, 5, 8, 8, 16 };
			// Level 6 lists no owners, so it is checked only for its single player asteroid.
			int[][] owners = { new[] { 1, 0, 2 }, new[] { 1, 2 }, new[] { 1, 2 }, new[] { 1, 2 }, new[] { 1, 0, 2, 3 }, new int[0] };
			using (LevelSeam s = new LevelSeam())
			{
				for (int level = 6; level >= 1; level--)
				{
					ColonyGame game = s.Play("Resources/level" + level + ".level");

					Assert.Equal(asteroids[level - 1], game.Asteroids.Count);
					Assert.Equal(owners[level - 1], game.Asteroids.Take(owners[level - 1].Length).Select(a => a.Owner));
					// Every level gives the player exactly one asteroid.
					Assert.Equal(1, game.Asteroids.Count(a => a.Owner == 1));
					game.Shutdown();
				}
			}
		}

		// An asteroid the level marks static="true" stays fixed where the level puts it, though the belt spreads out
		[Fact]
		public void AStaticLevelAsteroidStaysWhereTheLevelPutsIt()
		{
			string file = "Resources/level9.level";
			// The replacement must match the text of level1.level exactly. If it does not, nothing
			// changes and the asserts below fail.
			File.WriteAllText(file, File.ReadAllText("Resources/level1.level").Replace(
				"<asteroid pos=\"4000,0\" attribs=\"0.5,0.5,0.5\" owner=\"1\" />",
				"<asteroid pos=\"1000,0\" attribs=\"0.5,0.5,0.5\" owner=\"1\" static=\"true\" />"));
			try
			{
				using (LevelSeam s = new LevelSeam())
				{
					ColonyGame game = s.Play(file);
					Assert.False(game.Asteroids[0].Moveable);
					Assert.Equal(new Vector3f(1000, 0, 0), game.Asteroids[0].Position);
					game.Shutdown();
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		// In level 4 with debug mode on, F12 shows the overlay: the top right corner, bare before, shows WIN RULES:, the
		// level's win rule, LOSE RULES: and its lose rule; keypad plus four times makes the level's time run five times faster
		[Fact]
		public void DebugModeShowsTheRulesOnF12AndKeypadPlusSkipsTime()
		{
			PlayInDebugMode(4, InTheLevel);

			IEnumerable<object> InTheLevel(MapEditorTests.X11 x, ColonyGame game)
			{
				// The screen is only read once the fade-in has finished.
				while (!Dyson.Game.Instance.Fader.Ready)
				{
					yield return null;
				}
				Assert.Equal(0, game.DebugInfo);
				Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, InkInTheCorner());
				foreach (object step in StartupTests.Hold(x, 1, 0xffc9)) yield return step;
				Assert.Equal(1, game.DebugInfo);
				Assert.Equal(new[] { 0, Dyson.Game.Font.GetStringWidth("WIN RULES:"), 200, Dyson.Game.Font.GetStringWidth("LOSE RULES:"), 200, 0 }, InkInTheCorner());

				double start = game.Time;
				for (int tick = 0; tick < 20; tick++)
				{
					yield return null;
				}
				// Game time over 20 ticks at normal speed. After the four presses the level runs
				// five times faster; asserting only more than three times leaves a margin for
				// uneven ticks.
				double once = game.Time - start;
				for (int press = 0; press < 4; press++)
				{
					foreach (object step in StartupTests.Hold(x, 1, 0xffab)) yield return step;
				}
				start = game.Time;
				for (int tick = 0; tick < 20; tick++)
				{
					yield return null;
				}
				Assert.True(game.Time - start > 3 * once);
			}

			// How far the dark ink reaches on each of the first six lines of text from the left of the 200 pixels at the
			// screen's right edge, where the overlay starts its lines
			int[] InkInTheCorner()
			{
				int width = Dyson.Game.Instance.ScreenWidth, height = Dyson.Game.Instance.ScreenHeight, line = Dyson.Game.Font.LineHeight;
				// Three bytes per pixel, for 200 pixels by six lines of text.
				byte[] rgb = new byte[200 * 6 * line * 3];
				Gl.glReadBuffer(Gl.GL_BACK);
				// Alignment 1 keeps the rows unpadded, so the buffer holds exactly width × height
				// × 3 bytes.
				Gl.glPixelStorei(Gl.GL_PACK_ALIGNMENT, 1);
				Gl.glReadPixels(width - 200, height - 6 * line, 200, 6 * line, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, rgb);
				int[] reach = new int[6];
				for (int i = 0; i < 200 * 6 * line; i++)
				{
					// A pixel counts as ink when all three channels are under 80.
					if (rgb[3 * i] < 80 && rgb[3 * i + 1] < 80 && rgb[3 * i + 2] < 80)
					{
						int fromTop = 6 * line - 1 - i / 200;
						// Reach is the rightmost ink pixel plus one, measured from the left of the
						// region: a pixel in column 57 gives 58.
						reach[fromTop / line] = Math.Max(reach[fromTop / line], i % 200 + 1);
					}
				}
				return reach;
			}
		}

		// In a level with debug mode on, F3 opens the graph window on its first curve; its button Missile Damage plots the
		// missile damage curve from the live settings, and a value changed while the level plays moves the plot with it
		[Fact]
		public void DebugModeF3OpensTheGraphWindowOnTheLiveCurves()
		{
			PlayInDebugMode(1, InTheLevel);

			IEnumerable<object> InTheLevel(MapEditorTests.X11 x, ColonyGame game)
			{
				GraphWindow graph = Dyson.Game.GraphWindow;
				Assert.True(graph.Hidden);
				foreach (object step in StartupTests.Hold(x, 1, 0xffc0)) yield return step;
				Assert.False(graph.Hidden);
				Assert.Equal("Agent Health", Plotted(graph, "GraphTitle"));
				// The window opens on its first curve, whose top is the agents' maximum health.
				Assert.Equal(Globals.Agents.MaxHealth, (float)Plotted(graph, "YAxisMax"));

				foreach (object step in StartupTests.Click(x, StartupTests.ButtonOnUI("Missile Damage"))) yield return step;
				Assert.Equal("Missile Damage", Plotted(graph, "GraphTitle"));
				Assert.Equal(Globals.Missiles.DamageMin, (float)Plotted(graph, "YAxisMin"));
				Assert.Equal(Globals.Missiles.DamageMax, (float)Plotted(graph, "YAxisMax"));
				Assert.Equal(Globals.Missiles.DamagePowerRule, (float)Plotted(graph, "PowerRule"));

				// The value is changed through the settings tree while the level plays; one tick
				// later the plot shows it.
				VarDir damageMax = Dyson.Game.Vada["MISSILES"]["DAMAGEMAX"];
				int old = damageMax.Int;
				damageMax.Set(old + 4);
				yield return null;
				Assert.Equal(old + 4f, (float)Plotted(graph, "YAxisMax"));
				// Put back, because the settings are shared with the tests that follow.
				damageMax.Set(old);
			}

			object Plotted(GraphWindow graph, string field)
			{
				return typeof(GraphWindow).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(graph);
			}
		}

		// In level 1 with debug mode on, F4 opens the debug window; its button "faction 2" shows what faction 2 sees, so
		// the enemy's asteroid, hidden from the player, shows, and a second click hides it again
		[Fact]
		public void DebugModeF4OpensTheDebugWindowWhoseFactionButtonRevealsTheEnemy()
		{
			PlayInDebugMode(1, InTheLevel);

			IEnumerable<object> InTheLevel(MapEditorTests.X11 x, ColonyGame game)
			{
				DebugWindow debug = Dyson.Game.UI.RootWidget.Children.OfType<DebugWindow>().Single();
				Asteroid enemy = game.Asteroids[2];
				Assert.Equal(2, enemy.Owner);
				Assert.True(debug.Hidden);
				foreach (object step in StartupTests.Hold(x, 1, 0xffc1)) yield return step;
				Assert.False(debug.Hidden);
				// The player's own view hides the enemy asteroid.
				Assert.False(enemy.IsVisible());

				foreach (object step in StartupTests.Click(x, StartupTests.ButtonOnUI("faction 2"))) yield return step;
				Assert.True(enemy.IsVisible());
				foreach (object step in StartupTests.Click(x, StartupTests.ButtonOnUI("faction 2"))) yield return step;
				Assert.False(enemy.IsVisible());
			}
		}

		// Starts the game with the tutorial seen and clicks PLAY LEVEL n on the title menu; in the level Esc closes the
		// greeting and Ctrl+D turns debug mode on, then the level's steps follow
		static void PlayInDebugMode(int level, Func<MapEditorTests.X11, ColonyGame, IEnumerable<object>> inTheLevel)
		{
			// Written before the start so the title menu comes up instead of the tutorial.
			File.WriteAllText("Resources/user.settings", StartupTests.TutorialSeen);
			StartupTests.StartToTitleMenu(Script());

			IEnumerable<object> Script()
			{
				MapEditorTests.X11 x = new MapEditorTests.X11();
				foreach (object step in StartupTests.Click(x, StartupTests.ButtonOnUI("PLAY LEVEL " + level))) yield return step;
				foreach (object step in StartupTests.UntilALevelPlays()) yield return step;
				ColonyGame game = Dyson.Game.Instance.ColonyGame;
				foreach (object step in StartupTests.Hold(x, 1, 0xff1b)) yield return step;
				foreach (object step in StartupTests.Hold(x, 1, 0xffe3, 'd')) yield return step;
				// The key holds above must have turned debug mode on before the level's own steps
				// run.
				Assert.True(Dyson.Game.Instance.DebugMenusEnabled);
				foreach (object step in inTheLevel(x, game)) yield return step;
			}
		}
	}
}
