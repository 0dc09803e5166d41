/*
 * Guards that throw when a value is null or empty, each kind with its own exception type, and two
 * extension methods that test for null or an empty sequence without throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BackItUp.Network.Common
{
    /// <summary>
    /// Argument and state checks that throw on null or empty values.
    /// </summary>
    public static class DiagnoseHelper
    {
        public static void CheckString(string value, string message)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException(message);
            }
        }

        public static void CheckReference(object value, string message)
        {
            if (value == null)
            {
                throw new InvalidOperationException(message);
            }
        }

        public static void CheckArgument(object value, string name)
        {
            // An empty string counts as missing here too, so "" gives ArgumentNullException just
            // as null does.
            if (value == null || (value is string text && text.Length == 0))
            {
                throw new ArgumentNullException(name);
            }
        }
    }

    public static class CommonExtensions
    {
        /// <summary>
        /// This is an extension method, so it can be called on a null reference and then returns
        /// true instead of throwing.
        /// </summary>
        public static bool IsNull(this object value)
        {
            return value == null;
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> values)
        {
            // Any() reads at most one element, so a lazy sequence is not enumerated in full.
            return values == null || !values.Any();
        }
    }
}
