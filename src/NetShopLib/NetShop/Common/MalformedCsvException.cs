using System;

namespace NetShop.Common
{
    /// <summary>
    /// A CSV text that CsvReader can't split into records: an unclosed quote, text after a closing
    /// quote, or a record with more fields than the header.
    /// </summary>
    public class MalformedCsvException : Exception
    {
        public MalformedCsvException()
        {
        }

        public MalformedCsvException(string message)
            : base(message)
        {
        }
    }
}
