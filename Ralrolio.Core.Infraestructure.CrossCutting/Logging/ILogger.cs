/*
 * Information takes a format string with arguments; fatal takes text, optionally with an
 * exception.
 */
using System;

namespace Ralrolio.Core.Infraestructure.CrossCutting.Logging
{
    public interface ILogger
    {
        void Info(string format, params object[] args);

        void Fatal(string message);

        void Fatal(string message, Exception exception);
    }
}
