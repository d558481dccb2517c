namespace NetShop.Client.View.ShopCopy
{
    /// <summary>
    /// How a product's sell properties go to an Amazon shop (its product type and variation theme),
    /// as the shop copy screens choose it for a product. The first commit names no member of it;
    /// the product move passes it on as it is given.
    /// </summary>
    public class TransSellProToAmazonInfo
    {
    }
}
