/*
 * Holds a code-to-words table, reads it from and writes it to a whitespace-separated text format,
 * and supplies validation and little-endian byte helpers to subclasses that encode it. Words are
 * stored per code in a set, so duplicates collapse. Codes are kept sorted by ordinal comparison,
 * which is the order that Print and subclasses see when enumerating. Load performs no validation;
 * subclasses call ValidateCode and ValidateValue while encoding.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace WubiTableTransformers
{
    [Serializable]
    public class StandardTable  // 标准化词库
    {
        /// <summary>
        /// Ordinal sorting compares char codes, so "a" &lt; "ab" &lt; "b" regardless of culture.
        /// </summary>
        private readonly IDictionary<string, ISet<string>> records;

        public StandardTable()
        {
            records = new SortedDictionary<string, ISet<string>>(StringComparer.Ordinal);
        }

        /// <summary>
        /// Creates the bucket for a new code on first use; adding a word that is already present
        /// for that code has no effect.
        /// </summary>
        public void AddRecord(string code, string value)
        {
            if (code == null)
            {
                throw new ArgumentNullException("code");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            ISet<string> bucket;
            if (!records.TryGetValue(code, out bucket))
            {
                bucket = new HashSet<string>();
                records.Add(code, bucket);
            }
            bucket.Add(value);
        }

        /// <summary>
        /// Writes one line per code: the code, then each word after a single space, in set
        /// enumeration order. Codes with no words are skipped.
        /// </summary>
        public void Print(TextWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            foreach (KeyValuePair<string, ISet<string>> record in records)
            {
                if (record.Value.Count > 0)
                {
                    writer.Write(record.Key);
                    foreach (string value in record.Value)
                    {
                        writer.Write(' ');
                        writer.Write(value);
                    }
                    writer.WriteLine();
                }
            }
        }

        public void Print()
        {
            Print(Console.Out);
        }

        public void Load(TextReader reader)  // 规范文本格式
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            while (true)
            {
                string line = reader.ReadLine();
                if (line == null)
                {
                    break;
                }
                string code = null;
                // Split with no arguments breaks on every whitespace character and leaves empty
                // strings between consecutive separators, which are skipped. For example, "ab  x
                // y" gives code "ab" with words x and y, and a line holding only a code adds
                // nothing.
                string[] values = line.Split();
                foreach (string value in values)
                {
                    if (value.Length > 0)
                    {
                        if (code == null)
                        {
                            code = value;
                        }
                        else
                        {
                            AddRecord(code, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only non-empty codes made of lowercase ASCII letters; anything else throws
        /// FormatException.
        /// </summary>
        protected void ValidateCode(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new FormatException();
            }
            foreach (var letter in code)
            {
                if (letter < 'a' || letter > 'z')
                {
                    throw new FormatException();
                }
            }
        }

        /// <summary>
        /// Rejects empty words and words containing whitespace, which would break the one-line text
        /// format.
        /// </summary>
        protected void ValidateValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new FormatException();
            }
            foreach (var letter in value)
            {
                if (char.IsWhiteSpace(letter))
                {
                    throw new FormatException();
                }
            }
        }

        /// <summary>
        /// Writes the lowest byte first: 64 becomes 40 00 00 00 in hex, and negative values keep
        /// their two's-complement bytes.
        /// </summary>
        protected byte[] EncodeInt32(int value)
        {
            var result = new byte[4];
            result[0] = (byte)((value >> 0) & 0xFF);
            result[1] = (byte)((value >> 8) & 0xFF);
            result[2] = (byte)((value >> 16) & 0xFF);
            result[3] = (byte)((value >> 24) & 0xFF);
            return result;
        }

        protected byte[] EncodeInt16(short value)
        {
            var result = new byte[2];
            result[0] = (byte)((value >> 0) & 0xFF);
            result[1] = (byte)((value >> 8) & 0xFF);
            return result;
        }

        /// <summary>
        /// Keeps only the low byte of each char, so the result is exact only for characters below
        /// 256.
        /// </summary>
        protected byte[] EncodeAsciiString(string value)
        {
            var result = new byte[value.Length];
            for (var index = 0; index < value.Length; index += 1)
            {
                result[index] = (byte)value[index];
            }
            return result;
        }

        /// <summary>
        /// Hands subclasses the live dictionary, so changes made through it alter this table.
        /// </summary>
        protected IDictionary<string, ISet<string>> Records
        {
            get
            {
                return records;
            }
        }
    }
}
