/*
 * Presenter for the download-detail grid that loads, pages and refreshes rows through
 * DownloadDetailService and runs batch state changes under the BasePresenter progress bar. Grid
 * methods each query the service with the same DTO and pass the table or the page counts to a
 * matching view callback. Batch actions come in through ExcFactInProgessBar as a code plus an
 * argument array whose first item is the DTO. Each batch method sets MaxProgress, steps
 * CurProgress once per item, logs and collects the IDs that fail, and turns any failures into one
 * summary exception for the base class to report.
 */
using System;
using System.Collections.Generic;
using NetShopEngine;
using NetShopClientService;
using OperateUtil;
using NetShopClientDTO;
using DataUtil;
using CommonUtil;
using System.Windows.Forms;
using System.Data;
using Config = OperateUtil.OperateConfig;
using NetShopClientIView;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 下载明细presenter
    /// </summary>
    public class DownloadDetailPresenter : BasePresenter
    {
        /// <summary>
        /// The view receives every grid result; the service does all data access.
        /// </summary>
        private IDownloadDetailView view;
        private DownloadDetailService service;

        public DownloadDetailPresenter(IDownloadDetailView view)
        {
            this.view = view;
            this.service = new DownloadDetailService();
        }

        /// <summary>
        /// 綁定datagridview
        /// </summary>
        /// <param name="downloadDetailDTO"></param>
        public void OnBindingGrid(DownloadDetailDTO downloadDetailDTO)
        {
            // Binding, page change and refresh run the same query and differ only in which view
            // callback receives the table.
            DataTable dtSource = service.GetDownloadDetailByDownloadDetailDTO(downloadDetailDTO);
            view.AfterBindingGrid(dtSource);
        }

        /// <summary>
        /// 变更pageIndex
        /// </summary>
        /// <param name="downloadDetailDTO"></param>
        public void OnChangePageCount(DownloadDetailDTO downloadDetailDTO)
        {
            // The counts come back as an int-to-int dictionary that the view uses to rebuild its
            // paging.
            Dictionary<int, int> dicAll = service.GetCountByDownloadDetailDTO(downloadDetailDTO);
            view.AfterChangePageCount(dicAll);
        }

        /// <summary>
        /// 变更page，重新绑定数据
        /// </summary>
        /// <param name="downloadDetailDTO"></param>
        public void OnChangePage(DownloadDetailDTO downloadDetailDTO)
        {
            DataTable dtSource = service.GetDownloadDetailByDownloadDetailDTO(downloadDetailDTO);
            view.AfterChangePage(dtSource);
        }

        /// <summary>
        /// 刷新datagrid
        /// </summary>
        /// <param name="downloadDetailDTO"></param>
        public void OnRefreshGrid(DownloadDetailDTO downloadDetailDTO)
        {
            DataTable dtSource = service.GetDownloadDetailByDownloadDetailDTO(downloadDetailDTO);
            view.AfterRefreshGrid(dtSource);
        }

        /// <summary>
        /// 额外操作的实现
        /// </summary>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            // Codes other than stop, begin, restart and delete fall through with ex left null and
            // an empty result list, so the operation ends as a success with nothing done.
            ex = null;
            resultList = new List<object>();
            // The operation text starts as ExcText; the batch methods then overwrite it for each
            // item they process.
            this.CurOpereateInfo = this.ExcText;
            if (excCode == "stop")
            {
                // argArr[0] must be a DownloadDetailDTO; with the as cast any other object becomes
                // null before the batch method reads its members.
                DownloadDetailDTO downloadDetailDTO = argArr[0] as DownloadDetailDTO;
                this.StopDownloads(downloadDetailDTO, out ex, out resultList);
            }
            else if (excCode == "begin")
            {
                DownloadDetailDTO downloadDetailDTO = argArr[0] as DownloadDetailDTO;
                this.BeginDownloads(downloadDetailDTO, out ex, out resultList);
            }
            else if (excCode == "restart")
            {
                DownloadDetailDTO downloadDetailDTO = argArr[0] as DownloadDetailDTO;
                this.RestartDownloads(downloadDetailDTO, out ex, out resultList);
            }
            else if (excCode == "delete")
            {
                DownloadDetailDTO downloadDetailDTO = argArr[0] as DownloadDetailDTO;
                this.DeleteDownloads(downloadDetailDTO, out ex, out resultList);
            }
        }

        /// <summary>
        /// 停止下载
        /// </summary>
        /// <param name="downloadDetailDTO"></param>
        /// <param name="ex"></param>
        /// <param name="resultList"></param>
        private void StopDownloads(DownloadDetailDTO downloadDetailDTO, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            // Maps each detail ID to the new state stored as an int; the keys come from another
            // dictionary, so Add never meets a duplicate.
            Dictionary<int, int> dicTobeUpdate = new Dictionary<int, int>();
            List<int> downloadDetailIds = new List<int>();
            foreach (int id in downloadDetailDTO.DicDownloadDetailIdAndDownloadState.Keys)
            {
                DownloadStateEnum oldState = downloadDetailDTO.DicDownloadDetailIdAndDownloadState[id];
                // Only Downloading and NotDownload rows are stopped; rows in other states are
                // skipped and count neither as work nor as failures.
                if (oldState == DownloadStateEnum.Downloading || oldState == DownloadStateEnum.NotDownload)
                {
                    dicTobeUpdate.Add(id, CommonUtil.DataConvert.ToInt(DownloadStateEnum.Stop));
                    downloadDetailIds.Add(id);
                }
            }

            if (dicTobeUpdate.Count > 0)
            {
                int counter = 0, totalSum = dicTobeUpdate.Count;
                // The progress bar counts only the rows that change: with 5 selected of which 3
                // are downloading or waiting, MaxProgress is 3 and the text runs from 第1 to 第3.
                base.MaxProgress = totalSum;
                string stateInfoPre = "共有" + totalSum + "个下载明细需要停止," + Environment.NewLine;
                foreach (KeyValuePair<int, int> kp in dicTobeUpdate)
                {
                    counter++;
                    base.CurOpereateInfo = stateInfoPre + "正在停止第" + counter + "个下载明细";
                    // A failed save is logged and its ID kept, and the loop carries on so one bad
                    // row does not stop the rest.
                    try
                    {
                        this.service.SaveDownloadState(downloadDetailDTO, kp.Key, kp.Value);
                    }
                    catch (Exception err)
                    {
                        ExceptionLog.WriteLog(err);
                        resultList.Add(kp.Key);
                    }
                    // Progress advances on success and failure alike, so it reaches MaxProgress
                    // when the loop ends.
                    this.CurProgress += 1;
                }
            }

            // resultList holds the IDs that failed and ex reports their count; with no failures ex
            // stays null.
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个下载明细未停止成功");
            }
        }

        /// <summary>
        /// 开始下载
        /// </summary>
        /// <param name="downloadDetailDTO"></param>
        /// <param name="ex"></param>
        /// <param name="resultList"></param>
        private void BeginDownloads(DownloadDetailDTO downloadDetailDTO, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            Dictionary<int, int> dicTobeUpdate = new Dictionary<int, int>();
            List<int> downloadDetailIds = new List<int>();
            foreach (int id in downloadDetailDTO.DicDownloadDetailIdAndDownloadState.Keys)
            {
                DownloadStateEnum oldState = downloadDetailDTO.DicDownloadDetailIdAndDownloadState[id];
                // Only Finished and Stop rows are set back to NotDownload; Downloading and
                // NotDownload rows are left as they are.
                if (oldState == DownloadStateEnum.Finished || oldState == DownloadStateEnum.Stop)
                {
                    dicTobeUpdate.Add(id, CommonUtil.DataConvert.ToInt(DownloadStateEnum.NotDownload));
                    downloadDetailIds.Add(id);
                }
            }

            if (dicTobeUpdate.Count > 0)
            {
                int counter = 0, totalSum = dicTobeUpdate.Count;
                base.MaxProgress = totalSum;
                string stateInfoPre = "共有" + totalSum + "个下载明细需要开始," + Environment.NewLine;
                foreach (KeyValuePair<int, int> kp in dicTobeUpdate)
                {
                    counter++;
                    base.CurOpereateInfo = stateInfoPre + "正在开始第" + counter + "个下载明细";
                    try
                    {
                        this.service.SaveDownloadState(downloadDetailDTO, kp.Key, kp.Value);
                    }
                    catch (Exception err)
                    {
                        ExceptionLog.WriteLog(err);
                        resultList.Add(kp.Key);
                    }
                    this.CurProgress += 1;
                }
            }

            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个下载明细未开始成功");
            }
        }

        /// <summary>
        /// 重新下载
        /// </summary>
        /// <param name="downloadDetailDTO"></param>
        /// <param name="ex"></param>
        /// <param name="resultList"></param>
        private void RestartDownloads(DownloadDetailDTO downloadDetailDTO, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            // Restart takes its IDs from LstDownloadDetailIds rather than the state dictionary, so
            // no state filter applies and every listed ID is restarted.
            List<int> dicTobeUpdate = downloadDetailDTO.LstDownloadDetailIds;
            if (dicTobeUpdate.Count > 0)
            {
                int counter = 0, totalSum = dicTobeUpdate.Count;
                base.MaxProgress = totalSum;
                string stateInfoPre = "共有" + totalSum + "个下载明细需要重新下载," + Environment.NewLine;
                foreach (int detailId in dicTobeUpdate)
                {
                    counter++;
                    base.CurOpereateInfo = stateInfoPre + "正在重新下载第" + counter + "个下载明细";
                    try
                    {
                        // The service does the restart for one detail at a time; a failure is
                        // logged and the ID is recorded like the other batch actions.
                        this.service.RestartDownload(downloadDetailDTO, detailId);
                    }
                    catch (Exception err)
                    {
                        ExceptionLog.WriteLog(err);
                        resultList.Add(detailId);
                    }
                    this.CurProgress += 1;
                }
            }

            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个下载明细未重新下载成功");
            }
        }

        /// <summary>
        /// 删除下载
        /// </summary>
        /// <param name="downloadDetailDTO"></param>
        /// <param name="ex"></param>
        /// <param name="resultList"></param>
        private void DeleteDownloads(DownloadDetailDTO downloadDetailDTO, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            List<int> lstDownloadDetailIdsTobeDeal = new List<int>();
            // Every selected ID is deleted whatever its state, copied into a list before the
            // service calls start.
            foreach (int id in downloadDetailDTO.DicDownloadDetailIdAndDownloadState.Keys)
            {
                lstDownloadDetailIdsTobeDeal.Add(id);
            }

            if (lstDownloadDetailIdsTobeDeal.Count > 0)
            {
                int counter = 0, totalSum = lstDownloadDetailIdsTobeDeal.Count;
                base.MaxProgress = totalSum;
                string stateInfoPre = "共有" + totalSum + "个下载明细需要删除," + Environment.NewLine;
                foreach (int downloadDetailId in lstDownloadDetailIdsTobeDeal)
                {
                    counter++;
                    base.CurOpereateInfo =stateInfoPre + "正在删除第" + counter + "个下载明细";
                    try
                    {
                        // Each deletion is separate, so a failure leaves the others deleted and
                        // only that ID in resultList.
                        this.service.DeleteDownload(downloadDetailDTO, downloadDetailId);
                    }
                    catch (Exception err)
                    {
                        ExceptionLog.WriteLog(err);
                        resultList.Add(downloadDetailId);
                    }
                    this.CurProgress += 1;
                }
            }

            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个下载明细未删除成功");
            }
        }


    }

}
