/*
 * A state that steers an agent to a surface node on its current asteroid and attacks the structure
 * standing there. onEnter caches the node and structure the agent was given. Each Update call then
 * does one step of approach, attack and path checks. It returns the name of the state to switch
 * to: "attackcore", "wander" or "travel". It returns its own Name to stay in this state.
 */
using System;
using Jalromex.Maths;
using Jalromex.Core;

namespace Dyson
{
    class AgentStateAttackSurface : AgentState
    {
        public AgentStateAttackSurface(Agent a): base(a,"attacksurface") {}

        public override void onEnter()
        {
            // The node and structure are copied here, so the rest of the state works from these
            // copies even if the agent's own targets are later changed.
            mSurfaceNode = mAgent.CurrentTargetNode;
            mTargetStructure = mAgent.CurrentTargetStructure;
            mAgent.SetSpeed(Agent.Speed.Mid );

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

        public override string Update(float time)
        {
            // if no current asteroid is set
            if (mAgent.CurrentAsteroid == null)
            {
                // Update reads CurrentAsteroid's owner, position and radius further down, so a
                // missing asteroid is filled with the nearest one first.
                mAgent.CurrentAsteroid = mGame.GetNearestAsteroid(mAgent.Position);
            }

            // The attack cooldown counts down and is clamped at exactly zero, so the equality test
            // further down can detect that it is ready.
            mAttackTimer -= time;
            if (mAttackTimer < 0f)
            {
                mAttackTimer = 0f;
            }
            // The entrance check runs only once every 0.2 seconds rather than every frame.
            mCheckForEntranceTimer -= time;
            if (mCheckForEntranceTimer < 0f)
            {
                mCheckForEntranceTimer = 0.2f;
                if (mAgent.CheckForEntrance())
                {
                    return "attackcore";
                }
            }
            // An asteroid already owned by the agent's side is no target. The agent clears its
            // targets and goes back to wandering.
            if (mAgent.CurrentAsteroid.Owner == mAgent.Owner) 
            {
                mAgent.CurrentTargetNode = null;
                mAgent.CurrentTargetStructure = null;
                return "wander";
            }

            // A structure that has been deactivated is dropped. From then on, reaching the node
            // leads to the node checks below instead of further attacks.
            if (mTargetStructure != null && !mTargetStructure.Active)
            {
                mTargetStructure = null;
            }

            float minAltitude = Globals.Agents.MinAltitude;

            mAgent.UpdateDestination(mSurfaceNode.Position);
            // Distance to the node is measured in the XY plane only, since Z is set to zero.
            Vector3f seen = new Vector3f(mSurfaceNode.Position.X - mAgent.Position.X, mSurfaceNode.Position.Y - mAgent.Position.Y, 0f);
            float length = seen.Length;
            // The minimum altitude shrinks as the agent gets close. At 100 units away with a
            // MinAltitude of 40, it is min(25, 40) = 25, which lets the agent descend onto the
            // node.
            float currentMinAltitude = Math.Min(length / 4f, minAltitude);
            // The avoidance step is scaled by min(3, length/200). At 600 units or more away it is
            // 3 × time, and at 100 units it is 0.5 × time.
            mAgent.AvoidCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, currentMinAltitude, time * Math.Min(3f, length / 200f));
            mAgent.Flock(time, 0.1f);
            if (length < Globals.Agents.AttackDist)
            {
                if (mTargetStructure != null)
                {
                    // Attacks happen only when the cooldown is exactly zero, and each one restarts
                    // it at AttackRepeatTime.
                    if (mAttackTimer == 0)
                    {
                        mAttackTimer = Globals.Agents.AttackRepeatTime;
                        mTargetStructure.AttackedBy(mAgent);
                        if (mAgent.IsVisible() && mAgent.OnScreen)
                        {
                            mAgent.DrawAttackLineTo(mTargetStructure);
                            mAgent.PlayAttackSound();
                        }

                    }
                }
                else if (mAgent.CurrentTargetNode != null)
                {
                    // With no structure left, the agent goes for the core only if its target node
                    // belongs to the asteroid it is on. Otherwise it gives up and wanders.
                    if (this.mAgent.CurrentAsteroid.ContainsSurfaceNode(this.mAgent.CurrentTargetNode))
                    {
                        
                        return "attackcore";
                    }

                    mAgent.CurrentTargetNode = null;
                    mAgent.CurrentTargetStructure = null;
                    return "wander";
                }
            }
            // A requested destination asteroid is cleared if it is the current one or if it cannot
            // take this owner's agent. Otherwise a path is requested from the game's network.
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
                // mRouteTimeout counts Update calls, not seconds. Waiting stops after 101 calls
                // without a route.
                mRouteTimeout++;
                if (mRouteTimeout > 100) mCalculatingPath = false;
                if (mGame.Network.Route != null)
                {
                    // The finished route is taken from the shared network object. The agent
                    // switches to "travel" only if it still has a destination asteroid.
                    mAgent.Route = mGame.Network.PickUpRoute();
                    mCalculatingPath = false;
                    if (mAgent.CurrentAsteroid == null)
                    {
                        mAgent.CurrentAsteroid = mGame.GetNearestAsteroid(mAgent.Position);
                    }

                    if (mAgent.TargetAsteroid != null)
                    {
                        return "travel";

                    }
                }
            }
            return Name;
        }

        private RootNode mSurfaceNode;
        private Structure mTargetStructure;
        private bool mCalculatingPath;
        private int mRouteTimeout;
        /// <summary>
        /// Both timers start at a random value between 0 and 1. This offsets the entrance checks
        /// and first attacks of different agents.
        /// </summary>
        private float mCheckForEntranceTimer = (float)Game.GameRandom.NextDouble();
        private float mAttackTimer = (float)Game.GameRandom.NextDouble();

    }
}
