/*
 * Batch-edits product descriptions shown in a view. The constructor taking ids loads one
 * EditDescriptionDTO per id and hooks the view's Load event, so the list is shown once the view
 * loads. The find, cut, add and replace operations leave Description untouched; they write a
 * preview into TmpDescription (or a match count into MatchInfo), and ResetDesc clears the
 * previews. BeginExc, part of the IWaitExcFinish progress protocol, later copies each non-empty
 * preview into Description and saves it through the service, one transaction per product,
 * recording failures in ExcResult.
 */
using System;
using System.Collections.Generic;
using NetShopClientIView;
using NetShopClientDTO;
using NetShopClientService;
using NetShopEngine;
using DataUtil;
using CommonUtil;

namespace NetShopClientPresenter
{
    public class EditDescriptionViewPresenter : IWaitExcFinish
    {
        private IEditDescriptionView view;
        private EditDescriptionService service;
        /// <summary>
        /// Filled only by the constructor that takes ids; every operation below iterates it.
        /// </summary>
        private List<EditDescriptionDTO> list;

        public EditDescriptionViewPresenter(IEditDescriptionView view)
        {
            this.view = view;
            this.service = new EditDescriptionService();
        }

        public EditDescriptionViewPresenter(IEditDescriptionView view,List<int> ids)
            :this(view)
        {
            this.list = service.GetEditDescriptionDTOList(ids);
            // OnViewLoaded only attaches a handler; the list reaches the view when its Load event
            // fires, not here.
            OnViewLoaded();
        }

        public void OnViewLoaded()
        {
            this.view.Load += delegate(object sender, EventArgs e)
            {
                this.view.SetProductList(this.list);
            };
        }

        public void FindAndReplace(bool ignoreCase, bool ignoreBSD, bool ignoreBlank, bool ignoreBreakLine, bool ignoreHTML, string fragment)
        {
            // The flags decide which differences Match ignores; the number of matches per product
            // is formatted into MatchInfo, so three matches puts 3 into the message.
            DescriptionComparator comparator = new DescriptionComparator(ignoreCase,ignoreBSD,ignoreBlank,ignoreBreakLine,ignoreHTML);
            foreach (EditDescriptionDTO dto in list)
            {
                List<string> listMatch = comparator.Match(dto.Description, fragment);
                dto.MatchInfo = string.Format("查找到{0}个", listMatch.Count.ToString());
            }
        }

        public void ResetDesc()
        {
            foreach (EditDescriptionDTO dto in list)
            {
                // BeginExc skips empty previews, so after this a save keeps each current
                // Description.
                dto.TmpDescription = string.Empty;
            }
        }

        public void ExeFindReplace(bool ignoreCase, bool ignoreBSD, bool ignoreBlank, bool ignoreBreakLine, bool ignoreHTML, string fragment, string replace)
        {
            DescriptionComparator comparator = new DescriptionComparator(ignoreCase, ignoreBSD, ignoreBlank, ignoreBreakLine, ignoreHTML);
            foreach (EditDescriptionDTO dto in list)
            {
                List<string> listMatch = comparator.Match(dto.Description, fragment);
                // Products without a match keep whatever preview they already had.
                if (listMatch.Count > 0)
                {
                    // With ignoreHTML set, the preview starts from comparator.stripHtml of the
                    // description instead of the raw text; String.Replace then swaps every
                    // occurrence of each matched fragment.
                    dto.TmpDescription = ignoreHTML ? comparator.stripHtml(dto.Description) : dto.Description;
                    foreach (string tmp in listMatch)
                    {
                        if (!ignoreHTML)
                        {
                            dto.TmpDescription = dto.TmpDescription.Replace(tmp, replace);
                        }
                        else
                        {
                            dto.TmpDescription = dto.TmpDescription.Replace(tmp, replace);
                        }
                    }
                }
            }
        }

        public void ExeCutHeadFood(bool ignoreCase, bool ignoreBSD, bool ignoreBlank, bool ignoreBreakLine, bool ignoreHTML, string fragment, bool cutHead)
        {
            DescriptionComparator comparator = new DescriptionComparator(ignoreCase, ignoreBSD, ignoreBlank, ignoreBreakLine, ignoreHTML);
            foreach (EditDescriptionDTO dto in list)
            {
                List<string> listMatch = comparator.Match(dto.Description, fragment);
                if (listMatch.Count > 0)
                {
                    // cutHead keeps the text from the first match to the end; otherwise it keeps
                    // the start through the end of the last match. With description "aXbXc" and
                    // matches "X","X", cutting the head gives "XbXc" and cutting the foot gives
                    // "aXbX".
                    if (cutHead)
                    {
                        int index = dto.Description.IndexOf(listMatch[0]);
                        dto.TmpDescription = dto.Description.Substring(index);
                    }
                    else 
                    {
                        int lastIndex = dto.Description.LastIndexOf(listMatch[listMatch.Count - 1]);
                        dto.TmpDescription = dto.Description.Substring(0, lastIndex + listMatch[listMatch.Count - 1].Length);
                    }
                }
            }
        }

