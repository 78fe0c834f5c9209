/*
 * Runs the installer from the test output directory under mono as a child process, then checks its
 * exit code and standard error for each early outcome: usage (0), file not found (1), no signature
 * (2), system not supported (3) and copy failure (4). Each test instance gets a fresh temporary
 * folder that serves as TMPDIR and, except in the last test, as SystemRoot. Dispose deletes that
 * folder recursively. The last test points SystemRoot at a stubs/windows folder and checks that no
 * temporary batch or ACL files are left behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WubiTableTransformers.Tests
{
    /// <summary>
    /// Starts the built installer under mono, as its users start it, with TMPDIR at a fresh folder.
    /// </summary>
    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder.
        /// </summary>
        private readonly string tempDir;

        public InstallerTests()
        {
            tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempDir);
        }

        public void Dispose()
        {
            Directory.Delete(tempDir, true);
        }

        private string WriteFile(string content)
        {
            // The name is fixed, so a second call in the same test overwrites the first file.
            var path = Path.Combine(tempDir, "table.lex");
            File.WriteAllText(path, content);
            return path;
        }

        private int Run(string systemRoot, string arguments, out string error)
        {
            var exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MicrosoftWubiTableInstaller.exe");
            // The executable path is quoted so spaces in the output directory survive; arguments
            // are passed as given, so callers quote their own paths.
            var startInfo = new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", exePath, arguments));
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardError = true;
            // Pointing TMPDIR here puts the installer's temporary files where the last test can
            // look for them.
            startInfo.EnvironmentVariables["TMPDIR"] = tempDir;
            startInfo.EnvironmentVariables["SystemRoot"] = systemRoot;
            // Makes mono resolve Windows-style paths and letter case on a case-sensitive file
            // system.
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(startInfo))
            {
                // Standard error is read to the end before waiting; otherwise a full pipe could
                // block the child and WaitForExit would never return.
                error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void WithoutArgumentPrintsUsage()
        {
            string error;
            Assert.Equal(0, Run(tempDir, "", out error));
            Assert.StartsWith("Usage:", error);
        }

        [Fact]
        public void MissingFileIsNotFound()
        {
            string error;
            Assert.Equal(1, Run(tempDir, "\"" + Path.Combine(tempDir, "missing.lex") + "\"", out error));
            Assert.Contains("Error: file not found", error);
        }

        [Fact]
        public void FileWithoutSignatureIsInvalid()
        {
            string error;
            Assert.Equal(2, Run(tempDir, "\"" + WriteFile("notwubi!") + "\"", out error));
            Assert.Contains("Error: invalid table file", error);
        }

        [Fact]
        public void SystemWithoutChsWubiIsNotSupported()
        {
            string error;
            // The file starts with the signature, but the temporary folder used as SystemRoot
            // holds no table, so the system check fails with 3.
            Assert.Equal(3, Run(tempDir, "\"" + WriteFile("imscwubi") + "\"", out error));
            Assert.Contains("Error: system not supported", error);
        }

        [Fact]
        public void ValidTableGetsPastTheChecksAndLeavesNoTemporaryFiles()
        {
            // Climbs five levels from the output directory to reach the stub Windows tree.
            var systemRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "windows"));
            string error;
            // Mono refuses to shell-execute the batch file, so the copy step fails here.
            Assert.Equal(4, Run(systemRoot, "\"" + WriteFile("imscwubi") + "\"", out error));
            Assert.Contains("Error: fail to copy file", error);
            Assert.Empty(Directory.GetFiles(tempDir, "CopyChsWubiToSystem.*.bat"));
            Assert.Empty(Directory.GetFiles(tempDir, "SavedChsWubiACL.*.dat"));
        }
    }
}
