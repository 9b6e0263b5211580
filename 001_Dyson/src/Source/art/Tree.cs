using System;
using Jalromex.Maths;
using Jalromex.Core;

namespace ProcGenGame
{
    /// <summary>
    /// An entirely conceptual 'tree' that has structure that's
    /// dependant on its attributes. Subclasses to this are the different
    /// kinds of structures on asteroids
    /// </summary>
    class Tree
    {
        
        /// <summary>
        /// The asteroid this tree is on
        /// </summary>
        Asteroid mAsteroid;

        /// <summary>
        /// position in the game world the trunk starts at
        /// </summary>
        protected Vector3f mPosition;

        /// <summary>
        /// angle this tree is facing relative to its asteroid's centre
        /// </summary>
        protected float mAngle;

        /// <summary>
        /// random number generator for computing tree structure and leaf placement
        /// </summary>
        protected Random r;


        /// <summary>
        /// Rises from 0 at 0.1 per second and stops at 0.5, which takes 5 seconds.
        /// </summary>
        float mBeaconAlpha;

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

        /// <summary>
        /// gets and sets the 'trunk' position
        /// </summary>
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

        /// <summary>
        /// sets the angle this tree is facing
        /// </summary>
        public float Angle
        { set 
            {
                mAngle = value;
            }
        }


        /// <summary>
        /// Creates a new tree
        /// </summary>
        /// <param name="pos">Position on the sphere</param>
        /// <param name="seed">random number generator seed</param>
        public Tree(int seed, float angle, Vector3f pos, float totalTime, Asteroid a)
        {
            mAsteroid = a;          
            // Structure and leaf placement draw from this generator, so the same seed reproduces
            // the same tree.
            r = new Random(seed);
            mPosition = pos;
            mAngle = angle;
            
        }

        /// <summary>
        /// Update the dynamics etc
        /// </summary>
        /// <param name="time"></param>
        public virtual void Update(float time)
        {
            if(mBeaconAlpha < 0.5f)
            {
                mBeaconAlpha += time * 0.1f;
                if(mBeaconAlpha > 0.5f)
                {
                    mBeaconAlpha = 0.5f;
                }                
            }
        }

        /// <summary>
        /// Draw this tree within a transposed environment such that (0,0,0) is paralell to this sphere's orientation
        /// </summary>
        public virtual void Render(float scale)
        {
            // The beacon is drawn only while scale is below 0.2. It is fully opaque at or below
            // 0.03 and fades linearly above that, so scale 0.115 gives 0.5. The result is
            // multiplied by mBeaconAlpha, so the beam never exceeds 0.5 alpha.
            const float minScale = 0.03f;
            const float maxScale = 0.2f;

            if (scale < maxScale)
            {
                float alpha = 0f;
                if (scale > minScale)
                {
                    alpha = 1.0f - ((scale - minScale) / (maxScale - minScale));
                }
                else
                {
                    alpha = 1.0f;
                }

                ColorF beaconColor = ColonyGame.GetFactionColour(mAsteroid.Owner, 1);
                beaconColor.A = alpha * mBeaconAlpha;

                ColorF beaconColor2 = ColonyGame.GetFactionColour(mAsteroid.Owner, 2);
                // The far end is fully transparent, so the 1000-unit beam fades out along the
                // tree's facing.
                beaconColor2.A = 0f;

                Vector3f bv = new Vector3f((float)Math.Cos(mAngle), (float)Math.Sin(mAngle), 0f);
                Game.DrawLine(mPosition, (mPosition + (bv * 1000.0f)), beaconColor, beaconColor2, 30f);
            }
        }

        public virtual void SetGravity(Vector3f v)
        {

        }

        public virtual void PerturbBase()
        {

        }
    }

    class TreeSeeder : Tree
    {
        TreeBaseStalk mBaseStalk;
        /// <summary>
        /// Base and BaseStalk return the same stalk, typed as TreeElement and TreeBranch.
        /// </summary>
        public TreeElement Base
        {
            get
            {
                return mBaseStalk;
            }
        }

        public TreeBranch BaseStalk
        {
            get
            {
                return mBaseStalk;
            }
        }

        public bool MakeLeaves = true;

        public TreeSeeder(int seed, float angle, Vector3f pos, float totalTime, bool leaves, Asteroid a) :
            base(seed, angle, pos, totalTime, a)
        {
            int maxAge = 5;
            // With maxAge 5, coef is (totalTime - 5) / 4, so totalTime 13 gives 2.
            float coef = (totalTime - 5f) / ((float)maxAge - 1);
            
            mBaseStalk = new TreeBaseStalk(this, r, 0.0f, 35f,  2f, coef, pos, leaves);
            mBaseStalk.MaxAge = maxAge;
            mBaseStalk.CurrentAngle = mAngle;

            MakeLeaves = leaves;

            if (MakeLeaves)
            {
                mBaseStalk.AddLeaf(0, 3);
            }
        }

        public override void Update(float time)
        {
            base.Update(time);

            mBaseStalk.Update(time, mAngle, mPosition);            
        }

        /// <summary>
        /// The stalk is drawn first so the beacon lies over it.
        /// </summary>
        public override void Render(float scale)
        {
            mBaseStalk.Render(scale);
            base.Render(scale);
        }

        public override void SetGravity(Vector3f v)
        {
            mBaseStalk.AddForce(v, true);
        }

        public override void PerturbBase()
        {
            float amnt = 3f;
            // A random push of up to 1.5 either way on x and y. It is taken from GameRandom, which
            // leaves the seeded r untouched.
            float x = ((float)Game.GameRandom.NextDouble() - 0.5f) * amnt;
            float y = ((float)Game.GameRandom.NextDouble() - 0.5f) * amnt;
            mBaseStalk.AddForce(new Vector3f(x, y, 0.0f), false);
        }
    }
}
