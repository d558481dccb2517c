namespace NetShop.OperateUtil
{
    /// <summary>
    /// The words shown for a product operation.
    /// </summary>
    public static class ListOperationGetter
    {
        /// <summary>
        /// The verb of the operation, e.g. 上架 for OnSale.
        /// </summary>
        public static string GetListOperationCode(ListOperationEnum listOperationEnum)
        {
            switch (listOperationEnum)
            {
                case ListOperationEnum.OnSale: return "上架";
                case ListOperationEnum.InStock: return "下架";
                case ListOperationEnum.Add: return "新增";
                case ListOperationEnum.Edit: return "修改";
                case ListOperationEnum.Delete: return "删除";
                default: return "";
            }
        }
    }
}
