namespace DataUtil
{
    /// <summary>
    /// The older name of Entity: a row of values.
    /// </summary>
    public class Bean : Entity
    {
    }
}
