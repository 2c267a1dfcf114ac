/*
 * Defines a DataSet with one table of history entries, each tied to a project data ID. An entry
 * carries a file path, version number, comment, editor, several timestamps, a size, MD5 text and
 * two flags. The table class overrides the DataTable factory hooks so the rows it creates, the
 * arrays it builds and the clones it makes are the typed classes, and it adds typed add and remove
 * helpers. The row class reads and writes each column by name with a cast, and it offers IsNull
 * checks for every column except iID.
 */
using System;
using System.Data;

namespace NorviLia
{
    /// <summary>
    /// Typed DataSet of history.xml and storedhistory.xml: the histories of the project data.
    /// </summary>
    public class DSHISTORY : DataSet
    {
        public DSHISTORY()
        {
            // DataSetName is also the root element name when the set is written to or read from
            // XML, so changing it changes the shape of that XML.
            DataSetName = "DSHISTORY";
            Tables.Add(new D_HistoryDataTable());
        }

        public D_HistoryDataTable D_History
        {
            get { return (D_HistoryDataTable)Tables[ECDefine.TABLENAME_HISTORY]; }
        }

        public class D_HistoryDataTable : DataTable
        {
            public D_HistoryDataTable() : base(ECDefine.TABLENAME_HISTORY)
            {
                // No column sets AllowDBNull to false or a default value, so a new row holds
                // DBNull in every column until it is assigned.
                Columns.Add("iID", typeof(int));
                Columns.Add("iProjectdataID", typeof(int));
                Columns.Add("szProjectdataName", typeof(string));
                Columns.Add("szRealfilePath", typeof(string));
                Columns.Add("iFileVersion", typeof(int));
                Columns.Add("bOldFlag", typeof(bool));
                Columns.Add("szComment", typeof(string));
                Columns.Add("iEditor", typeof(int));
                Columns.Add("dtUpdateDate", typeof(DateTime));
                Columns.Add("dtFileTimeStamp", typeof(DateTime));
                Columns.Add("dtFileUpdateDate", typeof(DateTime));
                Columns.Add("iFileSize", typeof(int));
                Columns.Add("szMD5val", typeof(string));
                Columns.Add("bScrapFlag", typeof(bool));
            }

            public D_HistoryRow NewD_HistoryRow() { return (D_HistoryRow)NewRow(); }
            public void AddD_HistoryRow(D_HistoryRow row) { Rows.Add(row); }
            /// <summary>
            /// Rows.Remove takes the row out of the collection at once instead of marking it
            /// deleted, so the removal does not show up among the changes that GetChanges returns.
            /// </summary>
            public void RemoveD_HistoryRow(D_HistoryRow row) { Rows.Remove(row); }

            protected override Type GetRowType() { return typeof(D_HistoryRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new D_HistoryRow(builder); }
            /// <summary>
            /// DataTable cloning goes through CreateInstance, so a cloned table keeps the typed
            /// table class.
            /// </summary>
            protected override DataTable CreateInstance() { return new D_HistoryDataTable(); }
        }

        public class D_HistoryRow : DataRow
        {
            internal D_HistoryRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Each getter casts the stored value, so reading a column that holds DBNull throws
            /// InvalidCastException; check the matching Is...Null method first.
            /// </summary>
            public int iID { get { return (int)this["iID"]; } set { this["iID"] = value; } }
            public int iProjectdataID { get { return (int)this["iProjectdataID"]; } set { this["iProjectdataID"] = value; } }
            public string szProjectdataName { get { return (string)this["szProjectdataName"]; } set { this["szProjectdataName"] = value; } }
            public string szRealfilePath { get { return (string)this["szRealfilePath"]; } set { this["szRealfilePath"] = value; } }
            public int iFileVersion { get { return (int)this["iFileVersion"]; } set { this["iFileVersion"] = value; } }
            public bool bOldFlag { get { return (bool)this["bOldFlag"]; } set { this["bOldFlag"] = value; } }
            public string szComment { get { return (string)this["szComment"]; } set { this["szComment"] = value; } }
            public int iEditor { get { return (int)this["iEditor"]; } set { this["iEditor"] = value; } }
            public DateTime dtUpdateDate { get { return (DateTime)this["dtUpdateDate"]; } set { this["dtUpdateDate"] = value; } }
            public DateTime dtFileTimeStamp { get { return (DateTime)this["dtFileTimeStamp"]; } set { this["dtFileTimeStamp"] = value; } }
            public DateTime dtFileUpdateDate { get { return (DateTime)this["dtFileUpdateDate"]; } set { this["dtFileUpdateDate"] = value; } }
            public int iFileSize { get { return (int)this["iFileSize"]; } set { this["iFileSize"] = value; } }
            public string szMD5val { get { return (string)this["szMD5val"]; } set { this["szMD5val"] = value; } }
            public bool bScrapFlag { get { return (bool)this["bScrapFlag"]; } set { this["bScrapFlag"] = value; } }

            /// <summary>
            /// Call these before the getters on rows that are newly created or were read from XML,
            /// since any column left unassigned holds DBNull.
            /// </summary>
            public bool IsiProjectdataIDNull() { return IsNull("iProjectdataID"); }
            public bool IsszProjectdataNameNull() { return IsNull("szProjectdataName"); }
            public bool IsszRealfilePathNull() { return IsNull("szRealfilePath"); }
            public bool IsiFileVersionNull() { return IsNull("iFileVersion"); }
            public bool IsbOldFlagNull() { return IsNull("bOldFlag"); }
            public bool IsszCommentNull() { return IsNull("szComment"); }
            public bool IsiEditorNull() { return IsNull("iEditor"); }
            public bool IsdtUpdateDateNull() { return IsNull("dtUpdateDate"); }
            public bool IsdtFileTimeStampNull() { return IsNull("dtFileTimeStamp"); }
            public bool IsdtFileUpdateDateNull() { return IsNull("dtFileUpdateDate"); }
            public bool IsiFileSizeNull() { return IsNull("iFileSize"); }
            public bool IsszMD5valNull() { return IsNull("szMD5val"); }
            public bool IsbScrapFlagNull() { return IsNull("bScrapFlag"); }
        }
    }
}
