/*
 * Base for structures fixed to an asteroid's surface. Construction takes the asteroid's attributes
 * and stores polar coordinates (angle, asteroid radius). It then asks the subclass for its tree
 * through CreateGrowth and starts a RootDigger at a random point half the radius from the asteroid
 * centre. Until the digger reports Done, Update only advances it; after that the structure ages
 * through levels, turns with the asteroid and updates its tree. Damage is ignored while digging,
 * shrinks as total age grows, and destroys the structure once energy drops below zero.
 */
using System;
using System.Collections.Generic;
using Jalromex.Maths;
using Jalromex.Core;
using Jalromex.Audio;
using System.Drawing;

namespace ProcGenGame
{
    abstract class Structure : GameEntity
    {
        public const int MaxLevel = 4;

        protected Asteroid mParentAsteroid;
        protected Tree mTree;
        protected Vector3f mPolarCoords;

        protected RootDigger mDigger;
        protected float mDiggerUpdateTime = 0.5f;
        protected float mDiggerTimer;

        protected int mLevel = 0;
        protected float mAge = 0;
        protected float mAgeSum = 0;
        /// <summary>
        /// Starts at 0, so the first Update after digging with positive time already reaches level
        /// 1.
        /// </summary>
        protected float mNextLevelAge;

        protected abstract void CreateGrowth();
        protected abstract void DestroyGrowth();

        protected float TotalAge
        {
            get { return mAge + mAgeSum; }
        }

        protected float MaxTotalAge
        {
            // The sum of all four level times. It is the age span used to scale damage, and
            // StructureDefense passes it to its tree.
            get
            {
                return Globals.Structures.LevelTime1 + Globals.Structures.LevelTime2 + Globals.Structures.LevelTime3 + Globals.Structures.LevelTime4;
            }
        }

        // New Root Stuff here ->
        protected RootNode mSurfaceNode;

        public RootNode SurfaceNode
        {
            get { return mSurfaceNode; }
        }

        protected int mSeed;

        public Structure(Vector3f position, float angle, Asteroid parent, RootNode SurfaceNode)
        {
            Position = position;
            mSeed = Game.LevelRandom.Next();

            // Activate runs before mParentAsteroid is set, so the SetEnergy and Reset overrides
            // cannot use it.
            Activate(parent.Attribs);
            mType = GameEntity.EntityType.Structure;
            mSelectable = true;
            mMinSelectableZoom = 0.1f;
            mMaxSelectableZoom = 7;
            mParentAsteroid = parent;
            mPolarCoords = new Vector3f(angle, mParentAsteroid.Radius, 0);
     
            // CreateGrowth is virtual and runs from this constructor after mParentAsteroid and
            // mPolarCoords are set, but before the derived constructor body. Overrides can only
            // rely on base state and field initializers.
            CreateGrowth();
            float a = (float)(Game.GameRandom.NextDouble() * 2 * Math.PI);
            Vector3f d = parent.Position - Position;
            float angletoCenter = (float)Math.Atan2(d.Y, d.X);
            // Picks a random point on a circle of half the asteroid radius around its centre.
            // angletoCenter points from the structure toward that centre.
            Vector3f start = new Vector3f((float)Math.Sin(a) * parent.Radius /2 , (float)Math.Cos(a) * parent.Radius/2, 0);
            start = start + parent.Position;

            // New Root Stuff here
            mSurfaceNode = SurfaceNode;
            mDigger = new RootDigger(start, mSurfaceNode, angletoCenter, 20, parent.Roots);

           
            mRadius = 50;
        }

        protected override void SetEnergy()
        {
            // Health interpolates between MinHealth and MaxHealth by Energy raised to HealthPower:
            // Energy 0 gives MinHealth and Energy 1 gives MaxHealth.
            mMaxEnergy = mCurrentEnergy = (Globals.Structures.MinHealth) + (float)Math.Pow(mAttributes.Energy, Globals.Structures.HealthPower) * (Globals.Structures.MaxHealth - Globals.Structures.MinHealth);
        }

