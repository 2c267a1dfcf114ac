namespace NorviLia
{
    /// <summary>
    /// Modes of DeleteAllHistory: 0 back to the initial state (only the latest history stays),
    /// 1 back to the current state (the latest label stays).
    /// </summary>
    public class CModelDefine
    {
        public const int HISTORY_DELETE_INITIAL = ECDefine.DELETEMODE_EXCEPTLATESTHISTORY;
        public const int HISTORY_DELETE_CURRENT = ECDefine.DELETEMODE_EXCEPTLATESTLABEL;
    }
}
