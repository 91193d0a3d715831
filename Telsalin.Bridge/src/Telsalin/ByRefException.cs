using System;

namespace Telsalin
{
    /// <summary>
    /// A value assigned to a ByRef could not be stored as the type it holds.
    /// </summary>
    public class ByRefException : Exception
    {
        public ByRefException() : base("The value cannot be stored in the ByRef")
        {
        }
    }
}
