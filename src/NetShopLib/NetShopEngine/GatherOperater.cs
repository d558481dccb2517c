using System;
using System.Data;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace NetShopEngine
{
    /// <summary>
    /// Gathers from a platform's open interface on the remote host. "autoget_api" registers an
    /// application for the account with the given conditions (a file condition is sent as a
    /// file first) and gives its keys: one row of appKey, appSecret, awsSecret.
    /// </summary>
    public class GatherOperater : BaseOperater
    {
        public GatherOperater(SysInfoEnum sysInfo) : base(sysInfo)
        {
        }

        public override DataSet Gather(SysInfoEnum sysInfo, string account, ContentTypeEnum contentType,
            DataOpeType dataOpeType, GatherConditionDictionary conditions)
        {
            string code = dataOpeType == null ? null : dataOpeType.Code;
            if (code == "autoget_api") return GetApi(account, conditions);
            throw new NotSupportedException("不支持的采集操作: " + code);
        }

        private DataSet GetApi(string account, GatherConditionDictionary conditions)
        {
            JObject application = new JObject { { "account", account } };
            foreach (GatherCondition c in conditions.Values)
            {
                string value = c.ConditionValue;
                if (c.InputType == GatherCondition.FileInput && !string.IsNullOrEmpty(value))
                {
                    value = SendFile(account, value);
                }
                application[c.Code] = value;
            }
            JObject app = (JObject)PlatformApi.Send("POST", PlatformApi.SiteUrl(Site) + "app/register", application.ToString());
            DataTable dt = new DataTable("api");
            dt.Columns.Add("appKey");
            dt.Columns.Add("appSecret");
            dt.Columns.Add("awsSecret");
            dt.Rows.Add((string)app["appKey"], (string)app["appSecret"], (string)app["awsSecret"]);
            DataSet ds = new DataSet();
            ds.Tables.Add(dt);
            return ds;
        }

        /// <summary>
        /// Sends a local file to the host and gives its address there.
        /// </summary>
        private string SendFile(string account, string path)
        {
            string url = PlatformApi.SiteUrl(Site) + "files/app/" + Uri.EscapeDataString(account) + "/" + Path.GetFileName(path);
            byte[] answer = PlatformApi.SendBytes("POST", url, File.ReadAllBytes(path), "application/octet-stream");
            return (string)JObject.Parse(Encoding.UTF8.GetString(answer))["url"];
        }
    }
}
