using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// The tests start FilmPrint and FilmPrintCMD as processes that share one IPC port name.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FilmPrint.Tests
{
    /// <summary>
    /// Runs the built programs under mono, as a user does, from the test's output folder.
    /// </summary>
    static class Programs
    {
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        public static Process Start(string exe, params string[] args)
        {
            var info = new ProcessStartInfo("mono",
                "\"" + Path.Combine(Dir, exe) + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }
        /// <summary>
        /// Runs FilmPrintCMD; its exit code as a shell sees it, and what it printed.
        /// </summary>
        public static (int code, string output) Cmd(params string[] args)
        {
            using (Process process = Start("FilmPrintCMD.exe", args))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }
        public static int Code(ErrCode code)
        {
            return (int)code & 0xFF;
        }
    }
}
