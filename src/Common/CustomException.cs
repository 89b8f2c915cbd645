using System;

namespace RalmeTec.Common
{
    /// <summary>
    /// An error whose message is meant for the user as it is, such as a step's filter the OS
    /// or release-version dialog cannot read.
    /// </summary>
    public class CustomException : Exception
    {
        public CustomException(string message) : base(message)
        {
        }
    }
}
