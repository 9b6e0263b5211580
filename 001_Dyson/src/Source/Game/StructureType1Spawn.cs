/*
 * Defines a StructureType1 that, once grown past iteration 0, periodically plays a sound with a
 * burst of particles and spawns agents for its asteroid's owner. The constructor reads tuning
 * values from the structures settings into static fields that every instance shares, and the
 * spawn-time table is read only once. Update runs two countdowns: a random sound interval, and a
 * spawn interval that gets shorter as the growth iteration rises. It then hands over to the base
 * Update.
 */
namespace ProcGenGame
{
    using System;
    using SdlDotNet.Core;
    using Jalromex.Core;

    class Type1Spawn : StructureType1
    {
        private float mSpawnTimer = 0.0f;
        /// <summary>
        /// Seconds until the next sound and particle burst; ResetSoundTimer sets it before the
        /// first Update.
        /// </summary>
        private float mSoundTimer = -1.0f;

        public Type1Spawn(ColonyGame game, Vector position, float angle, Asteroid parent, RootNode surfacenode)
            : base(game, position, angle, parent, surfacenode)
        {
            // Every constructor rewrites these statics, so the values read most recently apply to
            // all instances.
            mGrowthRate1 = ColonyGame.GetSetting("structures", "GrowthRate1", 0.5f);
            mGrowthRate2 = ColonyGame.GetSetting("structures", "GrowthRate2", 0.1f);
            mGrowthRate3 = ColonyGame.GetSetting("structures", "GrowthRate3", 0.07f);
            mGrowthRate4 = ColonyGame.GetSetting("structures", "GrowthRate4", 0.03f);
            mMinSoundTime = ColonyGame.GetSetting("structures", "MinSoundTime", 15.0f);
            mMaxSoundTime = ColonyGame.GetSetting("structures", "MaxSoundTime", 100.0f);
            mSoundVolume = ColonyGame.GetSettingInt("structures", "SoundVolume", 20);

           mSpawnTimer = 0.0f;

            float[] Probabilities = 
            { 
                mGrowthRate1, 
                mGrowthRate2, 
                mGrowthRate3, 
                mGrowthRate4 
            };


            // Growth starts from X, which expands into three branches (straight, +, -), each
            // ending in X, while every F doubles.
            mGrowth = new Growth(this, 0.10f, Probabilities, "X");
            mGrowth.AddRule('X', "FF=[FX][+FX][-FX]");
            mGrowth.AddRule('F', "FF");

            mGrowth.TargetIteration = 4;
            mGrowth.IterationCap = 4;

            // Faster asteroids narrow the branch angle and more energetic ones lengthen the step:
            // a Speed of 1 takes 0.2 off an angle drawn from [0.5, 0.6).
            mGrowth.Angle = (float)(Game.r.NextDouble() * 0.1f) + 0.50f - mParentAsteroid.Attribs.Speed * 0.2f;
            mGrowth.Distance = (float)(Game.r.NextDouble() * 0.1) + 1.90f + mParentAsteroid.Attribs.Energy * 1.6f; 

            if (mSpawnTime == null)
            {
                mSpawnTime = new float[4];
                mSpawnTime[0] = ColonyGame.GetSettingInt("structures", "spawntime1", 30); 
                mSpawnTime[1] = ColonyGame.GetSettingInt("structures", "spawntime2", 25); 
                mSpawnTime[2] = ColonyGame.GetSettingInt("structures", "spawntime3", 15); 
                mSpawnTime[3] = ColonyGame.GetSettingInt("structures", "spawntime4", 3); 
            }

            ResetSoundTimer();        
        }

        private void ResetSoundTimer()
        {
            // The interval is uniform in [min, max); with the default settings of 15 and 100, a
            // draw of 0.5 gives 57.5 seconds.
            mSoundTimer = mMinSoundTime + (float)Game.r.NextDouble() * (mMaxSoundTime - mMinSoundTime);
        }

