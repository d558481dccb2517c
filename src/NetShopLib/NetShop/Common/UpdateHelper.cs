namespace NetShop.Common
{
    /// <summary>
    /// The program's version, as the update check and the product package record it.
    /// </summary>
    public static class UpdateHelper
    {
        public static string CurVersioin
        {
            get { return typeof(UpdateHelper).Assembly.GetName().Version.ToString(); }
        }
    }
}
