/*
 * Gives the main window the data waiting to upload after an upload click.
 */
using System.Collections.Generic;
using OperateUtil;

namespace NetShopClientIView
{
    public interface IMainView
    {
        void AfterClickUpload(IList<WaitUploadData> lstWaitUploadData);
    }
}
