/*
 * Defines a DataSet with one table of checkout entries, each pairing a project data ID with a user
 * ID and a checkout time. The table class overrides the DataTable factory hooks so that NewRow,
 * row arrays and table clones all produce the typed classes, and the row class exposes each column
 * as a cast property.
 */
using System;
using System.Data;

namespace NorviLia
{
    /// <summary>
    /// Typed DataSet of checkout.xml: the checked-out project data and who holds them.
    /// </summary>
    public class DSCHECKOUT : DataSet
    {
        public DSCHECKOUT()
        {
            DataSetName = "DSCHECKOUT";
            Tables.Add(new L_CheckoutDataTable());
        }

        public L_CheckoutDataTable L_Checkout
        {
            // The lookup uses the same name constant the table's constructor passes to its base,
            // so it finds the table added in the constructor; the cast gives null if no table by
            // that name is present.
            get { return (L_CheckoutDataTable)Tables[ECDefine.TABLENAME_CHECKOUT]; }
        }

        public class L_CheckoutDataTable : DataTable
        {
            public L_CheckoutDataTable() : base(ECDefine.TABLENAME_CHECKOUT)
            {
                Columns.Add("iProjectdataID", typeof(int));
                Columns.Add("iUserID", typeof(int));
                Columns.Add("dtCheckoutDate", typeof(DateTime));
            }

            public L_CheckoutRow NewL_CheckoutRow() { return (L_CheckoutRow)NewRow(); }
            public void AddL_CheckoutRow(L_CheckoutRow row) { Rows.Add(row); }

            protected override Type GetRowType() { return typeof(L_CheckoutRow); }
            /// <summary>
            /// NewRow goes through this override, which is why the cast in NewL_CheckoutRow
            /// succeeds.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new L_CheckoutRow(builder); }
            protected override DataTable CreateInstance() { return new L_CheckoutDataTable(); }
        }

        public class L_CheckoutRow : DataRow
        {
            internal L_CheckoutRow(DataRowBuilder builder) : base(builder) { }

            public int iProjectdataID { get { return (int)this["iProjectdataID"]; } set { this["iProjectdataID"] = value; } }
            public int iUserID { get { return (int)this["iUserID"]; } set { this["iUserID"] = value; } }
            public DateTime dtCheckoutDate { get { return (DateTime)this["dtCheckoutDate"]; } set { this["dtCheckoutDate"] = value; } }
        }
    }
}
