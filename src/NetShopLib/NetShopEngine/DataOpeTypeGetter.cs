using System.Collections.Generic;

namespace NetShopEngine
{
    /// <summary>
    /// The operations the engines know, looked up by their code.
    /// </summary>
    public static class DataOpeTypeGetter
    {
        private static readonly IList<DataOpeType> all = new List<DataOpeType>
        {
            new DataOpeType(ContentTypeEnum.API, "autoget_api", "自动获取接口信息")
        };

        /// <summary>
        /// The operation of the code, or null when there is none.
        /// </summary>
        public static DataOpeType GetDataOpeTypeByCode(string code)
        {
            foreach (DataOpeType t in all)
            {
                if (t.Code == code) return t;
            }
            return null;
        }
    }
}
