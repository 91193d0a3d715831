/*
 * Exception type for the Telsalin.Markup namespace that carries only a message.
 */
using System;

namespace Telsalin.Markup
{
    public class MarkupException : Exception
    {
        public MarkupException(string msg) : base(msg)
        {
        }
    }
}
