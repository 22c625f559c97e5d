/*
 * Exception holding a message and, with the second constructor, the exception that caused it.
 */
using System;

namespace Ralrolio.Core.Domain.Exceptions
{
    public class InfraestructureDataException : Exception
    {
        public InfraestructureDataException(string message)
            : base(message)
        {
        }

        public InfraestructureDataException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
