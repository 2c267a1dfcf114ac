// Stand-in for the Jet OLE DB provider behind System.Data.OleDb (Provider=Microsoft.JET.OLEDB.4.0).
// The NuGet package only works on Windows with the 32-bit Jet engine installed, so these source
// types take its place on this platform. Only what LocalConvertProjectXMLtoMDB and ECXMLDBSupport
// call is here: OleDbConnection, OleDbCommand, OleDbDataAdapter, OleDbCommandBuilder (with the
// OleDbParameter types the builder needs) and OleDbException.
//
// A database is the file named by "data source" in the connection string. It holds a first line
// "STANDIN-OLEDB-DB 1" followed by the tables as DataSet XML with schema, so it never begins with
// '<'. The password is not checked. Statements that run are the forms the callers write:
// SELECT T.* FROM T, DELETE T.* FROM T, CREATE TABLE T(c TEXT, ...), and INSERT INTO T (c, ...)
// VALUES (?, ...) with positional parameters, as OleDbCommandBuilder builds it. Every change is
// written to the file when the statement ends. Real Jet files cannot be read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    /// <summary>
    /// Error raised by the stand-in database engine.
    /// </summary>
    public sealed class OleDbException : DbException
    {
        public OleDbException(string message) : base(message) { }
    }

    /// <summary>
    /// Connection to one database file.
    /// </summary>
    public sealed class OleDbConnection : DbConnection
    {
        internal const string FILE_MAGIC = "STANDIN-OLEDB-DB 1\n";

        private string m_szConnectionString;
        private string m_szDataSource = string.Empty;
        private ConnectionState m_eState = ConnectionState.Closed;
        private DataSet m_dsDatabase;

        public OleDbConnection(string connectionString)
        {
            m_szConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return m_szConnectionString; }
            set { m_szConnectionString = value; }
        }

        public override string Database { get { return string.Empty; } }
        public override string DataSource { get { return m_szDataSource; } }
        public override string ServerVersion { get { return "04.00.0000"; } }
        public override ConnectionState State { get { return m_eState; } }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Open does not check State, so calling it on an open connection reloads the file. The
        /// real OleDbConnection throws InvalidOperationException instead.
        /// </summary>
        public override void Open()
        {
            DbConnectionStringBuilder cBuilder = new DbConnectionStringBuilder();
            cBuilder.ConnectionString = m_szConnectionString;
            // Only the "data source" key is read, and any password in the connection string is
            // ignored. The Jet provider, by contrast, refuses a wrong database password.
            m_szDataSource = Convert.ToString(cBuilder["data source"]);
            m_dsDatabase = Load(m_szDataSource);
            m_eState = ConnectionState.Open;
        }

        public override void Close()
        {
            m_dsDatabase = null;
            m_eState = ConnectionState.Closed;
        }

        /// <summary>
        /// Transactions always throw NotSupportedException in this stub. The real connection starts
        /// a transaction through the provider, and Jet supports them.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotSupportedException();
        }

        protected override DbCommand CreateDbCommand()
        {
            return new OleDbCommand(null, this);
        }

        internal DataSet GetDatabase()
        {
            return m_dsDatabase;
        }

        internal void Save()
        {
            byte[] ucMagic = Encoding.ASCII.GetBytes(FILE_MAGIC);
            using (FileStream fs = new FileStream(m_szDataSource, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                fs.Write(ucMagic, 0, ucMagic.Length);
                m_dsDatabase.WriteXml(fs, XmlWriteMode.WriteSchema);
                fs.Flush(true);
            }
        }

        private static DataSet Load(string szPath)
        {
            byte[] ucData;
            try
            {
                ucData = File.ReadAllBytes(szPath);
            }
            catch (Exception e)
            {
                throw new OleDbException("Could not open the database file '" + szPath + "': " + e.Message);
            }
            byte[] ucMagic = Encoding.ASCII.GetBytes(FILE_MAGIC);
            bool bMatch = ucData.Length >= ucMagic.Length;
            for (int i = 0; bMatch && i < ucMagic.Length; i++)
            {
                bMatch = (ucData[i] == ucMagic[i]);
            }
            if (!bMatch)
            {
                throw new OleDbException("Unrecognized database format '" + szPath + "'.");
            }
            DataSet ds = new DataSet("Database");
            try
            {
                using (MemoryStream ms = new MemoryStream(ucData, ucMagic.Length, ucData.Length - ucMagic.Length))
                {
                    ds.ReadXml(ms, XmlReadMode.ReadSchema);
                }
                ds.AcceptChanges();
            }
            catch (Exception e)
            {
                throw new OleDbException("Unrecognized database format '" + szPath + "': " + e.Message);
            }
            return ds;
        }
    }

    /// <summary>
    /// One SQL statement on a connection.
    /// </summary>
    public sealed class OleDbCommand : DbCommand
    {
        private static readonly Regex s_rxSelect = new Regex(@"^SELECT \w+\.\* FROM (\w+)$");
        private static readonly Regex s_rxDelete = new Regex(@"^DELETE \w+\.\* FROM (\w+);?$");
        private static readonly Regex s_rxCreate = new Regex(@"^CREATE TABLE (\w+)\((.*)\)$");
        private static readonly Regex s_rxInsert = new Regex(@"^INSERT INTO (\w+) \(([^)]*)\) VALUES \([?, ]*\)$");

        private string m_szCommandText;
        private OleDbConnection m_cConnection;
        private DbTransaction m_cTransaction;
        private readonly OleDbParameterCollection m_cParameters = new OleDbParameterCollection();

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            m_szCommandText = cmdText;
            m_cConnection = connection;
        }

        public override string CommandText
        {
            get { return m_szCommandText; }
            set { m_szCommandText = value; }
        }

        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.Both;

        protected override DbConnection DbConnection
        {
            get { return m_cConnection; }
            set { m_cConnection = (OleDbConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection { get { return m_cParameters; } }

        protected override DbTransaction DbTransaction
        {
            get { return m_cTransaction; }
            set { m_cTransaction = value; }
        }

        /// <summary>
        /// Cancel and Prepare do nothing in this stub. The real command passes both to the
        /// provider.
        /// </summary>
        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new OleDbParameter();
        }

        /// <summary>
        /// ExecuteScalar always throws here. The real command returns the first column of the first
        /// row.
        /// </summary>
        public override object ExecuteScalar()
        {
            throw new NotSupportedException();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Match m = s_rxSelect.Match(m_szCommandText);
            if (!m.Success)
            {
                throw new OleDbException("Statement not supported: " + m_szCommandText);
            }
            DataTable dtTable = GetTable(m_cConnection.GetDatabase(), m.Groups[1].Value);
            // Only the "SELECT T.* FROM T" form runs, while Jet accepts full SQL. The reader reads
            // a copy of the table taken at call time, or an empty copy of its columns under
            // SchemaOnly.
            DataTable dtResult = (0 != (behavior & CommandBehavior.SchemaOnly)) ? dtTable.Clone() : dtTable.Copy();
            return dtResult.CreateDataReader();
        }

        public override int ExecuteNonQuery()
        {
            // On a closed connection GetDatabase gives null, and the statement fails with
            // NullReferenceException. The real command throws InvalidOperationException.
            DataSet dsDatabase = m_cConnection.GetDatabase();
            string szText = m_szCommandText;
            int iCount;
            Match m;
            if ((m = s_rxDelete.Match(szText)).Success)
            {
                DataTable dtTable = GetTable(dsDatabase, m.Groups[1].Value);
                iCount = dtTable.Rows.Count;
                dtTable.Rows.Clear();
            }
            else if ((m = s_rxCreate.Match(szText)).Success)
            {
                CreateTable(dsDatabase, m.Groups[1].Value, m.Groups[2].Value);
                iCount = 0;
            }
            else if ((m = s_rxInsert.Match(szText)).Success)
            {
                Insert(GetTable(dsDatabase, m.Groups[1].Value), m.Groups[2].Value);
                iCount = 1;
            }
            else
            {
                throw new OleDbException("Statement not supported: " + szText);
            }
            dsDatabase.AcceptChanges();
            m_cConnection.Save();
            return iCount;
        }

        private static DataTable GetTable(DataSet dsDatabase, string szTable)
        {
            DataTable dtTable = dsDatabase.Tables[szTable];
            if (null == dtTable)
            {
                throw new OleDbException("Cannot find the input table or query '" + szTable + "'.");
            }
            return dtTable;
        }

        // The only CREATE TABLE (ECDefine.MDB_CREATE_DBSECURITYKEY) has TEXT columns only
        private static void CreateTable(DataSet dsDatabase, string szTable, string szColumns)
        {
            DataTable dtTable = new DataTable(szTable);
            foreach (string szColumn in szColumns.Split(','))
            {
                string[] szParts = szColumn.Trim().Split(' ');
                if ("TEXT" != szParts[1])
                {
                    throw new OleDbException("Syntax error in field definition '" + szColumn.Trim() + "'.");
                }
                // TEXT becomes an unbounded string column here. A Jet TEXT column is limited to
                // 255 characters.
                dtTable.Columns.Add(szParts[0], typeof(string));
            }
            dsDatabase.Tables.Add(dtTable);
        }

        // The builder gives one parameter per column, in order, holding the row's value
        private void Insert(DataTable dtTable, string szColumns)
        {
            string[] szNames = szColumns.Split(',');
            DataRow row = dtTable.NewRow();
            for (int i = 0; i < szNames.Length; i++)
            {
                // Values are matched to columns by position only; parameter names, DbType and Size
                // are ignored. If there are fewer parameters than columns, List indexing throws
                // ArgumentOutOfRangeException.
                row[szNames[i].Trim()] = m_cParameters[i].Value;
            }
            dtTable.Rows.Add(row);
        }
    }

    /// <summary>
    /// Reads tables into a DataSet and writes added rows back through the command builder.
    /// </summary>
    public sealed class OleDbDataAdapter : DbDataAdapter
    {
        internal event EventHandler<RowUpdatingEventArgs> RowUpdatingInternal;

        public new OleDbCommand SelectCommand
        {
            get { return (OleDbCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }

        protected override void OnRowUpdating(RowUpdatingEventArgs value)
        {
            EventHandler<RowUpdatingEventArgs> handler = RowUpdatingInternal;
            if (null != handler)
            {
                handler(this, value);
            }
            base.OnRowUpdating(value);
        }
    }

    /// <summary>
    /// Builds the INSERT command of an adapter from its SELECT command.
    /// </summary>
    public sealed class OleDbCommandBuilder : DbCommandBuilder
    {
        public OleDbCommandBuilder(OleDbDataAdapter adapter)
        {
            DataAdapter = adapter;
        }

        /// <summary>
        /// This stub leaves parameter types unset. The real builder copies each column's provider
        /// type and size from the schema.
        /// </summary>
        protected override void ApplyParameterInfo(DbParameter parameter, DataRow datarow, StatementType statementType, bool whereClause)
        {
        }

        protected override string GetParameterName(int parameterOrdinal)
        {
            return "p" + parameterOrdinal.ToString(CultureInfo.InvariantCulture);
        }

        protected override string GetParameterName(string parameterName)
        {
            return parameterName;
        }

        protected override string GetParameterPlaceholder(int parameterOrdinal)
        {
            return "?";
        }

        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            OleDbDataAdapter cAdapter = (OleDbDataAdapter)adapter;
            if (adapter == base.DataAdapter)
            {
                cAdapter.RowUpdatingInternal -= OnRowUpdating;
            }
            else
            {
                cAdapter.RowUpdatingInternal += OnRowUpdating;
            }
        }

        private void OnRowUpdating(object sender, RowUpdatingEventArgs e)
        {
            RowUpdatingHandler(e);
        }
    }

    /// <summary>
    /// Positional parameter of a command.
    /// </summary>
    public sealed class OleDbParameter : DbParameter
    {
        public override DbType DbType { get; set; } = DbType.Object;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = string.Empty;
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.Object;
        }
    }

    /// <summary>
    /// Parameters of a command, in order.
    /// </summary>
    public sealed class OleDbParameterCollection : DbParameterCollection
    {
        private readonly List<OleDbParameter> m_lstItems = new List<OleDbParameter>();

        public override int Count { get { return m_lstItems.Count; } }
        public override object SyncRoot { get { return ((ICollection)m_lstItems).SyncRoot; } }

        public override int Add(object value)
        {
            m_lstItems.Add((OleDbParameter)value);
            return m_lstItems.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
            {
                Add(value);
            }
        }

        public override void Clear() { m_lstItems.Clear(); }
        public override bool Contains(object value) { return m_lstItems.Contains(value as OleDbParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)m_lstItems).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return m_lstItems.GetEnumerator(); }
        public override int IndexOf(object value) { return m_lstItems.IndexOf(value as OleDbParameter); }

        public override int IndexOf(string parameterName)
        {
            // Name lookup here is case-sensitive, whereas the real collection ignores case when
            // matching names.
            return m_lstItems.FindIndex(delegate(OleDbParameter p) { return p.ParameterName == parameterName; });
        }

        public override void Insert(int index, object value) { m_lstItems.Insert(index, (OleDbParameter)value); }
        public override void Remove(object value) { m_lstItems.Remove((OleDbParameter)value); }
        public override void RemoveAt(int index) { m_lstItems.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { m_lstItems.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return m_lstItems[index]; }
        protected override DbParameter GetParameter(string parameterName) { return m_lstItems[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { m_lstItems[index] = (OleDbParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { m_lstItems[IndexOf(parameterName)] = (OleDbParameter)value; }
    }
}
