using System.Data;

namespace NetShopClientIView
{
    /// <summary>
    /// The complaint download screen.
    /// </summary>
    public interface IDownloadComplainView
    {
        void AfterComplainInit(DataTable typeList, DataTable stateList);
    }
}
