using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using NetShopEngine;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// Base of the exporters that write products to a platform's file on a BackgroundWorker: the
    /// subclass gathers the rows (ExportData, PrepareCSVData) and removes what it wrote when the
    /// user cancels (DeleteTempFileAndFolder); this class writes the file and reports through
    /// MessageSend.
    /// </summary>
    public abstract class CsvWriteController
    {
        public delegate void MessageEventHandler(object sender, MessageEventArgs e);

        /// <summary>
        /// Raised with the number of products (maxProgress) before the work, and with the outcome
        /// (maxProgress -1, successCount the products written) at the end.
        /// </summary>
        public event MessageEventHandler MessageSend;

        /// <summary>
        /// The DoWork handler of the BackgroundWorker that runs the export.
        /// </summary>
        public abstract void ExportData(object sender, DoWorkEventArgs e);

        /// <summary>
        /// The lines of the file, the titles first; null when they can't be made.
        /// </summary>
        protected abstract List<string[]> PrepareCSVData(DataTable dtProducts);

        protected abstract void DeleteTempFileAndFolder();

        protected void SendMessage(string message, int maxProgress, string successCount)
        {
            if (MessageSend != null)
            {
                MessageSend(this, new MessageEventArgs(message, maxProgress, successCount));
            }
        }

        /// <summary>
        /// Writes the lines to filePath: for Paipai (siteType 2) in GBK split by commas, for Taobao
        /// in UTF-16 split by tabs, after two lines (the version and the titles) when
        /// withVersionLines, as the Taobao assistant 5 file has them. A cell that starts with a
        /// quote is taken as already quoted (see ConvertCell); another one that holds the
        /// delimiter, a quote or a line break is quoted here. Every line is written whole, so
        /// fieldCount does not cut it.
        /// </summary>
        protected void WriteCSV(bool withVersionLines, int siteType, string filePath, List<string[]> data, int fieldCount)
        {
            if (data == null)
            {
                throw new InvalidOperationException("导出数据准备失败");
            }
            bool paipai = siteType == (int)EnumSiteType.拍拍;
            char delimiter = paipai ? ',' : '\t';
            Encoding encoding = paipai ? Encoding.GetEncoding(936) : Encoding.Unicode;
            string folder = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            using (StreamWriter writer = new StreamWriter(filePath, false, encoding))
            {
                if (withVersionLines)
                {
                    writer.WriteLine("version 1.00");
                    writer.WriteLine(Line(data[0], delimiter));
                }
                foreach (string[] line in data)
                {
                    writer.WriteLine(Line(line, delimiter));
                }
            }
        }

        private static string Line(string[] cells, char delimiter)
        {
            return string.Join(delimiter.ToString(), cells.Select(c => Cell(c, delimiter)));
        }

        private static string Cell(string cell, char delimiter)
        {
            if (string.IsNullOrEmpty(cell) || cell.StartsWith("\""))
            {
                return cell ?? string.Empty;
            }
            if (cell.IndexOf(delimiter) >= 0 || cell.IndexOfAny(new[] { '"', '\r', '\n' }) >= 0)
            {
                return Quote(cell);
            }
            return cell;
        }

        private static string Quote(string text)
        {
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// A cell of one line: its line breaks become spaces, and it is quoted.
        /// </summary>
        protected string ConvertCell(string text)
        {
            return Quote((text ?? string.Empty).Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' '));
        }

        /// <summary>
        /// A long text (a description) kept as it is, line breaks too, quoted.
        /// </summary>
        protected string ConvertToSaveCell(string text)
        {
            return Quote(text ?? string.Empty);
        }
    }
}
