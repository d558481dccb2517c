/*
 * Builds a tree of product search categories, each holding its own product list and child nodes. A
 * node joins a parent by setting Parent, which adds it to the parent's children once. Counts and
 * lists are computed on every read: TotalListPrd gathers a node's products plus all descendants',
 * and ListPrd for an "online" node that does not search itself returns its children's totals
 * instead of its own. RemoveChildWhereCountZero prunes empty nodes bottom-up.
 */
using System;
using System.Collections.Generic;
using DataUtil;
using NetShopEngine;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 用于构造一组左右的分类关系
    /// </summary>
    public class SearchResult
    {
        private string key;
        private string name;
        private IList<Entity> listPrd;
        /// <summary>
        /// Children returns this same list object, so callers see pruning at once.
        /// </summary>
        private IList<SearchResult> childList = new List<SearchResult>();
        private SearchResult parent;
        private bool needSearch;

        #region 构造函数
        public SearchResult(string key, string name, bool needSearch)
        {
            // A null key or name throws at construction.
            if (key == null || name == null)
            {
                throw new Exception("分类关键字和名称不能为空");
            }
            // Each stored key begins with "search": "abc" becomes "search_abc", while "search_abc"
            // or "searchX" is kept, so GetListPrdByKey needs the prefixed form.
            if (key.StartsWith("search"))
            {
                this.key = key;
            }
            else
            {
                this.key = "search_" + key;
            }
            this.name = name;
            this.needSearch = needSearch;
        }
        #endregion

        #region 属性
        /// <summary>
        /// 只可以读取关键字
        /// </summary>
        public string Key
        {
            get { return key; }
        }

        /// <summary>
        /// 只可以读取名字
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// 只可以读取Count
        /// </summary>
        public int Count
        {
            get
            {
                // Goes through ListPrd, so an online node without its own search counts its
                // children's products.
                IList<Entity> list = this.ListPrd;
                if (list == null)
                {
                    return 0;
                }
                return list.Count;
            }
        }

        /// <summary>
        /// 所有商品的总合(包含所有下级分类)
        /// </summary>
        public int TotalCount
        {
            get
            {
                return this.TotalListPrd.Count;
            }
        }

        /// <summary>
        /// 如果不是直接在线商品查询(指的是按在线情况查询),则返回自己的商品合计,如果是直接在线商品查询,则返回的是一个TOP级的子查询的合计的商品
        /// </summary>
        public IList<Entity> ListPrd
        {
            get
            {
                // IndexOf above 0 means "online" appears after the first character, true for any
                // stored key containing it since each starts with "search"; "search_online_x" with
                // NeedSearch false aggregates its children.
                if (key.IndexOf("online") > 0 && !NeedSearch)
                {
                    SearchResult child = null;
                    IList<Entity> list = new List<Entity>();
                    IList<Entity> childList = null;
                    for (int i = 0; i < this.Children.Count; i++)
                    {
                        child = this.Children[i];
                        // Each child contributes its whole subtree through TotalListPrd, and this
                        // node's own listPrd is ignored here.
                        childList = child.TotalListPrd;
                        for (int j = 0; j < childList.Count; j++)
                        {
                            list.Add(childList[j]);
                        }                        
                    }
                    return list;
                }
                else
                {
                    return listPrd;
                }
            }
            set
            {
                listPrd = value;
            }
        }

        /// <summary>
        /// 直接存取该关键字的对应的记录集
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public IList<Entity> GetListPrdByKey(string key)
        {
            // Depth-first: this node first, then each child subtree in order; the first non-null
            // list wins, a matching node with a null list lets the search continue, and an unknown
            // key yields null.
            if (key == this.key)
            {
                return this.ListPrd;
            }
            IList<Entity> rs = null;
            for (int i = 0; i < this.Children.Count; i++)
            {
                rs = this.Children[i].GetListPrdByKey(key);
                if (rs != null)
                {
                    break;
                }
            }
            return rs;
        }

        /// <summary>
        /// 所有商品的总合(包含所有下级分类)
        /// </summary>
        public IList<Entity> TotalListPrd
        {
            get
            {
                try
                {
                    IList<Entity> list = new List<Entity>();

                    // Reads the field rather than ListPrd, so a node's own products come first; an
                    // online node that searches itself stops there and skips its children.
                    if (this.listPrd != null)
                    {
                        for (int i = 0; i < this.listPrd.Count; i++)
                        {
                            list.Add(this.listPrd[i]);
                        }
                    }

                    if (key.IndexOf("online") > 0 && needSearch)
                    {
                        return list;
                    }
                    SearchResult child = null;
                    IList<Entity> childList = null;
                    for (int i = 0; i < this.Children.Count; i++)
                    {
                        child = this.Children[i];
                        childList = child.TotalListPrd;
                        for (int j = 0; j < childList.Count; j++)
                        {
                            list.Add(childList[j]);
                        }
                    }
                    return list;
                }
                catch (Exception e)
                {
                    // A failure anywhere in the subtree is logged and treated as an empty result.
                    ExceptionLog.WriteLog(e, "获取商品查询结果数量失败");
                    return new List<Entity>();
                }
            }
        }

        private void AddChild(SearchResult child)
        {
            // Null and already-present children are ignored, so assigning the same Parent twice
            // adds no duplicate.
            if (child != null && !childList.Contains(child))
            {
                this.childList.Add(child);
            }
        }

        /// <summary>
        /// Prunes the given node's children: one with no products and no children is removed; any
        /// other is pruned recursively and then removed if that left it empty. The index advances
        /// only when a child is kept, because Remove shifts later items down.
        /// </summary>
        private void RemoveChild(SearchResult parent)
        {
            int i = 0;
            while (parent.childList.Count > i)
            {
                SearchResult child = parent.childList[i];
                
                if (child.Count <= 0 && child.childList.Count <= 0)
                {
                    parent.childList.Remove(child);                 
                    continue;
                }
                else
                {
                    child.RemoveChild(child);
                    if (child.Count <= 0 && child.childList.Count <= 0)
                    {
                        parent.childList.Remove(child);
                    }
                    else
                    {
                        i++;
                    }
                }                
            }
        }

        /// <summary>
        /// Same pruning from this node: a child with no products whose only child is an empty leaf
        /// first loses that leaf in the recursion and is then removed itself.
        /// </summary>
        public void RemoveChildWhereCountZero()
        {
            int i = 0;
            while (this.childList.Count>i)
            {
                SearchResult child = this.childList[i];
                if (child.Count<=0 && child.childList.Count<=0)
                {
                    this.childList.Remove(child);
                    continue;
                }
                else
                {
                    this.RemoveChild(child);
                    if (child.Count <= 0 && child.childList.Count <= 0)
                    {
                        this.childList.Remove(child);
                    }
                    else
                    {
                        i++;
                    }
                }
            }
        }

        public IList<SearchResult> Children
        {
            get { return childList; }
        }

        public SearchResult Parent
        {
            get
            {
                return parent;
            }
            set
            {
                // Only adds this node to the new parent; it stays in any earlier parent's
                // children, and assigning null just clears the link.
                parent = value;
                if (this.parent != null)
                {
                    parent.AddChild(this);
                }
            }
        }

        public bool NeedSearch
        {
            get { return needSearch; }
        }
        #endregion
    }
}
