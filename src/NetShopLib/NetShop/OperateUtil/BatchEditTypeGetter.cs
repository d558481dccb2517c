using System;

namespace NetShop.OperateUtil
{
    public static class BatchEditTypeGetter
    {
        /// <summary>
        /// The edit type that a progress code names; an unknown code throws ArgumentException.
        /// </summary>
        public static BatchEditTypeEnum GetBatchEditType(string excCode)
        {
            return (BatchEditTypeEnum)Enum.Parse(typeof(BatchEditTypeEnum), excCode, true);
        }
    }
}
