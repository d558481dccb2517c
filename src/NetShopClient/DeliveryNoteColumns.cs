using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The columns of the delivery-note table that a delivery-note template can print, with their
    /// headers, and the notes of such a table as printed pages.
    /// </summary>
    public static class DeliveryNoteColumns
    {
        public static readonly Dictionary<string, string> Headers = new Dictionary<string, string>
        {
            { "rowNumber", "序号" }, { "itemName", "商品名称" }, { "shortTitle", "简称" }, { "itemSkuCode", "商家编码" },
            { "nums", "数量" }, { "price", "单价" }, { "adjustFee", "调价" }, { "amount", "金额" }, { "publish", "出版社" },
            { "pricing", "定价" }, { "bmCodeAndNums", "厂商编码(库存)" }, { "waitForNums", "待发数量" }
        };

        /// <summary>
        /// One page per note and copy: the rows of a delivery number, its orders and a copy, with the
        /// note's head and totals.
        /// </summary>
        public static TablePrintDocument Document(DataTable notes, string[] columns)
        {
            List<TablePrintDocument.Page> pages = new List<TablePrintDocument.Page>();
            foreach (IGrouping<string, DataRow> note in notes.Rows.Cast<DataRow>().GroupBy(r => r["saleCheckCode"] + "|" + r["ordernos"] + "|" + r["copy"]))
            {
                DataRow first = note.First();
                TablePrintDocument.Page page = new TablePrintDocument.Page { Title = first["title"] + "  " + first["memoBox"] };
                page.Head.Add("发货单号：" + first["saleCheckCode"] + "    订单号：" + first["ordernos"] + "    " + first["sysName"] + " " + first["shopName"]);
                page.Head.Add("买家：" + first["customer"] + "    收货人：" + first["receiverName"] + "    电话：" + first["buyerPhone"]);
                page.Head.Add("地址：" + first["buyerAddress"]);
                page.Head.Add("发货人：" + first["saleName"] + "    电话：" + first["salePhone"] + "    地址：" + first["saleAddress"]);
                foreach (DataRow row in note)
                {
                    page.Rows.Add(columns.Select(c => DataConvert.ToString(row[c])).ToArray());
                }
                page.Foot.Add("运费：" + first["postFee"] + "    商品金额：" + first["totalFee"] + "    实收：" + first["totalAmount"] + "    付款方式：" + first["payAcountType"]);
                page.Foot.Add("买家留言：" + first["buyerMemo"] + "    卖家备注：" + first["saleMemo"]);
                page.Foot.Add(DataConvert.ToString(first["memo"]));
                pages.Add(page);
            }
            return new TablePrintDocument("发货单", columns.Select(c => Headers.ContainsKey(c) ? Headers[c] : c).ToArray(), pages);
        }
    }
}
