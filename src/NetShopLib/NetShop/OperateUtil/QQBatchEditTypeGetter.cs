using System;

namespace NetShop.OperateUtil
{
    public static class QQBatchEditTypeGetter
    {
        /// <summary>
        /// The edit type that a progress code names; an unknown code throws ArgumentException.
        /// </summary>
        public static QQBatchEditTypeEnum GetBatchEditType(string excCode)
        {
            return (QQBatchEditTypeEnum)Enum.Parse(typeof(QQBatchEditTypeEnum), excCode, true);
        }
    }
}
