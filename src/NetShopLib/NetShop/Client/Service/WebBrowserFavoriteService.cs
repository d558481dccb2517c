using System;
using System.Collections.Generic;
using DataUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The signed-in user's browser favourites (sys_favorite); a title is used once per user.
    /// </summary>
    public class WebBrowserFavoriteService : BaseService
    {
        public Entity GetFavoriteByName(string name)
        {
            return new Entity("sys_favorite").GetFirstByWhere("sszgUserName={0} and name={1}", UserName, name);
        }

        /// <summary>
        /// Another favourite than excludeId with this title, or null.
        /// </summary>
        public Entity GetFavoriteByName(string name, int excludeId)
        {
            return new Entity("sys_favorite").GetFirstByWhere("sszgUserName={0} and name={1} and id<>{2}", UserName, name, excludeId);
        }

        /// <summary>
        /// Adds a favourite under the folder parentId (0: the top) and gives it back.
        /// </summary>
        public Entity AddToFavorite(string name, string url, string pic, int parentId, string remark, int favoriteType, int sortIndex)
        {
            Entity e = new Entity("sys_favorite");
            e["name"] = name;
            e["url"] = url;
            e["pic"] = pic;
            e["parentId"] = parentId;
            e["remark"] = remark;
            e["favoriteType"] = favoriteType;
            e["sortIndex"] = sortIndex;
            e["createDate"] = DateTime.Now;
            e["modifyDate"] = DateTime.Now;
            e["sszgUserName"] = UserName;
            e.Insert();
            return e;
        }

        public void RemoveFavorite(int id)
        {
            new Entity("sys_favorite").DeleteByWhere("id={0} and sszgUserName={1}", id, UserName);
        }

        public IList<Entity> GetFavorites()
        {
            return new Entity("sys_favorite").FindByWhere("sszgUserName={0} order by sortIndex, id", UserName);
        }
    }
}
