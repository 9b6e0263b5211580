/*
 * An agent state that does nothing per tick: Update returns the state's own name, so the agent
 * stays idle.
 */
using Jalromex.Core;
using Jalromex.Maths;


namespace Dyson
{
	class AgentStateIdle : AgentState
	{
		public AgentStateIdle(Agent a):
			base(a, "idle")
		{
		}

		public override void onEnter()
		{
			base.onEnter ();
		}

		public override void onExit()
		{
			base.onExit ();
		}
		public override void Reset()
		{
			base.Reset();
		}
		
		public override string Update(float TimeInterval)
		{
			return this.Name;
		}
	}
}
