/*
 * Moves a point around its parent asteroid and, while the asteroid is on screen, walks the trees
 * of the asteroid's structures. The constructor randomises an orbit radius, an altitude band and
 * two step frequencies. Each Update advances an angle and an altitude phase and computes the new
 * position. After the first frame it also walks every structure's tree base through the inherited
 * TreeWalker.
 */
using System;

using Jalromex.Maths;

namespace Dyson
{
    class Wind : TreeWalker
    {
        Asteroid mParent;

        float mMinAltitude, mMaxAltitude;
        float mFrequency, mFrequency2;
        float mAltitudeCounter, mRadius;
        float mAngle = 0.0f;
        bool mFirstFrame = true;

        Vector3f mPreviousPosition = new Vector3f();

        public Wind(Asteroid parent)
            : base(null)
        {
            mParent = parent;
            // mRadius is 10 to 40 percent of the parent's radius. The altitude band starts up to
            // 80 units above the surface and spans up to 230 more.
            mRadius = 0.1f * mParent.Radius + (float)Game.GameRandom.NextDouble() * 0.3f * mParent.Radius;

            mMinAltitude = mParent.Radius + (float)Game.GameRandom.NextDouble() * 80.0f;
            mMaxAltitude = mMinAltitude + (float)Game.GameRandom.NextDouble() * 230.0f;

            // Both frequencies lie in [0.1, 0.9).
            mFrequency = 0.1f + (float)Game.GameRandom.NextDouble() * 0.8f;
            mFrequency2 = 0.1f + (float)Game.GameRandom.NextDouble() * 0.8f;
        }

        public void Update(float time)
        {
            if (mParent.OnScreen == false)
            {
                return;
            }

            {
                // The step is the sine of a fixed frequency, so the angle advances by the same
                // amount on every call; for example, frequency 0.5 adds about 0.479 radians. The
                // result is then wrapped back into 0 to 2π.
                mAngle += (float)System.Math.Sin(mFrequency2);
                if (mAngle > MathConstants.TwoPI) { mAngle -= MathConstants.TwoPI; }
                if (mAngle < 0.0f) { mAngle += MathConstants.TwoPI; }
            }

            mAltitudeCounter += (float)System.Math.Sin(mFrequency);
            if (mAltitudeCounter > MathConstants.TwoPI) { mAltitudeCounter -= MathConstants.TwoPI; }
            if (mAltitudeCounter < 0.0f) { mAltitudeCounter += MathConstants.TwoPI; }

            // Because sine goes negative for phases past π, the altitude ranges from mMinAltitude
            // minus the band width up to mMaxAltitude.
            float altitude = mMinAltitude + (mMaxAltitude - mMinAltitude) * (float)System.Math.Sin(mAltitudeCounter);

            Vector3f newPosition = mParent.Position + new Vector3f(mAngle) * altitude;

            // The first frame only records a position, so walks begin once mPreviousPosition holds
            // a real value.
            if (!mFirstFrame)
            {
                foreach (Structure s in mParent.Structures)
                {
                    // mBaseElement is the walker's starting point and is reset for each structure
                    // before Walk; trees without a base are skipped.
                    mBaseElement = s.Tree.Base;
                    if (mBaseElement != null)
                    {
                        Walk();
                    }
                }
            }

            mPreviousPosition = newPosition;
            mFirstFrame = false;
        }

        public override void ProcessElement(TreeElement element)
        {
            base.ProcessElement(element);
        }

        public void Render(float scale)
        {
            if (!mParent.OnScreen)
            {
                return;
            }
        }
    }
}
