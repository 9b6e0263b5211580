/*
 * Grows a structure by rewriting a list of syllables with character rules, like an L-system.
 * AddRule registers input-to-output rules, Tick rewrites one syllable at a time, and Update runs
 * batches of ticks on a timer while advancing syllable growth round-robin. A rewriting pass only
 * moves on to the next iteration once the visited syllables report they have stopped growing, so
 * growth and rewriting alternate.
 */
using System;
using System.Collections.Generic;
using Jalromex.Maths;

namespace Dyson
{
    class Growth
    {
        private Structure mParent;
        private List<GrowthRule> mRules;
        private List<Syllable> mCurrentState = new List<Syllable>();
        private int mCurrentLocation;
        private int mIteration;
        /// <summary>
        /// Iterations stop advancing at TargetIteration, while IterationCap stops ticking; the
        /// constructor sets TargetIteration to 4.
        /// </summary>
        public int TargetIteration = 5;
        public int IterationCap = 5;
        private float mCurrentIterationCounter;
        private float mIterationTime;
        /// <summary>
        /// Growth rate for each iteration, indexed by the current iteration; entry 4 is zero.
        /// </summary>
        public float[] GrowthSpeed = new float[5];
        private int mGrowSections = 8;
        public float Distance;
        public float Angle;

        public List<Syllable> CurrentState
        {
            get { return mCurrentState; }
        }

        public int Iteration
        {
            get { return mIteration; }
        }

        public bool Growing
        {
            get { return mGrowing; }
        }
        
        /// <summary>
        /// Rules are checked in insertion order and the first one whose input matches is used, so a
        /// later rule for the same character has no effect.
        /// </summary>
        public void AddRule(char input, string output)
        {
            GrowthRule rule = new GrowthRule();
            Syllable sInput = new Syllable(input);
            rule.Input = sInput;
            rule.Output = GetOutput(output);
            mRules.Add(rule);
        }

        public Growth(Structure parent, float tickDuration, float[] Growthspeed, string startingValue)
        {
            mParent = parent;
            if(mRules == null)
            {
                mRules = new List<GrowthRule>();
            }

            mCurrentState.InsertRange(0, GetOutput(startingValue));

            mCurrentIterationCounter = 0;
            mIterationTime = tickDuration;

            // Distance is random in [2.5, 3.5) and Angle in [0.05, 0.25).
            Distance = (float)(Game.GameRandom.NextDouble() * 1) + 2.5f;
            Angle = (float)(Game.GameRandom.NextDouble() * 0.2f) + 0.05f;
    
            TargetIteration = 4;
            // Only the first four speeds are copied, so the array passed in needs at least four
            // entries.
            for (int i = 0; i < 4; i++)
            {
                GrowthSpeed[i] = Growthspeed[i];
            }
            GrowthSpeed[4] = 0;
        }

        private int mGrowSectionCounter = 0;
        private bool mGrowing = true;

        public float mWaveCounter = 0;

        private Stack<Vector3f> mStack = new Stack< Vector3f >();

        private Syllable[] GetOutput(string s)
        {
            Syllable[] o = new Syllable[s.Length];
            for (int i = 0; i < s.Length; i++)
            {
                o[i] = new Syllable(s[i]);
            }

            return o;
        }

        public bool Update(float time)
        {
            mWaveCounter += time;
            // Keeps the wave phase within one turn.
            if (mWaveCounter > MathConstants.TwoPI)
            {
                mWaveCounter -= MathConstants.TwoPI;
            }
            if (mIteration < IterationCap)
            {
                mCurrentIterationCounter += time;
                if (mCurrentIterationCounter > mIterationTime)
                {
                    // The number of ticks grows with the square of the iteration: iteration 0 runs
                    // 1 tick per interval, and iteration 2 runs 9.
                    int numTicks = mIteration + 1;
                    numTicks *= numTicks;
                    for (int i = 0; i < numTicks; i++)
                    {
                        Tick();
                    }
                    mCurrentIterationCounter -= mIterationTime;
                }
            }

            bool growing = false;

            int currentValues = mCurrentState.Count;

            // Earlier iterations grow faster: with a cap of 5, iteration 1 multiplies the step by
            // 25 and iteration 4 by 4.
            float temp = IterationCap - mIteration + 1;

            float timeStep = time * GrowthSpeed[mIteration] * temp * temp;

            // Visits 8 syllables per iteration level per update, wrapping the shared counter. At
            // iteration 0 no syllables are visited, so growing is false and the first pass can
            // advance.
            for (int i = 0; i < mGrowSections * mIteration; i++)
            {
                if (mGrowSectionCounter >= currentValues)
                {
                    mGrowSectionCounter = 0;
                }
                if (mCurrentState[mGrowSectionCounter].Grow(timeStep))
                {
                    growing = true;
                }
                mGrowSectionCounter++;
            }

            // The flag reflects only the syllables visited in this call.
            mGrowing = growing;
            return growing;
        }

        /// <summary>
        /// Rewrites the syllable at mCurrentLocation. At the end of the list it starts the next
        /// pass only if growth has stopped and TargetIteration has not been reached; otherwise it
        /// waits at the end.
        /// </summary>
        private void Tick()
        {
            if (mCurrentLocation >= mCurrentState.Count)
            {
                if (mGrowing == false && mIteration < TargetIteration)
                {
                    mCurrentLocation = 0;                    
                    mIteration++;
                }

                return;
            }
            
            Syllable currentChar = mCurrentState[mCurrentLocation];
            
            Syllable[] newSyllable = null;
            
            int count = mRules.Count;

            for (int i = 0; i < count; i++)
            {
                GrowthRule currentRule = mRules[i];
                if (currentRule.Input.Value == currentChar.Value)
                {
                    int outputLength = currentRule.Output.Length;
                    newSyllable = new Syllable[outputLength];
                    for(int j = 0; j < outputLength; j++)
                    {
                        newSyllable[j] = new Syllable(currentRule.Output[j]);
                    }
                    break;
                }
            }

            if (newSyllable != null)
            {
                float growth = currentChar.Growth;
                mCurrentState.RemoveAt(mCurrentLocation);

                // The output replaces the input in place. If the output starts with the same
                // character, that syllable keeps the old growth, so existing parts do not restart.
                mCurrentState.InsertRange(mCurrentLocation, newSyllable);
                
                if(mCurrentState[mCurrentLocation].Value == currentChar.Value)
                {
                    mCurrentState[mCurrentLocation].Growth = growth;
                }
                // Skipping past the inserted output stops new syllables from being rewritten again
                // in the same pass. For example, rule A -> AB turns "A" into "AB" and moves to
                // index 2.
                mCurrentLocation += newSyllable.Length;
            }
            else
            {
                mCurrentLocation++;
            }
        }
    }
}
