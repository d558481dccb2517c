using System;
using System.Collections.Generic;
using DataUtil;
namespace NetShopClientPresenter
{
  /// <summary>
  /// Contract for an operation run behind a shared wait screen: BeginExc starts it, progress is
  /// reported through CurProgress against MaxProgress, or advanced every TimerInterval when
  /// AutoChangeProgerss is set, and EndExc passes back success, the exception and the result
  /// objects. BeginExc takes an untyped args value that the implementer casts to its own type.
  /// </summary>
  public  interface IWaitExcFinish
  {
      /// <summary>
      /// 判断当前是否正在执行操作
      /// </summary>
      bool InExc { get; }
      /// <summary>
      /// 当前操作的结果值
      /// </summary>
       ExcResult ExcResult { get; }
      
       /// <summary>
       /// 当前的进度条数值
       /// </summary>
       int CurProgress { get; set; }
       /// <summary>
       /// 正在执行操作的提示信息
       /// </summary>
       string CurOpereateInfo { get; set; }
       /// <summary>
       /// 进度条长度最大值
       /// </summary>
       int MaxProgress { get; set; }
       /// <summary>
       /// 是否自动进度条increase
       /// </summary>
       bool AutoChangeProgerss { get; set; }
       /// <summary>
       /// 进度条自动步进的间隔
       /// </summary>
       int TimerInterval { get; set; }
       /// <summary>
       /// 当前执行操作的标识
       /// </summary>
       string ExcCode { get; set; }
       /// <summary>
       /// 当前执行操作的名称
       /// </summary>
       string ExcName { get; set; }
       /// <summary>
       /// 当前执行操作的标签文字，可用在客户端界面通用的执行等待界面
       /// </summary>
       string ExcText { get; set; }
       /// <summary>
       /// 操作完成结束时
       /// </summary>
       /// <param name="excSuc">值标志当前操作正常，异常执行成功</param>
       /// <param name="ex">异常信息</param>
       /// <param name="resultList">操作完成后返回的值对象集合</param>
      void EndExc(bool excSuc, Exception ex, IList<object> resultList);
      /// <summary>
      /// 开始执行相关操作
      /// </summary>
      /// <param name="args"> -------泛型类型 eg：int i = (int)args;转为正确的数据类型</param>
      void BeginExc(object args);
    }
}
