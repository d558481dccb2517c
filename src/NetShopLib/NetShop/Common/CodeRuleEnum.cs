namespace NetShop.Common
{
    /// <summary>
    /// The kinds of numbers the program gives out (the ruleType of sys_codeRule).
    /// </summary>
    public enum CodeRuleEnum
    {
        /// <summary>
        /// The number of a delivery note (发货单号).
        /// </summary>
        DeliveryPrintNo = 1
    }
}
