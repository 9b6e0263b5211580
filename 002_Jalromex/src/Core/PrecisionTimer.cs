/*
 * Measures the time between Start and Stop from Stopwatch timestamps in nanoseconds or
 * microseconds; Timer.UnitSet shares Scale's values, so a cast converts one to the other.
 */
using System;
using System.Diagnostics;

namespace Jalromex.Core
{
	/// A high resolution stopwatch
	public class PrecisionTimer
	{
		public enum Scale
		{
			NanoSeconds,
			MicroSeconds
		}

		public void Start()
		{
			mStart = Stopwatch.GetTimestamp();
			// Duration read before Stop is therefore 0.
			mStop = mStart;
		}

		public void Stop()
		{
			mStop = Stopwatch.GetTimestamp();
		}

		/// Nanoseconds per iteration between Start and Stop
		public double Duration(int iterations)
		{
			return Duration(Scale.NanoSeconds) / iterations;
		}

		public double Duration(Scale scale)
		{
			// Ticks over Stopwatch.Frequency give seconds: 5000 ticks at 10,000,000 per second is
			// 0.0005 s, or 500,000 ns.
			double seconds = (double)(mStop - mStart) / Stopwatch.Frequency;
			return scale == Scale.NanoSeconds ? seconds * 1e9 : seconds * 1e6;
		}

		public double Duration(Timer.UnitSet unit)
		{
			return Duration((Scale)unit);
		}

		private long mStart;
		private long mStop;
	}

	/// Older name of the timer's units
	public class Timer
	{
		public enum UnitSet
		{
			Microsecond = PrecisionTimer.Scale.MicroSeconds
		}
	}
}
