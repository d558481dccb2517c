/*
 * Checks one product, the one whose id is typed in the box. Every button first goes through Read,
 * which looks up the product and its description, shows the product's name or a not-found text,
 * and stops the action when there is no product. The picture check runs in the check controller,
 * whose MessageSend handler posts each message onto the form with BeginInvoke before adding it to
 * the list. Removing and downloading work on the description text and report a count. The
 * required-field check gathers the product's related records and lists whatever is missing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// One product: its description pictures checked, the broken ones removed, or all of them
    /// downloaded into a folder with the description pointed at the files; its required fields
    /// checked for its platform.
    /// </summary>
    public class CheckOneProductForm : Form
    {
        private readonly CheckOneProductWayController controller = new CheckOneProductWayController();
        private readonly CheckOneProductController productController = new CheckOneProductController();
        private readonly TextBox txtId = new TextBox { Width = 80 };
        private readonly TextBox txtFolder = new TextBox { Width = 260 };
        private readonly ListBox lstResult = new ListBox { Dock = DockStyle.Fill };
        private readonly Label lblProduct = new Label { Dock = DockStyle.Top, Height = 22 };

        public CheckOneProductForm()
        {
            Text = "单个商品检测";
            Width = 760;
            Height = 420;
            StartPosition = FormStartPosition.CenterParent;
            txtFolder.Text = Path.Combine(AppConfig.CurrentDomainDirectory, "DownloadPic");
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(new Label { Text = "商品编号", AutoSize = true });
            top.Controls.Add(txtId);
            top.Controls.Add(U.NewButton("检测图片", CheckPictures));
            top.Controls.Add(U.NewButton("删除失效图片", RemovePictures));
            top.Controls.Add(U.NewButton("检测必填项", CheckComplete));
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.Add(new Label { Text = "文件夹", AutoSize = true });
            bottom.Controls.Add(txtFolder);
            bottom.Controls.Add(U.NewButton("下载图片", DownloadPictures));
            Controls.Add(lstResult);
            Controls.Add(lblProduct);
            Controls.Add(bottom);
            Controls.Add(top);
            controller.MessageSend += (s, e) => BeginInvoke((Action)(() => ShowMessage(e.productCheckDTO)));
        }

        private int ProductId
        {
            // The id is read from the box each time it is used, so an edit to the box between two
            // steps changes the id that the next step works on.
            get { return DataConvert.ToInt(txtId.Text.Trim()); }
        }

        /// <summary>
        /// The product and its description; false (with a message) when there is no such product.
        /// </summary>
        private bool Read(out Entity item, out string content)
        {
            Entity itemContent = null;
            item = null;
            // Both results come back through ref. When the lookup leaves itemContent null, the
            // description is taken as empty instead of failing.
            productController.GetItemContentByID(ProductId.ToString(), ref itemContent, ref item);
            content = itemContent == null ? "" : itemContent.GetString("content");
            lblProduct.Text = item == null ? "没有这个商品" : item.GetString("name");
            return item != null;
        }

        private void CheckPictures()
        {
            Entity item;
            string content;
            if (!Read(out item, out content)) return;
            // The list is cleared first, so only this run's messages show. The results arrive
            // later through the MessageSend handler set in the constructor.
            lstResult.Items.Clear();
            controller.MyProductCheck(new BackgroundWorker(), ProductId.ToString());
        }

        private void ShowMessage(ProductCheckDTO dto)
        {
            // Success and stop messages carry their own final text. Every other type is a progress
            // step, shown for example as "name: 正在检测第 3/10 张图片, 此前失效 1 张" (picture 3 of 10, 1
            // broken so far).
            if (dto.Type == (int)ProductCheckType.CheckBusinessSuccess || dto.Type == (int)ProductCheckType.CheckBusinessStop)
            {
                lstResult.Items.Add(dto.ProductMessage);
                return;
            }
            lstResult.Items.Add(string.Format("{0}: 正在检测第 {1}/{2} 张图片, 此前失效 {3} 张", dto.ProductMessage, dto.ProductIndex, dto.ProductCount, dto.IsUnableNum));
        }

        private void RemovePictures()
        {
            Entity item;
            string content;
            if (!Read(out item, out content)) return;
            int removeCount;
            controller.RemoveUselessPictures(ProductId, content, out removeCount);
            lstResult.Items.Add("已删除失效图片 " + removeCount + " 张");
        }

        /// <summary>
        /// Downloads each picture of the description into the folder (named by the product id and
        /// its place) and saves the description pointed at the files.
        /// </summary>
        private void DownloadPictures()
        {
            Entity item;
            string content;
            if (!Read(out item, out content)) return;
            int timeOut = 0;
            int done = 0;
            int index = 0;
            // index counts every matched picture and done counts only the downloaded ones. Each
            // file is named after the product id and the picture's place, so product 42's third
            // picture is "42_3". content goes by ref so the controller can rewrite it. timeOut is
            // set through ref, and a value of 1 adds the timeout note to the message.
            foreach (Match m in controller.GetMatchPic(content))
            {
                index++;
                if (controller.DownloadPicture(ref content, m.Value, txtFolder.Text, ProductId + "_" + index, true, ref timeOut)) done++;
            }
            // The description is saved after every run, however many downloads succeeded.
            new ProductListController().SaveItemContent(ProductId, content);
            lstResult.Items.Add(string.Format("已下载图片 {0}/{1} 张到 {2}{3}", done, index, txtFolder.Text, timeOut == 1 ? "，有图片下载超时" : ""));
        }

        private void CheckComplete()
        {
            Entity item;
            string content;
            if (!Read(out item, out content)) return;
            CheckOneCompleteWayController complete = new CheckOneCompleteWayController();
            IList<Entity> products = null, contents = null, shops = null, amazon = null, warranty = null, warnings = null, keyWords = null;
            Dictionary<int, Dictionary<int, string>> pictures = null;
            // The lookup fills every list for this one id through ref. An empty product list ends
            // the check without any message.
            complete.GetEntitysForPrd(new List<int> { ProductId }, ref products, ref contents, ref pictures, ref shops, ref amazon, ref warranty, ref warnings, ref keyWords);
            if (products.Count == 0) return;
            // The id may have no picture entry, so an empty dictionary stands in. Each
            // single-record list gives its first record or null. An empty reason means every
            // required field is filled.
            string reason = complete.CheckPrdComplete(products[0], contents, pictures.ContainsKey(ProductId) ? pictures[ProductId] : new Dictionary<int, string>(), shops,
                amazon.FirstOrDefault(), warranty.FirstOrDefault(), warnings.FirstOrDefault(), keyWords.FirstOrDefault());
            lstResult.Items.Add(reason.Length == 0 ? "必填项已填写完整" : "缺少: " + reason);
        }
    }
}
