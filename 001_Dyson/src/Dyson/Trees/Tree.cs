/*
 * Draws a faction-coloured beacon line out from a tree's position on an asteroid. Update fades the
 * beacon in over time, and Render combines that opacity with a fade based on the view scale. Base
 * returns null and the other virtual hooks are empty here.
 */
using System;
using Jalromex;
using Jalromex.Core;
using Jalromex.Maths;

namespace Dyson
{
    class Tree
    {
        private Asteroid mAsteroid;
        protected Vector3f mPosition;
        protected float mAngle;
        protected Random r;
        /// <summary>
        /// Beacon opacity starts at 0 and is raised by Update to a cap of 0.5.
        /// </summary>
        private float mBeaconAlpha;

        public virtual TreeElement Base
        {
            get
            {
                return null;
            }
        }

        public Asteroid Asteroid
        {
            get
            {
                return mAsteroid;
            }
            set
            {
                mAsteroid = value;
            }
        }

        public Vector3f Position
        {
            get
            {
                return mPosition;
            }
            set
            {
                mPosition = value;
            }
        }

        public float Angle
        {
            set
            {
                mAngle = value;
            }
        }

        public Tree(int seed, float angle, Vector3f pos, float totalTime, Asteroid a)
        {
            mAsteroid = a;
            // Seeded, so the same seed gives the same random sequence.
            r = new Random(seed);
            mPosition = pos;
            mAngle = angle;
        }

        public virtual void Update(float time)
        {
            // Rises by 0.1 per unit of time and reaches the 0.5 cap after 5 units; the clamp stops
            // a large time step from overshooting.
            if (mBeaconAlpha < 0.5f)
            {
                mBeaconAlpha += time * 0.1f;
                if (mBeaconAlpha > 0.5f)
                {
                    mBeaconAlpha = 0.5f;
                }
            }
        }

        public virtual void Render(float scale)
        {
            float lowScale = 0.03f;
            float highScale = 0.2f;
            // Nothing is drawn at scale 0.2 or above.
            if (scale < highScale)
            {
                float alpha = 0;
                if (scale > lowScale)
                {
                    // Linear fade between the two limits, for example scale 0.115 gives 1 -
                    // 0.085/0.17 = 0.5.
                    alpha = 1f - (scale - lowScale) / (highScale - lowScale);
                }
                else
                {
                    alpha = 1f;
                }
                ColorF startCol = ColonyGame.GetFactionColour(mAsteroid.Owner, 1);
                startCol.A = alpha * mBeaconAlpha;
                ColorF endCol = ColonyGame.GetFactionColour(mAsteroid.Owner, 2);
                endCol.A = 0;
                // Unit direction in the XY plane, with mAngle taken in radians as Math.Cos and
                // Math.Sin expect.
                Vector3f beaconDir = new Vector3f((float)Math.Cos(mAngle), (float)Math.Sin(mAngle), 0);
                // The line runs 1000 units out and fades to fully transparent at its far end.
                Game.DrawLine(mPosition, mPosition + beaconDir * 1000, startCol, endCol, 30);
            }
        }

        public virtual void SetGravity(Jalromex.Maths.Vector3f v)
        {

        }

        public virtual void PerturbBase()
        {

        }

        public virtual void Expand(float nextDuration)
        {

        }
    }
}
