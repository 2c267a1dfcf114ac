namespace NorviLia
{
    /// <summary>
    /// Lock file name of user.xml.
    /// </summary>
    public class ECProjectDBDupFile
    {
        public const string USERFILENAME = ECDefine.XMLDBDUPNAME_USER;
    }
}
