namespace NetShop.Common
{
    /// <summary>
    /// A field the record lacks; the importers also throw it for a column the file lacks.
    /// </summary>
    public class MissingFieldCsvException : MalformedCsvException
    {
        public MissingFieldCsvException()
        {
        }

        public MissingFieldCsvException(string message)
            : base(message)
        {
        }
    }
}
