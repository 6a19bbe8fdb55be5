// Stand-in for the agent's logging library (Torritix.DordeTor.Client.Logger): writes one console line per message.
using System;

namespace Torritix.DordeTor.Client.Logger
{
    /// <summary>
    /// Logger of one type.
    /// </summary>
    public interface ILogger
    {
        void Debug(string message);
        void Info(string message);
        void Error(string message);
    }

    /// <summary>
    /// Hands out loggers.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Returns a logger that names the given type.
        /// </summary>
        public static ILogger GetLogger(Type type) => new ConsoleLogger(type.Name);

        /// <summary>
        /// Writes time, level, type name and message on one line of the error stream.
        /// </summary>
        private sealed class ConsoleLogger(string typeName) : ILogger
        {
            public void Debug(string message) => Write("DEBUG", message);
            public void Info(string message) => Write("INFO", message);
            public void Error(string message) => Write("ERROR", message);

            private void Write(string level, string message) =>
                Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {typeName} {message}");
        }
    }
}
