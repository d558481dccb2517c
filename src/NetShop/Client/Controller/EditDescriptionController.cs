/*
 * Builds previews of edited product descriptions for batch editing. Every operation reads each
 * entity's "content" and, where it falls back, "contentFormat", and writes its result into
 * "TmpDescription" (or a match count into "matchinfo") without saving anything. Matching goes
 * through DescriptionComparator, set up with the caller's ignore-case, BSD, blank and line-break
 * flags, and the text it returns is then used for Replace, IndexOf or LastIndexOf on the original
 * string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using NetShop.Client.Service;
using DataUtil;
using NetShop.OperateUtil;
using CommonUtil;

namespace NetShop.Client.Controller
{
    public class EditDescriptionController : BaseController
    {
        /// <summary>
        /// Only the parameterless constructor creates the service, so GetEditContentList needs an
        /// instance built that way.
        /// </summary>
        private BatchEditService service;
        /// <summary>
        /// Only the list constructor sets this; every find, replace, cut, add and reset method
        /// walks it.
        /// </summary>
        private IList<EntityCustom> list;

        public EditDescriptionController(IList<EntityCustom> list)
        {
            this.list = list;
        }

        public EditDescriptionController()
        {
            service = new BatchEditService();
        }

        public IList<EntityCustom> GetEditContentList(List<int> lstPrdIds, int sysId)
        {
            return service.GetBatchEditInfo(lstPrdIds, sysId, BatchEditTypeEnum.Description);
        }

        public void FindAndReplace(bool ignoreCase, bool ignoreBSD, bool ignoreBlank, bool ignoreBreakLine, string fragment, string fragmentHasFormat)
        {
            DescriptionComparator dc = new DescriptionComparator(ignoreCase, ignoreBSD, ignoreBlank, ignoreBreakLine);
            List<string> lstMatch; int matchCount = 0;
            foreach (EntityCustom ent in list)
            {
                // Up to four searches run, in this order: content with the typed text, content
                // with the formatted text, contentFormat with the typed text, then contentFormat
                // with the formatted text. The first one with a match decides the count.
                lstMatch = dc.Match(ent.GetString("content"), fragment);
                matchCount = lstMatch.Count;
                if (matchCount <= 0 && fragment != fragmentHasFormat)
                {
                    //如果按照文本做没有找到，且用户输入的字符串与包含格式的字符串不同，下面继续尝试按照html格式做查找
                    lstMatch = dc.Match(ent.GetString("content"), fragmentHasFormat);
                    matchCount = lstMatch.Count;
                }
                if (matchCount <= 0)
                {
                    lstMatch = dc.Match(ent.GetString("contentFormat"), fragment);
                    matchCount = lstMatch.Count;

                    if (matchCount <= 0 && fragment != fragmentHasFormat)
                    {
                        //用户输入的字符串与包含格式的字符串不同，下面继续尝试按照html格式做查找
                        lstMatch = dc.Match(ent.GetString("contentFormat"), fragmentHasFormat);
                        matchCount = lstMatch.Count;
                    }
                }
                // The count is written for every entity, so one with no match anywhere shows zero.
                ent["matchinfo"] = string.Format("查找到{0}个", matchCount.ToString());
            }
        }

        public void ResetDesc()
        {
            foreach (EntityCustom ent in list)
            {
                // Clears only the preview field; content and contentFormat stay as they are.
                ent["TmpDescription"] = string.Empty;
            }
        }

        public void ExeFindReplace(bool ignoreCase, bool ignoreBSD, bool ignoreBlank, bool ignoreBreakLine, string fragment, string replace)
        {
            DescriptionComparator dc = new DescriptionComparator(ignoreCase, ignoreBSD, ignoreBlank, ignoreBreakLine);
            List<string> lstMatch; 
            foreach (EntityCustom ent in list)
            {
                // Unlike FindAndReplace, this only tries the given fragment, first against content
                // and then against contentFormat.
                lstMatch = dc.Match(ent.GetString("content"), fragment);
                if (lstMatch.Count > 0)
                {
                    string tmpDescription = ent.GetString("content");
                    foreach (string sourceStr in lstMatch)
                    {
                        // Each matched string is replaced everywhere it occurs; for example,
                        // matches "ab" and "AB" in "ab-AB" with replace "x" give "x-x".
                        tmpDescription = tmpDescription.Replace(sourceStr, replace);
                    }
                    ent["TmpDescription"] = tmpDescription;
                }
                else
                {
                    lstMatch = dc.Match(ent.GetString("contentFormat"), fragment);
                    if (lstMatch.Count > 0)
                    {
                        string tmpDescription = ent.GetString("contentFormat");
                        foreach (string sourceStr in lstMatch)
                        {
                            tmpDescription = tmpDescription.Replace(sourceStr, replace);
                        }
                        ent["TmpDescription"] = tmpDescription;
                    }
                    else
                    {
                        // With no match in either field, the preview is a copy of content
                        // unchanged.
                        ent["TmpDescription"] = ent.GetString("content");
                    }
                }
            }
        }

        public void ExeCutHeadFood(bool ignoreCase, bool ignoreBSD, bool ignoreBlank, bool ignoreBreakLine, string fragment, bool cutHead)
        {
            DescriptionComparator dc = new DescriptionComparator(ignoreCase, ignoreBSD, ignoreBlank, ignoreBreakLine);
            List<string> lstMatch;
            int matchIndex = -1;
            foreach (EntityCustom ent in list)
            {
                // The first field with a match is cut; if neither matches, the preview is content
                // unchanged.
                lstMatch = dc.Match(ent.GetString("content"), fragment);
                if (lstMatch.Count > 0)
                {
                    if (cutHead)
                    {
                        matchIndex = ent.GetString("content").IndexOf(lstMatch[0]);
                        // Keeps the text from the first match onward: in "abcXYZdef" with match
                        // "XYZ" the preview becomes "XYZdef".
                        ent["TmpDescription"] = ent.GetString("content").Substring(matchIndex);
                    }
                    else 
                    {
                        //尾部匹配
                        matchIndex = ent.GetString("content").LastIndexOf(lstMatch[lstMatch.Count - 1]);
                        // Keeps the text up to the end of the last match: "abcXYZdef" with match
                        // "XYZ" gives "abcXYZ", because the length of the match is added to its
                        // start index 3 to give 6.
                        ent["TmpDescription"] = ent.GetString("content").Substring(0, matchIndex + lstMatch[lstMatch.Count - 1].Length);
                    }
                }
                else
                {

                    lstMatch = dc.Match(ent.GetString("contentFormat"), fragment);
                    if (lstMatch.Count > 0)
                    {
                        if (cutHead)
                        {
                            matchIndex = ent.GetString("contentFormat").IndexOf(lstMatch[0]);
                            ent["TmpDescription"] = ent.GetString("contentFormat").Substring(matchIndex);
                        }
                        else
                        {
                            //尾部匹配
                            matchIndex = ent.GetString("contentFormat").LastIndexOf(lstMatch[lstMatch.Count - 1]);
                            ent["TmpDescription"] = ent.GetString("contentFormat").Substring(0, matchIndex + lstMatch[lstMatch.Count - 1].Length);
                        }
                    }
                    else
                    {
                        ent["TmpDescription"] = ent.GetString("content");
                    }
                }
            }
        }

        public void ExeAddHeadFood(string head, string foot)
        {
            string tmpDescription;
            foreach (EntityCustom ent in list)
            {
                tmpDescription = ent.GetString("content");
                // A null or empty head or foot is skipped, so head "H", content "C" and an empty
                // foot give "HC".
                if (!string.IsNullOrEmpty(head))
                {
                    tmpDescription = head + tmpDescription;
                }
                if (!string.IsNullOrEmpty(foot))
                {
                    tmpDescription += foot;
                }
                ent["TmpDescription"] = tmpDescription;
            }
        }

        public void ExeNewDescription(string description)
        {
            foreach (EntityCustom ent in list)
            {
                // Every entity gets the same new text, whatever its current content.
                ent["TmpDescription"] = description;
            }
        }
    }
}
