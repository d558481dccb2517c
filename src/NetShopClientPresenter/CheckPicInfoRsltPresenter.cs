/*
 * Passes requests from the shop-owner picture review screen to its service and hands each result
 * straight back to the view. Data moves through ref parameters: the presenter creates empty
 * tables, lists or counters, the service fills them, and the matching view method binds them. No
 * exception is caught here, so service failures reach the caller.
 */
using System.Collections.Generic;
using NetShopClientIView;
using NetShopClientService;
using System.Data;
using DataUtil;

namespace NetShopClientPresenter
{
    public class CheckPicInfoRsltPresenter
    {
        private ICheckPicInfoRsltView view;
        private CheckPicInfoRsltService service = new CheckPicInfoRsltService();

        public CheckPicInfoRsltPresenter(ICheckPicInfoRsltView view)
        {
            this.view = view;
            service = new CheckPicInfoRsltService();
        }

        /// <summary>
        /// 获取商家
        /// </summary>
        public void GetShop()
        {
            DataTable dt = new DataTable();
            service.GetShop(ref dt);
            view.BindShop(dt);
        }
        /// <summary>
        /// 获取店长待审核图片的详细信息
        /// </summary>
        public void GetCheckPicInfo(int pageIndex, int pageSize, string shopId, string productName)
        {
            int count = 0;
            DataTable dt = new DataTable();
            // The service fills count with the total number of matching records for paging, and dt
            // with only the requested page of rows.
            service.GetCheckPicInfo(pageIndex, pageSize, shopId, productName,ref count,  ref dt);
            view.GridViewBind(count, dt);
        }
        /// <summary>
        /// 获取详情表中的prd_id和groupid的值
        /// </summary>
        /// <param name="prd_id"></param>
        public void GetProductInfo(string prd_id, int type, int index)
        {
            // type selects the lookup. A value of 1 fetches only a list of entities; 2 fetches a
            // single entity plus a list and echoes prd_id and index back to the view. Any other
            // value calls neither the service nor the view.
            if (type == 1)
            {
                IList<Entity> enlist = new List<Entity>();
                service.GetProductInfo(prd_id, ref enlist);
                view.AfterGetProductInfo(enlist);
            }
            else if (type == 2)
            {
                Entity ent = null;
                IList<Entity> enlist = new List<Entity>();
                service.GetProductInfo(prd_id, ref ent, ref enlist);
                view.AfterGetProductInfo(ent, enlist, prd_id, index);

            }
        }

        /// <summary>
        /// 删除详情表中的数据
        /// </summary>
        /// <param name="prd_id"></param>
        public void DelDetail(string prd_id, int index)
        {
            // The index travels with the success flag so the view can act on the row the delete
            // came from.
            bool boll=service.DelDetail(prd_id);
            view.AfterDelDetail(boll, index);
        }
            

    }
}
