using System;
using System.Data;
using CommonUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Service
{
    /// <summary>
    /// One remark saved on several orders.
    /// </summary>
    public class OrderBatchRemarkService : OrderRemarkService
    {
        /// <summary>
        /// Saves the batch's remark on the order of the row; gives the upload task's id, else 0.
        /// </summary>
        public int BatchRemark(DataRow row, bool isUpload, OrderBatchRemarkDTO dto)
        {
            if (string.IsNullOrEmpty(dto.Remark) || dto.Remark.Trim().Length == 0) throw new ArgumentException("请输入备注");
            return SaveRemark(DataConvert.ToInt(row["id"]), dto.Remark, isUpload);
        }
    }
}
