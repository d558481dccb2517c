/*
 * Moves or copies products from one shop to another. The per-product loop runs on a background
 * thread through a delegate's BeginInvoke, and it reports through the inherited MaxProgress,
 * CurProgress and CurOpereateInfo. If the target system id is 5 and differs from the source, a
 * hidden WebBrowser is created on the calling thread and used to turn description HTML into plain
 * text; the completion callback then disposes it. Category translation and sell-property lookup
 * run through ExcFactInProgessBar, chosen by a string code. After a run, callers read IsStopMove,
 * DicPrdIdAndName for failures and LstGetProductIds for new ids.
 */
using System;
using System.Collections.Generic;
using NetShop.OperateUtil.CommonService;
using DataUtil;
using CommonUtil;
using System.Data;
using System.Windows.Forms;
using NetShopEngine;
using NetShop.Client.View.ShopCopy;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShop.Client.Common;

namespace NetShop.Client.Controller
{
    public class MoveProductController : BaseController
    {
        /// <summary>
        /// Created in the constructor and used by every data method here, including the background
        /// loop.
        /// </summary>
        MoveProductService service;
        /// <summary>
        /// Matches MoveProduct's parameters so that BeginInvoke can run MoveProduct asynchronously
        /// with MoveProductCallBack as its completion callback.
        /// </summary>
        private delegate void MoveProductDelegate(Dictionary<int, string> productIdAndCategoryIds, Dictionary<int, int> dicPrdIdAndToSysSortId, Dictionary<int, TransSellProToAmazonInfo> dicPrdIdAndTransSellProToAmazonInfo, int targetShopId, int fromSysId, int toSysId, bool isCopy);
        private delegate void DisposeWebBrowserDelegate();
        /// <summary>
        /// Non-null only after a move to system 5 has begun. A non-null wb is what makes FormatHtml
        /// convert descriptions, and bodyHe stays null until the blank page has loaded.
        /// </summary>
        WebBrowser wb;
        HtmlElement bodyHe;
        //是否终止搬家
        bool isStopMove = false;

        //属性
        //是否终止搬家
        public bool IsStopMove
        {
            // BeginMoveProduct sets this to false. It becomes true when the loop finishes or when
            // StopMoveProduct is called, so a caller polling it sees true once the work has ended
            // or a stop was asked for.
            get { return isStopMove; }
        }

        //搬家记录商品编号，商品名称映射结果
        Dictionary<int, string> dicPrdIdAndName = null;
        public Dictionary<int, string> DicPrdIdAndName
        {
            // Maps the ids of products whose move threw to their titles. MoveProduct replaces it
            // with a new dictionary at the start of each run, and it is null before the first run.
            get { return dicPrdIdAndName; }
        }

        //从淘宝获取商品编号
        IList<int> lstGetProductIds = null;
        public IList<int> LstGetProductIds
        {
            // Holds the non-zero ids returned by service.MoveProduct during the latest run.
            get { return lstGetProductIds; }
        }

        public MoveProductController()
        {
            service = new MoveProductService();
        }


        /// <summary>
        /// 根据店铺编号获取店铺商品类目
        /// </summary>
        /// <returns></returns>
        public DataTable GetShopCatagoryByShop(Entity shop)
        {
            // Query pass-throughs like this one run on the calling thread and do not change
            // progress or stop state.
            return service.GetShopCatagoryByShop(shop);
        }

        /// <summary>
        /// 获取源店铺商品数据
        /// </summary>
        /// <returns></returns>
        public DataTable GetSourceProduct(Entity shop)
        {
            return service.GetSourceProduct(shop);
        }

