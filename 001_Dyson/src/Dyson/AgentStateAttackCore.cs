/*
 * Drives an agent in the "attackcore" state through three phases against one asteroid. First it
 * requests a root path plan from the agent's position to the asteroid's centre. Next it waits each
 * update until the asteroid's Roots.Path is non-null and copies it. Finally it walks that copy
 * node by node until the list is used up, then attacks the core and kills the agent. Until a path
 * is held, each update seeks the current target node with flocking and altitude avoidance; once it
 * is held, the update only turns the agent toward the next node.
 */
using System;
using System.Collections.Generic;

using Jalromex.Maths;

namespace ProcGenGame
{
    class AgentStateAttackCore : AgentState
    {
        /// <summary>
        /// Node the agent heads for; it starts as the agent's own target on entry, then becomes
        /// each path node in turn.
        /// </summary>
        RootNode mCurrentTargetNode;

        /// <summary>
        /// Private copy of the asteroid's Roots.Path, so later changes to that list do not alter
        /// this agent's route.
        /// </summary>
        List<RootNode> mCurrentPath;
        int mCurrentPathNodeIndex;
        /// <summary>
        /// Non-null once a plan has been requested; together with mCurrentPath it selects which
        /// phase an update runs.
        /// </summary>
        RootPathSpec mPathSpec;


        bool mBurrowing;


        public AgentStateAttackCore(Agent a)
            : base(a, "attackcore")
        {
        }

        /// <summary>
        /// Clears all path state so that every entry into the state plans afresh rather than
        /// resuming an old route.
        /// </summary>
        public override void onEnter()
        {
            mBurrowing = false;

            mCurrentTargetNode = mAgent.CurrentTargetNode;
            mCurrentPath = null;
            mCurrentPathNodeIndex = 0;
            mPathSpec = null;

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
        }

        public override string Update(float time)
        {
            // Falls back to the nearest asteroid when the agent has none assigned.
            if (mAgent.CurrentAsteroid == null)
            {
                mAgent.CurrentAsteroid = mGame.GetNearestAsteroid(mAgent.Position);
            }
            
            if (mAgent.CurrentAsteroid.Owner == mAgent.Owner)
            {
                // Already theirs.  Defend!
                mAgent.CurrentTargetNode = null;
                mAgent.CurrentTargetStructure = null;
                return "wander";
            }

            // Only the burrowing branch clears this, so planning and waiting updates still seek
            // the target node.
            bool updatePosition = true;

            if (mPathSpec == null)
            {
                // make a path
                mPathSpec = mAgent.CurrentAsteroid.Roots.StartPathPlan(mAgent.Position, mAgent.CurrentAsteroid.Position);
            }
            else if (mCurrentPath == null)
            {
                // wait for path to be made
                if (mAgent.CurrentAsteroid.Roots.Path != null)
                {
                    mCurrentPath = new List<RootNode>(mAgent.CurrentAsteroid.Roots.Path);
                    mCurrentTargetNode = mCurrentPath[0];
                    mAgent.CurrentTargetStructure = null;
                    mCurrentPathNodeIndex = 0;
                }
            }
            else
            {
                // path is made, so we're burrowing
                mBurrowing = true;
                mAgent.SetSteeringMode(Steering.SteeringState.Cruise);

                updatePosition = false;

                if (mCurrentPathNodeIndex < mCurrentPath.Count)
                {
                    Vector3f toNode = mCurrentTargetNode.Position - mAgent.Position;

                    // Within 10 units a node counts as reached and the index advances; once it
                    // passes the last node, the next update takes the attack branch.
                    if(toNode.Length < 10.0f)
                    {
                        mCurrentPathNodeIndex++;

                        if (mCurrentPathNodeIndex < mCurrentPath.Count)
                        {
                            mCurrentTargetNode = mCurrentPath[mCurrentPathNodeIndex];
                            mAgent.CurrentTargetStructure = null;
                        }
                    }

                    // toNode still measures the node checked above even if the target just
                    // advanced, and a zero vector is skipped so Normalize never gets zero length.
                    if (toNode.Length > 0f)
                    {
                        toNode.Normalize();
                        toNode *= 60.0f;

                        mAgent.FacingAngle = toNode.Direction;
                    }
                }
                else
                {
                    // attack core
                    mAgent.CurrentAsteroid.AttackCore(mAgent);

                    mAgent.Die();
                }
            }

            if (updatePosition)
            {
                // Seek.
                mAgent.Flock(time, 0.3f);
                mBurrowing = false;

                float avoidAlt = Globals.Agents.MinAltitude;                
                mAgent.AvoidCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, avoidAlt, time);

                mAgent.UpdateDestination(mCurrentTargetNode.Position);
            }

            return Name;
        }

        /// <summary>
        /// True from the first burrowing update onward; any seek update sets it back to false.
        /// </summary>
        public override bool Locked
        {
            get
            {
                return mBurrowing;
            }
        }
    }
}
