/*
 * Builds a tree made of one base stalk, and the overrides forward updating, drawing, forces and
 * growth to that stalk. The constructor sets the stalk's age limit, level time and angle, and
 * gives it one leaf if leaves are requested.
 */
using Jalromex.Maths;

namespace Dyson
{
    class TreeSeeder : Tree
    {
        TreeBaseStalk mBaseStalk;

        /// <summary>
        /// Base and BaseStalk return the same stalk, typed differently for different callers.
        /// </summary>
        public override TreeElement Base
        {
            get { return mBaseStalk; }
        }

        public TreeBranch BaseStalk
        {
            get { return mBaseStalk; }
        }

        public bool MakeLeaves = true;

        public TreeSeeder(int seed, float angle, Vector3f pos, float totalTime, bool leaves, Asteroid a)
            : base(seed, angle, pos, totalTime, a)
        {
            int maxAge = 5;
            // The level time is three seconds shorter than Globals.Structures.LevelTime1.
            float levelTime = Globals.Structures.LevelTime1 - 3.0f;

            mBaseStalk = new TreeBaseStalk(this, r, 0.0f, 35.0f, 2.0f, levelTime, pos, leaves);
            mBaseStalk.MaxAge = maxAge;
            mBaseStalk.CurrentAngle = mAngle;
            MakeLeaves = leaves;

            if (MakeLeaves)
            {
                mBaseStalk.AddLeaf(0.0f, 3.0f);
            }
        }

        public override void Update(float time)
        {
            // The tree updates first, so the stalk follows the tree's current angle and position.
            base.Update(time);
            mBaseStalk.Update(time, mAngle, mPosition);
        }

        public override void Render(float scale)
        {
            // The stalk is drawn before base.Render runs.
            mBaseStalk.Render(scale);
            base.Render(scale);
        }

        public override void SetGravity(Jalromex.Maths.Vector3f v)
        {
            mBaseStalk.AddForce(v, true);
        }

        public override void PerturbBase()
        {
            const float strength = 3.0f;

            // A random nudge with each component in [-1.5, 1.5). It is applied with the second
            // AddForce argument set to false, unlike SetGravity, which passes true.
            float x = ((float)Game.GameRandom.NextDouble() - 0.5f) * strength;
            float y = ((float)Game.GameRandom.NextDouble() - 0.5f) * strength;

            mBaseStalk.AddForce(new Vector3f(x, y, 0.0f), false);
        }

        public override void Expand(float nextDuration)
        {
            mBaseStalk.Expand(nextDuration);
        }
    }
}
