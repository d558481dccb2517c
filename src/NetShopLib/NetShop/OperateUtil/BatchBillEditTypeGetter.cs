using System;

namespace NetShop.OperateUtil
{
    public static class BatchBillEditTypeGetter
    {
        /// <summary>
        /// The batch edit type named by a job code ("Remark", "SellerMessage").
        /// </summary>
        public static BatchBillEditTypeEnum GetBatchBillEditType(string excCode)
        {
            return (BatchBillEditTypeEnum)Enum.Parse(typeof(BatchBillEditTypeEnum), excCode, true);
        }
    }
}
