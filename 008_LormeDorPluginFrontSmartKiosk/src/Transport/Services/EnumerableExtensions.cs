/*
 * Adds a DistinctBy extension that keeps the first element for each key, in the order those keys
 * first appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> enumerable, Func<T, TKey> keySelector) =>
            enumerable.GroupBy(keySelector).Select(grp => grp.First());
    }
}
