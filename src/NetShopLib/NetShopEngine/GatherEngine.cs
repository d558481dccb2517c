using System;
using System.Data;
using System.Threading;

namespace NetShopEngine
{
    /// <summary>
    /// Gathers data of a platform account through an operater and keeps it in GatherData.
    /// </summary>
    public class GatherEngine : BaseEngine
    {
        private readonly BaseOperater operater;

        public GatherEngine(BaseOperater operater)
        {
            this.operater = operater;
            GatherData = new DataSet();
        }

        /// <summary>
        /// What the last run gathered; empty after a failed run.
        /// </summary>
        public DataSet GatherData { get; private set; }

        /// <summary>
        /// Gathers the data of the account; synch runs it on the caller's thread, otherwise on a
        /// worker thread. ExcFinish is raised at the end in both cases.
        /// </summary>
        public void GatherBySys(SysInfoEnum sysInfo, string account, ContentTypeEnum contentType,
            DataOpeType dataOpeType, GatherConditionDictionary conditions, bool synch)
        {
            if (synch)
            {
                Gather(sysInfo, account, contentType, dataOpeType, conditions);
                return;
            }
            Thread worker = new Thread(() => Gather(sysInfo, account, contentType, dataOpeType, conditions));
            worker.IsBackground = true;
            worker.Start();
        }

        private void Gather(SysInfoEnum sysInfo, string account, ContentTypeEnum contentType,
            DataOpeType dataOpeType, GatherConditionDictionary conditions)
        {
            ExcFinishEventArgs e;
            try
            {
                GatherData = operater.Gather(sysInfo, account, contentType, dataOpeType, conditions);
                e = new ExcFinishEventArgs(true, null, null);
            }
            catch (Exception ex)
            {
                GatherData = new DataSet();
                e = new ExcFinishEventArgs(false, ex, ex.Message);
            }
            OnExcFinish(e);
        }
    }
}
