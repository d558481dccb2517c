using System.Collections.Generic;
using System.Data;
using NetShopClientService;
using NetShopClientDTO;
using DataUtil;

namespace NetShopClientPresenter
{
    /// <summary>
    /// Thin wrapper over ProductCheckService; no logging or exception handling, so every failure
    /// goes to the caller.
    /// </summary>
    public class ProductCheckPresenter
    {
        private ProductCheckService service = new ProductCheckService();
        /// <summary>
        /// 获取需要检查的资料信息
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public DataTable GetInitData(string code)
        {
            return service.GetInitData(code);
        }
        /// <summary>
        /// 获取重名商品信息
        /// </summary>
        /// <param name="listFiter"></param>
        /// <returns></returns>
        public DataTable GetSameNameData(IList<ProductFiterDTO> listFiter)
        {
            return service.GetSameNameData(listFiter);
        }
        /// <summary>
        /// 批量插入数据
        /// </summary>
        /// <param name="data"></param>
        public void InsertSameNameData(IList<DataTable> data)
        {
            service.InsertSameNameData(data);
        }
        /// <summary>
        /// 获取商品资料完整性信息
        /// </summary>
        /// <param name="listFiter"></param>
        /// <returns></returns>
        public int GetProductContentCount(IList<ProductFiterDTO> listFiter)
        {
            return service.GetProductContentCount(listFiter);
        }
        /// <summary>
        /// 获取不符合要求的商品信息
        /// </summary>
        /// <param name="listFiter"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public DataTable GetProductContent(IList<ProductFiterDTO> listFiter, int pageIndex, int pageSize)
        {
            return service.GetProductContent(listFiter, pageIndex, pageSize);
        }
        /// <summary>
        /// 保存商品中的第几张图片有问题
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public bool SaveProductPicInfo(IList<IList<ProductCheckPicUrlDTO>> list)
        {
            return service.SaveProductPicInfo(list);
        }
        /// <summary>
        /// 清空上次查询的缓存信息
        /// </summary>
        /// <param name="type"></param>
        public void DelProductCheckData(int type)
        {
            // Clears the stored results of an earlier check; type picks which set.
            service.DelProductCheckData(type);
        }
        /// <summary>
        /// 获取商城系统参数、网店配送方式对应表
        /// </summary>
        /// <param name="sys_sysProperty"></param>
        /// <param name="dt_ship"></param>
        public void GetSysProperty(ref DataTable sys_sysProperty, ref DataTable dt_ship)
        {
            // Both tables are filled by the service through ref.
            service.GetSysProperty(ref sys_sysProperty, ref dt_ship);
        }
        /// <summary>
        /// 获取完整性查询的总记录数
        /// </summary>
        /// <param name="listFiter"></param>
        /// <returns></returns>
        public int GetProductCompleteContentCount(IList<ProductFiterDTO> listFiter)
        {
            return service.GetProductCompleteContentCount(listFiter);
        }
        /// <summary>
        /// 获取缓存中的数据
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="dt_product"></param>
        /// <param name="dt_prd_property"></param>
        /// <param name="dt_prd_sysSort"></param>
        /// <param name="dt_prd_online"></param>
        public void GetProductData(int pageIndex, int pageSize, ref DataTable dt_product, ref DataTable dt_prd_property, ref DataTable dt_prd_sysSort, ref DataTable dt_prd_online)
        {
            // Reads a page of the stored check results into the four ref tables.
            service.GetProductData(pageIndex, pageSize, ref dt_product, ref dt_prd_property, ref dt_prd_sysSort, ref dt_prd_online);
        }
        /// <summary>
        /// 获取网店信息
        /// </summary>
        public DataTable GetShopData()
        {
            return service.GetShopData();
        }
        /// <summary>
        /// 保存修改后的商品信息
        /// </summary>
        /// <param name="list"></param>
        public void SaveProductComplete(IList<ProductCheckCompleteDTO> list)
        {
            service.SaveProductComplete(list);
        }

        /// <summary>
        /// Both lists are filled through ref; the caller's lists may be replaced.
        /// </summary>
        public void NewGetProductData(int pageIndex, int pageSize, IList<ProductFiterDTO> listFiter, ref IList<Entity> List, ref IList<Entity> listOnline)
        {
            service.NewGetProductData(pageIndex, pageSize, listFiter, ref List, ref listOnline);
        }
        public IList<Entity> GetShopDataEntity()
        {
            return service.GetShopDataEntity();
        }


        /// <summary>
        /// 获取商品基本信息
        /// </summary>
        /// <param name="productIds"></param>
        /// <param name="productList"></param>
        /// <param name="onlineList"></param>
        /// <param name="shopList"></param>
        public void GetProductData(IList<int> productIds, ref IList<Entity> productList, ref IList<Entity> onlineList, ref IList<Entity> shopList)
        {
            service.GetProductData(productIds, ref productList, ref onlineList, ref shopList);
        }

        /// <summary>
        /// 保存修改商品信息
        /// </summary>
        /// <param name="list"></param>
        public void SaveAnyProductComplete(IList<ProductCheckCompleteDTO> list)
        {
            service.SaveAnyProductComplete(list);
        }
        /// <summary>
        /// 保存修改详细信息。
        /// </summary>
        /// <param name="dto"></param>
        public void SaveAnyProductComplete(ProductCheckCompleteDTO dto)
        {
            service.SaveAnyProductComplete(dto);
        }
    }
}
