/*
 * Tests StandardTable by printing into a StringWriter. The tests cover loading, which merges
 * repeated codes and drops empty tokens and lines with a bare code; ordinal output order under any
 * culture; and AddRecord rejecting null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace WubiTableTransformers.Tests
{
    public class StandardTableTests
    {
        private static string[] PrintLines(StandardTable table)
        {
            var writer = new StringWriter();
            table.Print(writer);
            // Dropping empty entries keeps the trailing newline from adding an empty line.
            return writer.ToString().Split(new[] { writer.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void LoadMergesCodesAndSkipsEmptyTokensAndBareCodes()
        {
            var table = new StandardTable();
            // Trace: the double space gives an empty token that is skipped; the second "aa" adds 式
            // and repeats 工, which is merged; "bb" has no word and is dropped; the spaces and tab
            // around "cc" are trimmed.
            table.Load(new StringReader("aa 工  戈\n\naa 工 式\nbb\n  cc\t以 \n"));
            var lines = PrintLines(table);
            Assert.Equal(2, lines.Length);
            var first = lines[0].Split(' ');
            Assert.Equal("aa", first[0]);
            // The test does not fix the word order within a line, so both sides are sorted
            // ordinally before comparing.
            Assert.Equal(new[] { "工", "式", "戈" }.OrderBy(word => word, StringComparer.Ordinal), first.Skip(1).OrderBy(word => word, StringComparer.Ordinal));
            Assert.Equal("cc 以", lines[1]);
        }

        [Fact]
        public void PrintWritesCodesInOrdinalOrderWhateverTheCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // Czech sorts "ch" after "h".
                CultureInfo.CurrentCulture = new CultureInfo("cs-CZ");
                var table = new StandardTable();
                table.AddRecord("h", "工");
                table.AddRecord("ch", "以");
                table.AddRecord("b", "又");
                // By ordinal order 'b' < 'c' < 'h', so "ch" comes before "h".
                Assert.Equal(new[] { "b 又", "ch 以", "h 工" }, PrintLines(table));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AddRecordRejectsNull()
        {
            var table = new StandardTable();
            Assert.Throws<ArgumentNullException>(() => table.AddRecord(null, "工"));
            Assert.Throws<ArgumentNullException>(() => table.AddRecord("a", null));
        }
    }
}
