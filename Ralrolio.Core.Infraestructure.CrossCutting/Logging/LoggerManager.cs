/*
 * Each GetLogger call makes a new TraceLogger that keeps the type's full name and puts it, with a
 * colon, before every message. Info formats first, so Info("{0} rows", 3) from
 * GetLogger<Program>() traces "Ralrolio.Example.Data.Program: 3 rows".
 */
using System;
using System.Diagnostics;

namespace Ralrolio.Core.Infraestructure.CrossCutting.Logging
{
    /// <summary>
    /// Hands out loggers named after a type that write to System.Diagnostics.Trace.
    /// </summary>
    public static class LoggerManager
    {
        public static ILogger GetLogger<T>()
        {
            return new TraceLogger(typeof(T).FullName);
        }

        private class TraceLogger : ILogger
        {
            private readonly string name;

            public TraceLogger(string name)
            {
                this.name = name;
            }

            public void Info(string format, params object[] args)
            {
                Trace.TraceInformation("{0}: {1}", name, string.Format(format, args));
            }

            public void Fatal(string message)
            {
                Trace.TraceError("{0}: {1}", name, message);
            }

            public void Fatal(string message, Exception exception)
            {
                // The exception goes through its ToString, so its type, message and stack trace
                // follow the text.
                Trace.TraceError("{0}: {1} {2}", name, message, exception);
            }
        }
    }
}
