/*
 * Feeds the product form. It fetches the product help URL, asks the view to set itself up, and
 * fills the product tree from four node queries: online, local, template and recycle bin.
 */
using System;
using NetShopClientIView;
using NetShopClientService;
using System.Data;
using NetShopEngine.Model;
using OperateUtil;
using DataUtil;
using NetShopEngine;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 商品列表的展示
    /// </summary>
    public class ProductFormPresenter : BasePresenter
    {
        private IProductFormView view;
        private ProductFormService service;
        public ProductFormPresenter(IProductFormView view)
        {
            this.view = view;
            service = new ProductFormService();
        }


        /// <summary>
        /// 商品挂网帮助界面
        /// </summary>
        public void OnDisplayProductHelper() 
        {
            string url = service.GetProductHelperUrl();
            this.view.DisplayProductHelper(url);
        }
        /// <summary>
        /// 初始化商品树视图
        /// </summary>
        public void OnInitializeProductForm()
        {
            view.InitializeProductForm();
        }
        /// <summary>
        /// 展示商品树视图
        /// </summary>       
        public void OnDisplayProductTreeView()
        {
            // Each category is shown as soon as it loads. If a later query throws, the earlier
            // categories stay displayed and the remaining ones are skipped.
            try
            {
                //加载 网上分类 商品
                DataTable DtOnlineProduct = service.GetOnlineProductNode();
                view.DisplayOnlineProductNode(null, DtOnlineProduct);

                //加载 本地分类 商品
                DataTable DtLocalProduct = service.GetLocalProductNode();
                view.DisplayLocalProductNode(null, DtLocalProduct);

                //加载 模板分类 商品
                DataTable DtTemplateProduct = service.GetTemplateProductNode();
                view.DisplayTemplateProductNode(null, DtTemplateProduct);
                
                //加载 回收站分类 商品
                DataTable DtRecycleProduct = service.GetRecycleProductNode();
                view.DisplayRecycleBinProductNode(null, DtRecycleProduct);
            }
            catch(Exception ex)
            {
                view.DisplayProductTreeView("加载商品树失败！");
                // Only the message text is written to the log, and the view gets a fixed failure
                // message rather than the exception.
                ExceptionLog.WriteLog("加载商品树失败" + ex.Message);
            }
        }


        
    }
}
