/*
 * Runs a defensive structure on an asteroid that launches missiles from its tree's leaves while an
 * enemy target exists. Each Update first drops missiles that have left this asteroid or gone
 * inactive, then counts down a reload timer and calls Fire when Missile.FindTarget returns an
 * agent. Fire caps live missiles by level, and SpawnMissile picks a leaf from the defense tree,
 * resets its growth and launches from its tip. The remaining overrides supply level times, health,
 * regeneration, the damage multiplier, level-up effects, sounds and a particle burst when the
 * growth is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalromex.Maths;
using Jalromex.Core;

namespace Dyson
{
    /// <summary>
    /// A defensive Structure that belongs to an Asteroid and fires missiles at enemy Agents.
    /// </summary>
    class StructureDefense : Structure
    {
        #region Constructor and Eggbox methods

        /// <summary>
        /// Structure constructor
        /// </summary>
        /// <param name="position">World position</param>
        /// <param name="angle">World angle</param>
        /// <param name="parent">Parent Asteroid</param>
        /// <param name="owner">Faction index that owns this Asteroid</param>
        public StructureDefense(Vector3f position, float angle, Asteroid parent, int owner, RootNode SurfaceNode)
            : base(position, angle, parent, owner, SurfaceNode)
        {
            // Interpolates from ReloadMin to ReloadMax by Speed raised to ReloadPowerRule, so
            // Speed 0 gives ReloadMin and Speed 1 gives ReloadMax. With Min 1, Max 5, power 2 and
            // Speed 0.5 it gives 1 + 0.25 * 4 = 2.
            mReloadTime = Globals.Missiles.ReloadMin + (float)System.Math.Pow(this.mAttributes.Speed, Globals.Missiles.ReloadPowerRule) * (Globals.Missiles.ReloadMax - Globals.Missiles.ReloadMin);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Update this Structure on the planetary surface.
        /// </summary>
        /// <param name="time">Time elapsed since the last update</param>
        public override void Update(float time)
        {
            // Removals are queued and only applied by ProcessDeferred after the loop, so the list
            // is not changed while it is being enumerated.
            foreach (Missile m in mMissiles)
            {
                // A missile only counts against this structure's ammo while it is still active and
                // still belongs to this asteroid.
                if (m.ParentAsteroid != this.mParentAsteroid || m.Active == false)
                {
                    mMissiles.RemoveDeferred(m);
                }
            }
            mMissiles.ProcessDeferred();

            // mTimer starts at zero, so the first Update with a positive time already runs a
            // target check.
            mTimer -= time;
            if (mTimer < 0)
            {
                // The timer is reset whether or not a target is found, so the target check runs
                // once per reload period rather than every frame.
                mTimer = mReloadTime;

                // The returned agent is only tested for null; the missile's direction comes from
                // the chosen leaf, not from this agent.
                Agent closest = Missile.FindTarget(Owner, mParentAsteroid);
                if (closest != null)
                {
                    Fire();
                }
            }

            base.Update(time);
        }

        #endregion

        #region Private methods

        private void Fire()
        {
            int AmmoAvailable = 0;
            // Any level other than 2, 3 or 4 falls through to the level 1 ammo count.
            switch (mLevel)
            {
                case 1:
                default: AmmoAvailable = Globals.Missiles.AmmoAvailable1; break;
                case 2: AmmoAvailable = Globals.Missiles.AmmoAvailable2; break;
                case 3: AmmoAvailable = Globals.Missiles.AmmoAvailable3; break;
                case 4: AmmoAvailable = Globals.Missiles.AmmoAvailable4; break;
            }

            // When the live-missile count has reached the cap, this reload period passes without a
            // launch.
            if (mMissiles.Count < AmmoAvailable)
            {
                SpawnMissile();
            }
        }

        private void SpawnMissile()
        {
            TreeDefense tree = (TreeDefense)Tree;
            // The walker collects the defense leaves reachable from the tree's base element.
            TreeWalkerMissileFinder walker = new TreeWalkerMissileFinder(tree.Base);
            walker.Walk();
            List<TreeDefenseLeaf> result = walker.Result;

            // Fully grown leaves are preferred as launch points.
            List<TreeDefenseLeaf> goodList = new List<TreeDefenseLeaf>();
            foreach (TreeDefenseLeaf l in result)
            {
                if (l.FinishedGrowing)
                {
                    goodList.Add(l);
                }
            }

            // When no leaf has finished growing, one leaf is picked at random anyway, so a launch
            // still ejects a leaf.
            if (goodList.Count == 0 && result.Count > 0)
            {
                // Next() is non-negative, so the modulo gives an index from 0 to Count - 1.
                int index = Game.GameRandom.Next() % result.Count;
                goodList.Add(result[index]);
            }

            // These defaults are used only when the tree has no leaves: launch from the
            // structure's position along its surface angle.
            Vector3f src = Position;
            float angle = mParentAsteroid.Rotation + this.mPolarCoords.X;

            // Eject the leaf
            if (goodList.Count > 0)
            {
                int index = Game.GameRandom.Next() % goodList.Count;
                TreeDefenseLeaf retLeaf = goodList[index];
                angle = retLeaf.CurrentAngle;
                src = retLeaf.Start;
                // Zeroing the length makes the leaf regrow from nothing.
                retLeaf.CurrentLength = 0f;

                // Regrowth time scales with the number of candidate leaves, minus one second:
                // reload 2 with 3 grown leaves gives 6 - 1 = 5.
                float t = mReloadTime * goodList.Count;
                t--; // This defines the minimum time taken to regrow the leaf, so we can shoot missiles more often
                retLeaf.SetGrowthTime(t);
            }

            // Fire the missile
            float facingAngle = angle;
            // Get can return null, in which case nothing is launched, although the leaf above has
            // already been reset.
            Missile m = mGame.Missiles.Get(mAttributes);
            if (m != null)
            {
                // FacingAngle keeps the unjittered leaf angle, while the target direction below is
                // jittered by up to one radian either way.
                m.FacingAngle = facingAngle;
                facingAngle += ((-0.5f + (float)Game.GameRandom.NextDouble()) * 2f);
                // The target is a point 500 units from the launch point along the jittered
                // direction.
                m.Target = src + new Vector3f((float)System.Math.Cos(facingAngle), (float)System.Math.Sin(facingAngle), 0) * 500f;
                m.Position = src;
                m.ParentAsteroid = mParentAsteroid;
                m.Owner = this.Owner;
                m.Set(mLevel);
                // Tracked so that Update can prune it and Fire can count it against the ammo cap.
                mMissiles.Add(m);

                if (OnScreen)
                {
                    PlayLaunchSound();
                }
            }
        }

        protected override void LevelUp()
        {
            base.LevelUp();

            // All level-up effects are skipped when the asteroid is not visible.
            if (mParentAsteroid.IsVisible())
            {
                if (OnScreen)
                {
                    PlaySound();
                }

                // Emits five spot particles outward along the structure's surface angle, spread by
                // up to half a radian; speed is 30 to 60 times the level, so level 3 gives 90 to
                // 180.
                for (int i = 0; i < 5; ++i)
                {
                    float angle = mParentAsteroid.Rotation + this.mPolarCoords.X + ((float)Game.GameRandom.NextDouble() - 0.5f);
                    float v = 30 + (float)Game.GameRandom.NextDouble() * 30;
                    v *= mLevel;
                    ColorF spotColour = ColonyGame.GetFactionColour(this.Owner, i);
                    mGame.Particle(ParticleType.Spot, Position, new Vector3f((float)Math.Cos(angle) * v, (float)Math.Sin(angle) * v, 0), spotColour, spotColour);
                }
            }
        }

        public void PlaySound()
        {
            if (!mParentAsteroid.IsVisible())
            {
                return;
            }

            // The sound scale range is set before GetSoundVolumes computes the left, right and
            // overall volumes.
            mMinSoundScale = 0.1f;
            mMaxSoundScale = 3.0f;
            int l = 0, r = 0, vol = 0;
            GetSoundVolumes(ref l, ref r, ref vol, Globals.Structures.SoundVolume);
            if (vol > 0)
            {
                // Picks sound "tree0" for level 1, up to "tree4"; levels above 5 still map to
                // "tree4".
                int type = Math.Min(mLevel - 1, 4);

                Game.Instance.TreeSounds.PlaySound("tree" + type, vol, l, r);
            }
        }

        public void PlayLaunchSound()
        {
            if (!mParentAsteroid.IsVisible())
            {
                return;
            }

            mMinSoundScale = 0.1f;
            mMaxSoundScale = 3.0f;
            int l = 0, r = 0, vol = 0;
            // Uses a fixed base volume of 255 instead of the structure sound volume used by
            // PlaySound.
            GetSoundVolumes(ref l, ref r, ref vol, 255f);
            if (vol > 0)
            {
                Game.Instance.LaunchSounds.PlaySound("missile_launch", vol, l, r);
            }
        }

        protected override void CreateGrowth()
        {
            // Places the tree root at the asteroid centre plus a polar offset: the angle is the
            // asteroid rotation plus mPolarCoords.X, and the radius is mPolarCoords.Y.
            Vector3f pos = mParentAsteroid.Position;
            float angle = mParentAsteroid.Rotation + this.mPolarCoords.X;
            pos.X += (float)(Math.Cos(angle) * this.mPolarCoords.Y);
            pos.Y += (float)(Math.Sin(angle) * this.mPolarCoords.Y);
            mTree = new TreeDefense(mSeed, angle, pos, MaxTotalAge, mParentAsteroid);
        }

        protected override void DestroyGrowth()
        {
            // The particle burst along every tree element only happens when the structure is
            // visible.
            if (IsVisible())
            {
                TreeDefense d = (TreeDefense)Tree;
                TreeDestroyer t = new TreeDestroyer(d.Base, this.Owner);
                t.Walk();
            }
        }

        protected override void Regen(float time)
        {
            // Energy grows linearly with elapsed time and is clamped at MaxEnergy.
            mCurrentEnergy += time * Globals.StructuresDefense.RegenRate;
            if (mCurrentEnergy > MaxEnergy)
            {
                mCurrentEnergy = MaxEnergy;
            }
        }

        protected override void GetNextLevelAge()
        {
            // Levels other than 2, 3 and 4 use the level 1 time.
            switch (mLevel)
            {
                case 1:
                default:
                    mNextLevelAge = Globals.StructuresDefense.LevelTime1;
                    break;
                case 2:
                    mNextLevelAge = Globals.StructuresDefense.LevelTime2;
                    break;
                case 3:
                    mNextLevelAge = Globals.StructuresDefense.LevelTime3;
                    break;
                case 4:
                    mNextLevelAge = Globals.StructuresDefense.LevelTime4;
                    break;
            }
        }

        protected override float GetDamageMultiplier()
        {
            // Starts at MinDamage at age zero and subtracts |MaxDamage - MinDamage| scaled by the
            // age fraction raised to DamagePower. With Min 1, Max 0.5, power 1 and half age: 1 -
            // 0.5 * 0.5 = 0.75.
            return Dyson.Globals.StructuresDefense.MinDamage - Math.Abs(Dyson.Globals.StructuresDefense.MaxDamage - Dyson.Globals.StructuresDefense.MinDamage) * (float)System.Math.Pow(TotalAge / MaxTotalAge, Globals.StructuresDefense.DamagePower);
        }

        protected override float MaxTotalAge
        {
            get
            {
                // The sum of all four level durations, which is the age at which level 4
                // completes; GetDamageMultiplier uses it as the age denominator.
                return Globals.StructuresDefense.LevelTime1 + Globals.StructuresDefense.LevelTime2 + Globals.StructuresDefense.LevelTime3 + Dyson.Globals.StructuresDefense.LevelTime4;
            }
        }

        protected override void SetEnergy()
        {
            // Sets both maximum and current energy, so the structure starts at full health; Energy
            // 0 gives MinHealth and Energy 1 gives MaxHealth.
            this.mMaxEnergy = this.mCurrentEnergy = Globals.StructuresDefense.MinHealth + (float)System.Math.Pow(mAttributes.Energy, Globals.StructuresDefense.HealthPower) * (Globals.StructuresDefense.MaxHealth - Globals.StructuresDefense.MinHealth);
        }

        #endregion

        #region Members

        /// <summary>
        /// Fixed at construction from the speed attribute.
        /// </summary>
        private float mReloadTime;
        private float mTimer;
        /// <summary>
        /// Missiles launched by this structure that are still live on this asteroid.
        /// </summary>
        private DeferredList<Missile> mMissiles = new DeferredList<Missile>();

        #endregion
    }
}
