namespace NorviLia
{
    /// <summary>
    /// Result codes of the conversion, exclusion-flag, forced-open and create-data calls
    /// (ECProjectDatabaseManager.ProjectMaintenance.cs), used as (int)RETURN_INFO.X. Each error is the
    /// ECErrorDefine code for the same condition.
    /// </summary>
    public enum RETURN_INFO
    {
        INSTANCE_PROCESSING_ERR = ECErrorDefine.ESDB2_MEMORYALLOC_ERR,
        INVALID_FULLPATH = ECErrorDefine.ESDB2_PATHNAMEWRONG_ERR,
        INVALID_FILENAME = ECErrorDefine.ESDB2_PROJECTNAMEWRONG_ERR,
        PROJECT_NOT_OPEN = ECErrorDefine.ESDB2_PROJECTNOTOPEN_ERR,
        PROJECT_ALREADY_OPEN = ECErrorDefine.ESDB2_PROJECTOPEN_ERR,
        VALID_ERR = ECErrorDefine.ESDB2_PROJECTCONVERT_ERR,
        UNEXPECTED = 0x0303050d,    // no ESDB2 code for an unexpected conversion failure; distinct from VALID_ERR
        WORKSPACEHOME_ALREADY_OPEN = ECErrorDefine.ESDB2_WORKSPACEHOMEOPEN_ERR,
        WORKSPACE_ALREADY_OPEN = ECErrorDefine.ESDB2_WORKSPACEOPEN_ERR,
        PROCESSING = ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR,     // = ECErrorDef.Code.DUPLICATE_FILE_OPENED (retry trigger)
        DUP_FILE_OPEN_ERR = ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR,
        PROCESSING_TIMEOUT = ECErrorDefine.ESDB2_FILEOPENTIMEOUT_ERR,
        ALREADY_EXIST = ECErrorDefine.ESDB2_FOLDEREXIST_ERR,
        FILE_NOT_FOUND = ECErrorDefine.ESDB2_FILENOTEXIST_ERR,
        DRIVE_NOT_FOUND = ECErrorDefine.ESDB2_FOLDERNOTEXIST_ERR,
        FILE_DELETE_ERR = ECErrorDefine.ESDB2_FILEDELETEFAIL_ERR,
        FILE_ACCESS_ERR = ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR,
        EXCLUSION_FLAG_ERR = ECErrorDefine.ESDB2_DIRECTORYEXCLUSION_ERR,
        EXCLUSION_FLAG_OPEN_ERR = ECErrorDefine.ESDB2_GENERALEXCLUSION_ERR,
    }
}
