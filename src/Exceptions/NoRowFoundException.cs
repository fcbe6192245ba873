/*
 * Signals that a lookup found no rows, with either a default message or one supplied by the
 * caller.
 */
using System;

namespace Calrevel.Connect.Exceptions
{
    public class NoRowFoundException : Exception
    {
        public NoRowFoundException()
            : base("Failed to find any rows.")
        {
        }

        public NoRowFoundException(string message)
            : base(message)
        {
        }
    }
}
