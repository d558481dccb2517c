/*
 * Presenter for closing a trade. OnLoad gathers the order's trade and product tables and the list
 * of close reasons for the view, and OnCommmit saves the close and reports back. The DTO returned
 * by GetOrderTraderProduct is kept in the newdto field and passed to the view. Only the
 * close-reason lookup and the save are inside try blocks; failures there are logged and handed to
 * the view as an exception rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NetShopClientIView;
using NetShopClientService;
using DataUtil;
using NetShopClientDTO;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 关闭交易 Presenter
    /// </summary>
    public class CloseOrderProductPresenter : BasePresenter
    {
        /// <summary>
        /// 声明接口对象
        /// </summary>
        ICloseOrderProductView view;
        /// <summary>
        /// 声明服务对象
        /// </summary>
        CloseOrderProductService service = new CloseOrderProductService();
        /// <summary>
        /// 声明关闭交易DTO
        /// </summary>
        CloseOrderProductDTO newdto;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="view"></param>
        public CloseOrderProductPresenter(ICloseOrderProductView view)
        {
            this.view = view;
        }

        /// <summary>
        /// 窗体加载
        /// </summary>
        /// <param name="dto">订单编号和店铺编号</param>
        public void OnLoad(CloseOrderProductDTO dto)
        {
            DataTable OrderTraderProduct = null;
            DataTable OrderProduct = null;
            // These two calls sit outside the try, so an exception from them propagates to the
            // caller and AfterLoad is not called.
            newdto = service.GetOrderTraderProduct(dto);
            service.GetOrderProduct(dto, out OrderTraderProduct, out OrderProduct);

            Exception ex = null;
            DataTable dtReason = null;
            try{
                // If this throws, dtReason stays null and the view gets null reasons along with
                // the exception.
                dtReason = service.GetCloseReason();
            }
            catch(Exception e){
                ex = e;
                WriteLog(e, "获关闭交易出现异常");
            }
            view.AfterLoad(newdto, OrderTraderProduct, OrderProduct, dtReason, ex);
        }
        
        
        /// <summary>
        /// 提交事件
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="listOrderProductID"></param>
        /// <param name="isAll"></param>
        public void OnCommmit(CloseOrderProductDTO dto, List<int> listOrderProductID, bool isAll, bool isUpload)
        {
            Exception ex = null;
            //默认保存成功
            bool returnflag = true;
            try
            {
                // When the save throws, returnflag keeps its default of true, so the view must
                // check ex before relying on the flag.
                returnflag = service.SaveCloseOrderProduct(dto, listOrderProductID, isAll, isUpload);
            }
            catch (Exception e)
            {
                ex = e;
                WriteLog(e, "关闭交易操作保存失败");
            }
            view.AfterCommit(ex, returnflag);
        }
    }
}