        /// <summary>
        /// 开始商品搬家
        /// </summary>
        /// <param name="productIdAndCategoryIds"></param>
        public void BeginMoveProduct(Dictionary<int, string> productIdAndCategoryIds, Dictionary<int, int> dicPrdIdAndToSysSortId, Dictionary<int, TransSellProToAmazonInfo> dicPrdIdAndTransSellProToAmazonInfo, int targetShopId, int fromSysId, int toSysId, bool isCopy)
        {
            // The browser is created here, on the caller's thread, so that FormatHtml and the
            // callback can later marshal work back to that thread with Invoke.
            if (fromSysId != toSysId && toSysId == 5)
            {
                //搬家到亚马逊,由于亚马逊无DescWmode方法用于获取商品详细信息，所以定义WebBrowser
                UseWebBrowser();
            }

            //进度赋值
            this.MaxProgress = productIdAndCategoryIds.Keys.Count;
            // MaxProgress is the number of entries. Failed products do not advance CurProgress, so
            // a run with errors ends below MaxProgress.
            this.CurProgress = 0;
            //异步开始方法
            this.isStopMove = false;
            // The stop flag is cleared just above so that a true value left from the previous run
            // does not end this loop at once. The loop then runs off the calling thread, and this
            // method returns immediately.
            MoveProductDelegate dele = new MoveProductDelegate(this.MoveProduct);
            dele.BeginInvoke(productIdAndCategoryIds, dicPrdIdAndToSysSortId, dicPrdIdAndTransSellProToAmazonInfo, targetShopId, fromSysId, toSysId, isCopy, new AsyncCallback(MoveProductCallBack), null);
        }

        /// <summary>
        /// For each product it reads the title and description, converts the description when
        /// needed, looks up the optional target sort and Amazon info, and moves the product with
        /// one shared DB helper. Exceptions are logged per product, so one failure does not stop
        /// the rest.
        /// </summary>
        private void MoveProduct(Dictionary<int, string> productIdAndCategoryIds, Dictionary<int, int> dicPrdIdAndToSysSortId, Dictionary<int, TransSellProToAmazonInfo> dicPrdIdAndTransSellProToAmazonInfo, int targetShopId, int fromSysId, int toSysId, bool isCopy)
        {
            //进度信息
            int productId = 0;
            string title = string.Empty;
            string desc = string.Empty;
            //从打拍单品迁移到其他平台可以使用，用于后台类目是否是对应关系
            int toSysSortId = 0;

            //搬家记录商品编号，商品名称映射结果
            dicPrdIdAndName = new Dictionary<int, string>();

            //从淘宝迁移的商品编号
            lstGetProductIds = new List<int>();

            IDbHelper helper = DbHelperFactory.GetDbHelper();

            //提示文字
            string operateName = string.Empty;
            // operateName only labels the progress text, so copy and move run the same service
            // call.
            if (isCopy)
            {
                operateName = "复制";
            }
            else
            {
                operateName = "搬家";
            }

            //亚马逊商品类型和关闭类型
            TransSellProToAmazonInfo transSellProToAmazonInfo = null;

            // The stop flag is checked before each product, so a stop request lets the current
            // product finish first.
            foreach (KeyValuePair<int, string> pair in productIdAndCategoryIds)
            {
                //遍历时记录停止搬家，直接返回
                if (this.isStopMove)
                {
                    break;
                }
                try
                {
                    //获取商品名称
                    title = service.GetMoveProductName(pair.Key);
                    //获取商品描述
                    desc = service.GetMoveProductDesc(pair.Key);
                    // For a move to system 5, this can return the description as plain text.
                    // Otherwise desc comes back unchanged.
                    desc = FormatHtml(fromSysId, toSysId, desc);

                    //当前操作信息
                    this.CurOpereateInfo = string.Format("共有{0}件商品,当前第{1}件，正在{2}商品：{3}", productIdAndCategoryIds.Count, (this.CurProgress + 1), operateName, title);

                    

                    // A product with no mapped target sort is passed as 0.
                    if (dicPrdIdAndToSysSortId.ContainsKey(pair.Key))
                    {
                        toSysSortId = dicPrdIdAndToSysSortId[pair.Key];
                    }
                    else
                    {
                        toSysSortId = 0;
                    }

                    // The Amazon info dictionary may be null, and a product without an entry gets
                    // null.
                    if (dicPrdIdAndTransSellProToAmazonInfo != null && dicPrdIdAndTransSellProToAmazonInfo.ContainsKey(pair.Key))
                    {
                        transSellProToAmazonInfo = dicPrdIdAndTransSellProToAmazonInfo[pair.Key];
                    }
                    else
                    {
                        transSellProToAmazonInfo = null;
                    }

                    // pair.Value, the category id string, goes to the service as it is. The title
                    // is used only for progress and failure records.
                    productId = service.MoveProduct(helper, pair.Key, targetShopId, desc, pair.Value, toSysSortId, transSellProToAmazonInfo);

                    // A returned id of 0 is not recorded as a new product.
                    if (productId != 0)
                    {
                        lstGetProductIds.Add(productId);
                    }

                    // This is reached only when no exception was thrown, so only successful
                    // products count toward progress.
                    this.CurProgress += 1;
                }
                catch (Exception ex)
                {
                    //记录日志
                    ExceptionLog.WriteLog(ex);
                    //记录搬家不成功商品编号，商品名称映射结果
                    dicPrdIdAndName.Add(pair.Key, title);
                }
            }

            //结束搬家
            this.isStopMove = true;
        }

