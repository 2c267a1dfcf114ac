/*
 * Gives the system-user, workspace-home and workspace calls their own names for result codes while
 * every value stays an ECErrorDefine constant, so a code returned here compares equal to the
 * matching ECEnumDefine.Error or ECErrorCodeDefinition value.
 */
namespace NorviLia
{
    /// <summary>
    /// Result codes of the system-user, workspace-home and workspace calls
    /// (ECProjectDatabaseManager.SystemUserWorkspace.cs); each is the ECErrorDefine code for the same condition.
    /// </summary>
    public class ECError
    {
        /// <summary>
        /// Internal failures share the memory-allocation code, the same value as
        /// ECEnumDefine.Error.eIF_NoMemError and ECErrorCodeDefinition.ERR_CODE_NEW_FAIL, so
        /// callers cannot tell them apart by number. Being const, these values are copied into each
        /// referencing assembly at compile time, so a change in ECErrorDefine reaches other
        /// assemblies only when they are rebuilt.
        /// </summary>
        public const int E_ERROR_INTERNAL = ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
        public const int E_INVALID_PATH = ECErrorDefine.ESDB2_PATHNAMEWRONG_ERR;
        public const int E_NEED_LOGIN_USER_NAME = ECErrorDefine.ESDB2_USERNAMEWRONG_ERR;
        public const int E_NEED_LOGIN_PASSWORD = ECErrorDefine.ESDB2_PASSWORDWRONG_ERR;
        public const int E_USER_PASSWORD_ERROR = ECErrorDefine.ESDB2_PASSWORDNOTMATCH_ERR;
        public const int E_ALREADYLOGIN = ECErrorDefine.ESDB2_USERRELOGIN_ERR;
        public const int E_USER_ALREADY_EXIST = ECErrorDefine.ESDB2_USEREXIST_ERR;
        public const int E_USER_LOGIN_DISABLE = ECErrorDefine.ESDB2_USEREXISTINSCRAPUSER_ERR;
        public const int E_USER_NAME_DUPLICATION = ECErrorDefine.ESDB2_USERMULTIEXIST_ERR;
        public const int E_INVALID_SECURITYLEVEL_NAME = ECErrorDefine.ESDB2_SECURITYLEVELNAMEWRONG_ERR;
        public const int E_SECURITYLEVEL_NOT_FOUND = ECErrorDefine.ESDB2_SECURITYLEVELNOTEXIST_ERR;   // = ECCommon.UNAUTHSECURITYLEVEL
        public const int E_SECURITYLEVEL_ALREADY_EXIST = ECErrorDefine.ESDB2_SECURITYLEVELEXIST_ERR;
        public const int E_FILEFOLDER_EXIST = ECErrorDefine.ESDB2_WORKSPACEHOMEEXIST_ERR;
        public const int E_FILEFOLDER_NOT_EXIST = ECErrorDefine.ESDB2_WORKSPACEHOMENOTEXIST_ERR;     // = ECErrorDef.Code.NOT_EXIST_WORKSPACEHOME
        public const int E_ALREADY_OPENED_WORKSPACEHOME = ECErrorDefine.ESDB2_WORKSPACEHOMEREOPEN_ERR; // = ECErrorDef.Code.ALREADY_OPEN_WORKSPACEHOME
        public const int E_WORKSPACEHOME_CLOSED = ECErrorDefine.ESDB2_WORKSPACEHOMENOTOPEN_ERR;
        public const int E_WORKSPACEHOME_ALREADY_OPEN = ECErrorDefine.ESDB2_WORKSPACEHOMEOPEN_ERR;
        public const int E_INVALID_WORKSPACE_NAME = ECErrorDefine.ESDB2_WORKSPACENAMEWRONG_ERR;
        public const int E_WORKSPACE_ALREADY_EXIST = ECErrorDefine.ESDB2_WORKSPACEEXIST_ERR;
        public const int E_WORKSPACE_ALREADY_OPEN = ECErrorDefine.ESDB2_WORKSPACEOPEN_ERR;
        public const int E_PROJECT_EXIST = ECErrorDefine.ESDB2_PROJECTEXIST_ERR;
        public const int E_PROJECT_CLOSED = ECErrorDefine.ESDB2_PROJECTNOTOPEN_ERR;
        public const int E_DATA_RECORD_NOT_FOUND = ECErrorDefine.ESDB2_PROJECTDATAPROTECTIONNOTEXIST_ERR;   // = ErrorCode.PROJECTDATABASE2_PROJECTDATAPROTECTION_NOT_FOUND
        /// <summary>
        /// These two lock-file results match
        /// ECEnumDefine.Error.eIF_DuplicateUserManagedProjectExist and eIF_DuplicateFileOpenError
        /// and ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN and ERR_CODE_FILE_DUP_ERROR, so a
        /// lock conflict carries one number whichever call family reports it.
        /// </summary>
        public const int E_DUP_FILE_OPEN = ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
        public const int E_DUP_FILE_OPEN_FAILED = ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
        /// <summary>
        /// A failed file open reuses the write-attribute code, as do
        /// ECEnumDefine.Error.eIF_ExportOpenError and
        /// ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL.
        /// </summary>
        public const int E_FILE_OPEN_FAILED = ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
    }
}
