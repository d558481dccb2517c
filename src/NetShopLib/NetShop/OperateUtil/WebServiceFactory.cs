using CommonUtil;

namespace NetShop.OperateUtil
{
    /// <summary>
    /// The addresses of the program's own services, from the settings (AppConfig/SvrUrl).
    /// </summary>
    public static class WebServiceFactory
    {
        /// <summary>
        /// The service that gives a category's property page (?sortId=&amp;pageType=).
        /// </summary>
        public static string PropertyServiceUrl
        {
            get { return AppConfig.GetConfig("AppConfig", "SvrUrl", "PropertyService"); }
        }

        /// <summary>
        /// The picture space that holds the pictures of the product descriptions.
        /// </summary>
        public static string PhotoSpaceUrl
        {
            get { return AppConfig.GetConfig("AppConfig", "SvrUrl", "PhotoSpace"); }
        }

        /// <summary>
        /// A proxy of the picture space's service.
        /// </summary>
        public static PhotoSpaceService.PhotoService PhotoService
        {
            get { return new PhotoSpaceService.PhotoService(); }
        }
    }
}
