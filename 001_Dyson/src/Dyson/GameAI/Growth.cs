/*
 * Simulates a string-rewriting growth process over a list of Syllables, each holding a character
 * and a growth fraction from 0 to 1. Each Update adds frame time to a timer. When the timer passes
 * the tick duration, Update runs a batch of Ticks, and each Tick rewrites one syllable using the
 * first rule whose input character matches it. After that, Update grows a round-robin slice of
 * syllables toward 1. Tick only starts the next iteration after it has walked the whole list and
 * the previous Update grew nothing, so rewriting and visible growth take turns. Rules can be added
 * with AddRule at any time after construction, because the constructor creates the rule list.
 */
using System;
using System.Collections.Generic;
using Jalromex;

namespace ProcGenGame {
  internal class Syllable {
    public char Value;
    public float Growth;

    /// <summary>
    /// Copies the character and growth, so that Tick can insert fresh objects instead of sharing
    /// the rule's own syllables.
    /// </summary>
    public Syllable(Syllable value) : this(value.Value, value.Growth) { }
    public Syllable(char value) : this(value, 0f) { }
    public Syllable(char value, float growth) {
      Value = value;
      Growth = growth;
    }

    /// <summary>
    /// Returns true only if the syllable was still below 1 when called, and that includes the call
    /// that clamps it to 1. Every later call returns false.
    /// </summary>
    public bool Grow(float amount) {
      if (Growth < 1f) {
        Growth += amount;
        if (Growth > 1f) {
          Growth = 1f;
        }
        return true;
      }
      return false;
    }
  }

  internal struct GrowthRule {
    public Syllable Input;
    public Syllable[] Output;

    public GrowthRule(Syllable input, Syllable[] output) {
      Input = input;
      // Copies the array, but the element syllables are still the caller's objects.
      Output = new Syllable[output.Length];
      for (int i = 0; i < output.Length; i++) {
        Output[i] = output[i];
      }
    }
  }

  // Implements a Lindenmayer System simulator to generate geometry divorced from actual
  // rendering. Arbitrary data can be stored in a Syllable instance that is carried through
  // the result.
  internal class Growth {
    // parameters
    private Structure mParent;

    private List<GrowthRule> mRules;
    private List<Syllable> mCurrentState = new List<Syllable>();
    public int TargetIteration = 5;
    public int IterationCap = 5;
    private int mCurrentLocation;
    private int mIteration;

    private float mCurrentIterationCounter;
    private float mIterationTime;
    public float Distance;

    public float[] GrowthSpeed = new float[5];
    private int mGrowSections = 8;


    private int mGrowSectionCounter;
    private bool mGrowing = true;
    public float Angle = 0f;
    public float mWaveCounter = 0f;

    // results
    private Stack<Jalromex.Maths.Vector3f> mStack = new Stack<Jalromex.Maths.Vector3f>();

    public List<Syllable> CurrentState {
      get {
        return mCurrentState;
      }
    }

    public int Iteration {
      get {
        return mIteration;
      }
    }

    public bool Growing {
      get {
        return mGrowing;
      }
    }

    public Growth(Structure parent, float tickDuration, float[] Growthspeed, string startingValue) {
      mParent = parent;
      if (mRules == null) {
        mRules = new List<GrowthRule>();
      }
      mCurrentState.InsertRange(0, GetOutput(startingValue));
      mCurrentIterationCounter = 0f;
      mIterationTime = tickDuration;
      // Distance falls in [2.5, 3.5) and Angle in [0.05, 0.25).
      Distance = (((float)Game.GameRandom.NextDouble()) * 1f) + 2.5f;
      Angle = (((float)Game.GameRandom.NextDouble()) * 0.2f) + 0.05f;
      // Overrides the field default of 5. IterationCap stays 5.
      TargetIteration = 4;

      // The caller's array needs at least four entries. The fifth speed is 0, so an iteration at
      // index 4 adds no growth.
      for (int i = 0; i < 4; i++) {
        GrowthSpeed[i] = Growthspeed[i];
      }
      GrowthSpeed[4] = 0f;
    }