        /// <summary>
        /// Runs on the worker thread after MoveProduct returns. If no browser was created it does
        /// nothing; otherwise it disposes the browser on the thread that owns it.
        /// </summary>
        private void MoveProductCallBack(IAsyncResult asyncResult)
        {
            if (wb == null)
            {
                return;
            }

            //在当前UI所在线程顶顶一个委托，并指派方法对象
            if (wb.InvokeRequired)
            {
                DisposeWebBrowserDelegate dele = new DisposeWebBrowserDelegate(this.DisposeWebBrowser);
                wb.Invoke(dele);
            }
            else
            {
                this.DisposeWebBrowser();
            }
        }

        /// <summary>
        /// 定义WebBrowser
        /// </summary>
        private void UseWebBrowser()
        {
            // An existing browser is reused until DisposeWebBrowser sets wb back to null.
            if (wb == null)
            {
                wb = new WebBrowser();
                wb.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(wb_DocumentCompleted);
                // Loading about:blank raises DocumentCompleted, and that handler creates bodyHe,
                // which FormatHtml waits for.
                wb.Navigate("about:blank");
            }
        }

        private void wb_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (wb != null && wb.Document != null)
            {
                HtmlDocument htmlDoc = wb.Document;
                // The element is created but never inserted into the page; it only serves as a
                // scratch parser for description HTML.
                bodyHe = htmlDoc.CreateElement("body");
            }
        }

        //释放WebBrowser资源
        private void DisposeWebBrowser()
        {
            // The checks prevent a second dispose. Setting wb to null makes later FormatHtml calls
            // return the description unchanged.
            if (wb != null && !wb.Disposing && !wb.IsDisposed)
            {
                wb.Stop();
                wb.Dispose();
                wb = null;
            }
        }

