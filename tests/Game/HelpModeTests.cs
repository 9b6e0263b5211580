using System.Collections.Generic;
using System.Reflection;
using Dyson;
using Xunit;

namespace Tests.Game
{
	[Collection("Game")]
	public class HelpModeTests
	{
		static readonly FieldInfo StagesField = typeof(HelpModeWindow).GetField("mStages", BindingFlags.NonPublic | BindingFlags.Instance);

		// The help window is built at start-up and for every level; only showing it (Reset) marks the tutorial seen,
		// so that the first game still opens it by itself. The shipped stages hold the boxes the window draws into:
		// the button icons in the 2nd and 3rd boxes of stage 2, and the three boxes that follow the mouse in stage 3.
		[Fact]
		public void BuildingTheHelpWindowLeavesTheTutorialUnseenUntilItIsShown()
		{
			using (GameSeam seam = new GameSeam())
			{
				// The seam has just registered the settings afresh, so the tutorial starts unseen.
				Assert.Equal(0, Globals.P.SeenHelp);

				HelpModeWindow help = new HelpModeWindow();
				// Hiding a window that was never shown does not count as seeing it.
				help.Hide();
				Assert.Equal(0, Globals.P.SeenHelp);

				help.Reset();
				Assert.Equal(1, Globals.P.SeenHelp);
				Assert.False(help.Hidden);

				// The list is zero-based: stages[1] is stage 2 and stages[2] is stage 3.
				List<HelpModeStage> stages = (List<HelpModeStage>)StagesField.GetValue(help);
				Assert.True(stages.Count >= 3);
				Assert.True(stages[1].Boxes.Count >= 3);
				Assert.True(stages[2].Boxes.Count >= 4);
			}
		}
	}
}
