namespace NorviLia
{
    /// <summary>
    /// Only the constant the code uses: the LocalDecompressStoredHdb mode that requires the
    /// _storedhdb archive to exist (0, read only).
    /// </summary>
    public class ECStoredhdbManager
    {
        public const int SF_FILE = ECDefine.DECOMPRESSHDBMODE_READONLY;
    }
}
