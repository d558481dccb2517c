/*
 * Runs bulk edits of product records in the local database and loads the tables that the bulk-edit
 * screens show. ExcFactInProgessBar reads a text code and a positional argument array, then hands
 * off to one private Batch* method or to a BatchEditService query. Each Batch* method takes one
 * IDbHelper and gives every product its own transaction. A failure rolls back only that product,
 * and its key goes into resultList. All of them add one to the inherited CurProgress per product
 * and rewrite CurOpereateInfo, and none throws on per-product failures: they return a summary
 * Exception through the out parameter instead.
 */
using System;
using System.Collections.Generic;
using DataUtil;
using CommonUtil;
using NetShopClientService;
using NetShopClientDTO;
using System.Data;
using NetShopEngine;

namespace NetShopClientPresenter
{
    /// <summary>
    /// Presenter for the batch-edit screens; the progress-bar base class supplies CurProgress,
    /// CurOpereateInfo and ExcText, which every method here reads or writes while work runs.
    /// </summary>
    public class BatchEditPresenter:BasePresenter
    {
        /// <summary>
        /// Single service instance created in the constructor and shared by every edit and query
        /// below; each edit method passes it its own IDbHelper so the service writes inside the
        /// presenter's transaction.
        /// </summary>
        private BatchEditService service;
        public BatchEditPresenter()
        {
            service = new BatchEditService();
        }

        /// <summary>
        /// Delegates straight to PriceEdit and returns its string unchanged, so the rules for
        /// opeSign and the format of the result live in PriceEdit.
        /// </summary>
        public string ComputePrice(decimal currentPrice, string opeSign, decimal opeRand)
        {
            PriceEdit priceEidt = new PriceEdit(currentPrice, opeSign, opeRand);
            return priceEidt.Edit();
        }

        /// <summary>
        /// Same shape as ComputePrice, but for dates: DateEdit gets the date, the sign string and
        /// an integer operand, and its Edit result is returned as is.
        /// </summary>
        public string ComputeDate(DateTime date, string opeSign, int opeRand)
        {
            DateEdit dateEdit = new DateEdit(date, opeSign, opeRand);
            return dateEdit.Edit();
        }

