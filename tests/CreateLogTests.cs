/*
 * Runs the CreateLog console program under Mono with each of its options and checks what it
 * prints. Each test points Mono's local event log at a fresh temporary folder. The first test
 * chains the options so each run sees the sources the run before it left. The last test edits a
 * copied config to reach the error paths.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Backend.Tests
{
    public class CreateLogTests
    {
        static readonly string Exe = Run.Part("MS.IT.Ops.DataAccess/bin/Debug/CreateLog.exe");

        /// <summary>
        /// Every run must exit with code 0, even the ones that print an error. Passing exe runs a
        /// copy that has its own config.
        /// </summary>
        static string CreateLog(string eventLogFolder, string option, string exe = null)
        {
            var (code, output) = Run.Mono(exe ?? Exe, option, ("MONO_EVENTLOG_TYPE", "local:" + eventLogFolder));
            Assert.Equal(0, code);
            return output;
        }

        [Fact]
        public void CreatesWritesReportsAndRemovesTheConfiguredSources()
        {
            string folder = Run.TempFolder();

            // The steps depend on their order: -C and -s only find the log because -c made it, and
            // after -r both -s and -t report the source missing.
            Assert.Contains("ISRM Web source was created successfully for ISRM event log.", CreateLog(folder, "-c"));
            Assert.Contains("ISRM event log already exists for ISRM Web source.", CreateLog(folder, "-C"));
            string status = CreateLog(folder, "-s");
            Assert.Contains("ISRM Notifications Service event source detected.", status);
            Assert.Contains("ISRM event log detected.", status);

            Assert.Contains("Done writing test messages.", CreateLog(folder, "-t"));
            // Mono's local event log keeps each log as *.log files in a subfolder named after the
            // log, so the test messages are read back from there.
            string entries = string.Concat(Directory.GetFiles(Path.Combine(folder, "ISRM"), "*.log").Select(File.ReadAllText));
            Assert.Contains("Test message for ISRM", entries);

            string removed = CreateLog(folder, "-r");
            Assert.Contains("Event source ISRM Web was deleted successfully.", removed);
            Assert.Contains("Event log ISRM was deleted successfully.", removed);
            Assert.Contains("Event source ISRM Web does not exist.", CreateLog(folder, "-s"));
            Assert.Contains("ISRM Web event source does not exist.", CreateLog(folder, "-t"));
        }

        [Fact]
        public void AnyOtherOptionPrintsUsage()
        {
            string output = CreateLog(Run.TempFolder(), "");
            Assert.Contains("Usage:", output);
            Assert.Contains("CreateLog -s\t Reports status", output);
        }

        [Fact]
        public void AnEntryWithoutSourceIsReportedAndTheRunEndsNormally()
        {
            string folder = Run.TempFolder();
            string exe = Path.Combine(folder, "CreateLog.exe");
            File.Copy(Exe, exe);
            // Dropping the source attribute leaves one entry with only a log name, and removing
            // the ISRM Web entry leaves no complete one. -c then prints the exception's message
            // and stack trace, yet still exits 0.
            File.WriteAllText(exe + ".config", File.ReadAllText(Exe + ".config")
                .Replace("source=\"ISRM Notifications Service\" ", "").Replace("<add source=\"ISRM Web\" logName=\"ISRM\" />", ""));

            string output = CreateLog(Path.Combine(folder, "log"), "-c", exe);
            Assert.Contains(" Message :", output);
            Assert.Contains("StackTrace:", output);

            string empty = exe + ".config";
            // With that last entry gone too, -s reports the eventSources section as missing.
            File.WriteAllText(empty, File.ReadAllText(empty).Replace("<add logName=\"ISRM\" />", ""));
            Assert.Contains("Config file does not contain event log section '<eventSources>'", CreateLog(folder, "-s", exe));
        }
    }
}
