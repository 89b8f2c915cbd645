using System.Diagnostics;
using System.Management;

namespace RalmeTec.ConditionVerify
{
    // if strOperation = ‘Contains’,verify if actualResult contains expectedResult
    // if strOperation = ‘Equals’,verify if actualResult equals expectedResult
    // if strOperation = ‘In’,verify if actualResult is contained in expectedResult
    // if strOperation = ‘Not contain’,verify if actualResult is not contains expectedResult
    // if strOperation = ‘Not equal’,verify if actualResult is not equal expectedResult
    // if strOperation = ‘Not in’,verify if actualResult is not contained in expectedResult
    // return false in all other cases
    public class CommandVerify : AbstractConditionVerify
    {
        /// <summary>
        /// Interpret the verification operator and expected value
        /// </summary>
        /// <param name="key">Command</param>
        /// <param name="strOperator">Operator to verify value, above mentioned</param>
        /// <param name="value">Expected Value</param>
        /// <returns>Return true or false</returns>
        public override bool Verify(string key, string strOperator, string value)
        {
            // A null key throws at Trim. The command output is trimmed before it is compared.
            var actualResult = ExecuteCmd(key.Trim());

            return CompareResult(actualResult, value, strOperator);
        }

        /// <summary>
        /// Execute CMD commands and get result
        /// </summary>
        /// <param name="cmdLine">CMD command</param>
        /// <returns>Command output</returns>
        private string ExecuteCmd(string cmdLine)
        {
            string output;
            // Please see https://docs.microsoft.com/en-us/dotnet/api/system.diagnostics.process for the detailed usage of Process Class
            using (Process process = new Process())
            {
                // it is convenient to execute cmd command
                // CreateNoWindow = true  Not create a new window
                // RedirectStandardInput = true   Inupt string in cmd to standard
                process.StartInfo = new ProcessStartInfo()
                {
                    FileName = "cmd.exe",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                };

                // The command is typed into an interactive cmd.exe through stdin. The appended
                // "&exit" makes cmd quit after the command, so ReadToEnd can return.
                process.Start();
                cmdLine += "&exit";
                //the argument & command should be removed from output
                process.StandardInput.WriteLine(cmdLine);
                process.StandardInput.AutoFlush = true;

                // Get execution result
                string rawOutput = process.StandardOutput.ReadToEnd();

                // Interactive cmd echoes the typed line. Everything up to and including the last
                // echo of cmdLine is cut away, leaving only the command's own output.
                output = rawOutput.Substring(rawOutput.LastIndexOf(cmdLine, System.StringComparison.Ordinal) + cmdLine.Length);
                // The output is read to the end before waiting, so the process never stalls on a
                // full output pipe.
                process.WaitForExit();
            }

            return output.Trim();
        }
    }
}
