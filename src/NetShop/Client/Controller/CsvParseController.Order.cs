using System.ComponentModel;
using NetShop.Common;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// The members of the CSV importer that the order importer (TaobaoOrderCsvPaserController)
    /// uses besides those of the product import.
    /// </summary>
    public partial class CsvParseController
    {
        /// <summary>
        /// The file the orders are read from.
        /// </summary>
        protected string filePath = string.Empty;

        /// <summary>
        /// The shop every imported order is put in.
        /// </summary>
        protected int autoDeleteTrade;

        protected BackgroundWorker worker;

        protected CsvReader csv;

        /// <summary>
        /// A message with no count: maxProgress sizes the progress bar, -1 marks the outcome.
        /// </summary>
        protected void SendMessage(string message, int maxProgress)
        {
            SendMessage(message, maxProgress, null, null);
        }
    }
}
