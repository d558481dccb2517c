/*
 * Manages saved browser favorites through WebBrowserFavoriteService and shows message boxes when a
 * title clashes with an existing one.
 */
using DataUtil;
using NetShop.Client.Service;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace NetShop.Client.Controller
{
    public class WebBrowserFavoriteController : WebBrowserController
    {
        private WebBrowserFavoriteService service;
        public WebBrowserFavoriteController()
        {
            this.service = new WebBrowserFavoriteService();
        }
        /// <summary>
        /// If the name is already taken, the user is asked whether to replace it. Yes overwrites
        /// url, pic and modifyDate and saves the row, and No leaves it untouched. Either way the
        /// existing entity is returned and no new favorite is added. Only a new name reaches
        /// AddToFavorite.
        /// </summary>
        public Entity AddFavorite(string name, string url, string pic)
        {
            Entity favoriteByName = this.service.GetFavoriteByName(name);
            if (favoriteByName != null)
            {
                string text = "您所输入的网站标题已经存在，是否要替换？";
                DialogResult dialogResult = MessageBox.Show(text, "替换提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dialogResult == DialogResult.Yes)
                {
                    favoriteByName["name"] = name;
                    favoriteByName["url"] = url;
                    favoriteByName["pic"] = pic;
                    favoriteByName["modifyDate"] = DateTime.Now;
                    favoriteByName.UpdateByKey();
                }
                return favoriteByName;
            }
            return this.service.AddToFavorite(name, url, pic, 0, null, 1, 99);
        }
        /// <summary>
        /// Passes the favorite's own id along with its name. Any match blocks the save with a
        /// message and returns false, and otherwise modifyDate is stamped and the row is saved.
        /// </summary>
        public bool UpdateFavorite(Entity favorite)
        {
            Entity favoriteByName = this.service.GetFavoriteByName(favorite.GetString("name"), favorite.GetInt("id"));
            if (favoriteByName != null)
            {
                string text = "您所输入的网站标题已经存在，请重新输入";
                MessageBox.Show(text, "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            favorite["modifyDate"] = DateTime.Now;
            favorite.UpdateByKey();
            return true;
        }
        /// <summary>
        /// A null favorite is ignored.
        /// </summary>
        public void DeleteFavorite(Entity favorite)
        {
            if (favorite == null)
            {
                return;
            }
            this.service.RemoveFavorite(favorite.GetInt("id"));
        }
        public IList<Entity> GetFavorites()
        {
            return this.service.GetFavorites();
        }
    }
}
