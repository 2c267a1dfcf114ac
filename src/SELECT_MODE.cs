namespace NorviLia
{
    /// <summary>
    /// List mode of ECUserManager.GetSecuritylevelList, used as (Int32)SELECT_MODE.X:
    /// 2 = GETRECORDMODE_ALLDB2RECORD, no extra filter.
    /// </summary>
    public enum SELECT_MODE
    {
        SELECT_LITERAL = ECUserManager.GETRECORDMODE_ALLDB2RECORD,
    }
}
