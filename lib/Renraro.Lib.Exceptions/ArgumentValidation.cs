/*
 * Guards that check one argument each and throw an ArgumentException or a subtype of it naming the
 * parameter; none returns a value, and each passes silently when the value is acceptable, so a
 * caller stops at the first bad argument.
 */
using System;

namespace Renraro.Lib.Exceptions
{
    /// <summary>
    /// Argument checks that throw the argument exceptions the API answers with 400
    /// </summary>
    public static class ArgumentValidation
    {
        /// <summary>
        /// For a non-nullable value type T the null test is never true, so the call does nothing; a
        /// given message replaces the default text.
        /// </summary>
        public static void ThrowIfNull<T>(this T value, string paramName, string message = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName, message ?? $"The value of '{paramName}' may not be null.");
            }
        }

        public static void ThrowIfNullOrWhitespace(this string value, string paramName)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException($"The value of '{paramName}' may not be null, empty or white space.", paramName);
            }
        }

        public static void ThrowIfNullOrEmpty(string value, string paramName)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException($"The value of '{paramName}' may not be null or empty.", paramName);
            }
        }

        /// <summary>
        /// Guid.Empty counts as empty, so an argument left at default(Guid) throws.
        /// </summary>
        public static void ThrowIfNullOrEmpty(Guid value, string paramName)
        {
            if (value == Guid.Empty)
            {
                throw new ArgumentException($"The value of '{paramName}' may not be empty.", paramName);
            }
        }

        public static void ThrowIfLessThanOrEqual(int value, int limit, string paramName)
        {
            if (value <= limit)
            {
                throw new ArgumentOutOfRangeException(paramName, value, $"The value of '{paramName}' must be larger than {limit}.");
            }
        }

        /// <summary>
        /// A null value compares as false against maxValue, so null passes; with maxValue 5, the
        /// value 5 passes and 6 throws.
        /// </summary>
        public static void ThrowIfLargerThan(int? value, int maxValue, string paramName, string message)
        {
            if (value > maxValue)
            {
                throw new ArgumentOutOfRangeException(paramName, value, message);
            }
        }
    }
}
