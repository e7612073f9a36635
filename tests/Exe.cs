using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Runs a program's exe under mono, as its user does, and gives back what it printed.
    /// </summary>
    static class Exe
    {
        /// <summary>
        /// The folder of the built tests, beside the programs and data they use.
        /// </summary>
        public static readonly string Folder = Path.GetDirectoryName(typeof(Exe).Assembly.Location);

        public static string Run(string exe, string arguments, out int exitCode)
        {
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }
    }
}
