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

        /// <summary>
        /// An operation of one kind (an upload, ...) with the number that the task tables keep for
        /// it (sys_uploadTaskDetail.dataOperateValue).
        /// </summary>
        public DataOpeType(ContentTypeEnum contentType, OpeTypeEnum opeType, string code, string name, int value)
            : this(contentType, code, name)
        {
            OpeType = opeType;
            Value = value;
        }

        public ContentTypeEnum ContentType { get; private set; }
        public string Code { get; private set; }
        public string Name { get; private set; }
        public OpeTypeEnum OpeType { get; private set; }
        public int Value { get; private set; }
    }
}
