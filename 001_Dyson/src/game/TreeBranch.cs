/*
 * Grows a branching tree: each branch, on finishing a growth stage, may fork into two child
 * branches, then grows longer, thicker and stiffer. A leaf sits at a branch's end and is handed on
 * to a new child branch when the branch forks. Rendering fades branches in with zoom scale, and
 * VarDirWindowArgs carries a result and an option flag for a UI event.
 */
using System;
using Jalromex;
using Jalromex.Maths;
using Jalromex.Core;
using Jalromex.UI;

namespace Dyson
{
    class TreeBranch:TreeElement
    {
        #region fields
        TreeLeaf mLeaf;


        public TreeLeaf Leaf
        {
            get { return mLeaf; }
            set { mLeaf = value; }
        }
        public bool MakeLeaves = true;
        #endregion

        #region methods

        public TreeBranch(Tree tree, Random r, float angleOffset, float targetLength, float targetThickness, float growthTime, Vector3f position,  bool makeLeaves)
            : base(tree, r, angleOffset, targetLength, targetThickness, growthTime, position)
        {
            MakeLeaves = makeLeaves;
            // The first hinge value is random in 0.75 to 0.85, so sibling branches sway
            // differently.
            SetHinge(0.75f + (float)mRandom.NextDouble() * 0.1f,0.5f, 4);
        }

        public override void OnFinishedGrowing(float duration)
        {
            // Age counts completed stages, and a branch stops developing once it reaches MaxAge.
            if (Age >= MaxAge) return;

            Age++;
            if (Children.Count < 2)
            {
                float spread = 0.4f;
                // With spread 0.4, sp is 0.2 and an is 0.2, so each child's angle has a magnitude
                // between 0.2 and 0.6. The random dir decides which side is added first.
                float sp = spread / 2;
                float an = 0.4f - sp;
                int dir = mRandom.Next() % 2 == 0 ? -1 : 1;
                AddBranch(-(an + (float)mRandom.NextDouble() * spread) * dir, duration);
                AddBranch((an + (float)mRandom.NextDouble() * spread) * dir, duration);
            }

            mTargetLength += mTargetLength*0.3f;
            mHinge.Stiffness += 2;
            // Friction drops by a random 0.05 to 0.12 at each stage and is held at no less than
            // 0.001.
            float friction=mHinge.JointFriction- (0.05f + (float)mRandom.NextDouble() * 0.07f);
            if (friction < 0.001f) friction = 0.001f;
            mHinge.JointFriction = friction;
            mTargetThickness += 1.5f;
            SetGrowthTime(duration);
        }

        protected void AddBranch(float branchAngle, float growthTime)
        {
            // Next(15, 40) gives a whole length from 15 to 39.
            float newLength = mRandom.Next(15, 40);
            // The child starts at this branch's End, with this branch's current thickness as its
            // own target thickness.
            TreeBranch branch = new TreeBranch(mTree, mRandom, branchAngle, newLength, mCurrentThickness, growthTime, End, MakeLeaves);
            AddChild(branch);

            // Each generation gets one less MaxAge, with 0 as the floor, which bounds how deep the
            // forking goes.
            int age = MaxAge-1;
            if (age < 0) age = 0;
            branch.MaxAge = age;

            if (MakeLeaves)
            {
                // At a fork, the first child takes over this branch's leaf. The second child then
                // finds Leaf empty and grows a new leaf in half the growth time. If this branch
                // had no leaf, both children get new ones.
                if (Leaf != null)
                {
                    branch.Leaf = Leaf;
                    Leaf = null;
                    branch.GradualBend = true;
                }
                else
                {
                    branch.AddLeaf(0, growthTime / 2);
                    branch.GradualBend = false;
                }
          
            }
        }

        public void AddLeaf(float angle, float growthTime)
        {
            if (MakeLeaves)
            {
                // A leaf is 20 long and 20 thick and is placed at the branch's End.
                TreeLeaf leaf = new TreeLeaf(mTree, mRandom, angle, 20, 20, growthTime, End);
                leaf.Parent = this;
                Leaf = leaf;
            }
        }

        protected override void UpdateChildren(float time, float baseAngle, Vector3f basePosition)
        {
            // The leaf is held outside the child list, so it needs its own update, done before the
            // children.
            if (Leaf != null)
            {
                Leaf.Update(time, baseAngle, basePosition);
            }
           
            base.UpdateChildren(time, baseAngle, basePosition);
        }

        public override void Render(float scale)
        {
            float minScale = 0.1f;
            // Below scale 0.1 nothing is drawn. From 0.1 to 0.25 opacity rises linearly, for
            // example scale 0.175 gives (0.175-0.1)/0.15 = 0.5.
            if (scale < minScale) return;
            float mediumScale = 0.25f;
            float opacity = 1;
            if (scale < mediumScale)
            {
                opacity = (scale - minScale) / (mediumScale - minScale);
            }
            else
            {
                opacity = 1;
            }
            float parentThickness = CurrentThickness;
            if (mParent != null)
                parentThickness = mParent.CurrentThickness;
            // When zoomed out, the branch is a plain line at half thickness. Closer in, it is a
            // tapered line from twice the parent's thickness to twice its own.
            if (scale < 0.5f)
            {
                Game.DrawLine(Start, End, new ColorF(0, 0, 0, opacity), new ColorF(0, 0, 0, opacity), CurrentThickness / 2);
            }
            else
            {
                Game.DrawLineTest(Start, End, new ColorF(0, 0, 0, opacity), new ColorF(0, 0, 0, opacity), parentThickness * 2, CurrentThickness * 2);
            }

            if (Leaf != null)
            {
                Leaf.Render(scale);
            }
            base.Render(scale);
        
        }
        #endregion
    }


    /// <summary>
    /// Event data for a UI window: an integer result and a flag. The one-argument constructor
    /// leaves Option false.
    /// </summary>
    public class VarDirWindowArgs : UiEventArgs
    {
        public int Result;
        public bool Option;

        public VarDirWindowArgs(int result)
        {
            Result = result;
        }

        public VarDirWindowArgs(int result, bool option)
        {
            Result = result;
            Option = option;
        }
    }
}
