namespace NetShopEngine
{
    /// <summary>
    /// The kinds of category property (sys_sysProperty.valueType) whose value the seller types in:
    /// a text (2) and a picture (3). The others are chosen from the platform's values.
    /// </summary>
    public enum ProValTyp
    {
        TyPropVal = 2,
        TyMutePropVal = 3
    }
}
