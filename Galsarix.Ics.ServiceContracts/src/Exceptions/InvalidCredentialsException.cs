using System;

namespace Galsarix.Ics.ServiceContracts.Exceptions
{
    /// <summary>
    /// The server's answer to a sign-in with an unknown user name or a wrong password. It reaches the client as the
    /// type of the fault's ExceptionDetail.
    /// </summary>
    public class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(string message) : base(message)
        {
        }
    }
}
