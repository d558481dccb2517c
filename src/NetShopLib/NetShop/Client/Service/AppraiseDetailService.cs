using System.IO;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The rating of one order product, with the product's picture.
    /// </summary>
    public class AppraiseDetailService : OrderBatchAppraiseService
    {
        /// <summary>
        /// Fills the bytes of the product's first picture ("photo": '|'-separated paths under the
        /// program's folder) into the DTO; none when the file is missing.
        /// </summary>
        public AppraiseDetailDTO GetProductPhoto(AppraiseDetailDTO dto)
        {
            string photo = DbUtil.GetStringBySql("select photo from bill_orderProduct where id={0}", dto.OrderProductId);
            dto.Photo = null;
            if (!string.IsNullOrEmpty(photo))
            {
                string file = AppConfig.CurrentDomainDirectory + photo.Split('|')[0];
                if (File.Exists(file)) dto.Photo = File.ReadAllBytes(file);
            }
            return dto;
        }

        /// <summary>
        /// Fills the product and its latest rating into the DTO.
        /// </summary>
        public AppraiseDetailDTO GetAppraiseProductDetail(AppraiseDetailDTO dto)
        {
            Entity product = new Entity("bill_orderProduct").FindByKey(dto.OrderProductId);
            dto.ProductName = product.GetString("productName");
            dto.Price = product.GetDecimal("price");
            Entity appraise = new Entity("bill_appraise").GetFirstByWhere("bill_orderProduct_id={0} order by id desc", dto.OrderProductId);
            if (appraise != null)
            {
                dto.AppraiseLevel = appraise.GetString("appraiseLevel");
                dto.BadReason = appraise.GetString("badReason");
                dto.Content = appraise.GetString("content");
                dto.AppraiseTime = appraise.GetDateTime("appraiseTime");
            }
            return dto;
        }
    }
}
