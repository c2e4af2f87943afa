using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace BaseClass.Data
{
    /// <summary>
    /// Class. 資料庫操作處理
    /// </summary>
    public class DB : IDisposable
    {
        #region 建構/解構式

        /// <summary>
        /// 建構式
        /// </summary>
        public DB()
        {
            this.ConnectionString = "";
            // The default invariant name selects the SQL Server client. Every GetFactory call in
            // this class resolves ProviderName again, so it must name a provider registered with
            // DbProviderFactories at the time of the call.
            this.ProviderName = "System.Data.SqlClient";
            // Seconds given to each command's CommandTimeout and to bulk-copy timeouts. It is
            // never set on a connection, so opening a connection uses the connection string's own
            // timeout.
            this.Timeout = 120;
            // Connectable only gates OpenDB. GetDataReader, DatabaseName and the backup and
            // restore methods open their own connections without checking it.
            this.Connectable = true;
        }

        /// <summary>
        /// 建構式
        /// </summary>
        public DB(string connectionString)
            : this()
        {
            // A connection string with exactly one '@' is split there, and the tail is read as a
            // switch. "Server=a;Database=b@N" gives ConnectionString "Server=a;Database=b" and
            // Connectable false, because "n" is compared case-insensitively; a tail of "y" or
            // anything else leaves it true. With no '@', or with two or more, the whole string is
            // kept and Connectable stays true.
            if (connectionString.Split('@').Length == 2)
            {
                this.ConnectionString = connectionString.Split('@')[0];
                this.Connectable = connectionString.Split('@')[1].ToLower() != "n";
            }
            else
            {
                this.ConnectionString = connectionString;
                this.Connectable = true;
            }
        }

        /// <summary>
        /// 解構式
        /// </summary>
        ~DB()
        {
            // The finalizer and Dispose both only roll back an open explicit transaction; they
            // close the connection only through that rollback path, so a connection left open
            // outside a transaction is not closed here. In the finalizer the transaction or its
            // connection may already be finalized, and an exception thrown from a finalizer ends
            // the process, so a failed rollback is dropped.
            try
            {
                this.RollbackTrans();
            }
            catch
            {
            }
        }

        #endregion 建構/解構式

        #region Members

        /// <summary>
        /// Created by the first OpenDB and kept for the object's life. CloseDB only closes it, so
        /// later calls reopen the same object with the connection string it was given at creation,
        /// and a later change to ConnectionString does not reach it.
        /// </summary>
        DbConnection m_Connection;
        /// <summary>
        /// Set only by BeginTrans and cleared only by DisposeTrans. Commands that are handed this
        /// field while it is null run with no transaction.
        /// </summary>
        DbTransaction m_Transaction;
        /// <summary>
        /// True means each call manages its own transaction and CloseDB closes the connection after
        /// it. BeginTrans sets it false, and CommitTrans or RollbackTrans set it back before
        /// disposing the transaction.
        /// </summary>
        bool m_AutoTransaction = true;

        #endregion Members

        public delegate void ErrorEventHandler(object sender, DBEventArgs e);

        /// <summary>
        /// Raised from catch blocks with the operation's name, the exception and, where the method
        /// has them, the command and parameters that failed. With no handler attached, a failure is
        /// visible only through Exception and the return value.
        /// </summary>
        public event ErrorEventHandler Error;

        #region Property

        /// <summary>
        /// 影響行數
        /// </summary>
        public int AffectedRows { get; private set; }

        /// <summary>
        /// 連線字串
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// 提供者
        /// </summary>
        public string ProviderName { get; set; }

        /// <summary>
        /// 連線逾時時間(秒)
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// 可否連線資料庫
        /// </summary>
        public bool Connectable { get; set; }

        /// <summary>
        /// 錯誤物件
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// 資料庫名稱
        /// </summary>
        public string DatabaseName
        {
            // Each read opens and disposes a separate connection built from the current
            // ConnectionString, ignoring Connectable and the shared connection. Any failure to
            // open is thrown to the caller rather than reported through Error.
            get
            {
                using (DbConnection _connection = System.Data.Common.DbProviderFactories.GetFactory(this.ProviderName).CreateConnection())
                {
                    _connection.ConnectionString = this.ConnectionString;
                    _connection.Open();
                    return _connection.Database;
                }
            }
        }

        #endregion Property

        #region 靜態方法 - 建立DB方法

        /// <summary>
        /// 從web.config取得DB設定並建立DB物件
        /// </summary>
        public static DB CreateDB(string systemId)
        {
            // An unknown name gives a null settings entry, which makes the overload below return
            // null rather than throw.
            ConnectionStringSettings cg = ConfigurationManager.ConnectionStrings[systemId];

            return DB.CreateDB(cg);
        }

        /// <summary>
        /// 依 Configuration.ConnectionStringSettings 物件 建立DB物件
        /// </summary>
        public static DB CreateDB(ConnectionStringSettings cg)
        {
            DB db = null;

            if (cg != null)
            {
                db = new DB();
                db.ProviderName = cg.ProviderName;
                // Config entries use "|||" as the switch separator instead of the constructor's
                // '@'. "Data Source=a|||n" yields Connectable false, while a string with no
                // separator, or with two or more, is kept whole and leaves Connectable true. The
                // entry's provider name replaces the default one.
                if (cg.ConnectionString.Split(new string[] { "|||" }, StringSplitOptions.None).Length == 2)
                {
                    db.ConnectionString = cg.ConnectionString.Split(new string[] { "|||" }, StringSplitOptions.None)[0];
                    db.Connectable = cg.ConnectionString.Split(new string[] { "|||" }, StringSplitOptions.None)[1].ToLower() != "n";
                }
                else
                {
                    db.ConnectionString = cg.ConnectionString;
                    db.Connectable = true;
                }
            }

            return db;
        }

        #endregion

        #region 靜態方法 - 轉字串方法

        /// <summary>
        /// 轉換為CreateType語法
        /// </summary>
        /// <param name="tableName">表名稱</param>
        /// <returns>CreateType語法</returns>
        public string ConvCreateTypeString(string tableName)
        {
            // Reads the column list of the named user table from the legacy catalog views and
            // turns it into a "create type <name> as Table(...)" statement; the type carries the
            // table's own name. An empty string comes back when the query fails or the table has
            // no columns. Because the query goes through GetDataTable, it joins an explicit
            // transaction if one is open.
            string txt_CreateType = "";
            DataTable dt = new DataTable();
            DBParams param = new DBParams();

            string strSql = "";
            strSql += " select ";
            strSql += " syscolumns.name as 'COLUMN',";
            strSql += " systypes.name as 'TYPE',";
            strSql += " syscolumns.length as 'LENGTH',";
            strSql += " syscolumns.xprec as 'PREC',";
            strSql += " syscolumns.xscale as 'SCALE',";
            // A column is flagged 'Y' when it belongs to the index with indid 1, which in SQL
            // Server is the clustered index. Those columns, in column order, form the primary key
            // clause of the generated type.
            strSql += " (case (select count(*) from sysindexkeys where sysindexkeys.id=sysobjects.id and sysindexkeys.indid=1 and sysindexkeys.colid=syscolumns.colid) when 1 then 'Y' else '' end)  as 'KEY',";
            strSql += " (case syscolumns.isnullable when 0 then 'not null' else 'null' end) as 'NULLABLE'";
            strSql += " from syscolumns,sysobjects,systypes";
            strSql += " where sysobjects.id = syscolumns.id";
            strSql += " and syscolumns.xtype = systypes.xtype";
            strSql += " and sysobjects.xtype = 'U'"; //U代表表，V代表视图，…
            strSql += " and systypes.name !='sysname'";//系统表内部数据类型
            // Only the table name is bound as a parameter. sysobjects.xtype 'U' limits the match
            // to user tables, so a view of that name yields no rows and an empty result.
            strSql += " and sysobjects.name =@OBJNAME";
            strSql += " order by syscolumns.colorder";

            param.Add(new DBParam("@OBJNAME", tableName));

            if (GetDataTable(ref dt, strSql, param.ToArray()))
            {
                if (dt.Rows.Count > 0)
                {
                    txt_CreateType += " create type " + tableName + " as Table( ";

                    int iTemp = 0;
                    string txt_PK = "";
                    foreach (DataRow dr in dt.Rows)
                    {
                        // The first key column opens ", primary key (" and later ones append
                        // ",name". The closing parenthesis is added after the loop, so key columns
                        // id and code produce ", primary key (id,code" here and ", primary key
                        // (id,code)" at the end.
                        if (dr["KEY"].ToString() == "Y")
                        {
                            if (txt_PK == "")
                                txt_PK += ", primary key (" + dr["COLUMN"].ToString();
                            else
                                txt_PK += "," + dr["COLUMN"].ToString();
                        }

                        string txt_Type = "";
                        // Types without a size are copied as they are. decimal and numeric take
                        // precision and scale, e.g. decimal(18,2). datetime2, time and
                        // datetimeoffset take only the scale, e.g. datetime2(7). Every unlisted
                        // type, such as varchar or varbinary, takes the raw byte length, with -1
                        // written as max.
                        switch (dr["TYPE"].ToString())
                        {
                            case "int":
                            case "integer":
                            case "bigint":
                            case "datetime":
                            case "text":
                            case "bit":
                            case "tinyint":
                            case "smallint":
                            case "float":
                            case "real":
                            case "money":
                            case "smallmoney":
                            case "date":
                            case "smalldatetime":
                            case "ntext":
                            case "image":
                            case "uniqueidentifier":
                            case "xml":
                                txt_Type = dr["TYPE"].ToString();
                                break;
                            case "decimal":
                            case "numeric":
                                txt_Type = dr["TYPE"].ToString() + "(" + dr["PREC"].ToString() + "," + dr["SCALE"].ToString() + ")";
                                break;
                            case "datetime2":
                            case "time":
                            case "datetimeoffset":
                                txt_Type = dr["TYPE"].ToString() + "(" + dr["SCALE"].ToString() + ")";
                                break;
                            case "nvarchar":
                            case "nchar":
                                // syscolumns.length 為位元組數，一個字元兩個位元組；-1 為 max
                                txt_Type = dr["TYPE"].ToString() + "(" + (dr["LENGTH"].ToString() == "-1" ? "max" : (System.Convert.ToInt32(dr["LENGTH"]) / 2).ToString()) + ")";
                                break;
                            default:
                                txt_Type = dr["TYPE"].ToString() + "(" + (dr["LENGTH"].ToString() == "-1" ? "max" : dr["LENGTH"].ToString()) + ")";
                                break;
                        }

                        // iTemp only tells the first column apart, so that every later column is
                        // preceded by " , ".
                        if (iTemp == 0)
                        {
                            txt_CreateType += dr["COLUMN"].ToString() + " " + txt_Type + " " + dr["NULLABLE"].ToString();
                        }
                        else
                        {
                            txt_CreateType += " , " + dr["COLUMN"].ToString() + " " + txt_Type + " " + dr["NULLABLE"].ToString();
                        }
                        iTemp++;
                    }


                    // A table T with a key column id int and a nullable column name nvarchar(50)
                    // ends as " create type T as Table( id int not null , name nvarchar(50) null,
                    // primary key (id) ); ". With no flagged column, the clause is left out.
                    txt_CreateType += ((txt_PK.Contains("primary")) ? txt_PK + ")" : "") + " ); ";
                }
            }

            return txt_CreateType;
        }

        /// <summary>
        /// 轉換insert語法
        /// </summary>
        /// <param name="tableName">表名稱</param>
        /// <param name="table">來源資料表</param>
        /// <returns>insert語法</returns>
        public static string ConvInsertString(string tableName, DataTable table)
        {
            // Produces one literal INSERT statement per row, each ending in CRLF, with the column
            // list built once from the table's columns in order. A null table, or a table without
            // rows, yields an empty string.
            StringBuilder sb = new StringBuilder();

            if (table != null)
            {
                string tempColumns = "";
                bool firstTime = true;

                foreach (DataColumn dc in table.Columns)
                {
                    if (!firstTime)
                    {
                        tempColumns += ", ";
                    }
                    tempColumns += dc.ColumnName;
                    firstTime = false;
                }

                foreach (DataRow dr in table.Rows)
                {
                    sb.Append("insert into ").Append(tableName);
                    sb.Append(" (").Append(tempColumns).Append(") values (");
                    firstTime = true;
                    foreach (DataColumn dc in table.Columns)
                    {
                        if (!firstTime)
                        {
                            sb.Append(", ");
                        }

                        // Int32 and Decimal columns are written unquoted, and DateTime values are
                        // wrapped in single quotes. Every other type, Int64, Double and Boolean
                        // included, is written as quoted ToString text with single quotes doubled,
                        // so O'Neil becomes 'O''Neil' and a DBNull becomes ''.
                        switch (dc.DataType.Name)
                        {
                            case "Integer":
                            case "Int32":
                            case "Decimal":
                                sb.Append(Convert.NullToZero(dr[dc.ColumnName]).ToString());
                                break;
                            case "DateTime":
                                sb.Append("'").Append(Convert.ConvDateTimeString(dr[dc.ColumnName])).Append("'");
                                break;
                            default:
                                sb.Append("'").Append(dr[dc.ColumnName].ToString().Replace("'", "''")).Append("'");
                                break;
                        }
                        firstTime = false;
                    }
                    sb.Append(")").Append("\r\n");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 單語法 轉成文字
        /// </summary>
        /// <param name="strSql">SQL指令</param>
        /// <param name="parameters">Parameters</param>
        public static string ConvString(string strSql, DBParam[] parameters)
        {
            // Both single-command overloads funnel into the DBCmds overload, so one formatter
            // defines the layout.
            return ConvString(new DBCmd(strSql, parameters));
        }

        /// <summary>
        /// 單語法 轉成文字
        /// </summary>
        /// <param name="SqlCmd">DhCmd</param>
        public static string ConvString(DBCmd SqlCmd)
        {
            return ConvString(new DBCmds() { SqlCmd });
        }

        /// <summary>
        /// 多語法 轉成文字
        /// </summary>
        /// <param name="SqlCmds">DhCmd</param>
        public static string ConvString(DBCmds SqlCmds)
        {
            // For each command the block is "SqlString：", the command text and a blank line,
            // followed by that command's parameter block. The colon in both headers is the
            // full-width character.
            StringBuilder sb = new StringBuilder();

            foreach (DBCmd DhCmd in SqlCmds)
            {
                sb.Append("SqlString：\r\n" + DhCmd.Command + "\r\n\r\n");
                sb.Append(ConvString(DhCmd.Parameters));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Parameters 轉換成文字
        /// </summary>
        /// <param name="parameters">Parameters</param>
        public static string ConvString(DBParam[] parameters)
        {
            // A null array gives an empty string, and null entries are skipped. Each parameter
            // line reads like "Name:@id\tType:System.Int32\tValue:5"; the block is prefixed with
            // "SqlParam：" and ends with an empty line.
            if (parameters == null)
            {
                return "";
            }
            else
            {
                StringBuilder sb = new StringBuilder();

                foreach (DBParam parameter in parameters)
                {
                    if (parameter != null)
                    {
                        sb.Append("Name:" + parameter.Name + "\t");
                        sb.Append("Type:" + parameter.Value.GetType().ToString() + "\t");
                        sb.Append("Value:" + parameter.Value.ToString() + "\r\n");
                    }
                }

                return "SqlParam：\r\n" + sb.ToString() + "\r\n";
            }
        }

        /// <summary>
        /// datatable 結構 轉成文字
        /// </summary>
        public static string ConvTTX(DataTable table)
        {
            // Writes one line per column: the name, a tab, and a type word. String adds a tab and
            // MaxLength, which is -1 when no limit is set; Int32 becomes Long; Double and Decimal
            // become Number; DateTime stays DateTime; anything else is written as "無". A string
            // column Name of length 50 gives "Name\tString\t50", and a null table gives an empty
            // string.
            StringBuilder sb = new StringBuilder();
            #region DataTable規格回傳TTX格式
            if (table != null)
            {
                foreach (DataColumn dc in table.Columns)
                {
                    sb.Append(dc.ColumnName + "\t");
                    switch (dc.DataType.Name)
                    {
                        case "String":
                            sb.Append("String\t" + dc.MaxLength.ToString());
                            break;
                        case "Int32":
                        case "Integer":
                            sb.Append("Long");
                            break;
                        case "Double":
                        case "Decimal":
                            sb.Append("Number");
                            break;
                        case "DateTime":
                            sb.Append("DateTime");
                            break;
                        default:
                            sb.Append("無");
                            break;
                    }
                    sb.Append("\r\n");
                }
            }
            #endregion
            return sb.ToString();
        }

        #endregion 靜態方法 - 轉字串方法

        #region DB私有方法

        /// <summary>
        /// Implemented explicitly, so it is reachable only through an IDisposable reference, such
        /// as a using block, and not as a plain method call on DB.
        /// </summary>
        void IDisposable.Dispose()
        {
            RollbackTrans();
        }

        /// <summary>
        /// Throws when Connectable is false, and every caller catches that and reports it through
        /// Exception and Error. The shared connection is created once and reopened when closed; a
        /// call while it is already open reuses it as it is.
        /// </summary>
        void OpenDB()
        {
            if (Connectable == false)
            {
                throw new Exception("無法連線");
            }

            #region 使用AutoTransaction才能在讀取時開起新的連線
            // 如果非交易
            if (m_Connection == null)
            {
                // The factory is looked up by ProviderName only when the shared connection is
                // first created, so later changes to ProviderName do not affect it.
                m_Connection = DbProviderFactories.GetFactory(this.ProviderName).CreateConnection();
                m_Connection.ConnectionString = this.ConnectionString;
                m_Connection.Open();
            }
            #endregion
            if (m_Connection.State != ConnectionState.Open)
            {
                m_Connection.Open();
            }
        }

        void CloseDB()
        {
            // Inside an explicit transaction this does nothing. That is what keeps the connection,
            // and the transaction bound to it, alive between calls.
            if (m_AutoTransaction)
            {
                if (m_Connection != null && m_Connection.State == ConnectionState.Open)
                {
                    m_Connection.Close();
                }
            }
        }

        /// <summary>
        /// A call while a transaction is already open is ignored, so transactions do not nest. A
        /// failure is not thrown: Exception is set, Error is raised and the mode stays automatic,
        /// so later calls run in their own transactions.
        /// </summary>
        public void BeginTrans()
        {
            if (m_Transaction == null)
            {
                try
                {
                    OpenDB();
                    m_Transaction = m_Connection.BeginTransaction();
                    m_AutoTransaction = false;
                }
                catch (Exception ex)
                {
                    this.Exception = ex;

                    if (this.Error != null)
                    {
                        this.Error(this, new DBEventArgs("BeginTrans", ex, null));
                    }
                }
            }
        }

        /// <summary>
        /// Outside an explicit transaction the call does nothing.
        /// </summary>
        public void CommitTrans()
        {
            // Mode is reset before committing; if Commit throws, the transaction is still disposed
            // and the connection closed before the exception reaches the caller.
            if (m_AutoTransaction == false)
            {
                m_AutoTransaction = true;

                if (m_Transaction != null)
                {
                    try
                    {
                        m_Transaction.Commit();
                    }
                    finally
                    {
                        DisposeTrans();
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing outside an explicit transaction. The execute and query methods call it from
        /// their catch blocks, so any failed call made after BeginTrans discards all work done
        /// since then and closes the connection. If Rollback itself throws, the exception leaves
        /// here before DisposeTrans runs.
        /// </summary>
        public void RollbackTrans()
        {
            if (m_AutoTransaction == false)
            {
                m_AutoTransaction = true;

                if (m_Transaction != null)
                {
                    m_Transaction.Rollback();
                    DisposeTrans();
                }
            }
        }

        /// <summary>
        /// Callers set m_AutoTransaction back to true before calling this, which is what lets
        /// CloseDB actually close the connection. Clearing m_Transaction lets the next BeginTrans
        /// start a new transaction.
        /// </summary>
        private void DisposeTrans()
        {
            if (m_Transaction != null)
            {
                m_Transaction.Dispose();
                m_Transaction = null;
            }
            CloseDB();
        }

        /// <summary>
        /// The returned command is not bound to any transaction; each caller sets Transaction
        /// itself. Leading and trailing whitespace is trimmed from the text.
        /// </summary>
        private DbCommand CreateCommand(DbConnection connection, string strSql, DBParam[] parameters)
        {
            DbCommand cmd = connection.CreateCommand();
            cmd.CommandText = strSql.Trim();
            cmd.CommandTimeout = this.Timeout;
            CreateParameters(cmd, parameters);

            return cmd;
        }

        private void CreateParameters(DbCommand command, DBParam[] parameters)
        {
            // Clearing first matters when ExecuteSQL reuses one command object for a list, so one
            // statement's parameters never carry into the next.
            command.Parameters.Clear();

            if (parameters != null)
            {
                DbProviderFactory factory = DbProviderFactories.GetFactory(ProviderName);
                foreach (DBParam parameter in parameters)
                {
                    if (parameter != null)
                    {
                        DbParameter Param = factory.CreateParameter();
                        Param.ParameterName = parameter.Name;
                        Param.Value = parameter.Value;

                        // DbType.AnsiString is the enum's zero value. When a parameter carries it,
                        // the type is picked from the value's runtime type instead (Int32, Double
                        // or Decimal), and any other value, strings included, leaves the provider
                        // to infer the type from Value.
                        if (parameter.DbType != DbType.AnsiString)
                        {
                            Param.DbType = parameter.DbType;
                        }
                        else
                        {
                            switch (parameter.Value.GetType().Name)
                            {
                                case "Int32":
                                    Param.DbType = DbType.Int32;
                                    break;
                                case "Double":
                                    Param.DbType = DbType.Double;
                                    break;
                                case "Decimal":
                                    Param.DbType = DbType.Decimal;
                                    break;
                                default:
                                    break;
                            }
                        }
                        command.Parameters.Add(Param);
                    }
                }
            }
        }

        #endregion DB私有方法        

        #region DB連線操作

        #region 公開方法連線

        /// <summary>
        /// 執行預存程序
        /// </summary>
        /// <param name="spName">預存程序的名稱</param>
        /// <returns>執行是否成功</returns>
        public bool ExecuteSP(string spName)
        {
            // This overload and the next one discard the procedure's return code.
            int spReturnValue = 0;
            return ExecuteSP(spName, null, out spReturnValue);
        }

        /// <summary>
        /// 執行預存程序
        /// </summary>
        /// <param name="spName">預存程序的名稱</param>
        /// <param name="parameters">相關之參數值</param>
        /// <returns>執行是否成功</returns>
        public bool ExecuteSP(string spName, DBParam[] parameters)
        {
            int spReturnValue = 0;
            return ExecuteSP(spName, parameters, out spReturnValue);
        }

        /// <summary>
        /// 執行預存程序
        /// </summary>
        /// <param name="spName">預存程序的名稱</param>
        /// <param name="parameters">相關之參數值</param>
        /// <param name="spReturnValue">預存程序回傳值</param>
        /// <returns>執行是否成功</returns>
        public bool ExecuteSP(string spName, DBParam[] parameters, out int spReturnValue)
        {
            // Runs the named procedure with the caller's parameters plus a ReturnValue parameter
            // added last, and copies the return code to spReturnValue only after a successful run.
            // Outside an explicit transaction it runs in its own transaction, committed on
            // success; inside one it joins m_Transaction.
            spReturnValue = 0;
            Reset();

            try
            {
                OpenDB();

                using (DbCommand command = CreateCommand(m_Connection, spName, parameters))
                {
                    DbTransaction dbTransaction = null;
                    command.CommandType = CommandType.StoredProcedure;

                    // The return parameter is named sysReturnValue and is looked up by that name
                    // after execution, so callers must not pass a parameter with the same name.
                    DbParameter spParam = System.Data.Common.DbProviderFactories.GetFactory(this.ProviderName).CreateParameter();
                    spParam.ParameterName = "sysReturnValue";
                    spParam.DbType = DbType.Int32;
                    spParam.Direction = ParameterDirection.ReturnValue;
                    command.Parameters.Add(spParam);

                    if (m_AutoTransaction)
                    {
                        dbTransaction = m_Connection.BeginTransaction();
                        command.Transaction = dbTransaction;
                    }
                    else
                    {
                        command.Transaction = m_Transaction;
                    }

                    try
                    {
                        this.AffectedRows = command.ExecuteNonQuery();
                        //Get return value
                        spReturnValue = (int)command.Parameters["sysReturnValue"].Value;

                        if (dbTransaction != null)
                        {
                            dbTransaction.Commit();
                        }
                        CloseDB();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // RollbackTrans first aborts any explicit transaction, which also closes
                        // the connection. In automatic mode it does nothing, and the procedure's
                        // own transaction is rolled back next.
                        RollbackTrans();

                        if (dbTransaction != null)
                        {
                            dbTransaction.Rollback();
                        }
                        CloseDB();

                        this.Exception = ex;
                        // When no Error handler is attached the method still returns false via the
                        // final return.
                        if (this.Error != null)
                        {
                            this.Error(this, new DBEventArgs("ExecuteSP", ex, new DBCmd(spName, parameters)));
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the failure comes before execution: Connectable being false, the
                // connection failing to open, or the procedure's transaction failing to start.
                this.Exception = ex;
                if (this.Error != null)
                {
                    this.Error(this, new DBEventArgs("ExecuteSP", ex, new DBCmd(spName, parameters)));
                }
            }

            return false;
        }

        /// <summary>
        /// 新增、修改、刪除
        /// </summary>
        /// <param name="strSql">SQL指令</param>
        /// <param name="parameters">相關之參數值</param>
        /// <returns>執行是否成功</returns>
        public bool ExecuteSQL(string strSql, DBParam[] parameters)
        {
            // Runs the statement in its own transaction unless an explicit one is open.
            return ExecuteSQL(strSql, parameters, true);
        }
        
        /// <summary>
        /// 新增、修改、刪除,Transaction可自行控制
        /// </summary>
        /// <param name="strSql">SQL指令</param>
        /// <param name="parameters">parameters</param>
        /// <param name="isTransaction">是否會透過DB內部TRANSECTION進行交易</param>
        /// <returns>成功?</returns>
        public bool ExecuteSQL(string strSql, DBParam[] parameters,bool isTransaction)
        {
            // Null or empty text returns false before Reset runs, so AffectedRows and Exception
            // still hold the previous call's values and Error is not raised.
            if (!string.IsNullOrEmpty(strSql))
            {
                DBCmds SqlCmds = new DBCmds();
                SqlCmds.Add(strSql, parameters);
                return this.ExecuteSQL(SqlCmds,isTransaction);
            }

            return false;
        }

        /// <summary>
        /// 新增、修改、刪除
        /// </summary>
        /// <param name="SqlCmds">DhCmd</param>
        /// <returns></returns>
        public bool ExecuteSQL(DBCmds SqlCmds)
        {
            return this.ExecuteSQL(SqlCmds, true);
        }

        /// <summary>
        /// 新增、修改、刪除
        /// </summary>
        /// <param name="SqlCmds">DhCmd</param>
        /// <param name="isTransaction">是否會透過DB內部TRANSECTION進行交易</param>
        /// <returns></returns>
        public bool ExecuteSQL(DBCmds SqlCmds, bool isTransaction)
        {
            // Runs the commands in list order on one DbCommand, changing only its text and
            // parameters between them. With an explicit transaction open, every command joins it
            // whatever isTransaction says. Otherwise isTransaction true wraps the whole list in
            // one transaction committed only when all succeed, and false lets each statement stand
            // alone, so earlier statements stay applied when a later one fails.
            Reset();

            // A null list returns false without raising Error. An empty list runs nothing and
            // returns true.
            if (SqlCmds == null) return false;

            try
            {
                OpenDB();

                using (DbCommand command = m_Connection.CreateCommand())
                {
                    DbTransaction dbTransaction = null;
                    DBCmd errorCmd = null;
                    command.CommandTimeout = Timeout;
                    if (m_AutoTransaction && isTransaction)// 非Transaction交易&&參數：交易是否為true
                    {
                        dbTransaction = m_Connection.BeginTransaction();
                        command.Transaction = dbTransaction;
                    }
                    else
                    {
                        command.Transaction = m_Transaction;
                    }

                    try
                    {
                        foreach (DBCmd SqlCmd in SqlCmds)
                        {
                            // Remembered so that the Error event names the statement that failed
                            // rather than the first one.
                            errorCmd = SqlCmd;
                            command.CommandText = SqlCmd.Command;
                            CreateParameters(command, SqlCmd.Parameters);

                            // Zeroed before each run, so a statement that throws leaves 0. After
                            // success it holds only the last statement's count, e.g. 5 for a list
                            // affecting 2, 0 and 5 rows.
                            this.AffectedRows = 0;
                            this.AffectedRows = command.ExecuteNonQuery();
                        }

                        if (dbTransaction != null)
                        {
                            dbTransaction.Commit();
                        }
                        CloseDB();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        RollbackTrans();

                        if (dbTransaction != null)
                        {
                            dbTransaction.Rollback();
                        }
                        CloseDB();

                        this.Exception = ex;
                        if (this.Error != null)
                        {
                            this.Error(this, new DBEventArgs("ExecuteSQL", ex, errorCmd));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Exception = ex;
                if (this.Error != null)
                {
                    // Failures before any statement runs, such as opening the connection, are
                    // reported with the list's first command.
                    this.Error(this, new DBEventArgs("ExecuteSQL", ex, SqlCmds[0]));
                }
            }

            return false;
        }
        #endregion 公開方法連線

        #region 公開方法讀取

        /// <summary>
        /// 查詢
        /// </summary>
        /// <param name="strSql">SQL指令</param>
        /// <param name="parameters">Parameters</param>
        public DbDataReader GetDataReader(string strSql, DBParam[] parameters)
        {
            // Uses a connection of its own rather than the shared one or m_Transaction, and does
            // not check Connectable, so a reader can stay open while other calls run.
            // CloseConnection ties that connection to the reader, so the caller must close or
            // dispose the returned reader to release it. On failure the connection is disposed and
            // null comes back.
            Reset();
            DbConnection _connection = null;

            try
            {
                // 為避免讀取資料時進行交易，沒有開啟共用連線
                _connection = DbProviderFactories.GetFactory(this.ProviderName).CreateConnection();
                _connection.ConnectionString = this.ConnectionString;
                _connection.Open();
                DbCommand _command = CreateCommand(_connection, strSql, parameters);
                return _command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                if (_connection != null) _connection.Dispose();
                this.Exception = ex;
                if (this.Error != null)
                {
                    this.Error(this, new DBEventArgs("GetDataReader", ex, new DBCmd(strSql, parameters)));
                }
            }
            return null;
        }

        /// <summary>
        /// 查詢
        /// </summary>
        /// <param name="dataSet">DataSet</param>
        /// <param name="strSql">SQL指令</param>
        /// <param name="parameters">Parameters</param>
        public bool GetDataSet(ref DataSet dataSet, string strSql, DBParam[] parameters)
        {
            // The output starts as null, so a failure leaves the caller with null rather than a
            // partial DataSet.
            dataSet = null;
            Reset();
            try
            {
                OpenDB();
                using (DbDataAdapter adpater = DbProviderFactories.GetFactory(this.ProviderName).CreateDataAdapter())
                {
                    // When the connection string contains "mysql" in any case, every square
                    // bracket in the text is swapped for a backtick, so "select [id] from [t]"
                    // becomes "select `id` from `t`".
                    if (this.ConnectionString.ToLower().Contains("mysql")) strSql = strSql.Replace("[", "`").Replace("]", "`");
                    using (DbCommand command = CreateCommand(m_Connection, strSql, parameters))
                    {
                        // Joins the explicit transaction when one is open and is null otherwise.
                        // Fill adds one table for each result set the command returns.
                        command.Transaction = m_Transaction;

                        dataSet = new DataSet();
                        adpater.SelectCommand = command;

                        adpater.Fill(dataSet);
                    }
                }
                CloseDB();

                return true;
            }
            catch (Exception ex)
            {
                // A failed read inside an explicit transaction aborts that whole transaction.
                RollbackTrans();
                CloseDB();
                this.Exception = ex;
                if (this.Error != null)
                {
                    this.Error(this, new DBEventArgs("GetDataSet", ex, new DBCmd(strSql, parameters)));
                }
            }
            return false;
        }

        /// <summary>
        /// 查詢
        /// </summary>
        /// <param name="dataTable">DataTable</param>
        /// <param name="strSql">SQL指令</param>
        /// <param name="parameters">Parameters</param>
        public bool GetDataTable(ref DataTable dataTable, string strSql, DBParam[] parameters)
        {
            // Only the name of a table passed in survives; the caller's object is replaced by a
            // new DataTable. Passing new DataTable("Orders") returns a fresh table named "Orders",
            // and passing null gives an empty name.
            string TableName = dataTable != null ? dataTable.TableName : "";

            dataTable = null;
            Reset();
            try
            {
                OpenDB();
                if (this.ConnectionString.ToLower().Contains("mysql")) strSql = strSql.Replace("[", "`").Replace("]", "`");
                using (DbCommand command = CreateCommand(m_Connection, strSql, parameters))
                {
                    command.Transaction = m_Transaction;

                    using (DbDataReader dr = command.ExecuteReader())
                    {
                        dataTable = new DataTable();
                        dataTable.TableName = TableName;
                        // OverwriteChanges loads the rows as unchanged, so the table starts with
                        // no pending changes.
                        dataTable.Load(dr, LoadOption.OverwriteChanges);
                    }
                }
                CloseDB();

                return true;
            }
            catch (Exception ex)
            {
                RollbackTrans();
                CloseDB();
                this.Exception = ex;
                if (this.Error != null)
                {
                    this.Error(this, new DBEventArgs("GetDataTable", ex, new DBCmd(strSql, parameters)));
                }
            }
            return false;
        }

        /// <summary>
        /// 取得某個資料表的欄位資訊
        /// </summary>
        /// <param name="dataTable">存放某個資料表的欄位資訊</param>
        /// <param name="tableName">資料表名稱</param>
        /// <returns>成功?</returns>
        public bool GetTableInfo(ref DataTable dataTable, string tableName)
        {
            // The "where 1=2" query returns no rows but still describes every column.
            // GetSchemaTable turns that description into one row per column of the target, with
            // fields such as ColumnName and DataType, and the result is named after the table.
            dataTable = null;
            Reset();
            try
            {
                OpenDB();
                DbDataReader reader;

                using (DbCommand command = m_Connection.CreateCommand())
                {
                    command.CommandText = "select * from " + tableName.Trim() + " where 1=2";
                    command.CommandTimeout = this.Timeout;
                    command.Transaction = m_Transaction;

                    reader = command.ExecuteReader();
                    dataTable = reader.GetSchemaTable();
                    dataTable.TableName = tableName;
                    reader.Close();
                }
                CloseDB();

                return true;
            }
            catch (Exception ex)
            {
                RollbackTrans();
                CloseDB();
                this.Exception = ex;
                if (this.Error != null)
                {
                    // The failure report carries the table name in place of command text.
                    this.Error(this, new DBEventArgs("GetTableInfo", ex, new DBCmd(tableName, null)));
                }
            }
            return false;
        }

        /// <summary>
        /// 查詢後判斷是否有資料
        /// </summary>
        /// <param name="strSql">SQL指令</param>
        /// <param name="parameters">Parameters</param>
        /// <returns>是否有值</returns>
        public bool Query(string strSql, DBParam[] parameters)
        {
            // True only when the query succeeds and returns at least one row; the rows themselves
            // are discarded.
            DataTable dataTable = null;
            return Query(ref dataTable, strSql, parameters);
        }

        /// <summary>
        /// 查詢後判斷是否有資料
        /// </summary>
        /// <param name="dataSet">輸出DataSet</param>
        /// <param name="strSql">SQL指令</param>
        /// <param name="parameters">Parameters</param>
        /// <returns>是否有值</returns>
        public bool Query(ref DataSet dataSet, string strSql, DBParam[] parameters)
        {
            if (!GetDataSet(ref dataSet, strSql, parameters))
            {
                return false;
            }
            else
            {
                // Only the first result table is counted.
                return (dataSet.Tables[0].Rows.Count > 0);
            }
        }

        /// <summary>
        /// 查詢後判斷是否有資料
        /// </summary>
        /// <param name="dataTable">輸出DataTable</param>
        /// <param name="strSql">SQL指令</param>
        /// <param name="parameters">Parameters</param>
        /// <returns>是否有值</returns>
        public bool Query(ref DataTable dataTable, string strSql, DBParam[] parameters)
        {
            // A failed query and a query with no rows both return false; Exception is null only in
            // the second case.
            if (!GetDataTable(ref dataTable, strSql, parameters))
            {
                return false;
            }
            else
            {
                return (dataTable.Rows.Count > 0);
            }
        }

        /// <summary>
        /// 查詢後判斷是否有資料
        /// </summary>
        /// <param name="dataRow">輸出DataRow</param>
        /// <param name="strSql">SQL指令</param>
        /// <param name="parameters">Parameters</param>
        /// <returns>是否有值</returns>
        public bool Query(ref DataRow dataRow, string strSql, DBParam[] parameters)
        {
            DataTable dataTable = null;
            // Starts as null, so every false return leaves the caller with null.
            dataRow = null;
            if (!Query(ref dataTable, strSql, parameters))
            {
                return false;
            }
            else
            {
                // Only the first row is kept; any further rows are dropped with the table.
                dataRow = dataTable.Rows[0];
                return true;
            }
        }

        /// <summary>
        /// 查詢後回傳第一個欄位第一行的值
        /// </summary>
        /// <param name="strSql">SQL指令</param>
        /// <param name="parameters">相關聯之自訂參數</param>
        /// <returns></returns>
        public object QueryFld(string strSql, DBParam[] parameters)
        {
            // ExecuteScalar gives the first column of the first row: null when there are no rows,
            // and DBNull.Value when that cell is NULL. A failure also returns null, so Exception
            // is what tells an empty result from an error.
            Reset();

            try
            {
                OpenDB();
                if (this.ConnectionString.ToLower().Contains("mysql")) strSql = strSql.Replace("[", "`").Replace("]", "`");
                using (DbCommand command = CreateCommand(m_Connection, strSql, parameters))
                {
                    command.Transaction = m_Transaction;
                    object obj = command.ExecuteScalar();
                    CloseDB();
                    return obj;
                }
            }
            catch (Exception ex)
            {
                RollbackTrans();
                CloseDB();
                this.Exception = ex;
                if (this.Error != null)
                {
                    this.Error(this, new DBEventArgs("QueryFld", ex, new DBCmd(strSql, parameters)));
                }
            }
            return null;
        }

        /// <summary>
        /// 查詢後回傳第一個欄位第一行的值並轉為指定的型態
        /// </summary>
        /// <typeparam name="T">要轉型的結果</typeparam>
        /// <param name="strSql">SQL指令</param>
        /// <param name="parameters">相關聯之自訂參數</param>
        /// <param name="nullValue">查詢結果為null的取代值</param>
        /// <returns></returns>
        public T QueryFld<T>(string strSql, DBParam[] parameters, T nullValue)
        {
            // A null from an empty result or a failure becomes nullValue directly. A DBNull cell
            // is not null here and goes to the conversion along with nullValue.
            object obj = this.QueryFld(strSql, parameters);

            if (obj == null)
            {
                return nullValue;
            }
            else
            {
                return Convert.ChangeType<T>(obj, nullValue);
            }
        }

        #endregion 公開方法讀取

        #region 重置參數

        /// <summary>
        /// Called at the start of each operation so that AffectedRows and Exception describe only
        /// the latest call. The transaction methods do not call it, so a failed BeginTrans leaves
        /// its Exception in place until the next operation.
        /// </summary>
        private void Reset()
        {
            this.AffectedRows = 0;
            this.Exception = null;
        }

        #endregion

        #region SQLSERVER功能

        /// <summary>
        /// 備份DB
        /// </summary>
        /// <param name="DBName">DB名稱</param>
        /// <param name="BackUpFile">備份檔存放路徑檔名</param>
        public bool SqlBackUpDB(string DBName, string BackUpFile)
        {
            // Works on a SqlConnection of its own built from ConnectionString, whatever
            // ProviderName says, and is unaffected by Connectable or any explicit transaction. The
            // statement runs from master, and SQL Server resolves the backup file path on its own
            // machine.
            Reset();

            try
            {
                using (SqlConnection SqlCon = new SqlConnection(this.ConnectionString))
                {
                    SqlCon.Open();
                    SqlCon.ChangeDatabase("master");
                    using (SqlCommand SqlCommand = SqlCon.CreateCommand())
                    {
                        SqlCommand.CommandTimeout = this.Timeout;
                        //完整備份
                        SqlCommand.CommandText = " backup database @DBName to disk = @BackUpFile";
                        // BACKUP accepts variables for both the database name and the disk path,
                        // so both are sent as parameters.
                        SqlCommand.Parameters.AddWithValue("@DBName", DBName);
                        SqlCommand.Parameters.AddWithValue("@BackUpFile", BackUpFile);
                        SqlCommand.ExecuteNonQuery();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                this.Exception = ex;
                if (this.Error != null)
                {
                    this.Error(this, new DBEventArgs("SqlBackUpDB", ex, null));
                }
            }

            return false;
        }

        /// <summary>
        /// 還原DB
        /// </summary>
        /// <param name="DBName">DB名稱</param>
        /// <param name="RestoreFile">還原檔存放路徑檔名</param>
        public bool SqlRestoreDB(string DBName, string RestoreFile)
        {
            Reset();

            try
            {
                using (SqlConnection SqlCon = new SqlConnection(this.ConnectionString))
                {
                    SqlCon.Open();
                    SqlCon.ChangeDatabase("master");
                    using (SqlCommand SqlCommand = SqlCon.CreateCommand())
                    {
                        // Before restoring, every session whose current database is the target is
                        // listed from sysprocesses and killed, since RESTORE needs the database
                        // free of other connections. This connection's own session is in master by
                        // now, so it is not in the list.
                        DataTable dtProcess = null;

                        // Check 連線
                        SqlCommand.CommandTimeout = this.Timeout;
                        SqlCommand.CommandText = " select spid from sysprocesses where dbid=db_id(@DBName)";
                        SqlCommand.Parameters.AddWithValue("@DBName", DBName);
                        // The list is loaded fully into a table and the reader closed before any
                        // kill runs, because the same connection executes those statements.
                        using (var _reader = SqlCommand.ExecuteReader())
                        {
                            dtProcess = new DataTable();
                            dtProcess.Load(_reader, LoadOption.OverwriteChanges);
                        }
                        // The same command object is reused for the kill statements, which take no
                        // parameters.
                        SqlCommand.Parameters.Clear();

                        foreach (DataRow dr in dtProcess.Rows)
                        {
                            SqlCommand.CommandText = " kill " + dr["spid"].ToString();
                            SqlCommand.ExecuteNonQuery();
                        }
                    }

                    using (SqlCommand SqlCommand = SqlCon.CreateCommand())
                    {
                        SqlCommand.CommandTimeout = this.Timeout;

                        // 還原備份 with replace : 允许替换现有数据库。覆盖与 backup 语句中指定的数据库关联的任何现有数据库，并将其还原。
                        // "with replace" overwrites an existing database of that name.
                        SqlCommand.CommandText = " restore database @DBName from disk = @RestoreFile with replace";
                        SqlCommand.Parameters.AddWithValue("@DBName", DBName);
                        SqlCommand.Parameters.AddWithValue("@RestoreFile", RestoreFile);
                        SqlCommand.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                this.Exception = ex;
                if (this.Error != null)
                {
                    this.Error(this, new DBEventArgs("SqlRestoreDB", ex, null));
                }
            }

            return false;
        }

        /// <summary>
        /// SqlBulkCopy功能選項
        /// </summary>
        /// <param name="table">來源資料表</param>
        /// <param name="strKey">KeyField</param>
        /// <param name="sExecuteType">insert/update</param>
        /// <returns>成功?</returns>
        public bool SqlBulkCopy(DataTable table, string strKey, string sExecuteType)
        {
            // Upserts a DataTable into the table named by its TableName, using two work tables
            // named <name>_BULKPART and <name>_BULKTEMP that are created and dropped in the
            // destination's database. strKey lists key columns split on commas only, so spaces
            // around names are kept. sExecuteType must be exactly "insert" or "update", because
            // the array lookup is case-sensitive.
            Reset();

            try
            {
                #region 抓來源資料
                if (table.TableName.Trim() == "")
                    throw new Exception("匯入DataTable名稱不得為空");

                if (strKey.Trim() == "")
                    throw new Exception("請給予key值欄位逗點分隔");

                if (sExecuteType.Trim() == "" || !(new string[] { "insert", "update" }).Contains(sExecuteType))
                    throw new Exception("執行類型僅允許insert/update");

                // Keys are compared column by column, for example "A.id=B.id and A.code=B.code".
                string txt_Where_OLD = string.Join(" and ", Array.ConvertAll(strKey.Split(','), sSplit => "A." + sSplit + "=B." + sSplit));
                // Source columns prefixed with "A." to name the staged copy, e.g. "A.id,A.name".
                string txt_SetData_OLD = string.Join(",", table.Columns.Cast<DataColumn>().Select(x => "A." + x.ColumnName).ToArray());
                string txt_KeepField = "";
                // A separate connection, outside any transaction, reads the destination's column
                // list. Columns the destination has and the source lacks become "B.name" entries,
                // so their values are taken from the existing destination row.
                using (SqlConnection SqlCon = new SqlConnection(this.ConnectionString))
                {
                    SqlCon.Open();
                    using (SqlCommand SqlCmd = new SqlCommand("select * from " + table.TableName + " where 1=2", SqlCon))
                    {
                        using (SqlDataReader SqlReader = SqlCmd.ExecuteReader())
                        {
                            List<string> aryNewField = new List<string>();
                            DataTable dTable = new DataTable();
                            dTable.Load(SqlReader, LoadOption.OverwriteChanges);
                            foreach (DataColumn dc in dTable.Columns)
                            {
                                if (!table.Columns.Contains(dc.ColumnName))
                                {
                                    aryNewField.Add("B." + dc.ColumnName);
                                }
                            }
                            txt_KeepField = string.Join(",", aryNewField.ToArray());
                        }
                    }
                }
                // With source columns id and name and an extra destination column created, the
                // select list is "A.id,A.name,B.created".
                string txt_SetData = txt_SetData_OLD + ((txt_KeepField != "") ? "," + txt_KeepField : "");
                // Key match between the work table and the destination, e.g. "T_BULKTEMP.id=T.id"
                // for table T and key id.
                string txt_Where = string.Join(" and ", Array.ConvertAll(strKey.Split(','), sSplit => table.TableName + "_BULKTEMP." + sSplit + "=" + table.TableName + "." + sSplit));
                string txt_SetField = string.Join(",", table.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToArray());
                #endregion
                #region 開始處理語法
                // From here the work runs on the shared connection: in its own transaction in
                // automatic mode, or in the explicit one otherwise.
                OpenDB();

                // 進行transaction 交易
                SqlTransaction SqlTran = null;
                if (m_AutoTransaction)
                {
                    SqlTran = m_Connection.BeginTransaction() as SqlTransaction;
                }
                else
                {
                    SqlTran = m_Transaction as SqlTransaction;
                }
                try
                {
                    StringBuilder sbr = new StringBuilder();

                    #region 1.宣告暫存table(把來源data存入此table)
                    // Leftover work tables with the same names are dropped first. _BULKPART gets
                    // the source columns' definitions by copying them from the destination with an
                    // empty select into, so every source column must exist in the destination.
                    sbr.Append(" if exists(select name from sys.tables where name='" + table.TableName + "_BULKPART') drop table " + table.TableName + "_BULKPART;");
                    sbr.Append(" if exists(select name from sys.tables where name='" + table.TableName + "_BULKTEMP') drop table " + table.TableName + "_BULKTEMP;");
                    sbr.Append(" select " + txt_SetField + " into " + table.TableName + "_BULKPART from " + table.TableName + " where 1=2;");
                    SqlCommand SqlCmd_CreateTable = new SqlCommand(sbr.ToString(), m_Connection as SqlConnection, SqlTran);
                    SqlCmd_CreateTable.ExecuteNonQuery();
                    #endregion
                    #region 2.開始倒入資料(倒入此sql的table中，此table會自動倒入create table sql語法中的欄位)
                    // With no column mappings, SqlBulkCopy matches columns by position, which
                    // lines up because _BULKPART was built in the source table's column order.
                    SqlBulkCopy bulkCopy = new SqlBulkCopy(m_Connection as SqlConnection, SqlBulkCopyOptions.TableLock, SqlTran);
                    bulkCopy.BulkCopyTimeout = this.Timeout;
                    bulkCopy.DestinationTableName = table.TableName + "_BULKPART";
                    bulkCopy.WriteToServer(table);
                    // The reported count is the number of source rows sent, not a count returned
                    // by the server.
                    this.AffectedRows = table.Rows.Count;
                    #endregion
                    #region 3.比對new/old table (暫存table比對正規做暫存table)
                    sbr = new StringBuilder();
                    sbr.Append(" select ");
                    sbr.Append(txt_SetData);
                    sbr.Append(" into " + table.TableName + "_BULKTEMP from " + table.TableName + "_BULKPART A");
                    sbr.Append(" left join " + table.TableName + " B on ");
                    // In insert mode the join condition is 1=2, so every B column in _BULKTEMP is
                    // NULL. In update mode the staged rows are matched on the key columns, and the
                    // B columns carry the existing destination values.
                    switch (sExecuteType.ToLower())
                    {
                        case "insert":
                            sbr.Append(" 1=2");
                            break;
                        case "update":
                            sbr.Append(txt_Where_OLD);
                            break;
                        default:
                            break;
                    }
                    SqlCommand SqlCmd_CreateTable_1 = new SqlCommand(sbr.ToString(), m_Connection as SqlConnection, SqlTran);
                    SqlCmd_CreateTable_1.ExecuteNonQuery();
                    #endregion
                    #region 4.判斷UPDATE->刪資料，INSERT->顯示成功訊息
                    sbr = new StringBuilder();
                    // Both modes run the same delete and then insert. Destination rows whose keys
                    // match a staged row are deleted, and every _BULKTEMP row is inserted with the
                    // A. and B. prefixes stripped. An update therefore replaces whole rows, and in
                    // insert mode a row with an existing key is also replaced, with columns absent
                    // from the source set to NULL. The work tables are dropped afterwards.
                    sbr.Append(" delete from " + table.TableName + " where exists(select 1 from " + table.TableName + "_BULKTEMP where " + txt_Where + ");");
                    sbr.Append(" insert into " + table.TableName + "(" + txt_SetData.Replace("A.", "").Replace("B.", "") + ") select " + txt_SetData.Replace("A.", "").Replace("B.", "") + " from " + table.TableName + "_BULKTEMP;");
                    sbr.Append(" if exists(select name from sys.tables where name='" + table.TableName + "_BULKPART') drop table " + table.TableName + "_BULKPART;");
                    sbr.Append(" if exists(select name from sys.tables where name='" + table.TableName + "_BULKTEMP') drop table " + table.TableName + "_BULKTEMP;");
                    SqlCommand SqlCmd_CreateTable_2 = new SqlCommand(sbr.ToString(), m_Connection as SqlConnection, SqlTran);
                    SqlCmd_CreateTable_2.ExecuteNonQuery();
                    #endregion

                    // 交易確認
                    if (m_AutoTransaction)
                    {
                        // In explicit mode the commit is left to CommitTrans.
                        SqlTran.Commit();
                    }
                    CloseDB();
                    return true;

                }
                catch (Exception ex)
                {
                    // Only a transaction started here is rolled back directly; RollbackTrans then
                    // aborts an explicit one.
                    if (m_AutoTransaction)
                    {
                        SqlTran.Rollback();
                    }
                    RollbackTrans();
                    CloseDB();
                    this.Exception = ex;
                    if (this.Error != null)
                    {
                        this.Error(this, new DBEventArgs("SqlBulkCopy", ex, null));
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Catches the validation errors above and failures reading the destination's
                // columns or opening the shared connection.
                this.Exception = ex;
                if (this.Error != null)
                {
                    this.Error(this, new DBEventArgs("SqlBulkCopy", ex, null));
                }
            }

            return false;
        }

        /// <summary>
        /// SqlBulkCopy功能初始化
        /// </summary>
        /// <param name="table">來源資料表</param>
        public bool SqlBulkCopy(DataTable table)
        {
            // The load takes a table lock.
            return SqlBulkCopy(table, SqlBulkCopyOptions.TableLock);
        }

        /// <summary>
        /// SqlBulkCopy功能初始化
        /// </summary>
        /// <param name="table">來源資料表</param>
        /// <param name="copyOptions">copy模式</param>
        public bool SqlBulkCopy(DataTable table, SqlBulkCopyOptions copyOptions)
        {
            // Replaces the whole content of the table named by TableName: the table is truncated
            // and every source row is bulk copied in, both inside one transaction, so a failed
            // load also undoes the truncate. AffectedRows is the source row count.
            Reset();

            try
            {
                OpenDB();

                // 進行transaction 交易
                SqlTransaction SqlTran = null;
                if (m_AutoTransaction)
                {
                    SqlTran = m_Connection.BeginTransaction() as SqlTransaction;
                }
                else
                {
                    SqlTran = m_Transaction as SqlTransaction;
                }

                try
                {
                    StringBuilder sbr = new StringBuilder();
                    sbr.Append(" truncate table " + table.TableName + ";");
                    SqlCommand SqlCmd = new SqlCommand(sbr.ToString(), m_Connection as SqlConnection, SqlTran);
                    SqlCmd.ExecuteNonQuery();

                    SqlBulkCopy bulkCopy = new SqlBulkCopy(m_Connection as SqlConnection, copyOptions, SqlTran);
                    bulkCopy.BulkCopyTimeout = this.Timeout;
                    bulkCopy.DestinationTableName = table.TableName;
                    bulkCopy.WriteToServer(table);
                    this.AffectedRows = table.Rows.Count;

                    if (m_AutoTransaction)
                    {
                        SqlTran.Commit();
                    }

                    CloseDB();

                    return true;
                }
                catch (Exception ex)
                {
                    if (m_AutoTransaction)
                    {
                        SqlTran.Rollback();
                    }

                    RollbackTrans();
                    CloseDB();
                    this.Exception = ex;
                    if (this.Error != null)
                    {
                        this.Error(this, new DBEventArgs("SqlBulkCopy", ex, null));
                    }
                }
            }
            catch (Exception ex)
            {
                this.Exception = ex;
                if (this.Error != null)
                {
                    this.Error(this, new DBEventArgs("SqlBulkCopy", ex, null));
                }
            }

            return false;
        }

        /// <summary>
        /// 清空Log
        /// </summary>
        public bool SqlLogClear()
        {
            DBCmds dbCmds = new DBCmds();
            // The database name is inserted into the SQL in brackets; both statements run without a
            // wrapping transaction because these commands cannot run inside one.
            dbCmds.Add("dump transaction [" + DatabaseName + "] with no_log", null);
            // Each read of DatabaseName opens and closes its own connection, so building this list
            // opens two.
            dbCmds.Add("dbcc shrinkdatabase([" + DatabaseName + "])", null);

            // Passing false only avoids a transaction of ExecuteSQL's own; if an explicit
            // transaction is open, the statements still join it.
            return ExecuteSQL(dbCmds, false);
        }

        #endregion SQLSERVER功能

        #endregion DB連線操作

        #region 靜態Method

        /// <summary>
        /// 將空白資料補齊
        /// </summary>
        /// <param name="dr">DB存取的結果</param>
        /// <param name="dt">存放資料用的DataTable</param>
        public static void CreatEmptyRow(ref DataRow dr, DataTable dt)
        {
            // Numeric columns get zero and strings empty; every other type, such as DateTime,
            // Decimal, Boolean or a byte array, gets DBNull.
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // Types are matched by a substring of the full type name, so UInt16, UInt32,
                // UInt64 and SByte also get 0. A byte array is excluded by the IsArray check and
                // falls through to DBNull. Values go in by position, so dr must have dt's column
                // layout.
                if (dt.Columns[i].DataType.ToString().Contains("String"))
                {
                    dr[i] = string.Empty;
                }
                else if (dt.Columns[i].DataType.ToString().Contains("Byte") && !dt.Columns[i].DataType.IsArray)
                {
                    dr[i] = 0;
                }
                else if (dt.Columns[i].DataType.ToString().Contains("Int16"))
                {
                    dr[i] = 0;
                }
                else if (dt.Columns[i].DataType.ToString().Contains("Int32"))
                {
                    dr[i] = 0;
                }
                else if (dt.Columns[i].DataType.ToString().Contains("Int64"))
                {
                    dr[i] = 0;
                }
                else if (dt.Columns[i].DataType.ToString().Contains("Double"))
                {
                    dr[i] = 0;
                }
                else if (dt.Columns[i].DataType.ToString().Contains("Single"))
                {
                    dr[i] = 0;
                }
                else
                {
                    dr[i] = DBNull.Value;
                }
            }
        }

        /// <summary>
        /// 創建iLimit以下的Datatable
        /// </summary>
        public static DataTable ChkLimitDataTable(DataTable dt, int iLimit, ref int iCount)
        {
            // When dt has more than iLimit rows and iLimit is positive, the result is a new table
            // with the same schema holding the first iLimit rows, and iCount gets the full count:
            // 250 rows with a limit of 100 give 100 rows and iCount 250. Otherwise dt itself is
            // returned rather than a copy, and iCount keeps its incoming value.
            DataTable dtReturn = dt.Clone();
            if (dt.Rows.Count > iLimit && iLimit > 0)
            {
                for (int i = 0; i < iLimit; i++)
                    dtReturn.ImportRow(dt.Rows[i]);

                iCount = dt.Rows.Count;
            }
            else
                dtReturn = dt;

            return dtReturn;
        }

        #endregion 靜態Method
    }
}
