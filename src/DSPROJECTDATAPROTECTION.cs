/*
 * Defines a DataSet with one table of permission entries, each keyed by a project data ID and a
 * security level ID and holding six permission flags and a scrap flag. The table class overrides
 * the DataTable factory hooks so that rows, row arrays and clones are typed. The row class reads
 * and writes each column by name with a cast. IsNull helpers cover only the six permission flags,
 * not the two IDs or the scrap flag.
 */
using System;
using System.Data;

namespace NorviLia
{
    /// <summary>
    /// Typed DataSet of dataprotection.xml: permissions per security level and project data.
    /// </summary>
    public class DSPROJECTDATAPROTECTION : DataSet
    {
        public DSPROJECTDATAPROTECTION()
        {
            DataSetName = "DSPROJECTDATAPROTECTION";
            Tables.Add(new L_ProjectdataProtectionDataTable());
        }

        public L_ProjectdataProtectionDataTable L_ProjectdataProtection
        {
            get { return (L_ProjectdataProtectionDataTable)Tables[ECDefine.TABLENAME_PROJECTDATAPROTECTION]; }
        }

        public class L_ProjectdataProtectionDataTable : DataTable
        {
            public L_ProjectdataProtectionDataTable() : base(ECDefine.TABLENAME_PROJECTDATAPROTECTION)
            {
                // The pair of IDs is not declared as a key, so nothing here rejects a second entry
                // for the same project data and security level.
                Columns.Add("iProjectdataID", typeof(int));
                Columns.Add("iSecuritylevelID", typeof(int));
                Columns.Add("bDataView", typeof(bool));
                Columns.Add("bDataEdit", typeof(bool));
                Columns.Add("bDataSave", typeof(bool));
                Columns.Add("bListViewPermission", typeof(bool));
                Columns.Add("bReadPermission", typeof(bool));
                Columns.Add("bWritePermission", typeof(bool));
                Columns.Add("bScrapFlag", typeof(bool));
            }

            public L_ProjectdataProtectionRow NewL_ProjectdataProtectionRow() { return (L_ProjectdataProtectionRow)NewRow(); }
            public void AddL_ProjectdataProtectionRow(L_ProjectdataProtectionRow row) { Rows.Add(row); }

            protected override Type GetRowType() { return typeof(L_ProjectdataProtectionRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new L_ProjectdataProtectionRow(builder); }
            protected override DataTable CreateInstance() { return new L_ProjectdataProtectionDataTable(); }
        }

        public class L_ProjectdataProtectionRow : DataRow
        {
            internal L_ProjectdataProtectionRow(DataRowBuilder builder) : base(builder) { }

            public int iProjectdataID { get { return (int)this["iProjectdataID"]; } set { this["iProjectdataID"] = value; } }
            public int iSecuritylevelID { get { return (int)this["iSecuritylevelID"]; } set { this["iSecuritylevelID"] = value; } }
            /// <summary>
            /// Reading a flag that holds DBNull throws InvalidCastException from the cast, so check
            /// the matching Is...Null method first. The IDs and bScrapFlag have no such check.
            /// </summary>
            public bool bDataView { get { return (bool)this["bDataView"]; } set { this["bDataView"] = value; } }
            public bool bDataEdit { get { return (bool)this["bDataEdit"]; } set { this["bDataEdit"] = value; } }
            public bool bDataSave { get { return (bool)this["bDataSave"]; } set { this["bDataSave"] = value; } }
            public bool bListViewPermission { get { return (bool)this["bListViewPermission"]; } set { this["bListViewPermission"] = value; } }
            public bool bReadPermission { get { return (bool)this["bReadPermission"]; } set { this["bReadPermission"] = value; } }
            public bool bWritePermission { get { return (bool)this["bWritePermission"]; } set { this["bWritePermission"] = value; } }
            public bool bScrapFlag { get { return (bool)this["bScrapFlag"]; } set { this["bScrapFlag"] = value; } }

            /// <summary>
            /// True means the flag holds DBNull, which is a different state from false; for
            /// example, a new row reports true here for all six flags until each one is assigned.
            /// </summary>
            public bool IsbDataViewNull() { return IsNull("bDataView"); }
            public bool IsbDataEditNull() { return IsNull("bDataEdit"); }
            public bool IsbDataSaveNull() { return IsNull("bDataSave"); }
            public bool IsbListViewPermissionNull() { return IsNull("bListViewPermission"); }
            public bool IsbReadPermissionNull() { return IsNull("bReadPermission"); }
            public bool IsbWritePermissionNull() { return IsNull("bWritePermission"); }
        }
    }
}