        /// <summary>
        /// Chooses work by exact, case-sensitive string match on excCode and reads argArr by
        /// position, so callers must pass arguments in the order each branch reads them. An unknown
        /// code does nothing: resultList stays empty and ex stays null. Edit branches report
        /// per-product failures through ex and resultList, while the *_getdata branches have no try
        /// block, so a query error propagates to the caller.
        /// </summary>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;
            // These six codes share one handler, which writes the same value into the same field
            // of every listed entity.
            if (excCode == "batchedit_ywfp"
                || excCode == "batchedit_ywbx"
                || excCode == "batchedit_zdcf"
                || excCode == "batchedit_cctj"
                || excCode=="batchedit_hdfk"
                || excCode == "batchedit_7tbt")
            {
                // An `as` cast gives null, not an exception, when argArr[0] has another type; the
                // handler then fails on list.Count before any product is saved.
                IList<Entity> list = argArr[0] as IList<Entity>;
                string fieldName = argArr[1].ToString();
                object value = argArr[2];
                // The out parameters are assigned again here, replacing the empty list and null
                // created at the top of this method.
                BatchEditBoolState(list,fieldName,value,out ex,out resultList);
            }
            else if (excCode == "batchedit_yxq")
            {
                // Keys are product ids; the dictionary values are ignored on this path because
                // every product receives the single fieldValue.
                Dictionary<int, string> prdValueDir = argArr[0] as Dictionary<int, string>;
                string fieldName = argArr[1].ToString();
                string fieldValue=argArr[2].ToString();
                BatchEditBaseInfoByFixedValue(prdValueDir, fieldName, fieldValue,out ex,out resultList);
            }
            else if (excCode == "batchedit_name"
                || excCode == "batchedit_shipslow"
                || excCode == "batchedit_shipfast"
                || excCode == "batchedit_ems"
                || excCode == "batchedit_nums"
                || excCode=="batchedit_photo")
            {
                // Here each product receives its own value from the dictionary, unlike
                // batchedit_yxq above, which writes one fixed value to all of them.
                Dictionary<int, string> prdValueDir = argArr[0] as Dictionary<int,string>;
                string fieldName = argArr[1].ToString();
                BatchEditBaseInfo(prdValueDir,fieldName,out ex,out resultList);
            }
            else if (excCode == "batchedit_pricerise")
            {
                Dictionary<int, string> prdValueDir = argArr[0] as Dictionary<int, string>;
                string fieldName = argArr[1].ToString();
                BatchEditPriceRise(prdValueDir, fieldName, out ex, out resultList);
            }
            else if (excCode == "batchedit_price")
            {
                Dictionary<int, string> prdValueDir = argArr[0] as Dictionary<int, string>;
                string fieldName = argArr[1].ToString();
                // argArr[2] and argArr[4] go through DataConvert rather than casts, so a string or
                // boxed number may be passed for the flag and the operand.
                bool useNewPrice =DataConvert.ToBoolean(argArr[2]);
                string opeSign=argArr[3].ToString();
                decimal operand=DataConvert.ToDecimal(argArr[4]);
                 BatchEditPrice(prdValueDir, fieldName, useNewPrice, opeSign, operand, out ex, out resultList);
            }
            else if (excCode == "batchedit_onsell")
            {
                Dictionary<int, string> prdValueDir = argArr[0] as Dictionary<int, string>;
                object me= argArr[1];
                string onSell=argArr[2].ToString();
                string hour=argArr[3].ToString();
                string min=argArr[4].ToString();
                BatchEditOnSell(prdValueDir,onSell,hour,min,out ex,out resultList);
            }
            else if (excCode == "batchedit_city")            
            {
                Dictionary<int, string> prdValueDir = argArr[0] as Dictionary<int, string>;
                // An `as string` cast yields null for a missing or non-string argument, and that
                // null goes to the service unchanged.
                string province = argArr[1] as string;
                string city = argArr[2] as string;
                BatchEditCity(prdValueDir, province, city, out ex, out resultList);
            }
            else if (excCode == "batchedit_shopsort")
            {
                // Three maps keyed by shop id: products per shop, every sort of each shop, and the
                // chosen sort ids for each shop.
                Dictionary<int, IList<int>> shopIdAndProductIdDir = argArr[0] as Dictionary<int, IList<int>>;
                Dictionary<int, Dictionary<int, string>> allShopSortsDir = argArr[1] as Dictionary<int, Dictionary<int, string>>;
                Dictionary<int, string> shopSortIdsDir = argArr[2] as Dictionary<int, string>;
                BatchEditShopSort(shopIdAndProductIdDir, allShopSortsDir, shopSortIdsDir, out ex, out resultList);
            }
            else if(excCode=="batchedit_neworold")
            {
                Dictionary<int, string> prdValueDir = argArr[0] as Dictionary<int, string>;
                string fieldName = argArr[1].ToString();
                string value=argArr[2].ToString();
                BatchEditNewOrOld(prdValueDir,fieldName,value,out ex,out resultList);
            }
            else if (excCode == "batchedit_selltype")
            {
                Dictionary<int, string> prdValueDir = argArr[0] as Dictionary<int, string>;
                string fieldName = argArr[1].ToString();
                string value = argArr[2].ToString();
                // argArr[3] is turned into a string before conversion, so a null element here
                // throws before any product is edited.
                bool changePriceRaise = DataConvert.ToBoolean(argArr[3].ToString());
                string priceRaise = argArr[4].ToString();
                BatchEditSellType(prdValueDir, fieldName, value, changePriceRaise, priceRaise, out ex, out resultList);
            }
            else if (excCode == "batchedit_shipway")
            {
                IList<int> list=argArr[0] as IList<int>;
                string shipWayValue = argArr[1].ToString();
                string slow = argArr[2].ToString();
                string fast = argArr[3].ToString();
                string ems = argArr[4].ToString();
                // Map passed to the service for every product without change; its keys and values
                // are integers from the caller.
                Dictionary<int, int> shopShipTempDir = argArr[5] as Dictionary<int, int>;
                BatchEditShipWay(list, shipWayValue, slow, fast, ems,shopShipTempDir, out ex, out resultList);
            }
            else if (excCode == "batchedit_syssort")
            {
                IList<int> list = argArr[0] as IList<int>;
                IList<int> sortIdList = argArr[1] as IList<int>;
                string userName = argArr[2].ToString();
                BatchEditSysSort(list, sortIdList, userName, out ex, out resultList);
            }
            else if (excCode == "batchedit_sortproperty")
            {
                Dictionary<int, IList<int>> prdIdListDir = argArr[0] as Dictionary<int, IList<int>>;
                Dictionary<int, IList<EditSortPropertyDTO>> proValuesDir = argArr[1] as Dictionary<int, IList<EditSortPropertyDTO>>;
                string userName = argArr[2].ToString();
                BatchEditPrdProperty(prdIdListDir,proValuesDir,userName,out ex,out resultList);
            }
            else if (excCode == "batachdit_getdata")
            {
                // Read-only branches show the caller's ExcText as the progress message and return
                // the loaded DataTable as resultList[0].
                this.CurOpereateInfo = this.ExcText;
                IList<int> idList=argArr[0] as IList<int>;
                string fieldName=argArr[1] as string;
                string fieldValue=argArr[2] as string;
                DataTable dt=service.GetEditDataSource(idList,fieldName,fieldValue);
                resultList.Add(dt);
            }
            else if (excCode == "batachdit_nums_getdata")
            {
                this.CurOpereateInfo = this.ExcText;
                IList<int> idList = argArr[0] as IList<int>;
                string fieldName = argArr[1] as string;
                bool isSysDeff = false;
                // isSysDeff starts as false and the service may set it through ref. It is returned
                // as resultList[1] after the table, so callers of this code read two items.
                DataTable dt = service.GetEditDataSourceForNums(idList, fieldName,ref  isSysDeff);
                resultList.Add(dt);
                resultList.Add(isSysDeff);
            }
            else if (excCode == "batachdit_neworold_getdata")
            {
                this.CurOpereateInfo = this.ExcText;
                IList<int> idList = argArr[0] as IList<int>;
                string fieldName = argArr[1] as string;
                DataTable dt = service.GetEditDataSourceNewOrOld(idList, fieldName);
                resultList.Add(dt);
            }
            else if (excCode == "batachdit_shipway_getdata")
            {
                this.CurOpereateInfo = this.ExcText;
                IList<int> idList = argArr[0] as IList<int>;
                string fieldName = argArr[1] as string;
                DataTable dt = service.GetEditDataSourceShipWay(idList, fieldName);
                resultList.Add(dt);
            }
            else if (excCode == "batachdit_selltype_getdata")
            {
                this.CurOpereateInfo = this.ExcText;
                IList<int> idList = argArr[0] as IList<int>;
                string fieldName = argArr[1] as string;
                DataTable dt = service.GetEditDataSourceSellType(idList, fieldName);
                resultList.Add(dt);
            }
            else if (excCode == "batachdit_yxq_getdata")
            {
                this.CurOpereateInfo = this.ExcText;
                IList<int> idList = argArr[0] as IList<int>;
                string fieldName = argArr[1] as string;
                DataTable dt = service.GetEditDataSourceValidDate(idList, fieldName);
                resultList.Add(dt);
            }
            else if (excCode == "batachdit_syssort_getdata")
            {
                this.CurOpereateInfo = this.ExcText;
                // Unlike the other *_getdata branches, this one takes entities rather than ids,
                // and its level argument is converted with DataConvert.ToInt.
                IList<Entity> idList = argArr[0] as IList<Entity>;
                int level = DataConvert.ToInt(argArr[1]);
                string userName = argArr[2] as string;
                DataTable dt = service.GetEditDataSourceForSysSort(idList,level,userName);
                resultList.Add(dt);
            }
        }

