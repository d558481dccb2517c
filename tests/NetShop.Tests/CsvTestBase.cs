using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using CommonUtil;
using NetShop.Client.Controller;

namespace NetShop.Tests
{
    /// <summary>
    /// Files written by the tests, a Taobao category with its properties, and the importers and
    /// exporters run as their forms run them: DoWork of a BackgroundWorker, messages collected.
    /// </summary>
    public abstract class CsvTestBase : ProductTestBase
    {
        protected readonly List<MessageEventArgs> Messages = new List<MessageEventArgs>();

        /// <summary>
        /// A picture of the product, its file under the program's folder as the program keeps it.
        /// </summary>
        protected static string AddPicture(int itemId, string fileName, string bytes)
        {
            string localPath = "pic\\tester\\" + itemId + "\\" + fileName;
            string file = Path.Combine(AppConfig.CurrentDomainDirectory, "pic", "tester", itemId.ToString(), fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, bytes);
            Insert("sp_pictures", "itemId", itemId, "localPath", localPath, "picIndex", 0);
            return localPath;
        }

        protected string WriteFile(string name, string text, Encoding encoding = null)
        {
            string path = Path.Combine(Dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text, encoding ?? new UTF8Encoding(true));
            return path;
        }

        protected static BackgroundWorker Worker()
        {
            return new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        }

        protected DoWorkEventArgs Import(CsvParseController controller, BackgroundWorker worker = null)
        {
            DoWorkEventArgs e = new DoWorkEventArgs(null);
            controller.MessageSend += (s, m) => Messages.Add(m);
            controller.ImportCsvData(worker ?? Worker(), e);
            return e;
        }

        protected DoWorkEventArgs Export(CsvWriteController controller, BackgroundWorker worker = null)
        {
            DoWorkEventArgs e = new DoWorkEventArgs(null);
            controller.MessageSend += (s, m) => Messages.Add(m);
            controller.ExportData(worker ?? Worker(), e);
            return e;
        }

        protected string LastMessage
        {
            get { return Messages.Count == 0 ? null : Messages[Messages.Count - 1].message; }
        }

        /// <summary>
        /// Taobao category 50000 with 品牌 (key 20000, value 耐克 "20000:1") and the sell property
        /// 颜色 (key 1627207, values 黑色 "1627207:1" and 白色 "1627207:2").
        /// </summary>
        protected static int NewTaobaoSort()
        {
            int sortId = Insert("sys_sysSort", "sysId", 1, "name", "T恤", "keys", "50000");
            int brand = Insert("sys_sysProperty", "sysId", 1, "sortId", sortId, "name", "品牌", "keys", "20000", "valueType", 0, "isSellPro", 0);
            int color = Insert("sys_sysProperty", "sysId", 1, "sortId", sortId, "name", "颜色", "keys", "1627207", "valueType", 0, "isSellPro", 1);
            Insert("sys_sysPropertyValue", "sysId", 1, "sortId", sortId, "propertyId", brand, "name", "耐克", "value", "20000:1");
            Insert("sys_sysPropertyValue", "sysId", 1, "sortId", sortId, "propertyId", color, "name", "黑色", "value", "1627207:1");
            Insert("sys_sysPropertyValue", "sysId", 1, "sortId", sortId, "propertyId", color, "name", "白色", "value", "1627207:2");
            return sortId;
        }
    }
}
