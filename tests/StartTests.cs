using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WelriVo.Tests
{
    // Starts the built WelriVo.exe under mono, as a user would, and reads its exit code and output.
    public class StartTests
    {
        /// <summary>
        /// From a base of tests/bin/Debug/net8.0/, the four ".." steps reach the repository root
        /// and the parent's name picks the same configuration, giving src/bin/Debug/net48.
        /// </summary>
        private static readonly string BuildFolder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "..", "..", "..", "..", "src", "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net48"));

        private static (int ExitCode, string Output) Start(string exePath, string programFiles = null)
        {
            var info = new ProcessStartInfo("mono") { RedirectStandardOutput = true, UseShellExecute = false };
            info.ArgumentList.Add(exePath);
            info.ArgumentList.Add("scan");
            if (programFiles != null)
            {
                // ProgramFilesPath reads this variable first, so the child resolves Program Files
                // to the given folder.
                info.Environment["ProgramFiles"] = programFiles;
            }
            using Process process = Process.Start(info);
            // Output is read to the end before waiting, so a full pipe cannot block the child.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        [Fact]
        public void FromBuildFolderExitsWithExceptionCodeAndRunsNoCommand()
        {
            var (exitCode, output) = Start(Path.Combine(BuildFolder, "WelriVo.exe"));

            Assert.Equal(5, exitCode);
            Assert.Equal("", output);
        }

        [Fact]
        public void FromApprovedPathUnsignedExitsWithSignatureCodeAndRunsNoCommand()
        {
            string programFiles = Directory.CreateTempSubdirectory().FullName;
            try
            {
                string approvedPath = Path.Combine(programFiles, @"HP\HP Support Framework\Resources\WelriVo.exe");
                File.Copy(Path.Combine(BuildFolder, "WelriVo.exe"), approvedPath);
                foreach (string dll in new[] { "HP.SupportFramework.Common.dll", "HPSACommand.dll" })
                {
                    File.Copy(Path.Combine(BuildFolder, dll), Path.Combine(programFiles, dll));
                }

                var (exitCode, output) = Start(approvedPath, programFiles);

                // The copied build carries no HP Authenticode signature, so VerifyHPSignature
                // returns false.
                Assert.Equal(2, exitCode);
                Assert.Equal("", output);
            }
            finally
            {
                // Runs even when an assertion fails, removing the whole temporary tree.
                Directory.Delete(programFiles, true);
            }
        }
    }
}
