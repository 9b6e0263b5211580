/*
 * Moves an agent to a target structure and then into its asteroid, where it gives a grass piece to
 * that structure and ends as "dead". Update returns the next state's name each frame. The agent
 * flocks toward the target until it is within a random squared distance picked in onEnter. From
 * then on it heads straight for the asteroid centre.
 */
using Jalromex.Core;
using Jalromex.Maths;

namespace Dyson
{
    class AgentStatePlant : AgentState
    {
        Vector3f mTarget;
        /// <summary>
        /// Squared-distance threshold; onEnter replaces this default with a random value each time
        /// the state is entered.
        /// </summary>
        float mSquaredDistToTree = 5000;
        public AgentStatePlant(Agent a) : base(a, "plant")
        {
        }

        public override void onEnter()
        {
            base.onEnter();
            // The target position is read once on entry, so a structure that later moves is not
            // followed.
            mTarget = mAgent.CurrentTargetStructure.Position;

            // Range is 2500 to 82500 squared, so the switch distance is between 50 and about 287
            // units.
            mSquaredDistToTree = (float)(50 * 50 + Game.GameRandom.NextDouble() * 80000);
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
            bool forceslowdown = true;
            Vector3f diff = mTarget - mAgent.Position;
            float length = diff.LengthSquared;
            // Squared lengths are compared directly, which avoids a square root.
            if (length < mSquaredDistToTree)
            {
                forceslowdown = false;
                Asteroid a = mAgent.CurrentAsteroid;
                diff = a.Position - mAgent.Position;
                mAgent.UpdateDestination(a.Position);
                // The agent is done once it is inside the asteroid's circle, squared distance
                // under Radius squared.
                if (diff.LengthSquared < a.Radius*a.Radius)
                {
                    if (mAgent.CurrentTargetStructure != null)
                    {
                        Grass rn = Game.Instance.ColonyGame.Grass.Get(mAgent.Attribs);
                        // Get may give null; the agent still returns "dead" and no grass is
                        // placed.
                        if (rn != null)
                        {
                            rn.Reset(mAgent.CurrentTargetStructure, mAgent.CurrentAsteroid, mAgent);
                        }
                    }
                    return "dead";
                }
            }
            // While still far from the target, flock at weight 0.3 and keep 250 above MinAltitude
            // off the asteroid surface.
            if (forceslowdown)
            {
                mAgent.UpdateDestination(mTarget);
                mAgent.Flock(time, 0.3f);
                float minHeight = Globals.Agents.MinAltitude+250.0f;
                mAgent.AvoidCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, minHeight, time);
            }
            // Returning its own name keeps the agent in this state.
            return Name;
        }

        public override bool Locked { get { return true; } }
    }
}
