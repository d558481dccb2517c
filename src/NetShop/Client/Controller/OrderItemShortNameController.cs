/*
 * Controller for the item short-name list. It lists, deletes and saves short names through one
 * OrderItemShortNameService. Grid loading runs through the BaseController progress-bar path, with
 * the search values passed positionally in the argument array.
 */
using System;
using System.Collections.Generic;
using NetShop.OperateUtil;
using NetShop.Client.Service;
using NetShop.Client.DTO;
using DataUtil;
using System.Data;
using NetShopEngine;
using CommonUtil;
using System.Collections;
using System.Transactions;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// 订单简称Controller
    /// </summary>
    public class OrderItemShortNameController: BaseController
    {
        /// <summary>
        /// 订单简称Service
        /// </summary>
        private OrderItemShortNameService service;

        /// <summary>
        /// 构造函数
        /// </summary>
        public OrderItemShortNameController()
        {
            service = new OrderItemShortNameService();
        }
        
        #region 必须重写的方法
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;

            // The progress text while loading is the ExcText the caller set before BeginExc.
            this.CurOpereateInfo = this.ExcText;

            // The exact, case-sensitive "GetBindingGrid" is the only handled code; any other code
            // returns an empty resultList.
            if (excCode == "GetBindingGrid")
            {
                // argArr must hold at least three items in this order: short name, item name, shop
                // id. Each is converted through DataConvert before the query.
                string shortName = DataConvert.ToString(argArr[0]);
                string itemName = DataConvert.ToString(argArr[1]);
                int shopId = DataConvert.ToInt(argArr[2]);
                DataTable dt = GetItemShortNameList(shortName, itemName, shopId);
                resultList.Add(dt);
            }
        }
        #endregion 必须重写的方法


        /// <summary>
        /// 获取订单简称列表
        /// </summary>
        /// <param name="shortName">简称</param>
        /// <param name="itemName">配件名称</param>
        /// <param name="shopId">店铺ID</param>
        /// <returns>订单简称列表DataTable</returns>
        public DataTable GetItemShortNameList(string shortName, string itemName, int shopId)
        {
            return service.GetItemShortNameList(shortName,  itemName,  shopId);
        }

        /// <summary>
        /// 删除订单简称
        /// </summary>
        /// <param name="id">订单简称记录ID</param>
        /// <returns>删除成功：true；删除失败：false</returns>
        public bool DelItemShortName(int id)
        {
            // A failed delete is logged and turned into false, so callers never see the exception
            // itself.
            try
            {
                service.DelItemShortName(id);
                return true;
            }
            catch (Exception ex)
            {
                ExceptionLog.WriteLog(ex);
                return false;
            }
        }

        /// <summary>
        /// 保存或修改订单简称表
        /// </summary>
        /// <param name="dto">订单简称DTO</param>
        public void SaveOrUpdateItemShortName(OrderItemShortNameDTO dto)
        {
            // No catch here, so save failures propagate to the caller, unlike DelItemShortName.
            service.SaveOrUpdateItemShortName(dto);
        }
    }
}
