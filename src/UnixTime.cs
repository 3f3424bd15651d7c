using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

[SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
public class UnixTime {
    private static readonly DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public UnixTime() { }

    // Just for comparing against another time.
    private static DateTime deltaStart = DateTime.UtcNow;

    // Returns milliseconds elapsed since recently.
    public static long DeltaTimeMillis() {
        return (long) (DateTime.UtcNow - deltaStart).TotalMilliseconds;
    }

    // GMT (UTC) time.
    public static long CurrentTimeMillis() {
        return (long) (DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
    }

    // GMT (UTC) time.
    public static long CurrentTimeSecs() {
        return CurrentTimeMillis() / 1000;
    }

    // Local time.
    public static long LocalTimeMillis() {
        // Subtraction ignores DateTimeKind, so this is the UTC count shifted by the local offset.
        return (long)(DateTime.Now - Jan1st1970).TotalMilliseconds;
    }

    // Returns local time in seconds.
    public static long LocalTimeSecs() {
        return LocalTimeMillis() / 1000;
    }

    // Whole days since 1970 in local time.
    public static int LocalTimeDays() {
        return (int) (LocalTimeMillis() / 86400000L);
    }

    // Returns time from GMT. (Positive or Negative.)
    public static float TimeZoneOffset() {
        var minutes = (int) (DateTime.Now - DateTime.UtcNow).TotalMinutes;
        // The two clock reads are a moment apart, so the truncated minutes can fall one short.
        // Rounding to quarter hours absorbs that: 329 minutes gives 22 quarters, so 5.5 hours.
        return Mathf.RoundToInt(minutes / 15f) / 4.0f;
    }
}
