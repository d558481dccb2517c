namespace NetShopEngine
{
    public static class ContentTypeGetter
    {
        /// <summary>
        /// The content type of the number the task tables keep.
        /// </summary>
        public static ContentTypeEnum GetContentType(int contentType)
        {
            return (ContentTypeEnum)contentType;
        }
    }
}
