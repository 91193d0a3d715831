/*
 * Exception type for the Telsalin.Data namespace that carries only a message.
 */
using System;

namespace Telsalin.Data
{
    public class DataException : Exception
    {
        public DataException(string msg) : base(msg)
        {
        }
    }
}
