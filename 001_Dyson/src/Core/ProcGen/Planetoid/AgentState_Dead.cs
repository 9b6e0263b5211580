/*
 * Final agent state: on entry it tells the current asteroid the agent is leaving, detaches it and
 * deactivates it; Update always returns this state's own name.
 */
using Jalromex.AI;

namespace ProcGenGame
{
    class AgentStateDead : AgentState
    {
        public AgentStateDead(Agent a)
            : base(a, "dead")
        {
        }

        public override void onEnter()
        {
            mAgent.CurrentAsteroid.Leaving(mAgent);
            mAgent.CurrentAsteroid = null;
            mAgent.Active = false;
            base.onEnter();
        }

        public override string Update(float TimeInterval)
        {
            return base.Name;
        }
    }
}
