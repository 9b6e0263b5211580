/*
 * Final agent state: entering it detaches the agent from its asteroid, clears that link and
 * deactivates the agent, and each Update returns this state's own name.
 */
namespace Dyson
{
    internal class AgentStateDead : Dyson.AgentState
    {
        public AgentStateDead(Agent a) : base(a, "dead") { }

        public override void onEnter()
        {
            this.mAgent.CurrentAsteroid.Leaving(this.mAgent);
            this.mAgent.CurrentAsteroid = null;
            this.mAgent.Active = false;
            base.onEnter();
        }

        public override string Update(float TimeInterval)
        {
            return Name;
        }
    }

}
