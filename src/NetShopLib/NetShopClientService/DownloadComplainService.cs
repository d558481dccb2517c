using System.Data;

namespace NetShopClientService
{
    /// <summary>
    /// The lists of the complaint download screen.
    /// </summary>
    public class DownloadComplainService : BaseService
    {
        /// <summary>
        /// The complaint states ("tszt") and types ("tslx"), value and name.
        /// </summary>
        public void getComplainInit(ref DataTable stateList, ref DataTable typeList)
        {
            stateList = GetDtValueAndNameOfSysEnum(0, "tszt");
            typeList = GetDtValueAndNameOfSysEnum(0, "tslx");
        }
    }
}
