/*
 * Runs a product check on a BackgroundWorker in up to three phases and reports progress as
 * ProductCheckDTO messages through the MessageSend event: duplicate grouping by name or code,
 * validation of the image links found in product descriptions, and checking of required fields.
 * MyProductCheck stores the phase selector (sType), the scope (CheckType 0 uses the filter from
 * SetProductFiter, any other value uses the per-shop id lists) and starts the worker.
 * ProductCheck_DoWork then runs the selected phases in a fixed order, and each phase pages its
 * data from ProductCheckService and saves its findings back through it. The image phase sizes its
 * pages with MemoryCheck and its thread count with CpuCheck, and splits each page across threads
 * that share listCount and the counters. Stop(true) and Stop() set ifReturnOver, which the phase
 * loops poll so they can save what they have and leave; the completion handler then sends a final
 * type 4 or type 5 message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using NetShopEngine;
using System.IO;
using System.ComponentModel;
using CommonUtil;
using DataUtil;
using NetShop.Common;
using Microsoft.Win32;
using System.Threading;
using System.Web;
using System.Runtime.CompilerServices;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// All run state lives in instance fields (page indexes, counters, the worker, the shared
    /// message object), so one instance serves one run at a time. isUnablePic and
    /// isUnablePrdComplete are not reset when a run starts; besides the increments made during a
    /// run, only setNumCount assigns them, so they carry over between runs unless the caller sets
    /// them.
    /// </summary>
    public class CheckProductWayController
    {
        /// <summary>
        /// Every read and save of product and check data goes through this service. During a run it
        /// is called from the worker thread only; the image-check threads never call it and only
        /// fill listCount.
        /// </summary>
        private ProductCheckService service = new ProductCheckService();
        /// <summary>
        /// Supplies the browser version, the registry reads and the CPU figures that CpuCheck turns
        /// into a thread count for the image phase.
        /// </summary>
        private CheckBaseController check = new CheckBaseController();

        /// <summary>
        /// Matches a drive-letter path (letter, colon, backslash, then characters other than : ? "
        /// &lt; &gt; *) that ends in one of the listed image extensions, each spelled
        /// case-insensitively. For example, D:\img\a.JPG matches and a URL does not, so
        /// CheckPicInfo looks for the matched paths on disk instead of fetching them.
        /// </summary>
        private string localPatten = @"[A-Za-z]\:\\[^\:\?\""\>\<\*]*\.([Gg][Ii][Ff]|[Jj][Pp][Gg]|[Bb][Mm][Pp]|[pP][cC][xX]|[tT][iI][fF][fF]|[jJ][pP][eE][gG]|[tT][gG][aA]|[eE][xX][iI][fF]|[fF][pP][xX]|[sS][vV][gG]|[pP][sS][dD]|[cC][dD][rR]|[pP][cC][dD]|[dD][xX][fF]|[uU][fF][oO]|[eE][pP][sS]|[rR][aA][wW]|[hH][dD][rR][iI]|[aA][iI])";
        /// <summary>
        /// The first alternative takes any &lt;img ...&gt; tag up to its first '&gt;', which also
        /// covers &lt;img/&gt;, and &lt;img&gt; is caught by a later alternative. Every match
        /// counts as one image and becomes one result entry in CheckPicInfo.
        /// </summary>
        public readonly string imgPatern = @"(\<img[^\>]+\>)|(<img(.|\s)>)|(<img>)|(<img/>)";
        /// <summary>
        /// Captures a quoted src value (double or single quotes) into the group url. Because
        /// [\s\S]* is greedy, a tag that holds two src= attributes yields the last one. Unquoted
        /// values do not match, and CheckPicInfo marks those images state 3.
        /// </summary>
        private readonly string srcPatern = @"<img[\s\S]*src=\s*((""(?<url>[^""]*)"")|('(?<url>[^']*)'))";
        /// <summary>
        /// Accepts src with double, single or no quotes and with whitespace around '='.
        /// CheckPicInfo uses it only as a gate: a tag that fails it has no src in a form this
        /// pattern knows and gets state 4, and the URL itself is taken from srcPatern.
        /// </summary>
        private readonly string strRight = @"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>";
        /// <summary>
        /// Each send stores a newly created instance here before filling and sending it. The worker
        /// thread and every image-check thread write to this field.
        /// </summary>
        private NetShop.Client.DTO.ProductCheckDTO DTO;
        /// <summary>
        /// Invocation list behind MessageSend; the event accessors add to it and remove from it,
        /// and SenderMessage invokes it.
        /// </summary>
        private MessageEventHandler p;

        /// <summary>
        /// Subscribers receive every ProductCheckDTO that SenderMessage sends, with a null sender.
        /// Add and remove are synchronized on this instance; invoking the handlers takes no lock.
        /// </summary>
        public event MessageEventHandler MessageSend
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                p += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                p -= value;
            }
        }

        /// <summary>
        /// One-based page of the image phase. FastCheckPicState reads it to compute the overall
        /// product index, so it advances only after FastCheckPic has waited for the page's threads.
        /// </summary>
        int pageIndex = 1;
        /// <summary>
        /// Product total reported at the end when sType is neither 1 nor 2. In full mode the
        /// service fills it through a ref parameter; in sample mode it is summed from the selected
        /// id lists.
        /// </summary>
        int productSameNameCount;

        /// <summary>
        /// One-based page passed to the full-mode required-field query; it advances in step with
        /// that loop's counter.
        /// </summary>
        int completePageIndex = 1;
        /// <summary>
        /// Image-phase page size. Only MemoryCheck sets it (100 to 1000), and it is zero until
        /// then, so both CheckPrdPic overloads call MemoryCheck before dividing by it.
        /// </summary>
        int pageSize;
        /// <summary>
        /// Fixed page size of the required-field phase in both modes.
        /// </summary>
        int completePageSize = 50;
        /// <summary>
        /// Page count of the image phase, computed as the ceiling of productCount / pageSize.
        /// </summary>
        int pageCount;
        /// <summary>
        /// Page count of the required-field phase, computed as the ceiling of productCount /
        /// completePageSize.
        /// </summary>
        int completePageCount;
        /// <summary>
        /// Total of whichever phase is running. The image phase and the required-field phase both
        /// overwrite it, so after sType 0 it holds the required-field total.
        /// </summary>
        int productCount;
        /// <summary>
        /// Has one slot per check thread. FastCheckPic recreates it for every page and each thread
        /// writes the current listNum into its own slot.
        /// </summary>
        int[] productIndexs; //进程检测数量
        /// <summary>
        /// Number of image-check threads per page. It starts at 4, and CpuCheck may change it
        /// before each page. FastCheckPicState sizes its slice from this field, so it must not
        /// change while a page's threads run.
        /// </summary>
        int engNum = 4;  //进程数量
        /// <summary>
        /// Rows started so far on the current page across all threads. FastCheckPic resets it and
        /// each thread increments it; the progress index is computed from it.
        /// </summary>
        int listNum = 0;
        /// <summary>
        /// Running total of images judged unusable (states 2, 3 and 4). It is added to under the
        /// listCount lock and is included in every image-phase message.
        /// </summary>
        int isUnablePic = 0;
        public string splitChar = "; ";  //分割符

        /// <summary>
        /// Products visited in the required-field phase. It is reset to 0 when the phase starts and
        /// serves as the one-based progress index.
        /// </summary>
        int productCompleteCount;  //商品检测数量
        /// <summary>
        /// Polled by DoWork between phases, by the paging loops and by the image-check threads.
        /// Once it is true they save what they hold and stop, and the phases not yet started are
        /// skipped.
        /// </summary>
        public bool ifReturnOver = false; //是否强制结束检测并返回检测信息

        /// <summary>
        /// 0 runs every phase and 3 runs only the duplicate phase. The completion text, the total
        /// and the invalid count in the final message are all chosen from this value.
        /// </summary>
        int sType; //1 检测商品必填项。 2 检测描述辛庄文件链接
        /// <summary>
        /// Chooses whether listFiter (0) or ListDTO (any other value) drives every query. It is
        /// also passed to InsertSameNameData and returned in the final message.
        /// </summary>
        int CheckType = 0;//检测类型 0 全部，其他为店铺

        /// <summary>
        /// Gate checked by SenderMessage. Stop() clears it, so after a hard stop nothing, including
        /// the completion message, reaches subscribers; Stop(bool) sets it back to true.
        /// </summary>
        bool isReturnMsg = true;

        /// <summary>
        /// Sample-mode selection: each entry pairs a ShopId with the product ids chosen in that
        /// shop. The duplicate phase finds an entry by ShopId, and the other phases flatten all
        /// ids.
        /// </summary>
        IList<CheckFiterDTO> ListDTO;//检测商品ID集合
        /// <summary>
        /// One list of image results per product for the current page. The check threads add to it
        /// under a lock on the list itself, and CheckPrdPic saves it and clears it after each page.
        /// </summary>
        IList<IList<ProductCheckPicUrlDTO>> listCount = new List<IList<ProductCheckPicUrlDTO>>();
        /// <summary>
        /// 检测商品必填项数量
        /// </summary>
        int isUnablePrdComplete = 0;

        //内存计算
        private double dwTotalPhys;
        /// <summary>
        /// Filled by MemoryCheck through GetMemoryInfo; only this value is compared to pick the
        /// page size.
        /// </summary>
        private double dwAvailPhys;

        /// <summary>
        /// The worker passed to MyProductCheck. The phase methods read CancellationPending on it,
        /// so they can run only after MyProductCheck has set it.
        /// </summary>
        private BackgroundWorker backgroundWorker;

        //检索条件
        private IList<ProductFiterDTO> listFiter;

        /// <summary>
        /// 启动检测
        /// </summary>
        /// <param name="productCheck"></param>
        public void MyProductCheck(BackgroundWorker productCheck, int type, int checkType, IList<CheckFiterDTO> listDTO)
        {
            // Run settings are stored in fields before the worker starts, so DoWork reads them on
            // its own thread. The handlers attached below are never detached, which means each run
            // needs a worker that was not passed in before; otherwise DoWork would run once per
            // attached handler.
            ListDTO = listDTO;
            CheckType = checkType;
            sType = type;
            backgroundWorker = productCheck;//赋值
            // Without this, CancelAsync in Stop() would throw InvalidOperationException. The loops
            // see a cancel request through CancellationPending.
            backgroundWorker.WorkerSupportsCancellation = true;//设置是否支持异步取消
            backgroundWorker.DoWork += new DoWorkEventHandler(this.ProductCheck_DoWork);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProductCheck_RunWorkerCompleted);
            // Returns at once. DoWork runs on a pool thread, and RunWorkerCompleted fires when
            // DoWork returns or throws.
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// 设置检索条件
        /// </summary>
        /// <param name="list"></param>
        public void SetProductFiter(IList<ProductFiterDTO> list)
        {
            // Must be set before a full-mode run (CheckType 0), because the full-mode counts and
            // page queries of all three phases read listFiter.
            listFiter = list;
        }

        public void Stop(bool isOver)
        {
            // Soft stop: the loops see the flag, save partial results and exit while messages keep
            // flowing, so the completion handler can still send type 4 "检测已中止". Passing false
            // clears an earlier stop request.
            ifReturnOver = isOver;
            isReturnMsg = true;
        }

        /// <summary>
        /// 终止线程
        /// </summary>
        public void Stop()
        {
            // Hard stop: sets the flag, asks the worker to cancel if it is busy and disposes it,
            // then mutes SenderMessage. The caller gets no further progress message and no
            // completion message.
            ifReturnOver = true;
            if (backgroundWorker != null)
            {
                if (backgroundWorker.IsBusy)
                {
                    backgroundWorker.CancelAsync();
                }
                backgroundWorker.Dispose();
            }
            //直接终止
            isReturnMsg = false;
        }

        /// <summary>
        /// 子线程入口
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private void ProductCheck_DoWork(object o, DoWorkEventArgs e)
        {
            //检测同名商品
            if (!ifReturnOver)
            {
                // Phases run in a fixed order (duplicates, then images, then required fields), and
                // each starts only if no stop was requested. This block is the duplicate phase,
                // which runs for sType 0 or 3.
                if (sType == 0 || sType == 3)
                {
                    IList<DataTable> listSameName = new List<DataTable>();
                    IList<DataTable> list_SameName_Product = new List<DataTable>();
                    DTO = new ProductCheckDTO();
                    DTO.Message = "正在读取同名商品数据,请稍后...";
                    // Across this class, Type 1 marks duplicate progress, 2 image progress, 3
                    // required-field progress, 6 saving, 4 abort or failure and 5 completion.
                    DTO.Type = 1;
                    SenderMessage(DTO);
                    if (CheckType == 0)//全部检测
                    {
                        // Full mode: the service returns a list of tables for the filter and sets
                        // productSameNameCount through ref.
                        listSameName = service.GetSameNameData(listFiter, ref productSameNameCount);
                        DTO = new ProductCheckDTO();
                        DTO.Message = "正在处理同名和相同商家编码的商品";
                        DTO.Type = 1;
                        SenderMessage(DTO);
                        // num and codeNum are running totals across all tables, so each type 6
                        // message carries the totals so far rather than the per-table counts.
                        int num = 0;
                        int codeNum = 0;
                        foreach (var item in listSameName)
                        {
                            if (item.Rows.Count > 0)
                            {
                                IList<DataTable> listsame_name_product = new List<DataTable>();
                                // IndexOf gives the table's position in the list, and DoSameName
                                // uses it as the suffix of the group table names.
                                listsame_name_product = DoSameName(item, listSameName.IndexOf(item));
                                foreach (var items in listsame_name_product)
                                {
                                    // The first row of a group tells its kind: DoSameName writes 1
                                    // into IsSameNameOrSameCode for code groups and 0 for name
                                    // groups.
                                    if (DataConvert.ToInt(items.Rows[0]["IsSameNameOrSameCode"].ToString()) == 1)
                                    {
                                        codeNum++;
                                    }
                                    else
                                    {
                                        num++;
                                    }
                                }
                                DTO = new ProductCheckDTO();
                                DTO.Message = "正在保存检测数据";
                                DTO.Type = 6;
                                DTO.IsUnableNum = num;
                                DTO.sameCodeNum = codeNum;
                                DTO.IsUnableType = 1;
                                SenderMessage(DTO);
                                // Groups are saved one source table at a time, right after the
                                // message, so tables handled before an exception stay saved.
                                service.InsertSameNameData(listsame_name_product, CheckType);
                            }
                        }
                    }
                    else//抽样检测
                    {
                        // Sample mode: the service reads by the selected shops' id lists. No total
                        // comes back, so productSameNameCount is built up below.
                        listSameName = service.GetSameNameData(ListDTO);
                        DTO = new ProductCheckDTO();
                        DTO.Message = "正在处理同名商品";
                        DTO.Type = 1;
                        SenderMessage(DTO);
                        int num = 0;
                        foreach (var item in listSameName)
                        {
                            int codeNum = 0;
                            if (item.Rows.Count > 0)
                            {
                                int nums = 0;
                                // Each table is taken to belong to one shop, read from its first
                                // row. The matching id list is then found in ListDTO by ShopId.
                                nums = Convert.ToInt32(item.Rows[0]["shopId"]);
                                IList<DataTable> listsame_name_product = new List<DataTable>();
                                listsame_name_product = DoSameName(item, listSameName.IndexOf(item));
                                IList<int> listIds = null;
                                foreach (var items in ListDTO)
                                {
                                    if (items.ShopId == nums)
                                    {
                                        listIds = items.ListIds;
                                        break;
                                    }
                                }
                                // Adds the number of selected products in that shop; for example,
                                // 30 selected ids for the shop add 30 to the total.
                                productSameNameCount += listIds.Count;
                                // Keeps only the groups that contain at least one selected id. For
                                // example, a group holding ids 5 and 9 survives when 9 is
                                // selected.
                                listsame_name_product = DoSameNameIds(listsame_name_product, listIds);
                                foreach (var items in listsame_name_product)
                                {
                                    // Here the kind is read from the table name that DoSameName
                                    // assigned, and the flag column is not used.
                                    if (items.TableName.Contains("SameCode"))
                                    {
                                        codeNum++;
                                    }
                                    else
                                    {
                                        num++;
                                    }
                                }
                                DTO = new ProductCheckDTO();
                                DTO.Message = "正在保存检测数据";
                                DTO.Type = 6;
                                DTO.IsUnableNum = num;
                                DTO.sameCodeNum = codeNum;
                                DTO.IsUnableType = 1;
                                SenderMessage(DTO);
                                service.InsertSameNameData(listsame_name_product, CheckType);
                            }
                        }
                    }
                }
            }
            //检测描述信息中文件链接是否有效
            if (!ifReturnOver)
            {
                // Image phase, for sType 0 or 2.
                if (sType == 0 || sType == 2)
                {
                    DTO = new ProductCheckDTO();
                    DTO.Message = "正在读取商品描述信息";
                    DTO.Type = 2;
                    SenderMessage(DTO);
                    if (CheckType == 0)
                    {
                        CheckPrdPic();//全部检测
                    }
                    else
                    {
                        CheckPrdPic(ListDTO);//抽样检测
                    }
                }
            }

            //检测商品必填项是否填写
            if (!ifReturnOver)
            {
                // Required-field phase, for sType 0 or 1.
                if (sType == 0 || sType == 1)
                {
                    DTO = new ProductCheckDTO();
                    DTO.Message = "正在读取商品信息";
                    DTO.Type = 3;
                    SenderMessage(DTO);
                    if (CheckType == 0)
                    {
                        NewCheckPrdCompleteInfo();//全部检测
                    }
                    else
                    {
                        NewCheckPrdCompleteInfo(ListDTO);
                    }
                }
            }

        }

        /// <summary>
        /// Runs after DoWork ends normally, after a stop, or after an exception. BackgroundWorker
        /// raises it on the synchronization context of the thread that called RunWorkerAsync.
        /// </summary>
        protected void ProductCheck_RunWorkerCompleted(object o, RunWorkerCompletedEventArgs e)
        {
            string CompleteMsg = null;
            // Maps sType to the completion text; any other value leaves it null.
            switch (sType)
            {
                case 0:
                    CompleteMsg = "全部检测已完成"; break;
                case 3:
                    CompleteMsg = "重复商品检测已完成"; break;
                case 2:
                    CompleteMsg = "商品描述图片检测已完成"; break;
                case 1:
                    CompleteMsg = "商品可用性检测已完成"; break;
            }
            // A stop flag or an exception in DoWork gives a type 4 message. BackgroundWorker hands
            // an exception thrown in DoWork to this handler as e.Error instead of rethrowing it.
            if (ifReturnOver || e.Error != null)
            {
                DTO = new ProductCheckDTO();
                DTO.Message = e.Error == null ? "检测已中止" : "检测失败：" + e.Error.Message;
                DTO.Type = 4;
                // Only image runs (2) and required-field runs (1) report an invalid count; for
                // other sType values IsUnableNum keeps its default.
                if (sType == 2)
                {
                    DTO.IsUnableNum = isUnablePic;
                    DTO.IsUnableType = sType;
                }
                else if (sType == 1)
                {
                    DTO.IsUnableNum = isUnablePrdComplete;
                    DTO.IsUnableType = sType;
                }
                DTO.CheckType = CheckType;
                SenderMessage(DTO);

            }
            else
            {
                // Normal end: a type 5 message with the total of the phase that sType names. Any
                // value other than 1 or 2 reports productSameNameCount.
                DTO = new ProductCheckDTO();
                DTO.Message = CompleteMsg;
                DTO.Type = 5;
                if (sType == 2)
                {
                    DTO.ProductCount = productCount;
                }
                else if (sType == 1)
                {
                    DTO.ProductCount = productCompleteCount;
                }
                else
                {
                    DTO.ProductCount = productSameNameCount;
                }
                if (sType == 2)
                {
                    DTO.IsUnableNum = isUnablePic;
                    DTO.IsUnableType = sType;
                }
                else if (sType == 1)
                {
                    DTO.IsUnableNum = isUnablePrdComplete;
                    DTO.IsUnableType = sType;
                }
                DTO.CheckType = CheckType;
                SenderMessage(DTO);
            }
        }

        /// <summary>
        /// 查询同名商品
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
public IList<DataTable> DoSameName(DataTable dt, int index)
{
    // Groups rows into duplicate sets in two passes over the same rows. The first pass groups by
    // name plus shopId in the given row order; the second groups by code plus shopId after sorting
    // by code. Only runs of adjacent rows are grouped, so the name pass relies on the input
    // already placing equal names of a shop next to each other. Each run of two or more rows
    // becomes a copied table in the result, and runs of one row are dropped.
    string tem = null;
    string tempCode = null;
    string snoSame = null;
    string temp_code_sid = null;
    IList<DataTable> same_name = new List<DataTable>();
    // Clone copies the columns but not the rows. The added flag column marks a row as part of a
    // name group (0) or a code group (1).
    DataTable dt_temp = dt.Clone();
    DataColumn dc = new DataColumn();
    dc.ColumnName = "IsSameNameOrSameCode";
    dt_temp.Columns.Add(dc);

    // Example: rows (A,1),(A,1),(B,1),(A,1). The first two rows form a run; B closes it, and the
    // run is kept as a 2-row table. The last A starts a new run, so it is not joined with the
    // earlier As.
    for (int i = 0; i < dt.Rows.Count; i++)
    {
        tem = dt.Rows[i]["name"].ToString();
        snoSame = dt.Rows[i]["shopId"].ToString();
        // tempCode holds the name of the current run and temp_code_sid its shop. tempCode is empty
        // only before the first run starts.
        if (!string.IsNullOrEmpty(tempCode))
        {
            if (tempCode == tem && temp_code_sid == snoSame)
            {
                DataRow dr = dt_temp.NewRow();
                dr["name"] = dt.Rows[i]["name"];
                dr["id"] = dt.Rows[i]["id"];
                dr["shopId"] = dt.Rows[i]["shopId"];
                dr["crtDate"] = dt.Rows[i]["crtDate"];
                dr["code"] = dt.Rows[i]["code"];
                dr["state"] = dt.Rows[i]["state"];
                dr["IsSameNameOrSameCode"] = "0";
                dt_temp.Rows.Add(dr);
            }
            else
            {
                // The run is copied before Clear because dt_temp is reused for the next run. The
                // copy keeps the table name it took from dt.
                DataTable dtss = dt_temp.Copy();
                if (dtss.Rows.Count > 1)
                {
                    same_name.Add(dtss);
                }

                tempCode = dt.Rows[i]["name"].ToString();
                temp_code_sid = dt.Rows[i]["shopId"].ToString();
                dt_temp.Clear();

                DataRow dr = dt_temp.NewRow();
                dr["name"] = dt.Rows[i]["name"];
                dr["id"] = dt.Rows[i]["id"];
                dr["shopId"] = dt.Rows[i]["shopId"];
                dr["crtDate"] = dt.Rows[i]["crtDate"];
                dr["code"] = dt.Rows[i]["code"];
                dr["state"] = dt.Rows[i]["state"];
                dr["IsSameNameOrSameCode"] = "0";
                dt_temp.Rows.Add(dr);
            }
        }
        else
        {
            tempCode = dt.Rows[i]["name"].ToString();
            temp_code_sid = dt.Rows[i]["shopId"].ToString();

            DataRow dr = dt_temp.NewRow();
            dr["name"] = dt.Rows[i]["name"];
            dr["id"] = dt.Rows[i]["id"];
            dr["shopId"] = dt.Rows[i]["shopId"];
            dr["crtDate"] = dt.Rows[i]["crtDate"];
            dr["code"] = dt.Rows[i]["code"];
            dr["state"] = dt.Rows[i]["state"];
            dr["IsSameNameOrSameCode"] = "0";
            dt_temp.Rows.Add(dr);
        }
    }

    // The last run has no later row to close it, so it is checked here and named SameName plus the
    // index.
    if (dt_temp.Rows.Count > 1)
    {
        DataTable dtsss = dt_temp.Copy();
        dtsss.TableName = "SameName" + index;
        same_name.Add(dtsss);
    }

    // ---------------------------------相同编码搜索-------------------------  
    dt_temp.Clear();
    string code_temp = string.Empty;
    string same_code = string.Empty;
    string shopId = string.Empty;
    string sids = string.Empty;

    // Sorting by code puts equal codes next to each other. ToTable gives the local dt a sorted
    // copy, and the caller's table keeps its rows; only its default view's Sort is changed.
    dt.DefaultView.Sort = "code";
    dt = dt.DefaultView.ToTable();
    for (int i = 0; i < dt.Rows.Count; i++)
    {
        // The first sorted row always opens the first code run.
        if (i == 0)
        {
            same_code = dt.Rows[i]["Code"].ToString();
            sids = dt.Rows[i]["shopId"].ToString();

            DataRow dr = dt_temp.NewRow();
            dr["name"] = dt.Rows[i]["name"];
            dr["id"] = dt.Rows[i]["id"];
            dr["shopId"] = dt.Rows[i]["shopId"];
            dr["crtDate"] = dt.Rows[i]["crtDate"];
            dr["code"] = dt.Rows[i]["code"];
            dr["state"] = dt.Rows[i]["state"];
            dr["IsSameNameOrSameCode"] = "1";
            dt_temp.Rows.Add(dr);
        }
        else
        {
            code_temp = dt.Rows[i]["code"].ToString();
            shopId = dt.Rows[i]["shopId"].ToString();
            // A row joins the run only if both its code and its shop equal the run's. If the
            // sorted rows come out as X/1, X/2, X/1, they make three runs of one row each, and
            // none is kept.
            if (same_code == code_temp && sids == shopId)
            {
                DataRow dr = dt_temp.NewRow();   //保存相同数据
                dr["name"] = dt.Rows[i]["name"];
                dr["id"] = dt.Rows[i]["id"];
                dr["shopId"] = dt.Rows[i]["shopId"];
                dr["crtDate"] = dt.Rows[i]["crtDate"];
                dr["code"] = dt.Rows[i]["code"];
                dr["state"] = dt.Rows[i]["state"];
                dr["IsSameNameOrSameCode"] = "1";
                dt_temp.Rows.Add(dr);
            }
            else  // 相同数据保存完毕
            {
                DataTable dtss = dt_temp.Copy();   //保存dttemp
                // Every table from the code pass is named SameCode plus the index; the sample-mode
                // count looks for that name.
                dtss.TableName = "SameCode" + index;
                if (dtss.Rows.Count > 1)
                {
                    same_name.Add(dtss);
                }

                same_code = dt.Rows[i]["Code"].ToString();
                sids = dt.Rows[i]["shopId"].ToString();
                dt_temp.Clear();
                DataRow dr = dt_temp.NewRow();
                dr["name"] = dt.Rows[i]["name"];
                dr["id"] = dt.Rows[i]["id"];
                dr["shopId"] = dt.Rows[i]["shopId"];
                dr["crtDate"] = dt.Rows[i]["crtDate"];
                dr["code"] = dt.Rows[i]["code"];
                dr["state"] = dt.Rows[i]["state"];
                dr["IsSameNameOrSameCode"] = "1";
                dt_temp.Rows.Add(dr);
            }
        }
    }

    // The last code run is closed here, because no later row ends it inside the loop.
    if (dt_temp.Rows.Count > 1)
    {
        DataTable dtsss = dt_temp.Copy();
        dtsss.TableName = "SameCode" + index;
        same_name.Add(dtsss);
    }
    return same_name;
}
        /// <summary>
        /// 筛选名称相同的商品
        /// </summary>
        /// <param name="data"></param>
        /// <param name="listIds"></param>
        /// <returns></returns>
        public IList<DataTable> DoSameNameIds(IList<DataTable> data, IList<int> listIds)
        {
            // Returns the groups in data that contain at least one id from listIds, in their
            // original order. A null listIds yields an empty list.
            IList<DataTable> list_sameNmae = new List<DataTable>();
            if (listIds != null)
            {
                // The dictionary serves as a set for constant-time lookups. Add throws
                // ArgumentException if listIds holds the same id twice.
                Dictionary<int, int> ids = new Dictionary<int, int>();
                foreach (var item in listIds)
                {
                    ids.Add(item, item);
                }
                foreach (var item in data)
                {
                    foreach (DataRow dr in item.Rows)
                    {
                        if (ids.ContainsKey(Convert.ToInt32(dr["id"])))
                        {
                            list_sameNmae.Add(item);
                            // One matching row is enough; break stops the row scan, so each group
                            // is added at most once.
                            break;
                        }
                    }
                }
            }
            return list_sameNmae;
        }
        /// <summary>
        /// 查询相同编码的商品
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public IList<DataTable> DoSameCode(DataTable dt)
        {
            return null;
        }

        /// <summary>
        /// 检测商品的图片描述内容是否有效
        /// </summary>
        public void CheckPrdPic()
        {
            // MemoryCheck sets pageSize, which the page count below divides by, so it must run
            // first.
            MemoryCheck();
            bool boolRight = true;
            // Example: 1201 products at pageSize 500 leave a remainder of 201, so 1201 / 500 + 1 =
            // 3 pages. Zero products give zero pages and the loop never runs.
            productCount = service.GetProductContentCount(listFiter);
            pageCount = productCount % pageSize == 0 ? productCount / pageSize : productCount / pageSize + 1;
            pageIndex = 1;
            while (pageIndex <= pageCount)
            {
                // CpuCheck recalculates engNum before each page, at a point where no check threads
                // are running.
                CpuCheck();
                DataTable dt_product = new DataTable();
                dt_product = service.GetProductContent(listFiter, pageIndex, pageSize);
                if (dt_product.Rows.Count > 0)
                {
                    // FastCheckPic returns only after every thread has ended or a stop was
                    // requested, and it returns true in both cases.
                    boolRight = FastCheckPic(engNum, dt_product);
                    if (boolRight && !ifReturnOver)
                    {
                        DTO = new ProductCheckDTO();
                        DTO.Message = "正在保存检测数据";
                        DTO.Type = 6;
                        DTO.IsUnableNum = isUnablePic;
                        DTO.IsUnableType = 2;
                        SenderMessage(DTO);
                        // Saves this page's results; Clear then empties listCount so that the next
                        // save holds only new entries.
                        service.SaveProductPicInfo(listCount);
                        listCount.Clear();
                        pageIndex++; ;
                    }
                    else if (boolRight && ifReturnOver)
                    {
                        // After a stop, the page's results gathered so far are still saved before
                        // the loop ends.
                        DTO = new ProductCheckDTO();
                        DTO.Message = "正在保存检测数据";
                        DTO.Type = 6;
                        DTO.IsUnableNum = isUnablePic;
                        DTO.IsUnableType = 2;
                        SenderMessage(DTO);
                        service.SaveProductPicInfo(listCount);
                        listCount.Clear();
                        break;
                    }
                }
                else
                {
                    // An empty page is skipped, not retried.
                    pageIndex++;
                }

                // The page table is released and a collection is forced after each page, so memory
                // holds roughly one page of description content at a time.
                dt_product.Clear();
                dt_product.Dispose();
                GC.Collect();
            }
        }

        public void CheckPrdPic(IList<CheckFiterDTO> listDTO)
        {
            // Sample variant: pages are slices of the selected ids instead of query pages. The
            // rest of the flow matches the full-mode overload.
            MemoryCheck();
            bool boolRight = true;
            IList<int> fiterListId = new List<int>();
            // Flattens the ids of all selected shops into one list. With a single shop its list is
            // used as it is; with no shops the count stays 0 and no page runs.
            if (listDTO.Count > 0)
            {
                if (listDTO.Count == 1)
                {
                    fiterListId = listDTO[0].ListIds;
                }
                else if (listDTO.Count > 1)
                {

                    foreach (var item in listDTO)
                    {
                        foreach (var items in item.ListIds)
                        {
                            fiterListId.Add(items);
                        }
                    }
                }
            }
            productCount = fiterListId.Count;
            pageCount = productCount % pageSize == 0 ? productCount / pageSize : productCount / pageSize + 1;
            pageIndex = 1;
            while (pageIndex <= pageCount)
            {
                string fiterIds = null;
                int pageCountId = 0;
                // pageCountId is the exclusive end of this page's slice. For example, 120 ids at
                // pageSize 100 give indices 0 to 99 on page 1 and 100 to 119 on page 2.
                if (productCount > pageIndex * pageSize)
                {
                    pageCountId = pageIndex * pageSize;
                }
                else
                {
                    pageCountId = productCount;
                }
                // The slice is joined with commas, for example 5,9,12, and that string is what
                // GetProductContent receives.
                for (int i = (pageIndex - 1) * pageSize; i < pageCountId; i++)
                {
                    if (string.IsNullOrEmpty(fiterIds))
                    {
                        fiterIds = fiterListId[i].ToString();
                    }
                    else
                    {
                        fiterIds = fiterIds + "," + fiterListId[i].ToString();
                    }
                }
                CpuCheck();
                DataTable dt_product = new DataTable();
                dt_product = service.GetProductContent(fiterIds);
                if (dt_product.Rows.Count > 0)
                {
                    boolRight = FastCheckPic(engNum, dt_product);
                    if (boolRight && !ifReturnOver)
                    {
                        DTO = new ProductCheckDTO();
                        DTO.Message = "正在保存检测数据";
                        DTO.Type = 6;
                        DTO.IsUnableNum = isUnablePic;
                        DTO.IsUnableType = 2;
                        SenderMessage(DTO);
                        service.SaveProductPicInfo(listCount);
                        listCount.Clear();
                        pageIndex++; ;
                    }
                    else if (boolRight && ifReturnOver)
                    {
                        DTO = new ProductCheckDTO();
                        DTO.Message = "正在保存检测数据";
                        DTO.Type = 6;
                        DTO.IsUnableNum = isUnablePic;
                        DTO.IsUnableType = 2;
                        SenderMessage(DTO);
                        service.SaveProductPicInfo(listCount);
                        listCount.Clear();
                        break;
                    }
                }
                else
                {
                    pageIndex++;
                }

                dt_product.Clear();
                dt_product.Dispose();
                GC.Collect();
            }
        }

        public bool FastCheckPic(int engNum, DataTable dt_product)
        {
            // Starts engNum threads over the same page table, each with its own engIndex, then
            // polls in a loop without sleeping until none is alive.
            bool isDone = false;
            // productIndexs and listNum restart for every page because the threads count from
            // them.
            productIndexs = new int[engNum];
            listNum = 0;
            Thread[] checkThreads = new Thread[engNum];
            for (int i = 0; i < engNum; i++)
            {
                ProductCheckDataDTO dto = new ProductCheckDataDTO();
                dto.engIndex = i;
                dto.dt_product = dt_product;
                object obj_product = dto;
                checkThreads[i] = new Thread(new ParameterizedThreadStart(CheckThreads));
                // Each thread is set to single-threaded apartment, which has to happen before
                // Start.
                checkThreads[i].SetApartmentState(ApartmentState.STA);
                checkThreads[i].Start(obj_product);
            }
            // A stop request ends the wait at once, without joining the threads.
            while (!isDone)
            {
                if (ifReturnOver)
                {
                    isDone = true;
                    break;
                }
                bool b = true;
                foreach (var item in checkThreads)
                {
                    if (item.IsAlive)
                    {
                        b = false;
                        break;
                    }
                }
                isDone = b;
            }
            return isDone;
        }
        public void CheckThreads(object obj_product)
        {
            // Thread entry: unpacks the thread's index and the page table and passes them to
            // FastCheckPicState together with the current engNum field.
            ProductCheckDataDTO dto = (ProductCheckDataDTO)obj_product;
            FastCheckPicState(dto.engIndex, engNum, dto.dt_product);
        }

        public void FastCheckPicState(int engIndex, int engNum, DataTable dt_product)
        {
            int num = 0;
            string productContent = null;
            int productId = 0;
            string productName = null;

            // Each thread takes a contiguous slice of num = Rows / engNum + 1 rows. For example,
            // 10 rows and 4 threads give num 3, so the slices are 0 to 2, 3 to 5, 6 to 8 and 9,
            // and the Rows check ends the last slice early. The +1 makes the slices cover every
            // row when the division leaves a remainder.
            num = dt_product.Rows.Count / engNum + 1;
            for (int i = num * engIndex; i < num * (engIndex + 1); i++)
            {
                IList<ProductCheckPicUrlDTO> list = new List<ProductCheckPicUrlDTO>();
                if (i >= dt_product.Rows.Count)
                {
                    break;
                }
                // listNum is shared by all threads and counts the rows started on this page; the
                // progress index below is computed from it.
                listNum++;
                int n = 0;
                productIndexs[engIndex] = listNum;
                foreach (int m in productIndexs) n += m;
                productContent = dt_product.Rows[i]["content"].ToString();
                productId = Convert.ToInt32(dt_product.Rows[i]["id"]);
                productName = dt_product.Rows[i]["name"].ToString();
                // Each img match is one image to check, and the count is sent as ProductPicCount.
                MatchCollection imgPaternMc = Regex.Matches(productContent, imgPatern, RegexOptions.IgnoreCase);
                {
                    DTO = new ProductCheckDTO();
                    DTO.Message = "正在检测商品描述图片是否有效";
                    DTO.ProductMessage = productName;
                    DTO.Type = 2;
                    DTO.IsUnableNum = isUnablePic;
                    DTO.IsUnableType = 2;
                    DTO.ProductPicCount = imgPaternMc.Count;//图片数
                    // Overall position of the product. For example, pageSize 500, pageIndex 3 and
                    // listNum 7 give 1007.
                    DTO.ProductIndex = pageSize * (pageIndex - 1) + listNum;//索引
                    DTO.ProductCount = productCount;
                    SenderMessage(DTO);
                    int UnablePic = 0;
                    // UnablePic and list are filled for this product only.
                    bool bol = CheckPicInfo(productId, productName, imgPaternMc, ref UnablePic, ref list);
                    // A product without img tags gives an empty list and stores nothing. When
                    // CheckPicInfo returns false because of a stop, the partial list is discarded.
                    if (bol && list.Count > 0)
                    {
                        // The lock on listCount covers both the shared total and the list, because
                        // several threads add to them at once.
                        lock (listCount)
                        {
                            isUnablePic += UnablePic;
                            listCount.Add(list);
                        }
                    }
                    // A cancel request ends this thread's slice, and a stop request returns at
                    // once.
                    if (backgroundWorker.CancellationPending)
                    {
                        break;
                    }
                    if (ifReturnOver)
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// 检测单个商品描述中匹配的图片标签的URL是否有效，检测被中止时返回 False
        /// </summary>
        public bool CheckPicInfo(int prd_id, string prd_name, MatchCollection mc, ref int UnablePic, ref IList<ProductCheckPicUrlDTO> List)
        {
            // Adds one ProductCheckPicUrlDTO for each img match: PictureState 1 when the image was
            // found, otherwise 2, 3 or 4, and each state other than 1 adds one to UnablePic. It
            // returns false only when it sees ifReturnOver; a pending cancel ends the loop early
            // but still returns true.
            bool b = true;
            for (int i = 0; i < mc.Count; i++)
            {
                if (backgroundWorker.CancellationPending)
                {
                    break;
                }
                if (!ifReturnOver)
                {
                    ProductCheckPicUrlDTO dto = new ProductCheckPicUrlDTO();
                    string productContent = mc[i].Groups[0].Value;
                    dto.ProductId = prd_id;
                    dto.ProductName = prd_name;
                    // Without a src that strRight recognises, the image gets state 4.
                    MatchCollection strRightMc = Regex.Matches(productContent, strRight, RegexOptions.IgnoreCase);
                    if (strRightMc.Count > 0)
                    {
                        // srcPatern needs a quoted value, so an unquoted src gets state 3.
                        MatchCollection srcPaternMc = Regex.Matches(productContent, srcPatern, RegexOptions.IgnoreCase);
                        if (srcPaternMc.Count > 0)
                        {
                            HttpWebResponse response = null;
                            Match m = mc[i];
                            // The url group is HTML-decoded, so &amp; in the markup becomes &
                            // before the value is used as a path or a URL.
                            string mcStr = HttpUtility.HtmlDecode(srcPaternMc[0].Groups["url"].Value);

                            //本地图片检测
                            MatchCollection localImgMc = Regex.Matches(mcStr, localPatten, RegexOptions.IgnoreCase);
                            // A drive-letter path to an image file is checked on disk: state 1 if
                            // the file exists, state 2 if it does not.
                            if (localImgMc.Count > 0)
                            {
                                if (File.Exists(mcStr))
                                {
                                    dto.PictureState = 1;
                                }
                                else
                                {
                                    UnablePic = UnablePic + 1;
                                    dto.PictureState = 2;
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Any other value is requested over HTTP through a request
                                    // built by UrlUtil from the decoded string.
                                    HttpWebRequest request = UrlUtil.GetHttpWebRequest(mcStr);
                                    request.Headers.Set("Pragma", "no-cache");
                                    // The timeout is 5000 ms, and the per-host connection limit is
                                    // raised to 200 so the parallel threads can fetch from one
                                    // host at once. Expect100Continue is a process-wide
                                    // ServicePointManager setting.
                                    request.Timeout = 5000;
                                    request.ServicePoint.ConnectionLimit = 200;
                                    ServicePointManager.Expect100Continue = false;
                                    // GetResponse throws WebException for error status codes and
                                    // timeouts, so those cases end in the catch block as state 2.
                                    response = (HttpWebResponse)request.GetResponse();
                                    if (response.ResponseUri.IsAbsoluteUri)
                                    {
                                        dto.PictureState = 1;
                                    }
                                    else
                                    {
                                        UnablePic = UnablePic + 1;
                                        dto.PictureState = 2;
                                    }

                                }
                                catch
                                {
                                    // Any failure, including a string that is not a usable URL,
                                    // counts as state 2.
                                    UnablePic = UnablePic + 1;
                                    dto.PictureState = 2;
                                }
                                finally
                                {
                                    // Closing the response returns its connection for the next
                                    // request.
                                    if (response != null)
                                    {
                                        response.Close();
                                    }
                                }
                            }

                        }
                        else
                        {
                            UnablePic = UnablePic + 1;
                            dto.PictureState = 3;
                        }
                    }
                    else
                    {
                        UnablePic = UnablePic + 1;
                        dto.PictureState = 4;
                    }
                    // Every checked image gets an entry, the valid ones included.
                    List.Add(dto);
                }
                else
                {
                    b = false;
                    break;
                }
            }
            return b;
        }


        /// <summary>
        /// 分页检测商品是否填写完整
        /// </summary>
        public void NewCheckPrdCompleteInfo()
        {
            // Full-mode required-field check over the products matching listFiter, 50 per page.
            // Each page's products and side tables are fetched and indexed by product id. Each
            // product is checked by the checker for its shop's platform id (sysId), and the
            // invalid ones are saved with flag 0.
            completePageIndex = 1;
            productCount = service.GetProductCompleteContentCount(listFiter);
            // Example: 120 products give 120 / 50 + 1 = 3 pages.
            completePageCount = productCount % completePageSize == 0 ? productCount / completePageSize : productCount / completePageSize + 1;
            productCompleteCount = 0;
            for (int i = 1; i <= completePageCount; i++)
            {
                IList<Entity> listPrd = new List<Entity>();
                IList<Entity> listPrdAttr = new List<Entity>();
                IList<Entity> shoplist = new List<Entity>();
                IList<Entity> listQBPrdAttr = new List<Entity>();
                IList<Entity> listAmazonPrdAttr = new List<Entity>();
                IList<Entity> listAmazonPrdImages = new List<Entity>();
                IList<Entity> listAmazonCodes = new List<Entity>();
                Dictionary<int, Dictionary<int, string>> dictionaryOtherPlatform = new Dictionary<int, Dictionary<int, string>>();

                #region 取数据
                // Fills every list and the platform dictionary through ref parameters.
                // dictionaryOtherPlatform maps a product id to a per-platform dictionary that is
                // passed to the checkers.
                service.NewGetProductData(completePageIndex, completePageSize, listFiter, ref listPrd, ref listPrdAttr, ref listQBPrdAttr, ref listAmazonPrdAttr, ref listAmazonPrdImages, ref listAmazonCodes, ref dictionaryOtherPlatform);
                // The shop list is read again for every page.
                shoplist = service.GetShopDataEntity();
                Dictionary<int, int> shop = new Dictionary<int, int>();
                Dictionary<int, string> content = new Dictionary<int, string>();
                // Maps shop id to sysId; when an id repeats, the first row wins.
                foreach (var item in shoplist)
                {
                    if (!shop.ContainsKey(item.GetInt("id")))
                    {
                        shop.Add(item.GetInt("id"), item.GetInt("sysId"));
                    }
                }
                // Maps product id (itemId) to its description content; the first row wins.
                foreach (var item in listPrdAttr)
                {
                    if (!content.ContainsKey(item.GetInt("itemId")))
                    {
                        content.Add(item.GetInt("itemId"), item.GetString("content"));
                    }
                }
                #endregion

                Dictionary<int, DataUtil.Entity> dicQBPrdAttr = new Dictionary<int, Entity>();
                Dictionary<int, DataUtil.Entity> dicAmazonPrdAttr = new Dictionary<int, Entity>();
                Dictionary<int, DataUtil.Entity> dicAmazonPrdImages = new Dictionary<int, Entity>();
                Dictionary<int, DataUtil.Entity> dicAmazonMsorp = new Dictionary<int, Entity>();
                #region 包装数据
                // Each side table is indexed by itemId so the per-product lookups below need one
                // dictionary probe each; later duplicates are ignored.
                foreach (var item in listQBPrdAttr)
                {
                    if (!dicQBPrdAttr.ContainsKey(item.GetInt("itemId")))
                    {
                        dicQBPrdAttr.Add(item.GetInt("itemId"), item);
                    }
                }
                foreach (var item in listAmazonPrdAttr)
                {
                    if (!dicAmazonPrdAttr.ContainsKey(item.GetInt("itemId")))
                    {
                        dicAmazonPrdAttr.Add(item.GetInt("itemId"), item);
                    }
                }
                foreach (var item in listAmazonPrdImages)
                {
                    if (!dicAmazonPrdImages.ContainsKey(item.GetInt("itemId")))
                    {
                        dicAmazonPrdImages.Add(item.GetInt("itemId"), item);
                    }
                }
                foreach (var item in listAmazonCodes)
                {
                    if (!dicAmazonMsorp.ContainsKey(item.GetInt("itemId")))
                    {
                        dicAmazonMsorp.Add(item.GetInt("itemId"), item);
                    }
                }
                #endregion

                IList<ProductCheckCompleteDTO> listCompleteComplete = new List<ProductCheckCompleteDTO>();
                foreach (var item in listPrd)
                {
                    // Checked before each product, so a stop leaves the rest of the page
                    // unchecked.
                    if (backgroundWorker.CancellationPending)
                    {
                        break;
                    }
                    if (ifReturnOver)
                    {
                        break;
                    }
                    string invalidReason = null;
                    // Counts every product visited, valid or not, as the progress index.
                    productCompleteCount++;

                    #region 发送消息
                    DTO = new ProductCheckDTO();
                    DTO.Message = "正在检测商品的必填项是否填写.";
                    DTO.Type = 3;
                    DTO.ProductIndex = productCompleteCount;
                    DTO.ProductCount = productCount;
                    DTO.ProductMessage = item.GetString("name");
                    DTO.IsUnableNum = isUnablePrdComplete;
                    DTO.IsUnableType = 3;
                    SenderMessage(DTO);
                    #endregion

                    ProductCheckCompleteDTO dtoComplete = new ProductCheckCompleteDTO();
                    int shopId = item.GetInt("shopId");
                    // A product whose shop is missing from the shop list makes this lookup throw
                    // KeyNotFoundException. That ends DoWork, and the completion handler reports
                    // it as a failure.
                    int sysId = shop[shopId];
                    int productId = item.GetInt("id");
                    // Products without a description row are checked against an empty string.
                    string itemContent = "";
                    if (content.ContainsKey(productId))
                    {
                        itemContent = content[productId];
                    }
                    Dictionary<int, string> otherPlatform = new Dictionary<int, string>();
                    if (dictionaryOtherPlatform.ContainsKey(item.GetInt("id")))
                    {
                        otherPlatform = dictionaryOtherPlatform[item.GetInt("id")];
                    }
                    // sysId 1, 2 and 6 share the checker from the factory, and 5 uses the Amazon
                    // checker with its four side-table entities. Any other sysId leaves
                    // invalidReason null, so the product is counted as checked but never recorded.
                    if (sysId == 1 || sysId == 2 || sysId == 6)//检查PPG,IOFFER,GWECS模板
                    {
                        invalidReason = CheckProductFactory.GetCheckProduct(sysId).CheckAll(item, otherPlatform, itemContent, ",");//用工厂来解耦
                    }
                    else if (sysId == 5)//检查Amazon模板
                    {
                        Entity qbPrdAttr = null;
                        Entity amazonPrdAttr = null;
                        Entity amazonPrdImage = null;
                        // Side rows that are missing are passed to the checker as null.
                        Entity msorp = null;
                        if (dicQBPrdAttr.ContainsKey(productId))
                        {
                            qbPrdAttr = dicQBPrdAttr[productId];
                        }
                        if (dicAmazonPrdAttr.ContainsKey(productId))
                        {
                            amazonPrdAttr = dicAmazonPrdAttr[productId];
                        }
                        if (dicAmazonPrdImages.ContainsKey(productId))
                        {
                            amazonPrdImage = dicAmazonPrdImages[productId];
                        }
                        if (dicAmazonMsorp.ContainsKey(productId))
                        {
                            msorp = dicAmazonMsorp[productId];
                        }

                        CheckProductOfAmazon cpof = new CheckProductOfAmazon();
                        invalidReason = cpof.CheckAll(item, qbPrdAttr, amazonPrdAttr, amazonPrdImage, msorp, otherPlatform, itemContent, "", ",");
                    }
                    // Only a non-blank reason marks the product invalid and adds it to the page's
                    // save list.
                    if (!string.IsNullOrWhiteSpace(invalidReason))
                    {
                        dtoComplete.ProductId = item.GetInt("id");
                        dtoComplete.ProductName = item.GetString("name");
                        dtoComplete.ShopId = shopId;
                        dtoComplete.Valid = 0;//无效
                        dtoComplete.InvalidReason = invalidReason;
                        isUnablePrdComplete++;
                        listCompleteComplete.Add(dtoComplete);
                    }
                    if (backgroundWorker.CancellationPending)
                    {
                        break;
                    }
                    // Once a stop is requested, the findings so far are saved and cleared here
                    // before the loop exits.
                    if (ifReturnOver && listCompleteComplete != null)
                    {
                        service.SaveProductComplete(listCompleteComplete, 0);
                        listCompleteComplete.Clear();
                    }
                }
                // The list is created above and never set to null, so each page's findings are
                // saved even when the list is empty. The argument 0 marks full mode; the sample
                // variant passes 1.
                if (listCompleteComplete != null)
                {
                    service.SaveProductComplete(listCompleteComplete, 0);
                    listCompleteComplete.Clear();
                }
                // Cancel or stop ends the paging only after the save above, so the findings
                // already made are kept.
                if (backgroundWorker.CancellationPending)
                {
                    break;
                }
                if (ifReturnOver)
                {
                    break;
                }
                // completePageIndex drives the page query and moves in step with i.
                completePageIndex++;
            }
        }

        /// <summary>
        /// 对选择的店铺的商品分页进行必填项检查，并保存检查结果
        /// </summary>
        /// <param name="fiterDTOList">选择店铺的商品信息集合</param>
        public void NewCheckPrdCompleteInfo(IList<CheckFiterDTO> fiterDTOList)
        {
            // Same flow as the full-mode overload, except that the pages are slices of the
            // selected ids and results are saved with flag 1.
            completePageIndex = 1;
            #region 抽样获取数据ie

            IList<int> listCheckProductId = new List<int>();
            // Flattens the selected ids of all shops into one list. A single shop's list is used
            // directly, and an empty selection gives zero pages.
            if (fiterDTOList.Count > 0)
            {
                if (fiterDTOList.Count == 1)
                {
                    listCheckProductId = fiterDTOList[0].ListIds;
                }
                else if (fiterDTOList.Count > 1)
                {

                    foreach (var item in fiterDTOList)
                    {
                        foreach (var items in item.ListIds)
                        {
                            listCheckProductId.Add(items);
                        }
                    }
                }
            }
            #endregion

            productCount = listCheckProductId.Count;//商品总数
            // Example: 120 selected ids give 120 / 50 + 1 = 3 pages.
            completePageCount = productCount % completePageSize == 0 ? productCount / completePageSize : productCount / completePageSize + 1;
            productCompleteCount = 0;
            for (int i = 1; i <= completePageCount; i++)
            {
                // Page i covers the indices from (i-1)*50 up to, but not including, min(i*50,
                // productCount). For example, with 120 ids page 3 is indices 100 to 119, joined
                // into a comma list for the query.
                string CheckProductIds = null;
                int pageCountId = 0;//截至ID
                //分页
                if (productCount > i * completePageSize)
                {
                    pageCountId = i * completePageSize;
                }
                else
                {
                    pageCountId = productCount;
                }
                for (int j = (i - 1) * completePageSize; j < pageCountId; j++)
                {
                    if (string.IsNullOrEmpty(CheckProductIds))
                    {
                        CheckProductIds = listCheckProductId[j].ToString();
                    }
                    else
                    {
                        CheckProductIds = CheckProductIds + "," + listCheckProductId[j].ToString();
                    }
                }
                IList<Entity> listPrd = new List<Entity>();
                IList<Entity> listPrdAttr = new List<Entity>();
                IList<Entity> shoplist = new List<Entity>();
                IList<Entity> listQBPrdAttr = new List<Entity>();
                IList<Entity> listAmazonPrdAttr = new List<Entity>();
                IList<Entity> listAmazonPrdImages = new List<Entity>();
                IList<Entity> listAmazonCodes = new List<Entity>();

                //平台对应的销售模板放到字典中
                Dictionary<int, Dictionary<int, string>> dictionaryOtherPlatform = new Dictionary<int, Dictionary<int, string>>(); //key, 商品id,values key 平台ID，value 销售模板id
                #region 取数据
                // Reads this page's products and side tables by the id list; all lists are filled
                // through ref parameters.
                service.NewGetProductData(CheckProductIds, ref listPrd, ref listPrdAttr, ref listQBPrdAttr, ref listAmazonPrdAttr, ref listAmazonPrdImages, ref listAmazonCodes, ref dictionaryOtherPlatform);
                shoplist = service.GetShopDataEntity();
                //将商品的店铺ID（shopId）key，平台ID（sysid）
                Dictionary<int, int> shop = new Dictionary<int, int>();

                //商品ID为key，商品描述（content）为value
                Dictionary<int, string> content = new Dictionary<int, string>();
                foreach (var item in shoplist)
                {
                    if (!shop.ContainsKey(item.GetInt("id")))
                    {
                        shop.Add(item.GetInt("id"), item.GetInt("sysId"));
                    }
                }
                foreach (var item in listPrdAttr)
                {
                    if (!content.ContainsKey(item.GetInt("itemId")))
                    {
                        content.Add(item.GetInt("itemId"), item.GetString("content"));
                    }
                }
                #endregion
                Dictionary<int, DataUtil.Entity> dicQBPrdAttr = new Dictionary<int, Entity>();
                Dictionary<int, DataUtil.Entity> dicAmazonPrdAttr = new Dictionary<int, Entity>();
                Dictionary<int, DataUtil.Entity> dicAmazonPrdImages = new Dictionary<int, Entity>();
                Dictionary<int, DataUtil.Entity> dicAmazonMsorp = new Dictionary<int, Entity>();
                #region 包装数据
                foreach (var item in listQBPrdAttr)
                {
                    if (!dicQBPrdAttr.ContainsKey(item.GetInt("itemId")))
                    {
                        dicQBPrdAttr.Add(item.GetInt("itemId"), item);
                    }
                }
                foreach (var item in listAmazonPrdAttr)
                {
                    if (!dicAmazonPrdAttr.ContainsKey(item.GetInt("itemId")))
                    {
                        dicAmazonPrdAttr.Add(item.GetInt("itemId"), item);
                    }
                }
                foreach (var item in listAmazonPrdImages)
                {
                    if (!dicAmazonPrdImages.ContainsKey(item.GetInt("itemId")))
                    {
                        dicAmazonPrdImages.Add(item.GetInt("itemId"), item);
                    }
                }
                foreach (var item in listAmazonCodes)
                {
                    if (!dicAmazonMsorp.ContainsKey(item.GetInt("itemId")))
                    {
                        dicAmazonMsorp.Add(item.GetInt("itemId"), item);
                    }
                }
                #endregion

                IList<ProductCheckCompleteDTO> listCompleteComplete = new List<ProductCheckCompleteDTO>();

                #region 验证商品

                foreach (var item in listPrd)
                {
                    // Checked before each product, so a stop leaves the rest of the page
                    // unchecked.
                    if (backgroundWorker.CancellationPending)
                    {
                        break;
                    }
                    if (ifReturnOver)
                    {
                        break;
                    }
                    string invalidReason = null;
                    productCompleteCount++;

                    #region 发送消息
                    DTO = new ProductCheckDTO();
                    DTO.Message = "正在检测商品的必填项是否填写.";
                    DTO.Type = 3;
                    DTO.ProductIndex = productCompleteCount;
                    DTO.ProductCount = productCount;
                    DTO.ProductMessage = item.GetString("name");
                    DTO.IsUnableNum = isUnablePrdComplete;
                    DTO.IsUnableType = 3;
                    SenderMessage(DTO);
                    #endregion

                    int shopId;//店铺Id
                    int sysId = 0;
                    int productId = 0;
                    string itemContent = string.Empty;
                    shopId = item.GetInt("shopId");
                    // As in full mode, a shop missing from the shop list makes this lookup throw,
                    // which ends the run as a failure.
                    sysId = shop[shopId];
                    productId = item.GetInt("id");

                    if (content.ContainsKey(item.GetInt("id")))
                    {
                        itemContent = content[item.GetInt("id")];
                    }

                    Dictionary<int, string> otherPlatform = new Dictionary<int, string>();
                    if (dictionaryOtherPlatform.ContainsKey(item.GetInt("id")))
                    {
                        otherPlatform = dictionaryOtherPlatform[item.GetInt("id")];
                    }
                    // sysId 1, 2 and 6 use the factory checker and 5 uses the Amazon checker.
                    // Other platforms leave invalidReason null, so nothing is recorded for them.
                    if (sysId == 1 || sysId == 2 || sysId == 6)//检查PPG,IOFFER,GWECS模板
                    {
                        invalidReason = CheckProductFactory.GetCheckProduct(sysId).CheckAll(item, otherPlatform, itemContent, ",");
                    }
                    else if (sysId == 5)//检查Amazon模板
                    {
                        Entity msorp = null;//SKU编码
                        Entity qbPrdAttr = null;
                        Entity amazonPrdAttr = null;
                        Entity amazonPrdImage = null;
                        productId = item.GetInt("id");
                        if (dicQBPrdAttr.ContainsKey(productId))
                        {
                            qbPrdAttr = dicQBPrdAttr[productId];
                        }
                        if (dicAmazonPrdAttr.ContainsKey(productId))
                        {
                            amazonPrdAttr = dicAmazonPrdAttr[productId];
                        }
                        if (dicAmazonPrdImages.ContainsKey(productId))
                        {
                            amazonPrdImage = dicAmazonPrdImages[productId];
                        }
                        if (dicAmazonMsorp.ContainsKey(productId))
                        {
                            msorp = dicAmazonMsorp[productId];
                        }

                        CheckProductOfAmazon cpof = new CheckProductOfAmazon();
                        invalidReason = cpof.CheckAll(item, qbPrdAttr, amazonPrdAttr, amazonPrdImage, msorp, otherPlatform, itemContent, "", ",");
                    }
                    // A non-blank reason creates one invalid record per product and raises the
                    // invalid count.
                    if (!string.IsNullOrWhiteSpace(invalidReason))
                    {
                        ProductCheckCompleteDTO dtoComplete = new ProductCheckCompleteDTO();
                        dtoComplete.ProductId = item.GetInt("id");
                        dtoComplete.ProductName = item.GetString("name");
                        dtoComplete.ShopId = shopId;
                        dtoComplete.Valid = 0;//无效
                        dtoComplete.InvalidReason = invalidReason;
                        isUnablePrdComplete++;
                        listCompleteComplete.Add(dtoComplete);
                    }
                    if (backgroundWorker.CancellationPending)
                    {
                        break;
                    }
                    // After a stop request, the findings so far are saved with flag 1 and the list
                    // is cleared.
                    if (ifReturnOver && listCompleteComplete != null)
                    {
                        service.SaveProductComplete(listCompleteComplete, 1);
                        listCompleteComplete.Clear();
                    }
                }
                if (listCompleteComplete != null)
                {
                    // Saves every page's findings, possibly an empty list, with the sample-mode
                    // flag 1.
                    service.SaveProductComplete(listCompleteComplete, 1);
                    listCompleteComplete.Clear();
                }
                // Cancel or stop ends the paging only after the save above.
                if (backgroundWorker.CancellationPending)
                {
                    break;
                }
                if (ifReturnOver)
                {
                    break;
                }


                completePageIndex++;
                #endregion
            }
        }

        /// <summary>
        /// 计算内存使用情况
        /// </summary>
        public void MemoryCheck()
        {
            // Picks the image-phase page size from the available physical memory reported by
            // SystemInfo: above 2 gives 1000 rows, above 1 gives 500, above 0.5 gives 200, and
            // anything else gives 100. For example, a reading of 1.5 gives 500.
            NetShopEngine.SystemInfo sys = new SystemInfo();
            double dwMemoryLoad = 0;
            double dwTotalPageFile = 0;
            double dwAvailPageFile = 0;
            sys.GetMemoryInfo(ref dwAvailPhys, ref dwTotalPhys, ref dwAvailPageFile, ref dwTotalPageFile);
            if (dwAvailPhys > 2)
            {
                pageSize = 1000;
            }
            else if (dwAvailPhys > 1)
            {
                pageSize = 500;
            }
            else if (dwAvailPhys > 0.5)
            {
                pageSize = 200;
            }
            else
            {
                pageSize = 100;
            }
        }

        /// <summary>
        /// 系统cpu个数检查
        /// </summary>
        public void CpuCheck()
        {
            // intCpu starts at 2 and is replaced by the connection limit read from the registry
            // when one is found and can be converted; it is an upper bound for engNum below.
            int intCpu = 2;
            int version = check.GetIEVersion();
            object value = null;
            // For browser version 7 or lower the value is read from the current user's Internet
            // Settings; for newer versions it is read from the machine-wide FeatureControl key
            // entry for explorer.exe.
            if (version <= 7)
            {
                value = check.GetRegValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings", "MaxConnectionsPer1_0Server");
            }
            else
            {
                string web = @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl";
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(web);

                if (regKey != null)
                {
                    RegistryKey regKey2 = regKey.OpenSubKey("FEATURE_MAXCONNECTIONSPERSERVER");

                    if (regKey2 != null)
                    {
                        if (regKey2.GetValue("explorer.exe") != null)
                        {
                            value = DataConvert.ToInt(regKey2.GetValue("explorer.exe"));
                        }
                    }
                }
            }
            if (value != null)
            {
                try
                {
                    intCpu = Convert.ToInt32(value);
                }
                catch
                {
                    intCpu = 2;
                }
            }
            // per is the current CPU load and is compared with 80, 60 and 40 below.
            float per = NetShopEngine.SystemInfo.CurrentCpu;
            int CpuNumber = 0;
            int typeSpeed = 0;
            string[] result = null;
            // CpuNumber, typeSpeed and result are filled by CheckBaseController. The first entry
            // of result is parsed as a number and compared with 2500; if it is missing or not
            // numeric, speed stays 0.
            check.GetCpuInfo(ref CpuNumber, ref result, ref typeSpeed);
            double speed = 0;
            try
            {
                speed = Convert.ToDouble(result[0]);
            }
            catch { }
            // With more than one CPU: a load above 80 gives 2 threads, a load above 60 gives
            // intCpu capped at 4, and a lower load gives intCpu with no cap.
            if (CpuNumber > 1)
            {
                if (per > 80)
                {
                    engNum = 2;
                }
                else if (per > 60)
                {
                    if (intCpu > 4)
                    {
                        engNum = 4;
                    }
                    else
                    {
                        engNum = intCpu;
                    }
                }
                else
                {
                    engNum = intCpu;
                }
            }

            // With one CPU the cap depends on typeSpeed and speed. For example, typeSpeed 3, load
            // 50, speed 3000 and intCpu 10 give min(10, 6) = 6. When CpuNumber is below 1, neither
            // branch runs and engNum keeps its last value.
            if (CpuNumber == 1)
            {
                if (typeSpeed > 2)
                {
                    if (per > 80)
                    {
                        engNum = 2;
                    }
                    else if (per > 40)
                    {
                        if (speed > 2500)
                        {
                            if (intCpu > 6)
                            {
                                engNum = 6;
                            }
                            else
                            {
                                engNum = intCpu;
                            }
                        }
                        else
                        {
                            if (intCpu > 4)
                            {
                                engNum = 4;
                            }
                            else
                            {
                                engNum = intCpu;
                            }
                        }
                    }
                    else
                    {
                        if (speed > 2500)
                        {
                            if (intCpu > 8)
                            {
                                engNum = 8;
                            }
                            else
                            {
                                engNum = intCpu;
                            }
                        }
                        else
                        {
                            if (intCpu > 6)
                            {
                                engNum = 6;
                            }
                            else
                            {
                                engNum = intCpu;
                            }
                        }
                    }
                }
                else if (typeSpeed == 2)
                {
                    // typeSpeed 2: above 80 load gives 2; between 40 and 80 the cap is 5 or 3 by
                    // speed; below that it is 6 or 4. Each cap also stays within intCpu.
                    if (per > 80)
                    {
                        engNum = 2;
                    }
                    else if (per > 40)
                    {
                        if (speed > 2500)
                        {
                            if (intCpu > 5)
                            {
                                engNum = 5;
                            }
                            else
                            {
                                engNum = intCpu;
                            }
                        }
                        else
                        {
                            if (intCpu > 3)
                            {
                                engNum = 3;
                            }
                            else
                            {
                                engNum = intCpu;
                            }
                        }
                    }
                    else
                    {
                        if (speed > 2500)
                        {
                            if (intCpu > 6)
                            {
                                engNum = 6;
                            }
                            else
                            {
                                engNum = intCpu;
                            }
                        }
                        else
                        {
                            if (intCpu > 4)
                            {
                                engNum = 4;
                            }
                            else
                            {
                                engNum = intCpu;
                            }
                        }
                    }
                }
                else
                {
                    // A typeSpeed below 2 allows at most 2 threads: 1 under a load above 80, 1 at
                    // a load between 40 and 80 with a speed of 2500 or less, and 2 otherwise.
                    if (per > 80)
                    {
                        engNum = 1;
                    }
                    else if (per > 40)
                    {
                        if (speed > 2500)
                        {
                            engNum = 2;
                        }
                        else
                        {
                            engNum = 1;
                        }
                    }
                    else
                    {
                        if (speed > 2500)
                        {
                            engNum = 2;
                        }
                        else
                        {
                            engNum = 2;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 发送信息
        /// </summary>
        /// <param name="productCheckDTO"></param>
        public void SenderMessage(ProductCheckDTO productCheckDTO)
        {
            // Raises MessageSend synchronously on the calling thread, which is the worker, one of
            // the image-check threads, or the completion handler's thread. Subscribers that update
            // WinForms controls therefore have to marshal to the UI thread. Nothing is sent after
            // Stop() clears isReturnMsg.
            if (productCheckDTO != null && isReturnMsg)
            {
                p(null, new NewEventArgs(productCheckDTO));
            }
        }

        /// <summary>
        /// 删除商品检查结果
        /// </summary>
        /// <param name="type"></param>
        /// <param name="checkType"></param>
        public void DelProductCheckData(int type, int checkType)
        {
            service.DelProductCheckData(type, checkType);
        }

        public void setNumCount(int num, int type)
        {
            // Sets the counter a later run continues from: types 0 and 2 set the image total, 1
            // sets the required-field total, and 3 sets the duplicate product total. Any other
            // type changes nothing.
            if (type == 0)
            {
                isUnablePic = num;
            }
            else if (type == 2)
            {
                isUnablePic = num;
            }
            else if (type == 1)
            {
                isUnablePrdComplete = num;
            }
            else if (type == 3)
            {
                productSameNameCount = num;
            }
        }

        /// <summary>
        /// Handler signature for MessageSend; the NewEventArgs it receives is built from the
        /// ProductCheckDTO being sent.
        /// </summary>
        public delegate void MessageEventHandler(object sender, NewEventArgs e);
    }
}
