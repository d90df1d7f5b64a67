using System;

namespace Welnevan.DebugUtils
{
    /// <summary>
    /// Runtime checks that throw when they fail, in release builds too.
    /// </summary>
    public static class Assert
    {
        public static void NotNull(object obj)
        {
            if (obj == null)
                throw new InvalidOperationException("Assertion failed: value is null.");
        }

        public static void True(bool condition)
        {
            if (!condition)
                throw new InvalidOperationException("Assertion failed: condition is false.");
        }
    }
}
