/*
 * Defines a DataSet with one table of project data entries. Each entry has an ID, a name, a
 * structured-storage flag, a creator ID, five product and folder fields whose column names are
 * ECDefine constants, and a scrap flag. Typed table and row classes come with factory overrides so
 * created, listed and cloned rows and tables keep their typed classes.
 */
using System;
using System.Data;

namespace NorviLia
{
    /// <summary>
    /// Typed DataSet of projectdatalist.xml: the project data of a project.
    /// </summary>
    public class DSPROJECTDATA : DataSet
    {
        public DSPROJECTDATA()
        {
            DataSetName = "DSPROJECTDATA";
            Tables.Add(new D_ProjectdataDataTable());
        }

        public D_ProjectdataDataTable D_Projectdata
        {
            get { return (D_ProjectdataDataTable)Tables[ECDefine.TABLENAME_PROJECTDATA]; }
        }

        public class D_ProjectdataDataTable : DataTable
        {
            public D_ProjectdataDataTable() : base(ECDefine.TABLENAME_PROJECTDATA)
            {
                Columns.Add("iID", typeof(int));
                Columns.Add("szName", typeof(string));
                Columns.Add("bStructuredStorage", typeof(bool));
                Columns.Add("iCreaterID", typeof(int));
                // These five column names come from ECDefine constants, and the row properties
                // below index by the same constants. Changing a constant therefore renames both
                // the column and its XML element together.
                Columns.Add(ECDefine.PRODUCTTYPE, typeof(byte));
                Columns.Add(ECDefine.FOLDERTYPE, typeof(byte));
                // The typed getters unbox with exact casts to byte and uint, which match these
                // column types. Changing a column's type here without changing its property cast
                // makes reads throw InvalidCastException.
                Columns.Add(ECDefine.FOLDERNO, typeof(uint));
                Columns.Add(ECDefine.RESERVE, typeof(byte));
                Columns.Add(ECDefine.FILETYPE, typeof(byte));
                Columns.Add("bScrapFlag", typeof(bool));
            }

            public D_ProjectdataRow NewD_ProjectdataRow() { return (D_ProjectdataRow)NewRow(); }
            public void AddD_ProjectdataRow(D_ProjectdataRow row) { Rows.Add(row); }

            protected override Type GetRowType() { return typeof(D_ProjectdataRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new D_ProjectdataRow(builder); }
            protected override DataTable CreateInstance() { return new D_ProjectdataDataTable(); }
        }

        public class D_ProjectdataRow : DataRow
        {
            internal D_ProjectdataRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// This row has no IsNull helpers, so reading any column left as DBNull throws
            /// InvalidCastException.
            /// </summary>
            public int iID { get { return (int)this["iID"]; } set { this["iID"] = value; } }
            public string szName { get { return (string)this["szName"]; } set { this["szName"] = value; } }
            public bool bStructuredStorage { get { return (bool)this["bStructuredStorage"]; } set { this["bStructuredStorage"] = value; } }
            public int iCreaterID { get { return (int)this["iCreaterID"]; } set { this["iCreaterID"] = value; } }
            public byte ucProductType { get { return (byte)this[ECDefine.PRODUCTTYPE]; } set { this[ECDefine.PRODUCTTYPE] = value; } }
            public byte ucFolderType { get { return (byte)this[ECDefine.FOLDERTYPE]; } set { this[ECDefine.FOLDERTYPE] = value; } }
            public uint uiFolderNo { get { return (uint)this[ECDefine.FOLDERNO]; } set { this[ECDefine.FOLDERNO] = value; } }
            public byte ucReserve { get { return (byte)this[ECDefine.RESERVE]; } set { this[ECDefine.RESERVE] = value; } }
            public byte ucFileType { get { return (byte)this[ECDefine.FILETYPE]; } set { this[ECDefine.FILETYPE] = value; } }
            public bool bScrapFlag { get { return (bool)this["bScrapFlag"]; } set { this["bScrapFlag"] = value; } }
        }
    }
}
