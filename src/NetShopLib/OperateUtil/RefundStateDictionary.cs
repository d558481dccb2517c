namespace OperateUtil
{
    /// <summary>
    /// The presenters' name for the refund states' texts; forwards to NetShop.OperateUtil's.
    /// </summary>
    public class RefundStateDictionary
    {
        public static readonly RefundStateDictionary Instance = new RefundStateDictionary();

        public string this[RefundStateEnum state]
        {
            get { return NetShop.OperateUtil.RefundStateDictionary.Instance[(NetShop.OperateUtil.RefundStateEnum)state]; }
        }
    }
}