        /// <summary>
        /// Writes one field value to each entity in memory and to its database row. The entity
        /// changes before the database write and is not reverted if that write fails. The ids of
        /// failed rows are collected, and one summary exception reports how many failed.
        /// </summary>
        private void BatchEditBoolState(IList<Entity> list, string fieldName, object value, out Exception ex,out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            IDbHelper dbHelper = DbHelperFactory.GetDbHelper();
            int curNum = 0;
            int productId = 0;
            int totalIDNums = list.Count;
            string startInfo = "共有" + totalIDNums + "个商品的信息需要保存," + Environment.NewLine;
            // Example: CurProgress starts at 0 and three entities are given, the second failing.
            // All three are attempted, CurProgress ends at 3, resultList holds the second id, and
            // ex reports 1 failure.
            foreach (Entity entity in list)
            {
                // The number shown comes from the shared CurProgress, not from a local index, so
                // it keeps counting up from wherever earlier work left the progress bar.
                curNum = this.CurProgress + 1;
                this.CurOpereateInfo = startInfo + "正在保存第" + curNum + "个商品的相关信息";
                entity.SetValue(fieldName, value);
                productId = entity.GetInt("id");
                try
                {
                    dbHelper.BeginTransaction();
                    // A null value makes value.ToString() throw inside the try, so that product is
                    // rolled back and counted as failed rather than ending the whole batch.
                    this.service.EditProuctFieldValue(dbHelper, productId, fieldName, value.ToString());
                    dbHelper.Commit();
                }
                catch (Exception ee)
                {
                    // Rollback undoes only this product's transaction; earlier products stay
                    // committed because each one was committed on its own.
                    dbHelper.Rollback();
                    resultList.Add(productId);
                    ExceptionLog.WriteLog(ee);
                }
                // Progress advances after success and failure alike, so the bar reaches the total
                // even when some rows fail.
                this.CurProgress = this.CurProgress + 1;
            }
            if (resultList.Count > 0)
            {
                // The exception is created and returned, never thrown; callers must check ex and
                // read resultList for the failed ids.
                ex = new Exception("共有" + resultList.Count + "个商品未编辑成功");
            }
        }

