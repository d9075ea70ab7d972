/*
 * Runs Example.dll from the test output folder under the dotnet host, writes the script to its
 * standard input and returns everything it printed. A non-zero exit becomes an exception that
 * carries both standard error and standard output. Value reads back the last "name = value" line
 * of an output. TempPath gives each call a new folder, so files from different calls or runs never
 * clash.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Tests
{
    /// <summary>
    /// Runs the example (the start) in its own process, as a user would: the add-in keeps
    /// process-wide state, so each run gets a fresh host.
    /// </summary>
    internal static class ExampleRun
    {
        public static string Run(string input, params string[] args)
        {
            // No extra environment variables; the process inherits the test runner's environment.
            return Run((IDictionary<string, string>)null, input, args);
        }

        /// <summary>A run with these environment variables set for the example's process.</summary>
        public static string Run(IDictionary<string, string> env, string input, params string[] args)
        {
            // UseShellExecute must be false for .NET to redirect the three streams.
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            // ArgumentList passes each argument as its own item, so paths with spaces reach the
            // example whole.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            // Environment starts as a copy of this process's variables; entries here add to it or
            // override it.
            foreach (var variable in env ?? new Dictionary<string, string>())
            {
                start.Environment[variable.Key] = variable.Value;
            }
            using var process = Process.Start(start);
            // Carriage returns are stripped so every script line ends in "\n" alone. Closing
            // standard input gives the example end of input.
            process.StandardInput.Write(input.Replace("\r", ""));
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            string errors = process.StandardError.ReadToEnd();
            process.WaitForExit();
            // Commands that print "failed:" still need a zero exit; only a non-zero exit throws
            // here.
            if (process.ExitCode != 0)
            {
                throw new Exception($"example exited with {process.ExitCode}: {errors}\n{output}");
            }
            return output;
        }

        /// <summary>The value a line "name = value" printed last.</summary>
        public static string Value(string output, string name)
        {
            // Multiline makes ^ and $ match at each line, and the name is escaped. For example,
            // for name DocumentId, the line "  DocumentId = Document1@/t/a.scdoc" gives
            // "Document1@/t/a.scdoc". The last match wins and no match gives null. TrimEnd('\r')
            // is needed because $ matches only before "\n", so a "\r" would end up in the capture.
            var matches = Regex.Matches(output, "^\\s*" + Regex.Escape(name) + " = (.*)$", RegexOptions.Multiline);
            return matches.Count == 0 ? null : matches[matches.Count - 1].Groups[1].Value.TrimEnd('\r');
        }

        public static string TempPath(string name)
        {
            // The "N" format gives 32 hex digits with no dashes. Only the folder is created, never
            // the file, so a test can check whether the example wrote it.
            string folder = Path.Combine(Path.GetTempPath(), "modeling-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }
    }
}