    private Syllable[] GetOutput(string s) {
      Syllable[] result = new Syllable[s.Length];
      for (int i = 0; i < s.Length; i++) {
        result[i] = new Syllable(s[i]);
      }
      return result;
    }

    public void AddRule(char input, string output) {
      GrowthRule r;
      r.Input = new Syllable(input);
      r.Output = GetOutput(output);
      mRules.Add(r);
    }

    public bool Update(float time) {

      mWaveCounter += time;
      if (mWaveCounter > Jalromex.Maths.Utils.PI * 2f) {
        mWaveCounter -= Jalromex.Maths.Utils.PI * 2f;
      }

      if (mIteration < IterationCap) {
        mCurrentIterationCounter += time;

        if (mCurrentIterationCounter > mIterationTime) {
          // Runs (iteration + 1) squared ticks, for example 1 at iteration 0 and 9 at iteration 2.
          // At most one batch runs per Update, and the subtraction carries any leftover time
          // forward.
          int cou = (mIteration + 1);
          cou = cou * cou;
          for (int i = 0; i < cou; i++) {
            Tick();
          }
          mCurrentIterationCounter -= mIterationTime;
        }
      }

      bool grew = false;
      int numSyllables = mCurrentState.Count;
      // Earlier iterations grow faster. With a cap of 5 and iteration 1, factor is 5, so amount is
      // time × GrowthSpeed[1] × 25.
      float factor = (float)(IterationCap - mIteration + 1);
      float amount = time * GrowthSpeed[mIteration] * factor * factor;
      // Visits 8 syllables per iteration level. At iteration 0 it visits none, so Update returns
      // false and Tick may advance at once.
      int gs = mGrowSections * (mIteration);

      for (int i = 0; i < gs; i++) {
        if (mGrowSectionCounter >= numSyllables) {
          mGrowSectionCounter = 0;
        }
        if (mCurrentState[mGrowSectionCounter].Grow(amount)) {
          grew = true;
        }
        mGrowSectionCounter++;
      }

      // Only the syllables visited this Update decide this. Syllables that were not visited can
      // still be below 1.
      mGrowing = grew;

      return grew;
    }

    private void Tick() {
      // if we're at the end, start at the beginning again
      if (mCurrentLocation >= mCurrentState.Count) {
        // go to the next iteration
        if (!mGrowing && mIteration < TargetIteration) {
          // The location resets only when the iteration advances. Until then, every Tick returns
          // here and does nothing.
          mCurrentLocation = 0;
          ++mIteration;
        }
        return;
      }

      // get current character
      Syllable c = mCurrentState[mCurrentLocation];

      // find the 'rule' that this character applies
      Syllable[] rule = null;
      int numRules = mRules.Count;
      for (int r = 0; r < numRules; r++) {
        GrowthRule g = mRules[r];
        // Only the first matching rule is used. Syllables with no rule are left in place and
        // skipped.
        if (g.Input.Value == c.Value) {
          // we found it. Replace the character in the list with the rule output
          int rh = g.Output.Length;
          rule = new Syllable[rh];
          for (int i = 0; i < rh; i++) {
            rule[i] = new Syllable(g.Output[i]);
          }
          break;
        }
      }

      if (rule != null) {
        float growth = c.Growth;
        // delete current character and insert rule outputs in its place
        mCurrentState.RemoveAt(mCurrentLocation);
        mCurrentState.InsertRange(mCurrentLocation, rule);
        // If a rule starts with the same character it replaces, that leading syllable keeps the
        // old growth. For example, F → "F+F" keeps the first F's grown length, while the new + and
        // F start at 0.
        if (mCurrentState[mCurrentLocation].Value == c.Value) {
          mCurrentState[mCurrentLocation].Growth = growth;
        }
        // Moves past the inserted output, so new syllables are not rewritten again in the same
        // pass.
        mCurrentLocation += rule.Length;
      } else {
        mCurrentLocation++;
      }
    }
  }
}
