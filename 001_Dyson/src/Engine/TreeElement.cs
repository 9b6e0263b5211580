/*
 * Models growing, swaying trees built from jointed segments, and Grass built from leaf parts. Each
 * TreeElement starts at its parent's end point. In Update it grows its length and thickness
 * linearly toward targets, sets its angle from the parent's angle plus an offset (through a Hinge
 * when one is set), places its end, passes part of any applied force back to its parent, and then
 * updates its children. When growth finishes, OnFinishedGrowing can restart growth with new
 * targets; TreeBranchDefense uses this to branch in pairs and carry leaves outward. Grass is a
 * GameEntity that sits on an asteroid's surface and updates and draws its leaves.
 */
using Jalromex.Maths;

using System;
using System.Collections.Generic;

namespace Dyson
{
    // Just a collection of branches, i.e. a tree of branches
    // A branch is a joint that grows from the end of the previous one
    //    O
    //    |
    //  O-O
    //    |
    //    O
    class TreeElement
    {
        private List<TreeElement> mChildren = new List<TreeElement>();
        protected Random mRandom;
        private int mDepth;
        private int mAge;
        private int mMaximumAge;
        protected Tree mTree;
        protected TreeElement mParent;
        protected bool mInitialGrowth;
        protected float mAngleOffsetTarget;
        protected float mAngleOffset;
        protected float mCurrentAngle;
        protected float mCurrentLength;
        protected float mCurrentThickness = 0.1f;
        protected float mTargetLength;
        protected float mGrowthRateLength;
        protected float mTargetThickness;
        protected float mGrowthRateThickness;
        private float mGrowthTimer;
        protected float mGrowthTime;
        private bool mFinishedGrowing;

        private bool mAutoExpand;
        private Vector3f mBasePosition = new Vector3f();
        private Vector3f mEndPosition = new Vector3f();
        /// <summary>
        /// Forces gathered since the last Update; they are used for torque and pass-back, then
        /// cleared at the end of each Update.
        /// </summary>
        private Vector3f mExternalForce = new Vector3f();
        protected Hinge mHinge;

        public int Depth { get { return mDepth; } set { mDepth = value; } }
        public int Age { get { return mAge; } set { mAge = value; } }
        public int MaxAge { get { return mMaximumAge; } set { mMaximumAge = value; } }
        public TreeElement Parent
        {
            get { return mParent; }
            set
            {
                mParent = value;
                // Setting the parent immediately aligns this element to the parent's angle plus
                // its current offset, which is 0 for a fresh element, so a new child starts out
                // pointing along its parent.
                mCurrentAngle = mParent.CurrentAngle + mAngleOffset;
            }
        }
        public List<TreeElement> Children { get { return mChildren; } }

        public bool GradualBend { set { mInitialGrowth = value; } }
        public float AngleOffset { get { return mAngleOffset; } }
        public float CurrentAngle { get { return mCurrentAngle; } set { mCurrentAngle = value; } }
        public float CurrentLength { get { return mCurrentLength; } set { mCurrentLength = value; } }
        public float CurrentThickness { get { return mCurrentThickness; } }
        public Vector3f Start { get { return mBasePosition; } }
        public Vector3f End { get { return mEndPosition; } }
        public bool FinishedGrowing { get { return mFinishedGrowing; } }
        public bool AutoExpand { get { return mAutoExpand; } set { mAutoExpand = value; } }

        //tree=the tree this element is a part of
        //random=randomness
        //length=length of this element
        //thickness=how thick this bit is
        //growthTime=how long until this bit is fully grown
        public TreeElement(Tree tree, Random random, float angleOffset, float targetLength, float targetThickness, float growthTime, Vector3f position)
        {
            mTree = tree;
            mRandom = random;
            mTargetLength = targetLength;
            mTargetThickness = targetThickness;
            mAngleOffsetTarget = angleOffset;
            mAngleOffset = 0;
            // SetGrowthTime clears mInitialGrowth, so the flag must be set afterwards for the
            // offset to ramp in during the first growth.
            SetGrowthTime(growthTime);
            mInitialGrowth = true;
            mEndPosition = mBasePosition = position;
        }

        public void ResetGrowthTime()
        {
            mInitialGrowth = false;
            SetGrowthTime(mGrowthTime);
        }

        public void SetGrowthTime(float growthTime)
        {
            mInitialGrowth = false;
            mFinishedGrowing = false;
            mGrowthTime = growthTime;
            mGrowthTimer = 0;
            // The rates close the remaining gap over growthTime: growing from length 0 toward 30
            // over 2 time units adds 15 per unit.
            mGrowthRateLength = (mTargetLength - mCurrentLength) / growthTime;
            mGrowthRateThickness = (mTargetThickness - mCurrentThickness) / growthTime;
        }

