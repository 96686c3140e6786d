// Stand-in for the outside ProjectBase framework's logger: writes timestamped lines to the console.
using System;
using System.Globalization;

namespace ProjectBase.Tools.Logging
{
    public class Logger : ILogger
    {
        private static readonly object WriteLock = new object();

        public void LogInfo(string message)
        {
            Write("INFO", message);
        }

        public void LogError(string message)
        {
            Write("ERROR", message);
        }

        public void LogError(Exception exception)
        {
            Write("ERROR", exception.ToString());
        }

        public void LogFatal(string message)
        {
            Write("FATAL", message);
        }

        private static void Write(string level, string message)
        {
            lock (WriteLock)
            {
                Console.WriteLine("{0} [{1}] {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture), level, message);
            }
        }
    }
}
