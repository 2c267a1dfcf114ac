namespace NorviLia
{
    /// <summary>
    /// Mode arguments of the user calls (ECProjectDatabaseManager.cs).
    /// </summary>
    public class ECInArgsSupport
    {
        // User registration: 0 = all in one call, 1 = batch in memory (keeps the lock), 2 = write the batch
        public const int USERCREATE_MODE_APPENDSAVE = ECDefine.OPEMODE_NORMAL;
        public const int USERCREATE_MODE_UPDATEAPPENDSAVE = ECDefine.OPEMODE_ONMEMORY;
        public const int USERCREATE_MODE_NOUPDATE = ECDefine.OPEMODE_WRITEXMLFILE;

        // Password kinds: 1 = plain password, 2 = hashed value
        public const int USERLOGIN_PASSWORD_KIND_SHA256 = ECDefine.PASSWORDKIND_NOMALPASSWORD;
        public const int USERLOGIN_PASSWORD_KIND_SHAB256VALUE = ECDefine.PASSWORDKIND_HASHEDPASSWORD;
    }
}
