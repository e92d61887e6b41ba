using System;

namespace Amazon.Auth.Map.Utility
{
    /// <summary>
    /// Argument checks.
    /// </summary>
    public static class Require
    {
        /// <summary>
        /// Throws an <see cref="ArgumentNullException"/> when the value is null.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <param name="name">The parameter name.</param>
        public static void IsNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
