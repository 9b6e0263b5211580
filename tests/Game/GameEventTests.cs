using System.Reflection;
using Dyson;
using Xunit;

namespace Tests.Game
{
	[Collection("Game")]
	public class GameEventTests
	{
		static readonly FieldInfo TimeField = typeof(ColonyGame).GetField("mTimeCount", BindingFlags.NonPublic | BindingFlags.Instance);

		// A scripted "spawnseedlings" event starts once the game time passes its begin time, then makes one of the
		// team's Dyson trees spawn a seedling every so many seconds until its end time (the update that finds the
		// end passed still spawns its last one). In level 3 team 2 holds asteroid 1 with a Dyson tree and 10 seedlings.
		[Fact]
		public void SpawnEventsMakeTheTeamsDysonTreesSpawnWhileTheyRun()
		{
			using (LevelSeam s = new LevelSeam())
			{
				ColonyGame game = s.Play("Resources/level3.level");
				Asteroid enemy = game.Asteroids[1];
				GameEvent e = new GameEvent("spawnseedlings team 2 after 10 until 20 every 0.5");

				// Both updates come before the begin time of 10 s, so nothing spawns yet.
				TimeField.SetValue(game, 5.0);
				e.Update(0.5f);
				e.Update(0.5f);
				Assert.Equal(10, enemy.Agents(2).Count);

				// The first update past the begin time starts the event without a spawn. Each of
				// the next four 0.5 s updates then spawns one seedling: 10 + 4 = 14.
				TimeField.SetValue(game, 12.0);
				e.Update(0.5f);
				Assert.Equal(10, enemy.Agents(2).Count);
				for (int i = 0; i < 4; i++)
				{
					e.Update(0.5f);
				}
				Assert.Equal(14, enemy.Agents(2).Count);

				// Past the end time, the first update still spawns one seedling (15) and then the
				// event stops. Team 1's 40 on asteroid 0 are never touched.
				TimeField.SetValue(game, 21.0);
				for (int i = 0; i < 4; i++)
				{
					e.Update(0.5f);
				}
				Assert.Equal(15, enemy.Agents(2).Count);
				Assert.Equal(40, game.Asteroids[0].Agents(1).Count);
			}
		}
	}
}
