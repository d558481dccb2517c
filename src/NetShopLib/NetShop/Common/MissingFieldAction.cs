namespace NetShop.Common
{
    /// <summary>
    /// What CsvReader does when a record has fewer fields than the header.
    /// </summary>
    public enum MissingFieldAction
    {
        ParseError,
        ReplaceByEmpty
    }
}
