namespace CommonUtil
{
    /// <summary>
    /// A name and its value, such as a picture's old address and its new one.
    /// </summary>
    public class Bean
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
