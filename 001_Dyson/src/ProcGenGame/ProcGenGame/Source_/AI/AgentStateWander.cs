/*
 * Default behaviour: the agent flocks and circles its current asteroid, and on a timer may switch
 * to attacking. Every WanderAttackTime seconds it rolls to target a nearby unlocked agent of
 * another faction ("kill"). On an asteroid owned by someone else it may also start a surface
 * attack. When the agent has a TargetAsteroid, each frame requests a path from the game's network
 * and polls that network for a finished route; once it picks one up it switches to "travel".
 */
using Jalromex.Maths;
using Jalromex.Core;

namespace ProcGenGame
{
    class AgentStateWander : AgentState
    {
        float mWanderAttackTimer = 0f;

        bool mCalculatingPath = false;

        /// <summary>
        /// Counts Update calls spent waiting for a route, not seconds; past 100 the wait is given
        /// up.
        /// </summary>
        int mRouteTimeout;

        int mDirection = 1;

        public AgentStateWander(Agent a)
            : base(a, "wander")
        {
        }

        public override void onEnter()
        {
            // Next() % 2 picks -1 or +1 on each entry.
            mDirection = (Game.GameRandom.Next() % 2) == 0 ? -1 : 1;
            mAgent.Wander();
            mAgent.SetSpeed(Agent.Speed.Mid);
            base.onEnter();
        }

        public override void onExit()
        {
            base.onExit();
        }

        public override void Reset()
        {
            mWanderAttackTimer = 0f;
            mCalculatingPath = false;
            base.Reset();
        }

        public override string Update(float time)
        {
            if (mAgent.CurrentAsteroid == null)
            {
                mAgent.CurrentAsteroid = mGame.GetNearestAsteroid(mAgent.Position);
            }

            mAgent.Flock(time, 0.1f);

            mWanderAttackTimer -= time;

            if (mWanderAttackTimer < 0f)
            {
                mWanderAttackTimer = Globals.Agents.WanderAttackTime;

                // chance to attack other agents
                float chance = 0.8f;
                // Owners 0 and 1 try to attack on 80% of rolls, every other owner on 40%.
                if (mAgent.Owner > 1)
                {
                    chance = 0.4f;
                }
                if ((float)Game.GameRandom.NextDouble() < chance)
                {
                    // pick another faction
                    int numFactions = ColonyGame.NumFactions;

                    // The search starts at a random faction and wraps round, so each faction is
                    // tried once: with 4 factions and f = 2 it visits 2, 3, 0, 1. The agent's own
                    // faction is skipped.
                    int f = Game.GameRandom.Next(numFactions);
                    for (int faction = 0; faction < numFactions; faction++)
                    {

                        // don't attack yourself
                        if (f != mAgent.Owner)
                        {
                            DeferredList<Agent> agents = mAgent.CurrentAsteroid.Agents(f);
                            if (agents.Count > 0)
                            {
                                int numAgents = agents.Count;
                                // Agents are scanned the same way from a random index, so the
                                // first match is not biased toward the start of the list.
                                int i = Game.GameRandom.Next(numAgents);

                                // Only agents inside this radius of the asteroid qualify, the same
                                // limit at which the kill state gives up the chase.
                                float maxSeenAgentDist = Globals.Agents.MaxAltitude * 1.5f + mAgent.CurrentAsteroid.Radius;
                                float seenAgentDistSquared = maxSeenAgentDist * maxSeenAgentDist;

                                for (int a = 0; a < numAgents; a++)
                                {

                                    Agent cross = agents[i];
                                    if (cross.Locked() == false
                                        && cross.DistanceSquaredTo(mAgent.CurrentAsteroid) < seenAgentDistSquared)
                                    {
                                        mAgent.TargetAgent = agents[i];
                                        return ("kill");
                                    }

                                    i++;
                                    if (i == numAgents)
                                        i = 0;
                                }
                            }
                        }

                        f++;
                        if (f == numFactions)
                            f = 0;
                    }
                }

                // if we're on another asteroid, maybe attack it
                if (mAgent.CurrentAsteroid.Owner != mAgent.Owner
                    && mAgent.TryAttackAsteroid())
                {
                    return ("attacksurface");
                }
            }

            if (mAgent.TargetAsteroid != null)
            {
                if (mAgent.TargetAsteroid == mAgent.CurrentAsteroid)
                {
                    mAgent.TargetAsteroid = null;
                }
                else
                {
                    // try to find a route there
                    if (mAgent.TargetAsteroid.CanAddAgent(mAgent.Owner))
                    {
                        // This runs every frame while the target can take the agent, and each
                        // accepted request resets the timeout counter to zero.
                        if (mGame.Network.RequestPath(mAgent.CurrentAsteroid, mAgent.TargetAsteroid))
                        {
                            mCalculatingPath = true;
                            mRouteTimeout = 0;
                        }
                    }
                    else
                    {
                        mAgent.TargetAsteroid = null;
                    }
                }
            }

            if (mCalculatingPath)
            {
                mRouteTimeout++;
                if (mRouteTimeout > 100)
                    mCalculatingPath = false;

                // FIND A FUCKING ROUTE
                if (mGame.Network.Route != null)
                {
                    // The route is read from mGame.Network rather than returned by RequestPath;
                    // picking it up ends the wait.
                    mAgent.Route = mGame.Network.PickUpRoute();
                    mCalculatingPath = false;

                    if (mAgent.CurrentAsteroid == null)
                        mAgent.CurrentAsteroid = mGame.GetNearestAsteroid(mAgent.Position);

                    // If TargetAsteroid has been cleared, the route is still taken but the agent
                    // keeps wandering.
                    if (mAgent.TargetAsteroid != null)
                        return "travel";
                }
            }

            // Both steering calls are weighted by the frame time; the avoid call gets MinAltitude
            // and the stay-near call MaxAltitude.
            mAgent.AvoidCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, Globals.Agents.MinAltitude, time);
            mAgent.StayNearCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, Globals.Agents.MaxAltitude, time);

            return Name;
        }
    }
}
