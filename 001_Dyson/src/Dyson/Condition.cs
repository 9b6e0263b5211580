/*
 * Holds one victory or objective test of the form "team, verb, comparison, number, noun", built
 * from explicit values or parsed from free text. Parse reads space- or comma-separated keywords in
 * any order, so each keyword sets or overwrites one field. Evaluate reads the current ColonyGame,
 * counts the thing the noun names for the team, and passes that count to CompareAndSatisfy, which
 * applies the comparison. Evaluate resets Satisfied before testing and CompareAndSatisfy only ever
 * sets it true, so the flag reflects the latest evaluation. ToString prints plural and singular
 * nouns in two different layouts.
 */
using System;

namespace ProcGenGame
{
    class Condition
    {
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

        public int Team
        {
            get { return mTeam; }
        }

        public eVerb Verb
        {
            get { return mVerb; }
        }

        public eComparison Comparison
        {
            get { return mComparison; }
        }

        public int Number
        {
            get { return mNumber; }
        }

        public eNoun Noun
        {
            get { return mNoun; }
        }

        /// <summary>
        /// Public setter lets callers force the result; the next Evaluate with a live game
        /// overwrites it.
        /// </summary>
        public bool Satisfied
        {
            get { return mSatisfied; }
            set { mSatisfied = value; }
        }

        eVerb mVerb;
        eComparison mComparison;        
        eNoun mNoun;

        bool mSatisfied;

        /// <summary>
        /// Defaults apply when the text never names a team or a number: team 1 and number -1.
        /// </summary>
        int mTeam = 1;
        int mNumber = -1;

        /// <summary>
        /// Chains to the four-argument constructor first, then overrides the default team.
        /// </summary>
        public Condition(int team, eVerb verb, eComparison comparison, int number, eNoun noun)
            : this(verb, comparison, number, noun)
        {
            mTeam = team;            
        }

        public Condition(eVerb verb, eComparison comparison, int number, eNoun noun)
        {
            mVerb = verb;
            mComparison = comparison;
            mNumber = number;
            mNoun = noun;
        }

        public Condition(string text)
        {
            Parse(text);
        }

