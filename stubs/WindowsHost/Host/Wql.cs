// Windows host stand-in: the small part of WQL the program uses,
// SELECT <properties|*> FROM <class> [WHERE <property>=<value> [AND ...]], and the
// <property>=<value>[,...] keys of WMI object paths.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace WindowsHost
{
    internal class Wql
    {
        private static readonly Regex Select = new Regex(
            @"^\s*select\s+(?<properties>.+?)\s+from\s+(?<class>\w+)(?:\s+where\s+(?<where>.*?))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// One name=value pair and what follows it (AND, a comma or the end); a value is quoted
        /// ('' or "", with \ escapes) or bare.
        /// </summary>
        private static readonly Regex Pair = new Regex(
            @"\G\s*(?<name>\w+)\s*=\s*(?:'(?<quoted>(?:[^'\\]|\\.)*)'|""(?<quoted>(?:[^""\\]|\\.)*)""|(?<bare>[^\s,'""]+))\s*(?:and\b|,|$)",
            RegexOptions.IgnoreCase);

        public string ClassName { get; private set; }

        /// <summary>The selected property names, or null for *.</summary>
        public string[] Properties { get; private set; }

        public Dictionary<string, object> Where { get; private set; }

        public static Wql Parse(string query)
        {
            Match match = Select.Match(query ?? string.Empty);
            Dictionary<string, object> where = match.Success
                ? Pairs(match.Groups["where"].Success ? match.Groups["where"].Value : "")
                : null;
            if (where == null)
            {
                throw new ManagementException("Invalid query");
            }
            string properties = match.Groups["properties"].Value.Trim();
            return new Wql
            {
                ClassName = match.Groups["class"].Value,
                Properties = properties == "*" ? null : properties.Split(',').Select(p => p.Trim()).ToArray(),
                Where = where
            };
        }

        /// <summary>The instances of the class that meet the WHERE clause.</summary>
        public List<ManagementBaseObject> Run()
        {
            var objects = new List<ManagementBaseObject>();
            foreach (IDictionary<string, object> row in WmiClass.Named(ClassName).Instances().Where(Matches))
            {
                IDictionary<string, object> selected = row;
                if (Properties != null)
                {
                    selected = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    foreach (string name in Properties.Where(row.ContainsKey))
                    {
                        selected[name] = row[name];
                    }
                }
                // The whole row stays the object's identity, as WMI keeps an object's key properties.
                objects.Add(new ManagementObject(ClassName, selected, row));
            }
            return objects;
        }

        public bool Matches(IDictionary<string, object> row)
        {
            return Matches(row, Where);
        }

        /// <summary>True when each condition names a property of the row with that value (ignoring case).</summary>
        public static bool Matches(IDictionary<string, object> row, IDictionary<string, object> conditions)
        {
            return conditions.All(c => row.TryGetValue(c.Key, out object value) && value != null
                && string.Equals(Convert.ToString(value, CultureInfo.InvariantCulture),
                                 Convert.ToString(c.Value, CultureInfo.InvariantCulture),
                                 StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Parses name=value pairs joined by AND (a WHERE clause) or commas (object path keys),
        /// names matched ignoring case; null when the text is not such a list.
        /// </summary>
        public static Dictionary<string, object> Pairs(string text)
        {
            var pairs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            int position = 0;
            while (text.Substring(position).Trim().Length > 0)
            {
                Match match = Pair.Match(text, position);
                if (!match.Success)
                {
                    return null;
                }
                pairs[match.Groups["name"].Value] = match.Groups["quoted"].Success
                    ? Regex.Replace(match.Groups["quoted"].Value, @"\\(.)", "$1")
                    : match.Groups["bare"].Value;
                position = match.Index + match.Length;
            }
            return pairs;
        }
    }
}
