using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NetShop.Common
{
    /// <summary>
    /// Reads delimited text (the CSV files of the shop assistants) record by record. Fields are split
    /// by the delimiter; a field that starts with a double quote may hold delimiters, line breaks and
    /// doubled quotes. Empty lines are skipped. With hasHeaders the first record names the fields.
    /// A record shorter than the header is handled by MissingFieldAction when a missing field is
    /// read; a record longer than the header, or a quote that is not closed, is malformed.
    /// </summary>
    public class CsvReader : IDisposable
    {
        private const char Quote = '"';
        private readonly TextReader reader;
        private readonly bool hasHeaders;
        private readonly char delimiter;
        private bool initialized;
        private string[] headers = new string[0];
        private string[] pending;
        private string[] record;
        private int fieldCount;
        private long recordIndex = -1;

        public CsvReader(TextReader reader, bool hasHeaders, char delimiter)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            this.reader = reader;
            this.hasHeaders = hasHeaders;
            this.delimiter = delimiter;
        }

        /// <summary>
        /// What reading a field that the current record lacks does: ParseError throws
        /// MissingFieldCsvException, ReplaceByEmpty gives "".
        /// </summary>
        public MissingFieldAction MissingFieldAction { get; set; }

        /// <summary>
        /// The number of fields of a record; reading it reads the header line first.
        /// </summary>
        public int FieldCount
        {
            get
            {
                EnsureInitialized();
                return fieldCount;
            }
        }

        public string[] GetFieldHeaders()
        {
            EnsureInitialized();
            return (string[])headers.Clone();
        }

        /// <summary>
        /// Moves to the next record; false at the end of the text.
        /// </summary>
        public bool ReadNextRecord()
        {
            EnsureInitialized();
            if (pending != null)
            {
                record = pending;
                pending = null;
            }
            else
            {
                record = ReadRecord();
            }
            if (record == null)
            {
                return false;
            }
            recordIndex++;
            if (record.Length > fieldCount)
            {
                throw new MalformedCsvException(string.Format("第{0}条记录有{1}个字段，多于{2}个", recordIndex + 1, record.Length, fieldCount));
            }
            return true;
        }

        /// <summary>
        /// The field of the current record.
        /// </summary>
        public string this[int field]
        {
            get
            {
                if (record == null)
                {
                    throw new InvalidOperationException("没有当前记录");
                }
                if (field < 0 || field >= fieldCount)
                {
                    throw new ArgumentOutOfRangeException("field");
                }
                if (field < record.Length)
                {
                    return record[field];
                }
                if (MissingFieldAction == MissingFieldAction.ReplaceByEmpty)
                {
                    return string.Empty;
                }
                throw new MissingFieldCsvException(string.Format("第{0}条记录缺少第{1}个字段", recordIndex + 1, field + 1));
            }
        }

        public void Dispose()
        {
            reader.Dispose();
        }

        private void EnsureInitialized()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            string[] first = ReadRecord();
            if (first == null)
            {
                return;
            }
            fieldCount = first.Length;
            if (hasHeaders)
            {
                headers = first;
            }
            else
            {
                pending = first;
            }
        }

        /// <summary>
        /// The fields of the next non-empty line (or lines, when a quoted field holds line breaks);
        /// null at the end of the text.
        /// </summary>
        private string[] ReadRecord()
        {
            while (reader.Peek() == '\r' || reader.Peek() == '\n')
            {
                reader.Read();
            }
            if (reader.Peek() == -1)
            {
                return null;
            }
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool fieldStart = true;
            while (true)
            {
                int c = reader.Read();
                if (c == Quote && fieldStart)
                {
                    ReadQuoted(field, fields.Count);
                    fieldStart = false;
                    continue;
                }
                if (c == -1 || c == '\r' || c == '\n')
                {
                    fields.Add(field.ToString());
                    if (c == '\r' && reader.Peek() == '\n')
                    {
                        reader.Read();
                    }
                    return fields.ToArray();
                }
                if (c == delimiter)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                    fieldStart = true;
                    continue;
                }
                fieldStart = false;
                field.Append((char)c);
            }
        }

        /// <summary>
        /// Reads a quoted field up to its closing quote, which must be followed by the delimiter or
        /// the end of the line.
        /// </summary>
        private void ReadQuoted(StringBuilder field, int fieldIndex)
        {
            while (true)
            {
                int c = reader.Read();
                if (c == -1)
                {
                    throw new MalformedCsvException(string.Format("第{0}个字段的引号没有结束", fieldIndex + 1));
                }
                if (c != Quote)
                {
                    field.Append((char)c);
                    continue;
                }
                if (reader.Peek() == Quote)
                {
                    reader.Read();
                    field.Append(Quote);
                    continue;
                }
                int next = reader.Peek();
                if (next != delimiter && next != '\r' && next != '\n' && next != -1)
                {
                    throw new MalformedCsvException(string.Format("第{0}个字段的引号后不是分隔符", fieldIndex + 1));
                }
                return;
            }
        }
    }
}
