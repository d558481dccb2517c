namespace NetShop.Client.DTO
{
    /// <summary>
    /// The kind of a product check message (ProductCheckDTO.Type).
    /// </summary>
    public enum ProductCheckType
    {
        /// <summary>
        /// The check stopped before its end: it failed.
        /// </summary>
        CheckBusinessStop = 4,

        /// <summary>
        /// The check has finished.
        /// </summary>
        CheckBusinessSuccess = 5
    }
}
