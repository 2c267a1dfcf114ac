/*
 * Defines a DataSet with one table of labels, each with an ID, name, comment, editor ID and
 * creation time. Typed table and row classes come with factory overrides that keep every created,
 * listed or cloned row and table typed.
 */
using System;
using System.Data;

namespace NorviLia
{
    /// <summary>
    /// Typed DataSet of label.xml: the labels of a project.
    /// </summary>
    public class DSLABEL : DataSet
    {
        public DSLABEL()
        {
            DataSetName = "DSLABEL";
            Tables.Add(new D_LabelDataTable());
        }

        public D_LabelDataTable D_Label
        {
            // Returns the table added in the constructor by looking it up under the same name
            // constant; the cast gives null if that table has been removed.
            get { return (D_LabelDataTable)Tables[ECDefine.TABLENAME_LABEL]; }
        }

        public class D_LabelDataTable : DataTable
        {
            public D_LabelDataTable() : base(ECDefine.TABLENAME_LABEL)
            {
                Columns.Add("iID", typeof(int));
                Columns.Add("szName", typeof(string));
                Columns.Add("szComment", typeof(string));
                Columns.Add("iEditor", typeof(int));
                Columns.Add("dtCreateDate", typeof(DateTime));
            }

            public D_LabelRow NewD_LabelRow() { return (D_LabelRow)NewRow(); }
            public void AddD_LabelRow(D_LabelRow row) { Rows.Add(row); }

            protected override Type GetRowType() { return typeof(D_LabelRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new D_LabelRow(builder); }
            protected override DataTable CreateInstance() { return new D_LabelDataTable(); }
        }

        public class D_LabelRow : DataRow
        {
            internal D_LabelRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Getters cast the stored value without a null check, and this row class has no IsNull
            /// helpers, so reading an unassigned column throws InvalidCastException.
            /// </summary>
            public int iID { get { return (int)this["iID"]; } set { this["iID"] = value; } }
            public string szName { get { return (string)this["szName"]; } set { this["szName"] = value; } }
            public string szComment { get { return (string)this["szComment"]; } set { this["szComment"] = value; } }
            public int iEditor { get { return (int)this["iEditor"]; } set { this["iEditor"] = value; } }
            public DateTime dtCreateDate { get { return (DateTime)this["dtCreateDate"]; } set { this["dtCreateDate"] = value; } }
        }
    }
}
