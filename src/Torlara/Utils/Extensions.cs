/*
 * Small extension shortcuts for strings, exceptions, arrays, dictionaries and times. Each one
 * builds a new value and leaves its receiver unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;

namespace Torlara.Utils
{
    internal static class Extensions
    {
        private static readonly DateTime k_Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        internal static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// Type, message, stack trace and inner exceptions; accepts null.
        /// </summary>
        internal static string Print(this Exception e)
        {
            // Exception.ToString already carries the type, message, stack trace and inner
            // exceptions.
            return e == null ? "(no exception)" : e.ToString();
        }

        internal static string FormatJson(this string json)
        {
            return JSON.Format(json);
        }

        /// <summary>
        /// A new array with the item at the end; a null array counts as empty.
        /// </summary>
        internal static T[] Add<T>(this T[] array, T item)
        {
            // The input is copied, so the caller's array is left as it was; each call copies every
            // element again.
            var list = array == null ? new List<T>() : new List<T>(array);
            list.Add(item);
            return list.ToArray();
        }

        internal static NameValueCollection ToNvc(this Dictionary<string, object> dict)
        {
            var nvc = new NameValueCollection();
            foreach (var pair in dict)
                nvc.Add(pair.Key, Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
            return nvc;
        }

        internal static string GetElementsSeparatedBy<T>(this IEnumerable<T> items, char separator)
        {
            // string.Join calls ToString on each item; an empty sequence gives "".
            return string.Join(separator.ToString(), items);
        }

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC.
        /// </summary>
        internal static long ToUnixTime(this DateTime time)
        {
            // ToUniversalTime treats an Unspecified time as local. The long cast drops
            // sub-millisecond parts: a time 1.5 s after the epoch gives 1500, and times before
            // 1970 give negative values.
            return (long)(time.ToUniversalTime() - k_Epoch).TotalMilliseconds;
        }
    }
}