        /// <summary>
        /// Same per-product transaction loop as BatchEditBaseInfo, but each product's own value
        /// goes through the service's price-rise edit instead of a plain field write.
        /// </summary>
        private void BatchEditPriceRise(Dictionary<int, string> prdValueDir, string fieldName, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            IDbHelper dbHelper = DbHelperFactory.GetDbHelper();
            int curNum = 0;
            int productId = 0;
            string value = null;
            int totalIDNums = prdValueDir.Count;
            string startInfo = "共有" + totalIDNums + "个商品的信息需要保存," + Environment.NewLine;
            foreach (KeyValuePair<int, string> keyValuePain in prdValueDir)
            {
                curNum = this.CurProgress + 1;
                this.CurOpereateInfo = startInfo + "正在保存第" + curNum + "个商品的相关信息";
                productId = keyValuePain.Key;
                value = keyValuePain.Value;
                try
                {
                    dbHelper.BeginTransaction();
                    this.service.EditProuctPriceRise(dbHelper, productId, fieldName, value);
                    dbHelper.Commit();
                }
                catch (Exception ee)
                {
                    dbHelper.Rollback();
                    resultList.Add(productId);
                    ExceptionLog.WriteLog(ee);
                }
                this.CurProgress = this.CurProgress + 1;
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个商品未编辑成功");
            }
        }

        /// <summary>
        /// Writes a different value per product, taking the value from each dictionary entry. An
        /// empty dictionary makes no database calls and returns ex as null.
        /// </summary>
        private void BatchEditBaseInfo(Dictionary<int, string> prdValueDir, string fieldName, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            IDbHelper dbHelper = DbHelperFactory.GetDbHelper();
            int curNum = 0;
            int productId = 0;
            string value = null;
            int totalIDNums = prdValueDir.Count;
            string startInfo = "共有" + totalIDNums + "个商品的信息需要保存," + Environment.NewLine;
            foreach (KeyValuePair<int, string> keyValuePain in prdValueDir)
            {
                curNum = this.CurProgress + 1;
                // The wording differs slightly from the sibling methods ("currently saving"), but
                // the counter comes from CurProgress in the same way.
                this.CurOpereateInfo = startInfo + "当前正在保存第" + curNum + "个商品的相关信息";
                productId = keyValuePain.Key;
                value = keyValuePain.Value;
                try
                {
                    dbHelper.BeginTransaction();
                    this.service.EditProuctFieldValue(dbHelper, productId, fieldName, value);
                    dbHelper.Commit();
                }
                catch (Exception ee)
                {
                    dbHelper.Rollback();
                    resultList.Add(productId);
                    ExceptionLog.WriteLog(ee);
                }
                this.CurProgress = this.CurProgress + 1;
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个商品未编辑成功");
            }
        }

        /// <summary>
        /// Writes the same value to every product in the dictionary; the dictionary values are
        /// ignored and only its keys are used as product ids.
        /// </summary>
        private void BatchEditNewOrOld(Dictionary<int, string> prdValueDir, string fieldName, string value, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            IDbHelper dbHelper = DbHelperFactory.GetDbHelper();
            int curNum = 0;
            int productId = 0;
            int totalIDNums = prdValueDir.Count;
            string startInfo = "共有" + totalIDNums + "个商品的信息需要保存," + Environment.NewLine;
            foreach (KeyValuePair<int, string> keyValuePain in prdValueDir)
            {
                curNum = this.CurProgress + 1;
                this.CurOpereateInfo = startInfo + "正在保存第" + curNum + "个商品的相关信息";
                productId = keyValuePain.Key;
                try
                {
                    dbHelper.BeginTransaction();
                    this.service.EditProuctFieldValue(dbHelper, productId, fieldName, value);
                    dbHelper.Commit();
                }
                catch (Exception ee)
                {
                    dbHelper.Rollback();
                    resultList.Add(productId);
                    ExceptionLog.WriteLog(ee);
                }
                this.CurProgress = this.CurProgress + 1;
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个商品未编辑成功");
            }
        }

