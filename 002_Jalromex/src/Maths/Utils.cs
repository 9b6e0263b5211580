/*
 * Shared float helpers for angle wrapping, clamping and assertions, with a 2π constant and the
 * exception type the maths code throws.
 */
using System;

namespace Jalromex.Maths
{
	public static class Utils
	{
		public const float EPSILON = 0.00001f;

		/// The signed shortest angle that turns b onto a, between -pi and pi
		public static float AngularDifference(float a, float b)
		{
			// C# remainder keeps the sign of a - b, so diff lies strictly between -2π and 2π and
			// one correction suffices. Example: 0.1 - 6.2 = -6.1, plus 2π ≈ 0.18.
			double diff = (a - b) % (Math.PI * 2);
			if (diff > Math.PI)
			{
				diff -= Math.PI * 2;
			}
			else if (diff < -Math.PI)
			{
				diff += Math.PI * 2;
			}
			return (float)diff;
		}

		public static void Clamp(ref float value, float min, float max)
		{
			// When min exceeds max, a value below min still becomes min.
			if (value < min)
			{
				value = min;
			}
			else if (value > max)
			{
				value = max;
			}
		}

		public static void Assert(bool condition)
		{
			if (!condition)
			{
				throw new MathsException("Assertion failed");
			}
		}
	}

	public static class MathConstants
	{
		public const float TwoPI = (float)(Math.PI * 2);
	}

	public class MathsException : Exception
	{
		public MathsException(string message) : base(message)
		{
		}
	}
}
