/*
 * Drives an agent sent to attack a point on another faction's asteroid surface. onEnter copies the
 * target node and structure from the agent. Update then runs each frame and returns "wander" once
 * the current asteroid belongs to the agent's owner. Otherwise it steers toward the node while
 * keeping off the asteroid. Within AttackDist it either strikes the structure on a timer or hands
 * over to "attackcore" when no live structure is left. The returned string names the next state,
 * and returning Name keeps this one.
 */
using System;
using Jalromex.Maths;
using Jalromex.Core;

namespace ProcGenGame
{
    class AgentStateAttackSurface : AgentState
    {
        /// <summary>
        /// Seconds until the next strike may land; Update counts it down to zero, and each strike
        /// sets it back to AttackRepeatTime.
        /// </summary>
        float mAttackTimer = 0f;

        RootNode mSurfaceNode;
        Structure mTargetStructure;

        public AgentStateAttackSurface(Agent a)
            : base(a, "attacksurface")
        {
        }

        public override void onEnter()
        {
            mSurfaceNode = mAgent.CurrentTargetNode;
            mTargetStructure = mAgent.CurrentTargetStructure;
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
            mAttackTimer = 0f;
            base.Reset();
        }

        public override string Update(float time)
        {
            if (mAgent.CurrentAsteroid == null)
            {
                mAgent.CurrentAsteroid = mGame.GetNearestAsteroid(mAgent.Position);
            }


            mAttackTimer -= time;

            // The clamp is needed because the strike test below checks for exactly zero; without
            // it the timer would fall past zero and rarely equal 0f.
            if (mAttackTimer < 0f)
                mAttackTimer = 0f;

            // our asteroid, no more enemies!
            if (mAgent.CurrentAsteroid.Owner == mAgent.Owner)
            {
                mAgent.CurrentTargetNode = null;
                mAgent.CurrentTargetStructure = null;
                return ("wander");
            }

            // A destroyed structure is dropped rather than attacked; with it gone, reaching
            // AttackDist switches to "attackcore".
            if (mTargetStructure != null && mTargetStructure.Active == false)
            {
                mTargetStructure = null;
            }

            // don't head straight for surface
            mAgent.UpdateDestination(mSurfaceNode.Position);

            Vector3f seen = new Vector3f(mSurfaceNode.Position.X - mAgent.Position.X, mSurfaceNode.Position.Y - mAgent.Position.Y, 0);
            float dist = seen.Length;

            // The minimum altitude shrinks as the agent nears the node, so at distance 40 it is at
            // most 10. The steering weight also scales with distance: 100 units gives time * 0.5,
            // and it is capped at time * 3 from 600 units out.
            float currentMinAltitude = Math.Min(dist / 4, Globals.Agents.MinAltitude);
            mAgent.AvoidCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, currentMinAltitude, time * Math.Min(3f, dist / 200f));

            mAgent.Flock(time, 0.1f);

            if (dist < Globals.Agents.AttackDist)
            {
                // attack it personally
                if (mTargetStructure != null)
                {
                    if (mAttackTimer == 0f)
                    {
                        mAttackTimer = Globals.Agents.AttackRepeatTime;

                        // Damage applies whether or not the agent can be seen; visibility and
                        // being on screen only gate the line and the sound.
                        mTargetStructure.AttackedBy(mAgent);
                        if (mAgent.IsVisible()
                            && mAgent.OnScreen)
                        {
                            mAgent.DrawAttackLineTo(mTargetStructure);
                            mAgent.PlayAttackSound();
                        }
                    }

                }
                else
                {
                    // attack core
                    return ("attackcore");
                }
            }

            return Name;
        }
    }
}
