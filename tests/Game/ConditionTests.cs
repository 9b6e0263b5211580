using System.Reflection;
using Dyson;
using Xunit;

namespace Tests.Game
{
	[Collection("Game")]
	public class ConditionTests
	{
		// "team N" before the verb is the subject (default 1), after it the team to destroy; a number right after
		// the verb or a comparison (or its "than") is the count; "dyson" or "defense" keep their noun when "trees" follows.
		[Fact]
		public void ConditionsReadTeamVerbComparisonNumberAndNoun()
		{
			// "all" takes no count, so Number is -1.
			Check(new Condition("Team 1 owns all asteroids"), 1, Condition.eVerb.Own, Condition.eComparison.All, -1, Condition.eNoun.Asteroids);
			Check(new Condition("team 2 owns more 2 asteroids"), 2, Condition.eVerb.Own, Condition.eComparison.MoreThan, 2, Condition.eNoun.Asteroids);
			Check(new Condition("team 1 owns less 10 seedlings"), 1, Condition.eVerb.Own, Condition.eComparison.LessThan, 10, Condition.eNoun.Seedlings);
			Check(new Condition("team 1 made more 1 dyson trees"), 1, Condition.eVerb.Create, Condition.eComparison.MoreThan, 1, Condition.eNoun.DysonTrees);
			// With no team the subject is team 1; "planted" and "made" both read as Create.
			Check(new Condition("planted 1 defense trees"), 1, Condition.eVerb.Create, Condition.eComparison.Exactly, 1, Condition.eNoun.DefenseTrees);
			Check(new Condition("team 1 owns asteroid 3"), 1, Condition.eVerb.Own, Condition.eComparison.Exactly, 3, Condition.eNoun.Asteroid);
			Check(new Condition("team 3 destroyed team 2"), 3, Condition.eVerb.Destroy, Condition.eComparison.Exactly, 2, Condition.eNoun.Team);
			// "than" after the comparison is optional.
			Check(new Condition("team 1 owns more than 2 asteroids"), 1, Condition.eVerb.Own, Condition.eComparison.MoreThan, 2, Condition.eNoun.Asteroids);
		}

		static void Check(Condition c, int team, Condition.eVerb verb, Condition.eComparison comparison, int number, Condition.eNoun noun)
		{
			Assert.Equal(team, c.Team);
			Assert.Equal(verb, c.Verb);
			Assert.Equal(comparison, c.Comparison);
			Assert.Equal(number, c.Number);
			Assert.Equal(noun, c.Noun);
		}

		// Owning and creating both count what the team holds now; "destroy team N" holds once that AI is defeated.
		// Level 3 starts the player on one asteroid with a Dyson and a defense tree and 40 seedlings, team 2 on
		// the next with a Dyson tree.
		[Fact]
		public void ConditionsCountWhatTheTeamHoldsNow()
		{
			using (LevelSeam s = new LevelSeam())
			{
				ColonyGame game = s.Play("Resources/level3.level");

				Assert.True(Holds("team 1 owns 2 trees"));
				Assert.True(Holds("team 1 planted 1 dyson trees"));
				// Exactly one Dyson tree is not more than one.
				Assert.False(Holds("team 1 made more 1 dyson trees"));
				Assert.True(Holds("team 1 made more 0 defense trees"));
				Assert.True(Holds("team 1 owns 40 seedlings"));
				Assert.True(Holds("team 1 owns less 41 seedlings"));
				// Less is strict: 40 seedlings are not less than 40.
				Assert.False(Holds("team 1 owns less 40 seedlings"));
				Assert.True(Holds("team 2 owns asteroid 1"));
				Assert.False(Holds("team 1 owns asteroid 1"));
				Assert.True(Holds("team 1 owns 1 asteroids"));
				Assert.False(Holds("team 1 owns all asteroids"));
				// Team 0 holds the unowned asteroids.
				Assert.True(Holds("team 0 owns more 2 asteroids"));

				Assert.False(Holds("team 1 destroyed team 2"));
				game.GetEmpire(2).Defeated = true;
				Assert.True(Holds("team 1 destroyed team 2"));
				Assert.True(Holds("team 1 destroyed team 7"));
			}
		}

		static bool Holds(string rule)
		{
			Condition c = new Condition(rule);
			// Satisfied is read only after Evaluate.
			c.Evaluate();
			return c.Satisfied;
		}
	}
}
