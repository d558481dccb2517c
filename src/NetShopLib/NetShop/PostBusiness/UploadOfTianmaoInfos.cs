using System;
using System.Collections.Generic;
using System.Text;
using DataUtil;
using NetShop.BLL.Model.Tmall;
using NetShop.DAL.MyMallOrder;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace NetShop.PostBusiness
{
    /// <summary>
    /// Uploads products of the user's Taobao shops to Tmall (the Taobao platform's items).
    /// </summary>
    public class UploadOfTianmaoInfos
    {
        /// <summary>
        /// Sends each product (again: in place of the one sent before) and keeps the id Tmall gives it. A product that is missing, not of a
        /// Taobao shop or without a category is not sent. Returns the counts, then a line for each
        /// product that failed.
        /// </summary>
        public string UpLoadTmallProduct(List<int> productIds)
        {
            int success = 0;
            StringBuilder failures = new StringBuilder();
            foreach (int id in productIds ?? new List<int>())
            {
                string error = Upload(id);
                if (error == null)
                {
                    success++;
                }
                else
                {
                    failures.AppendLine("商品" + id + "：" + error);
                }
            }
            int count = productIds == null ? 0 : productIds.Count;
            return "共" + count + "个商品，上传成功" + success + "个，失败" + (count - success) + "个" + Environment.NewLine + failures;
        }

        /// <summary>
        /// Why the product was not uploaded, null when it was.
        /// </summary>
        private static string Upload(int itemId)
        {
            EntityCustom item = MallItemDal.GetItem(itemId);
            if (item == null)
            {
                return "商品不存在";
            }
            if (item.GetInt("shopSysId") != (int)SysInfoEnum.TAOBAO)
            {
                return "不是天猫（淘宝）店铺的商品";
            }
            if (string.IsNullOrEmpty(item.GetString("cid")))
            {
                return "没有选择类目";
            }
            TmallItem tmallItem = new TmallItem
            {
                Id = item.GetString("onLineKey"),
                SellerId = item.GetString("sellerId"),
                Title = item.GetString("name"),
                OuterId = item.GetString("code"),
                Price = item.GetDecimal("price"),
                Num = item.GetInt("nums"),
                Cid = item.GetString("cid"),
                Desc = item.GetString("content")
            };
            try
            {
                JObject sent = PlatformApi.Post(SysInfoGetter.GetSysNameByEnum(SysInfoEnum.TAOBAO), "items", tmallItem);
                MallItemDal.SetOnLineKey(itemId, (string)sent["id"]);
                return null;
            }
            catch (Exception ex)
            {
                ExceptionLog.WriteLog(ex);
                return ex.Message;
            }
        }
    }
}
