namespace CommonUtil
{
    /// <summary>
    /// The name of CommonUtil.Config.XmlConfigUtil that the presenters use.
    /// </summary>
    public class XmlConfigUtil : Config.XmlConfigUtil
    {
        public XmlConfigUtil(string file) : base(file)
        {
        }
    }
}
