using System.Linq;
using Dyson;
using Jalromex.Maths;
using Jalromex.UI;
using SdlDotNet.Input;
using Xunit;

namespace Tests.Game
{
	[Collection("Game")]
	public class AsteroidTests
	{
		// The tooltip window is hidden until the mouse has rested on an asteroid for the ASTEROID TOOLTIP DELAY
		// (TOOLTIPTIMEUI), not the UI tooltip's (TOOLTIPTIME, set long here); it runs its own Update while hidden to
		// find that asteroid, and hides again when the mouse moves.
		[Fact]
		public void TheTooltipShowsWhenTheMouseRestsOnAnAsteroid()
		{
			using (LevelSeam s = new LevelSeam())
			{
				Globals.P.ToolTipWait = 2;
				Globals.P.ToolTipWaitUI = 0.2f;
				ColonyGame game = s.Play("Resources/level1.level");
				s.Frame(game, Key.Escape);
				AsteroidToolTip tip = s.Seam.UI.RootWidget.Children.OfType<AsteroidToolTip>().Single();
				Assert.True(tip.Hidden);

				Vector2f home = game.GetScreenCoords(game.Asteroids[0].Position);
				s.MouseX = (int)home.X;
				s.MouseY = (int)home.Y;
				// Two frames are well short of the 0.2-second delay.
				s.Frame(game);
				s.Frame(game);
				Assert.True(tip.Hidden);
				// Half a second is ample for the 0.2-second delay.
				Assert.True(s.PlayUntil(game, () => !tip.Hidden, 0.5f));

				// Moving 40 pixels off the asteroid hides the tip again.
				s.MouseX += 40;
				s.Frame(game);
				Assert.True(tip.Hidden);
			}
		}

		// A tree costs STRUCTURES/COST (or STRUCTURESDEFENSE/COST) free seedlings of the planting team: one dies
		// and the rest are locked while they plant, so they cannot pay for another tree nor be sent away. An enemy
		// seedling that reaches the core drains it by 0.05 + 0.3 x its strength; below zero the asteroid changes hands
		// with a free Dyson tree and half a core. The owner's own seedlings feed the core up to its maximum.
		[Fact]
		public void TreesCostFreeSeedlingsAndTheCoreFallsToEnemySeedlings()
		{
			using (LevelSeam s = new LevelSeam())
			{
				ColonyGame game = s.Play("Resources/level1.level");
				Asteroid home = game.Asteroids[0];
				Asteroid target = game.Asteroids[1];

				Assert.IsType<StructureDefense>(home.CreateStructureFromAgents(1, StructureType.Defense));
				Assert.Equal(2, home.Structures.Count);
				// The tree cost one seedling's life; 19 are left, of which 5 are free.
				Assert.Equal(19, home.Agents(1).Count);
				Assert.Equal(5, home.GetNumAgents(1));
				// Five free seedlings cannot pay for a Dyson tree, and no structure is added.
				Assert.Null(home.CreateStructureFromAgents(1, StructureType.Dyson));
				Assert.Equal(2, home.Structures.Count);
				// Of the 19 asked for only the 5 free seedlings leave; the locked ones stay.
				Assert.Equal(5, home.SendAgentsToTarget(1, 19, target));
				Assert.Equal(5, home.Agents(1).Count(a => a.TargetAsteroid == target && !a.Locked()));

				Agent enemy = game.Asteroids[2].Agents(2)[0];
				float drain = 0.05f + enemy.Attribs.Strength * 0.3f;
				float core = target.CoreHealth;
				Assert.Equal(target.MaxCoreHealth, core);
				int hits = 0;
				while (target.Owner == 0)
				{
					// Compared to 3 decimal places, as the drain is summed in floats.
					Assert.Equal(core - hits * drain, target.CoreHealth, 3);
					target.AttackCore(enemy);
					hits++;
				}
				// The core is taken on the hit that puts it below zero: core 1 and drain 0.35 give
				// (int)2.86 + 1 = 3 hits.
				Assert.Equal((int)(core / drain) + 1, hits);
				Assert.Equal(2, target.Owner);
				Assert.IsType<StructureSeeder>(target.Structures.Single());
				Assert.Equal(0.5f, target.CoreHealth);

				// The enemy now owns the asteroid, so its seedling feeds the core and never lifts
				// it above the maximum.
				for (int i = 0; i < 20; i++)
				{
					target.AttackCore(enemy);
				}
				Assert.Equal(target.MaxCoreHealth, target.CoreHealth);
			}
		}

