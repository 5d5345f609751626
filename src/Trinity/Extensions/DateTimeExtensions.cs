/*
 * Adds Milliseconds(): the DateTime's ticks divided by 10,000, which gives whole milliseconds
 * since 0001-01-01.
 */
using UnityEngine;
using System;

namespace Trinity.Extensions {
    public static class DateTimeExtensions {
        public static long Milliseconds(this DateTime val) {
            return val.Ticks / TimeSpan.TicksPerMillisecond;
        }
    }
}
