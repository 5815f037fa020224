/*
 * A plain Exception subclass whose three constructors pass an optional message and inner cause
 * straight to the base class.
 */
using System;

namespace com.jalbero.jm.auth
{
    public class AuthException : Exception
    {

        public AuthException() : base()
        {
        }

        public AuthException(string message) : base(message)
        {
        }

        public AuthException(string message, Exception cause) : base(message, cause)
        {
        }
    }
}
