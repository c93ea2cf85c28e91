// Stand-in for the maker's core library (not available here): logging to System.Diagnostics.Trace,
// each entry with its level as the category.
using System;
using System.Globalization;

namespace Telvonex.Core.Logging
{
    internal interface ILog
    {
        void Trace(string message);

        void Debug(string message);

        void Warn(string message);

        void Error(string message);
    }

    internal static class Log
    {
        public static void Trace(string message) => Write(nameof(Trace), message);

        public static void Debug(string message) => Write(nameof(Debug), message);

        public static void Info(string message) => Write(nameof(Info), message);

        public static void Info(string format, params object[] args) => Info(string.Format(CultureInfo.InvariantCulture, format, args));

        public static void Warn(string message) => Write(nameof(Warn), message);

        public static void Error(string message) => Write(nameof(Error), message);

        public static void Error(Exception exception) => Error(exception.ToString());

        public static ILog Create() => new Logger();

        private static void Write(string level, string message)
        {
            System.Diagnostics.Trace.WriteLine(message, level);
        }

        private class Logger : ILog
        {
            void ILog.Trace(string message) => Trace(message);

            void ILog.Debug(string message) => Debug(message);

            void ILog.Warn(string message) => Warn(message);

            void ILog.Error(string message) => Error(message);
        }
    }
}
