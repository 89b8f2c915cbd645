using System;

namespace RalmeTec.Model
{
    /// <summary>
    /// An error whose message is meant for the user, such as an OS or release filter that cannot
    /// be shown.
    /// </summary>
    public class CustomException : Exception
    {
        public CustomException(string message) : base(message)
        {
        }
    }
}
