/*
 * Chases and strikes one enemy agent, chosen on entry, using charge steering. Each Update returns
 * to "wander" and clears the agent's target once the target is inactive. It does the same once the
 * target leaves a circle of radius MaxAltitude * 1.5 plus the asteroid's radius around the current
 * asteroid, which is the range wander uses to pick a victim.
 */
using Jalromex.Maths;
using Jalromex.Core;

namespace ProcGenGame
{
    class AgentStateKill : AgentState
    {
        float mAttackTimer = 0f;
        Agent mTarget;

        public AgentStateKill(Agent a)
            : base(a, "kill")
        {
        }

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
            mAttackTimer = 0f;
            base.Reset();
        }

        public override string Update(float time)
        {
            // Unlike the surface attack, this timer is not clamped and keeps falling; below -3 it
            // means more than three seconds have passed since an attack became possible.
            mAttackTimer -= time;

            float minAltitude = Globals.Agents.MinAltitude;
            // The test below compares squared distances, so the radius is squared: MaxAltitude 100
            // and radius 200 give 350, tested as 122500.
            float circleRadiusSquared = Globals.Agents.MaxAltitude * 1.5f + mAgent.CurrentAsteroid.Radius;
            circleRadiusSquared *= circleRadiusSquared;

            // this target's dead!
            if (mTarget.Active == false || mTarget.DistanceSquaredTo(mAgent.CurrentAsteroid) > circleRadiusSquared)
            {
                mAgent.TargetAgent = null;
                return "wander";
            }

            mAgent.AvoidCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, minAltitude, time * 3f);

            mAgent.UpdateDestination(mTarget.Position);

            mAgent.Flock(time, 0.1f);
            Vector3f seen = new Vector3f(mTarget.Position.X - mAgent.Position.X, mTarget.Position.Y - mAgent.Position.Y, 0);
            float dist = seen.Length;

            // Close to the target after that idle time, speed drops to Min; in every other frame
            // it is set back to Max.
            if (mAttackTimer < -3f
                && dist < 100f)
            {
                mAgent.SetSpeed(Agent.Speed.Min);
            }
            else
            {
                mAgent.SetSpeed(Agent.Speed.Max);
            }

            if (dist < Globals.Agents.AttackDist
                && mAttackTimer <= 0f)
            {
                mAttackTimer = Globals.Agents.AttackRepeatTime;

                mTarget.AttackedBy(mAgent);
                if (mAgent.IsVisible()
                    && mAgent.OnScreen)
                {
                    mAgent.DrawAttackLineTo(mTarget);
                    mAgent.PlayAttackSound();
                }
            }

            return Name;
        }
    }
}
