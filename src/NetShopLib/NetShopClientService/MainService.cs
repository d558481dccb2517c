namespace NetShopClientService
{
    /// <summary>
    /// Service of the main form.
    /// </summary>
    public class MainService : BaseService
    {
    }
}
