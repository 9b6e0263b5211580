/*
 * Defensive structure that launches missiles from its tree. Reload time comes from the Speed
 * attribute. Each Update drops tracked missiles that are inactive or now belong to another
 * asteroid, then counts the timer down; when it expires and an enemy target exists, the structure
 * fires if the level's ammo cap allows. A missile starts at a random grown leaf of the defense
 * tree, which then regrows, and flies toward a point 500 units out along a jittered leaf angle.
 * Leveling up adds a sound and a burst of particles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalromex.Maths;
using Jalromex.Core;
using Jalromex.Audio;

namespace ProcGenGame
{
    class StructureDefense : Structure
    {

        private DeferredList<Missile> mMissiles = new DeferredList<Missile>();
        private float mTimer;
        private float mReloadTime;

        public StructureDefense(Vector3f position, float angle, Asteroid parent, RootNode SurfaceNode)
		    : base(position, angle, parent, SurfaceNode)
        {
            // Reload time interpolates between ReloadMin and ReloadMax by Speed raised to
            // ReloadPowerRule.
            mReloadTime = (Globals.Missiles.ReloadMin) + (float)Math.Pow((double)mAttributes.Speed, (double)Globals.Missiles.ReloadPowerRule) * ((Globals.Missiles.ReloadMax) - (Globals.Missiles.ReloadMin));
         
        }

		public override void Update(float time)
		{
		    foreach (Missile m in mMissiles)
		    {
		        // Removal is requested during the loop and ProcessDeferred runs afterwards, so
		        // Count in Fire sees the pruned list.
		        if (m.ParentAsteroid != mParentAsteroid || m.Active == false)
		        {
		            mMissiles.RemoveDeferred(m);
		        }
		    }

		    mMissiles.ProcessDeferred();

		    mTimer -= time;
		    // mTimer starts at 0, so the first Update checks for a target at once. The timer
		    // resets even when no target is found, so the next check waits a full reload.
		    if (mTimer < 0)
		    {
		        mTimer = mReloadTime;
		        Agent target = Missile.FindTarget(mParentAsteroid.Owner, mParentAsteroid);
		        if (target != null)
		        {
		            Fire();
		        }
		    }
		
		    base.Update(time);
		}

		private void Fire()
		{
		    int numAvailable;
		    switch (mLevel)
		    {
		        // Level 0, reachable while still digging, falls through default to the level-1
		        // ammo count.
		        case 1:
                default:
                    numAvailable = Globals.Missiles.AmmoAvailable1;
		            break;
		        case 2:
		            numAvailable = Globals.Missiles.AmmoAvailable2;
		            break;
		        case 3:
		            numAvailable = Globals.Missiles.AmmoAvailable3;
		            break;
		        case 4:
		            numAvailable = Globals.Missiles.AmmoAvailable4;
		            break;
		    }
		    if(mMissiles.Count < numAvailable)
		    {
		        SpawnMissile();
		    }
		}

		private void SpawnMissile()
		{
		    Vector3f start = Position;
		    float targangle = mParentAsteroid.Rotation + mPolarCoords.X;

            TreeDefense t = (TreeDefense)mTree;
            TreeWalkerMissileFinder w = new TreeWalkerMissileFinder(t.Base);
            w.Walk();

            List<TreeDefenseLeaf> l = w.Result;
            List<TreeDefenseLeaf> l2 = new List<TreeDefenseLeaf>();

            foreach (TreeDefenseLeaf tdl in l)
            {
                if (tdl.FinishedGrowing)
                {
                    l2.Add(tdl);
                }
            }


            // If no leaf has finished growing, any leaf is chosen. With no leaves at all, the
            // missile starts from the structure's own position and surface angle.
            if (l2.Count == 0 && l.Count > 0)
            {
                int i = Game.GameRandom.Next() % l.Count;
                l2.Add(l[i]);
            }

            if (l2.Count > 0)
            {
                int i = Game.GameRandom.Next() % l2.Count;
                TreeDefenseLeaf t1 = l2[i];
                targangle = t1.CurrentAngle;
                start = t1.Start;
                // The used leaf restarts from length 0, with a growth time that scales with the
                // number of candidates: reload 2 and three leaves give 2*3-1 = 5.
                t1.CurrentLength = 0;
                float time = mReloadTime * l2.Count;
                time -= 1;
                t1.SetGrowthTime(time);



            }

            float angle = targangle;
            {

                // The pool may return null, and then no missile is launched.
                Missile m = mGame.Missiles.Get(mAttributes);
                if (m != null)
                {
                    m.FacingAngle = angle;
                    // Facing uses the leaf angle, but the flight target is offset by a random
                    // amount in [-1, 1) radians.
                    angle += (-0.5f + (float)Game.GameRandom.NextDouble()) * 2;
                    m.Target = start + new Vector3f((float)Math.Cos(angle), (float)Math.Sin(angle), 0) * 500f;
                    m.Position = start;
                    m.ParentAsteroid = mParentAsteroid;
                    m.Owner = mParentAsteroid.Owner;
                    m.Set(mLevel);
                    mMissiles.Add(m);
                    // OnScreen is true only if Render ran since the last Update.
                    if (OnScreen)
                    {
                        PlayLaunchSound();
                    }
                }
            }
		}

		protected override void LevelUp()
		{
		    // The base runs first, so mLevel already holds the new level when it scales particle
		    // speed.
		    base.LevelUp();
		    if (mParentAsteroid.IsVisible())
		    {
		        if (OnScreen)
		        {
		            PlaySound();
		        }
		        for (int i = 0; i < 5; i++)
		        {
		            // Five particles spread within half a radian either side of the surface
		            // direction, each with a per-index faction colour.
		            var a = mParentAsteroid.Rotation + mPolarCoords.X + (float)(Game.GameRandom.NextDouble() - 0.5f);
		            var speed = (30f + (float)Game.GameRandom.NextDouble() * 30) * mLevel;
                    ColorF col = ColonyGame.GetFactionColour((int)mParentAsteroid.Owner, i);

		            mGame.Particle(
		                ParticleType.Spot,
		                Position,
		                new Vector3f((float)Math.Cos(a) * speed,
		                    (float)Math.Sin(a) * speed, 0),
		                col,col
		                );
		        }
		    }
		}

		public void PlaySound()
		{
		    if (!mParentAsteroid.IsVisible())
		    {
		        return;
		    }
		    // Widens the zoom range over which the sound fades in to 0.1–3, before GetSoundVolumes
		    // reads it.
		    mMinSoundScale = 0.1f;
		    mMaxSoundScale = 3f;

		    int left = 0;
		    int right = 0;
		    int total = 0;
		    GetSoundVolumes(ref left, ref right, ref total, Globals.Structures.SoundVolume);

		    if (total > 0)
		    {
		        // Level 1 plays "tree0"; the file index is capped at 4.
		        int filelevel = Math.Min(mLevel - 1, 4);

		        string filename = "tree" + filelevel;
		        Game.Instance.TreeSounds.PlaySound(filename, total, left, right);
		    }
		}

		public void PlayLaunchSound()
		{
		    if (!mParentAsteroid.IsVisible())
		    {
		        return;
		    }
		    mMinSoundScale = 0.1f;
		    mMaxSoundScale = 3f;

		    int left = 0;
		    int right = 0;
		    int total = 0;
		    // The launch sound uses a fixed maximum volume of 255.
		    GetSoundVolumes(ref left, ref right, ref total, 255);

		    if (total > 0)
		    {
		        Game.Instance.LaunchSounds.PlaySound("missile_launch", total, left, right);
		    }

		}

		/// <summary>
		/// This gets called from the base constructor once the parent asteroid and polar coordinates have been set
		/// </summary>
        protected override void CreateGrowth()
        {
            // Set the tree's base location to the position of the asteroid,
            // then move it out to where the structure should be
            Vector3f pos = mParentAsteroid.Position;
            float startAngle = mParentAsteroid.Rotation + mPolarCoords.X;
            pos.X += (float)(Math.Cos(startAngle) * mPolarCoords.Y);
            pos.Y += (float)(Math.Sin(startAngle) * mPolarCoords.Y);

            // The tree gets MaxTotalAge as its full growth span.
            mTree = new TreeDefense(mSeed, startAngle, pos, MaxTotalAge, mParentAsteroid);
        }

        protected override void DestroyGrowth()
        {  
            // The tree is destroyed only when the structure is visible to the rendering mask;
            // otherwise it is left as is.
            if (IsVisible())
            {
                TreeDefense t = (TreeDefense)mTree;
                TreeDestroyer td = new TreeDestroyer(t.Base, mParentAsteroid.Owner);
                td.Walk();
            }
        }
    }
}
