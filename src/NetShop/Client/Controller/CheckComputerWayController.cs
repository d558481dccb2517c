/*
 * Runs the computer health check on a BackgroundWorker and reports the results through two events.
 * ComputCheck checks five items in a fixed order: IE version, IE speed, IE cache size, the maximum
 * number of concurrent upload/download tasks, and virtual memory. For each item it appends one
 * entry to three parallel lists: item number, message and good flag. MessageSend carries progress
 * during the run and MessageCompletedSend delivers the final lists. Both events are raised without
 * a null check, so both need subscribers before the check starts.
 */
using System;
using System.Collections.Generic;
using NetShop.Client.Service;
using System.Collections;
using DataUtil;
using NetShop.OperateUtil;
using CommonUtil;
using CommonText;
using NetShopEngine;
using System.IO;
using System.Text.RegularExpressions;
using NetShop.Client.DTO;
using System.Management;
using System.ComponentModel;
using NetShop.Client.Controller.Properties;
using CommonUtil.Config;


namespace NetShop.Client.Controller
{
    public class CheckComputerWayController : BaseController
    {       
        /// <summary>
        /// Count of items judged to need optimisation, sent in each progress event. It is never
        /// reset inside ComputCheck, so it grows across runs unless setNumCount is called.
        /// </summary>
        private int errorNum;//错误数
       
       /// <summary>
       /// Signature shared by both events; NewEventArgs carries the progress and the result lists.
       /// </summary>
       public delegate void MessageEventHandler(object sender, NewEventArgs e);//处理委托
      
       public event MessageEventHandler MessageSend;//处理事件参数委托
       public event MessageEventHandler MessageCompletedSend;//处理事件参数委托
       #region 后台处理
       public Boolean ifReturnOver;//停止线程
       private BackgroundWorker backgroundWorker;

       /// <summary>
       /// Hooks the handlers onto the caller's worker and starts it at once. The worker must not be
       /// busy, and each call adds the handlers again.
       /// </summary>
       public void MyComputerCheck(BackgroundWorker ComputerCheck)
       {
           //实例化后台线程
           this.backgroundWorker = ComputerCheck;

           this.backgroundWorker.WorkerSupportsCancellation = true;
           this.backgroundWorker.DoWork += new DoWorkEventHandler(ComputerCheck_DoWork);
           this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ComputerCheck_RunWorkerCompleted);
           this.backgroundWorker.RunWorkerAsync();
       }
       /// <summary>
       /// 检测电脑各功能
       /// </summary>
       /// <param name="o"></param>
       /// <param name="e"></param>
       private void ComputerCheck_DoWork(object o, DoWorkEventArgs e)
       {
           // The whole check runs on the worker thread, so subscribers to both events are called
           // on that thread, not on the UI thread.
           ComputCheck();
       }

