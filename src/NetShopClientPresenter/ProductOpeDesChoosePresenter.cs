/*
 * Copies or moves selected products to another category while the base presenter shows progress.
 * ExcFactInProgessBar decodes the argument array for "product_copy" or "product_move" and calls
 * CopyProduct or MoveProduct. Both follow one pattern: a single database helper for the whole
 * batch, one transaction per product, and a progress maximum set to the product count and advanced
 * once per product. A product that fails is rolled back on its own, logged and added to
 * resultList, and the batch continues. After the loop, any failures become one summary exception.
 */
using System;
using System.Collections.Generic;
using NetShopClientService;
using DataUtil;
using CommonUtil;
using NetShopEngine;

namespace NetShopClientPresenter
{
    public class ProductOpeDesChoosePresenter:BasePresenter
    {
        private ProductOpeDesChooseService service;
        public ProductOpeDesChoosePresenter()
        {
            service = new ProductOpeDesChooseService();
        }

        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;
            if ("product_copy".Equals(excCode))
            {
                // Copy expects [products, target category id, product-template flag]. Move adds
                // [shop id, old shop category id, shop category path] at indexes 3 to 5. Any other
                // code leaves resultList empty and ex null.
                IList<Entity> lstSelectPrd = argArr[0] as IList<Entity>;
                int desSortId = DataConvert.ToInt(argArr[1]);
                int isProductTpl = DataConvert.ToInt(argArr[2]);      
         
                CopyProduct(lstSelectPrd, desSortId, isProductTpl, out ex, out resultList);
            }
            else if ("product_move".Equals(excCode))
            {
                IList<Entity> lstSelectPrd = argArr[0] as IList<Entity>;
                int desSortId = DataConvert.ToInt(argArr[1]);
                int isProductTpl = DataConvert.ToInt(argArr[2]);
                int shopId = DataConvert.ToInt(argArr[3]);
                int oldShopSortId = DataConvert.ToInt(argArr[4]);
                string shopSortPath = DataConvert.ToString(argArr[5]);
                
                MoveProduct(lstSelectPrd, desSortId, isProductTpl, shopId, oldShopSortId, shopSortPath, out ex, out resultList);
            }
        }

        private void MoveProduct(IList<Entity> listPrd, int desSortId, int isProductTpl, int shopId, int oldShopSortId, string shopSortPath, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            // A null or empty list skips the loop, so resultList stays empty and no exception is
            // set.
            if (listPrd != null && listPrd.Count > 0)
            {
                int i = 0;
                int allCnt = listPrd.Count;
                MaxProgress = allCnt;

                string curOpereateInfoHead = "共有" + allCnt + "个商品需要移动," + Environment.NewLine;
                // One helper serves the whole batch, but the transaction begins and ends per
                // product, so a failure rolls back only that product.
                IDbHelper db = DbHelperFactory.GetDbHelper();
                foreach (Entity en in listPrd)
                {
                    i++;
                    CurOpereateInfo = curOpereateInfoHead + "正在开始移动第" + i + "个商品";


                    try
                    {
                        // Each move commits on its own. For example, with 10 products where the
                        // 4th fails, products 1–3 and 5–10 stay moved, and only the 4th is rolled
                        // back and listed.
                        db.BeginTransaction();
                        service.MoveProduct(db, en, desSortId, isProductTpl, shopId, oldShopSortId, shopSortPath);
                        db.Commit();

                    }
                    catch (Exception exInner)
                    {
                        db.Rollback();                        
                        ExceptionLog.WriteLog(exInner);
                        resultList.Add(en);
                    }
                    // The counter advances whether or not the move succeeded.
                    CurProgress++;
                }
            }
            if (resultList.Count > 0)
            {
                // Here resultList holds only the failed entities.
                ex = new Exception("共有" + resultList.Count + "个商品移动失败");
            }       
        }

        private void CopyProduct(IList<Entity> listPrd, int desLocalSortId, int isProductTpl, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();

            if (listPrd != null && listPrd.Count > 0)
            {
                int i = 0;
                int allCnt = listPrd.Count;
                MaxProgress = allCnt;

                string curOpereateInfoHead = "共有" + allCnt + "个商品需要复制," + Environment.NewLine;
                IDbHelper db = DbHelperFactory.GetDbHelper();
                foreach (Entity en in listPrd)
                {
                    i++;
                    CurOpereateInfo = curOpereateInfoHead + "正在开始复制第" + i + "个商品";


                    try
                    {
                        // Uses the same per-product transaction as MoveProduct: a failed copy is
                        // rolled back and recorded while the rest of the batch goes on.
                        db.BeginTransaction();
                        service.CopyProduct(db, en, desLocalSortId, isProductTpl);
                        db.Commit();

                    }
                    catch (Exception exInner)
                    {
                        db.Rollback();                        
                        ExceptionLog.WriteLog(exInner);
                        resultList.Add(en);
                    }
                    CurProgress++;
                }
            }
            if (resultList.Count > 0)
            {
                // The message gives only the failure count; the failed entities are in resultList.
                ex = new Exception("共有" + resultList.Count + "个商品复制失败");
            }     
        }

        
    }
}
