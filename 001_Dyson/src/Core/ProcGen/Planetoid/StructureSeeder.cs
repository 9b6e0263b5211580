/*
 * A structure that, from level 1 on, spawns agents for its asteroid's owner from the leaves of its
 * seeder tree. Update counts down a spawn timer whose reload value depends on the level, and
 * TrySpawnAgent spawns only when the asteroid allows another agent for its owner. SpawnAgent picks
 * a leaf, restarts that leaf's growth and places a pooled agent at the leaf's start. LevelUp adds
 * sound and a burst of faction-coloured particles when the asteroid is visible. CreateGrowth
 * builds the TreeSeeder that SpawnAgent and DestroyGrowth cast mTree to.
 */
using System;
using System.Collections.Generic;
using Jalromex.Maths;
using Jalromex.Core;
using Jalromex.Drawing;

namespace ProcGenGame
{
    class StructureSeeder : Structure
    {
        /// <summary>
        /// Counts down only once mLevel is above 0.
        /// </summary>
        private float mSpawnTimer = Globals.Structures.SpawnTime1;

        public StructureSeeder(Vector3f position, float angle, Asteroid parent, RootNode SurfaceNode)
            : base(position, angle, parent, SurfaceNode)
        {
        }

        public override void Update(float time)
        {
            base.Update(time);

            if (mLevel > 0)
            {
                mSpawnTimer -= time;

                if (mSpawnTimer < 0)
                {
                    // Levels 2 to 4 have their own periods; level 1 and every other value use
                    // SpawnTime1. The timer reloads before the spawn attempt, so a refused spawn
                    // still waits a full period.
                    switch (mLevel)
                    {
                        case 2: mSpawnTimer = Globals.Structures.SpawnTime2; break;
                        case 3: mSpawnTimer = Globals.Structures.SpawnTime3; break;
                        case 4: mSpawnTimer = Globals.Structures.SpawnTime4; break;
                        default: mSpawnTimer = Globals.Structures.SpawnTime1; break;
                    }
                    TrySpawnAgent();
                }
            }
        }

        public bool TrySpawnAgent()
        {
            if (mParentAsteroid.CanSpawnAgent(mParentAsteroid.Owner) == true)
            {
                this.SpawnAgent();
                return true;
            }
            return false;
        }

        public void SpawnAgent()
        {
            TreeSeeder seeder = (TreeSeeder)mTree;
            TreeWalkerLeafFinder walker = new TreeWalkerLeafFinder(seeder.Base);
            walker.Walk();

            List<TreeLeaf> leaves = walker.Result;
            List<TreeLeaf> challeaves = new List<TreeLeaf>();

            // Fully grown leaves are preferred. If none are grown, one random leaf from all of
            // them is used. With no leaves at all, the agent starts at the structure's own
            // position.
            foreach(TreeLeaf tl in leaves)
                if (tl.FinishedGrowing)
                    challeaves.Add(tl);

            if (challeaves.Count == 0 && leaves.Count > 0)
            {
                // Next() is never negative, so the modulo gives a valid index.
                int leafpick = Game.GameRandom.Next() % leaves.Count;
                challeaves.Add(leaves[leafpick]);
            }

            Vector3f leafending = Position;

            float angle = mParentAsteroid.Rotation + mPolarCoords.X;

            if (challeaves.Count > 0)
            {
                int challeaf = Game.GameRandom.Next() % challeaves.Count;
                TreeLeaf t = challeaves[challeaf];

                angle = t.CurrentAngle;
                leafending = t.Start;

                t.CurrentLength = 0;

                // mSpawnTimer has already been reloaded by Update, so the leaf regrows over the
                // next period times the number of grown leaves, minus 1; e.g. period 4 with 3
                // grown leaves gives 11.
                float tts = mSpawnTimer * challeaves.Count;
                tts--;

                t.SetGrowthTime(tts);
            }

            // If no agent is returned, nothing spawns, but the chosen leaf has already been cut
            // back.
            Agent ag = mGame.GetAgent(Attribs);

            if (ag != null)
            {
                ag.Activate(mParentAsteroid, mParentAsteroid.Owner);
                ag.Position = leafending;
                // The agent faces opposite to the leaf's angle.
                ag.FacingAngle = angle + Globals.FloatPi;
            }
        }

        protected override void LevelUp()
        {
            // Runs first, so the sound pick and particle speed below use the new level.
            base.LevelUp();

            if (mParentAsteroid.IsVisible())
            {
                if (OnScreen)
                    PlaySound();

                // add a splash of faction colour for effect
                for (int i = 0; i < 5; i++)
                {
                    float angle = mParentAsteroid.Rotation + mPolarCoords.X + ((float)Game.GameRandom.NextDouble() - 0.5f);
                    // Example: level 2 with a random value of 0.5 gives (30 + 15) * 2 = 90; the
                    // angle is jittered by up to half a radian each way.
                    float speed = (30 + (float)Game.GameRandom.NextDouble() * 30) * mLevel;

                    ColorF c = ColonyGame.GetFactionColour(mParentAsteroid.Owner, i);

                    mGame.Particle(ParticleType.Spot, Position, new Vector3f((float)Math.Cos(angle) * speed,
                        (float)Math.Sin(angle) * speed, 0), c, c);
                }
            }
        }

        public void PlaySound()
        {
            mMinSoundScale = 0.1f;
            mMaxSoundScale = 3.0f;

            int vol = 0, pan = 0, dist = 0;

            // The sound scale limits are set before GetSoundVolumes, which fills vol, pan and
            // dist.
            GetSoundVolumes(ref vol, ref pan, ref dist, Globals.Structures.SoundVolume);
    
            if (dist > 0)
            {
                int down = mLevel - 1, up = mLevel + 1;

                if (down < 0)
                    down = 0;
                if (up > 5)
                    up = 5;

                // Level 1 plays "tree0" and level 5 and above all play "tree4".
                int pick = Math.Min(mLevel - 1, 4);

                Game.Instance.TreeSounds.PlaySound("tree" + pick, dist, vol, pan);
            }
        }

        protected override void CreateGrowth()
        {
            // Get spawn position
            Vector3f pos = mParentAsteroid.Position;
            // mPolarCoords.X is an angle offset added to the asteroid's rotation and
            // mPolarCoords.Y a distance from its centre; e.g. angle 0 and distance 50 put the tree
            // 50 units along +X.
            float ang = mParentAsteroid.Rotation + mPolarCoords.X;
            pos.X += (float)(Math.Cos(ang) * mPolarCoords.Y);
            pos.Y += (float)(Math.Sin(ang) * mPolarCoords.Y);
            mTree = new TreeSeeder(mSeed, ang, pos, MaxTotalAge, true, mParentAsteroid);
        }

        protected override void DestroyGrowth()
        {
            // The destroyer walk runs only while the structure is visible.
            if (IsVisible())
            {
                TreeSeeder seeder = (TreeSeeder)mTree;
                TreeDestroyer test = new TreeDestroyer(seeder.Base, mParentAsteroid.Owner);
                test.Walk();
            }
        }
    }
}