        /// <summary>
        /// Assigns custom shop sorts product by product, grouped by shop. Failures are recorded as
        /// "shopId:productId" strings, because one product id can appear under several shops.
        /// </summary>
        private void BatchEditShopSort(Dictionary<int, IList<int>> shopIdAndProductIdDir, Dictionary<int, Dictionary<int, string>> allShopSortsDir, Dictionary<int, string> shopSortIdsDir, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            IDbHelper dbHelper = DbHelperFactory.GetDbHelper();
            IList<int> idList = null;
            string shopSortIds = null;
            Dictionary<int, string> allShopSortDir = null;
            int curNum = 0;
            int shopId = 0;
            int curShopIndex = 0;
            // The total in the message counts all shops, including those with no products, which
            // are skipped below.
            int totalShopNums = shopIdAndProductIdDir.Count;
            string startInfo = "共有" + totalShopNums + "个网店的信息需要保存," + Environment.NewLine;

            //循环每个店铺
            foreach (KeyValuePair<int, IList<int>> keyValuePain in shopIdAndProductIdDir)
            {
                shopId = keyValuePain.Key;
                idList = keyValuePain.Value;
                // Shops with an empty product list are skipped and do not advance curShopIndex.
                // Example: shops {1:[10,11], 2:[], 3:[12]} are shown as shop 1 and shop 2.
                if (idList.Count > 0)
                {
                    curShopIndex++;
                    // Both lookups sit outside the per-product try, so every shop with products
                    // must have keys in shopSortIdsDir and allShopSortsDir; otherwise the
                    // KeyNotFoundException ends the whole batch.
                    shopSortIds = shopSortIdsDir[shopId];
                    allShopSortDir = allShopSortsDir[shopId];
                    // Resetting here makes the displayed product number count within the current
                    // shop, while CurProgress still grows across all shops.
                    curNum = 0;
                    //循环这个网店的所有商品
                    foreach (int productId in idList)
                    {
                        curNum++;
                        this.CurOpereateInfo = startInfo + "正在保存第" + curNum + "个商品在第" + curShopIndex + "网店中的自定义分类信息";
                        try
                        {
                            dbHelper.BeginTransaction();
                            this.service.EditProductShopSort(dbHelper, productId, shopId, allShopSortDir, shopSortIds);
                            dbHelper.Commit();
                        }
                        catch (Exception ee)
                        {
                            dbHelper.Rollback();
                            resultList.Add(shopId + ":" + productId);
                            ExceptionLog.WriteLog(ee);
                        }
                        this.CurProgress = this.CurProgress + 1;
                    }
                }
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("各平台累计有" + resultList.Count + "个商品未编辑成功");
            }
        }

        /// <summary>
        /// Sets province and city on every product key in the dictionary, with one transaction per
        /// product; the dictionary values are not used.
        /// </summary>
        private void BatchEditCity(Dictionary<int, string> prdValueDir, string province, string city, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            IDbHelper dbHelper = DbHelperFactory.GetDbHelper();

            int curNum = 0;
            int productId = 0;
            foreach (KeyValuePair<int, string> keyValuePain in prdValueDir)
            {
                curNum = this.CurProgress + 1;
                // This message has no total-count prefix, unlike the other edit methods; only the
                // running number from CurProgress is shown.
                this.CurOpereateInfo = "正在保存第" + curNum + "个商品的相关信息";
                productId = keyValuePain.Key;
                 try
                 {
                     dbHelper.BeginTransaction();
                     this.service.EditProductCity(dbHelper, productId, province, city);
                     dbHelper.Commit();
                 }
                 catch (Exception ee)
                 {
                     dbHelper.Rollback();
                     resultList.Add(productId);
                     ExceptionLog.WriteLog(ee);
                 }
                this.CurProgress = this.CurProgress + 1;
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个商品未编辑成功");
            }
        }

