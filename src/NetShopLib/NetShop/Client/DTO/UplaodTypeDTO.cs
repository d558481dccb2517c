using System.Collections.Generic;
using NetShopEngine;

namespace NetShop.Client.DTO
{
    /// <summary>
    /// A kind of data to upload and the operations on it that the user chose.
    /// </summary>
    public class UplaodTypeDTO
    {
        public ContentTypeEnum ContentType { get; set; }
        public IList<DataOpeType> ListDataOpeType { get; set; }
    }
}
