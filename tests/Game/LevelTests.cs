using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Dyson;
using Jalromex.Maths;
using SdlDotNet.Input;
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
				s.Frame(game);
				Assert.Equal(0, game.Time);
				s.Frame(game, Key.Escape);
				s.Frame(game);
				Assert.Empty(s.DialogLines());
				Assert.True(game.Time > 0);

				Assert.Equal(20, home.SendAgentsToTarget(1, 1000, target));
				Assert.True(s.PlayUntil(game, () => target.GetNumAgents(1) == 20, 120));
				Assert.NotNull(target.CreateStructureFromAgents(1, StructureType.Dyson));
				Assert.Equal(5, target.GetNumAgents(1));
				Assert.True(s.PlayUntil(game, () => target.Agents(1).Count == 5, 60));

				Assert.True(s.PlayUntil(game, () => target.Owner == 1, 120));
				Assert.True(s.PlayUntil(game, () => s.DialogLines().Count > 0, 4));
				Assert.Equal(new[] { "THE FIRST ASTEROID IS YOURS." }, s.DialogLines());

				Assert.False(s.Frame(game, Key.Escape));
				bool ended = false;
				for (int frame = 0; frame < 40 && !ended; frame++)
				{
					ended = s.Frame(game);
				}
				Assert.True(ended);
				game.Shutdown();
				Assert.Empty(s.Seam.UI.RootWidget.Children);
			}
		}

		// Holding an arrow key or its WASD twin for ten frames pans the view 5 pixels a frame that way: once the view
		// is at rest the home asteroid has moved 50 pixels the other way on the screen. Holding PgUp or R zooms in and
		// PgDn or F out, about the middle of the screen, so the home asteroid and its neighbour stand further apart.
		[Fact]
		public void ArrowAndWasdKeysPanTheViewAndPageKeysZoomIt()
		{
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
					for (int frame = 0; frame < 40; frame++)
					{
						s.Frame(game, frame < 10 ? new[] { keys[i] } : new Key[0]);
					}

					Vector2f after = game.GetScreenCoords(home.Position);
					Assert.Equal(moveX[i], after.X - before.X, 0);
					Assert.Equal(moveY[i], after.Y - before.Y, 0);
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
				s.Set("mOptionsWindow", new OptionsWindow(s.Seam.UI));
				ColonyGame game = s.Play("Resources/level1.level");
				s.Frame(game, Key.Escape);
				s.Frame(game);
				Assert.True(game.PauseMenu.Hidden);

				s.Frame(game, Key.Escape);
				Assert.False(game.PauseMenu.Hidden);
				Assert.Equal("PAUSED", game.PauseMenu.Title);
				double paused = game.Time;
				s.Frame(game);
				s.Frame(game);
				Assert.Equal(paused, game.Time);

				s.Seam.Click(StartupTests.ButtonOnUI("RESUME"));
				Assert.True(game.PauseMenu.Hidden);
				s.Frame(game);
				Assert.True(game.Time > paused);

				s.Frame(game, Key.Escape);
				s.Seam.Click(StartupTests.ButtonOnUI("QUIT"));
				Assert.Equal(new[] { "REALLY QUIT?" }, s.DialogLines());
				s.Seam.Click(StartupTests.ButtonOnUI("OK"));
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
			MethodInfo fadeToLevel = typeof(Dyson.Game).GetMethod("FadeToLevel", BindingFlags.NonPublic | BindingFlags.Instance);
			FieldInfo ready = typeof(Fader).GetField("mReady", BindingFlags.NonPublic | BindingFlags.Instance);
			string broken = "Resources/level9.level";
			File.WriteAllText(broken, "<?xml version=\"1.0\"?><DysonSettings version=\"0.3\"><colour r=\"10\"/></DysonSettings>");
			try
			{
				using (LevelSeam s = new LevelSeam())
				{
					s.Set("mOptionsWindow", new OptionsWindow(s.Seam.UI));

					string[] expected = { "Level file Resources/level7.level not found.", "Unable to load level " + broken + " due to the following error:" };
					int[] levels = { 7, 9 };
					for (int i = 0; i < 2; i++)
					{
						s.Set("mMainMenuResult", TitleMenuResult.Play2);
						s.Set("mFadeWait", true);
						ready.SetValue(s.Game.Fader, true);

						fadeToLevel.Invoke(s.Game, new object[] { levels[i], false });

						Assert.Null(s.Game.ColonyGame);
						Assert.Equal(TitleMenuResult.Nothing, s.Get("mMainMenuResult"));
						Assert.False((bool)s.Get("mFadeWait"));
						Assert.False(s.Game.Fader.Ready);
						Assert.StartsWith(expected[i], s.DialogLines().Last());
					}
				}
			}
			finally
			{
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
			int[] asteroids = { 8, 8, 5, 8, 8, 16 };
			int[][] owners = { new[] { 1, 0, 2 }, new[] { 1, 2 }, new[] { 1, 2 }, new[] { 1, 2 }, new[] { 1, 0, 2, 3 }, new int[0] };
			using (LevelSeam s = new LevelSeam())
			{
				for (int level = 6; level >= 1; level--)
				{
					ColonyGame game = s.Play("Resources/level" + level + ".level");

					Assert.Equal(asteroids[level - 1], game.Asteroids.Count);
					Assert.Equal(owners[level - 1], game.Asteroids.Take(owners[level - 1].Length).Select(a => a.Owner));
					Assert.Equal(1, game.Asteroids.Count(a => a.Owner == 1));
					game.Shutdown();
				}
			}
		}
	}
}
