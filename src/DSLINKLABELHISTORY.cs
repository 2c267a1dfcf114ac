/*
 * Defines a DataSet with one link table, whose rows each join a label ID to a history ID and a
 * project data ID. The table's factory overrides make NewRow, row arrays and clones produce the
 * typed table and row classes.
 */
using System;
using System.Data;

namespace NorviLia
{
    /// <summary>
    /// Typed DataSet of labellink.xml: links from labels to stored histories and project data.
    /// </summary>
    public class DSLINKLABELHISTORY : DataSet
    {
        public DSLINKLABELHISTORY()
        {
            DataSetName = "DSLINKLABELHISTORY";
            Tables.Add(new L_Label_HistoryDataTable());
        }

        public L_Label_HistoryDataTable L_Label_History
        {
            get { return (L_Label_HistoryDataTable)Tables[ECDefine.TABLENAME_LINKLABELHISTORY]; }
        }

        public class L_Label_HistoryDataTable : DataTable
        {
            /// <summary>
            /// None of the three ID columns is a key or marked unique, so nothing here rejects a
            /// duplicate link.
            /// </summary>
            public L_Label_HistoryDataTable() : base(ECDefine.TABLENAME_LINKLABELHISTORY)
            {
                Columns.Add("iLabelID", typeof(int));
                Columns.Add("iHistoryID", typeof(int));
                Columns.Add("iProjectdataID", typeof(int));
            }

            public L_Label_HistoryRow NewL_Label_HistoryRow() { return (L_Label_HistoryRow)NewRow(); }
            public void AddL_Label_HistoryRow(L_Label_HistoryRow row) { Rows.Add(row); }

            protected override Type GetRowType() { return typeof(L_Label_HistoryRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new L_Label_HistoryRow(builder); }
            protected override DataTable CreateInstance() { return new L_Label_HistoryDataTable(); }
        }

        public class L_Label_HistoryRow : DataRow
        {
            internal L_Label_HistoryRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Each property casts the stored object, so a column left as DBNull throws
            /// InvalidCastException when it is read.
            /// </summary>
            public int iLabelID { get { return (int)this["iLabelID"]; } set { this["iLabelID"] = value; } }
            public int iHistoryID { get { return (int)this["iHistoryID"]; } set { this["iHistoryID"] = value; } }
            public int iProjectdataID { get { return (int)this["iProjectdataID"]; } set { this["iProjectdataID"] = value; } }
        }
    }
}
