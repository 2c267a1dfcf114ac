/*
 * Defines a DataSet with two independent tables. One holds users: ID, name, password text,
 * security level ID and scrap flag. The other holds security key entries: code, name and date, all
 * stored as strings. Each table class overrides the DataTable factory hooks so created, listed and
 * cloned rows and tables stay typed. No relation links the two tables, and the user's security
 * level ID is a plain int column that nothing here ties to a security level row.
 */
using System;
using System.Data;

namespace NorviLia
{
    /// <summary>
    /// Typed DataSet of user.xml: users and the registered security key.
    /// </summary>
    public class DSUSER : DataSet
    {
        public DSUSER()
        {
            // DataSetName is the root element name when this set is written to or read from XML,
            // and both tables sit under it in the same document.
            DataSetName = ECDefine.DATASETNAME_USER;
            Tables.Add(new D_UserDataTable());
            // Both tables are added in the constructor, so the two table properties return a table
            // unless one is later removed.
            Tables.Add(new D_SecurityKeyDataTable());
        }

        public D_UserDataTable D_User
        {
            get { return (D_UserDataTable)Tables[ECDefine.TABLENAME_USER]; }
        }

        public D_SecurityKeyDataTable D_SecurityKey
        {
            get { return (D_SecurityKeyDataTable)Tables[ECDefine.TABLENAME_SECURITYKEY]; }
        }

        public class D_UserDataTable : DataTable
        {
            public D_UserDataTable() : base(ECDefine.TABLENAME_USER)
            {
                Columns.Add("iID", typeof(int));
                Columns.Add("szName", typeof(string));
                Columns.Add("szPassword", typeof(string));
                Columns.Add("iSecuritylevelID", typeof(int));
                Columns.Add("bScrapFlag", typeof(bool));
            }

            public D_UserRow NewD_UserRow() { return (D_UserRow)NewRow(); }
            public void AddD_UserRow(D_UserRow row) { Rows.Add(row); }

            protected override Type GetRowType() { return typeof(D_UserRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new D_UserRow(builder); }
            protected override DataTable CreateInstance() { return new D_UserDataTable(); }
        }

        public class D_UserRow : DataRow
        {
            internal D_UserRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Getters cast without a DBNull check, and only szName and szPassword have IsNull
            /// helpers, so the other columns must be assigned before they are read.
            /// </summary>
            public int iID { get { return (int)this["iID"]; } set { this["iID"] = value; } }
            public string szName { get { return (string)this["szName"]; } set { this["szName"] = value; } }
            public string szPassword { get { return (string)this["szPassword"]; } set { this["szPassword"] = value; } }
            public int iSecuritylevelID { get { return (int)this["iSecuritylevelID"]; } set { this["iSecuritylevelID"] = value; } }
            public bool bScrapFlag { get { return (bool)this["bScrapFlag"]; } set { this["bScrapFlag"] = value; } }

            public bool IsszNameNull() { return IsNull("szName"); }
            public bool IsszPasswordNull() { return IsNull("szPassword"); }
        }

        public class D_SecurityKeyDataTable : DataTable
        {
            public D_SecurityKeyDataTable() : base(ECDefine.TABLENAME_SECURITYKEY)
            {
                Columns.Add("szKeyCode", typeof(string));
                Columns.Add("szKeyName", typeof(string));
                // The key date is a string column, not DateTime, so this table does no date
                // parsing or validation.
                Columns.Add("szKeyDate", typeof(string));
            }

            public D_SecurityKeyRow NewD_SecurityKeyRow() { return (D_SecurityKeyRow)NewRow(); }
            public void AddD_SecurityKeyRow(D_SecurityKeyRow row) { Rows.Add(row); }

            protected override Type GetRowType() { return typeof(D_SecurityKeyRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new D_SecurityKeyRow(builder); }
            protected override DataTable CreateInstance() { return new D_SecurityKeyDataTable(); }
        }

        public class D_SecurityKeyRow : DataRow
        {
            internal D_SecurityKeyRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// These getters have no IsNull helpers, so reading an unset column of a key row throws
            /// InvalidCastException.
            /// </summary>
            public string szKeyCode { get { return (string)this["szKeyCode"]; } set { this["szKeyCode"] = value; } }
            public string szKeyName { get { return (string)this["szKeyName"]; } set { this["szKeyName"] = value; } }
            public string szKeyDate { get { return (string)this["szKeyDate"]; } set { this["szKeyDate"] = value; } }
        }
    }
}
