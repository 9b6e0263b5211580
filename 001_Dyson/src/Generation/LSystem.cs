/*
 * Expands a string by replacing each character with the output of the first rule for it;
 * characters without a rule are copied unchanged. Iterate handles one character per call, so an
 * expansion can be spread over many calls. After mMaxIterations generations Iterate reports
 * completion. IterateFull rewrites whole generations at once, and Result returns the current
 * string.
 */
using System.Collections.Generic;

using Jalromex.Maths;

namespace Dyson.Generation
{
    struct Rule
    {
        public char Input;
        public string Output;

        public Rule(char input, string output)
        {
            Input = input;
            Output = output;
        }
    }
    public class LSystem: Generator
    {
        int mProgress = 0;
        int mIteration = 0;
        List<Rule> mRules = new List<Rule>();
        string mCurrentIteration = "";
        string mNextIteration = "";
        /// <summary>
        /// Number of generations Iterate runs before it marks the work completed.
        /// </summary>
        int mMaxIterations = 6;

        public LSystem(string startingValue):
            base(0, "L-System")
        {
            // The progress estimate is one step per character per generation, using the current
            // length. A start of "F" with the rule F → "FF" gives 6 steps; after the first
            // generation the length is 2, giving 12 in total with 2 done.
            mNumSteps = mMaxIterations * startingValue.Length;
            mCurrentIteration = startingValue;
        }

        public void AddRule(char input, string output)
        {
            mRules.Add(new Rule(input, output));
        }

        public override bool Iterate()
        {
            string transform = mCurrentIteration[mProgress].ToString();

            int numrules = mRules.Count;

            for (int i = 0; i < numrules; i++)
            {
                Rule r = mRules[i];

                // The first matching rule wins, so a later rule for the same character never
                // applies.
                if (r.Input == mCurrentIteration[mProgress])
                {
                    transform = r.Output;
                    break;
                }
            }

            mNextIteration += transform;

            mSteps++;

            if (mSteps > mNumSteps)
                mSteps = mNumSteps;

            mProgress++;
            if (mProgress == mCurrentIteration.Length)
            {
                mProgress = 0;

                mCurrentIteration = mNextIteration;
                mNextIteration = "";
                mIteration++;

                mNumSteps = mMaxIterations * mCurrentIteration.Length;
                mSteps = mIteration * mCurrentIteration.Length;

                if (mIteration >= mMaxIterations)
                {
                    mCompleted = true;
                }
            }

            return mCompleted;
        }

        /// <summary>
        /// Rewrites one whole generation in a single call and leaves mIteration, the step counters
        /// and completion untouched.
        /// </summary>
        public void IterateFull()
        {
            string newAlphabet = "";
            int numrules = mRules.Count;
            for (int iter = 0; iter < mCurrentIteration.Length; iter++)
            {
                string transform = mCurrentIteration[iter].ToString();

                for (int i = 0; i < numrules; i++)
                {
                    Rule r = mRules[i];

                    if (r.Input == mCurrentIteration[iter])
                    {
                        transform = r.Output;
                        break;
                    }
                }

                newAlphabet += transform;
            }

            mCurrentIteration = newAlphabet;
        }

        public void IterateFull(int iterations)
        {
            for (int i = 0; i < iterations; i++)
                IterateFull();
        }

        public string Result
        {
            get { return mCurrentIteration; }
        }
    }
}
