// Stand-in for System.Management.Automation.PowerShell (PowerShellStandard.Library). It runs the
// two scripts the program sends, param($name) (Get-Service -Name $name).StartType and
// param($name) (Get-ScheduledTask -TaskName $name).State, from the stand-in host's service table
// and task store, and fails on any other script.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using WindowsHost;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private const string Param = @"^\s*param\s*\([^)]*\)\s*";
        private const string Argument = @"\s+\$(?<argument>\w+)\s*\)";

        private static readonly Regex GetServiceStartType = new Regex(
            Param + @"\(\s*Get-Service\s+-Name" + Argument + @"\.StartType\s*$", RegexOptions.IgnoreCase);

        private static readonly Regex GetScheduledTaskState = new Regex(
            Param + @"\(\s*Get-ScheduledTask\s+-TaskName" + Argument + @"\.State\s*$", RegexOptions.IgnoreCase);

        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private string script;

        private PowerShell()
        {
        }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddScript(string script)
        {
            this.script = script;
            return this;
        }

        public PowerShell AddParameter(string parameterName, object value)
        {
            parameters[parameterName] = value;
            return this;
        }

        /// <summary>
        /// The value of the property for each service or task found. When none is found, the
        /// cmdlet reports an error and the property of nothing is $null: one null result.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            var results = new Collection<PSObject>();
            Match match = GetServiceStartType.Match(script ?? string.Empty);
            if (match.Success)
            {
                int? start = ServiceTable.Start(Value(match.Groups["argument"].Value));
                results.Add(start == null ? null : new PSObject((ServiceStartMode)start.Value));
                return results;
            }
            match = GetScheduledTaskState.Match(script ?? string.Empty);
            if (match.Success)
            {
                string name = Value(match.Groups["argument"].Value);
                foreach (string path in TaskStore.Paths().Where(p => string.Equals(p.Substring(p.LastIndexOf('\\') + 1), name, StringComparison.OrdinalIgnoreCase)))
                {
                    results.Add(new PSObject(TaskStore.State(path)));
                }
                if (results.Count == 0)
                {
                    results.Add(null);
                }
                return results;
            }
            throw new NotSupportedException("The stand-in PowerShell runs only (Get-Service -Name x).StartType and (Get-ScheduledTask -TaskName x).State, not: " + script);
        }

        public void Dispose()
        {
        }

        /// <summary>The value of the script's $parameter.</summary>
        private string Value(string parameter)
        {
            parameters.TryGetValue(parameter, out object value);
            return value?.ToString();
        }
    }
}
