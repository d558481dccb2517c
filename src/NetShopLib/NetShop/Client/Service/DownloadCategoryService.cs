namespace NetShop.Client.Service
{
    /// <summary>
    /// Service of the category download form; the form asks nothing of it yet.
    /// </summary>
    public class DownloadCategoryService : BaseService
    {
    }
}
