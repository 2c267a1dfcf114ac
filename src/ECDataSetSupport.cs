using System;
using System.Data;
using System.Globalization;

namespace NorviLia
{
    /// <summary>
    /// Filter strings, new IDs and exact name matching for the typed DataSets.
    /// </summary>
    public static class ECDataSetSupport
    {
        // Whole filters, and a suffix that is appended to a non-empty filter.
        public const string SCRAP_TRUE = "bScrapFlag = true";
        public const string SCRAP_FALSE = "bScrapFlag = false";
        public const string SCRAP_FALSE_AND = " AND bScrapFlag = false";

        private const string IDCOLUMN = "iID";

        public static string GetSelectStr(string szColumn, string szValue)
        {
            return szColumn + " = '" + szValue.Replace("'", "''") + "'";
        }

        public static string GetSelectStr(string szColumn, int iValue)
        {
            return szColumn + " = " + iValue.ToString(CultureInfo.InvariantCulture);
        }

        public static string GetSelectStr(string szColumn, uint uiValue)
        {
            return szColumn + " = " + uiValue.ToString(CultureInfo.InvariantCulture);
        }

        public static string GetSelectStr(string szColumn, bool bValue)
        {
            return szColumn + " = " + (bValue ? "true" : "false");
        }

        /// <summary>
        /// Next iID of the table: the largest iID (deleted rows included) plus 1, 1 for an empty
        /// table. -1 when the table or its iID column is missing or the largest iID is int.MaxValue.
        /// </summary>
        public static int GetID(DataSet ds, string szTableName)
        {
            DataTable table = ds.Tables[szTableName];
            if (table == null || !table.Columns.Contains(IDCOLUMN))
            {
                return -1;
            }

            long lMax = 0;
            foreach (DataRow row in table.Rows)
            {
                object oValue = (row.RowState == DataRowState.Deleted) ? row[IDCOLUMN, DataRowVersion.Original] : row[IDCOLUMN];
                if (oValue is DBNull)
                {
                    continue;
                }
                long lValue = Convert.ToInt64(oValue, CultureInfo.InvariantCulture);
                if (lMax < lValue)
                {
                    lMax = lValue;
                }
            }
            if (ECDefine.MAXID <= lMax)
            {
                return -1;
            }

            return (int)(lMax + 1);
        }

        /// <summary>
        /// Keeps the rows whose column iColumn equals szValue exactly (ordinal, case-sensitive),
        /// in their order. false when the result cannot be built.
        /// </summary>
        public static bool ExtractDataRow(int iColumn, string szValue, DataRow[] rowSource, ref DataRow[] rowResult)
        {
            try
            {
                DataRow[] rowMatch = new DataRow[rowSource.Length];
                int iCount = 0;
                foreach (DataRow row in rowSource)
                {
                    if (!row.IsNull(iColumn) && String.Equals(row[iColumn].ToString(), szValue, StringComparison.Ordinal))
                    {
                        rowMatch[iCount++] = row;
                    }
                }
                Array.Resize(ref rowMatch, iCount);
                rowResult = rowMatch;
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
