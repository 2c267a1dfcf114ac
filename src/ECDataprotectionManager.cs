namespace NorviLia
{
    /// <summary>
    /// Only the constants the code uses: the lock file name of dataprotection.xml, and the
    /// access-right mode "restore" passed to LocalCreateLackProjectdataProtection beside
    /// ECDefine.DATAACCESSRIGHTMODE_FULLCONTROL (0) and DATAACCESSRIGHTMODE_SAMEUPPERLEVEL (1).
    /// </summary>
    public class ECDataprotectionManager
    {
        public const string DATAPROTECTION_XMLDUP = ECDefine.XMLDBDUPNAME_PROJECTDATAPROTECTION;
        public const int RESTORE_MODE = 2;
    }
}