        /// <summary>
        /// Keywords are matched case-insensitively and unknown words are ignored. Example: "Team 2
        /// owns more than 3 asteroids" sets team 2, then Own with Exactly, since "more" is not a
        /// number. "more" switches to MoreThan, skips "than" and reads 3, and "asteroids" sets the
        /// noun. The result is team 2, Own, MoreThan, 3, Asteroids. The method returns true in
        /// every case that does not throw.
        /// </summary>
        public bool Parse(string text)
        {
            // Adjacent separators produce empty tokens; these match no case and are skipped.
            string[] tokens = text.Split(" ,".ToCharArray());

            int numTokens = tokens.Length;

            // Set once any verb has been read, so a later "team N" names the queried team instead
            // of the owning team.
            bool queryToken = false;

            for (int i = 0; i < numTokens; i++)
            {
                switch (tokens[i].ToLower())
                {
                    case "team":
                        // After a verb, "team N" means the team to destroy: noun Team, comparison
                        // Exactly, number N. Here int.Parse throws on a non-numeric or missing
                        // token instead of skipping it.
                        if (queryToken)
                        {
                            // Team query
                            mNoun = eNoun.Team;
                            i++;
                            mComparison = eComparison.Exactly;
                            mNumber = int.Parse(tokens[i]);
                        }
                        else
                        {
                            // Before any verb, the number after "team" is the team that owns the
                            // condition.
                            i++;
                            mTeam = int.Parse(tokens[i]);
                        }
                        break;
                    case "owns":
                    case "own":
                        mVerb = eVerb.Own;
                        queryToken = true;
                        // A number straight after the verb, as in "owns 5", is taken as the count.
                        // The comparison is then forced to Exactly, overwriting any comparison
                        // parsed earlier in the text.
                        i = TryParseNumber(tokens, i);
                        mComparison = eComparison.Exactly;
                        break;
                    case "destroy":
                    case "destroys":
                    case "destroyed":
                    case "defeated":
                        mVerb = eVerb.Destroy;
                        queryToken = true;
                        i = TryParseNumber(tokens, i);
                        mComparison = eComparison.Exactly;
                        break;
                    case "create":
                    case "created":
                    case "make":
                    case "made":
                    case "plant":
                    case "planted":
                        mVerb = eVerb.Create;
                        queryToken = true;
                        i = TryParseNumber(tokens, i);
                        mComparison = eComparison.Exactly;
                        break;
                    // "all" compares against the full total given by Evaluate and uses no number.
                    case "all":
                        mComparison = eComparison.All;
                        break;
                    case "more":
                    case "morethan":
                    case ">":
                        mComparison = eComparison.MoreThan;
                        // Accepts both "more than 3" and "more 3" by stepping over an optional
                        // "than" before reading the number.
                        if (i + 1 < numTokens && tokens[i + 1].ToLower() == "than") { i++; }
                        i = TryParseNumber(tokens, i);
                        break;
                    case "less":
                    case "lessthan":
                    case "<":
                        mComparison = eComparison.LessThan;
                        if (i + 1 < numTokens && tokens[i + 1].ToLower() == "than") { i++; }
                        i = TryParseNumber(tokens, i);
                        break;
                    case "teams":
                        mNoun = eNoun.Teams;
                        break;
                    case "asteroid":
                        mNoun = eNoun.Asteroid;
                        // "asteroid 4" stores 4 as the number, which Evaluate uses as the index
                        // into the asteroid list.
                        i = TryParseNumber(tokens, i);
                        break;
                    case "asteroids":
                        mNoun = eNoun.Asteroids;
                        break;
                    case "trees":
                        // Keeps the more specific noun when "trees" follows "dyson" or "defense",
                        // so "dyson trees" stays DysonTrees.
                        if (mNoun == eNoun.DysonTrees ||
                            mNoun == eNoun.DefenseTrees)
                        {
                            break;
                        }
                        mNoun = eNoun.Trees;
                        break;
                    case "dyson":
                    case "dysontrees":
                        mNoun = eNoun.DysonTrees;
                        break;
                    case "defense":
                    case "defensetrees":
                        mNoun = eNoun.DefenseTrees;
                        break;
                    case "seedlings":
                        mNoun = eNoun.Seedlings;
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the index of the last token it used. On success that is the number token; if the
        /// next token is missing or not an integer, the exception is swallowed, mNumber is left
        /// unchanged and the index stays where it was.
        /// </summary>
        private int TryParseNumber(string[] tokens, int currentToken)
        {
            try
            {
                int tmpNumber = int.Parse(tokens[currentToken + 1]);
                mNumber = tmpNumber;
                currentToken++;
            }
            catch
            { }

            return currentToken;
        }

        /// <summary>
        /// Own and Create share the same counting, so both test how many items exist now. Noun and
        /// verb pairs without a branch leave Satisfied false.
        /// </summary>
        public void Evaluate()
        {
            ColonyGame game = Game.Instance.ColonyGame;

            // With no running colony game the previous Satisfied value is kept untouched.
            if (game == null)
                return;

            // Reset first because CompareAndSatisfy and the direct checks only ever set true.
            mSatisfied = false;

            switch (mVerb)
            {
                case eVerb.Own:
                case eVerb.Create:
                    switch (mNoun)
                    {
                        case eNoun.Asteroid:
                            // Singular asteroid test: satisfied when the asteroid at index mNumber
                            // is owned by mTeam; the comparison is not used.
                            mSatisfied = game.Asteroids[mNumber].Owner == mTeam;
                            break;
                        case eNoun.Asteroids:
                             Empire emp = game.GetEmpire(mTeam);

                            if (emp != null)
                            {
                                int count = emp.Asteroids.Count;

                                // Total asteroid count, the target when the comparison is All.
                                int all = game.Asteroids.Count;

                                CompareAndSatisfy(count, all);
                            }
                            break;
                        case eNoun.Trees:
                            Empire emp1 = game.GetEmpire(mTeam);
                            if (emp1 != null)
                            {
                                int numTrees = 0;

                                // Counts every structure on the team's asteroids, whatever its
                                // type.
                                for (int i = 0; i < emp1.Asteroids.Count; i++)
                                {
                                    // count structures

                                    numTrees += emp1.Asteroids[i].Structures.Count;
                                }

                                int allTrees = 30000;

                                CompareAndSatisfy(numTrees, allTrees);
                            }
                            break;
                        case eNoun.DysonTrees:
                            Empire emp2 = game.GetEmpire(mTeam);
                            if (emp2 != null)
                            {
                                int numTrees = 0;

                                for (int i = 0; i < emp2.Asteroids.Count; i++)
                                {
                                    // count structures

                                    for (int j = 0; j < emp2.Asteroids[i].Structures.Count; j++)
                                    {
                                        // Only StructureSeeder instances count toward the
                                        // DysonTrees noun.
                                        if (emp2.Asteroids[i].Structures[j] is StructureSeeder)
                                            numTrees++;
                                    }
                                }

                                int allTrees = 30000;

                                CompareAndSatisfy(numTrees, allTrees);
                            }
                            break;
                        case eNoun.DefenseTrees:
                            Empire emp3 = game.GetEmpire(mTeam);
                            if (emp3 != null)
                            {
                                int numTrees = 0;

                                for (int i = 0; i < emp3.Asteroids.Count; i++)
                                {
                                    for (int j = 0; j < emp3.Asteroids[i].Structures.Count; j++)
                                    {
                                        // Only StructureDefense instances count toward
                                        // DefenseTrees.
                                        if (emp3.Asteroids[i].Structures[j] is StructureDefense)
                                            numTrees++;
                                    }
                                }

                                int allTrees = 30000;

                                CompareAndSatisfy(numTrees, allTrees);
                            }
                            break;
                        case eNoun.Seedlings:
                            Empire emp4 = game.GetEmpire(mTeam);

                            if (emp4 != null)
                            {
                                int count = emp4.NumSeedlings;

                                int all = 30000;

                                CompareAndSatisfy(count, all);
                            }
                            break;
                    }
                    break;
                case eVerb.Destroy:
                    switch(mNoun)
                    {
                        // Counts defeated empires other than mTeam. Example: with NumFactions 4
                        // and mTeam 1, factions 0, 2 and 3 are checked, and All needs all 3
                        // defeated.
                        case eNoun.Teams:
                            int numDestroyed = 0;
                            for (int i = 0; i < ColonyGame.NumFactions; i++)
                            {
                                if(i != mTeam)
                                {
                                    if(game.GetEmpire(i).Defeated)
                                        numDestroyed++;
                                }
                            }

                            int count = numDestroyed;

                            int all = (ColonyGame.NumFactions - 1);

                            CompareAndSatisfy(count, all);

                            break;
                        case eNoun.Team:
                            // Here mNumber is the target team, not a count; a missing empire
                            // counts as destroyed and the comparison is ignored.
                            Empire emp = game.GetEmpire(mNumber);
                            if (emp == null || emp.Defeated)
                            {
                                mSatisfied = true;
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Applies the comparison to count. Example: MoreThan with mNumber 3 is satisfied for count
        /// 4 but not for 3. All ignores mNumber and needs count == all exactly.
        /// </summary>
        private void CompareAndSatisfy(int count, int all)
        {
            switch (mComparison)
            {
                case eComparison.All:
                    if(count == all)
                    {
                        mSatisfied = true;
                    }
                    break;
                case eComparison.Exactly:
                    if (count == mNumber)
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

        public override string ToString()
        {
            string noun = mNoun.ToString();

            // Plural nouns (Teams, Asteroids, Seedlings, Trees, DysonTrees, DefenseTrees) end in
            // "s" and print their comparison, giving "Team 2 Own MoreThan 3 Asteroids (False)".
            // Singular nouns print the number after the noun, as in "Team 1 Destroy Team 3
            // (True)".
            if (noun.EndsWith("s"))
            {
                string comparison = mComparison.ToString();
                if (mComparison != eComparison.All)
                    comparison = comparison + " " + mNumber;
                return "Team " + mTeam + " " + mVerb + " " + comparison + " " + noun + " (" + Satisfied + ")";
            }
            else
            {
                return "Team " + mTeam + " " + mVerb + " " + noun + " " + mNumber + " (" + Satisfied + ")";
            }
        }
    }
}
