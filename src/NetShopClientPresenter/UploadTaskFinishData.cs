/*
 * Carries the result of one finished upload task: the data operation code, the id of the uploaded
 * content and the operation id, all set through public setters.
 */
using DataUtil;
using NetShopEngine;
namespace NetShopClientPresenter
{
    /// <summary>
    /// 上传任务完成后的结果数据
    /// </summary>
   public class UploadTaskFinishData
    {
       public UploadTaskFinishData()
       { }
       /// <summary>
       /// 上传数据对应的数据操作类型参考：CommonClient2.3数据库help文档
       /// </summary>
       public string DataOperateCode { get; set; }
       /// <summary>
       /// 对应上传内容的id
       /// </summary>
       public int UploadEntityId { get; set; }
       public int OperateId { get; set; } 
    }
}
