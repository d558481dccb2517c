using System.IO;
using System.Xml;

namespace CommonUtil.Config
{
    /// <summary>
    /// Reads the nodes of an XML settings file.
    /// </summary>
    public class XmlConfigUtil
    {
        private readonly XmlDocument doc = new XmlDocument();

        public XmlConfigUtil(string file)
        {
            using (FileStream stream = File.OpenRead(file)) doc.Load(stream);
        }

        /// <summary>
        /// The first node of the given name anywhere in the file, or null.
        /// </summary>
        public XmlNode GetSeletedNode(string nodeName)
        {
            return doc.SelectSingleNode("//" + nodeName);
        }
    }
}
