/*
 * A stalk in a tree of line segments that grows toward a target length and aims at its parent's
 * angle plus its own fixed offset. Each tick, Update sets the angle, grows the length, works out
 * the tip, then passes its angle and tip to every child in turn. It returns true only once this
 * stalk and all of its descendants are full length. Render draws from the base saved by the last
 * Update, so Update must run first.
 */
using System;
using System.Collections.Generic;


using Jalromex.Core;

using Jalromex.Maths;

namespace Dyson
{
    class TreeStalk
    {
        private float mStiffness = 1.0f;
        private float mJointFriction = 0.7f;
        private Vector3f mExternalForce = new Vector3f();
        private Vector3f mBasePosition = new Vector3f();
        float mLastDrawAngle;
        float mCurrentAngle;
        float mDesiredAngle;

        float mCurrentLength;
        float mTargetLength;
        float mGrowthRate;

        float mAngularVelocity = 0.0f;

        List<TreeStalk> mChildren = new List<TreeStalk>();

        public TreeStalk(float angle, float length, float growthrate)
        {
            // The constructor's angle is kept as an offset from the parent's angle, and is also
            // the starting angle.
            mLastDrawAngle = mDesiredAngle = mCurrentAngle = angle;
            mTargetLength = length;
            mGrowthRate = growthrate;        
        }

        public bool Update(float time, float baseAngle, Vector3f basePosition)
        {
            mBasePosition = basePosition;
            bool done = true;
            AngleUpdate(time, baseAngle, basePosition);
            GrowUpdate(time);

            if (mCurrentLength < mTargetLength)
                done = false;

            // Work out the position of the end of this stalk, to feed down to the children.
            Vector3f pos = mBasePosition;
            // Angle 0 points along +Y. For example, angle π/2 with length 2 puts the tip at the
            // base plus (2, 0).
            pos.X += (float)Math.Sin(mCurrentAngle) * mCurrentLength;
            pos.Y += (float)Math.Cos(mCurrentAngle) * mCurrentLength;

            if (!UpdateChildren(time, mCurrentAngle, pos))
                done = false;

            return done;
        }

        private void GrowUpdate(float time)
        {
            // With length 9.5, rate 2 and time 0.5, the sum is 10.5. If the target is 10, that is
            // clamped to exactly 10.
            mCurrentLength += mGrowthRate * time;

            if(mCurrentLength > mTargetLength)
                mCurrentLength = mTargetLength;
        }

        protected bool UpdateChildren(float time, float baseAngle, Vector3f basePosition)
        {
            bool done = true;
            foreach (TreeStalk t in mChildren)
            {
                // There is no early exit, so every child still updates after one reports it is not
                // done.
                if (t.Update(time, baseAngle, basePosition) == false)
                    done = false;
            }

            return done;
        }

        protected void AngleUpdate(float time, float baseAngle, Vector3f basePosition)
        {
            Vector3f pos = new Vector3f();
            pos.X += (float)Math.Sin(mCurrentAngle) * mCurrentLength;
            pos.Y += (float)Math.Cos(mCurrentAngle) * mCurrentLength;

            // Compute new angle
            float newAngle = baseAngle + mDesiredAngle;

            float d = Utils.AngularDifference(mCurrentAngle, newAngle);

            // The angle is absolute, and offsets add up along the chain. A root at 0.1 with a
            // child offset of 0.2 gives the child an angle of 0.3.
            mCurrentAngle = newAngle;
        }

        public virtual void Render(float angle)
        {
            angle = mCurrentAngle;
            Vector3f pos = mBasePosition;
            pos.X += (float)Math.Sin(angle) * mCurrentLength;
            pos.Y += (float)Math.Cos(angle) * mCurrentLength;

            Game.DrawTexturedLine(Game.TextureIndex.Spot, mBasePosition, pos, 1.0f, new ColorF(0.0f, 0.0f, 0.0f, 1.0f));

            foreach (TreeStalk t in mChildren)
            {
                t.Render(angle);
            }
        }

        public virtual void Expand()
        {

        }
    }
}