        public void ExeAddHeadFood(string head, string foot)
        {
            foreach (EditDescriptionDTO dto in list)
            {
                string description = dto.Description;
                // A null or empty head or foot is left out, so head "<p>" with no foot turns
                // description "x" into "<p>x".
                if (!string.IsNullOrEmpty(head))
                {
                    description = head + description;
                }
                if (!string.IsNullOrEmpty(foot))
                {
                    description += foot;
                }
                dto.TmpDescription = description;
            }
        }
        
        public void ExeNewDescription(string description)
        {
            foreach (EditDescriptionDTO dto in list)
            {
                dto.TmpDescription = description;
            }
        }

        #region IWaitExcFinish 成员
        /// <summary>
        /// True while BeginExc runs; EndExc resets it.
        /// </summary>
        public bool InExc { get; private set; }

        public ExcResult ExcResult { get; private set; }

        public int CurProgress { get; set; }

        public string CurOpereateInfo { get; set; }

        public int MaxProgress { get; set; }

        public bool AutoChangeProgerss { get; set; }

        public int TimerInterval { get; set; }

        public string ExcCode { get; set; }

        public string ExcName { get; set; }

        public string ExcText { get; set; }

        /// <summary>
        /// Stores the outcome in ExcResult and clears InExc; BeginExc calls it on full success, on
        /// partial failure and when its outer try block fails.
        /// </summary>
        public void EndExc(bool excSuc, Exception ex, IList<object> resultList)
        {
            this.ExcResult = new ExcResult(excSuc, ex, resultList);
            this.InExc = false;
        }

        public void BeginExc(object args)
        {
            this.InExc = true;
            string excCode = this.ExcCode;
            if (excCode != null)
            {
                excCode = excCode.ToLower();
            }
            object[] arrArgu = args as object[];
            IList<object> resultList = new List<object>();
                // args must be an object array whose first element is the List<EditDescriptionDTO>
                // to save; the progress message counts its products.
                List<EditDescriptionDTO> listRes = arrArgu[0] as List<EditDescriptionDTO>;
                string msg = "共有" + listRes.Count + "个商品的信息需要保存," + Environment.NewLine;
                try
                {
                    Exception ex = null;
                    IDbHelper helper = DbHelperFactory.GetDbHelper();//此对象应是非空
                    int index = 0;
                    foreach (EditDescriptionDTO editDescriptionDTO in listRes)
                    {
                        index++;
                        this.CurOpereateInfo = msg + "正在保存第" + index + "个商品的相关信息"; 
                        try
                        {
                            // Each product gets its own transaction, so a failure rolls back only
                            // that product while the loop goes on with the rest.
                            helper.BeginTransaction();
                            // An empty preview means no edit, so the stored Description is saved
                            // unchanged. Both in-memory changes happen before the update, so a
                            // rolled-back product still holds the new Description and a null
                            // preview.
                            if (!string.IsNullOrEmpty(editDescriptionDTO.TmpDescription))
                            {
                                editDescriptionDTO.Description = editDescriptionDTO.TmpDescription;
                            }
                            editDescriptionDTO.TmpDescription = null;
                            service.UpdateDescription(helper, editDescriptionDTO);
                            helper.Commit();
                        }
                        catch(Exception e)
                        {
                            helper.Rollback();
                            ex = e;
                            ExceptionLog.WriteLog(e);
                            // Failed DTOs are collected in resultList, which EndExc passes on; ex
                            // only records that some failure occurred.
                            resultList.Add(editDescriptionDTO);
                        }
                        // Progress advances for failures too, so CurProgress ends at its starting
                        // value plus the product count.
                        this.CurProgress += 1;
                    }
                    if (ex != null)
                    {
                        // With 10 products and 2 failures, EndExc gets false, a message counting
                        // 2, and the two failed DTOs.
                        this.EndExc(false, new Exception("共有" + resultList.Count + "条商品(红色字体商品)未编辑成功"), resultList);
                    }
                    else
                    {
                        this.EndExc(true, null, resultList);
                    }
                }
                catch (Exception ex)
                {
                    // Reached only by errors outside the per-product try, such as a failure
                    // getting the db helper or a throwing Rollback.
                    this.EndExc(false, ex, resultList);
                }
        }
        #endregion
    }
}
