namespace OperateUtil
{
    /// <summary>
    /// The presenters' name for the addresses and proxies of the program's own services.
    /// </summary>
    public static class WebServiceFactory
    {
        public static string PhotoSpaceUrl
        {
            get { return NetShop.OperateUtil.WebServiceFactory.PhotoSpaceUrl; }
        }

        public static PhotoSpaceService.PhotoService PhotoService
        {
            get { return new PhotoSpaceService.PhotoService(); }
        }
    }
}
