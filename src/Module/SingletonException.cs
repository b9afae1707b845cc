/*
 * An exception type with the four usual constructors, marked serializable, that carries no data
 * beyond the message and inner exception of Exception.
 */
using System;

namespace Lorvalor.Client.Module
{
    [Serializable]
    public class SingletonException : Exception
    {
        public SingletonException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public SingletonException(string message) : base(message)
        {
        }

        public SingletonException(Exception innerException) : base(null, innerException)
        {
        }

        public SingletonException()
        {
        }
    }
}
