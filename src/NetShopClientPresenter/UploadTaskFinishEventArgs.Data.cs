using System;
using DataUtil;
using NetShopEngine;
namespace NetShopClientPresenter
{
  /// <summary>
  /// Passed with UploadTaskFinish; ex holds the error when the task failed.
  /// </summary>
  public  partial class UploadTaskFinishEventArgs
    {
        /// <summary>
        /// 上传任务完成的结果数据
        /// </summary>
     public UploadTaskFinishData[] DataArr { get; set; }

     /// <summary>
     /// 上传任务异常
     /// </summary>
     public   Exception  ex{get;set;}
    }
}
