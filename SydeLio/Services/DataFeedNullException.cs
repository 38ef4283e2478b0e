/*
 * A bare Exception subclass that adds no message, state or behaviour.
 */
using System;

namespace SydeLio.Services
{
    public class DataFeedNullException : Exception
    {
        public DataFeedNullException() : base()
        {
        }
    }
}
