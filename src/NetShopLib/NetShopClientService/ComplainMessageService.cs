using System;
using DataUtil;
using NetShop.Client.Service;
using NetShopClientDTO;

namespace NetShopClientService
{
    /// <summary>
    /// The messages of a complaint. The seller answers a complaint that is still open with a
    /// message, which may be queued for upload at once.
    /// </summary>
    public class ComplainMessageService : BaseService
    {
        public const string Seller = "卖家";

        /// <summary>
        /// Fills the complaint (its state by name) and its messages.
        /// </summary>
        public ComplainMessageDTO getComplainMessage(ComplainMessageDTO dto)
        {
            Entity complain = new Entity("bill_complain").FindByKey(dto.ComplainId);
            dto.ComplainCode = complain.GetString("complainCode");
            dto.OrderCode = complain.GetString("orderCode");
            dto.BuyerNick = complain.GetString("buyerNick");
            dto.ComplainType = complain.GetString("complainType");
            dto.ComplainState = DbUtil.GetStringBySql("select name from sys_sysEnum where sysId=0 and code='tszt' and value={0}", complain.GetString("complainState"))
                ?? complain.GetString("complainState");
            dto.Content = complain.GetString("content");
            dto.Messages = DbUtil.FindDtBySql("select sender, content, createTime, isUpload from bill_complainMessage where complainId={0} order by id", dto.ComplainId);
            return dto;
        }

        public bool SaveComplainMessage(ComplainMessageDTO dto, bool isUpload)
        {
            return AddMessage(dto.ComplainId, dto.Message, isUpload);
        }

        /// <summary>
        /// Adds the seller's message and, when asked, queues its upload; false for an empty
        /// message or a complaint no longer open.
        /// </summary>
        public bool AddMessage(int complainId, string message, bool isUpload)
        {
            if (string.IsNullOrEmpty(message) || message.Trim().Length == 0)
            {
                return false;
            }
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                Entity complain = new Entity("bill_complain", helper).FindByKey(complainId);
                if (complain == null || complain.GetString("complainState") != ComplainService.Complaining)
                {
                    helper.Rollback();
                    return false;
                }
                Entity m = new Entity("bill_complainMessage", helper);
                m["complainId"] = complainId;
                m["sender"] = Seller;
                m["content"] = message.Trim();
                m["createTime"] = DateTime.Now;
                m["isUpload"] = isUpload ? 1 : 0;
                int id = m.Insert();
                if (isUpload)
                {
                    OrderUploadTask.AddComplain(helper, complain, OrderUploadTask.ComplainMessage, id);
                }
                helper.Commit();
                return true;
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }
    }
}
