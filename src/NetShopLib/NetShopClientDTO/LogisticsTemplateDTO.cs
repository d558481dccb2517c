namespace NetShopClientDTO
{
    /// <summary>
    /// The presenters' name for a courier-bill template, with the names they give its ids and
    /// system mark.
    /// </summary>
    public class LogisticsTemplateDTO : NetShop.Client.DTO.LogisticsTemplateDTO
    {
        public int logisticsId
        {
            get { return LogisticsId; }
            set { LogisticsId = value; }
        }

        public int prototypeId
        {
            get { return PrototypeId; }
            set { PrototypeId = value; }
        }

        public bool isBase
        {
            get { return IsBase; }
            set { IsBase = value; }
        }
    }
}
