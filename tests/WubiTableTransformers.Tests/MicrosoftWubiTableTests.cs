/*
 * Checks MicrosoftWubiTable: the binary layout that text conversion produces, null for invalid
 * codes, signature checks when loading binary tables, and Encode rejecting words that contain
 * whitespace. Each test shares one file from GetTempFileName, and Dispose deletes it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace WubiTableTransformers.Tests
{
    public class MicrosoftWubiTableTests : IDisposable
    {
        private readonly string fileName = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(fileName);
        }

        private static int ReadInt32(byte[] data, int offset)
        {
            // BitConverter uses the host byte order, so these checks assume a little-endian host.
            return BitConverter.ToInt32(data, offset);
        }

        [Fact]
        public void LoadTextTableFileEncodesHeaderIndexAndRecords()
        {
            // 'b' has no code; "c" has two words. Every record here is 18 bytes long.
            File.WriteAllText(fileName, "ab 工\nc 以 又\n");
            var data = MicrosoftWubiTable.LoadTextTableFile(fileName);
            Assert.Equal("imscwubi", Encoding.ASCII.GetString(data, 0, 8));
            // The header fields at offsets 12, 16 and 20 hold the index start 64, the record start
            // 168 (64 plus 26 letters × 4 bytes) and the end of the three records.
            Assert.Equal(64, ReadInt32(data, 12));
            Assert.Equal(168, ReadInt32(data, 16));
            Assert.Equal(168 + 3 * 18, ReadInt32(data, 20));
            Assert.Equal(168 + 3 * 18, data.Length);
            var indexes = Enumerable.Range(0, 26).Select(letter => ReadInt32(data, 64 + letter * 4)).ToArray();
            // Each letter's index is the offset of its first record from the record start: 'a' is
            // at 0, 'b' has no record and shares 18 with 'c', and every later letter points at the
            // end, 54.
            Assert.Equal(new[] { 0, 18, 18 }.Concat(Enumerable.Repeat(3 * 18, 23)), indexes);
            // The record starts with its length 18. The code "ab" follows as UTF-16 little-endian,
            // padded with zeros to four characters, then the word 工 (U+5DE5) and a zero.
            var record = new byte[] { 18, 0, 1, 0, 2, 0, (byte)'a', 0, (byte)'b', 0, 0, 0, 0, 0, 0xE5, 0x5D, 0, 0 };
            Assert.Equal(record, data.Skip(168).Take(18));
        }

        [Theory]
        [InlineData("Ab 工\n")]
        [InlineData("abcde 工\n")]
        public void LoadTextTableFileGivesNullForAnInvalidCode(string text)
        {
            File.WriteAllText(fileName, text);
            Assert.Null(MicrosoftWubiTable.LoadTextTableFile(fileName));
        }

        [Fact]
        public void LoadBinaryTableFileGivesTheBytesOfATable()
        {
            var data = Encoding.ASCII.GetBytes("imscwubi\x0001\0");
            File.WriteAllBytes(fileName, data);
            // The whole file comes back unchanged, not just the signature.
            Assert.Equal(data, MicrosoftWubiTable.LoadBinaryTableFile(fileName));
            // A table that is open for reading elsewhere, or that may only be read, is still read.
            using (File.OpenRead(fileName))
            {
                Assert.Equal(data, MicrosoftWubiTable.LoadBinaryTableFile(fileName));
            }
        }

        [Theory]
        [InlineData("imscwub")]
        [InlineData("imscwubx")]
        public void LoadBinaryTableFileGivesNullWithoutTheSignature(string text)
        {
            File.WriteAllText(fileName, text);
            Assert.Null(MicrosoftWubiTable.LoadBinaryTableFile(fileName));
        }

        [Fact]
        public void EncodeRejectsAWordHoldingWhitespace()
        {
            var table = new MicrosoftWubiTable();
            table.AddRecord("a", "工 戈");
            Assert.Throws<FormatException>(() => table.Encode());
        }
    }
}
