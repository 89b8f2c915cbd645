// Stand-in for System.Management.ManagementPath (WMI): an object path such as
// \\.\root\cimv2:Win32_Service.Name='x', read into its namespace, class and keys.
using System.Collections.Generic;
using WindowsHost;

namespace System.Management
{
    public class ManagementPath
    {
        private readonly string path;

        public ManagementPath(string path)
        {
            this.path = path ?? string.Empty;
            string relative = this.path;
            int colon = IndexOutsideQuotes(relative, ':');
            if (colon >= 0)
            {
                NamespacePath = relative.Substring(0, colon);
                relative = relative.Substring(colon + 1);
            }
            else if (IndexOutsideQuotes(relative, '\\') >= 0)
            {
                // A namespace alone, such as \\server\root\CIMV2 or root\CIMV2.
                NamespacePath = relative;
                relative = string.Empty;
            }
            int dot = IndexOutsideQuotes(relative, '.');
            string className = (dot < 0 ? relative : relative.Substring(0, dot)).Trim();
            ClassName = className.Length == 0 ? null : className;
            Keys = dot < 0 ? new Dictionary<string, object>() : Wql.Pairs(relative.Substring(dot + 1));
            if (Keys == null)
            {
                throw new ArgumentOutOfRangeException(nameof(path), "Invalid object path: " + path);
            }
        }

        /// <summary>The namespace part, with its server if any (\\.\root\cimv2), or null.</summary>
        internal string NamespacePath { get; }

        internal string ClassName { get; }

        /// <summary>The key properties of an instance path; empty for a class path.</summary>
        internal IDictionary<string, object> Keys { get; }

        public override string ToString()
        {
            return path;
        }

        private static int IndexOutsideQuotes(string text, char c)
        {
            char quote = '\0';
            for (int i = 0; i < text.Length; i++)
            {
                if (quote != '\0')
                {
                    if (text[i] == '\\')
                    {
                        i++;
                    }
                    else if (text[i] == quote)
                    {
                        quote = '\0';
                    }
                }
                else if (text[i] == '\'' || text[i] == '"')
                {
                    quote = text[i];
                }
                else if (text[i] == c)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
