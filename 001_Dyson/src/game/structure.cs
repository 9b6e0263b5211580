/*
 * Models structures grown at a point on an asteroid's surface. Each first grows a root node into
 * the asteroid, which may capture a barren asteroid, and then grows a tree that levels up over
 * time up to level 4. Structure owns the timing, position tracking, damage and destruction, and
 * leaves tree creation and removal to subclasses. StructureSeeder also spawns agents from its
 * tree's leaves on a timer that shortens or lengthens with level, and adds level-up particles and
 * sound plus energy regeneration.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Formatters.Binary;
using Jalromex.UI;
using System.Drawing;
using Jalromex.Maths;
using Jalromex;
using System;
using Jalromex.Core;

namespace Dyson
{
    /// <summary>
    /// A structure it a tree which has grown on the surface of an aster.
    /// The structure is used to control neighbouring aste's network and produce new minions
    /// </summary>
    class StructureSeeder : Structure
    {
        #region fields

        /// <summary>
        /// the time until the tree will produce a minion
        /// </summary>
        float mSpawnTimer = Globals.Structures.SpawnTime1;

        #endregion

        public StructureSeeder(Vector3f position, float angle, Asteroid parent, int owner, RootNode SurfaceNode) :
            base(position, angle, parent, owner, SurfaceNode)
        {
        }

        /// <summary>
        /// The spawn timer starts only once the structure has reached level 1. When it runs out it
        /// is refilled for the current level before spawning, so the spawn uses the next interval.
        /// </summary>
        public override void Update(float time)
        {
            base.Update(time);

            if (mLevel > 0)
            {
                mSpawnTimer -= time;
                if (mSpawnTimer < 0)
                {
                    switch (mLevel)
                    {
                        case 1:
                            mSpawnTimer = Globals.Structures.SpawnTime1;
                            break;
                        case 2:
                            mSpawnTimer = Globals.Structures.SpawnTime2;
                            break;
                        case 3:
                            mSpawnTimer = Globals.Structures.SpawnTime3;
                            break;
                        case 4:
                            mSpawnTimer = Globals.Structures.SpawnTime4;
                            break;
                        default:
                            mSpawnTimer = Globals.Structures.SpawnTime1;
                            break;
                    }
                    TrySpawnAgent();
                }
            }
        }

        /// <summary>
        /// tries to spawn an agent on this structure's surface
        /// </summary>
        /// <returns></returns>
        public bool TrySpawnAgent()
        {
            // The spawn happens only if the parent asteroid allows another agent for this owner.
            if (mParentAsteroid.CanSpawnAgent(Owner))
            {
                SpawnAgent();
                return true;
            }
            return false;
        }

        /// <summary>
        /// spawns an agent from a random leaf at the tip of a branch for this tree
        /// </summary>
        public void SpawnAgent()
        {
            TreeSeeder t = (TreeSeeder)Tree;
            TreeWalkerLeafFinder finder = new TreeWalkerLeafFinder(t.Base);
            finder.Walk();
            // Fully grown leaves are preferred. If none have finished growing, one leaf is picked
            // at random so that a spawn point still exists.
            List<TreeLeaf> leaves = finder.Result;

            List<TreeLeaf> endLeaves = new List<TreeLeaf>();
            foreach (TreeLeaf leaf in leaves)
            {
                if (leaf.FinishedGrowing)
                    endLeaves.Add(leaf);
            }
            if (endLeaves.Count == 0 && leaves.Count > 0)
            {
                int index = Game.GameRandom.Next() % leaves.Count;
                endLeaves.Add(leaves[index]);
            }

            Vector3f position = Position;
            // With no leaves at all, the agent appears at the structure's own position, facing out
            // from the surface.
            float angle = mParentAsteroid.Rotation + mPolarCoords.X;

            if (endLeaves.Count > 0)
            {
                int index = Game.GameRandom.Next() % endLeaves.Count;
                TreeLeaf leaf = endLeaves[index];
                angle = leaf.CurrentAngle;
                position = leaf.Start;

                leaf.CurrentLength = 0;
                // The used leaf regrows from zero over the spawn interval times the number of
                // candidate leaves, less 1. For example, 3 leaves and an interval of 10 give 29.
                float growTime = mSpawnTimer * endLeaves.Count;
                growTime -= 1f;
                leaf.SetGrowthTime(growTime);
            }

            // GetAgent may return null, in which case no agent appears even though TrySpawnAgent
            // reports success.
            Agent a = mGame.GetAgent(Attribs);
            if (a != null)
            {
                a.Activate(mParentAsteroid, Owner);
                a.Position = position;
                // Adding pi turns the agent to face the opposite way from the leaf's angle.
                a.FacingAngle = angle + (float)System.Math.PI;
            }
        }

        protected override void LevelUp()
        {
            base.LevelUp();
            if (mParentAsteroid.IsVisible())
            {
                if (OnScreen)
                    PlaySound();
                // Five particles leave around the structure's surface direction, within plus or
                // minus 0.5 radians, at a speed of (30 to 60) times the level, using the owner's
                // faction colours.
                for (int i = 0; i < 5; i++)
                {
                    float pAngle = mParentAsteroid.Rotation + mPolarCoords.X + ((float)Game.GameRandom.NextDouble() - 0.5f);
                    float v = (30 + (float)Game.GameRandom.NextDouble() * 30) * (float)mLevel;
                    ColorF colour = ColonyGame.GetFactionColour(Owner, i);
                    mGame.Particle(ParticleType.Spot, Position, new Vector3f((float)System.Math.Cos(pAngle) * v, (float)System.Math.Sin(pAngle) * v, 0), colour, colour);   
                }
            }
        }

        public void PlaySound()
        {
            mMinSoundScale = 0.1f;
            mMaxSoundScale = 3f;

            int leftPan = 0;
            int rightPan = 0;
            int volume = 0;
            GetSoundVolumes(ref leftPan, ref rightPan, ref volume, Globals.Structures.SoundVolume);

            if (volume > 0)
            {
                // With levels 1 to 4, the index runs from 0 to 3, picking sound "tree0" to
                // "tree3".
                int idx = System.Math.Min(mLevel - 1, 4);
                Game.Instance.TreeSounds.PlaySound("tree" + idx, volume, leftPan, rightPan);
            }
        }

        protected override void CreateGrowth()
        {
            Vector3f position = mParentAsteroid.Position;
            float angle = mParentAsteroid.Rotation + mPolarCoords.X;
            // The tree is placed at the asteroid centre plus the polar offset: angle = asteroid
            // rotation + stored angle, distance = stored radius.
            position.X += (float)System.Math.Cos(angle) * mPolarCoords.Y;
            position.Y += (float)System.Math.Sin(angle) * mPolarCoords.Y;

            mTree = new TreeSeeder(mSeed, angle, position, MaxTotalAge, true, mParentAsteroid);
        }

        protected override void DestroyGrowth()
        {
            // The tree-destroying walk runs only while the structure is visible.
            if (IsVisible())
            {
                TreeSeeder t = (TreeSeeder)Tree;
                TreeDestroyer destroyer = new TreeDestroyer(t.Base, Owner);
                destroyer.Walk();
            }
        }

        protected override void Regen(float time)
        {
            // Energy refills at RegenRate per unit of time and is capped at MaxEnergy.
            mCurrentEnergy += time * Globals.Structures.RegenRate;
            if (mCurrentEnergy > MaxEnergy)
                mCurrentEnergy = MaxEnergy;
        }

        protected override void GetNextLevelAge()
        {
            switch (mLevel)
            {
                case 1:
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
                default:
                    mNextLevelAge = Globals.Structures.LevelTime1;
                    break;
            }
        }
    }

    /// <summary>
    /// This class uses specialised tree elements from jalromex.trees in conjuction with 
    /// TreeStructure so that it draws inside a well on the surface of the asteroid
    /// </summary>
    abstract class Structure : GameEntity
    {
        public const int MaxLevel = 4;

        #region fields
        bool mRootGrowing = true;
        protected Asteroid mParentAsteroid;
        protected Tree mTree;
        /// <summary>
        /// X is the angle relative to the asteroid's rotation and Y is the distance from its
        /// centre, which is the asteroid's radius at creation.
        /// </summary>
        protected Vector3f mPolarCoords;
        protected int mLevel;
        protected float mAge;
        protected float mAgeSum;
        /// <summary>
        /// The age at which the current level ends. It starts at 0 with level 0, so the first
        /// growth-phase update passes it at once and levels up to 1.
        /// </summary>
        protected float mNextLevelAge;
        protected RootNode mSurfaceNode;
        protected int mSeed;
        int mOwner;
        #endregion

        #region accessors
        public Tree Tree
        {
            get { return mTree; }
        }
        /// <summary>
        /// Time spent in the current level plus all earlier levels, which drives the damage
        /// scaling.
        /// </summary>
        protected float TotalAge
        {
            get { return mAge + mAgeSum; }
        }
        protected virtual float MaxTotalAge
        {
            get
            {
                return Globals.Structures.LevelTime1 + Globals.Structures.LevelTime2 + Globals.Structures.LevelTime3 + Globals.Structures.LevelTime4;
            }
        }
        public RootNode SurfaceNode
        {
            get { return mSurfaceNode; }
        }
        public bool IsRootStillGrowing
        {
            get { return mRootGrowing; }
        }
        public int Owner
        {
            get { return mOwner; }
            set { mOwner = value; }
        }
        #endregion

        #region methods

        public Structure(Vector3f position, float angle, Asteroid parent, int owner, RootNode SurfaceNode)
            : base()
        {
            Position = position;
            mOwner = owner;
            // The seed is drawn before CreateGrowth, which passes it to the tree.
            mSeed = Game.LevelRandom.Next();

            Activate(parent.Attribs);
            mType = EntityType.Structure;

            mSelectable = true;
            mMinSelectableZoom = 0.1f;
            mMaxSelectableZoom = 7.0f;

            mParentAsteroid = parent;
            mPolarCoords = new Vector3f(angle, mParentAsteroid.Radius, 0);

            // CreateGrowth reads mParentAsteroid, mPolarCoords and mSeed, so it must come after
            // they are set.
            CreateGrowth();

            float a = (float)(Game.GameRandom.NextDouble() * 2d * System.Math.PI);
            mSurfaceNode = SurfaceNode; 

            mRadius = 50;
        }
        protected override void SetEnergy()
        {
            // Maps energy 0..1 through HealthPower onto MinHealth..MaxHealth, and fills current
            // energy to the maximum.
            mMaxEnergy = mCurrentEnergy = (Globals.Structures.MinHealth + (float)System.Math.Pow(mAttributes.Energy, Globals.Structures.HealthPower) * (Globals.Structures.MaxHealth - Globals.Structures.MinHealth));
        }

        public override void Update(float time)
        {
            AddVisibilityMask(mParentAsteroid.VisibilityMask);

            // if the surface root is still growing then update it
            // or update the tree
            if (mSurfaceNode != null)
                mSurfaceNode.Owner = Owner;

            // Root phase: the root updates until it reports it has finished. Barrenness is checked
            // before that update. When the root finishes on a barren asteroid owned by someone
            // else, the asteroid changes to this owner with a capture fanfare.
            if (mRootGrowing)
            {
                bool barrenAsteroid = mParentAsteroid.IsBarren();
                mRootGrowing = false;
                if (mSurfaceNode != null)
                    mRootGrowing = mSurfaceNode.Update(time, mParentAsteroid.Position);
                if (!mRootGrowing)
                {
                    if (barrenAsteroid && mParentAsteroid.Owner != mOwner)
                    {
                        int oldOwner = mParentAsteroid.Owner;
                        mParentAsteroid.ChangeOwner(mOwner);
                        mParentAsteroid.PerformCaptureFanfare(oldOwner);
                    }
                }
            }
            else
            {
                // Age is added only until it passes the threshold. Below MaxLevel, passing it
                // levels up and resets age. At MaxLevel, it expands the tree once more and then
                // stops counting.
                if (mAge <= mNextLevelAge)
                {
                    mAge += time;

                    if (mAge > mNextLevelAge)
                    {
                        if (mLevel < MaxLevel)
                            LevelUp();
                        else if (mLevel == MaxLevel)
                            mTree.Expand(mNextLevelAge);
                    }
                }
                // Position is recomputed every frame so the structure and its tree turn with the
                // asteroid.
                Vector3f position = mParentAsteroid.Position;
                float angle = mParentAsteroid.Rotation + mPolarCoords.X;
                position.X += (float)System.Math.Cos(angle) * mPolarCoords.Y;
                position.Y += (float)System.Math.Sin(angle) * mPolarCoords.Y;
                Position = position;
                mTree.Position = position;
                mTree.Angle = angle;
                mTree.Update(time);
            }
            base.Update(time);
        }

        public override void Render(float scale)
        {
            if (!IsVisible()) return;

            base.Render(scale);

            if (mGame.DebugInfo > 0)
            {
                // In debug mode the level number is drawn at 4/scale so it keeps a steady size on
                // screen.
                Game.Font.BatchString(mLevel.ToString(), Position, new ColorF(0.2f, 0.2f, 0.2f, 1.0f), false, 4f / scale);
            }

            mTree.Render(scale);            
        }



        public void DrawInfo(Point P)
        {
            Game.Font.PrintString(mLevel.ToString(), P.X, P.Y, Color.DarkGreen);

        }
        #endregion

        /// <summary>
        /// called when the game is over and we are clicking around on structures
        /// </summary>
        public override void Select()
        {
        }



        /// <summary>
        ///  upgrades the structure to a higher level
        /// </summary>
        protected virtual void LevelUp()
        {
            // The time spent in the finished level is banked into mAgeSum before age resets, so
            // TotalAge keeps growing across levels.
            mLevel++;
            mAgeSum += mAge;
            mAge = 0;
            GetNextLevelAge();

            mTree.Expand(mNextLevelAge);

        }
        protected abstract void CreateGrowth();

        protected virtual void GetNextLevelAge()
        {
            switch (mLevel)
            {
                case 1:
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
                default:
                    mNextLevelAge = Globals.Structures.LevelTime1;
                    break;
            }
        }

        /// <summary>
        /// destroys the structure
        /// </summary>
        void Destroy()
        {
            // A structure still growing its root also removes that root's node from the asteroid.
            if (mRootGrowing)
            {
                mParentAsteroid.RemoveSurfaceNode(mSurfaceNode);
                mSurfaceNode = null;
            }

            DestroyGrowth();

            mParentAsteroid.Structures.Remove(this);
            Active = false;
        }

        public void AttackedBy(Agent a)
        {
            // Damage applies only when the attacker's owner differs from the asteroid's owner.
            // Every such hit also shakes the tree.
            if (a.Owner != mParentAsteroid.Owner)
            {
                float damage = a.Damage;
                mTree.PerturbBase();
                float damageMultiplier = GetDamageMultiplier();

                if (damageMultiplier < 0)
                    throw new Exception("wrong numbers!!!");

                mCurrentEnergy -= damage * damageMultiplier;

                // Energy has to fall below zero, not just reach it, for the structure to be
                // destroyed.
                if (mCurrentEnergy < 0) 
                    Destroy();
            }
        }

        /// <summary>
        /// returns the amount a minion use will damage the structure
        /// </summary>
        /// <returns></returns>
        protected virtual float GetDamageMultiplier()
        {
            // At TotalAge 0 the result is MinDamage, and it falls with age toward MinDamage -
            // |MaxDamage - MinDamage|. For example, with MinDamage 1, MaxDamage 0.2, DamagePower 1
            // and half of MaxTotalAge, it gives 1 - 0.8*0.5 = 0.6.
            return Globals.Structures.MinDamage - System.Math.Abs(Globals.Structures.MaxDamage - Globals.Structures.MinDamage) * (float)System.Math.Pow(System.Math.Min(TotalAge, MaxTotalAge) / MaxTotalAge, Globals.Structures.DamagePower);
        }

        protected abstract void DestroyGrowth();
    }
}
