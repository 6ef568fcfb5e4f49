/*
 * Measures wall-clock time between a Start and a Stop call with the same name, keeping start times
 * in one static dictionary shared by all callers.
 */
using System;
using System.Collections.Generic;

namespace PelroVik.Mango.Utilities.Diagnostics
{
    public static class PerformanceCounter
    {
        static Dictionary<string, DateTime> _counters = new Dictionary<string, DateTime>();

        public static void Start(string name)
        {
            // Starting a name that is already running throws from Dictionary.Add.
            _counters.Add(name, DateTime.Now);
        }

        public static TimeSpan Stop(string name)
        {
            DateTime finaltime = DateTime.Now;

            if (_counters.ContainsKey(name))
            {
                DateTime starttime = _counters[name];
                _counters.Remove(name);
                // Ticks are 100 ns, so a difference of 10,000 ticks prints as 1 ms.
                return new TimeSpan(finaltime.Ticks - starttime.Ticks);
            }

            // An unknown or already stopped name gives a zero span.
            return new TimeSpan(0);
        }

        public static void StopAndPrint(string name)
        {
            TimeSpan span = Stop(name);
            System.Diagnostics.Debug.WriteLine(string.Format("{0}: {1} ms", name, span.TotalMilliseconds));
        }
    }
}
