/*
 * Drives an agent's attack on an asteroid core: it flies toward a target node, burrows in once it
 * is close and the node lets it enter, then follows child nodes until it reaches an endpoint,
 * where it damages the core and dies. Each Update returns the next state's name: "wander" if the
 * node has left the asteroid or the asteroid already belongs to the agent's owner, "travel" once a
 * requested route arrives for a target asteroid, and its own name otherwise. The mBurrowing flag
 * persists across updates and locks the state. Route requests go through the game's shared
 * Network, which is polled until a route appears or the wait times out.
 */
using Jalromex.Maths;

namespace Dyson
{
    class AgentStateAttackCore:AgentState
    {

        /// <summary>
        /// The current node in the core that the agent is trying seek towards.
        /// </summary>
        RootNode mCurrentTargetNode;
        /// <summary>
        /// Set when the agent enters a node and cleared only by onEnter, so once an agent burrows
        /// it keeps burrowing.
        /// </summary>
        bool mBurrowing;
        /// <summary>
        /// True while waiting on the shared network for a route; cleared by Reset, by the timeout
        /// or by picking up the route.
        /// </summary>
        bool mCalculatingPath;
        /// <summary>
        /// Counts updates since the last accepted path request.
        /// </summary>
        int mRouteTimeout;

        public AgentStateAttackCore(Agent a)
            : base(a, "attackcore")
        {
        }

        public override void onEnter()
        {
            mBurrowing = false;
            // Later steps advance this copy through child nodes without writing back to the agent.
            mCurrentTargetNode = mAgent.CurrentTargetNode;
            mAgent.SetSpeed(Agent.Speed.Mid);
            mAgent.SetSteeringMode(Steering.SteeringState.Charge);
            base.onEnter();
        }

        public override void onExit()
        {
            base.onExit();
        }

        public override void Reset()
        {
            base.Reset();
            mCalculatingPath = false;
        }

        /// <summary>
        /// updates the state
        /// </summary>
        /// <param name="time"></param>
        /// <returns>returns the next state global.name to</returns>
        public override string Update(float time)
        {
            // The checks below dereference CurrentAsteroid, so it is filled here first.
            if (mAgent.CurrentAsteroid == null)
                mAgent.CurrentAsteroid = mGame.GetNearestAsteroid(mAgent.Position);

            // no longer owned by an asteroid - the core will have been destroyed, therefore abandon this state
            if (mCurrentTargetNode.IsSurfaceNode && !mAgent.CurrentAsteroid.ContainsSurfaceNode(mCurrentTargetNode))
            {
                return "wander";
            }

            if (mAgent.CurrentAsteroid.Owner == mAgent.Owner)
            {
                mAgent.CurrentTargetNode = null;
                mAgent.CurrentTargetStructure = null;
                return "wander";
            }

            bool flying = !mBurrowing;


            // if we are close to the target node, go in instead of flying to the centre
            Vector3f diff = mCurrentTargetNode.Position - mAgent.Position;
            float distSq = diff.LengthSquared;

            // Compares against the squared distance, 2500, so no square root is needed; TryEnter
            // is only called once the agent is within 50 units.
            if (distSq < 50 * 50 && mCurrentTargetNode.TryEnter())
            {
                mBurrowing = true;
                mAgent.SetSteeringMode(Steering.SteeringState.Cruise);
                flying = false;
            }

            if (mBurrowing)
            {
                
                // if at the end of the core - attack the core
                if (mCurrentTargetNode.IsEndPoint)
                {
                    mAgent.CurrentAsteroid.AttackCore(mAgent);
                    // Attacking the core consumes the agent.
                    mAgent.Die();
                }
                else // otherwise go to the next node
                {
                    diff = mCurrentTargetNode.Position - mAgent.Position;
                    float dist = diff.Length;
                    // Within 10 units the agent moves on to the child node; an endpoint has no
                    // further step and is handled above on a later update.
                    if (dist < 10 && mCurrentTargetNode.Child != null)
                    {
                        mCurrentTargetNode = mCurrentTargetNode.Child;
                        mAgent.CurrentTargetStructure = null;
                    }

                    // A zero distance is skipped so the division below never divides by zero.
                    if (dist > 0)
                    {
                        diff /= dist;
                        // Only the direction feeds FacingAngle, so the length of 60 does not
                        // change the angle.
                        diff *= 60;
                        mAgent.FacingAngle = diff.Direction;
                    }
                }
            }

            if (flying)
            {
                mAgent.Flock(time, 0.3f);
                mBurrowing = false;
                float minAltitude = Globals.Agents.MinAltitude;

                // Keeps a flying agent at least MinAltitude above the asteroid's radius.
                mAgent.AvoidCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, minAltitude, time);

                mAgent.UpdateDestination(mCurrentTargetNode.Position);

            }
 
            if (mAgent.TargetAsteroid != null)
            {
                if (mAgent.TargetAsteroid == mAgent.CurrentAsteroid)
                {
                    mAgent.TargetAsteroid = null;
                }
                else if (mAgent.TargetAsteroid.CanAddAgent(mAgent.Owner))
                {
                    // While the target stays valid, this runs on every update, and each accepted
                    // request resets the timeout.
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
            if (mCalculatingPath)
            {
                mRouteTimeout++;
                // After 101 updates without a route the agent stops waiting, but the route check
                // below still runs in this same update.
                if (mRouteTimeout > 100)
                {
                    mCalculatingPath = false;
                }
                if (mGame.Network.Route != null)
                {
                    mAgent.Route = mGame.Network.PickUpRoute();
                    mCalculatingPath = false;
          
                    if (mAgent.CurrentAsteroid == null)
                        mAgent.CurrentAsteroid = mGame.GetNearestAsteroid(mAgent.Position);

                    // If the target was cleared, the agent keeps attacking with the route stored.
                    if (mAgent.TargetAsteroid != null)
                    {
                        return "travel";
                    }

                }
            }

          

            return this.Name;
        }

        public override bool Locked
        {
            get
            {
                // While burrowing, the state reports itself as locked.
                return mBurrowing;
            }
        }
    }
}
