/*
 * Minimal static logger that writes tagged lines to standard error. A message is written only when
 * its level is at or above MinimumLevel, which is static and shared by every caller.
 */
using System;

namespace Obravel.Logger
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error
    }

    public static class Log
    {
        public static LogLevel MinimumLevel { get; set; } = LogLevel.Info;

        public static bool ShouldLog(LogLevel level)
        {
            // Compares by enum order, where Debug < Info < Warning < Error; with the default Info,
            // Debug messages are dropped.
            return level >= MinimumLevel;
        }

        public static void i(string message)
        {
            Write(LogLevel.Info, message);
        }

        public static void w(string message)
        {
            Write(LogLevel.Warning, message);
        }

        public static void e(string message)
        {
            Write(LogLevel.Error, message);
        }

        public static void e(Exception exception)
        {
            Write(LogLevel.Error, exception.ToString());
        }

        private static void Write(LogLevel level, string message)
        {
            if (ShouldLog(level))
            {
                // Lines look like "[Warning] message". Writing through Console.Error lets callers
                // capture them with Console.SetError.
                Console.Error.WriteLine($"[{level}] {message}");
            }
        }
    }
}