       /// <summary>
       /// Nothing happens on completion; results have already gone out through
       /// MessageCompletedSend.
       /// </summary>
       protected void ComputerCheck_RunWorkerCompleted(object o, RunWorkerCompletedEventArgs e)
       {
           
       }
       #endregion
       /// <summary>
        /// 电脑检测界面
        /// </summary>
        public bool ComputCheck()
        {
            CheckBaseController baseController=new CheckBaseController();
            int serial;//项次
            int ieCount;//IE版本数
            int ieSpeedCount;//IE速度计数
            int updateSpeedCount;//上传下载速度计数
            int virtualMemoryCount;//虚拟内存计数
            string ieStr = null;//IE版本提示
            string ieSpeedStr = null;//IE速度提示
            string ieTemStr = null;//IE临时文件提示
            string updateSpeedStr = null;//上传下载速度提示
            string virtualMemoryStr = null;//虚拟内存提示

            // These three lists stay parallel: index i of each list describes the same item.
            IList<int> serialList = new List<int>();
            IList<string> strList = new List<string>();
            IList<Boolean> badList = new List<Boolean>();
            Boolean badOrGood = true;

            //IE版本检测
            serial = 0;
            ieCount = baseController.GetIEVersion();
            // Version 7 or lower is flagged. For example, 7 gives the upgrade advice and adds 1 to
            // errorNum, while 8 passes.
            if (ieCount <= 7)
            {
                ieStr = "您当前浏览器为IE" + ieCount + "，建议升级到IE8";
                badOrGood = false;
                errorNum++;
            }
            else
            {
                ieStr = "您当前浏览器为IE" + ieCount + "----无需优化";
                badOrGood = true;
            }
            serialList.Add(serial);
            strList.Add(ieStr);
            badList.Add(badOrGood);


            ieSpeedCount = 1;
            badOrGood = true;
            // The speed verdict comes wholly from AppUtil.NeedSpeedupIE.
            if (NetShop.Common.AppUtil.NeedSpeedupIE(10)==true)
            {
                ieSpeedStr = "你当前浏览器的速度较慢，建议加速";
                badOrGood = false;
                errorNum++;
            }
            else 
            {
                ieSpeedStr = "无需优化";
                badOrGood=true;
            }
            serialList.Add(ieSpeedCount);
            strList.Add(ieSpeedStr);
            badList.Add(badOrGood);
            // First progress report, at 0.1, with two items listed. The same list objects are
            // passed in every event, so subscribers see them grow.
            MessageSend(this, new NewEventArgs(3, errorNum,0.1, "检测IE缓存", serialList, strList, badList));

            updateSpeedCount = 2;
            badOrGood = true;
            long folderLength = 0;

            //得到Cache文件夹大小
            DirectoryInfo dicInfo = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache));
            // The cache folder is listed twice: once here for the total file count used in
            // progress, and again below for summing sizes.
            int fileLength=(dicInfo.GetFiles("*.*", SearchOption.AllDirectories)).Length ;
            int k=0;
            foreach (FileInfo file in dicInfo.GetFiles("*.*", SearchOption.AllDirectories))
            {
                k++;
                // Files whose extension matches this unanchored pattern in any case, such as .dat,
                // .INI or .data, are left out of the size total and give no progress report. k
                // still counts them.
                if (!Regex.IsMatch(file.Extension, @".(dat|ini)", RegexOptions.IgnoreCase))
                {
                    // If a file's length cannot be read, that file is skipped without a progress
                    // report.
                    try { folderLength += file.Length; }
                    catch {
                        continue;
                    }
                    
                    // Progress is sent only when the cache has 1000 or more files, at every 1000th
                    // file counted. For example, with 5000 files, k = 2000 gives 0.4, sent as 0.1
                    // + 0.4 × 0.8 = 0.42, so this phase spans 0.1 to 0.9.
                    if (fileLength >= 1000 && k % 1000 == 0)
                    {
                        double progress = 0;
                        if(fileLength > 0)
                        {
                            progress =Convert.ToDouble(k)  / Convert.ToDouble (fileLength) ;
                        }
                        MessageSend(this, new NewEventArgs(3, errorNum, 0.1 + progress *0.8, "检测IE缓存", serialList, strList, badList));

                    }
                }
            }

            // Integer division turns bytes into whole megabytes. For example, 524,288,000 bytes
            // gives 500, which is not above 500, so it passes.
            long size=folderLength / 1048576;
            if (size> 500)
            {
                ieTemStr = "您的IE临时文件已经达"+(folderLength / 1048576)+"M了，建议您立即清除";
                badOrGood = false;
                errorNum++;
            }
            else
            {
                ieTemStr = "无需优化";
                badOrGood = true;
            }
            serialList.Add(updateSpeedCount);
            strList.Add(ieTemStr);
            badList.Add(badOrGood);

            
            updateSpeedCount = 3;
            badOrGood = true;
            // Reads MaxDownloadAndUploadEngine from the NetShopSynch/Basic user config, with "3"
            // as the default; any value below 3 is flagged.
            int OperateNum = Convert.ToInt32(GetUserConfig("NetShopSynch", "Basic", "MaxDownloadAndUploadEngine", "3"));
            if (OperateNum < 3)
            {
                updateSpeedStr = "您当前上传下载最大并发任务数为" +OperateNum+"个，建议设置成3个";
                badOrGood = false;
                errorNum++;
            }
            else
            {
                badOrGood = true;
                updateSpeedStr = "您当前上传下载最大并发任务数为" + OperateNum  + "个---无需优化";
            }

            serialList.Add(updateSpeedCount);
            strList.Add(updateSpeedStr);
            badList.Add(badOrGood);

            virtualMemoryCount = 4;
            badOrGood = true;
            
            double virtualMemory=0;
            double memery=0;
            double hardDiskAllSize = 0;
            double hardDiskLaveSize = 0;
            SystemInfo systemInfo = new SystemInfo();
            // GetMemoryInfo fills all four values. Only memery and virtualMemory are used,
            // compared against gigabyte thresholds to match the "G" in the messages.
            systemInfo.GetMemoryInfo(ref hardDiskAllSize, ref memery, ref virtualMemory,ref hardDiskLaveSize);
            
            // Only machines with less than 1.9 are examined. For example, memery 1.0 with
            // virtualMemory 1.2 is below 1.4 × 1.0, so it is flagged, and the advice shows 1.5 ×
            // 1.0 = "1.50".
            if (memery < 1.9) 
            {
                if (virtualMemory < 1.4 * memery)//如果实际内存<1.9G且虚拟内存小于1.4倍实际内存，提示优化虚拟内存
                {
                    virtualMemoryStr = "您当前的虚拟内存大小为" + virtualMemory.ToString("0.00")+ "G，建议设置成" + (1.5 * memery).ToString("0.00");
                    badOrGood = false;
                    errorNum++;
                }
                else
                {
                    badOrGood = true;
                    virtualMemoryStr = "您当前虚拟内存大小" + virtualMemory.ToString("0.00") + "G---无需优化";
                }
            }
            else
            {
                badOrGood = true;
                virtualMemoryStr = "您当前虚拟内存大小" + virtualMemory.ToString("0.00") + "G---无需优化";
            }

            serialList.Add(virtualMemoryCount);
            strList.Add(virtualMemoryStr);
            badList.Add(badOrGood);

            // The final event carries only the three lists. The method returns true whenever it
            // gets here; any exception thrown earlier ends the check on the worker instead.
            MessageCompletedSend(this, new NewEventArgs(serialList, strList, badList));                         
            return true;
        }
        /// <summary>
        /// Lets the caller set the error count, for example back to 0 before a new run.
        /// </summary>
        public void setNumCount(int count)
        {
            errorNum = count;
        }
        public void Stop(Boolean stop)
        {
            ifReturnOver = stop;
        }
        
    }
}
