/*
 * Agent states for a finite-state machine. AgentState gives each state its agent and the colony
 * game, and AgentStateTravel moves the agent along its Route one asteroid at a time. Each Update
 * steers, flocks and checks whether the current waypoint has been reached. On arrival it reveals
 * that asteroid to the agent's owner and moves the agent's membership to it. Update returns the
 * name of the state to run next: its own name to stay, or "wander" once the route is used up.
 */
using System;
using Jalromex.AI;
using Jalromex.Maths;

namespace ProcGenGame
{
    class AgentState : FiniteState
    {
        protected ColonyGame mGame;
        protected Agent mAgent;
        
        public AgentState(Agent a, string name) : base(name)        
        {
            mGame = Game.Instance.ColonyGame;
            mAgent = a;
        }

        virtual public bool Locked
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Subclasses must override this, because the base throws and a bare AgentState cannot be
        /// updated.
        /// </summary>
        public override string Update(float TimeInterval)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }

    class AgentStateTravel : AgentState
    {
        Asteroid mNearestAsteroid;        
        int mRoutePos;
        
        public AgentStateTravel(Agent a) : base(a, "travel")
        {
            
        }

        override public void onEnter()
        {
            // Each entry into the state restarts from the first route entry, and avoidance begins
            // around the asteroid the agent is on.
            mRoutePos = 0;
            mNearestAsteroid = mAgent.CurrentAsteroid;
            mAgent.SetSpeed(Agent.Speed.Max);
            mAgent.SetSteeringMode(Steering.SteeringState.Target);
            base.onEnter();
        }

        override public void onExit()
        {
            base.onExit();
        }

        override public void Reset()
        {
            mRoutePos = 0;
            base.Reset();
        }

        override public string  Update(float time)
        {
            mAgent.AvoidCircle(
                mNearestAsteroid.Position, 
                mNearestAsteroid.Radius, 
                Globals.Agents.MaxAltitude, 
                time * 2f);
            mAgent.Flock(time, 0.07f);

            

            if (mRoutePos < mAgent.Route.Count)
            {
                Vector3f dest = mAgent.Route[mRoutePos].Position - mAgent.Position;
                mAgent.UpdateDestination(mAgent.Route[mRoutePos].Position);
                // A waypoint counts as reached when the gap to its surface (centre distance minus
                // radius) falls below MaxAltitude. For example, 130 from the centre with radius 50
                // gives a gap of 80.
                if ((dest.Length - mAgent.Route[mRoutePos].Radius) < Globals.Agents.MaxAltitude)
                {
                    mNearestAsteroid = mAgent.Route[mRoutePos];
                    mNearestAsteroid.Reveal(mAgent.Owner);
                    // The casts compare references, so an overloaded equality on Asteroid cannot
                    // affect the check. Membership changes only when the waypoint is a different
                    // asteroid from the current one.
                    if ((object)mNearestAsteroid != (object)mAgent.CurrentAsteroid)
                    {
                        //Remove the agent from its old asteroid
                        mAgent.CurrentAsteroid.Leaving(mAgent);
                        //and arrive at the new one
                        mNearestAsteroid.Add(mAgent);
                        mAgent.CurrentAsteroid = mNearestAsteroid;
                    }
                    mRoutePos++;
                }
            }
            // This is checked after the increment, so reaching the last waypoint switches state in
            // the same update. An empty Route switches on the first update.
            if(mRoutePos == mAgent.Route.Count)
            {
                mAgent.TargetAsteroid = null;
                return "wander";
            }

            if (mGame.DebugInfo > 1)
            {
                if (mNearestAsteroid != null)
                {
                    Game.DrawLine(mAgent.Position, mNearestAsteroid.Position, new Jalromex.Core.ColorF(0f, 0f, 0f, 1f), 1f);
                }
                if (mAgent.CurrentAsteroid != null)
                {
                    Game.DrawLine(mAgent.Position, mAgent.CurrentAsteroid.Position, new Jalromex.Core.ColorF(0f, 0f, 0f, 1f), 1f);
                }
                if (mAgent.TargetAsteroid != null)
                {
                    Game.DrawLine(mAgent.Position, mAgent.TargetAsteroid.Position, new Jalromex.Core.ColorF(0f, 0f, 0f, 1f), 1f);
                }
            }

            
            return base.Name;
        }

        public override bool Locked
        {
            get
            {
                return false;
            }
        }
    }
}