        public override void Update(float time)
        {
            if (mGrowth.Iteration > 0)
            {
                // Both countdowns run only once the growth has reached iteration 1.
                mSoundTimer -= time;

                if (mSoundTimer < 0.0f)
                {
                    ResetSoundTimer();

                    if (!mParentAsteroid.Masked)
                    {
                        if (OnScreen)
                        {
                            PlaySound();
                        }

                        // Five particles fan out up to half a radian either side of the direction
                        // from the asteroid to the structure. They move faster at higher
                        // iterations: iteration 2 gives speeds of 60 to 120.
                        for (int i = 0; i < 5; i++)
                        {
                            float angle = mParentAsteroid.Rotation + mPolarCoords.X + ((float)Game.r.NextDouble() - 0.5f);
                            float speed = (30 + (float)Game.r.NextDouble() * 30) * mGrowth.Iteration;
                            ColorF col = ColonyGame.GetFactionColour(mParentAsteroid.Owner, i);
                            mGame.Particle(ParticleType.Spot, Position, new Vector((float)(Math.Sin(angle)) * speed, (float)(Math.Cos(angle)) * speed, 0.0f), col, col);
                        }
                    }
                }

                mSpawnTimer -= time;

                if (mSpawnTimer < 0.0f)
                {
                    // Iterations 1 to 4 select spawntime1 to spawntime4, so with the defaults a
                    // fully grown structure spawns every 3 seconds. The timer starts at 0, so the
                    // first spawn check fires on the first eligible Update.
                    mSpawnTimer = mSpawnTime[mGrowth.Iteration - 1];

                    if (mParentAsteroid.CanSpawnAgent(mParentAsteroid.Owner))
                    {
                        Agent a = mGame.GetAgent();

                        // GetAgent may return null, in which case this spawn is skipped until the
                        // next interval.
                        if (a != null)
                        {
                            // The agent copies this structure's attribs before it activates at the
                            // structure's position.
                            a.Attribs.Set(Attribs);
                            a.Activate(Position, mParentAsteroid.Owner);
                        }
                    }
                }
            }

            base.Update(time);
        }

        protected override void LevelUp()
        {
            base.LevelUp(); 
        }

        public void PlaySound()
        {
            float maxvolume = (float)mSoundVolume;
            float scale = mGame.Camera.Scale;

            float scalemult = 1.0f;

            // Volume scales linearly from 0 at camera scale 0.1 to full at 3.0, so a scale of 1.55
            // gives half, which is 10 with the default volume of 20.
            if (scale < 0.1f || !OnScreen)
            {
                scalemult = 0.0f;
            }
            else
            {
                if (scale < 3.0f)
                {
                    float scaleWidth = 3.0f - 0.1f;
                    float distFromStart = scale - 0.1f;
                    float scaled = distFromStart / scaleWidth;
                    scalemult = scaled;
                }
            }

            int vol = (int)(maxvolume * scalemult);

            // The sound is chosen near the iteration: Next excludes upper, so iteration 2 plays
            // tree1 or tree2 and iteration 0 plays tree0.
            int index = mGrowth.Iteration - 1;
            int upper = mGrowth.Iteration + 1;

            if (index < 0) index = 0;
            if (upper > 5) upper = 5;

            int px = 0;
            int py = 0;

            GetPanning(ref px, ref py, 255.0f);

            Game.Instance.TreeSounds.PlaySound("tree" + Game.r.Next(index, upper), vol, px, py);
        }

        static float mGrowthRate1 = 0.0f;
        static float mGrowthRate2 = 0.0f;
        static float mGrowthRate3 = 0.0f;
        static float mGrowthRate4 = 0.0f;

        /// <summary>
        /// Seconds between spawns, indexed by iteration minus one and loaded once for all
        /// instances.
        /// </summary>
        static float[] mSpawnTime = null;

        static float mMinSoundTime = 5.0f;
        static float mMaxSoundTime = 25.0f;

        static int mSoundVolume = 25;
    }
}
