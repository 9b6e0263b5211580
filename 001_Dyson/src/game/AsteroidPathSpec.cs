/*
 * Gives the generic path search its rules on the asteroid graph, and runs the per-frame logic of
 * the agent state named "kill". AsteroidPathSpec tells the search which asteroids follow a node,
 * what each step costs and how far a node still is from the end asteroid. AgentState ties every
 * state to its agent and to the shared ColonyGame. AgentStateKill.Update runs once per frame and
 * returns the name of the state to run next. It may ask the game's Network for a route, then poll
 * on later frames until it takes the route and hands over to "travel".
 */
using System;
using System.Collections.Generic;
using Jalromex.AI;
using Jalromex.Maths;
using Tao.OpenGl;

namespace Dyson
{
    /// <summary>
    /// Used when finding the path between asteroids.  For agents finding paths from one node to another
    /// </summary>
    class AsteroidPathSpec : PathSpec<Asteroid>
    {
        public AsteroidPathSpec(Asteroid start, Asteroid end):
            base(start, end)
        {}

        /// <summary>
        /// Returns false for every node, so this spec never stops the search early on its own.
        /// </summary>
        public override bool AstarEndCondition(Asteroid currentNode)
        {
            return false;
        }

        /// <summary>
        /// The step cost is the DistanceTo between the two asteroids, so a path's total cost is the
        /// sum of its hop lengths.
        /// </summary>
        public override float AstarGetCostFromParent(Asteroid fromNode, Asteroid toNode)
        {
            return (fromNode.DistanceTo(toNode));
        }

        public override List<Asteroid> AstarGetNodeNeighbours(Asteroid node)
        {
            return node.Neighbours;
        }

        /// <summary>
        /// Uses the same DistanceTo measure as the step cost, so the estimate is in the same units
        /// as the costs it is added to.
        /// </summary>
        public override float AstarHeuristic(Asteroid currentNode)
        {
            return (currentNode.DistanceTo(EndNode));
        }

        public override void RenderClosedNode(Asteroid node, Asteroid parent)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void RenderOpenNode(Asteroid node)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }




    /// <summary>
    /// Base for agent states: keeps the agent it drives and the ColonyGame that is current when the
    /// state is built.
    /// </summary>
    class AgentState : FiniteState
    {
        protected ColonyGame mGame;
        protected Agent mAgent;

        /// <summary>
        /// the logic that controls the agent
        /// </summary>
        /// <param name="a"></param>
        public AgentState(Agent a, string name)
            : base(name)
        {
            mGame = Game.Instance.ColonyGame;
            mAgent = a;
        }

        public override string  Update(float TimeInterval)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// returns whether the agent is allowed to change state
        /// </summary>
        public virtual bool Locked
        {
            get { return false; }
        }
    }


    /// <summary>
    /// Chases the agent's TargetAgent and attacks it on a timer while the two stay near the agent's
    /// current asteroid.
    /// </summary>
    class AgentStateKill:AgentState
    {   
        /// <summary>
        /// Counts down by frame time. Zero or below means an attack may land, and values below -3
        /// mean no attack has landed for a while.
        /// </summary>
        float mAttackTimer;
        Agent mTarget;
        /// <summary>
        /// Set once a route request is accepted, and cleared when the route is taken or after 100
        /// polls.
        /// </summary>
        bool mCalculatingPath;
        int mRouteTimeout;

        public AgentStateKill(Agent a):
            base(a, "kill")
        {
        }

        /// <summary>
        /// Locks onto the agent's current TargetAgent at entry, so later changes to that field do
        /// not move the chase.
        /// </summary>
        public override void onEnter()
        {
            mTarget = mAgent.TargetAgent;
            mAgent.SetSpeed(Agent.Speed.Max);
            mAgent.SetSteeringMode(Steering.SteeringState.Charge);
            base.onEnter();
        }

        public override void onExit()
        {
            base.onExit();
        }

        public override void Reset()
        {
            mAttackTimer = 0;
            base.Reset();
        }

        /// <summary>
        /// updates the state
        /// </summary>
        /// <param name="time"></param>
        /// <returns>returns the next state global.name to</returns>
        public override string Update(float time)
        {
            mAttackTimer -= time;

            float minAltitude = Globals.Agents.MinAltitude;
            // Leash radius, for example MaxAltitude 100 and asteroid radius 200 give 100*1.5+200 =
            // 350.
            float maxAltitude = Globals.Agents.MaxAltitude * 1.5f + mAgent.CurrentAsteroid.Radius;

            // Squared so it can be compared with DistanceSquaredTo without a square root, for
            // example 350 becomes 122500.
            maxAltitude *= maxAltitude;
            if (!mTarget.Active || mTarget.DistanceSquaredTo(mAgent.CurrentAsteroid) > maxAltitude)
            {
                mAgent.TargetAgent = null;
                return "wander";
            }

            // Keeps the agent at least minAltitude off the asteroid surface. The time*3 makes this
            // push three times stronger than the plain frame time.
            mAgent.AvoidCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, minAltitude, time * 3);

            mAgent.UpdateDestination(mTarget.Position);

            mAgent.Flock(time, 0.1f);

            Vector3f diff = new Vector3f(mTarget.Position.X - mAgent.Position.X, mTarget.Position.Y - mAgent.Position.Y, 0);
            float dist = diff.Length;

            // Slows down when close (under 100 units) and more than 3 time units have passed since
            // an attack could have landed, and charges at full speed otherwise.
            if (mAttackTimer < -3 && dist < 100)
            {
                mAgent.SetSpeed(Agent.Speed.Min);

            }
            else
            {
                mAgent.SetSpeed(Agent.Speed.Max);
            }

            // Attacks only when within AttackDist and the timer has run out, then rearms the
            // timer. The line and sound are shown only when the agent is both visible and on
            // screen.
            if ((dist < Globals.Agents.AttackDist) && mAttackTimer <= 0)
            {
                mAttackTimer = Globals.Agents.AttackRepeatTime;
                mTarget.AttackedBy(mAgent);

                if (mAgent.IsVisible() && mAgent.OnScreen)
                {
                    mAgent.DrawAttackLineTo(mTarget);

                    mAgent.PlayAttackSound();
                }
            }

            // TargetAsteroid is cleared when it is the asteroid already occupied or cannot take
            // this owner's agent. Otherwise a path request is made, and if the Network accepts it,
            // polling starts.
            if (mAgent.TargetAsteroid != null)
            {
                if (mAgent.TargetAsteroid == mAgent.CurrentAsteroid)
                {
                    mAgent.TargetAsteroid = null;
                }
                else if (mAgent.TargetAsteroid.CanAddAgent(mAgent.Owner))
                {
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
                // The timeout counts Update calls, not time. After 100 calls polling stops, but a
                // route that is ready on this same call is still taken.
                mRouteTimeout++;
                if (mRouteTimeout > 100)
                {
                    mCalculatingPath = false;
                }
                if (mGame.Network.Route != null)
                {
                    // Takes the finished route from the Network into the agent, which also ends
                    // the wait for it.
                    mAgent.Route = mGame.Network.PickUpRoute();
                    mCalculatingPath = false;

                    if (mAgent.CurrentAsteroid == null)
                        mAgent.CurrentAsteroid = mGame.GetNearestAsteroid(mAgent.Position);

                    if (mAgent.TargetAsteroid != null)
                    {
                        return "travel";
                    }

                }
            }

            // Returning its own name keeps the agent in "kill" for the next frame.
            return this.Name;
        }
    }


}
