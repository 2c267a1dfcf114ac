/*
 * Defines a DataSet in code with a single table of workspace rows, each holding an integer id, a
 * name and a creation time, and exposes its rows as typed objects. The table registers itself
 * under ECDefine.TABLENAME_WORKSPACE, and the D_Workspace property looks it up by that same
 * constant, so the cast holds only while both use it.
 */
using System;
using System.Data;

namespace NorviLia
{
    /// <summary>
    /// Typed DataSet of workspacelist.xml: the workspaces of a workspace home.
    /// </summary>
    public class DSWORKSPACE : DataSet
    {
        public DSWORKSPACE()
        {
            DataSetName = "DSWORKSPACE";
            Tables.Add(new D_WorkspaceDataTable());
        }

        public D_WorkspaceDataTable D_Workspace
        {
            get { return (D_WorkspaceDataTable)Tables[ECDefine.TABLENAME_WORKSPACE]; }
        }

        public class D_WorkspaceDataTable : DataTable
        {
            public D_WorkspaceDataTable() : base(ECDefine.TABLENAME_WORKSPACE)
            {
                Columns.Add("iID", typeof(int));
                Columns.Add("szName", typeof(string));
                Columns.Add("dtCreateDate", typeof(DateTime));
            }

            public D_WorkspaceRow NewD_WorkspaceRow() { return (D_WorkspaceRow)NewRow(); }
            public void AddD_WorkspaceRow(D_WorkspaceRow row) { Rows.Add(row); }

            /// <summary>
            /// These overrides make NewRow, Clone and Copy of the table produce D_WorkspaceRow and
            /// D_WorkspaceDataTable, so the casts in NewD_WorkspaceRow and D_Workspace succeed.
            /// </summary>
            protected override Type GetRowType() { return typeof(D_WorkspaceRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new D_WorkspaceRow(builder); }
            protected override DataTable CreateInstance() { return new D_WorkspaceDataTable(); }
        }

        public class D_WorkspaceRow : DataRow
        {
            internal D_WorkspaceRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Each getter casts the cell directly, so reading a column that still holds DBNull, as
            /// in a new row not yet filled, throws InvalidCastException.
            /// </summary>
            public int iID { get { return (int)this["iID"]; } set { this["iID"] = value; } }
            public string szName { get { return (string)this["szName"]; } set { this["szName"] = value; } }
            public DateTime dtCreateDate { get { return (DateTime)this["dtCreateDate"]; } set { this["dtCreateDate"] = value; } }
        }
    }
}
