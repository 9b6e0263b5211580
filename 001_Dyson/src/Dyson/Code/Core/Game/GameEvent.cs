/*
 * Parses a short text script into a timed, repeating game event and runs it from Update. The
 * constructor reads keywords for the start time, end time, team and repeat interval. Update waits
 * until the colony game's clock passes the start time. After that, each call counts down a timer,
 * and when it runs out, the seeder structures on one random asteroid of the chosen team spawn
 * agents. Once the end time has passed, the event stops for good.
 */
using System;

namespace ProcGenGame
{
    /// <summary>
    /// Generic event script
    /// Executes script on the basis of game events
    /// </summary>

    class GameEvent
    {
        public enum Type
        {
            SpawnSeedlings
        }

        private Type mType;
        private float mStartTime;
        private bool mStarted;
        private int mTeam = 2;
        /// <summary>
        /// With the default of -1, any end time that is not greater than the start time leaves the
        /// event open-ended.
        /// </summary>
        private float mEndTime = -1;
        private float mFrequency = 2.0f;
        /// <summary>
        /// Countdown to the next spawn; it starts at 0, so the first spawn comes on the first
        /// Update after the event starts.
        /// </summary>
        private float mTimer;

        public GameEvent(string script)
        {
            // Doubled separators give empty tokens, which match no case and are skipped. A keyword
            // that takes a value must be followed by one, or the index runs past the array. For
            // example, "after 60, every 5 team 3 spawnseedlings" gives start 60, interval 5 and
            // team 3.
            var args = script.Split(" ,".ToCharArray());
            var end = args.Length;
            for (var i = 0; i < end; i++)
            {
                switch (args[i].ToLower())
                {
                    case "after":
                    case "begin":
                        i++; mStartTime = float.Parse(args[i]);
                        break;
                    case "team":
                        i++; mTeam = int.Parse(args[i]);
                        break;
                    case "until":
                    case "before":
                    case "end":
                        i++; mEndTime = float.Parse(args[i]);
                        break;
                    case "every":
                        i++; mFrequency = float.Parse(args[i]);
                        break;
                    case "spawnseedling":
                    case "spawnseedlings":
                        // SpawnSeedlings is the only type and also mType's default value, so an
                        // event spawns seedlings with or without this keyword.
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
                    var t = (float)Game.Instance.ColonyGame.Time;
                    // For example, with start 60 and the default end of -1, the test passes
                    // through mEndTime < mStartTime, so the event starts on the first Update after
                    // time 60.
                    if (t > mStartTime && (t < mEndTime || mEndTime < mStartTime))
                    {
                        mStarted = true;
                    }
                }
            }
            else
            {
                if (mEndTime > mStartTime)
                {
                    var t = (float)Game.Instance.ColonyGame.Time;
                    if (t > mEndTime)
                    {
                        // The switch below still runs on this call. Afterwards the start test
                        // fails because t is past the end, so the event never restarts.
                        mStarted = false;
                    }
                }

                switch (mType)
                {
                    case Type.SpawnSeedlings:
                        var v = Game.Instance.ColonyGame.GetEmpire(mTeam);
                        if (v != null && v.Asteroids.Count > 0)
                        {
                            mTimer -= time;
                            if (mTimer <= 0)
                            {
                                mTimer = mFrequency;
                                // At most 10 random asteroids are tried, and an asteroid without a
                                // seeder uses up one try.
                                for (var tries = 0; tries < 10; tries++)
                                {
                                    var ast = Game.GameRandom.Next() % v.Asteroids.Count;
                                    for (var j = 0; j < v.Asteroids[ast].Structures.Count; j++)
                                    {
                                        if (v.Asteroids[ast].Structures[j] is StructureSeeder)
                                        {
                                            var struc = (StructureSeeder)v.Asteroids[ast].Structures[j];
                                            struc.SpawnAgent();
                                            // Ends the outer loop, but the inner loop still runs
                                            // to its end, so every seeder on this asteroid spawns
                                            // once.
                                            tries = 10;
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
