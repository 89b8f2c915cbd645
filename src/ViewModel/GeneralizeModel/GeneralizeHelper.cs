using System.Linq;

namespace RalmeTec.ViewModel.GeneralizeModel
{
    /// <summary>
    /// The checks of the Generalize page's user name and password, by Windows' rules for local
    /// accounts.
    /// </summary>
    public static class GeneralizeHelper
    {
        private const int MaxUsernameLength = 20;
        private const int MaxPasswordLength = 127;
        private static readonly char[] IllegalUsernameChars = "\"/\\[]:;|=,+*?<>@".ToCharArray();

        /// <summary>
        /// 1 to 20 characters, none of " / \ [ ] : ; | = , + * ? &lt; &gt; @ or a control
        /// character, and not only dots and spaces.
        /// </summary>
        public static bool IsLegalUsername(string username)
        {
            return !string.IsNullOrEmpty(username)
                   && username.Length <= MaxUsernameLength
                   && username.IndexOfAny(IllegalUsernameChars) < 0
                   && !username.Any(char.IsControl)
                   && username.Trim('.', ' ').Length > 0;
        }

        /// <summary>
        /// Up to 127 characters without control characters; an empty password is allowed.
        /// </summary>
        public static bool IsLegalPassword(string password)
        {
            return password != null
                   && password.Length <= MaxPasswordLength
                   && !password.Any(char.IsControl);
        }
    }
}