        public void SetHinge(float friction, float angleLimit)
        {
            SetHinge(friction, angleLimit, 0);
        }

        public void SetHinge(float friction, float angleLimit, float stiffness)
        {
            if (stiffness > 0)
            {
                mHinge = new Hinge(friction, angleLimit, stiffness);
            }
            else
            {
                mHinge = new Hinge(friction, angleLimit);
            }
        }

        public void Update(float time, float baseAngle, Vector3f basePosition)
        {
            mBasePosition = basePosition;

            mGrowthTimer += time;
            // Growth runs only while the timer is below the growth time, and both updates clamp at
            // their targets in case a step overshoots.
            if (mGrowthTimer < mGrowthTime)
            {
                LengthUpdate(time);
                ThicknessUpdate(time);
            }
            else
            {
                // The first Update past the growth time marks the element finished and, if
                // AutoExpand is on, calls OnFinishedGrowing. An override that calls SetGrowthTime
                // restarts the timer and clears the flag, so growth repeats in stages.
                if (mFinishedGrowing == false)
                {
                    mFinishedGrowing = true;
                    if (mAutoExpand)
                    {
                        OnFinishedGrowing(mGrowthTime);
                    }
                }
                else
                {
                    mFinishedGrowing = true;
                }
            }
            AngleUpdate(time, baseAngle, basePosition);

            mEndPosition = mBasePosition;
            Vector3f newVector = new Vector3f((float)Math.Cos(mCurrentAngle), (float)Math.Sin(mCurrentAngle), 0);
            mEndPosition += newVector * mCurrentLength;

            // The force is scaled by |cos| of the angle between it and the segment, so a push
            // perpendicular to the segment passes nothing back and one along it passes all of it.
            // The result is then damped by joint friction. Forces of magnitude 0.01 or less are
            // ignored.
            if ((mParent != null) && (mExternalForce.LengthSquared > .0001f))
            {
                Vector3f norm = mExternalForce;
                norm.Normalize();
                float len = Math.Abs(norm.DotProduct(newVector));
                Vector3f passBack = mExternalForce * len;

                mParent.AddForce(passBack * mHinge.JointFriction, false);
            }
            // Because forces are zeroed here, they must be added again before each Update to keep
            // acting.
            mExternalForce.X = 0;
            mExternalForce.Y = 0;
            mExternalForce.Z = 0;

            // Children update after this element so they start from this frame's end point and
            // angle.
            UpdateChildren(time, mCurrentAngle, mEndPosition);
        }

        private void ThicknessUpdate(float time)
        {
            mCurrentThickness += mGrowthRateThickness * time;
            if (mCurrentThickness > mTargetThickness) { mCurrentThickness = mTargetThickness; }
        }

        private void LengthUpdate(float time)
        {
            mCurrentLength += mGrowthRateLength * time;
            if (mCurrentLength > mTargetLength) { mCurrentLength = mTargetLength; }
        }

        protected virtual void UpdateChildren(float time, float baseAngle, Vector3f basePosition)
        {
            foreach (TreeElement ele in mChildren)
            {
                ele.Update(time, baseAngle, basePosition);
            }
        }

        private void AngleUpdate(float time, float baseAngle, Vector3f basePosition)
        {
            //base angle update
            if (mInitialGrowth)
            {
                // While mInitialGrowth is set, the offset opens in proportion to growth: with a
                // target of 0.4, halfway through growth the offset is 0.2.
                mAngleOffset = mAngleOffsetTarget * (Math.Min(mGrowthTimer, mGrowthTime) / mGrowthTime);
            }
            else
            {
                mAngleOffset = mAngleOffsetTarget;
            }

            if (mHinge != null)
            {
                //get torque
                Vector3f force = mExternalForce;
                Vector3f arm = new Vector3f(0, 0, 0);
                arm.X += (float)Math.Cos(mCurrentAngle) * mCurrentLength;
                arm.Y += (float)Math.Sin(mCurrentAngle) * mCurrentLength;
                // The torque is the z part of the cross product of the force with the segment's
                // vector from base to end.
                float torque = force.X * arm.Y - force.Y * arm.X;
                mHinge.Update(time, baseAngle, mAngleOffset, ref mCurrentAngle, basePosition, torque);
            }
            else
            {
                // Without a hinge the element is rigid and follows its parent's angle exactly.
                mCurrentAngle = baseAngle + mAngleOffset;
            }
        }

