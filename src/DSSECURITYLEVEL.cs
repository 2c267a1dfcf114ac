/*
 * Defines a DataSet with one table of security levels. Each level has an ID, name, rank, six
 * permission flags, an operation count, an operation-right string and a scrap flag. The set and
 * table names come from ECDefine constants, and the table property looks the table up under the
 * same constant the constructor registers. The typed table overrides the DataTable factory hooks
 * so created, listed and cloned rows and tables stay typed. The row class offers IsNull checks for
 * every column except iID.
 */
using System;
using System.Data;

namespace NorviLia
{
    /// <summary>
    /// Typed DataSet of securitylevel.xml: security levels and their permissions.
    /// </summary>
    public class DSSECURITYLEVEL : DataSet
    {
        public DSSECURITYLEVEL()
        {
            // DataSetName becomes the root element name of XML written by this set, so changing
            // the constant changes that root element.
            DataSetName = ECDefine.DATASETNAME_SECURITYLEVEL;
            Tables.Add(new D_SecuritylevelDataTable());
        }

        public D_SecuritylevelDataTable D_Securitylevel
        {
            get { return (D_SecuritylevelDataTable)Tables[ECDefine.TABLENAME_SECURITYLEVEL]; }
        }

        public class D_SecuritylevelDataTable : DataTable
        {
            public D_SecuritylevelDataTable() : base(ECDefine.TABLENAME_SECURITYLEVEL)
            {
                // No column is a key or has a default, so a new row starts with DBNull in all
                // twelve columns.
                Columns.Add("iID", typeof(int));
                Columns.Add("szName", typeof(string));
                Columns.Add("iRank", typeof(int));
                Columns.Add("bAdminPermission", typeof(bool));
                Columns.Add("bCreateProjectdataPermission", typeof(bool));
                Columns.Add("bProjectOperation", typeof(bool));
                Columns.Add("bTargetDataRead", typeof(bool));
                Columns.Add("bTargetDataWrite", typeof(bool));
                Columns.Add("bUserManagement", typeof(bool));
                Columns.Add("iOperationCount", typeof(int));
                Columns.Add("szOperationRight", typeof(string));
                Columns.Add("bScrapFlag", typeof(bool));
            }

            public D_SecuritylevelRow NewD_SecuritylevelRow() { return (D_SecuritylevelRow)NewRow(); }
            public void AddD_SecuritylevelRow(D_SecuritylevelRow row) { Rows.Add(row); }

            protected override Type GetRowType() { return typeof(D_SecuritylevelRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new D_SecuritylevelRow(builder); }
            protected override DataTable CreateInstance() { return new D_SecuritylevelDataTable(); }
        }

        public class D_SecuritylevelRow : DataRow
        {
            internal D_SecuritylevelRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Getters unbox with an exact cast, so a column holding DBNull throws
            /// InvalidCastException. iID has no IsNull check, so reading it before it is set
            /// throws.
            /// </summary>
            public int iID { get { return (int)this["iID"]; } set { this["iID"] = value; } }
            public string szName { get { return (string)this["szName"]; } set { this["szName"] = value; } }
            public int iRank { get { return (int)this["iRank"]; } set { this["iRank"] = value; } }
            public bool bAdminPermission { get { return (bool)this["bAdminPermission"]; } set { this["bAdminPermission"] = value; } }
            public bool bCreateProjectdataPermission { get { return (bool)this["bCreateProjectdataPermission"]; } set { this["bCreateProjectdataPermission"] = value; } }
            public bool bProjectOperation { get { return (bool)this["bProjectOperation"]; } set { this["bProjectOperation"] = value; } }
            public bool bTargetDataRead { get { return (bool)this["bTargetDataRead"]; } set { this["bTargetDataRead"] = value; } }
            public bool bTargetDataWrite { get { return (bool)this["bTargetDataWrite"]; } set { this["bTargetDataWrite"] = value; } }
            public bool bUserManagement { get { return (bool)this["bUserManagement"]; } set { this["bUserManagement"] = value; } }
            public int iOperationCount { get { return (int)this["iOperationCount"]; } set { this["iOperationCount"] = value; } }
            public string szOperationRight { get { return (string)this["szOperationRight"]; } set { this["szOperationRight"] = value; } }
            public bool bScrapFlag { get { return (bool)this["bScrapFlag"]; } set { this["bScrapFlag"] = value; } }

            /// <summary>
            /// For example, a row created by NewD_SecuritylevelRow and given only iID reports true
            /// from every one of these checks until its other columns are assigned.
            /// </summary>
            public bool IsszNameNull() { return IsNull("szName"); }
            public bool IsiRankNull() { return IsNull("iRank"); }
            public bool IsbAdminPermissionNull() { return IsNull("bAdminPermission"); }
            public bool IsbCreateProjectdataPermissionNull() { return IsNull("bCreateProjectdataPermission"); }
            public bool IsbProjectOperationNull() { return IsNull("bProjectOperation"); }
            public bool IsbTargetDataReadNull() { return IsNull("bTargetDataRead"); }
            public bool IsbTargetDataWriteNull() { return IsNull("bTargetDataWrite"); }
            public bool IsbUserManagementNull() { return IsNull("bUserManagement"); }
            public bool IsiOperationCountNull() { return IsNull("iOperationCount"); }
            public bool IsszOperationRightNull() { return IsNull("szOperationRight"); }
            public bool IsbScrapFlagNull() { return IsNull("bScrapFlag"); }
        }
    }
}
