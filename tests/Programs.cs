using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Telsalin.Tests
{
    /// <summary>
    /// Runs the built programs in out/ the way the README does.
    /// </summary>
    static class Programs
    {
        public static string Root
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "Telsalin.sln")))
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                return dir;
            }
        }

        /// <summary>
        /// The lines a program in out/ prints.
        /// </summary>
        public static string[] Run(string exe)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", Path.Combine(Root, "out", exe));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                return output.TrimEnd('\n').Split('\n');
            }
        }
    }
}
