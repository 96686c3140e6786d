/*
 * Thrown when no session matches a token; SessionValidator converts it to a fault.
 */
using System;

namespace Authentication
{
    internal class SessionExpiredException : Exception
    {
        public SessionExpiredException()
            : base()
        {
        }
    }
}
