using System.Web;

namespace NetShop.Client.Controller.Product
{
    /// <summary>
    /// One row of the picture-transfer list: link texts for its actions, per-product move counts
    /// and any urgent error.
    /// </summary>
    public class PicMoveItemViewEntity
    {
        /// <summary>
        /// 图片转移状态
        /// 0未开始移动
        /// 1已经开始移动
        /// 2已经结束移动-有部分转移失败
        /// 3已经结束移动-全部转移成功
        /// </summary>
        public MoveStateEnum MoveState { get; set; }
        /// <summary>
        /// 删除图片的链接文本
        /// </summary>
        public string RemoveText { get; set; }
        /// <summary>
        ///修改图片的链接文本
        /// </summary>
        public string ModifyText { get; set; }    
        /// <summary>
        /// 重新转移图片的链接文本
        /// </summary>
        public string RegainMoveText { get; set; }
        /// <summary>
        /// 当前商品id
        /// </summary>
        public int ItemId { get; set; }
        /// <summary>
        /// 当前商品名称
        /// </summary>
        public string ItemName { get; set; }
        /// <summary>
        /// 当前商品图片转移信息提示
        /// </summary>
        public string MovedMsg { get; set; }
        /// <summary>
        /// 当前商品图片转移成功数
        /// </summary>
        public int SuccessMoveCount { get; set; }
        /// <summary>
        /// 当前商品图片转移失败数
        /// </summary>
        public int FailedMoveCount { get; set; }
        ///<summary>
        ///当前商品是否有紧急错误
        ///</summary>
        public bool UrgentErrOccor { get; set; }
        /// <summary>
        /// 当前商品的紧急错误信息
        /// </summary>
        public string UrgentErrInfo { get; set; }
        ///<summary>
        /// 枚举类型-图片转移状态
        ///</summary>
        public enum MoveStateEnum
        {
            /// <summary>
            /// 未开始
            /// </summary>
            Waiting=0,
            /// <summary>
            /// 进行中
            /// </summary>
            Moving,
            /// <summary>
            /// 部分失败
            /// </summary>
            PartialFailed,
            /// <summary>
            /// 全部成功
            /// </summary>
            AllSuccess
        }


    }
}