        public void AddForce(Vector3f force, bool recursive)
        {
            mExternalForce += force;
            if (recursive)
            {
                foreach (TreeElement ele in mChildren)
                {
                    ele.AddForce(force, recursive);
                }
            }
        }

        public void AddChild(TreeElement element)
        {
            element.Parent = this;
            element.Depth = mDepth + 1;
            mChildren.Add(element);
        }

        public virtual void OnFinishedGrowing(float nextDuration) { }

        public virtual void Render(float scale)
        {
            foreach (TreeElement ele in mChildren)
            {
                ele.Render(scale);
            }
        }

        /// <summary>
        /// Children expand before this element does, so branches added by this element's own
        /// OnFinishedGrowing are not expanded in the same call.
        /// </summary>
        public void Expand(float nextDuration)
        {
            foreach (TreeElement ele in mChildren)
            {
                ele.Expand(nextDuration);
            }

            OnFinishedGrowing(nextDuration);
        }
    }

    // Like a normal tree branch, but sprouts a leaf whenever it finishes growing
    class TreeBranchDefense : TreeElement
    {
        private TreeDefenseLeaf mLeaf;
        public TreeDefenseLeaf Leaf { get { return mLeaf; } set { mLeaf = value; } }

        public bool MakeLeaves = true;

        public TreeBranchDefense(Tree tree, Random r, float angleOffset, float targetLength, float targetThickness, float growthTime, Vector3f position)
            : base(tree, r, angleOffset, targetLength, targetThickness, growthTime, position)
        {
            // Hinge with friction between 0.75 and 0.85, angle limit 0.5 and stiffness 4.
            SetHinge(.75f + (float)mRandom.NextDouble() * .1f, .5f, 4);
            
        }

        public override void OnFinishedGrowing(float nextDuration)
        {
            // Age counts growth stages. Once MaxAge is reached the branch neither adds children
            // nor restarts growth, so it stays at its last targets.
            if (Age >= MaxAge) { return; } 

            Age++;
            //2 branches
            if (Children.Count < 2)
            {
                // Each child's offset has a size between 0.2 and 0.6. dir picks at random which
                // side gets the negative sign, and the two calls use opposite signs so the pair
                // splits to either side.
                float angle = .4f;
                float branchAngle = angle / 2.0f;
                float anglePersonal = .4f - branchAngle;
                int dir = mRandom.Next() % 2 == 0 ? -1 : 1;

                AddBranch(-(anglePersonal + (float)mRandom.NextDouble() * angle) * dir, nextDuration); //left
                AddBranch((anglePersonal + (float)mRandom.NextDouble() * angle) * dir, nextDuration); //right
            }

            //increase length of next level
            mTargetLength += mTargetLength * .3f;
            mHinge.Stiffness += 2;
            float friction = mHinge.JointFriction - (.05f + (float)mRandom.NextDouble() * .07f);
            if (friction < .001f) { friction = .001f; }
            mHinge.JointFriction = friction;
            mTargetThickness += 1.5f;
            SetGrowthTime(nextDuration);
        }

        protected void AddBranch(float branchAngle, float growthTime)
        {
            // This random integer from 15 to 39 is passed as the child's target length.
            float angleDefaultOffset = mRandom.Next(15, 40);
            // The child starts at this branch's end, with a target thickness equal to this
            // branch's current thickness.
            TreeBranchDefense childBranch = new TreeBranchDefense(mTree, mRandom, branchAngle, angleDefaultOffset, mCurrentThickness, growthTime, End);
            AddChild(childBranch);
            // Each child's MaxAge is one less than its parent's, never below 0, which bounds how
            // many levels can grow.
            int maxAge = MaxAge - 1;
            if (maxAge < 0) { maxAge = 0; }
            childBranch.MaxAge = maxAge;
            // A leaf is handed on, not shared. The first child takes this branch's leaf and bends
            // gradually; since mLeaf is then null, the second child gets a new leaf and takes its
            // full offset at once.
            if (mLeaf != null)
            {
                childBranch.Leaf = mLeaf;
                mLeaf = null;
                childBranch.GradualBend = true;
            }
            else
            {
                childBranch.Leaf = new TreeDefenseLeaf(mTree, mRandom, 0, 20, 20, growthTime, End);
                childBranch.GradualBend = false;
            }
        }

        protected override void UpdateChildren(float time, float baseAngle, Vector3f basePosition)
        {
            if (mLeaf != null)
            {
                // The leaf is placed at this branch's end with its angle, before the child
                // branches update.
                mLeaf.Update(time, baseAngle, basePosition);
            }
            base.UpdateChildren(time, baseAngle, basePosition);
        }

