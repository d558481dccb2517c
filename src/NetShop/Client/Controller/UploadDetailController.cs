/*
 * Drives the upload-detail grid. It reads rows and page counts through UploadDetailService, and
 * the ExcFactInProgessBar override runs the start, stop, restart and delete buttons as batch jobs
 * under BaseController's progress bar. Each batch sets MaxProgress to its item count, updates
 * CurOpereateInfo and advances CurProgress once per item. Per-item failures are logged and their
 * ids collected in resultList, and if any failed, one summary exception is returned. Every method
 * creates its own service instance.
 */
using System;
using System.Collections.Generic;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using System.Data;
using CommonUtil;
using NetShopEngine;
using NetShop.OperateUtil;

namespace NetShop.Client.Controller
{
    public class UploadDetailController:BaseController
    {
        /// <summary>
        /// 绑定列表
        /// </summary>
        /// <param name="uploadDetailDTO">上传明细查询条件</param>
        /// <returns></returns>
        public DataTable OnBindingGrid(UploadDetailDTO uploadDetailDTO)
        {
            UploadDetailService uploadDetailService = new UploadDetailService();
            DataTable dtUploadDetail = uploadDetailService.GetUploadDetailByUploadDetailDTO(uploadDetailDTO);
            return dtUploadDetail;
        }

        /// <summary>
        /// 刷新列表
        /// </summary>
        /// <param name="uploadDetailDTO">上传明细查询条件</param>
        /// <param name="dtUploadTaskDetail">上传明细列表</param>
        /// <param name="dtStateChangeDetail">状态变化的明细列表</param>
        /// <param name="dtStateChangeDetailoDel">需要删除的明细列表</param>
        /// <param name="ids"></param>
        /// <param name="shopId">店铺ID</param>
        public void OnRefreshGrid(UploadDetailDTO uploadDetailDTO, out DataTable dtUploadTaskDetail, out DataTable dtStateChangeDetail, out DataTable dtStateChangeDetailoDel, string ids, string shopId)
        {
            UploadDetailService uploadDetailService = new UploadDetailService();
            // Three separate reads, each filtered by shopId: current rows for the given ids, rows
            // whose state changed, and changed rows returned by the "NeddDel" query.
            dtUploadTaskDetail = uploadDetailService.GetUploadDetail(uploadDetailDTO,ids,shopId);
            dtStateChangeDetail = uploadDetailService.GetUploadStateChangeDetail(uploadDetailDTO,shopId);
            dtStateChangeDetailoDel = uploadDetailService.GetUploadStateChangeDetailNeddDel(uploadDetailDTO, shopId);
        }

        /// <summary>
        /// 开始、停用、重新开始、删除按钮相应事件
        /// </summary>
        /// <param name="excCode"></param>
        /// <param name="argArr"></param>
        /// <param name="resultList"></param>
        /// <param name="ex"></param>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            // Both out values are set first, so an unknown excCode returns an empty list and a
            // null ex.
            ex = null;
            resultList = new List<object>();

            // The progress text starts as BaseController's ExcText until a batch writes its own
            // text.
            CurOpereateInfo = ExcText;
            if (excCode == "stop")
            {
                // argArr[0] must be an UploadDetailDTO. With as, any other type gives null, and
                // the batch then throws on its first use of the dictionary.
                UploadDetailDTO uploadDetailDTO = argArr[0] as UploadDetailDTO;
                StopUploads(uploadDetailDTO, out ex, out resultList);
            }
            else if (excCode == "begin")
            {
                UploadDetailDTO uploadDetailDTO = argArr[0] as UploadDetailDTO;
                BeginUploads(uploadDetailDTO, out ex, out resultList);
            }
            else if (excCode == "restart")
            {
                UploadDetailDTO uploadDetailDTO = argArr[0] as UploadDetailDTO;
                RestartUploads(uploadDetailDTO, out ex, out resultList);
            }
            else if (excCode == "delete")
            {
                UploadDetailDTO uploadDetailDTO = argArr[0] as UploadDetailDTO;
                DeleteUploads(uploadDetailDTO, out ex, out resultList);
            }
        }

