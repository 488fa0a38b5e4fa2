/*
 * Measures elapsed time from construction. StopAndLog writes it at Trace level and adds the
 * milliseconds of external timers to a static total, which LogExternalTime reports. Stop prints to
 * the console instead and leaves the total unchanged.
 */
using System;
using System.Diagnostics;
using Console = System.Console;

namespace chromeleon2mcds
{
internal class TTiming
	{
		internal static long ExternalTime = 0;
		
		
		private readonly Stopwatch  Timer;
		private readonly string     Label;

		private readonly bool       IsExternal;
		private readonly string     ExternalTag;

		internal TTiming(string aLabel, bool aIsExternal = false)
		{
			Label = aLabel;
			Timer = Stopwatch.StartNew();
			
			IsExternal = aIsExternal;
			ExternalTag = IsExternal ? " (EXT)" : "";
		}

		internal void Stop()
		{
			Timer.Stop();
			Console.WriteLine($"TIMING{ExternalTag} {Label} = {Timer.ElapsedMilliseconds} ms");
		}

		internal void StopAndLog()
		{
			Timer.Stop();
			if (IsExternal)
			{
				ExternalTime += Timer.ElapsedMilliseconds;
			}
			TLogger.Trace($"TIMING{ExternalTag} {Label} = {Timer.ElapsedMilliseconds} ms");
		}

		internal static void LogExternalTime()
		{
			TLogger.Trace($"TIMING External time = {ExternalTime} ms");
		}
	}
}
