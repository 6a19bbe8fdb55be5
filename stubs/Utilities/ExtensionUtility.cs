// Stand-in for the agent's utilities library (Torritix.DordeTor.Client.Utilities): time, task and size helpers.
using System;
using System.Threading.Tasks;

namespace Torritix.DordeTor.Client.Utilities
{
    /// <summary>
    /// Extension and conversion helpers.
    /// </summary>
    public static class ExtensionUtility
    {
        /// <summary>
        /// Units of size, each 1024 of the one before.
        /// </summary>
        public enum SizeUnits
        {
            Byte, KB, MB, GB, TB
        }

        /// <summary>
        /// Converts a size from one unit to another.
        /// </summary>
        public static double BytesToSize(double value, SizeUnits from, SizeUnits to) => value * Math.Pow(1024, from - to);

        /// <summary>
        /// Seconds since the Unix epoch of a local (or unspecified) time.
        /// </summary>
        public static long ToUnixTimeStamp(this DateTime dateTime) => (long)(dateTime.ToUniversalTime() - DateTime.UnixEpoch).TotalSeconds;

        /// <summary>
        /// Local time of seconds since the Unix epoch.
        /// </summary>
        public static DateTime ConvertToSystemDateTimeFromUnixTimeStamp(this long unixTimeStamp) => DateTime.UnixEpoch.AddSeconds(unixTimeStamp).ToLocalTime();

        /// <summary>
        /// Waits for a task and returns its result.
        /// </summary>
        public static TResult GetAsyncResult<TResult>(this Task<TResult> task) => task.ConfigureAwait(false).GetAwaiter().GetResult();
    }
}
