/*
 * Forwards shop data synchronisation requests to one SynchDataService. It reads sync tables and
 * pending-delete tables, opens and closes sync downloads (with a separate Amazon path), deletes
 * expired data and marks deletes as done. No logic or error handling is added here, so service
 * exceptions reach the caller.
 */
using System.Data;
using System.Collections.Generic;
using NetShop.Client.Service;
using DataUtil;
using CommonUtil;
using CommonUtil.Config;
using NetShop.OperateUtil;
using NetShop.Client.Domain;
using NetShop.Client.DTO;
using NetShop.Amazon.Domain;

namespace NetShop.Client.Controller
{
    public class SynchDataController : BaseController
    {
        private SynchDataService synchDataService;
        public SynchDataController()
        {
            synchDataService = new SynchDataService();
        }

        public DataTable GetShopSynchDataByShopId(int shopId, int state)
        {
            return synchDataService.GetShopSynchDataByShopId(shopId, state);
        }

        public DataTable GetSynchDeleteData(int shopId, int contentType)
        {
            return synchDataService.GetSynchDeleteData(shopId, contentType);
        }

        public string GetSynchStateName(int flag)
        {
            return synchDataService.GetSynchStateName(flag);
        }

        /// <summary>
        /// Takes the same arguments as OpenSynchDownloadAmazon; the caller chooses which of the two
        /// to call.
        /// </summary>
        public string OpenSynchDownload(Entity shop,int contentType,int dataId)
        {
            return synchDataService.OpenSynchDownload(shop, contentType, dataId);
        }

        public string OpenSynchDownloadAmazon(Entity shop, int contentType, int dataId)
        {
            return synchDataService.OpenSynchDownloadAmazon(shop, contentType, dataId);
        }

        public string CloseSynchDownload(int dataId)
        {
            return synchDataService.CloseSynchDownload(dataId);
        }

        /// <summary>
        /// The ids, shopId and contentType are all passed to the service unchanged.
        /// </summary>
        public void DeleteExpiredData(List<int> lstDataId, int shopId, int contentType)
        {
            synchDataService.DeleteExpiredData(lstDataId, shopId, contentType);
        }

        /// <summary>
        /// Returns the service's int result unchanged.
        /// </summary>
        public int SetSynchDeleteOK(int shopId, int contentType)
        {
            return synchDataService.SetSynchDeleteOK(shopId, contentType);
        }

        public void UpdateSynchState()
        {
            synchDataService.UpdateSynchState();
        }
    }
}
