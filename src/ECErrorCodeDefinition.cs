/*
 * Names the history and label delete results after ECErrorDefine constants, so they compare equal
 * to the same conditions reported through ECError and ECEnumDefine.Error.
 */
namespace NorviLia
{
    /// <summary>
    /// Result codes of the history and label delete calls (ECProjectDatabaseManager.HistoryLabel.cs); each
    /// is the ECErrorDefine code for the same condition.
    /// </summary>
    public class ECErrorCodeDefinition
    {
        public const int ERR_CODE_NEW_FAIL = ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
        /// <summary>
        /// An invalid argument shares the mode-wrong code with
        /// ECEnumDefine.Error.eIF_NoSupportError, so the number alone does not say which of the two
        /// was meant.
        /// </summary>
        public const int ERR_CODE_ARG_INVALID = ECErrorDefine.ESDB2_MODEWRONG_ERR;
        public const int ERR_CODE_MGR_NO_CHANGE = ECErrorDefine.ESDB2_NOTNEEDCLEAN_MESSEAGE;   // = ECProjectDatabaseManager.ECOK_HISTORYID_NO_NEED
        public const int ERR_CODE_MGR_PROJECT_IS_NOT_OPEN = ECErrorDefine.ESDB2_PROJECTNOTOPEN_ERR;
        public const int ERR_CODE_MGR_PROJECTDATA_HISTORY_CORE_OTHER_CHECKOUT = ECErrorDefine.ESDB2_CHECKOUTPROJECTDATAEXIST_ERR;
        /// <summary>
        /// The lock-conflict and lock-failure codes match ECError.E_DUP_FILE_OPEN and
        /// E_DUP_FILE_OPEN_FAILED.
        /// </summary>
        public const int ERR_CODE_FILE_ALREADY_OPEN = ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
        public const int ERR_CODE_FILE_DUP_ERROR = ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
        public const int ERR_CODE_MGR_PROJECTDATA_HISTORY_CORE_FILE_IS_NOT_EXIST = ECErrorDefine.ESDB2_FILENOTEXIST_ERR;
        public const int ERR_CODE_FILE_OPEN_FAIL = ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
        public const int ERR_CODE_MGR_USER_IS_NOT_SECURITY_KEY_AUTHENTICATION = ECErrorDefine.ESDB2_SECURITYKEYNOTAUTHENTICATION_ERR;
    }
}
