// Windows host stand-in: starts a Windows command line (Win32_Process.Create, a scheduled task's
// action) as a process of this machine. The line is split into the program and its arguments as
// Windows programs split it, backslashes kept, and /bin/sh starts the program, looking a name
// without a slash up on PATH as one file name.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace WindowsHost
{
    internal static class Shell
    {
        /// <summary>
        /// Starts commandLine in workingDirectory (the current one when empty). cmd.exe reads its
        /// command line itself, as on Windows, so it gets the rest of the line whole as one argument.
        /// Like a process started without a window, it gets no input and its output is dropped.
        /// exited, when given, is called with the process once it has exited.
        /// </summary>
        public static Process Start(string commandLine, string workingDirectory, Action<Process> exited = null)
        {
            List<string> words = Split(commandLine, out string rest);
            if (words.Count > 1 && Regex.IsMatch(words[0], @"(^|\\)cmd(\.exe)?$", RegexOptions.IgnoreCase))
            {
                words = new List<string> { words[0], rest };
            }
            var process = new Process();
            // Mono splits Arguments as a POSIX shell does, so each word goes in single quotes.
            process.StartInfo = new ProcessStartInfo("/bin/sh", "-c 'exec \"$0\" \"$@\"' " + string.Join(" ", words.Select(Quote)))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = string.IsNullOrEmpty(workingDirectory) ? Directory.GetCurrentDirectory() : workingDirectory
            };
            if (exited != null)
            {
                process.EnableRaisingEvents = true;
                process.Exited += (sender, e) => exited(process);
            }
            process.OutputDataReceived += (sender, e) => { };
            process.ErrorDataReceived += (sender, e) => { };
            process.Start();
            process.StandardInput.Close();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// The words of a Windows command line: blanks outside double quotes separate them, and a
        /// quote opens or closes a quoted part. Backslashes are kept, except before a quote: 2n of
        /// them and the quote give n and the quote opens or closes, 2n+1 give n and a plain quote.
        /// rest is the line after the first word.
        /// </summary>
        private static List<string> Split(string line, out string rest)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, inWord = false;
            rest = string.Empty;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '\\')
                {
                    int count = 1;
                    while (i + count < line.Length && line[i + count] == '\\')
                    {
                        count++;
                    }
                    bool beforeQuote = i + count < line.Length && line[i + count] == '"';
                    word.Append('\\', beforeQuote ? count / 2 : count);
                    i += count - 1;
                    if (beforeQuote && count % 2 == 1)
                    {
                        word.Append('"');
                        i++;
                    }
                    inWord = true;
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                    inWord = true;
                }
                else if ((c == ' ' || c == '\t') && !quoted)
                {
                    if (inWord)
                    {
                        words.Add(word.ToString());
                        word.Clear();
                        inWord = false;
                        if (words.Count == 1)
                        {
                            rest = line.Substring(i + 1);
                        }
                    }
                }
                else
                {
                    word.Append(c);
                    inWord = true;
                }
            }
            if (inWord)
            {
                words.Add(word.ToString());
            }
            return words;
        }

        /// <summary>Quotes a word for /bin/sh and for Mono's argument parser.</summary>
        private static string Quote(string word)
        {
            return "'" + word.Replace("'", "'\\''") + "'";
        }
    }
}
