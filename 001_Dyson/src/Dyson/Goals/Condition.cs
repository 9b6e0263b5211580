/*
 * Holds one goal condition (team, verb, comparison, number, noun), built from explicit values or
 * parsed from keyword text, and decides whether the current game meets it. Evaluate reads the
 * running ColonyGame through Game.Instance and clears Satisfied. It then counts what the team
 * holds, or how many other factions are defeated. CompareAndSatisfy sets Satisfied from that count
 * using the comparison mode. Callers should call Evaluate before reading Satisfied, because
 * nothing else recomputes it.
 */
using System;

namespace Dyson
{
    class Condition
    {
        #region Constructors
        /// <summary>
        /// Constructor for a condition
        /// </summary>
        /// <param name="team">The team to look at</param>
        /// <param name="verb">The verb attached to the noun (i.e. Conquer, Own, Destroy, Have built, etc.)</param>
        /// <param name="comparison">Type of comparison (i.e. All, Exactly, More than, Less than)</param>
        /// <param name="number">Number to compare against</param>
        /// <param name="noun">The noun to compare (i.e. Asteroid, Planet, Tree, Seedling, etc.)</param>
        public Condition(int team, eVerb verb, eComparison comparison, int number, eNoun noun)
            : this(verb, comparison, number, noun)
        {
            mTeam = team;
        }
        /// <summary>
        /// A condition built this way keeps the field default of team 1.
        /// </summary>
        public Condition(eVerb verb, eComparison comparison, int number, eNoun noun)
        {
            mVerb = verb;
            mComparison = comparison;
            mNumber = number;
            mNoun = noun;
        }
        /// <summary>
        /// The result of Parse is discarded; whatever tokens were recognised stay in the fields.
        /// </summary>
        public Condition(string text)
        {
            Parse(text);
        }

        #endregion
        #region Public Properties
        public int Team { get { return mTeam; } }
        public eVerb Verb { get { return mVerb; } }
        public eComparison Comparison { get { return mComparison; } }
        public int Number { get { return mNumber; } }
        public eNoun Noun { get { return mNoun; } }

