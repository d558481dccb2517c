/*
 * Relays the complaint screen's actions to its service: loading and paging complaint lists,
 * listing shops and order products, deleting complaints, deciding which complaint buttons to show,
 * creating new complaints and queueing downloads. Most methods fetch through the service and pass
 * the result to the matching view callback. delComplainOperation and newDownload call the service
 * without notifying the view. Nothing is caught here, so service exceptions propagate to the
 * caller.
 */
using System.Collections.Generic;
using NetShopClientService;
using NetShopClientIView;
using NetShopClientDTO;
using System.Data;

namespace NetShopClientPresenter
{
   public class ComplainViewPresenter:BasePresenter
    {
        private IComplainViewView view;
        private ComplainViewService service = new ComplainViewService();

        public ComplainViewPresenter(IComplainViewView view)
        {
            this.view = view;
        }

        /// <summary>
        /// 加载
        /// </summary>
        public void OnLoad(ComplainViewDTO dto)
        {
            DataTable dt = null;
            int count = 0;
            // OnLoad uses getComplainData. BindGridView and OnChangePage both use
            // doComplainViewData and differ only in which view callback receives the table and
            // total count.
            service.getComplainData(dto, ref dt, ref count);
            view.AfterLoad(dt, count);
        }

        /// <summary>
        /// 取出商店
        /// </summary>
        public void getShopData()
        {
            DataTable dt = null; ;
            dt = service.getShopData();
            view.AfterBindShop(dt);
        }

        /// <summary>
        /// 数据绑定
        /// </summary>
        public void BindGridView(ComplainViewDTO dto)
        {
            DataTable dt = null;
            int count = 0;
            service.doComplainViewData(dto, ref dt, ref  count);
            view.AfterBindGridView(dt, count);
        }

        /// <summary>
        /// 翻页事件
        /// </summary>
        public void OnChangePage(ComplainViewDTO dto)
        {
            DataTable dt = null;
            int recordCnt = 0;
            service.doComplainViewData(dto, ref dt, ref recordCnt);
            view.AfterChangePage(dt, recordCnt);      

        }

        /// <summary>
        /// 获取订单商品
        /// </summary>
        /// <returns></returns>
        public void GetOrderProduct(string orderCode)
        {
            DataTable dt = null;
            dt = service.GetOrderProduct(orderCode);
            view.AfterBindOrderProduct(dt);
        }


        /// <summary>
        /// 删除投诉数据
        /// </summary>
        public void delComplainData(string ids)
        {
            // The service's result string is passed through unchanged for the view to interpret.
            string result =service.delComplainData(ids);
            view.AfterDelData(result);
        }

        /// <summary>
        /// 获取投诉历史与生成新投诉按钮是否显示
        /// </summary>
        public void getDoComplainOperation(int complainId)
        {
              bool newVisible=false;
              bool callHistoryVisible=false;
              // Both flags start false and change only if the service sets them through the ref
              // arguments, so both buttons stay hidden unless the service says otherwise.
              service.getDoComplainOperation(complainId, ref newVisible, ref callHistoryVisible);
              view.AfterbindComplainButton(newVisible, callHistoryVisible);
        }

        /// <summary>
        /// 新投诉操作
        /// </summary>
        public void newComplainOperation(ComplainViewDTO dto, bool isUpload)
        {
            bool result = false;
            // The service's success flag is all the view receives about the new complaint.
            result=service.newComplainOperation(dto, isUpload);
            view.AfterNewComplainOperation(result);
        }


        /// <summary>
        /// 删除投诉
        /// </summary>
        public void delComplainOperation(int complainId)
        {
            // The view is not notified after this delete.
            service.delComplainOperation(complainId);
        }

        public void newDownload(IList<DownloadTaskDTO> list)
        {
            service.newDownload(list);
        }
    }
}
