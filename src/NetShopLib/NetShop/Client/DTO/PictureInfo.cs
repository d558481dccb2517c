namespace NetShop.Client.DTO
{
    /// <summary>
    /// A picture of a product (a row of sp_pictures).
    /// </summary>
    public class PictureInfo
    {
        public int Id { get; set; }
        /// <summary>
        /// The picture file; stored relative to the program's folder.
        /// </summary>
        public string FullPath { get; set; }
        /// <summary>
        /// The picture's id on the platform, 0 before it is uploaded.
        /// </summary>
        public long PicKey { get; set; }
        /// <summary>
        /// Its place among the product's pictures, 0 for the main picture.
        /// </summary>
        public int PicIndex { get; set; }
    }
}
