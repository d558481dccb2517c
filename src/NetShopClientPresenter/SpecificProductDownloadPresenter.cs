/*
 * Serves the specific-product download view. It loads the shop list, the guide product list and
 * the setting that enables guide products. It saves the chosen products and reports the result
 * flag to the view. Neither method catches exceptions.
 */
using System;
using System.Collections.Generic;
using NetShopClientIView;
using NetShopClientService;
using NetShopClientDTO;
using DataUtil;

namespace NetShopClientPresenter
{
    public class SpecificProductDownloadPresenter:BasePresenter
    {
        private ISpecificProductDownloadView view;
        private SpecificProductDownloadService servise;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="view"></param>
        public SpecificProductDownloadPresenter(ISpecificProductDownloadView view)
        {
            this.view = view;
            servise = new SpecificProductDownloadService();
        }
        /// <summary>
        /// 加载指定商品下载界面
        /// </summary>
        public void OnLoad()
        {
            IList<EntityCustom> shopList = null;
            IList<Entity> guideProductList = null;
            string isUseGuideProductConfig = null;
            servise.Load(out shopList, out guideProductList, out isUseGuideProductConfig);
            // Convert.ToBoolean on a string returns false for null and accepts "true" or "false"
            // in any letter case. Any other text, such as "1", throws FormatException.
            bool _isUseGuideProduct = Convert.ToBoolean(isUseGuideProductConfig);
            this.view.AfterOnLoad(shopList, guideProductList, _isUseGuideProduct);
        }
        /// <summary>
        /// 保存指定商品配置信息
        /// </summary>
        /// <param name="specificProductDownloadDTO"></param>
        public void OnSaveClose(SpecificProductDownloadDTO specificProductDownloadDTO)
        {
            bool suc = servise.SaveSpecificProducts(specificProductDownloadDTO);
            this.view.AfterSaveClose(suc);
        }
    }
}
