/*
 * Measures the elapsed time of named steps with a Stopwatch started in the constructor. StopAndLog
 * writes a Trace line and, for timers marked external, adds the time to the static ExternalTime
 * total that LogExternalTime reports. Stop only prints to the console and adds nothing to the
 * total.
 */
using System;
using System.Diagnostics;

namespace openlab2mcds
{
    internal class TTiming
    {
        internal static long ExternalTime = 0;

        private readonly Stopwatch Timer;
        private readonly string Label;
        private readonly bool IsExternal;
        private readonly string ExternalTag;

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
                ExternalTime += Timer.ElapsedMilliseconds;
            TLogger.Trace($"TIMING{ExternalTag} {Label} = {Timer.ElapsedMilliseconds} ms");
        }

        internal static void LogExternalTime()
        {
            TLogger.Trace($"TIMING External time = {ExternalTime} ms");
        }
    }
}
