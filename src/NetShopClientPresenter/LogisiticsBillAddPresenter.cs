/*
 * Backs a new-logistics-bill view: OnLoad fetches the shop list and the logistics company list
 * into one DataSet, and AddNewLogisticsBill forwards the bill DTO to LogisticsBillAddService and
 * reports success and any error message. Errors are logged and passed to the view rather than
 * thrown.
 */
using System;
using System.Data;
using NetShopClientIView;
using NetShopClientDTO;
using NetShopClientService;
using NetShopEngine;


namespace NetShopClientPresenter
{
    public class LogisiticsBillAddPresenter : BasePresenter
    {
        private ILogisiticsBillAddView view;
        private LogisticsBillAddService billAddService;
        private LogisiticsBillQueryService queryService;
        
        public LogisiticsBillAddPresenter(ILogisiticsBillAddView view)
        {
            this.view = view;       
            this.billAddService = new LogisticsBillAddService();                 
            this.queryService = new LogisiticsBillQueryService();    
        }
        /// <summary>
        /// Creates only the services and leaves view null; OnLoad and AddNewLogisticsBill end with
        /// a view callback, so they need the other constructor.
        /// </summary>
        public LogisiticsBillAddPresenter()
        {            
            this.billAddService = new LogisticsBillAddService();           
            this.queryService = new LogisiticsBillQueryService(); 
        }
        /// <summary>
        /// Load报表页时的处理
        /// </summary>
        public void OnLoad()
        {
            Exception ex = null;
            // Tables are added only after both queries succeed, so if either query throws the view
            // receives an empty DataSet plus the exception.
            DataSet ds = new DataSet();
            DataTable ShopLstInfo = new DataTable("shopLst");
            DataTable LgCpmyListInfo = new DataTable("LgCpmyList");
            try
            {
                ShopLstInfo = queryService.GetShopList();
                LgCpmyListInfo = queryService.GetLogisticsCompanyList();
                ds.Tables.Add(ShopLstInfo);
                ds.Tables.Add(LgCpmyListInfo);
            }
            catch(Exception e)
            {
                ex = e;
                this.WriteLog(ex, "获取网店列表时出错");
            }
            this.view.AfterOnLoad(ds, ex);    
        }       
        /// <summary>
        /// 做添加快递单动作
        /// </summary>     
        public void AddNewLogisticsBill(LogisiticsBillDetailDTO billDetailDTO)
        {
            string addbillErrorMsg = null;
            bool addbill = false;
            try
            {
                addbill = billAddService.AddNewLogisticsBill(billDetailDTO, out addbillErrorMsg);  
            }
            catch (Exception e)
            {
                // A thrown exception becomes a failed result whose message is the exception text.
                addbill = false;
                addbillErrorMsg = e.Message;
                this.WriteLog(e, "新建快递单时出错");
            }
            this.view.AfterAddNewBill(addbill, addbillErrorMsg);            
        }
        
   }

    } 
