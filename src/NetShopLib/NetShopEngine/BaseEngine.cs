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
        /// True while a run is going on.
        /// </summary>
        public bool InExc { get; protected set; }

        /// <summary>
        /// Ends the run and tells the listeners.
        /// </summary>
        protected void OnExcFinish(ExcFinishEventArgs e)
        {
            InExc = false;
            ExcFinishEventHandler handler = ExcFinish;
            if (handler != null) handler(this, e);
        }
    }
}
