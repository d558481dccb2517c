namespace NetShopEngine
{
    /// <summary>
    /// One operation on one kind of data (for example "autoget_api": get a shop's interface keys).
    /// </summary>
    public class DataOpeType
    {
        public DataOpeType(ContentTypeEnum contentType, string code, string name)
        {
            ContentType = contentType;
            Code = code;
            Name = name;
        }

        public ContentTypeEnum ContentType { get; private set; }
        public string Code { get; private set; }
        public string Name { get; private set; }
    }
}
