/*
 * Loads the picture review summary. The shops with pictures awaiting review and the pending
 * picture counts go to the view together as two tables, and the detailed list is fetched one page
 * at a time along with a total count for paging.
 */
using NetShopClientIView;
using NetShopClientService;
using System.Data;

namespace NetShopClientPresenter
{
    public class CheckPicRsltPresenter
    {
        private ICheckPicRsltView view;
        private CheckPicRsltService service = new CheckPicRsltService();

        public CheckPicRsltPresenter(ICheckPicRsltView view)
        {
            this.view = view;
            service = new CheckPicRsltService();
        }

        /// <summary>
        /// 加载待审核的图片的商家和待审核的图片的数量
        /// </summary>
        public void GetPicOfShop()
        {
            DataTable dtShop = new DataTable();
            dtShop=service.GetShop();
            DataTable dtPic = new DataTable();
            dtPic = service.GetCheckPicCount();
            view.GridViewShopBind(dtShop, dtPic);
        }
        /// <summary>
        /// 加载待审核的图片的详细信息
        /// </summary>
        public void GetDacilitatorData(int pageIndex, int pageSize)
        {
            int count = 0;
            DataTable dt = new DataTable();
            // count receives the total record count and dt only the requested page.
            service.GetCheckPicInfo(pageIndex,pageSize,ref count, ref dt);
            view.GridViewDacilitatorBind(dt, count);
        }
    }
}
