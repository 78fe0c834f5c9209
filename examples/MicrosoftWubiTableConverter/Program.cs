/*
 * Reads the text table named by the first argument into a StandardTable and prints it normalized,
 * then reads the same file again with MicrosoftWubiTable.LoadTextTableFile and writes the bytes to
 * the second argument. The file is parsed twice, once for printing and once for conversion. A null
 * conversion means an invalid code or word and gives exit code 1.
 */
using System;
using System.IO;
using WubiTableTransformers;

namespace MicrosoftWubiTableConverter
{
    /// <summary>
    /// Example: prints a text code table normalized and writes it in the binary format that the
    /// installer takes.
    /// </summary>
    internal static class Program
    {
        private const int InvalidTextTable = 1;

        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage:");
                Console.Error.WriteLine("  " + Environment.GetCommandLineArgs()[0] + " TEXT_FILE_NAME TABLE_FILE_NAME");
                return 0;
            }
            var table = new StandardTable();
            using (TextReader reader = new StreamReader(args[0]))
            {
                table.Load(reader);
            }
            // Printing runs before the conversion check, so a table is printed even when the
            // conversion then rejects it.
            table.Print();
            var tableData = MicrosoftWubiTable.LoadTextTableFile(args[0]);
            if (tableData == null)
            {
                Console.Error.WriteLine("Error: invalid code or word");
                return InvalidTextTable;
            }
            File.WriteAllBytes(args[1], tableData);
            return 0;
        }
    }
}
