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
        public enum enumProjectSxPXsCondition
        {
            E_NONE = 0,
        }

        public enum enumSecuritylevelSxPXsCondition
        {
            E_SECURITYLEVEL_ID = 1,
            E_ADMIN_PERMISSION_SECURITYLEVEL = 2,
        }

        public enum enumUserSxPXsCondition
        {
            E_USER_NAME = 2,
        }
    }
}
