namespace NorviLia
{
    /// <summary>
    /// Operation modes of the security-level calls (ECProjectDatabaseManager.Securitylevel.cs), used as
    /// (int)OperationModeFlag.X: all in one call, batch in memory, write the batch.
    /// </summary>
    public enum OperationModeFlag
    {
        ALLCREATE = ECDefine.OPEMODE_NORMAL,
        CREATE_DATABASE_ONLY = ECDefine.OPEMODE_ONMEMORY,
        SUPERVISE = ECDefine.OPEMODE_WRITEXMLFILE,
    }
}
