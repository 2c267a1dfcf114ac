/*
 * Holds only int constants that alias ECErrorDefine codes, so a caller can compare a returned
 * value against either the name here or the ECErrorDefine name and get the same result.
 */
namespace NorviLia
{
    /// <summary>
    /// Result codes of the user calls (ECProjectDatabaseManager.cs). Success is 0; each error is
    /// the ECErrorDefine code for the same condition.
    /// </summary>
    public class ECBuildDBError
    {
        public const int ERROR_ECSS2_SUCCESS = ECErrorDefine.ESDB2_SUCCESS;
        public const int ERROR_ECSS2_ARGUMENT_CONDITION = ECErrorDefine.ESDB2_MODEWRONG_ERR;
        public const int ERROR_ECSS2_USER_NAME_CHAR = ECErrorDefine.ESDB2_USERNAMEWRONG_ERR;
        public const int ERROR_ECSS2_PASSWORD_CHAR = ECErrorDefine.ESDB2_PASSWORDWRONG_ERR;
        public const int ERROR_ECSS2_PASSWORD = ECErrorDefine.ESDB2_PASSWORDNOTMATCH_ERR;
        public const int ERROR_ECSS2_USER_LOGIN = ECErrorDefine.ESDB2_USERRELOGIN_ERR;
        public const int ERROR_ECSS2_USER_NOLOGIN = ECErrorDefine.ESDB2_USERNOTLOGIN_ERR;
        public const int ERROR_ECSS2_USER_RESTORE = ECErrorDefine.ESDB2_USEREXIST_ERR;
        /// <summary>
        /// USER_NORECORD and USER_NOTFOUND hold the same value, so a switch on these codes cannot
        /// use both as case labels, and a caller cannot tell from the value which of the two names
        /// was meant.
        /// </summary>
        public const int ERROR_ECSS2_USER_NORECORD = ECErrorDefine.ESDB2_USERNOTEXIST_ERR;   // = ECCommon.UNAUTHUSER
        public const int ERROR_ECSS2_USER_NOTFOUND = ECErrorDefine.ESDB2_USERNOTEXIST_ERR;   // same condition as USER_NORECORD
        public const int ERROR_ECSS2_USER_MANY = ECErrorDefine.ESDB2_USERCOUNTMAXOVER_ERR;
        public const int ERROR_ECSS2_USER_SCRAP = ECErrorDefine.ESDB2_USEREXISTINSCRAPUSER_ERR;
        public const int ERROR_ECSS2_USER_NAME = ECErrorDefine.ESDB2_USEREXISTINALIVEUSER_ERR;
        public const int ERROR_ECSS2_USER_LIMIT = ECErrorDefine.ESDB2_ADMINISTRATOR_ERR;
        public const int ERROR_ECSS2_SECURITYLEVEL_RECORDDUPLICATE = ECErrorDefine.ESDB2_SECURITYLEVELMULTIEXIST_ERR;
        public const int ERROR_ECSS2_SECURITYLEVEL_SCRAP = ECErrorDefine.ESDB2_SECURITYLEVELEXISTSCRAP_ERR;
        public const int ERROR_ECSS2_SECURITYLEVEL_IDNOTFOUND = ECErrorDefine.ESDB2_SECURITYLEVELNOTEXIST_ERR;
        public const int ERROR_ECSS2_SECURITYLEVEL_ILLEGAL = ECErrorDefine.ESDB2_USERMANAGEMENTNOTPERMIT_ERR;
        /// <summary>
        /// CONFLICT aliases the error for an exclusive open of the XML database, and DUPLICATE
        /// aliases the general open failure of that database.
        /// </summary>
        public const int ERROR_ECSS2_FILE_CONFLICT = ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
        public const int ERROR_ECSS2_FILE_DUPLICATE = ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
    }
}