        /// <summary>
        /// 执行开始操作
        /// </summary>
        /// <param name="uploadDetailDTO"></param>
        /// <param name="ex"></param>
        /// <param name="resultList"></param>
        private void BeginUploads(UploadDetailDTO uploadDetailDTO,out Exception ex,out IList<object> resultList)
        {
            UploadDetailService uploadDetailService = new UploadDetailService();
            ex = null;
            resultList = new List<object>();
            // Collects only details in a startable state, each mapped to the int value of 未开始.
            Dictionary<int, int> dicSubmitIdAndUploadState = new Dictionary<int, int>();
            List<int> lstNotUploadOver = new List<int>();
            
            foreach (int detailId in uploadDetailDTO.DicUploadDetailIdAndUploadState.Keys)
            {
                UploadStateEnum us = uploadDetailDTO.DicUploadDetailIdAndUploadState[detailId];
                // Eligible states are the raw value 4 and 用户停止; others are skipped and not
                // counted. For example, {1: 用户停止, 2: 未开始} submits only detail 1, so maxStep is 1.
                if (us == (UploadStateEnum)4 || us == UploadStateEnum.用户停止)
                {
                    // Add cannot collide, because the keys come from another dictionary's keys.
                    dicSubmitIdAndUploadState.Add(detailId, DataConvert.ToInt(UploadStateEnum.未开始));
                    lstNotUploadOver.Add(detailId);
                }
            }

            if (dicSubmitIdAndUploadState.Count > 0)
            {
                int curStep = 0;
                int maxStep = dicSubmitIdAndUploadState.Count;
                // The progress properties are touched only when at least one item is submitted;
                // with none, ex stays null.
                MaxProgress = maxStep;
                string strInitalInfo = "共有" + maxStep + "个上传明细需要开始," + System.Environment.NewLine;
                foreach (KeyValuePair<int, int> kvp in dicSubmitIdAndUploadState)
                {
                    curStep++;
                    // For example, with three items, the second step shows the "共有3个" header line
                    // followed by "正在开始第2个上传明细".
                    CurOpereateInfo = strInitalInfo + "正在开始第" + curStep + "个上传明细";
                    try
                    {
                        // Each item is saved on its own. On failure the error is logged, the id
                        // goes into resultList and the loop goes on.
                        uploadDetailService.SaveUploadState(uploadDetailDTO, kvp.Key, kvp.Value);
                    }
                    catch (Exception err)
                    {
                        ExceptionLog.WriteLog(err);
                        resultList.Add(kvp.Key);
                    }
                    // Progress advances once per item, whether it succeeded or failed.
                    CurProgress++;
                }
            }

            if (resultList.Count > 0)
            {
                // The message counts failures only. For example, 5 submitted with 2 failing
                // reports 2, and resultList holds those 2 ids.
                ex = new Exception("共有" + resultList.Count + "个上传明细未开始成功");
            }
        }

        /// <summary>
        /// 执行停止
        /// </summary>
        /// <param name="uploadDetailDTO"></param>
        /// <param name="ex"></param>
        /// <param name="resultList"></param>
        private void StopUploads(UploadDetailDTO uploadDetailDTO, out Exception ex, out IList<object> resultList)
        {
            UploadDetailService uploadDetailService = new UploadDetailService();
            ex = null;
            resultList = new List<object>();
            Dictionary<int, int> dicSubmitIdAndUploadState = new Dictionary<int, int>();
            List<int> lstNotUploadOver = new List<int>();
            foreach (int detailId in uploadDetailDTO.DicUploadDetailIdAndUploadState.Keys)
            {
                UploadStateEnum us = uploadDetailDTO.DicUploadDetailIdAndUploadState[detailId];
                // Stop applies only to 正常完结中 and 未开始, which are set to 用户停止. 用户停止 is one of the
                // states that the start batch accepts.
                if (us == UploadStateEnum.正常完结中 || us == UploadStateEnum.未开始)
                {
                    dicSubmitIdAndUploadState.Add(detailId, DataConvert.ToInt(UploadStateEnum.用户停止));
                    lstNotUploadOver.Add(detailId);
                }
            }

            if (dicSubmitIdAndUploadState.Count > 0)
            {
                int curStep = 0;
                int maxStep = dicSubmitIdAndUploadState.Count;
                MaxProgress = maxStep;
                string strInitalInfo = "共有" + maxStep + "个上传明细需要停止," + System.Environment.NewLine;
                foreach (KeyValuePair<int, int> kvp in dicSubmitIdAndUploadState)
                {
                    curStep++;
                    CurOpereateInfo = strInitalInfo + "正在停止第" + curStep + "个上传明细";
                    try
                    {
                        // Same per-item handling as the start batch: failures are logged and
                        // collected, and the loop continues.
                        uploadDetailService.SaveUploadState(uploadDetailDTO, kvp.Key, kvp.Value);
                    }
                    catch (Exception err)
                    {
                        ExceptionLog.WriteLog(err);
                        resultList.Add(kvp.Key);
                    }
                    CurProgress++;
                }
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有"+resultList.Count+"个上传明细未停止成功");
            }
        }

