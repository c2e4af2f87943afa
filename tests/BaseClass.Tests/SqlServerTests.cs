/*
 * Exercises the SQL Server jobs of DB against the database named by the "sqlserver" connection
 * string: type scripts, backup and restore, log clearing and bulk copy in replace, update, insert
 * and transaction modes. Each test builds its tables with CreateItems, calls DB, and checks the
 * outcome by flattening the table through Rows. Failures are read from db.Exception and from the
 * Error events gathered in the errors list. xUnit builds a new instance for each test, so the DB
 * object and the errors list start fresh every time.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using BaseClass.Data;
using Xunit;

namespace BaseClass.Tests
{
    /// <summary>DB's SQL Server jobs through System.Data.SqlClient, against the stand-in in stubs/SqlServer.</summary>
    public class SqlServerTests
    {
        static readonly string ConnectionString = ConfigurationManager.ConnectionStrings["sqlserver"].ConnectionString;
        readonly DB db = new DB(ConnectionString);
        /// <summary>
        /// Gets one entry for each Error event that DB raises, so a test can check which action
        /// failed and in what order.
        /// </summary>
        readonly List<DBEventArgs> errors = new List<DBEventArgs>();

        public SqlServerTests()
        {
            db.Error += (sender, e) => errors.Add(e);
        }

        void Run(string sql)
        {
            Assert.True(db.ExecuteSQL(sql, null), sql + ": " + db.Exception);
        }

        string Rows(string table)
        {
            DataTable dt = null;
            // Ordering by the composite key keeps the output stable.
            Assert.True(db.GetDataTable(ref dt, "select * from " + table + " order by id, code", null), "" + db.Exception);
            var rows = new List<string>();
            // DBNull turns into an empty string, so the row (2, 'b', null, 20) comes out as
            // "2,b,,20".
            foreach (DataRow row in dt.Rows) rows.Add(string.Join(",", row.ItemArray));
            return string.Join(";", rows);
        }

        void CreateItems(string table)
        {
            // The table is dropped first so that every test starts from the same two rows.
            Run("drop table if exists " + table);
            Run("create table " + table + " (id int not null, code nvarchar(10) not null, note nvarchar(50) null, qty int, primary key (id, code))");
            Run("insert into " + table + " values (1, 'a', 'one', 10), (2, 'b', null, 20)");
        }

        [Fact]
        public void ConvCreateTypeString()
        {
            CreateItems("bc_items");
            Assert.Equal(" create type bc_items as Table( id int not null , code nvarchar(10) not null , note nvarchar(50) null , qty int null, primary key (id,code) ); ",
                db.ConvCreateTypeString("bc_items"));
            Run("drop table if exists bc_types");
            Run("create table bc_types (b bit, s smallint, f float, d decimal(10,2), m nvarchar, v varbinary)");
            // A bare nvarchar or varbinary is written as (max), and columns declared without a
            // nullability get "null".
            Assert.Equal(" create type bc_types as Table( b bit null , s smallint null , f float null , d decimal(10,2) null , m nvarchar(max) null , v varbinary(max) null ); ",
                db.ConvCreateTypeString("bc_types"));
            // An unknown table gives an empty string rather than a failure.
            Assert.Equal("", db.ConvCreateTypeString("bc_missing"));
        }

        [Fact]
        public void BackUpAndRestore()
        {
            CreateItems("bc_saved");
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bak");
            Assert.True(db.SqlBackUpDB("bc_sqlserver", file), "" + db.Exception);
            Run("delete from bc_saved where id = 1");
            Run("update bc_saved set note = 'changed'");

            using (var open = new SqlConnection(ConnectionString))
            {
                open.Open();
                // This connection is still open when the restore runs, and the restore still
                // succeeds.
                Assert.True(db.SqlRestoreDB("bc_sqlserver", file), "" + db.Exception);
                // After the restore, the connection that was open before it can no longer run
                // commands.
                Assert.ThrowsAny<Exception>(() => new SqlCommand("select 1", open).ExecuteScalar());
            }
            // The delete and update made after the backup are gone.
            Assert.Equal("1,a,one,10;2,b,,20", Rows("bc_saved"));
            File.Delete(file);
        }

        [Fact]
        public void BackUpToMissingFolderFails()
        {
            Assert.False(db.SqlBackUpDB("bc_sqlserver", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "x.bak")));
            // The failure shows up as SqlException number 50000, and the first Error event names
            // SqlBackUpDB.
            Assert.Equal(50000, ((SqlException)db.Exception).Number);
            Assert.Equal("SqlBackUpDB", errors[0].Action);
        }

        [Fact]
        public void SqlLogClear()
        {
            Assert.True(db.SqlLogClear(), "" + db.Exception);
        }

        /// <summary>
        /// The rows argument is read in groups of three (id, code, note), so Items("t", 3, "c",
        /// "x") adds one row. There is no qty column, so rows copied from it have a null qty.
        /// </summary>
        static DataTable Items(string tableName, params object[] rows)
        {
            DataTable table = new DataTable(tableName);
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("code", typeof(string));
            table.Columns.Add("note", typeof(string));
            for (int i = 0; i < rows.Length; i += 3) table.Rows.Add(rows[i], rows[i + 1], rows[i + 2]);
            return table;
        }

        [Fact]
        public void SqlBulkCopyReplacesRows()
        {
            CreateItems("bc_bulk");
            Assert.True(db.SqlBulkCopy(Items("bc_bulk", 3, "c", "three", 4, "d", null)), "" + db.Exception);
            // With no key list the existing rows are replaced: only the two copied rows remain.
            Assert.Equal(2, db.AffectedRows);
            Assert.Equal("3,c,three,;4,d,,", Rows("bc_bulk"));
        }

        [Fact]
        public void SqlBulkCopyByKeys()
        {
            CreateItems("bc_bulk");
            // Keys 12,c and 1,2c are different rows, though they read alike when run together.
            Run("insert into bc_bulk values (12, 'c', 'twelve', 5)");
            Assert.True(db.SqlBulkCopy(Items("bc_bulk", 2, "b", "new two", 1, "b", "one b", 1, "2c", "one 2c"), "id,code", "update"), "" + db.Exception);
            // In update mode, (2, b) matches a key and gets the new note but keeps qty 20. The
            // unmatched keys (1, b) and (1, 2c) are added with a null qty.
            Assert.Equal("1,2c,one 2c,;1,a,one,10;1,b,one b,;2,b,new two,20;12,c,twelve,5", Rows("bc_bulk"));
            Assert.True(db.SqlBulkCopy(Items("bc_bulk", 3, "c", "three"), "id,code", "insert"), "" + db.Exception);
            Assert.Equal("1,2c,one 2c,;1,a,one,10;1,b,one b,;2,b,new two,20;3,c,three,;12,c,twelve,5", Rows("bc_bulk"));
            DataTable info = null;
            // The _BULKPART and _BULKTEMP tables used by keyed copies are gone once the call
            // returns.
            Assert.False(db.GetTableInfo(ref info, "bc_bulk_BULKPART"));
            Assert.False(db.GetTableInfo(ref info, "bc_bulk_BULKTEMP"));
        }

        [Fact]
        public void SqlBulkCopyErrors()
        {
            CreateItems("bc_bulk");
            // The first three calls fail on bad input: an empty table name, a blank key list and
            // an unknown mode. Only the missing table leaves a SqlException, but all four raise
            // Error with the action SqlBulkCopy.
            Assert.False(db.SqlBulkCopy(Items(""), "id", "update"));
            Assert.False(db.SqlBulkCopy(Items("bc_bulk"), " ", "update"));
            Assert.False(db.SqlBulkCopy(Items("bc_bulk"), "id", "merge"));
            Assert.False(db.SqlBulkCopy(Items("bc_nothere", 1, "a", "x")));
            Assert.IsType<SqlException>(db.Exception);
            Assert.Equal(new[] { "SqlBulkCopy", "SqlBulkCopy", "SqlBulkCopy", "SqlBulkCopy" }, errors.ConvertAll(e => e.Action));
            // None of the failed calls changed the table.
            Assert.Equal("1,a,one,10;2,b,,20", Rows("bc_bulk"));
        }

        [Fact]
        public void SqlBulkCopyRollsBackWithTheTransaction()
        {
            CreateItems("bc_bulk");
            db.BeginTrans();
            Assert.True(db.SqlBulkCopy(Items("bc_bulk", 3, "c", "three")), "" + db.Exception);
            // The bulk copy ran inside the transaction opened by BeginTrans, so rolling back
            // removes the copied row.
            db.RollbackTrans();
            Assert.Equal("1,a,one,10;2,b,,20", Rows("bc_bulk"));
        }
    }
}
