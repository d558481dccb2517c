/*
 * Drives the delivery form. It loads the order's delivery data and the lookup tables for arrival
 * time, logistics company and logistics type, saves a delivery, and fetches delivery address text.
 * OnLoad catches nothing. OnCommmit logs a failed save and always reports the outcome to the view.
 */
using System;
using NetShopClientDTO;
using NetShopClientService;
using NetShopClientIView;
using System.Data;
using DataUtil;

namespace NetShopClientPresenter
{
    public class DeliveryProductPresenter : BasePresenter
    {
        private IDeliveryProductView view;
        private DeliveryProductService service = new DeliveryProductService();
        /// <summary>
        /// Holds the DTO returned by the last OnLoad, which is the same object the view received.
        /// </summary>
        DeliveryProductDTO newdto;
        public DeliveryProductPresenter(IDeliveryProductView view)
        {
            this.view = view;
        }

        public void OnLoad(DeliveryProductDTO dto)
        {
            this.newdto = this.service.GetOrderTraderProduct(dto);//发货地址如果没有,取商品库中的地址作为默认
            DataTable dt = this.service.GetOrderProduct(dto);//取出商品，类型等信息
            DataTable dt2 = this.service.GetExpectedArriveTime();//预计送达时间
            DataTable dt3 = this.service.GetLogisticsCompany();//物流公司
            DataTable dt4 = this.service.GetlogisticsType();//物流类型

            this.view.AfterLoad(newdto, dt, dt2, dt3, dt4);//视图层
        }

        public void OnCommmit(DeliveryProductDTO dto)
        {
            Exception ex = null;
            try
            {
                
                service.SaveDeliveryrProduct(dto);
                string appConfig = "AppConfig";
                string section = "Navigate";
                string key = "DeliveryProductTime";

                // This check runs only after the save succeeded, because a throwing save jumps to
                // the catch. The view's UploadData is called only while the
                // Navigate/DeliveryProductTime user setting reads "false", and it receives that
                // setting's location along with the DTO.
                string result = this.service.GetUserConfig(appConfig, section, key, "false");
                if (result == "false")
                {
                    view.UploadData(dto, appConfig, section, key);
                }
            }
            catch (Exception e)
            {
                ex = e;
                base.WriteLog(ex, "保存延长收货时间信息失败");
            }
            this.view.AfterCommit(ex);

 
        
        }

        /// <summary>
        /// 取出详细地址
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="str"></param>
        public void getAddress(int ID, ref string str)
        {
            // Each call creates its own address service, and the address text comes back through
            // str.
            DeliveryAddressService servise = new DeliveryAddressService();
            servise.GetAddressInfo(ID, ref str);
        }

        // 取未完善信息的地址
        public string getAllAddress(int ID)
        {
            DeliveryAddressService servise = new DeliveryAddressService();
            return servise.GetDetailAddressInfo(ID);
        }
    }
}
