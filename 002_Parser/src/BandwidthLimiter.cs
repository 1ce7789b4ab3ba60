/*
 * Records how many bytes were read and when, and reports whether the bytes read during the last
 * second exceed the rate chosen by the configured SpeedLimit. AddReadBytes appends a size and a
 * timestamp to two parallel lists. IsLimitReached sums those lists newest-first and trims older
 * entries. Both methods take the same lock, so the two lists stay the same length.
 */
using System;
using System.Collections.Generic;
using Configuration;

internal static class BandwidthLimiter
{
    #region Speed Limits
    internal static void AddReadBytes(long rLen)
    {
        // When limiting is disabled nothing is recorded, so the lists do not grow.
        if (ConfigurationManager.Instance.SpeedLimit == Configuration.SpeedLimit.Disabled)
        {
            return;
        }
        lock (locker)
        {

            chunks.Add(rLen);
            times.Add(DateTime.Now);
        }
    }

    internal static bool IsLimitReached()
    {
        long finalSpeed = 0;
        if (ConfigurationManager.Instance.SpeedLimit == Configuration.SpeedLimit.Disabled)
        {
            return false;// no limit
        }
        else if (ConfigurationManager.Instance.SpeedLimit == Configuration.SpeedLimit.Fastest)
        {
            finalSpeed = 4 * 1024 * 1024;
        }
        else if (ConfigurationManager.Instance.SpeedLimit == Configuration.SpeedLimit.Fast)
        {
            finalSpeed = 2 * 1024 * 1024;
        }
        else if (ConfigurationManager.Instance.SpeedLimit == Configuration.SpeedLimit.Medium)
        {
            finalSpeed = 1024 * 1024;
        }
        else if (ConfigurationManager.Instance.SpeedLimit == Configuration.SpeedLimit.Slow)
        {
            finalSpeed = 1024 * 512;
        }
        else if (ConfigurationManager.Instance.SpeedLimit == Configuration.SpeedLimit.Slowest)
        {
            finalSpeed = 1024 * 256;
        }

        lock (locker)
        {
            long totalSize = 0;
            bool limitReached = false;
            int index;
            // Walks from newest to oldest and stops at the first entry that is at least one second
            // old, or as soon as the sum passes the limit. For Medium (1,048,576 bytes), with
            // 600,000 and then 500,000 bytes read in the last second, the sum reaches 1,100,000
            // and the result is true.
            for (index = times.Count - 1; index >= 0; index--)
            {
                if (DateTime.Now.Ticks - times[index].Ticks >= TimeSpan.TicksPerSecond)
                {
                    break;
                }
                totalSize += chunks[index];
                if (totalSize > finalSpeed)
                {
                    limitReached = true;
                    break;
                }
            }
            // Entries before the stopping index are dropped. If the loop runs past the front
            // (index -1) or stops at 0, nothing is removed.
            if (index > 0)
            {
                chunks.RemoveRange(0, index);
                times.RemoveRange(0, index);
            }
            return limitReached;
        }
    }

    private static List<long> chunks = new System.Collections.Generic.List<long>();

    private static List<DateTime> times = new System.Collections.Generic.List<DateTime>();
    private static object locker = new object(); 
    #endregion
}
