/*
 * Exception with a fixed message saying that a WS_FULL occurred during an operation.
 */
using System;

namespace Telsalin
{
    public class WSFULLException : Exception
    {
        public WSFULLException() : base("A WS_FULL occurred during the operation")
        {
        }
    }
}
