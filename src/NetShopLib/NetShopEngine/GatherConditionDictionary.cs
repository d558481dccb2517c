using System.Collections.Generic;

namespace NetShopEngine
{
    /// <summary>
    /// The inputs of a gather by their code; a later condition of the same code replaces the first.
    /// </summary>
    public class GatherConditionDictionary : Dictionary<string, GatherCondition>
    {
        public void Add(GatherCondition condition)
        {
            this[condition.Code] = condition;
        }
    }
}
