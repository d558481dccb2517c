/*
 * Gives the shown name of each way a buyer pays, from one shared dictionary filled once with all
 * four ways.
 */
using System.Collections.Generic;

namespace NetShop.OperateUtil
{
    public class PayAcountTypeDictionary : Dictionary<PayAcountTypeEnum, string>
    {
        public static readonly PayAcountTypeDictionary Instance = new PayAcountTypeDictionary();

        /// <summary>
        /// Private: Instance is the only copy.
        /// </summary>
        private PayAcountTypeDictionary()
        {
            Add(PayAcountTypeEnum.Alipay, "支付宝");
            Add(PayAcountTypeEnum.Tenpay, "财付通");
            Add(PayAcountTypeEnum.Baifubao, "百付宝");
            Add(PayAcountTypeEnum.CashOnDelivery, "货到付款");
        }
    }
}
