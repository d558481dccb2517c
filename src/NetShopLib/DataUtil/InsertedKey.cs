namespace DataUtil
{
    /// <summary>
    /// Some callers read the new key of an insert as entity.Insert().GetInt("id"), as if Insert
    /// gave back the row; Insert gives the key itself, which this hands back.
    /// </summary>
    public static class InsertedKey
    {
        public static int GetInt(this int key, string keyName)
        {
            return key;
        }
    }
}
