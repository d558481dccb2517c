/*
 * Declares the finish-event delegate, which passes the task and its event args, and a view
 * callback interface for upload results.
 */
using NetShop.Client.Service;
using DataUtil;

namespace NetShop.Client.Controller
{
    public delegate void UploadTaskFinishEventHandler(IUploadTask uploadTask, UploadTaskFinishEventArgs e);

    public interface IUploadOnlineView
    {
        void AfterUpload(bool isSuc, string errMsg);
        void AutoExcSateChange(bool autoExcState);
    }

}
