/*
 * Loads, updates and inserts an Amazon product or draft as a fixed set of entities: the item, its
 * content, the Amazon item, warranty, warnings and keywords. Each method builds a new
 * AmazonProductBaseService, so no state is kept between calls. Loading fills the caller's ref
 * entities and turns picture rows into PictureInfo objects that carry absolute paths. The writes
 * take an IDbHelper from the caller, and the same entities and pictures are handed back to the
 * service.
 */
using NetShop.Client.DTO;
using NetShop.Client.Service;
using System.Collections.Generic;
using System.Text;
using DataUtil;

namespace NetShop.Client.Controller
{
    public class AmazonProductDetailController : BaseController
    {
        /// <summary>
        /// 返回Amazon商品详情
        /// </summary>
        /// <param name="isTmp"></param>
        /// <param name="itemId"></param>
        /// <param name="sp_item"></param>
        /// <param name="sp_itemContent"></param>
        /// <param name="amazon_sp_item"></param>
        /// <param name="amazon_sp_ItemWarranty"></param>
        /// <param name="amazon_sp_itemWarnings"></param>
        /// <param name="amazon_sp_itemKeyWords"></param>
        /// <param name="lstPictureInfo"></param>
        public void GetPrdOrTmpInfo(bool isTmp, int itemId, ref Entity sp_item,
            ref Entity sp_itemContent, ref Entity amazon_sp_item,
            ref Entity amazon_sp_ItemWarranty, ref Entity amazon_sp_itemWarnings,
            ref Entity amazon_sp_itemKeyWords,
            ref List<PictureInfo> lstPictureInfo)
        {

            // The service's picture entities come back in lstPic and are then turned into
            // PictureInfo objects. Any list the caller passed in lstPictureInfo is replaced with a
            // new empty one, so it ends up empty when the service returns no pictures or a null.
            AmazonProductBaseService service = new AmazonProductBaseService();
            lstPictureInfo = new List<PictureInfo>();
            IList<Entity> lstPic = new List<Entity>();
            // Passing lstPic by ref lets the service replace the list, which is why it is checked
            // for null below.
            service.GetPrdOrTmpInfo(isTmp, itemId, ref sp_item,
                ref sp_itemContent, ref amazon_sp_item,
                ref amazon_sp_ItemWarranty, ref amazon_sp_itemWarnings,
                ref amazon_sp_itemKeyWords,
                ref lstPic);
            if (lstPic != null && lstPic.Count > 0)
            {
                #region 图片转换
                foreach (Entity ent in lstPic)
                {
                    PictureInfo picture = new PictureInfo();
                    picture.Id = ent.GetInt("id");
                    // localPath is stored relative to the application folder. A startup path of
                    // C:\App and a localPath of img\1.jpg give C:\App\img\1.jpg.
                    picture.FullPath = System.Windows.Forms.Application.StartupPath
                        + @"\" + ent.GetString("localPath");
                    // The key is read as a long, while id and picIndex are read as ints.
                    picture.PicKey = ent.GetLong("keys");
                    picture.PicIndex = ent.GetInt("picIndex");
                    lstPictureInfo.Add(picture);
                }
                #endregion
            }
        }
        /// <summary>
        /// Same load as GetPrdOrTmpInfo but without pictures, so no PictureInfo conversion takes
        /// place.
        /// </summary>
        public void GetPrdOrTmpInfoEntity(bool isTmp, int itemId, ref Entity sp_item, ref Entity sp_itemContent, ref Entity amazon_sp_item, ref Entity amazon_sp_ItemWarranty, ref Entity amazon_sp_itemWarnings, ref Entity amazon_sp_itemKeyWords)
        {
            AmazonProductBaseService service = new AmazonProductBaseService();
            service.GetPrdOrTmpInfoEntity(isTmp, itemId, ref sp_item, ref sp_itemContent, ref amazon_sp_item, ref amazon_sp_ItemWarranty, ref amazon_sp_itemWarnings, ref amazon_sp_itemKeyWords);
        }

        /// <summary>
        /// 修改Amazon商品详情
        /// </summary>
        /// <param name="dbhelper"></param>
        /// <param name="isTmp"></param>
        /// <param name="itemId"></param>
        /// <param name="sp_item"></param>
        /// <param name="sp_itemContent"></param>
        /// <param name="amazon_sp_item"></param>
        /// <param name="amazon_sp_ItemWarranty"></param>
        /// <param name="amazon_sp_itemWarnings"></param>
        /// <param name="amazon_sp_itemKeyWords"></param>
        /// <param name="listSysSort"></param>
        /// <param name="lstPictureInfo"></param>
        public void Update(DataUtil.IDbHelper dbhelper, bool isTmp,
             int itemId, Entity sp_item, Entity sp_itemContent, Entity amazon_sp_item,
            Entity amazon_sp_ItemWarranty, Entity amazon_sp_itemWarnings,
            Entity amazon_sp_itemKeyWords, IList<Entity> listSysSort, List<PictureInfo> lstPictureInfo)
        {
            // The caller's dbhelper is passed through, so the update runs on the caller's helper
            // and not on one opened here.
            AmazonProductBaseService service = new AmazonProductBaseService();
            service.Update(dbhelper, isTmp, itemId, sp_item, sp_itemContent, amazon_sp_item, amazon_sp_ItemWarranty, amazon_sp_itemWarnings, amazon_sp_itemKeyWords, listSysSort, lstPictureInfo);
        }

        /// <summary>
        /// 保存Amazon商品详情
        /// </summary>
        /// <param name="dbHelper"></param>
        /// <param name="isTmp"></param>
        /// <param name="itemIdForKc"></param>
        /// <param name="shopId"></param>
        /// <param name="sp_item"></param>
        /// <param name="sp_itemContent"></param>
        /// <param name="amazon_sp_item"></param>
        /// <param name="amazon_sp_ItemWarranty"></param>
        /// <param name="amazon_sp_itemWarnings"></param>
        /// <param name="amazon_sp_itemKeyWords"></param>
        /// <param name="listSysSort"></param>
        /// <param name="lstPictureInfo"></param>
        /// <returns></returns>
        public int Insert(DataUtil.IDbHelper dbHelper, bool isTmp,
            string itemIdForKc, int shopId, Entity sp_item, Entity sp_itemContent,
            Entity amazon_sp_item, Entity amazon_sp_ItemWarranty,
            Entity amazon_sp_itemWarnings, Entity amazon_sp_itemKeyWords,
            IList<Entity> listSysSort, List<PictureInfo> lstPictureInfo)
        {
            // Returns whatever int the service's Insert yields. itemIdForKc is a string here,
            // while Update takes an int itemId.
            AmazonProductBaseService service = new AmazonProductBaseService();
            return service.Insert(dbHelper, isTmp, itemIdForKc, shopId, sp_item, sp_itemContent, amazon_sp_item, amazon_sp_ItemWarranty, amazon_sp_itemWarnings, amazon_sp_itemKeyWords, listSysSort, lstPictureInfo);
        }
    }
}
