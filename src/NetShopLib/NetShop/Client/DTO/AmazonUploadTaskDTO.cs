using System.Collections.Generic;

namespace NetShop.Client.DTO
{
    /// <summary>
    /// One upload task of an Amazon shop that gathers many records: its products ("商品") or its
    /// shipments ("订单"); each record becomes a detail of the task.
    /// </summary>
    public class AmazonUploadTaskDTO
    {
        public int ShopId { get; set; }
        public string ShopName { get; set; }
        public string Type { get; set; }
        public int ContentType { get; set; }
        public string DataName { get; set; }
        public string OperateName { get; set; }
        public IList<WaitUploadDataDTO> amazonUploadTaskList { get; set; }
    }
}
