namespace Common.Utilities
{
    using System;

    /// <summary>
    /// Time helpers in whole seconds.
    /// </summary>
    public static class TimeUtils
    {
        /// <summary>
        /// The current time in unix seconds.
        /// </summary>
        /// <returns>Unix seconds.</returns>
        public static ulong Now()
        {
            return (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// Seconds passed since a time taken with <see cref="Now"/>; zero if the clock went back.
        /// </summary>
        /// <param name="start">The start in unix seconds.</param>
        /// <returns>Elapsed seconds.</returns>
        public static ulong Elapsed(ulong start)
        {
            var now = Now();
            return now > start ? now - start : 0;
        }
    }
}
