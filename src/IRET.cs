/*
 * Gives the security-level code its own names for result codes, each defined as the ECErrorDefine
 * constant for the same condition, so values returned under either set of names compare equal.
 */
namespace NorviLia
{
    /// <summary>
    /// Result codes of the security-level calls (ECProjectDatabaseManager.Securitylevel.cs). NORMAL is 0 (it
    /// is also compared with a user ID, 0 = nobody logged in); each error is the ECErrorDefine
    /// code for the same condition.
    /// </summary>
    public class IRET
    {
        public const int NORMAL = ECErrorDefine.ESDB2_SUCCESS;
        /// <summary>
        /// A failure to initialise directory support is reported with the memory-allocation code.
        /// </summary>
        public const int SYS_DIRECTORYSUPPORT_INIT_ERROR = ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
        /// <summary>
        /// The same code WriteXMLDB returns when the target file has the read-only attribute.
        /// </summary>
        public const int SYS_FILE_WRITE_BY_OTHER = ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
        /// <summary>
        /// This value is a message code (…_MESSEAGE) rather than an …_ERR code, as is MNG_NO_RECORD
        /// below, so it does not have to mean failure.
        /// </summary>
        public const int SYS_XML_DB_NOT_CHANGED = ECErrorDefine.ESDB2_NOTNEEDCLEAN_MESSEAGE;    // = ECCommon.NORESTOREPOVER
        public const int REG_LOGIN_USERNAME_ERROR = ECErrorDefine.ESDB2_USERNAMEWRONG_ERR;
        public const int REG_LOGIN_EXIST = ECErrorDefine.ESDB2_LOGINUSEREXIST_ERR;
        public const int PJT_NO_OPEN = ECErrorDefine.ESDB2_PROJECTNOTOPEN_ERR;
        public const int PJT_CHECKOUT_PROJECTDATA_EXIST = ECErrorDefine.ESDB2_CHECKOUTPROJECTDATAEXIST_ERR;
        public const int MNG_SECURITYLEVELNAME_ILLEGAL_CHAR = ECErrorDefine.ESDB2_SECURITYLEVELNAMEWRONG_ERR;
        public const int MNG_SECURITYLEVELRANK_ILLEGAL_RANGE = ECErrorDefine.ESDB2_SECURITYLEVELRANKOVER_ERR;
        public const int MNG_SECURITYLEVELRANK_IN_USE = ECErrorDefine.ESDB2_SECURITYLEVELRANKEXIST_ERR;
        public const int MNG_SECURITYLEVEL_COUNT_ILLEGAL = ECErrorDefine.ESDB2_SECURITYLEVELMULTIEXIST_ERR;
        public const int MNG_SECURITYLEVEL_ALIVE = ECErrorDefine.ESDB2_SECURITYLEVELEXISTALIVE_ERR;
        public const int MNG_SECURITYLEVEL_DELETED = ECErrorDefine.ESDB2_SECURITYLEVELEXISTSCRAP_ERR;
        public const int MNG_NO_SECURITYLEVEL = ECErrorDefine.ESDB2_SECURITYLEVELNOTEXIST_ERR;   // = ECCommon.UNAUTHSECURITYLEVEL
        public const int MNG_SECURITYLEVELNAME_IN_USE = ECErrorDefine.ESDB2_SECURITYLEVELEXIST_ERR;
        public const int MNG_EXIST_USER_SAME_LEVEL = ECErrorDefine.ESDB2_USEREXISTATSECURITYLEVEL_ERR;
        public const int MNG_MAXOVER_SECURITYLEVELCOUNT = ECErrorDefine.ESDB2_SECURITYLEVELCOUNTMAXOVER_ERR;
        public const int MNG_SECURITYLEVEL_CAN_NOT_CREAET_PROJECTDATA = ECErrorDefine.ESDB2_SETTINGPERMISSION_ERR;
        public const int MNG_NO_SECURITYLEVELCONTROL_PERMISSION = ECErrorDefine.ESDB2_NOTADMINPERMISSION_ERR;
        public const int MNG_NO_CHANGE_USER_SECURITYLEVEL = ECErrorDefine.ESDB2_USERMANAGEMENTNOTPERMIT_ERR;
        public const int MNG_DELETE_PROJECT_ADMIN_SECURITYLEVEL = ECErrorDefine.ESDB2_ADMINISTRATORS_ERR;
        public const int MNG_CHANGE_USER_TO_NONMGMT_SECURITYLEVEL = ECErrorDefine.ESDB2_DSTSECURITYLEVELNOTPERMIT_ERR;
        /// <summary>
        /// Named as a missing record, but its value is the lowest-rank message code; callers
        /// testing for no record receive that value.
        /// </summary>
        public const int MNG_NO_RECORD = ECErrorDefine.ESDB2_LOWESTRANK_MESSEAGE;               // = ECCommon.NOTEXIST_SECURITYLEVEL
    }
}
