namespace NorviLia
{
    /// <summary>
    /// Result codes of ECWorkspaceManager and ECWorkspacehomeManager; each is the ECErrorDefine
    /// code for the same condition.
    /// </summary>
    public class DBError
    {
        public const int DIRSP_HEAP = ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
        public const int DATASET_HEAP = ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
        public const int CREATEID_INT32MAX = ECErrorDefine.ESDB2_RECORDIDMAXOVER_ERR;
        public const int DUPLEXIST_WORKSPACE = ECErrorDefine.ESDB2_WORKSPACEMULTIEXIST_ERR;
        public const int NOEXIST_WORKSPACE = ECErrorDefine.ESDB2_WORKSPACENOTEXIST_ERR;   // = ECErrorDef.Code.NOT_EXIST_WORKSPACE
    }
}
