/*
 * Defines a DataSet with one table of projects, each with an ID, name, project attribute ID and
 * user-management flag. Typed table and row classes come with overrides that make created, listed
 * and cloned rows and tables the typed ones.
 */
using System;
using System.Data;

namespace NorviLia
{
    /// <summary>
    /// Typed DataSet of projectlist.xml: the projects of a workspace.
    /// </summary>
    public class DSPROJECT : DataSet
    {
        public DSPROJECT()
        {
            DataSetName = "DSPROJECT";
            Tables.Add(new D_ProjectDataTable());
        }

        public D_ProjectDataTable D_Project
        {
            get { return (D_ProjectDataTable)Tables[ECDefine.TABLENAME_PROJECT]; }
        }

        public class D_ProjectDataTable : DataTable
        {
            public D_ProjectDataTable() : base(ECDefine.TABLENAME_PROJECT)
            {
                // iID is not declared a primary key, and no column is unique, so the table itself
                // accepts two projects with the same ID or name.
                Columns.Add("iID", typeof(int));
                Columns.Add("szName", typeof(string));
                Columns.Add("iProjectAttributeID", typeof(int));
                Columns.Add("bUserManage", typeof(bool));
            }

            public D_ProjectRow NewD_ProjectRow() { return (D_ProjectRow)NewRow(); }
            public void AddD_ProjectRow(D_ProjectRow row) { Rows.Add(row); }

            protected override Type GetRowType() { return typeof(D_ProjectRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new D_ProjectRow(builder); }
            protected override DataTable CreateInstance() { return new D_ProjectDataTable(); }
        }

        public class D_ProjectRow : DataRow
        {
            internal D_ProjectRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Getters cast without checking for DBNull, and there are no IsNull helpers, so
            /// reading an unset column throws InvalidCastException.
            /// </summary>
            public int iID { get { return (int)this["iID"]; } set { this["iID"] = value; } }
            public string szName { get { return (string)this["szName"]; } set { this["szName"] = value; } }
            public int iProjectAttributeID { get { return (int)this["iProjectAttributeID"]; } set { this["iProjectAttributeID"] = value; } }
            public bool bUserManage { get { return (bool)this["bUserManage"]; } set { this["bUserManage"] = value; } }
        }
    }
}
