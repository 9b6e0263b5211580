using System;
using System.Collections.Generic;
using System.Linq;
using SdlDotNet.Core;
using Xunit;

namespace Tests.Engine
{
	// The engine's loop as a library's caller runs it: a subclass of Jalromex.Core.Game, written as examples/MapEditorExample
	// writes one, opens its window (under Xvfb in CI) and runs. A process may make one such Game: this class alone makes it.
	public class GameLoopTests
	{
		// Notes each call the loop makes to it, and quits in its third update
		class NotingGame : Jalromex.Core.Game
		{
			public List<string> Calls = new List<string>();

			public NotingGame()
				: base(320, 240, false, false)
			{
			}

			public override string Title
			{
				get { return "Loop test"; }
			}

			public override string KnownResourceFilename
			{
				get { return "Resources/fonts/nekofont.fnt"; }
			}

			public override void Initialise()
			{
				base.Initialise();
				Calls.Add("Initialise");
			}

			public override void Update(float time)
			{
				Calls.Add("Update");
				// Quitting inside the third Update is why no Render follows it in the expected
				// calls.
				if (Calls.Count(c => c == "Update") == 3)
				{
					Quit();
				}
			}

			public override void Render()
			{
				Calls.Add("Render");
			}

			public override void Shutdown()
			{
				Calls.Add("Shutdown");
			}
		}

		// A program runs its game: it is initialised, then updated and drawn a frame after another until it quits;
		// it is shut down and Run returns to the program
		[Fact]
		public void RunUpdatesAndRendersTheGameFrameByFrameUntilItQuitsThenShutsItDownAndReturns()
		{
			// Failing here names the cause before the window fails to open.
			Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")), "This test needs a display: run it under Xvfb with DISPLAY set");
			NotingGame game = new NotingGame();
			// the loop is ended after 5 s if the game's quit does not end it
			int ticks = 0;
			EventHandler<TickEventArgs> watch = (sender, args) =>
			{
				// 300 ticks is the 5 s at 60 ticks a second. QuitApplication then ends Run if the
				// game's own quit has not.
				if (++ticks == 300)
				{
					Events.QuitApplication();
				}
			};
			Events.Tick += watch;
			try
			{
				game.Run();
			}
			finally
			{
				// its handlers leave the events, so a later loop runs alone
				Events.Tick -= watch;
				// A delegate made for the same game and method name equals the one added, so -=
				// takes it off. CreateDelegate throws if the game lacks the method.
				Events.Tick -= (EventHandler<TickEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<TickEventArgs>), game, "OnTick");
				Events.Quit -= (EventHandler<QuitEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<QuitEventArgs>), game, "Quit");
				Events.VideoResize -= (EventHandler<VideoResizeEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<VideoResizeEventArgs>), game, "OnResize");
			}
			Assert.Equal(new[] { "Initialise", "Update", "Render", "Update", "Render", "Update", "Shutdown" }, game.Calls);
			// Fewer than 300 ticks shows that the game's quit ended the loop, not the watch.
			Assert.True(ticks < 300, "Run did not return when the game quit");
		}
	}
}
