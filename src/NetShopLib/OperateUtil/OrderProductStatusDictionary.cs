namespace OperateUtil
{
    /// <summary>
    /// The presenters' name for the order product states' texts; forwards to NetShop.OperateUtil's.
    /// </summary>
    public class OrderProductStatusDictionary
    {
        public static readonly OrderProductStatusDictionary Instance = new OrderProductStatusDictionary();

        public string this[OrderProductStatusEnum state]
        {
            get { return NetShop.OperateUtil.OrderProductStatusDictionary.Instance[(NetShop.OperateUtil.OrderProductStatusEnum)state]; }
        }
    }
}
