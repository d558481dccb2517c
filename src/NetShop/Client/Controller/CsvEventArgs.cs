/*
 * Carries progress and message data for events raised during long product operations.
 * MessageEventArgs has one constructor for per-item messages, with an item id and a reset flag,
 * and another for progress totals. Members the chosen constructor does not set keep their default
 * values, and UrgentErrOccor and UrgentErrInfo are set only through their properties. CsvEventArgs
 * adds the ids of newly created items.
 */
using System.Collections.Generic;
namespace NetShop.Client.Controller
{
    public class MessageEventArgs
    {
        public string message { get; set; }
        public string successCount { get; set; }
        public int itemId { get; set; }
        public bool moveReset { get; set; }
        public int maxProgress { get; set; }
        public bool UrgentErrOccor { get; set; }
        public string UrgentErrInfo { get; set; }
        public MessageEventArgs(string message, string successCount, int itemId, bool moveReset)
        {
            this.message = message;
            this.successCount = successCount;
            this.itemId = itemId;
            this.moveReset = moveReset;
        }
        public MessageEventArgs(string message, int maxProgress, string successCount)
        {
            this.message = message;
            this.successCount = successCount;
            this.maxProgress = maxProgress;
        }
    }
    public class CsvEventArgs : MessageEventArgs
    {
        public IList<int> lstNewItemIds { get; set; }
        public CsvEventArgs(string message, int maxProgress, string successCount, IList<int> lstNewItemIds)
            : base(message, maxProgress, successCount)
        {
            this.message = message;
            this.maxProgress = maxProgress;
            this.successCount = successCount;
            this.lstNewItemIds = lstNewItemIds;
        }
    }
}
