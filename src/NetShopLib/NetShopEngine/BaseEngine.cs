namespace NetShopEngine
{
    /// <summary>
    /// Base of the engines that work against the shop platforms: one run at a time, whose end is
    /// told through ExcFinish.
    /// </summary>
    public abstract class BaseEngine
    {
        public event ExcFinishEventHandler ExcFinish;

        /// <summary>
        /// Tells the listeners that the run has ended.
        /// </summary>
        protected void OnExcFinish(ExcFinishEventArgs e)
        {
            ExcFinishEventHandler handler = ExcFinish;
            if (handler != null) handler(this, e);
        }
    }
}
