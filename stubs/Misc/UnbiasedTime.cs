// Stand-in for the Unbiased Time asset, written for this build: the real one gives a time the
// player cannot cheat by changing the device clock; here it is the machine's clock plus Offset,
// which a test shifts to pass time (e.g. offline hours or a new day). Offset is cleared on
// Host.Resetting.
using System;
using UnityEngine;

public class UnbiasedTime
{
    public static readonly UnbiasedTime Instance = new UnbiasedTime();

    /// <summary>For tests: added to the machine's clock.</summary>
    public static TimeSpan Offset;

    static UnbiasedTime()
    {
        Host.Resetting += () => Offset = TimeSpan.Zero;
    }

    public DateTime Now() => DateTime.Now + Offset;
}
