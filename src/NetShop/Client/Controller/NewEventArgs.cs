/*
 * Holds the values passed with events for run control, computer checks and product checks. Each
 * constructor fills only its own group of fields, so fields from the other groups keep their
 * defaults (zero, false or null) unless set directly, since every field is public.
 */
using System;
using System.Collections.Generic;
using NetShop.Client.DTO;
using NetShop.Client.Controller;
using CommonUtil;
using DataUtil;
using NetShop.OperateUtil;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// 初始化事件
    /// </summary>
    public class NewEventArgs
    {
        // runState 运行状态 1：开始 2：暂停 3：停止
        public int RunType;
        /// <summary>
        /// Set only by the two constructors that take runState; the codes are listed above RunType.
        /// </summary>
        public int RunState;

        /// <summary>
        /// 电脑体检类型
        /// </summary>
        public int CheckType;

        //电脑体检流程运行日志文本框索引
        public IList<int> ComputerCheckIndexs;
        //电脑体检流程文本框的栏位
        public IList<string> ComputerCheckStr;
        //错误流程文本框的索引
        public int ComputerCheckIndex;
        //错误流程代号 0：网络错误 1：运行错误
        public int ComputerCheckError;
        //进度条显示值
        public System.String ComputerCheckName;
        //进度条比
        public double ComputerCheckProgressNum;
        //流程完成否
        public bool ComputerCheckOver;
        /// <summary>
        /// Set together with ComputerCheckIndexs and ComputerCheckStr by the last two constructors.
        /// </summary>
        public IList<bool> ComputerCheckOk;

        //商品体检的参数
        public ProductCheckDTO productCheckDTO = new ProductCheckDTO();

        public NewEventArgs(ProductCheckDTO stu)
        {
            // Stores the given reference as is, so a null argument leaves this field null.
            this.productCheckDTO = stu;
        }

        public NewEventArgs(int runState, int runType) 
        {
            this.RunState = runState;
            this.RunType = runType;
        }

        /// <summary>
        /// 改变使用哪个委托,1：开始 2：暂停 3：停止
        /// </summary>
        /// <param name="runState"></param>
        /// <param name="runType"></param>
        /// <param name="checkType"></param>
        public NewEventArgs(int runState, int runType,int checkType)
        {
            this.RunState = runState;
            this.RunType = runType;
            this.CheckType = checkType;
        }

        //赋值更改文本的修改参数
        public NewEventArgs(IList<int> computerCheckIndex, IList<string> computerCheckStr , IList<bool> isOk)
        {
            this.ComputerCheckIndexs = computerCheckIndex;
            this.ComputerCheckStr = computerCheckStr;
            this.ComputerCheckOk = isOk;
        }

        //赋值流程结束后修改参数
        public NewEventArgs(int computerCheckIndex, int computerCheckError, double computerCheckProgressNum, string computerCheckName, IList<int> computerCheckIndexs, IList<string> computerCheckStr, IList<bool> isOk)
        {
            // Only this constructor fills the error index, error code, progress name and progress
            // ratio together with the three lists.
            this.ComputerCheckIndex = computerCheckIndex;
            this.ComputerCheckError = computerCheckError;
            this.ComputerCheckName = computerCheckName;
            this.ComputerCheckProgressNum = computerCheckProgressNum;
            this.ComputerCheckIndexs = computerCheckIndexs;
            this.ComputerCheckStr = computerCheckStr;
            this.ComputerCheckOk = isOk;
        }

    }

}