        /// <summary>
        /// Passes onSell, hour and min, which are the same for every product, together with each
        /// product's own dictionary value to the service's on-sell edit.
        /// </summary>
        private void BatchEditOnSell(Dictionary<int, string> prdValueDir, string onSell, string hour, string min, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            IDbHelper dbHelper = DbHelperFactory.GetDbHelper();
            int curNum = 0;
            int productId = 0;
            string value = null;            
            int totalIDNums = prdValueDir.Count;
            string startInfo = "共有" + totalIDNums + "个商品的信息需要保存," + Environment.NewLine;
            foreach (KeyValuePair<int, string> keyValuePain in prdValueDir)
            {
                curNum = this.CurProgress + 1;
                this.CurOpereateInfo = startInfo + "正在保存第" + curNum + "个商品的相关信息";
                productId = keyValuePain.Key;
                value = keyValuePain.Value;


                try
                {
                    dbHelper.BeginTransaction();
                    this.service.EditProductOnSell(dbHelper, productId, onSell, value, hour, min);
                    dbHelper.Commit();
                }
                catch (Exception ee)
                {
                    dbHelper.Rollback();
                    resultList.Add(productId);
                    ExceptionLog.WriteLog(ee);
                }
                this.CurProgress = this.CurProgress + 1;
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个商品未编辑成功");
            }
        }

        /// <summary>
        /// Edits prices product by product. The service gets the sign, operand and useNewPrice
        /// flag, plus each product's own value.
        /// </summary>
        private void BatchEditPrice(Dictionary<int, string> prdValueDir, string fieldName, bool useNewPrice, string opeSign, decimal operand, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            IDbHelper dbHelper = DbHelperFactory.GetDbHelper();
            int curNum = 0;
            int productId = 0;
            string value = null;
            int totalIDNums =prdValueDir.Count;
            string startInfo = "共有" + totalIDNums + "个商品的信息需要保存," + Environment.NewLine;
            // The whole prd_sellproperty table (id, productid, price) is read once before the loop
            // and shared by every product's call, so it does not see rows that change during the
            // batch.
            DataTable prdSellPropertyTable = DbUtil.FindDtBySql("select id,productid,price from prd_sellproperty");
            foreach (KeyValuePair<int,string> keyValuePain in prdValueDir)
            {
                curNum = this.CurProgress + 1;
                this.CurOpereateInfo = startInfo + "正在保存第" + curNum + "个商品的相关信息";
                productId = keyValuePain.Key;
                value = keyValuePain.Value;


                try
                {
                    dbHelper.BeginTransaction();
                    this.service.EditProductPrice(dbHelper, prdSellPropertyTable, productId, fieldName, value, useNewPrice, opeSign, operand);
                    dbHelper.Commit();
                }
                catch (Exception ee)
                {
                    dbHelper.Rollback();
                    resultList.Add(productId);
                    ExceptionLog.WriteLog(ee);
                }
                this.CurProgress = this.CurProgress + 1;
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个商品未编辑成功");
            }
        }

        /// <summary>
        /// Writes one sell-type value to every product. The changePriceRaise flag and the
        /// priceRaise string go to the service unchanged for each product.
        /// </summary>
        private void BatchEditSellType(Dictionary<int, string> prdValueDir, string fieldName, string value, bool changePriceRaise,string priceRaise, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            IDbHelper dbHelper = DbHelperFactory.GetDbHelper();
            int curNum = 0;
            int productId = 0;
            int totalIDNums = prdValueDir.Count;
            string startInfo = "共有" + totalIDNums + "个商品的信息需要保存," + Environment.NewLine;
            foreach (KeyValuePair<int,string> keyValuePain in prdValueDir)
            {
                curNum = this.CurProgress + 1;
                this.CurOpereateInfo = startInfo + "正在保存第" + curNum + "个商品的相关信息";
                productId = keyValuePain.Key;
                try
                {
                    dbHelper.BeginTransaction();
                    this.service.EditProductSellType(dbHelper, productId, fieldName, value,changePriceRaise,priceRaise);
                    dbHelper.Commit();
                }
                catch (Exception ee)
                {
                    dbHelper.Rollback();
                    resultList.Add(productId);
                    ExceptionLog.WriteLog(ee);
                }
                this.CurProgress = this.CurProgress + 1;
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个商品未编辑成功");
            }
        }

