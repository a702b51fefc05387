using System;

namespace EodPgm
{
    /// <summary>
    /// Carries a readable message when the target cannot be reached or answers unexpectedly.
    /// </summary>
    public class EodCommunicationException : Exception
    {
        /// <summary>
        /// Exception containing error message if unable to communicate with Eod
        /// </summary>
        /// <param name="message">Descriptive message</param>
        public EodCommunicationException(string message) : base(message)
        {
        }
    }
}
