using System;
using System.Collections.Generic;

namespace Jalromex.AI
{
	/// <summary>
	/// A single slice in a roulette wheel. Used by RouletteWheel.
	/// </summary>
	public class RouletteSlice<T>
	{
		public RouletteSlice(float weight, T value)
		{
			// The starting weight is kept so ResetWeight can undo degradation.
			mWeight = mStartingWeight = weight;
			mValue = value;
			mDegrades = false;
		}

		/// <param name="degrade"></param>
		public RouletteSlice(float weight, T value, bool degrade)
		{
			mWeight = mStartingWeight = weight;
			mValue = value;
			mDegrades = degrade;
		}

		/// <returns>The associated weight of this slice</returns>
		public float GetWeight()
		{
			return mWeight;
		}

		/// <returns>The value associated with this slice</returns>
		public T GetValue()
		{
			return mValue;
		}

		/// <summary>
		/// This function is called when a slice is selected by the value
		/// generator, and may degrade (lose weight) if set up to do so
		/// </summary>
		public void OnOcurrance() 
		{
			if (mDegrades)
			{
				// A degrading slice loses exactly 1 per pick, whatever its size. For example,
				// weight 3 reaches 0 after three picks.
				mWeight--;
			}
		}

		/// <summary>
		/// Resets weight back to its starting value
		/// </summary>
		public void ResetWeight()
		{
			mWeight = mStartingWeight;
		}

		/// <summary>
		/// Increase the starting weight. Not usually done at runtime. 
		/// Use with caution!
		/// </summary>
		internal void IncreaseWeight(float increase)
		{
			// Raising the starting weight also throws away any degradation so far, because
			// ResetWeight follows.
			mStartingWeight += increase;
			ResetWeight();
		}

		private float mStartingWeight;
		private float mWeight;
		private T mValue;
		private bool mDegrades;
	}

	/// <summary>
	/// A class that allows you to associate a weight with a set of 
	/// values to give a random weighted outcome when spun.
	/// Usually used with enums, but can be used with any type.
	/// 
	/// Example: 
	///		enum WeaponTypes {SWORD, INVISIBLE_LASER};
	///		RouletteWheel<WeaponTypes> wheel = new RouletteWheel<WeaponTypes>();
	///		wheel.AddSlice(WeaponTypes.SWORD, 55);
	///		wheel.AddSlice(WeaponTypes.INVISIBLE_LASER, 45);
	///		WeaponTypes guns = wheel.Spin(); // 55% chance of sword, 45% laser.
	/// </summary>
	public class RouletteWheel<T>
	{
		public RouletteWheel()
		{
			// This uses an unseeded Random. Pass your own Random to get repeatable spins.
			mRandom = new Random();
			Init();
		}

		/// <summary>
		/// Initialises the RouletteWheel with an instance of the C# Random
		/// class for better control over the random number generator.
		/// </summary>
		public RouletteWheel(Random rng)
		{
			mRandom = rng;
			Init();
		}

		/// <returns>The number of outcomes in the roulette wheel</returns>
		public int NumSlices()
		{
			return mSlices.Count;
		}

		public void AddSlice(T value)
		{
			AddSlice(value, 1.0f);
		}

		public void AddSlice(T value, float weight)
		{
			AddSlice(value, weight, false);
		}

		public void AddSlice(T value, float weight, bool degrade)
		{
			mSlices.Add(new RouletteSlice<T>(weight, value, degrade));
			// This running total is kept in step with the slices. Spin recomputes the total from
			// current weights instead, so degraded slices count correctly.
			mTotalCircumference += weight;
		}

		/// <summary>
		/// Adds a slice for the value, or grows the slice that already holds it by the weight.
		/// </summary>
		public void AddOrGrowSlice(T value, float weight)
		{
			foreach (RouletteSlice<T> slice in mSlices)
			{
				// Matching uses the default equality comparer, and only the first matching slice
				// grows.
				if (EqualityComparer<T>.Default.Equals(slice.GetValue(), value))
				{
					slice.IncreaseWeight(weight);
					mTotalCircumference += weight;
					return;
				}
			}
			AddSlice(value, weight);
		}

		/// <summary>
		/// Returns a random value from the wheel, distributed according to the weights
		/// of the different associated values.
		/// </summary>
		/// <returns></returns>
		public T Spin()
		{
			if (mSlices.Count > 0)
			{
				// The target lies in [0, total). Subtracting weights in order picks the slice
				// whose range covers it. Example: weights 55 and 45 with target 70 give 15, then
				// -30, so the second slice wins.
				double target = mRandom.NextDouble() * GetTotalCircumference();
				foreach (RouletteSlice<T> slice in mSlices)
				{
					target -= slice.GetWeight();
					if (target <= 0.0)
					{
						slice.OnOcurrance();
						return slice.GetValue();
					}
				}

				// This is reached only if subtracting every weight never brings the target to zero
				// or below.
				throw new Exception("RouletteWheel.Spin got to the end of the vector - shouldn't happen!");
			}
			// An empty wheel throws rather than returning a default value.
			throw new Exception("RouletteWheel with no slices being spun!");
		}
		
		/// <returns>The total weight of all the associated result values</returns>
		private double GetTotalCircumference()
		{
			double C = 0.0;
			foreach (RouletteSlice<T> slice in mSlices)
			{
				C += slice.GetWeight();
			}
			return C;
		}

		/// <summary>
		/// Returns a slice; rarely called externally.
		/// </summary>
		public T GetSlice(int index)
		{
			// An out-of-range index throws from the List indexer.
			return mSlices[index].GetValue();
		}

		/// <summary>
		/// Empties the wheel of slices and resets weights
		/// </summary>
		public void Init()
		{
			mTotalCircumference = 0.0f;
			mSlices.Clear();
		}

		public void ResetWeights()
		{
			foreach(RouletteSlice<T> slice in mSlices)
				slice.ResetWeight();
		}

		public override string ToString()
		{
			string sep = " | ";
			String result = "";
			foreach (RouletteSlice<T> slice in mSlices)
			{	
				result = result + slice.GetValue().ToString() + " (" +slice.GetWeight().ToString()+ ")";
				result += sep;
			}
			// Drops the trailing separator. An empty wheel gives an empty string.
			if (result.Length >= sep.Length)
				result = result.Remove(result.Length - sep.Length);
			return result;
		}

		private Random mRandom;
		private float mTotalCircumference;
		private List<RouletteSlice<T>> mSlices = new List<RouletteSlice<T>>();
	}
}
