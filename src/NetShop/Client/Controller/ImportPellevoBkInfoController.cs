/*
 * Imports rows from three tables while a progress bar runs. Rows already imported are deleted
 * first. Rows with product data are then saved on a background thread while the calling thread
 * saves the rows of the first table. Both loops share the row counter, the failure counter and the
 * progress value. The caller joins the background thread and returns the failure count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using NetShop.Client.DTO.QQBuy;
using DataUtil;
using NetShop.Client.Service;
using CommonUtil;
namespace NetShop.Client.Controller
{
    public class ImportPellevoBkInfoController:BaseController
    {
        /// <summary>
        /// Running row number shown in the status text by both loops; it is not reset between calls
        /// on the same instance.
        /// </summary>
        private int index = 0;
        /// <summary>
        /// Failed saves from both loops; returned as the only item of the result list.
        /// </summary>
        private int inserFail = 0;
        /// <summary>
        /// Header line with the total row count, put in front of every per-row status message.
        /// </summary>
        string  preInfo=string.Empty;
        private ImportPellevoBkInfoService service;
        public ImportPellevoBkInfoController()
        {
            service = new ImportPellevoBkInfoService();
        }
  

        #region 在进度条中执行的方法
        /// <summary>
        /// Only the "SaveBkInfo" code does work; any other code returns an empty result list.
        /// argArr holds, in order, all rows, the rows with product data and the rows already
        /// imported.
        /// </summary>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;
           this.CurOpereateInfo = this.ExcText;
            if (excCode == "SaveBkInfo")
            {
                DataTable allDt = argArr[0] as DataTable;//所有数据
                DataTable prdscdt = argArr[1] as DataTable;//存在产品针的数据
                DataTable yipdt = argArr[2] as DataTable;//已经导入的数据
                // The total counts only the rows that are saved; imported rows are only deleted.
                // For example, 10 rows plus 5 product rows gives a maximum progress of 15.
                int all = allDt.Rows.Count + prdscdt.Rows.Count;
                MaxProgress = all;
                preInfo = "共有" + all + "条数据需要导入" + Environment.NewLine;
                    
              
                this.CurProgress = 0;
                if (yipdt.Rows.Count > 0)
                {
                    // Existing records are removed before saving, so the rows that follow replace
                    // them rather than being added next to them.
                    service.DelBkInfo(yipdt);
                }
                Thread a = null;
                if (prdscdt.Rows.Count >0)
                {
                    // Rows that have product data are saved on a background thread while this
                    // thread saves the other rows. The method waits for that thread before it
                    // returns.
                    a = new Thread(new ParameterizedThreadStart(ImportBkInfo));
                    a.IsBackground = true;
                    a.Start(prdscdt);
                }
                if (allDt.Rows.Count > 0)
                {
                    bool Flag = false;
                    foreach (DataRow row in allDt.Rows)
                    {
                        index++;
                       this.CurOpereateInfo =preInfo+ "正在导入第" + index + "数据";
                       this.CurProgress = this.CurProgress + 1;
                        // Rows of the first table go through SaveBkInfoWgqty, and a false result
                        // counts as one failure.
                        Flag = service.SaveBkInfoWgqty(row);
                        if (Flag == false)
                        {
                            inserFail++;
                        }
                    }
                }
               // The failure count is read after the background thread has finished.
               if (a != null)
               {
                   a.Join();
               }
               resultList.Add(inserFail);
            }
           
        }

        /// <summary>
        /// Entry point of the background thread; its argument is the product-row table passed to
        /// Start.
        /// </summary>
        private void ImportBkInfo(Object dt)
        {
            DataTable prdnotcntbl = dt as DataTable;
            bool Flag = false;
            if (prdnotcntbl.Rows.Count > 0)
            {
                foreach (DataRow row in prdnotcntbl.Rows)
                {
                    index++;
                    this.CurOpereateInfo =preInfo+ "正在导入第" + index + "数据";
                    this.CurProgress = this.CurProgress + 1;
                    // Product rows use SaveBkInfo, not the SaveBkInfoWgqty call used by the main
                    // loop.
                    Flag = service.SaveBkInfo(row);
                    if (Flag == false)
                    {
                        this.inserFail = this.inserFail + 1;
                    }
                }
            }
            // Ends the background thread after its rows are done, which lets the Join in the
            // caller return.
            Thread.CurrentThread.Abort();         
        }
        #endregion



    }
}
