/*
 * Moves an agent along its Route one asteroid at a time. Each Update steers toward the current
 * route entry while keeping clear of the last asteroid reached. On arrival it reveals that
 * asteroid to the agent's owner and moves the agent's membership to it. When the index reaches the
 * route length, the state clears TargetAsteroid and switches to "wander"; otherwise it returns its
 * own name to stay active. onEnter sets the start index and the asteroid to avoid, so it must run
 * before Update.
 */
using System;

using Jalromex.Maths;
using Jalromex.Core;

namespace Dyson
{
    class AgentStateTravel: AgentState
    {
        /// <summary>
        /// Asteroid whose surface the agent keeps clear of. It starts as the agent's current
        /// asteroid and becomes each route entry as that entry is reached.
        /// </summary>
        Asteroid mNearestAsteroid;
        int mRoutePos;

        public AgentStateTravel(Agent a)
            :base(a, "travel")
        {
        }

        public override void onEnter()
        {
            // Travel from where you are to the first on the route
            mRoutePos = 0;
            mNearestAsteroid = mAgent.CurrentAsteroid;
            mAgent.SetSpeed(Agent.Speed.Max);
            mAgent.SetSteeringMode(Steering.SteeringState.Target);
            base.onEnter();
        }

        public override void onExit()
        {
            base.onExit();
        }

        public override void Reset()
        {
            mRoutePos = 0;
            base.Reset();
        }

        /// <summary>
        /// Update based on whether the agent is gonna stay or move.
        /// </summary>
        public override string Update(float time)
        {
            mAgent.AvoidCircle(mNearestAsteroid.Position, mNearestAsteroid.Radius,
                Globals.Agents.MaxAltitude, time * 2);
            mAgent.Flock(time, 0.07f);
            // Switch to next in route?

            if (mRoutePos < mAgent.Route.Count)
            {
                Vector3f diff = mAgent.Route[mRoutePos].Position - mAgent.Position;

                mAgent.UpdateDestination(mAgent.Route[mRoutePos].Position);

                // The arrival test measures distance to the surface, not the centre. An asteroid
                // of radius 50 whose centre is 70 away gives 20, which counts as reached when
                // MaxAltitude is above 20.
                if (diff.Length - mAgent.Route[mRoutePos].Radius < Globals.Agents.MaxAltitude)
                {
                    mNearestAsteroid = mAgent.Route[mRoutePos];
                    mNearestAsteroid.Reveal(mAgent.Owner);

                    if (mNearestAsteroid != mAgent.CurrentAsteroid)
                    {
                        // Leaving runs on the old asteroid while CurrentAsteroid still points at
                        // it; only then does the agent join the new one and CurrentAsteroid
                        // change.
                        mAgent.CurrentAsteroid.Leaving(mAgent);
                        mNearestAsteroid.Add(mAgent);
                        mAgent.CurrentAsteroid = mNearestAsteroid;
                    }
                    // Advancing here lets the check below end travel in the same Update that
                    // reaches the last entry. An empty route ends travel on the first Update.
                    mRoutePos++;
                }
            }

            // All done?
            if (mRoutePos == mAgent.Route.Count )
            {
                // Unset travel target
                mAgent.TargetAsteroid = null;
                // Wandering...
                return "wander";
            }

            if (mGame.DebugInfo > 1)
            {
                if (mNearestAsteroid != null)
                {
                    Game.DrawLine(mAgent.Position, mNearestAsteroid.Position, new ColorF(0, 0, 0, 1), 1);
                }
                if (mAgent.CurrentAsteroid != null) 
                {
                    Game.DrawLine(mAgent.Position, mAgent.CurrentAsteroid.Position, new ColorF(0, 0, 0, 1), 1);
                }
                if (mAgent.TargetAsteroid != null)
                {
                    Game.DrawLine(mAgent.Position, mAgent.TargetAsteroid.Position, new ColorF(0, 0, 0, 1), 1);
                }
            }
            
            // Keep travelling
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
