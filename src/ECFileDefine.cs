/*
 * Defines the XML database file names of a project folder as constants. Each one is taken over
 * unchanged from ECDefine, so callers can name the user, security level, protection, history,
 * stored history and label files.
 */
namespace NorviLia
{
    /// <summary>
    /// XML database file names in a project folder.
    /// </summary>
    public class ECFileDefine
    {
        public const string PROJECT_USER_XML = ECDefine.XMLDBNAME_USER;
        public const string PROJECT_SECURITYLEVEL_XML = ECDefine.XMLDBNAME_SECURITYLEVEL;
        public const string PROJECT_DATAPROTECTION_XML = ECDefine.XMLDBNAME_PROJECTDATAPROTECTION;
        public const string PROJECT_HISTORY_XML = ECDefine.XMLDBNAME_PROJECTHISTORY;
        public const string PROJECT_STOREDHISTORY_XML = ECDefine.XMLDBNAME_STOREDPROJECTHISTORY;
        public const string PROJECT_LABEL_XML = ECDefine.XMLDBNAME_PROJECTLABEL;
    }
}
