using System;


namespace Telsalin.TypeConverters
{
    /// <summary>
    /// Serializable so it can cross application domain boundaries.
    /// </summary>
    [Serializable]
    public class ConversionException : Exception
    {
        /// <summary>
        /// Bind the exception with a inner exception.
        /// </summary>
        /// <param name="inner">Inner exception bind with te ConvertionException</param>
        public ConversionException(Exception inner) : 
            base("An exception occured during the conversion", inner)
        {
        }
    }
}