        /// <summary>
        /// Has a public setter, so outside code can override the value that Evaluate computed.
        /// </summary>
        public bool Satisfied { get { return mSatisfied; } set { mSatisfied = value; } }
        #endregion
        #region Parsing
        /// <summary>
        /// Parse a condition
        /// </summary>
        public bool Parse(string text)
        {
            // Splitting on both space and comma leaves empty tokens where separators are adjacent;
            // these match no case and are ignored.
            string[] tokens = text.Split(" ,".ToCharArray());
            int len = tokens.Length;
            bool verbSet = false;
            for (int i = 0; i < len; i++)
            {
                switch (tokens[i].ToLower())
                {
                    case "team":
                        // Before a verb, "team N" names the acting team; after a verb, it names a
                        // target team, stored in mNumber with the noun Team.
                        if (verbSet)
                        {
                            mNoun = eNoun.Team;
                            i++; mComparison = eComparison.Exactly;
                            mNumber = int.Parse(tokens[i]);
                        }
                        else
                        {
                            i++; mTeam = int.Parse(tokens[i]);
                        }
                        break;
                    // verbs
                    case "owns": case "own":
                        mVerb = eVerb.Own; verbSet = true;
                        i = TryParseNumber(tokens, i);
                        // Forces Exactly after the verb, so a comparison word only takes effect if
                        // it comes after the verb.
                        mComparison = eComparison.Exactly;
                        break;
                    case "destroy": case "destroys": case "destroyed": case "defeated":
                        mVerb = eVerb.Destroy; verbSet = true;
                        i = TryParseNumber(tokens, i);
                        mComparison = eComparison.Exactly;
                        break;
                    case "create": case "created": case "make": case "made": case "plant": case "planted":
                        mVerb = eVerb.Create; verbSet = true;
                        i = TryParseNumber(tokens, i);
                        mComparison = eComparison.Exactly;
                        break;
                    // comparison
                    case "all":
                        mComparison = eComparison.All;
                        break;
                    case "more": case "morethan": case ">":
                        mComparison = eComparison.MoreThan;
                        // Accepts both "more than 5" and "morethan 5" by consuming an optional
                        // "than" before reading the number.
                        if (i + 1 < len && tokens[i + 1].ToLower() == "than") { i++; }
                        i = TryParseNumber(tokens, i);
                        break;
                    case "less": case "lessthan": case "<":
                        mComparison = eComparison.LessThan;
                        if (i + 1 < len && tokens[i + 1].ToLower() == "than") { i++; }
                        i = TryParseNumber(tokens, i);
                        break;
                    // nouns
                    case "teams":
                        mNoun = eNoun.Teams;
                        break;
                    case "asteroid":
                        mNoun = eNoun.Asteroid;
                        // A number after the singular "asteroid" is read as the index of one
                        // asteroid, not as a count.
                        i = TryParseNumber(tokens, i);
                        break;
                    case "asteroids":
                        mNoun = eNoun.Asteroids;
                        break;
                    case "seedlings":
                        mNoun = eNoun.Seedlings;
                        break;
                    case "trees":
                        // Keeps a noun already set by "dyson" or "defense", so "dyson trees" stays
                        // DysonTrees.
                        if (mNoun != eNoun.DysonTrees && mNoun != eNoun.DefenseTrees)
                        {
                            mNoun = eNoun.Trees;
                        }
                        break;
                    case "dyson": case "dysontrees":
                        mNoun = eNoun.DysonTrees;
                        break;
                    case "defense": case "defensetrees":
                        mNoun = eNoun.DefenseTrees;
                        break;
                }
            }
            return true;
        }
        /// <summary>
        /// Tries to read the token after currentToken as an integer. On success it stores it in
        /// mNumber and returns the index moved past it, so the caller's loop skips the number. On
        /// any failure, such as a missing or non-numeric token, it returns the index unchanged.
        /// Example: tokens own, 3 with currentToken 0 sets mNumber to 3 and returns 1.
        /// </summary>
        private int TryParseNumber(string[] tokens, int currentToken)
        {
            try
            {
                int number = int.Parse(tokens[currentToken + 1]);
                mNumber = number;
                currentToken++;
            }
            catch
            {
            }
            return currentToken;
        }
        #endregion
        #region Evaluation
        public void Evaluate()
        {
            ColonyGame g = Game.Instance.ColonyGame;
            // With no running game, the previous Satisfied value is left as it was.
            if (g == null) { return; }

            // Cleared first because CompareAndSatisfy only ever sets true; unsupported verb or
            // noun combinations then end as false.
            mSatisfied = false;
            
            switch (mVerb)
            {
                default:
                    return;
                case eVerb.Own:
                // Own and Create are evaluated the same way, from what the team currently has.
                case eVerb.Create:
                    switch(mNoun)
                    {
                        default:
                            return;
                        case eNoun.Asteroid:
                            // The singular asteroid case checks the owner of the asteroid whose
                            // index was parsed into mNumber.
                            mSatisfied = g.Asteroids[mNumber].Owner == mTeam;
                            break;
                        case eNoun.Asteroids:
                        {
                            Empire e = g.GetEmpire(mTeam);
                            if (e != null)
                            {
                                int count = e.Asteroids.Count;
                                int all = g.Asteroids.Count;
                                CompareAndSatisfy(count, all);
                            }
                        }
                        break;
                        case eNoun.Trees:
                            {
                                Empire e = g.GetEmpire(mTeam);
                                if (e != null)
                                {
                                    int count = 0;

                                    for (int i = 0; i < e.Asteroids.Count; i++)
                                    {
                                        // Counts every structure on every asteroid the team's
                                        // empire holds, of any type.
                                        count += e.Asteroids[i].Structures.Count;
                                    }
                                    int totalStruct = 30000;
                                    CompareAndSatisfy(count, totalStruct);
                                }
                            }
                            break;
                        case eNoun.DysonTrees:
                            {
                                Empire e = g.GetEmpire(mTeam);
                                if (e != null)
                                {
                                    int count = 0;

                                    for (int i = 0; i < e.Asteroids.Count; i++)
                                    {
                                        for (int j = 0; j < e.Asteroids[i].Structures.Count; j++)
                                        {
                                            // Only StructureSeeder instances count toward this
                                            // noun.
                                            if (e.Asteroids[i].Structures[j] is StructureSeeder)
                                            {
                                                count++;
                                            }
                                        }
                                    }
                                    int totalStruct = 30000;
                                    CompareAndSatisfy(count, totalStruct);
                                }
                            }
                            break;
                        case eNoun.DefenseTrees:
                            {
                                Empire e = g.GetEmpire(mTeam);
                                if (e != null)
                                {
                                    int count = 0;

                                    for (int i = 0; i < e.Asteroids.Count; i++)
                                    {
                                        for (int j = 0; j < e.Asteroids[i].Structures.Count; j++)
                                        {
                                            if (e.Asteroids[i].Structures[j] is StructureDefense)
                                            {
                                                count++;
                                            }
                                        }
                                    }
                                    int totalStruct = 30000;
                                    CompareAndSatisfy(count, totalStruct);
                                }
                            }
                            break;
                        case eNoun.Seedlings:
                            {
                                Empire e = g.GetEmpire(mTeam);
                                if (e != null)
                                {
                                    int count = e.NumSeedlings;
                                    int maxSeedlings = 30000;
                                    CompareAndSatisfy(count, maxSeedlings);
                                }
                            }
                            break;
                    }
                    break;
                case eVerb.Destroy:
                    switch (mNoun)
                    {
                        default:
                            return;
                        // Counts defeated empires among all factions other than mTeam; the total
                        // is NumFactions - 1, so All means every other faction is defeated.
                        // Example: with 4 factions and team 1, factions 0, 2 and 3 are checked,
                        // and three defeats give 3 == 3.
                        case eNoun.Teams:
                            {
                                int count = 0;
                                for (int i = 0; i < ColonyGame.NumFactions; i++)
                                {
                                    if (i == mTeam) continue;
                                    Empire e = g.GetEmpire(i);
                                    if (e.Defeated)
                                    {
                                        count++;
                                    }
                                }
                                int cnt = count;
                                int all = ColonyGame.NumFactions - 1;
                                CompareAndSatisfy(cnt, all);
                            }
                            break;
                        case eNoun.Team:
                            // The target team number sits in mNumber, parsed from "team N" after
                            // the verb; a missing empire counts as destroyed.
                            Empire e2 = g.GetEmpire(mNumber);
                            if(e2 == null || e2.Defeated)
                            {
                                mSatisfied = true;
                            }
                            break;
                    }
                    break;
            }

        }
        /// <summary>
        /// Applies the comparison mode. All compares count with the supplied total; Exactly,
        /// MoreThan and LessThan compare with mNumber. It only sets Satisfied to true, never to
        /// false. Example: MoreThan with mNumber 5 and count 6 sets true; count 5 leaves it false.
        /// </summary>
        private void CompareAndSatisfy(int count, int all)
        {
            switch (mComparison)
            {
                default: break;
                case eComparison.All:
                    if(count == all)
                    {
                        mSatisfied = true;
                    }
                    break;
                case eComparison.Exactly:
                    if(count == mNumber)
                    {
                        mSatisfied = true;
                    }
                    break;
                case eComparison.MoreThan:
                    if (count > mNumber)
                    {
                        mSatisfied = true;
                    }
                    break;
                case eComparison.LessThan:
                    if (count < mNumber)
                    {
                        mSatisfied = true;
                    }
                    break;
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Noun names ending in "s" are plural and print the comparison, plus the number unless the
        /// mode is All. Singular nouns print the number after the noun as an identifier. Example:
        /// Own, MoreThan, 5, Asteroids, team 2 gives "Team 2 Own MoreThan 5 Asteroids (False)".
        /// </summary>
        public override string ToString()
        {
            string n = mNoun.ToString();
            if (n.EndsWith("s"))
            {
                string comparison = mComparison.ToString();
                if (mComparison != eComparison.All) { comparison += " " + mNumber; }
                return "Team " + mTeam + " " + mVerb + " " + comparison + " " + n + " (" + Satisfied + ")";
            }
            else
            {
                return "Team " + mTeam + " " + mVerb + " " + n + " " + mNumber + " (" + Satisfied + ")";
            }
        }
        #endregion
        #region Types
        public enum eNoun
        {
            Team,
            Teams,
            Asteroid,
            Asteroids,
            Seedlings,
            Trees,
            DysonTrees,
            DefenseTrees,
        }
        public enum eVerb
        {
            Own,
            Destroy,
            Create,
        }
        public enum eComparison
        {
            All,
            Exactly,
            MoreThan,
            LessThan,
        }
        #endregion
        #region Private Fields
        int mTeam = 1;
        eVerb mVerb;
        eComparison mComparison;
        /// <summary>
        /// Stays -1 when no number is parsed, so an Exactly comparison on a count that cannot go
        /// below zero does not match.
        /// </summary>
        int mNumber = -1;
        eNoun mNoun;
        bool mSatisfied;
        #endregion
    }
}
