/*
 * Presenter that relays requests from a same-name check view to CheckSameNameRsltService and
 * pushes the results back through the view's After... callbacks. Most methods create empty
 * holders, let the service fill them through ref parameters, then hand them to the view in the
 * same call. GetShopData and GetProductEntity skip the view and return the service result
 * directly. Abandoning, selecting a candidate and merging all finish in AfterMergeData with the
 * entity the service produced.
 */
using System.Collections.Generic;
using NetShopEngine;
using NetShopClientService;
using OperateUtil;
using NetShopClientDTO;
using DataUtil;
using CommonUtil;
using System.Windows.Forms;
using System.Data;
using Config = OperateUtil.OperateConfig;
using NetShopClientIView;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 完成SameNamePhoto合并的Presenter
    /// </summary>
    public class CheckSameNameRsltPresenter
    {

        /// <summary>
        /// Created in the constructor and used by every method; each call goes straight through to
        /// it with no caching here.
        /// </summary>
        private CheckSameNameRsltService service;
        private ICheckSameNameRsltView view;

        public CheckSameNameRsltPresenter(ICheckSameNameRsltView view)
        {
            this.view = view;
            this.service = new CheckSameNameRsltService();
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="productName"></param>
        public void GetCheckSameNameInfo(int pageIndex, int pageSize, string productName)
        {
            DataTable data = new DataTable();
            int tCount = 0;
            // tCount starts at 0 and the view receives whatever total the service leaves in it
            // along with the page rows.
            service.GetCheckSameNameInfo(pageIndex, pageSize, productName, ref tCount, ref data);
            this.view.AfterGridViewBing(data, tCount);
        }
        /// <summary>
        /// 所有店铺
        /// </summary>
        /// <returns></returns>
        public DataTable GetShopData()
        {
           return service.GetShopData();
        }

        /// <summary>
        /// 获取表格数据
        /// </summary>
        /// <param name="ID"></param>
        public void GetCheckSameNameInfoByID(string ID)
        {
            DataTable dtProductList = new DataTable();
            DataTable dtHistoryImg = new DataTable();
            // The service fills both tables from one ID, and the view gets them together so the
            // product list and the history images stay in step.
            service.GetCheckSameNameInfo(ID, ref dtProductList, ref dtHistoryImg);
            this.view.AfterSameNameGridViewBing(dtProductList, dtHistoryImg);
        }

        /// <summary>
        /// 放弃合并
        /// </summary>
        public void DelSameNameProductList(IList<CheckPicRsltDTO> list,int isUpload)
        {
            // Product stays null unless the service assigns it, and the view is then handed null.
            DataUtil.Entity Product = null;
            service.DelSameNameProductList(list,isUpload, ref Product);
            this.view.AfterMergeData(Product);
        }

        /// <summary>
        /// 候选商品修改isselect=1
        /// </summary>
        public void SetSameNameProduct(string prd_id)
        {
            DataUtil.Entity Product = null;
            service.SetSameNameProduct(prd_id, ref Product);
            this.view.AfterMergeData(Product); 
        }

        /// <summary>
        /// 获取updateProductList
        /// </summary>
        /// <param name="prd_id"></param>
        /// <returns></returns>
        public IList<Entity> GetProductEntity(string prd_id) {

           return service.GetProductEntity(prd_id);
        }


        /// <summary>
        /// 获取prd_name
        /// </summary>
        /// <param name="prd_id"></param>
        public void GetProductInfo(string prd_id)
        {
            Entity Product = null;
            service.GetProductInfo(prd_id, ref Product);
            this.view.AfterGetProductInfo(Product,prd_id);
        }

        /// <summary>
        /// 合并处理
        /// </summary>
        public void MergeData(IList<Entity> list, Entity entProduct, string redundancyProductId)
        {
            Entity entMergerData = null;
            // The merged entity, or null if the service sets none, goes to the same AfterMergeData
            // callback used by the abandon and select actions.
            service.MergeData(list,entProduct, redundancyProductId, ref entMergerData);
            this.view.AfterMergeData(entMergerData);
        }
    }
}
