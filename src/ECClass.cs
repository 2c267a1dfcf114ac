namespace NorviLia
{
    /// <summary>
    /// List modes passed as the first argument of ECUserManager.GetSecuritylevelList /
    /// GetUserListCoverSystemUser (1 = GETRECORDMODE_NOMAL hides the reserved Administrators
    /// level, 2 = GETRECORDMODE_ALLDB2RECORD returns every row) and of
    /// ECProjectManager.GetProjectList (0 = no filter).
    /// </summary>
    public class ECClass
    {
        public enum enumProjectSearchCondition
        {
            E_NONE = 0,
        }

        public enum enumSecuritylevelSearchCondition
        {
            E_SECURITYLEVEL_ID = ECUserManager.GETRECORDMODE_NOMAL,
            E_ADMIN_PERMISSION_SECURITYLEVEL = ECUserManager.GETRECORDMODE_ALLDB2RECORD,
        }

        public enum enumUserSearchCondition
        {
            E_USER_NAME = ECUserManager.GETRECORDMODE_ALLDB2RECORD,
        }
    }
}