        /// <summary>
        /// Iterates a plain id list rather than a dictionary. The same ship-way value,
        /// slow/fast/ems strings and shop template map are sent for every product.
        /// </summary>
        private void BatchEditShipWay(IList<int> idList, string shipWayValue,string slow,string fast,string ems,Dictionary<int,int> shopShipTempDir, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            IDbHelper dbHelper = DbHelperFactory.GetDbHelper();
            int curNum = 0;
            int productId = 0;
            int totalIDNums =idList.Count;
            string startInfo = "共有" + totalIDNums + "个商品的信息需要保存," + Environment.NewLine;
            for (int i = 0; i < idList.Count; i++)
            {
                curNum = this.CurProgress + 1;
                productId = idList[i];
                this.CurOpereateInfo = startInfo + "正在保存第" + curNum + "个商品的相关信息";
                try
                {
                    dbHelper.BeginTransaction();
                    this.service.EditProductShipWay(dbHelper, productId, shipWayValue,slow,fast,ems,shopShipTempDir);
                    dbHelper.Commit();
                }
                catch (Exception ee)
                {
                    dbHelper.Rollback();
                    resultList.Add(productId);
                    ExceptionLog.WriteLog(ee);
                }
                this.CurProgress = this.CurProgress + 1;
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个商品未编辑成功");
            }
        }

