/*
 * Drives the finite state machine by three routes: the name a state's Update returns, the name its
 * HandleEvent returns, and direct Transition calls. The states share one log, so the order of
 * enter and exit hooks can be asserted. The flee state keeps the base behaviour, so the test shows
 * that such a state never leaves on Update.
 */
using System.Collections.Generic;
using Jalromex.AI;
using Xunit;

namespace Tests.Engine
{
	public class StateMachineTests
	{
		private class State : FiniteState
		{
			/// <summary>
			/// The name Update returns; it starts as the state's own name, which keeps the machine
			/// where it is.
			/// </summary>
			public string Next;
			public List<string> Log;

			public State(string name, List<string> log)
				: base(name)
			{
				Log = log;
				Next = name;
			}

			public override string Update(float TimeInterval)
			{
				return Next;
			}

			public override void onEnter()
			{
				Log.Add("enter " + Name);
			}

			public override void onExit()
			{
				Log.Add("exit " + Name);
			}
		}

		// Keeps FiniteState's own Update and HandleEvent.
		private class PlainState : FiniteState
		{
			public PlainState(string name)
				: base(name)
			{
			}
		}

		private class AlarmState : State
		{
			public AlarmState(string name, List<string> log)
				: base(name, log)
			{
			}

			public override string HandleEvent(string eventName)
			{
				// Any other event gives the empty string, and the test expects that to leave the
				// machine in idle.
				return eventName == "alarm" ? "flee" : "";
			}
		}

		[Fact]
		public void MovesBetweenStatesOnUpdateAndEvents()
		{
			List<string> log = new List<string>();
			State idle = new AlarmState("idle", log);
			State walk = new State("walk", log);
			FiniteStateMachine machine = new FiniteStateMachine();
			machine.AddState(idle);
			machine.AddState(walk);
			machine.AddState(new PlainState("flee"));
			machine.Reset("idle");

			machine.Update(0.1f);
			Assert.Equal("idle", machine.GetCurrentStateName());

			idle.Next = "walk";
			machine.Update(0.1f);
			Assert.Equal("walk", machine.GetCurrentStateName());
			// Reset enters idle, and the move to walk runs idle's exit before walk's enter.
			Assert.Equal(new[] { "enter idle", "exit idle", "enter walk" }, log);

			// walk does not handle events, so it stays.
			machine.Event("alarm");
			Assert.Equal("walk", machine.GetCurrentStateName());

			machine.Transition("idle");
			machine.Event("noise");
			Assert.Equal("idle", machine.GetCurrentStateName());
			machine.Event("alarm");
			Assert.Equal("flee", machine.GetCurrentStateName());

			// A state that keeps the base Update stays where it is.
			machine.Update(0.1f);
			Assert.Equal("flee", machine.GetCurrentStateName());

			// A name no state was added under throws.
			Assert.Throws<NullFSMStateException>(() => machine.Transition("nowhere"));
		}
	}
}
