namespace NetShopEngine.Model
{
    /// <summary>
    /// A node of the product tree under which the view adds the nodes it is given; null stands
    /// for the top of the tree.
    /// </summary>
    public class ProductNode
    {
        /// <summary>
        /// The node's search key, e.g. online_1_3 (on sale in shop 3) or prd_5 (local category 5).
        /// </summary>
        public string Key { get; set; }
        public string Name { get; set; }
    }
}