        /// <summary>
        /// Saves sort properties grouped by platform. prdIdListDir maps a platform id to product
        /// ids, and proValuesDir maps the same id to the property values to write. For each
        /// platform, the user's active shops on that platform are resolved once, and then every
        /// product is saved in its own transaction.
        /// </summary>
        private void BatchEditPrdProperty(Dictionary<int, IList<int>> prdIdListDir,Dictionary<int,IList<EditSortPropertyDTO>> proValuesDir, string userName, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            IDbHelper dbHelper = DbHelperFactory.GetDbHelper();
            // With no property values at all, the method returns before reading shops, leaving ex
            // null and resultList empty, so nothing counts as failed.
            if (proValuesDir == null || proValuesDir.Count <= 0)
            {
                return;
            }
            int totalShopPrdNums = 0;
            foreach (KeyValuePair<int,IList<int>> keyValue in prdIdListDir)
            {
                totalShopPrdNums += keyValue.Value.Count;
            }

            string shopIds = null;
            // Reads all active shops of this user in one query; single quotes in userName are
            // doubled before they are placed in the SQL literal, and a null userName becomes an
            // empty string.
            DataTable shopIdAndIdentifyDt = DbUtil.FindDtBySql("select id,sysId from sys_shop where isDelete =0 and sszgUserName='" + (userName ?? "").Replace("'", "''") + "'");
            int totalProductNums = 0;
            int productId = 0;
            int sysId = 0;
            string startInfo = "共有" + prdIdListDir.Count + "个平台，累计" + totalShopPrdNums + "个商品的属性信息需要保存," + Environment.NewLine;
            string shopIdentify = null;
            IList<int> idList = null;
            IList<EditSortPropertyDTO> values = null;
            int curSysNum = 0;
            int curPrdNum = 0;
            foreach (KeyValuePair<int, IList<int>> keyValuePain in prdIdListDir)
            {
                sysId = keyValuePain.Key;
                // Display name of the platform, used only in the progress message.
                shopIdentify = SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(sysId));
                idList = keyValuePain.Value;
                // A platform with no entry in proValuesDir still has its products processed, with
                // null values passed to the service.
                if (proValuesDir.ContainsKey(sysId))
                {
                    values = proValuesDir[sysId];
                }
                else
                {
                    values = null;
                }
                shopIds = null;
                // Example: the user has shops 3 and 7 on this platform, which gives shopIds "3,7".
                // With no matching shop, shopIds stays null and is passed as null.
                DataRow[] shopIdRow = shopIdAndIdentifyDt.Select("sysId="+sysId);
                if (shopIdRow.Length <= 0)
                {
                    shopIds = null;
                }
                else
                {
                    for (int i = 0; i < shopIdRow.Length; i++)
                    {
                        if (shopIds == null)
                        {
                            shopIds = shopIdRow[i]["id"].ToString();
                        }
                        else
                        {
                            shopIds += "," + shopIdRow[i]["id"].ToString();
                        }
                    }
                }
                for (int i = 0; i < idList.Count; i++)
                {
                    // curSysNum counts within the current platform, while totalProductNums follows
                    // CurProgress across all platforms; both are shown in the message.
                    curSysNum = i + 1;
                    totalProductNums = this.CurProgress + 1;
                    productId = idList[i];
                    this.CurOpereateInfo = startInfo + "正在保存" + shopIdentify + "第" + curSysNum + "个,累计第" + totalProductNums + "个商品的属性信息";
                    try
                    {
                        dbHelper.BeginTransaction();
                        this.service.EditProductProperty(dbHelper, productId, shopIds, values);
                        dbHelper.Commit();
                    }
                    catch (Exception ee)
                    {
                        dbHelper.Rollback();
                        // Failures are keyed "sysId:productId", because the same product id may be
                        // listed under more than one platform.
                        resultList.Add(sysId + ":" + productId);
                        ExceptionLog.WriteLog(ee);
                    }
                    this.CurProgress = this.CurProgress + 1;
                }
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("各平台累计有" + resultList.Count + "个商品未编辑成功");
            }
        }

        /// <summary>
        /// Sets system categories on products. The chosen sort rows are loaded first, then the
        /// user's active shops on those sorts' platforms are found. Every product then goes to the
        /// service with the same shopIds and sort list.
        /// </summary>
        private void BatchEditSysSort(IList<int> idList,IList<int> sortIdList, string userName, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            IDbHelper dbHelper = DbHelperFactory.GetDbHelper();
            // With no chosen sorts, or with none found in sys_sysSort, the method returns early,
            // and no product is touched or reported as failed.
            if (sortIdList.Count <= 0)
            {
                return;
            }
            // Joins the ids with commas without quotes, e.g. [4,9] becomes "4,9" for the IN clause
            // below.
            string sortIds = DbUtil.ConnectValuesWithComma(sortIdList, WrapCharType.NoWrap);//分类标识
            IList<Entity> sortList = new Entity("sys_sysSort", dbHelper).FindByWhere("id in(" + sortIds + ")");
            if (sortList.Count <= 0)
            {
                return;
            }
            string sysIds = DbUtil.ConnectValuesWithComma(sortList, "sysId", WrapCharType.NoWrap, true);
            string shopIds = null;
            // Shop lookup is limited to active shops whose platform matches one of the chosen
            // sorts and whose owner is userName.
            IList<EntityCustom> shopList = DbUtil.FindBySql("select id from sys_shop where isDelete =0 and sysid in(" + sysIds + ") and sszgUserName='" + (userName ?? "").Replace("'", "''") + "'");
            // When no shop matches, shopIds stays null and is still passed to the service for
            // every product.
            if (shopList.Count > 0)
            {
                shopIds = DbUtil.ConnectValuesWithComma(shopList, "id", WrapCharType.NoWrap, true);
            }

            int curNum = 0;
            int productId = 0;
            int totalIDNums = idList.Count;
            string startInfo = "共有" + totalIDNums + "个商品的类目信息需要保存," + Environment.NewLine;
            for (int i = 0; i < idList.Count; i++)
            {
                curNum = this.CurProgress + 1;
                productId = idList[i];
                this.CurOpereateInfo = startInfo + "正在保存第" + curNum + "个商品的类目信息";
                try
                {
                    dbHelper.BeginTransaction();
                    this.service.EditProductSysSort(dbHelper, productId, shopIds, sortList);
                    dbHelper.Commit();
                }
                catch (Exception ee)
                {
                    dbHelper.Rollback();
                    resultList.Add(productId);
                    ExceptionLog.WriteLog(ee);
                }
                this.CurProgress = this.CurProgress + 1;
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个商品未编辑成功");
            }
        }

        /// <summary>
        /// Handles batchedit_yxq: writes the single fieldValue to every product key, ignoring the
        /// dictionary values, through the same field-write service call as BatchEditBaseInfo.
        /// </summary>
        private void BatchEditBaseInfoByFixedValue(Dictionary<int, string> prdValueDir, string fieldName, string fieldValue, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            IDbHelper dbHelper = DbHelperFactory.GetDbHelper();
            int curNum = 0;
            int productId = 0;
            int totalIDNums = prdValueDir.Count;
            string startInfo = "共有" + totalIDNums + "个商品的信息需要保存," + Environment.NewLine;
            foreach (KeyValuePair<int, string> keyValuePain in prdValueDir)
            {
                curNum = this.CurProgress + 1;
                this.CurOpereateInfo = startInfo + "正在保存第" + curNum + "个商品的相关信息";
                productId = keyValuePain.Key;
                try
                {
                    dbHelper.BeginTransaction();
                    this.service.EditProuctFieldValue(dbHelper, productId, fieldName, fieldValue);
                    dbHelper.Commit();
                }
                catch (Exception ee)
                {
                    dbHelper.Rollback();
                    resultList.Add(productId);
                    ExceptionLog.WriteLog(ee);
                }
                this.CurProgress = this.CurProgress + 1;
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个商品未编辑成功");
            }
        }
    }
}