        /// <summary>
        /// 执行删除
        /// </summary>
        /// <param name="uploadDetailDTO"></param>
        /// <param name="ex"></param>
        /// <param name="resultList"></param>
        private void DeleteUploads(UploadDetailDTO uploadDetailDTO, out Exception ex, out IList<object> resultList)
        {
            UploadDetailService uploadDetailService = new UploadDetailService();
            ex = null;
            resultList = new List<object>();
            List<int> lstDelete = new List<int>();
            // Delete takes every detail in the dictionary, whatever its state.
            foreach (int detailId in uploadDetailDTO.DicUploadDetailIdAndUploadState.Keys)
            {
                lstDelete.Add(detailId);
            }
            if (lstDelete.Count > 0)
            {
                int curStep = 0;
                int maxStep = lstDelete.Count;
                MaxProgress = maxStep;
                string strInitalInfo = "共有" + maxStep + "个上传明细需要删除," + System.Environment.NewLine;
                foreach (int detailId in lstDelete)
                {
                    curStep++;
                    CurOpereateInfo = strInitalInfo + "正在删除第" + curStep + "个上传明细";
                    try
                    {
                        // The service gets the whole DTO together with the one id being deleted.
                        uploadDetailService.DeleteUpload(uploadDetailDTO, detailId);
                    }
                    catch (Exception err)
                    {
                        ExceptionLog.WriteLog(err);
                        resultList.Add(detailId);
                    }
                    CurProgress++;
                }
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个上传明细未删除成功");
            }
        }

        /// <summary>
        /// 重新上传
        /// </summary>
        /// <param name="uploadDetailDTO"></param>
        /// <param name="ex"></param>
        /// <param name="resultList"></param>
        private void RestartUploads(UploadDetailDTO uploadDetailDTO, out Exception ex, out IList<object> resultList)
        {
            UploadDetailService uploadDetailService = new UploadDetailService();
            ex = null;
            resultList = new List<object>();

            // Restart reads LstUploadDetailIds rather than the state dictionary, so that list must
            // be set on the DTO. No state filter is applied here.
            List<int> lstDetailId = uploadDetailDTO.LstUploadDetailIds;
            if (lstDetailId.Count > 0)
            {
                int curStep = 0;
                int maxStep = lstDetailId.Count;
                MaxProgress = maxStep;
                string strInitalInfo = "共有" + maxStep + "个上传明细需要上传," + System.Environment.NewLine;
                foreach (int detailId in lstDetailId)
                {
                    curStep++;
                    CurOpereateInfo = strInitalInfo + "正在重新上传第" + curStep + "个上传明细";
                    try
                    {
                        uploadDetailService.RestartUpload(uploadDetailDTO, detailId);
                    }
                    catch (Exception err)
                    {
                        ExceptionLog.WriteLog(err);
                        resultList.Add(detailId);
                    }
                    CurProgress++;
                }
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个上传明细未上传成功");
            }
        }
        /// <summary>
        /// 是否还存在任务明细数据
        /// </summary>
        /// <param name="downloadTaskId"></param>
        /// <returns></returns>
        public bool SelectData(string downloadTaskId)
        {
            UploadDetailService uploadDetailService = new UploadDetailService();
            // Returns the service's answer on whether detail data still exists for the task id.
            return uploadDetailService.SelectData(downloadTaskId);
        }

        /// <summary>
        /// 改变页码后的分页统计
        /// </summary>
        /// <param name="uploadDetailDTO"></param>
        /// <returns></returns>
        public Dictionary<int, int> OnChangePageCount(UploadDetailDTO uploadDetailDTO)
        {
            UploadDetailService uploadDetailService = new UploadDetailService();
            // Recomputes the per-key counts for the DTO's current conditions after a page change.
            Dictionary<int, int> dicCountReturn = uploadDetailService.GetCountByUploadDetailDTO(uploadDetailDTO);
            return dicCountReturn;
        }    
    }
}