		// The player clicks the home asteroid, then its DEFENSE button, and the tree is planted. It fires nothing
		// until team 2's five seedlings come to the asteroid; then, with the player's free seedlings planting a
		// second DEFENSE tree and so not fighting, the missiles fly and wipe the enemies out.
		[Fact]
		public void ADefenseTreeFiresMissilesWhenEnemySeedlingsCome()
		{
			using (LevelSeam s = new LevelSeam())
			{
				ColonyGame game = s.Play("Resources/level1.level");
				Asteroid home = game.Asteroids[0];
				s.Frame(game, Key.Escape);
				Vector2f centre = game.GetScreenCoords(home.Position);
				s.MouseX = (int)centre.X;
				s.MouseY = (int)centre.Y;
				s.Seam.Frame(s.MouseX, s.MouseY, true);
				game.Update(0.05f);
				s.Frame(game);
				Assert.Same(home, game.InfoBox.SelectedAsteroid);
				// Found by its tooltip, as the button has no unique text.
				Button defense = game.InfoBox.Children.OfType<Button>().Single(b => b.Tooltip.StartsWith("PLANT A DEFENSE"));
				s.Seam.Click(defense);
				Assert.IsType<StructureDefense>(home.Structures.Last());

				Assert.Equal(5, game.Asteroids[2].SendAgentsToTarget(2, 5, home));
				// Up to 240 seconds for the five enemies to arrive.
				Assert.True(s.PlayUntil(game, () => home.Agents(2).Count > 0, 240));
				Assert.Equal(0, game.Missiles.NumActives);
				// A second DEFENSE tree locks all the player's free seedlings, so only the
				// missiles can fight.
				s.Seam.Click(defense);
				Assert.Equal(0, home.GetNumAgents(1));
				Assert.True(s.PlayUntil(game, () => game.Missiles.NumActives > 0, 2));
				Assert.True(s.PlayUntil(game, () => home.Agents(2).Count == 0, 45));
			}
		}

		// A missile of team 2 that has flown its launch time and its check time right onto a player's seedling, its
		// target, finds the seedling beside it and is at its target in the same frame: it explodes once, not twice
		[Fact]
		public void AMissileExplodesOnceWhenItIsBesideASeedlingAndAtItsTarget()
		{
			using (LevelSeam s = new LevelSeam())
			{
				ColonyGame game = s.Play("Resources/level1.level");
				Asteroid home = game.Asteroids[0];
				Agent seedling = home.Agents(1)[0];
				Missile missile = game.Missiles.Get(home.Attribs);
				missile.ParentAsteroid = home;
				missile.Owner = 2;
				missile.Position = seedling.Position;
				missile.Target = seedling.Position;

				// Long enough to pass both the launch and the check time in one update.
				missile.Update(Globals.Missiles.LaunchDuration + Globals.Missiles.CheckTimer + 0.01f);
				Assert.False(missile.Active);
				Assert.Equal(1, game.Explosions.NumActives);
			}
		}

		// The enemy AI's Mass decision, taken once its first 30 s are up, with every one of its four asteroids already
		// an army still sends seedlings to an army, rather than asking the random for a number from 1 to below 1
		[Fact]
		public void TheEnemyAIMassesWhenAllItsAsteroidsAreArmies()
		{
			using (LevelSeam s = new LevelSeam())
			{
				ColonyGame game = s.Play("Resources/level1.level");
				EnemyAI ai = game.GetAI(2);
				ai.Asteroids.Clear();
				ai.Asteroids.AddRange(game.Asteroids.Take(4));
				// Every one of the four asteroids is already an army.
				ai.mArmies.AddRange(ai.Asteroids);
				ai.GraceTimer = 0;
				Dyson.Game.GameRandom = new MassDecision();

				// 31 seconds is past the first 30.
				ai.Update(31);
				Assert.Equal(3, ai.LastDecision);
			}
		}

		// Each seedling and missile steers with its own minimum speed: one charging (at AGENTS/MINIMUMSPEED) leaves
		// another, cruising from speed 1, clamped at its own 30
		[Fact]
		public void SteeringKeepsItsOwnMinimumSpeedWhileAnotherCharges()
		{
			using (GameSeam s = new GameSeam())
			{
				Steering cruising = new Steering(new GameEntity());
				cruising.MaxSpeed = 1000;
				cruising.State = Steering.SteeringState.Cruise;
				// This one charges; its minimum must not touch the cruising one.
				new Steering(new GameEntity()).State = Steering.SteeringState.Charge;

				cruising.Update(1);
				Assert.Equal(30, cruising.CurrentSpeed);
			}
		}

		// Decides Mass: the AI's decision is Next(0, 6), and 3 is Mass
		class MassDecision : System.Random
		{
			public override int Next(int minValue, int maxValue)
			{
				// Only the decision draw Next(0, 6) is forced; every other draw stays random.
				return minValue == 0 && maxValue == 6 ? 3 : base.Next(minValue, maxValue);
			}
		}
	}
}
