namespace NetShopEngine
{
    /// <summary>
    /// One input of a gather: what it is (code and name), how it is given, and its value.
    /// </summary>
    public class GatherCondition
    {
        /// <summary>
        /// The input type of a file: its value is the path of a local file, which is sent along.
        /// </summary>
        public const int FileInput = 3;

        public GatherCondition(ContentTypeEnum contentType, string code, string name,
            int isMust, int inputType, object dataSource)
        {
            ContentType = contentType;
            Code = code;
            Name = name;
            IsMust = isMust;
            InputType = inputType;
            DataSource = dataSource;
        }

        public ContentTypeEnum ContentType { get; private set; }
        public string Code { get; private set; }
        public string Name { get; private set; }
        public int IsMust { get; private set; }
        public int InputType { get; private set; }
        public object DataSource { get; private set; }
        public string ConditionValue { get; set; }
    }
}
