namespace NorviLia
{
    /// <summary>
    /// Result codes and permission kinds of ECUserManager. Success is 0; each error is the
    /// ECErrorDefine code for the same condition. GXD2P_* are the permission kinds that
    /// CheckProjectPermission switches on.
    /// </summary>
    public class ECCommon
    {
        public const int SUCCESS = ECErrorDefine.ESDB2_SUCCESS;
        public const int GXD2OUTOFMEMORIES = ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
        public const int ARGERR = ECErrorDefine.ESDB2_MODEWRONG_ERR;
        public const int USERCOUNTOVER = ECErrorDefine.ESDB2_RECORDIDMAXOVER_ERR;
        public const int UNAUTHUSER = ECErrorDefine.ESDB2_USERNOTEXIST_ERR;
        public const int ADDUSERFAILED = ECErrorDefine.ESDB2_USERADDFAIL_ERR;
        public const int AUTHSECURITYLEVELOVER = ECErrorDefine.ESDB2_SECURITYLEVELMULTIEXIST_ERR;
        public const int UNAUTHSECURITYLEVEL = ECErrorDefine.ESDB2_SECURITYLEVELNOTEXIST_ERR;
        public const int ADDSECURITYLEVELFAILED = ECErrorDefine.ESDB2_SECURITYLEVELADDFAIL_ERR;
        public const int STORE_SECURITYLEVEL_DB2_FULLACCESS = ECErrorDefine.ESDB2_NOTSECURITYMODEPROJECTRELATEDLABEL_ERR;
        public const int GXD2INVALIDSTATE = ECErrorDefine.ESDB2_XMLDBBROKEN_ERR;
        public const int SETSECURITYKEYFAILED = ECErrorDefine.ESDB2_SECURITYKEYADDFAIL_ERR;

        // Non-zero "nothing done" statuses
        public const int NORESTOREPOVER = ECErrorDefine.ESDB2_NOTNEEDCLEAN_MESSEAGE;
        public const int NOTEXIST_SECURITYLEVEL = ECErrorDefine.ESDB2_LOWESTRANK_MESSEAGE;

        // Permission kinds (case labels of ECUserManager.CheckProjectPermission)
        public const int GXD2P_CRSERVER = ECDefine.PERMISSIONKIND_DATACREATION;
        public const int GXD2P_ADMINPERMISSION = ECDefine.PERMISSIONKIND_ADMINISTRATOR;
    }
}
