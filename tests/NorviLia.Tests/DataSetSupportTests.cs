/*
 * Checks three ECDataSetSupport helpers on a DSWORKSPACE. GetID gives the next free ID.
 * GetSelectStr builds a Select filter that still matches a value containing a quote.
 * ExtractDataRow narrows a case-insensitive Select result to the rows whose column equals the
 * value exactly.
 */
using System.Data;
using NorviLia;
using Xunit;

namespace NorviLia.Tests
{
    // IDs and name lookups of every manager rest on these rules.
    public class DataSetSupportTests
    {
        [Fact]
        public void NextIdIsOneInAnEmptyTableAndMaxPlusOneInAFilledOne()
        {
            DSWORKSPACE ds = new DSWORKSPACE();
            // In a table with no rows the next ID is 1.
            Assert.Equal(1, ECDataSetSupport.GetID(ds, ECDefine.TABLENAME_WORKSPACE));

            foreach (int iID in new int[] { 3, 7, 5 })
            {
                DSWORKSPACE.D_WorkspaceRow row = ds.D_Workspace.NewD_WorkspaceRow();
                row.iID = iID;
                row.szName = "W" + iID;
                ds.D_Workspace.AddD_WorkspaceRow(row);
            }
            // The IDs are added out of order, as 3, 7 and 5. The result is the largest ID, 7, plus
            // one, which gives 8. It is not the row count (3) plus one, nor the last ID added (5)
            // plus one.
            Assert.Equal(8, ECDataSetSupport.GetID(ds, ECDefine.TABLENAME_WORKSPACE));
        }

        [Fact]
        public void FilterOnAValueHoldingAQuoteFindsThatRow()
        {
            DSWORKSPACE ds = new DSWORKSPACE();
            DSWORKSPACE.D_WorkspaceRow row = ds.D_Workspace.NewD_WorkspaceRow();
            row.iID = 1;
            row.szName = "O'Neil";
            ds.D_Workspace.AddD_WorkspaceRow(row);

            // DataTable.Select throws on a filter it cannot parse, so this passes only if the
            // filter from GetSelectStr treats the quote in "O'Neil" as part of the value.
            DSWORKSPACE.D_WorkspaceRow[] rows = (DSWORKSPACE.D_WorkspaceRow[])ds.D_Workspace.Select(ECDataSetSupport.GetSelectStr("szName", "O'Neil"));
            Assert.Single(rows);
            Assert.Equal(1, rows[0].iID);
        }

        [Fact]
        public void ExtractDataRowKeepsOnlyExactMatches()
        {
            DSWORKSPACE ds = new DSWORKSPACE();
            // With CaseSensitive off, the Select filter for "work" matches both "work" and "Work",
            // so rowSource holds two rows.
            ds.CaseSensitive = false;
            foreach (string szName in new string[] { "work", "Work", "other" })
            {
                DSWORKSPACE.D_WorkspaceRow row = ds.D_Workspace.NewD_WorkspaceRow();
                row.iID = ds.D_Workspace.Rows.Count + 1;
                row.szName = szName;
                ds.D_Workspace.AddD_WorkspaceRow(row);
            }
            DataRow[] rowSource = ds.D_Workspace.Select(ECDataSetSupport.GetSelectStr("szName", "work"));
            Assert.Equal(2, rowSource.Length);

            DataRow[] rowResult = null;
            // Given the szName column index and "Work", ExtractDataRow keeps only the exact match,
            // the second row added. That row's iID is 2, because iID was Rows.Count + 1 when it
            // was added.
            Assert.True(ECDataSetSupport.ExtractDataRow(ds.D_Workspace.Columns.IndexOf("szName"), "Work", rowSource, ref rowResult));
            Assert.Single(rowResult);
            Assert.Equal(2, (int)rowResult[0]["iID"]);
        }
    }
}
