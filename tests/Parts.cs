/*
 * Finds each part's built program relative to the test assembly's folder. It runs that program
 * under mono in a child process, with SP_FARM naming the farm file, and returns what the program
 * printed. Test parallelization is switched off for the assembly, so tests that truncate the
 * shared database tables never overlap.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs a part's program under Mono, as its user would, against a farm file.</summary>
    static class Parts
    {
        static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Four levels up from a base like Root/tests/bin/Debug/net48/.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(Base, "..", "..", "..", ".."));

        public static readonly string SampleFarm = Path.Combine(Root, "stubs", "farm.xml");

        public static string Output(string part)
        {
            // Uses the configuration folder of the tests (e.g. Debug), so parts must be built in
            // the same configuration for net48.
            return Path.Combine(Root, part, "bin", new DirectoryInfo(Base).Parent.Name, "net48");
        }

        /// <summary>A copy of the sample farm that a test may change.</summary>
        public static string CopyFarm()
        {
            // GetTempFileName creates an empty file, hence the overwriting copy.
            string farm = Path.GetTempFileName();
            File.Copy(SampleFarm, farm, true);
            return farm;
        }

        public static string Run(string exe, string farm, params string[] args)
        {
            // Each argument is wrapped in quotes, so a value with spaces stays one argument.
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // Set only for the child process.
            start.EnvironmentVariables["SP_FARM"] = farm;
            using (Process process = Process.Start(start))
            {
                process.StandardInput.WriteLine();
                // Reading to the end before waiting prevents a hang when the output fills the
                // pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