        public override void Update(float time)
        {
            // Picks up whichever factions can see the parent asteroid. Bits are only added here,
            // never removed.
            AddVisibilityMask(mParentAsteroid.VisibilityMask);

            if (mDigger.Done == false)
            {
                mDigger.Update(time);
            }

            else
            {
                if (mLevel < MaxLevel)
                {
                    mAge += time;
                    if (mAge > mNextLevelAge)
                    {
                        // Overshoot is dropped, so mAgeSum grows by exactly each level's
                        // threshold.
                        mAge = mNextLevelAge;
                        LevelUp();
                    }
                }

                Vector3f p = mParentAsteroid.Position;
                // Angle is the asteroid rotation plus the fixed polar angle, at a fixed radius, so
                // the structure turns with the asteroid: rotation 0.5 and polar angle 1 place it
                // at 1.5 radians.
                float a = mParentAsteroid.Rotation + mPolarCoords.X;
                p.X += (float)(Math.Cos(a) * mPolarCoords.Y);
                p.Y += (float)(Math.Sin(a) * mPolarCoords.Y);
                Position = p;
                mTree.Position = p;
                mTree.Angle = a;
                mTree.Update(time);
            }

            base.Update(time);
        }

        protected override void Regen(float time)
        {
            // A flat regeneration rate that does not depend on attributes, unlike the base.
            mCurrentEnergy += time * Globals.Structures.RegenRate;
            if (mCurrentEnergy > MaxEnergy)
            {
                mCurrentEnergy = MaxEnergy;
            }
        }

        public override void Render(float scale)
        {
            if (!IsVisible())
            {
                return;
            }
            base.Render(scale);

            #region debug
            if (mGame.DebugInfo > 0)
            {
                Game.Font.BatchString(mLevel.ToString(), Position, new ColorF(0.2f, 0.2f, 0.2f, 1), false, 4 / scale);
            }
            #endregion

#region FOR NEW ROOT STUFF
            mTree.Render(scale);

            // The tree is always drawn. The digger is drawn only at scale 0.13 or above, and only
            // while still digging.
            if (scale < 0.13f)
            {
                return;
            }
            if (mDigger.Done == false)
            mDigger.Render(ColonyGame.GetFactionColour(mParentAsteroid.Owner));

            
#endregion
        }

        public void DrawInfo(System.Drawing.Point P)
        {
            Game.Font.PrintString(mLevel.ToString(), P.X, P.Y, System.Drawing.Color.DarkGreen);

        }

        public override void Select()
        {
        }

        public override void MenuMessage(int result)
        {
        }

        protected virtual void LevelUp()
        {
            mLevel += 1;
            mAgeSum += mAge;
            mAge = 0f;

            // Stores the age needed for the next level. At level 4 the value is never reached
            // because aging stops at MaxLevel.
            switch (mLevel)
            {
                case 1:
                default:
                    mNextLevelAge = Globals.Structures.LevelTime1;
                    break;
                case 2:
                    mNextLevelAge = Globals.Structures.LevelTime2;
                    break;
                case 3:
                    mNextLevelAge = Globals.Structures.LevelTime3;
                    break;
                case 4:
                    mNextLevelAge = Globals.Structures.LevelTime4;
                    break;
            }         
		}

        private void Destroy()
        {
            // The tree is destroyed before Active is cleared; clearing Active also removes the
            // structure from its bucket.
            DestroyGrowth();
            mParentAsteroid.Structures.Remove(this);
            Active = false;
        }

        public void AttackedBy(Agent a)
        {
            if (mDigger.Done == false)
            {
                return;
            }
            if (a.Owner != mParentAsteroid.Owner)
            {
                float damage = a.Damage;
                mTree.PerturbBase();

                if (TotalAge > MaxTotalAge)
                    throw new Exception("wrong numbers!!!");
                // The multiplier is MinDamage at age 0 and shifts by up to |MaxDamage - MinDamage|
                // at full age, shaped by DamagePower. With MinDamage 1, MaxDamage 0.5 and power 1,
                // half the age gives 1 - 0.25 = 0.75. Both checks throw instead of applying
                // out-of-range values.
                float armor = Globals.Structures.MinDamage - (Math.Abs((Globals.Structures.MaxDamage - Globals.Structures.MinDamage) * ((float)Math.Pow(TotalAge / MaxTotalAge, Globals.Structures.DamagePower))));
                if (armor < 0)
                    throw new Exception("wrong numbers!!!");
                mCurrentEnergy -= damage * armor;
                // Energy of exactly zero survives; only a negative value destroys the structure.
                if (mCurrentEnergy < 0)
                {
                    Destroy();
                }
            }
        }
    }
}
