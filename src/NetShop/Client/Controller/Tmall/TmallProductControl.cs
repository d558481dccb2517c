/*
 * Runs the background step for the Tmall product list: the upload code sends the product id list
 * from the first argument to an uploader and returns its string result as the only list item,
 * while any other code yields an empty list and no exception.
 */
using System;
using System.Collections.Generic;
using NetShop.PostBusiness;
using NetShop.BLL.Model.Tmall;
using NetShop.BLL;
using NetShop.DAL;
using NetShop.Common;
using NetShop.BLL.Model.Amazon;
using NetShop.OperateUtil.Top;
using NetShop.DAL.QQ;
using NetShop.DAL.MyMallOrder;

namespace NetShop.Client.Controller.Tmall
{
    /// <summary>
    /// 天猫商品列表的控制器
    /// </summary>
    public class TmallProductControl : BaseController
    {
        /// <summary>
        /// 执行带有进度条的请求方法，并返回结果，异步方式
        /// (注意：因执行异步方式，所以异步方法里不要出现UI线程中所创建的控件)
        /// </summary>
        /// <param name="excCode">执行码</param>
        /// <param name="argArr">参数数组</param>
        /// <param name="resultList">返回结果集</param>
        /// <param name="ex">返回异常</param>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            string result = string.Empty;
            resultList = new List<object>();
            ex = null;
            if (excCode == "UpLoadTmallProduct")
            {
                UploadOfTianmaoInfos upload = new UploadOfTianmaoInfos();
                // The as cast gives null rather than throwing when the first argument is not a
                // List<int>, and that null is passed on to the upload call.
                List<int> successPids = argArr[0] as List<int>;
                result = upload.UpLoadTmallProduct(successPids);
                resultList.Add(result);
            }
        }
    }
}