        /// <summary>
        /// 转换html代码
        /// </summary>
        /// <param name="desc"></param>
        /// <returns></returns>
        private string FormatHtml(int fromSysId, int toSysId, string desc)
        {
            // Conversion happens only when a browser exists, the description is not empty and the
            // move goes to a different system 5. The loop waits up to 10 tries of 1 second each
            // for bodyHe; if it never appears, the original HTML is returned.
            if (wb != null && !String.IsNullOrEmpty(desc) && (fromSysId != toSysId) && (toSysId == 5))
            {
                for (int i = 0; i < 10; i++)
                {
                    if (bodyHe != null)
                    {
                        if (wb.InvokeRequired)
                        {
                            // From the worker thread, the same method is re-run on the browser's
                            // thread. Invoke blocks until that call returns the converted text.
                            return (string)wb.Invoke(new Func<int, int, string, string>(FormatHtml), fromSysId, toSysId, desc);
                        }
                        bodyHe.InnerHtml = desc;
                        // Setting InnerHtml and reading InnerText lets the browser parse the
                        // markup and keep only its text. If InnerHtml reads back null, desc is
                        // kept as it was.
                        if (bodyHe.InnerHtml != null)
                        {
                            desc = bodyHe.InnerText;
                        }
                        return desc;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
            return desc;
        }

        //停止搬家
        public void StopMoveProduct()
        {
            // Only sets the flag. The background loop notices it before its next product.
            this.isStopMove = true;
        }

        //根据原商品类目数据获取包含对应关系的相关数据
        public DataTable FindItemIdIfTargetShopHave(int fromShopId, int toShopId)
        {
            return service.FindItemIdIfTargetShopHave(fromShopId, toShopId);
        }

        //根据商品编号获取数据
        public DataTable GetProductsByIds(int shopId, List<int> lstSelectedPrdIds)
        {
            return service.GetProductsByIds(shopId, lstSelectedPrdIds);
        }

        /// <summary>
        /// Dispatches on excCode. TranseferSort returns the sort map and then the sort-name map,
        /// and GetSellPro returns the DTO map and then the theme counts. Any other code returns an
        /// empty list with ex set to null.
        /// </summary>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;
            if (excCode == "TranseferSort")
            {
                //将淘宝类目转换为另一平台的类目
                int fromShopId = DataConvert.ToInt(argArr[0]);
                int toShopId = DataConvert.ToInt(argArr[1]);
                // argArr[2] is expected to be a List<int>, cast with as.
                List<int> lstPrdIds = argArr[2] as List<int>;
                Dictionary<int, int> dicPrdIdAndToSysSortId = new Dictionary<int, int>();
                Dictionary<int, string> dicPrdIdAndSortName = new Dictionary<int, string>();
                TranseferSort(fromShopId, toShopId, lstPrdIds, ref dicPrdIdAndToSysSortId, ref dicPrdIdAndSortName);
                resultList.Add(dicPrdIdAndToSysSortId);
                resultList.Add(dicPrdIdAndSortName);
            }
            else if (excCode == "GetSellPro")
            {
                //获取商品类目对应的属性名称及属性名称对应的值和商品Id
                Dictionary<int, ShopCopyDTO> dicPrdIdAndShopCopyDTO = argArr[0] as Dictionary<int, ShopCopyDTO>;
                // argArr[1] and argArr[2] are turned into system enums by SysInfoGetter.
                SysInfoEnum fromSysInfo = SysInfoGetter.GetSysInfo(argArr[1]);
                SysInfoEnum toSysInfo = SysInfoGetter.GetSysInfo(argArr[2]);
                Dictionary<int, int> dicPrdIdAndThemeCount = new Dictionary<int, int>();
                // The DTOs are updated in place, and the same dictionary reference goes into the
                // result list.
                GetSellPro(fromSysInfo, toSysInfo, ref dicPrdIdAndShopCopyDTO, ref dicPrdIdAndThemeCount);
                resultList.Add(dicPrdIdAndShopCopyDTO);
                resultList.Add(dicPrdIdAndThemeCount);
            }
            return;
        }

        /// <summary>
        /// 将淘宝类目转换为另一平台(当前默认淘宝为所有类目基础)的类目，并出来各类目的映射关系，外加搬家南昌失败商品名称映射
        /// </summary>
        /// <param name="fromShopId"></param>
        /// <param name="toShopId"></param>
        /// <param name="dicPrdIdAndToSysSortId"></param>
        private void TranseferSort(int fromShopId, int toShopId, List<int> lstPrdIds, ref Dictionary<int, int> dicPrdIdAndToSysSortId, ref Dictionary<int, string> dicPrdIdAndSortName)
        {
            //获取店铺编号的SysId
            int fromSysId = DbUtil.GetIntBySql("select sysId from sys_shop where id={0}", fromShopId);
            // Both system ids come from the sysId column of sys_shop for the given shop ids.
            int toSysId = DbUtil.GetIntBySql("select sysId from sys_shop where id={0}", toShopId);
            //循环计数器
            int index = 0;

            //进度条进度设置代码
            int count = lstPrdIds.Count;
            MaxProgress = count;

            string operateInfo = "共有" + count + "个商品类目需要转换," + Environment.NewLine;

            //商品类目对应关系
            Dictionary<int, int> dicThisSortIdAndToSysSortId = new Dictionary<int, int>();
            //淘宝类目ID和淘宝类目名称映射(用于类目对应关系设置)
            Dictionary<int, string> dicSortIdAndSortName = new Dictionary<int, string>();
            // The two local dictionaries persist across iterations and are passed by ref, so the
            // service can use results built up from earlier entries of lstPrdIds.
            foreach (int sourcePrdSortId in lstPrdIds)
            {
                index++;
                //进度信息　
                CurOpereateInfo = operateInfo + "正在转换第" + index + "个商品类目";

                try
                {
                    // An exception is logged and that entry is skipped, but the loop continues.
                    service.TranseferSort(fromSysId, toSysId, sourcePrdSortId, ref dicThisSortIdAndToSysSortId, ref dicSortIdAndSortName, ref dicPrdIdAndToSysSortId, ref dicPrdIdAndSortName);
                }
                catch (Exception ex)
                {
                    //记录错误信息
                    ExceptionLog.WriteLog(ex);
                }

                // Unlike MoveProduct, progress advances even when an entry failed.
                CurProgress += 1;
            }
        }

        private void GetSellPro(SysInfoEnum fromSysInfo, SysInfoEnum toSysInfo, ref Dictionary<int, ShopCopyDTO> dicPrdIdAndShopCopyDTO, ref Dictionary<int, int> dicPrdIdAndThemeCount)
        {
            // A null or empty input returns at once, leaving progress untouched and
            // dicPrdIdAndThemeCount empty.
            if (dicPrdIdAndShopCopyDTO == null || dicPrdIdAndShopCopyDTO.Count <= 0)
            {
                return;
            }
            // Paipai sources label the step as stock attributes; every other source is labelled as
            // sales attributes.
            string sellProOrLibPro = (fromSysInfo == SysInfoEnum.Paipai) ? "库存属性" : "销售属性";
            int index = 0;
            int count = dicPrdIdAndShopCopyDTO.Count;
            MaxProgress = count;
            string operateInfo = "共有" + count + "个商品" + sellProOrLibPro + "需要获取," + Environment.NewLine;

            //亚马逊类目是根据销售属性关联多个类目组成的,用Id判断为重说需要累加
            Dictionary<int, int> dicSortIdAndThemeCount = new Dictionary<int, int>();
            foreach (ShopCopyDTO DTO in dicPrdIdAndShopCopyDTO.Values)
            {
                index++;
                CurOpereateInfo = operateInfo + "正在获取第" + index + "个商品" + sellProOrLibPro;
                try
                {
                    // Paipai attributes are fetched by source product id, and other systems by
                    // source sort id.
                    if (fromSysInfo == SysInfoEnum.Paipai)
                    {
                        DTO.DicSellProNameAndProId = service.GetDicSellProNameAndProIdOfPaipai(DTO.SourcePrdId);
                    }
                    else
                    {
                        DTO.DicSellProNameAndProId = service.GetDicSellProNameAndProId(DTO.SourcePrdSortId);
                    }
                    // The theme count is stored under SourcePrdId. It comes from
                    // dicSortIdAndThemeCount when that holds the key, and otherwise from the
                    // service by TargetPrdSortId.
                    if (dicSortIdAndThemeCount.ContainsKey(DTO.SourcePrdId))
                    {
                        dicPrdIdAndThemeCount[DTO.SourcePrdId] = dicSortIdAndThemeCount[DTO.SourcePrdId];
                    }
                    else
                    {
                        dicPrdIdAndThemeCount[DTO.SourcePrdId] = service.GetThemeCount(DTO.TargetPrdSortId);
                    }
                }
                catch (Exception ex)
                {
                    //记录错误信息
                    ExceptionLog.WriteLog(ex);
                }

                // Progress advances for each DTO whether or not its lookup failed.
                CurProgress += 1;
            }
        }

        /// <summary>
        /// 获取亚马逊属性名称对应的值
        /// </summary>
        /// <param name="sortId"></param>
        /// <returns></returns>
        public DataTable GetThemeValues(int sortId)
        {
            // Direct service call on the calling thread, with no progress reporting.
            return service.GetThemeValues(sortId);
        }

        /// <summary>
        /// 获取亚马逊属性值对应的相关属性
        /// </summary>
        /// <param name="proValueId"></param>
        /// <returns></returns>
        public DataTable GetThemeProperties(int proValueId)
        {
            return service.GetThemeProperties(proValueId);
        }
    }
}