        public override void Render(float scale)
        {
            float threshold = .1f;
            // Branches are hidden below zoom 0.1 and fade in up to 0.25; at scale 0.175 the alpha
            // is 0.5.
            if (scale < threshold) { return; }
            float slowFadeInThreshold = .25f;
            float alpha = 1;
            if (scale < slowFadeInThreshold)
            {
                alpha = (scale - threshold) / (slowFadeInThreshold - threshold);
            }
            else
            {
                alpha = 1;
            }

            float mSourceThickness = CurrentThickness;
            if (mParent != null) { mSourceThickness = mParent.CurrentThickness; }

            // Zoomed out, a plain line at half thickness is drawn. Closer in, the line tapers from
            // the parent's thickness to this branch's, both doubled.
            if (scale < .5f)
            {
                Game.DrawLine(Start, End, new Jalromex.Core.ColorF(0, 0, 0, alpha), new Jalromex.Core.ColorF(0, 0, 0, alpha), CurrentThickness / 2.0f);
            }
            else
            {
                Game.DrawLineTest(Start, End, new Jalromex.Core.ColorF(0, 0, 0, alpha), new Jalromex.Core.ColorF(0, 0, 0, alpha), mSourceThickness * 2.0f, CurrentThickness * 2.0f);
            }
            if (mLeaf != null)
            {
                mLeaf.Render(scale);
            }
            base.Render(scale);
        }
    }

    class Grass : GameEntity
    {
        /// <summary>
        /// mScale drops by this much per time unit, so it falls from 1 to 0 in 2 time units.
        /// </summary>
        private static readonly float mScaleDownTime = .5f;
        private static readonly float mMaxScale = 1.0f;
        private static readonly float mMinScale = 0.2f;
        private Structure mParentStructure;
        private Asteroid mParentAsteroid;
        private float mFacingAngle; //the direction this guy is facing at birth
        private float mTargetScale;
        private float mScale;
        private float mNormalAngle;

        private GrassLeaf[] mLeaves = new GrassLeaf[3];
        private GrassStalk mStalk = null;

        /// <summary>
        /// Blends from mTargetScale when mScale is 0 to 1 when mScale is 1; with a target of 0.5
        /// and mScale 0.5 the result is 0.75.
        /// </summary>
        public float LeafScale { get { return mTargetScale + (mMaxScale - mTargetScale) * mScale; } }
        public float DecreasingScale { get { return mScale; } }

        public Grass()
        {
        }

        public void Reset(Structure structure, Asteroid asteroid, Agent a)
        {
            mParentStructure = structure;
            mParentAsteroid  = asteroid;
            Position    = a.Position;
            mFacingAngle   = a.FacingAngle;
            // A Grass made from an agent starts at full mScale and shrinks in Update, keeping its
            // body leaf until mScale reaches 0.
            mScale          = 1;
            
            Vector3f posdiff = Position - mParentStructure.Position;
            float dist = posdiff.Length;
            // The target scale falls with distance from the parent structure and is clamped to
            // 0.2..1: distance 80 gives 0.5, 20 clamps to 1 and 400 clamps to 0.2.
            mTargetScale = mMaxScale * 40 / dist;

            if (mTargetScale < mMinScale) { mTargetScale = mMinScale; }
            if (mTargetScale > mMaxScale) { mTargetScale = mMaxScale; }

            posdiff = Position - asteroid.Position;
            mNormalAngle = posdiff.Direction;
            float lengthdiff = asteroid.Radius - posdiff.Length; //should be close to 0
            posdiff.Normalize();
            // Moves the position along the line from the asteroid's centre by the gap to its
            // radius, so it sits on the asteroid's surface.
            Position += posdiff * lengthdiff; //should reposition to the edge of the planet

            InitAddStalkAndLeaves(asteroid, a.Attribs, a.Owner);

            //body
            mLeaves[2] = new GrassLeaf(this, GrassLeaf.Type.Body, mFacingAngle + (float)Math.PI, mNormalAngle, 10, 10, 2, Position, a.Attribs, asteroid, a.Owner);
        }

