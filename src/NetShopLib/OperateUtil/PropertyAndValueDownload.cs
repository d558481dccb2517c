using NetShop.OperateUtil;

namespace OperateUtil
{
    /// <summary>
    /// The presenters' name for the download of a category's properties; it hands on to
    /// NetShop.OperateUtil.PropertyAndValueUpdater.
    /// </summary>
    public class PropertyAndValueDownload
    {
        /// <summary>
        /// Downloads the properties of the category again; latestUpdateTime is when they were
        /// last downloaded.
        /// </summary>
        public void UpdatePropertyBySysSortId(int sortId, string latestUpdateTime)
        {
            new PropertyAndValueUpdater().ReDownProperty(sortId);
        }
    }
}
