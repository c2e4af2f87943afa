/*
 * Runs DB's instance methods against a live MySQL-compatible server, whose connections, "mysql"
 * and "offline", come from App.config. xUnit builds a new instance for each fact, so the
 * constructor re-creates or empties bc_items and each fact starts with zero rows and an empty
 * errors list filled by the Error event. The facts cover creation, reads, table info, command
 * lists and transactions, a stored function, error reporting and returning pooled connections
 * after failures.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using BaseClass.Data;
using Xunit;

namespace BaseClass.Tests
{
    /// <summary>DB's general jobs against MariaDB through MySqlConnector (App.config).</summary>
    public class MySqlTests
    {
        /// <summary>
        /// A null result here, from an unknown connection name, would fail every fact in the
        /// constructor.
        /// </summary>
        readonly DB db = DB.CreateDB("mysql");
        readonly List<DBEventArgs> errors = new List<DBEventArgs>();

        public MySqlTests()
        {
            db.Error += (sender, e) => errors.Add(e);
            Assert.True(db.ExecuteSQL("create table if not exists bc_items (id int primary key, name varchar(20), amt decimal(10,2), ratio double)", null));
            Assert.True(db.ExecuteSQL("delete from bc_items", null));
        }

        static DBParam[] Item(int id, string name)
        {
            // amt and ratio are fixed, so only id and name vary between rows.
            return new[] { new DBParam("@id", id), new DBParam("@name", name), new DBParam("@amt", 12.5m), new DBParam("@ratio", 0.25) };
        }

        const string Insert = "insert into bc_items (id, name, amt, ratio) values (@id, @name, @amt, @ratio)";

        int Count()
        {
            // -1 is the fallback, so a failed count shows as -1 rather than 0.
            return db.QueryFld<int>("select count(*) from bc_items", null, -1);
        }

        [Fact]
        public void CreateDB()
        {
            Assert.Equal("MySqlConnector", db.ProviderName);
            Assert.True(db.Connectable);
            // Whatever the offline entry holds, the DB built from it exposes no "|||" in its
            // connection string and cannot connect.
            Assert.DoesNotContain("|||", DB.CreateDB(ConfigurationManager.ConnectionStrings["offline"]).ConnectionString);
            Assert.False(DB.CreateDB("offline").Connectable);
            Assert.Null(DB.CreateDB("unknown"));
            // A trailing "@n" is cut from the connection string and marks the DB as not
            // connectable; "@y" leaves it connectable.
            DB flagged = new DB("Server=x@n");
            Assert.Equal("Server=x", flagged.ConnectionString);
            Assert.False(flagged.Connectable);
            Assert.True(new DB("Server=x@y").Connectable);
        }

        [Fact]
        public void ExecuteSQLAndRead()
        {
            Assert.True(db.ExecuteSQL(Insert, Item(1, "one")));
            Assert.Equal(1, db.AffectedRows);
            DataRow row = null;
            Assert.True(db.Query(ref row, "select * from bc_items where id = @id", new[] { new DBParam("@id", 1) }));
            // The decimal and double columns come back as decimal and double.
            Assert.Equal(new object[] { 1, "one", 12.5m, 0.25 }, row.ItemArray);

            DataTable dt = new DataTable("items");
            // Bracketed identifiers are accepted here too, and the table keeps its own name.
            Assert.True(db.GetDataTable(ref dt, "select [name] from [bc_items]", null));
            Assert.Equal("items", dt.TableName);
            Assert.Equal("one", dt.Rows[0]["name"]);

            DataSet ds = null;
            Assert.True(db.Query(ref ds, "select id from bc_items", null));
            Assert.Equal(1, ds.Tables[0].Rows.Count);
            Assert.True(db.Query("select id from bc_items where id = 1", null));
            // A query with no rows returns false.
            Assert.False(db.Query(ref dt, "select id from bc_items where id = 2", null));
            using (DbDataReader reader = db.GetDataReader("select name from bc_items", null))
            {
                Assert.True(reader.Read());
                Assert.Equal("one", reader.GetString(0));
            }
            Assert.Equal("one", db.QueryFld("select name from bc_items", null));
            Assert.Equal("none", db.QueryFld("select name from bc_items where id = 2", null, "none"));
        }

        [Fact]
        public void TableInfoAndDatabaseName()
        {
            DataTable info = null;
            Assert.True(db.GetTableInfo(ref info, "bc_items"));
            Assert.Equal("bc_items", info.TableName);
            Assert.Equal(4, info.Rows.Count);
            Assert.Equal("name", info.Rows[1]["ColumnName"]);
            Assert.Equal("baseclass_mysql", db.DatabaseName);
        }

        [Fact]
        public void CommandListRunsInOneTransaction()
        {
            DBCmds cmds = new DBCmds();
            cmds.Add(Insert, Item(1, "one"));
            cmds.Add(Insert, Item(1, "again"));
            // By default the list runs in one transaction: the duplicate key in the second insert
            // rolls back the first, and the error names that failing command.
            Assert.False(db.ExecuteSQL(cmds));
            Assert.Equal(0, Count());
            Assert.Equal("ExecuteSQL", errors[0].Action);
            Assert.Same(cmds[1], errors[0].LastDBCmd);

            // With false each command stands alone, so the first insert stays while the call still
            // reports failure.
            Assert.False(db.ExecuteSQL(cmds, false));
            Assert.Equal(1, Count());
        }

        [Fact]
        public void ExplicitTransactions()
        {
            db.BeginTrans();
            db.ExecuteSQL(Insert, Item(1, "one"));
            // The count runs inside the open transaction and already sees the uncommitted row.
            Assert.Equal(1, Count());
            db.RollbackTrans();
            Assert.Equal(0, Count());

            db.BeginTrans();
            db.ExecuteSQL(Insert, Item(2, "two"));
            db.CommitTrans();
            Assert.Equal(1, Count());

            db.BeginTrans();
            db.ExecuteSQL(Insert, Item(3, "three"));
            // The failing query returns null, and the count shows row 3 is gone, so the failure
            // ended the open transaction with a rollback.
            Assert.Null(db.QueryFld("select nothing from bc_items", null));
            Assert.Equal("QueryFld", errors[0].Action);
            Assert.Equal(1, Count());
        }

        [Fact]
        public void ExecuteSPReturnsFunctionValue()
        {
            Assert.True(db.ExecuteSQL("drop function if exists bc_add_item", null));
            Assert.True(db.ExecuteSQL("create function bc_add_item(p_id int, p_name varchar(20)) returns int modifies sql data"
                + " begin insert into bc_items (id, name) values (p_id, p_name); return p_id * 10; end", null));
            int returned;
            // The call gets the function's return value, p_id * 10 = 40, and its insert is kept.
            Assert.True(db.ExecuteSP("bc_add_item", new[] { new DBParam("@p_id", 4), new DBParam("@p_name", "four") }, out returned));
            Assert.Equal(40, returned);
            Assert.Equal("four", db.QueryFld("select name from bc_items where id = 4", null));
        }

        [Fact]
        public void ErrorPaths()
        {
            Assert.False(db.ExecuteSQL("insert into bc_missing values (1)", null));
            Assert.NotNull(db.Exception);
            Assert.Equal("ExecuteSQL", errors[0].Action);
            Assert.Equal("insert into bc_missing values (1)", errors[0].LastDBCmd.Command);
            // The event carries the same exception object that the Exception property holds.
            Assert.Same(db.Exception, errors[0].Exception);

            DB offline = DB.CreateDB("offline");
            offline.Error += (sender, e) => errors.Add(e);
            Assert.False(offline.ExecuteSQL(Insert, Item(1, "one")));
            // The offline DB reports 無法連線 and still records the command it could not run; it
            // shares this errors list, hence index 1.
            Assert.Equal("無法連線", errors[1].Exception.Message);
            Assert.Equal(Insert, errors[1].LastDBCmd.Command);
        }

        [Fact]
        public void FailuresGiveTheirConnectionBack()
        {
            // A pool of one: a connection that a failure keeps open leaves none for the next DB.
            string single = ConfigurationManager.ConnectionStrings["mysql"].ConnectionString + ";Maximum Pool Size=1;Connection Timeout=2";
            // Each DB is built on the single-connection string, and the short timeout makes next
            // fail quickly if failing still holds that connection.
            DB failing = new DB(single) { ProviderName = "MySqlConnector" };
            Func<object> next = () => new DB(single) { ProviderName = "MySqlConnector" }.QueryFld("select 1", null);
            Assert.False(failing.ExecuteSQL("insert into bc_missing values (1)", null));
            Assert.Equal(1, System.Convert.ToInt32(next()));
            // A reader that fails returns null and must still release the connection for the next
            // query.
            Assert.Null(failing.GetDataReader("select @undeclared", null));
            Assert.Equal(1, System.Convert.ToInt32(next()));
        }
    }
}
