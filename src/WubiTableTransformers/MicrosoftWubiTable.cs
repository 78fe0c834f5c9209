/*
 * Converts a table of codes and words into a binary lexicon layout, and checks binary files for
 * that layout's signature. Encode walks the inherited sorted records and validates each one. It
 * packs every code-word pair with EncodePair and notes, for each letter a to z, where that
 * letter's group starts. It then writes a fixed header, the 26 offsets and the records.
 * LoadTextTableFile chains Load and Encode and returns null on format errors, while
 * LoadBinaryTableFile checks only the signature.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace WubiTableTransformers
{
    public class MicrosoftWubiTable : StandardTable
    {
        public byte[] Encode()
        {
            // Holds one offset per first letter, relative to the start of the record block.
            var indexes = new int[26];
            // Starts at the character just before 'a', so the first catch-up step fills the entry
            // for 'a'.
            var currentLetter = '`';
            var records = new List<byte>();
            foreach (var record in Records)
            {
                // Validation also guarantees that Key[0] exists and lies in a to z, which keeps
                // the index below in the range 0 to 25.
                ValidateCode(record.Key);
                // Records arrive in ordinal order, so first letters only rise, and letters with no
                // codes get the offset of the next group. For example, if the first code is "bc",
                // the entries for a and b are both 0.
                while (currentLetter < record.Key[0])
                {
                    currentLetter++;
                    indexes[currentLetter - 'a'] = records.Count;
                }
                // Each word of one code is numbered from 1, in the set's enumeration order.
                var indexInGroup = 0;
                foreach (var value in record.Value)
                {
                    ValidateValue(value);
                    indexInGroup += 1;
                    var recordData = EncodePair(record.Key, value, indexInGroup);
                    records.AddRange(recordData);
                }
            }
            // Letters after the last used one point at the end of the records.
            while (currentLetter < 'z')
            {
                currentLetter++;
                indexes[currentLetter - 'a'] = records.Count;
            }
            var result = new List<byte>();
            // The bytes written before the index table total 64, and with the 26 four-byte offsets
            // they total 168, matching the two offsets written below; the third offset is the end
            // of the records.
            result.AddRange(EncodeAsciiString("imscwubi"));
            result.AddRange(EncodeInt16(1));
            result.AddRange(EncodeInt16(1));
            result.AddRange(EncodeInt32(64));
            result.AddRange(EncodeInt32(168));
            result.AddRange(EncodeInt32(168 + records.Count));
            result.AddRange(EncodeInt32(0x78563412));
            result.AddRange(new byte[9 * 4]);
            foreach (var index in indexes)
            {
                result.AddRange(EncodeInt32(index));
            }
            result.AddRange(records);
            return result.ToArray();
        }

        /// <summary>
        /// Layout, little-endian: bytes 0-1 hold the record length, 2-3 the index in the group and
        /// 4-5 the code length. Bytes 6-13 are four two-byte code slots with only the low byte set,
        /// followed by the word in UTF-16 and two zero bytes. For example, a two-character word
        /// gives 16 + 4 = 20 bytes.
        /// </summary>
        public byte[] EncodePair(string code, string value, int index)
        {
            var result = new byte[2 + 2 + 2 + 4 * 2 + value.Length * 2 + 2];
            if (result.Length > 65535)
            {
                throw new FormatException();
            }
            result[0] = (byte)((result.Length >> 0) & 0xFF);
            result[1] = (byte)((result.Length >> 8) & 0xFF);
            result[2] = (byte)((index >> 0) & 0xFF);
            result[3] = (byte)((index >> 8) & 0xFF);
            // Codes longer than the four slots cannot fit. This FormatException, like the size
            // check, makes LoadTextTableFile return null.
            if (code.Length > 4)
            {
                throw new FormatException();
            }
            result[4] = (byte)((code.Length >> 0) & 0xFF);
            result[5] = (byte)((code.Length >> 8) & 0xFF);
            for (var charIndex = 0; charIndex < code.Length; charIndex += 1)
            {
                result[6 + charIndex * 2 + 0] = (byte)code[charIndex];
            }
            for (var charIndex = 0; charIndex < value.Length; charIndex += 1)
            {
                result[14 + charIndex * 2 + 0] = (byte)((value[charIndex] >> 0) & 0xFF);
                result[14 + charIndex * 2 + 1] = (byte)((value[charIndex] >> 8) & 0xFF);
            }
            return result;
        }

        /// <summary>
        /// Only format errors become null; I/O errors such as a missing file propagate.
        /// </summary>
        public static byte[] LoadTextTableFile(string fileName)
        {
            try
            {
                var table = new MicrosoftWubiTable();
                using (TextReader reader = new StreamReader(fileName))
                {
                    table.Load(reader);
                }
                return table.Encode();
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the whole file unchanged when its first eight bytes match the signature, and
        /// null otherwise; files shorter than the signature are rejected before the comparison.
        /// </summary>
        public static byte[] LoadBinaryTableFile(string fileName)
        {
            byte[] fileData;
            using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                var fileLength = stream.Length;
                fileData = new byte[fileLength];
                stream.Read(fileData, 0, fileData.Length);
            }
            if (fileData.Length < "imscwubi".Length)
            {
                return null;
            }
            for (var index = 0; index < "imscwubi".Length; index += 1)
            {
                if (fileData[index] != "imscwubi"[index])
                {
                    return null;
                }
            }
            return fileData;
        }
    }
}
