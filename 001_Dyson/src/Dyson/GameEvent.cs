/*
 * Parses a one-line script into a timed, repeating game event and runs it. The constructor reads
 * keywords for the start and end times, team, interval and action. Update, called every frame,
 * activates the event once game time passes the start and, while it is active, spawns seedlings
 * from one of the team's asteroids every interval.
 */
using System;

namespace Dyson
{
    class GameEvent
    {
        public enum Type
        {
            SpawnSeedlings
        }

        private Type mType;

        private float mStartTime;
        /// <summary>
        /// -1 stays below any non-negative start time, which Update treats as having no end.
        /// </summary>
        private float mEndTime = -1;

        private float mFrequency = 2.0f;
        private bool mStarted;
        private float mTimer;
        private int mTeam = 2;

        public GameEvent(string script)
        {
            // Tokens are split on spaces and commas and matched case-insensitively. Keywords that
            // take a value consume the next token, and unknown or empty tokens are skipped.
            // Example: "spawnseedlings every 5 after 30 until 120 team 3".
            string[] s = script.Split(" ,".ToCharArray());

            for (int i = 0, l = s.Length; i < l; i++)
            {
                switch (s[i].ToLower())
                {
                    case "after":
                    case "begin":
                        i++;
                        mStartTime = float.Parse(s[i]);
                        break;
                    case "team":
                        i++;
                        mTeam = int.Parse(s[i]);
                        break;
                    case "until":
                    case "before":
                    case "end":
                        i++;
                        mEndTime = float.Parse(s[i]);
                        break;
                    case "every":
                        i++;
                        mFrequency = float.Parse(s[i]);
                        break;
                    case "spawnseedling":
                    case "spawnseedlings":
                        mType = Type.SpawnSeedlings;
                        break;
                }
            }
        }

        public void Update(float time)
        {
            if (!mStarted)
            {
                if (Game.Instance.ColonyGame != null)
                {
                    float gameTime = (float)Game.Instance.ColonyGame.Time;
                    // Activates when game time is past the start and either before the end or the
                    // end is not after the start.
                    if (gameTime > mStartTime && (gameTime < mEndTime || mEndTime < mStartTime))
                    {
                        mStarted = true;
                    }
                }
            }
            else
            {
                // Past the end time the event deactivates, but this call still runs the action
                // once more.
                if (mEndTime > mStartTime)
                {
                    float gameTime = (float)Game.Instance.ColonyGame.Time;
                    if (gameTime > mEndTime)
                    {
                        mStarted = false;
                    }
                }

                switch (mType)
                {
                    case Type.SpawnSeedlings:
                        Empire e = Game.Instance.ColonyGame.GetEmpire(mTeam);

                        if (e != null && e.Asteroids.Count > 0)
                        {
                            // The timer only counts down while the team has asteroids. It starts
                            // at 0, so the first spawn happens on the first active update.
                            mTimer -= time;

                            if (mTimer <= 0)
                            {
                                mTimer = mFrequency;
                                // Up to ten random asteroids are tried. The first one with a
                                // seeder ends the search, but only after every seeder on that
                                // asteroid has spawned an agent.
                                for (int j = 0; j < 10; j++)
                                {
                                    int seederAsteroidIndex = Game.GameRandom.Next() % e.Asteroids.Count;
                                    for (int i = 0; i < e.Asteroids[seederAsteroidIndex].Structures.Count; i++)
                                    {
                                        if (e.Asteroids[seederAsteroidIndex].Structures[i] is StructureSeeder)
                                        {
                                            StructureSeeder seeder = (StructureSeeder)e.Asteroids[seederAsteroidIndex].Structures[i];
                                            seeder.SpawnAgent();
                                            j = 10;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
            }
        }
    }
}
