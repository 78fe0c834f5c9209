/*
 * Installs a binary Wubi table into the system input-method folder, doing all the work from the
 * constructor. It checks the argument file's signature, then checks that the system file exists.
 * It then writes and runs a hidden batch script that takes ownership of the system file, copies
 * the new table over it and puts back the owner and the saved permissions. Each failure prints a
 * message and ends the process with its own exit code, so later steps never run.
 */
using System;
using System.Diagnostics;
using System.IO;
using WubiTableTransformers;

namespace MicrosoftWubiTableInstaller
{
    internal sealed class Program
    {
        /// <summary>
        /// These are process exit codes, one per failing step; Environment.Exit with one of them
        /// ends the process at once.
        /// </summary>
        private const int FileNotFound = 1;
        private const int InvalidTableFile = 2;
        private const int SystemNotSupported = 3;
        private const int FailToCopyFile = 4;
        /// <summary>
        /// These paths are kept with unexpanded environment variables; the constructor expands
        /// them.
        /// </summary>
        private const string ChsWubiDir = "%SystemRoot%\\InputMethod\\CHS";
        private const string ChsWubiPath = "%SystemRoot%\\InputMethod\\CHS\\Chswubi.lex";
        private readonly string[] args;
        private readonly string fileName;
        private readonly string chsWubiDir;
        private readonly string chsWubiPath;
        /// <summary>
        /// Both paths are set by CopyFile and used by the batch writer and runner; the two temp
        /// files are deleted after the run.
        /// </summary>
        private string batchFilePath;
        private string aclFilePath;

        /// <summary>
        /// The order matters because each check ends the process on failure, so the copy is reached
        /// only for a valid table on a system that has the target file. With other than one
        /// argument the constructor prints usage and returns, leaving the later fields null.
        /// </summary>
        private Program(string[] args)
        {
            this.args = args;
            if (args.Length != 1)
            {
                ShowHelp();
                return;
            }
            fileName = args[0];
            chsWubiDir = Environment.ExpandEnvironmentVariables(ChsWubiDir);
            chsWubiPath = Environment.ExpandEnvironmentVariables(ChsWubiPath);
            CheckFile();
            CheckSystem();
            CopyFile();
        }

        private void ShowHelp()
        {
            Console.Error.WriteLine("Usage:");
            Console.Error.WriteLine("  " + Environment.GetCommandLineArgs()[0] + " FILE_NAME");
        }

        private void CheckFile()
        {
            // Existence is tested first because the loader opens the file directly; after that,
            // only the eight-byte signature is checked.
            if (!File.Exists(fileName))
            {
                Console.Error.WriteLine("Error: file not found");
                Environment.Exit(FileNotFound);
            }
            if (MicrosoftWubiTable.LoadBinaryTableFile(fileName) == null)
            {
                Console.Error.WriteLine("Error: invalid table file");
                Environment.Exit(InvalidTableFile);
            }
        }

        private void CheckSystem()
        {
            // A missing system table is reported as an unsupported system.
            if (!File.Exists(chsWubiPath))
            {
                Console.Error.WriteLine("Error: system not supported");
                Environment.Exit(SystemNotSupported);
            }
        }

        /// <summary>
        /// The inner finally removes both temp files whether the script succeeded or threw. The
        /// outer catch turns any exception, from the script or from the cleanup, into exit code 4.
        /// </summary>
        private void CopyFile()
        {
            batchFilePath = GetTempFileName("CopyChsWubiToSystem", "bat");
            aclFilePath = GetTempFileName("SavedChsWubiACL", "dat");
            try
            {
                try
                {
                    GenerateBatchFile();
                    ExecuteBatchFile();
                }
                finally
                {
                    if (File.Exists(batchFilePath))
                    {
                        File.Delete(batchFilePath);
                    }
                    if (File.Exists(aclFilePath))
                    {
                        File.Delete(aclFilePath);
                    }
                }
            }
            catch
            {
                Console.Error.WriteLine("Error: fail to copy file");
                Environment.Exit(FailToCopyFile);
            }
        }

        /// <summary>
        /// Builds a unique path without creating the file. The doubled braces are literal, giving
        /// for example CopyChsWubiToSystem.{guid}.bat in the temp folder.
        /// </summary>
        private string GetTempFileName(string name, string extension)
        {
            var tempDir = Path.GetTempPath();
            var uuid = Guid.NewGuid();
            var tempFileName = string.Format("{0}.{{{1}}}.{2}", name, uuid, extension);
            return Path.Combine(tempDir, tempFileName);
        }

        private void GenerateBatchFile()
        {
            using (TextWriter writer = new StreamWriter(batchFilePath, false, System.Text.Encoding.Default))
            {
                writer.WriteLine("@echo off");
                writer.WriteLine();
                // Ownership is taken first so the ACL can be saved and changed; the saved ACL lets
                // the original permissions be put back after the copy.
                writer.WriteLine("takeown /f \"{0}\"", chsWubiPath);
                writer.WriteLine("icacls \"{0}\" /save \"{1}\"", chsWubiPath, aclFilePath);
                writer.WriteLine("icacls \"{0}\" /grant Administrators:(F)", chsWubiPath);
                // The copy's result becomes the batch file's exit code.
                writer.WriteLine("set copyResult=0");
                // In a batch file % starts a variable, so each % in the source path is doubled to
                // stay literal; the || part sets the flag only when copy fails.
                writer.WriteLine("copy \"{0}\" \"{1}\" || set copyResult=1", fileName.Replace("%", "%%"), chsWubiPath);
                // Ownership goes back to TrustedInstaller before the saved ACL is restored.
                writer.WriteLine("icacls \"{0}\" /setowner \"NT SERVICE\\TrustedInstaller\"", chsWubiPath);
                // icacls /restore applies saved entries to files inside the given folder, so the
                // directory is passed rather than the file path.
                writer.WriteLine("icacls \"{0}\" /restore \"{1}\"", chsWubiDir, aclFilePath);
                writer.WriteLine("rem pause");
                writer.WriteLine("exit /b %copyResult%");
            }
        }

        /// <summary>
        /// Runs the script hidden and blocks until it ends. A nonzero exit code, taken from the
        /// copy flag, becomes an IOException that CopyFile reports as exit code 4.
        /// </summary>
        private void ExecuteBatchFile()
        {
            var process = new Process();
            process.StartInfo.FileName = batchFilePath;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.Start();
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new IOException("the batch file failed to copy the table");
            }
        }

        /// <summary>
        /// All work happens in the Program constructor.
        /// </summary>
        private static void Main(string[] args)
        {
            new Program(args);
        }
    }
}
