using System;
using System.Runtime.InteropServices;

namespace GameKnight
{
	/// <summary>
	/// QueryPerformace counter to calculate how much time has passed.
	/// </summary>
	public sealed class Timer : ITimer
	{
		/// <summary>
		/// Runtime dll reference to get the counter of measured time in the CPU clock.
		/// </summary>
		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceCounter(out long Count);
		
		/// <summary>
		/// Runtime dll reference to get the capacity of a single measured time in the CPU clock.
		/// </summary>
		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceFrequency(out long Frequency);

		/// <summary>
		/// Holds the value of the current read from the CPU clock.
		/// </summary>
		private long Count;

		/// <summary>
		/// Static cached value holding the capacity of a single measured time in the CPU clock.
		/// </summary>
		private static long Frequency;
		
		/// <summary>
		/// Holds the value of the previous read from the CPU clock.
		/// </summary>
		private long LastCount;

		/// <summary>
		/// Set state of the timer.
		/// </summary>
		private bool Paused;

		/// <summary>
		/// TimePassed caching.
		/// </summary>
		private double TimePassedProperty = 0;
		
		/// <summary>
		/// Gets accumulated time passed.
		/// </summary>
		public double TimePassed
		{
			get
			{
				return TimePassedProperty;
			}
			private set
			{
				TimePassedProperty = value;
			}
		}

		/// <summary>
		/// Restart the timer and get the CPU clock capacity.
		/// </summary>
		public Timer()
		{
			Paused = false;
			Count = 0;
			LastCount = 0;
			// Reading the counter here makes the first Update measure from construction.
			Reset();
		}

		/// <summary>
		/// Actual constructor that chould only be called once per application run.
		/// Get the CPU clock capacity on first run regardless of the number of timer instances.
		/// </summary>
		static Timer()
		{
			Frequency = 0;
			// QueryPerformanceFrequency gives ticks per second for every instance. Because this is
			// a static constructor, a failure here reaches callers as a
			// TypeInitializationException on first use of Timer, and no Timer can be created after
			// that.
			if (!QueryPerformanceFrequency(out Frequency))
			{
				throw new Exception("QueryPerformance functions not supported.");
			}
		}

		/// <summary>
		/// Pauses work of the timer and sets the paused state to true.
		/// </summary>
		public void Pause()
		{
			Paused = true;
		}

		/// <summary>
		/// Restarts the timer.  This resets the accumulated time passed and begins counting again from 0.
		/// </summary>
		public void Reset()
		{
			TimePassed = 0;
			QueryPerformanceCounter(out Count);
			// Both reads match, so the next Update measures from this call and not from an earlier
			// one.
			LastCount = Count;
		}
		
		/// <summary>
		/// Resumes work of the timer and sets the pause state to false.  This makes time start counting again from the moment of the call.
		/// </summary>
		public void Resume()
		{
			Paused = false;
			QueryPerformanceCounter(out Count);
			// The paused interval is dropped here, so it is never added to TimePassed.
			LastCount = Count;
		}

		/// <summary>
		/// Updates the timer if there is work for it to do by calculating how much time has passed according to the CPU clock capacity.  If the timer is paused, 0 is returned as a TimePassed value.
		/// </summary>
		/// <returns>Returns the amount of time that has passed since the last call to the Update(); method or if not called, since the timer has been instantiated.</returns>
		public double Update()
		{
			if (!Paused) 
			{
				QueryPerformanceCounter(out Count);
				// Ticks divided by ticks per second gives seconds. For example, 200000 ticks at
				// 10000000 Hz is 0.02. The cast to double avoids integer division, which would
				// truncate to 0.
				double timeSinceLastUpdate = (double)(Count - LastCount) / Frequency;
				TimePassed += timeSinceLastUpdate;
				LastCount = Count;
				return timeSinceLastUpdate;
			}
			// While paused, LastCount and TimePassed stay as they are.
			return 0;
		}
	}
}
