namespace NorviLia
{
    /// <summary>
    /// Result codes and modes of the import and one-file export calls
    /// (ECProjectDatabaseManager.ImportExport.cs), used as (int)ECEnumDefine.X.Y. eIF_Success is 0; each
    /// error is the ECErrorDefine code for the same condition.
    /// </summary>
    public class ECEnumDefine
    {
        public enum Error
        {
            eIF_Success = ECErrorDefine.ESDB2_SUCCESS,
            eIF_NoMemError = ECErrorDefine.ESDB2_MEMORYALLOC_ERR,
            eIF_NoSupportError = ECErrorDefine.ESDB2_MODEWRONG_ERR,
            eIF_WSAccessError = ECErrorDefine.ESDB2_WORKSPACENOTOPEN_ERR,
            eIF_DuplicateUserManagedProjectExist = ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR,
            eIF_DuplicateFileOpenError = ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR,
            eIF_ExportRetryError = ECErrorDefine.ESDB2_FILEOPENTIMEOUT_ERR,
            eIF_ExportFileExistError = ECErrorDefine.ESDB2_FILEEXIST_ERR,
            eIF_ExportFolderExistError = ECErrorDefine.ESDB2_FOLDEREXIST_ERR,
            eIF_ExportOpenError = ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR,
            eIF_AccessableDriveManyError = ECErrorDefine.ESDB2_CREATETEMPDIRECTORY_ERR,
            eIF_DecompressFileError = ECErrorDefine.ESDB2_DECOMPRESSFILE_ERR,
            eIF_ExportWriteError = ECErrorDefine.ESDB2_EXPORTPROJECTFAIL_ERR,
            eIF_ExportFileParamNGError = ECErrorDefine.ESDB2_EXPORTFILENAMEWRONG_ERR,
            eIF_ImportFileNotExistError = ECErrorDefine.ESDB2_IMPORTFILENOTEXIST_ERR,
            eIF_DecompressNotFileError = ECErrorDefine.ESDB2_PROJECTXMLDBNOTEXIST_ERR,
            eIF_ExportFileInfoError = ECErrorDefine.ESDB2_PROJECTRECORDWRONGINIMPORTFILE_ERR,
        }

        // Attribute filter of ECProjectManager.GetProjectList (0 = no filter)
        public enum ProjectReferenceMode
        {
            eProjectAll = 0,
        }
    }
}