        public void Reset(Structure structure, Asteroid asteroid, Vector3f position)
        {
            mParentStructure = structure;
            mParentAsteroid = asteroid;
            Position = position;
            // Made directly on an asteroid, the Grass starts with mScale 0, so this Reset creates
            // no body leaf and nothing shrinks.
            mScale = 0;

            Vector3f posdiff = Position - asteroid.Position;
            mNormalAngle = posdiff.Direction;
            mFacingAngle = mNormalAngle + (float)Math.PI;
            float lengthdiff = asteroid.Radius - posdiff.Length; //should be close to 0
            posdiff.Normalize();
            Position += posdiff * lengthdiff; //should reposition to the edge of the planet

            posdiff = Position - mParentStructure.Position;
            float dist = posdiff.Length;
            mTargetScale = mMaxScale * 40 / dist;

            if (mTargetScale < mMinScale) { mTargetScale = mMinScale; }
            if (mTargetScale > mMaxScale) { mTargetScale = mMaxScale; }

            InitAddStalkAndLeaves(asteroid, asteroid.Attribs, asteroid.Owner);
        }

        private void InitAddStalkAndLeaves(Asteroid asteroid, Attributes Attribs, int owner)
        {
            // Leaf sizes come from the asteroid's attributes: with Energy 1 the scale is 1.85, and
            // with Speed 1 the leaves are 24 × 1.85 = 44.4 long and 0.05 × 1.85 = 0.0925 wide.
            float asteroidScale = (1.2f + asteroid.Attribs.Energy * 2.5f) * .5f;
            float strength = asteroid.Attribs.Strength;
            float speed = asteroid.Attribs.Speed; //size of leaves
            float energy = asteroid.Attribs.Energy;
            float spread = 2.3f;
            float spread2 = 2.8f;
            float size = (9 + speed * 15) * asteroidScale;
            float width = (0.15f - speed * 0.1f) * asteroidScale;
            // The two wings mirror each other, rotated by ±spread about the reversed facing and by
            // ±spread2 about the normal.
            mLeaves[0] = new GrassLeaf(this, GrassLeaf.Type.Wing, mFacingAngle + (float)Math.PI + spread, spread2 + mNormalAngle, size, width, 12 * mTargetScale, Position, Attribs, asteroid, owner);
            mLeaves[1] = new GrassLeaf(this, GrassLeaf.Type.Wing, mFacingAngle + (float)Math.PI - spread, mNormalAngle - spread2, size, width, 12 * mTargetScale, Position, Attribs, asteroid, owner);
            Activate(asteroid.Attribs);
        }

        public override void Activate(Attributes a)
        {
            base.Activate(a);
        }

        public override void Update(float time)
        {
            // Losing its parent structure deactivates the Grass and removes it from its bucket,
            // but the rest of this update still runs.
            if (!mParentStructure.Active) { Active = false; };
            if (mScale > 0)
            {
                mScale -= time * mScaleDownTime;
                if (mScale < 0)
                {
                    mScale = 0;
                    mLeaves[2] = null;
                }
            }

            // Visibility is rebuilt every frame from the asteroid's mask plus its owner, so the
            // Grass is seen by whoever can see the asteroid.
            ResetVisibility();

            AddVisibilityMask(mParentAsteroid.VisibilityMask);
            Reveal(mParentAsteroid.Owner);

            float colonyScale = Game.Instance.ColonyGame.Camera.Scale;

            if (IsVisible())
            {
                float growThreshold = .4f;

                // Leaves animate only when visible and when the camera is zoomed in past 0.4;
                // otherwise their motion pauses.
                if (colonyScale > growThreshold)
                {
                    if (mStalk != null) { mStalk.Update(time, 0, Position); }
                    mLeaves[0].Update(time, 0, Position);
                    mLeaves[1].Update(time, 0, Position);
                    if (mLeaves[2] != null) 
                    {
                        mLeaves[2].Update(time, 0, Position); 
                    }
                }
            }

            base.Update(time);
        }  

        public override void Render(float scale)
        {
            base.Render(scale);

            if (IsVisible())
            {
                float threshold = .25f;
                // Drawn only above zoom 0.25, fading in up to 0.6. The computed alpha is used only
                // for the nose, which is drawn while mScale is above 0.
                if (scale > threshold)
                {
                    float slowFadeInThreshold = .6f;
                    float alpha = 1;
                    if (scale < slowFadeInThreshold)
                    {
                        alpha = (scale - threshold) / (slowFadeInThreshold - threshold);
                    }
                    else
                    {
                        alpha = 1;
                    }

                    if (mStalk != null) { mStalk.Render(scale); }
                    mLeaves[0].Render(scale);
                    mLeaves[1].Render(scale);
                    if (mLeaves[2] != null) 
                    {
                        mLeaves[2].Render(scale); 
                    }
                    if (mScale > 0)
                    {
                        Agent.DrawSeedlingNose(mAttributes, mScale, Position, mParentStructure.Owner, 0, 0, 1, mFacingAngle, alpha);
                    }
                }
            }
        }
    }
}
