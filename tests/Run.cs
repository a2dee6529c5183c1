/*
 * Resolves paths of the built parts from the repository root, runs a program under mono and
 * captures its exit code and output, and makes a fresh empty temp folder on each call.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Backend.Tests
{
    /// <summary>Paths of the built parts and a way to run their programs under Mono.</summary>
    static class Run
    {
        /// <summary>
        /// Three levels above the test's base directory.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));

        public static string Part(string relative) { return Path.Combine(Root, relative); }

        /// <summary>Runs a .NET program under mono and returns its exit code and output.</summary>
        public static (int code, string output) Mono(string exe, string args, params (string name, string value)[] environment)
        {
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            foreach (var (name, value) in environment) start.EnvironmentVariables[name] = value;
            using (var process = Process.Start(start))
            {
                // Standard output is read to its end before standard error, so the output holds
                // all of stdout followed by all of stderr, not interleaved.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        public static string TempFolder()
        {
            // A GUID in N format (32 hex digits, no hyphens) keeps each folder unique.
            string folder = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
