namespace NetShop.Client.DTO
{
    /// <summary>
    /// The print settings of the user (section Logistics): how many copies of a delivery note, the
    /// title of each copy, and the note printed on it.
    /// </summary>
    public class LogisiticsBillPrintSettingDTO
    {
        public int PrintCopies { get; set; }
        public string CopyTitle1 { get; set; }
        public string CopyTitle2 { get; set; }
        public string CopyTitle3 { get; set; }
        public string CopyTitle4 { get; set; }
        public string Memo { get; set; }
    }
}
