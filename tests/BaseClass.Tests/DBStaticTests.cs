/*
 * Checks DB's static text helpers, which build SQL or a readable listing from tables and
 * parameters without touching a database. The facts cover insert scripts, command dumps, a column
 * type listing, empty-row filling and row limiting.
 */
using System;
using System.Data;
using BaseClass.Data;
using Xunit;

namespace BaseClass.Tests
{
    public class DBStaticTests
    {
        [Fact]
        public void ConvInsertString()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("amt", typeof(decimal));
            dt.Columns.Add("d", typeof(DateTime));
            dt.Columns.Add("s", typeof(string));
            dt.Rows.Add(1, 2.5m, new DateTime(2024, 1, 5, 9, 30, 0), "O'K");
            dt.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);
            // Numbers stay unquoted, dates take yyyy/MM/dd HH:mm:ss, quotes are doubled, DBNull
            // becomes 0, the minimum date or '' by column type, and each statement ends in CRLF.
            Assert.Equal("insert into T (id, amt, d, s) values (1, 2.5, '2024/01/05 09:30:00', 'O''K')\r\n"
                + "insert into T (id, amt, d, s) values (0, 0, '0001/01/01 00:00:00', '')\r\n", DB.ConvInsertString("T", dt));
            Assert.Equal("", DB.ConvInsertString("T", null));
        }

        [Fact]
        public void ConvString()
        {
            // The null entry in the parameter array is skipped.
            Assert.Equal("SqlString：\r\nselect @a\r\n\r\nSqlParam：\r\nName:@a\tType:System.Int32\tValue:1\r\n\r\n",
                DB.ConvString("select @a", new[] { new DBParam("@a", 1), null }));
            DBCmds cmds = new DBCmds();
            cmds.Add("delete T", null);
            // A null parameter value is listed as System.String with an empty value, and the
            // command without parameters gets no SqlParam block.
            cmds.Add("insert T values(@s)", new[] { new DBParam("@s", null) });
            Assert.Equal("SqlString：\r\ndelete T\r\n\r\nSqlString：\r\ninsert T values(@s)\r\n\r\nSqlParam：\r\nName:@s\tType:System.String\tValue:\r\n\r\n",
                DB.ConvString(cmds));
        }

        [Fact]
        public void TableHelpers()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("s", typeof(string)).MaxLength = 10;
            dt.Columns.Add("i", typeof(int));
            dt.Columns.Add("d", typeof(double));
            dt.Columns.Add("t", typeof(DateTime));
            dt.Columns.Add("b", typeof(bool));
            // int maps to Long, double to Number, and bool, which has no mapping, to 無.
            Assert.Equal("s\tString\t10\r\ni\tLong\r\nd\tNumber\r\nt\tDateTime\r\nb\t無\r\n", DB.ConvTTX(dt));

            DataTable binary = dt.Clone();
            binary.Columns.Add("bytes", typeof(byte[]));
            DataRow dr = binary.NewRow();
            DB.CreatEmptyRow(ref dr, binary);
            // Strings get "", numbers 0, and date, bool and byte[] columns DBNull.
            Assert.Equal(new object[] { "", 0, 0d, DBNull.Value, DBNull.Value, DBNull.Value }, dr.ItemArray);

            for (int i = 0; i < 5; i++) dt.Rows.Add("r" + i, i, 0, DateTime.Now, true);
            int count = -1;
            // A limit of 2 keeps the first two rows and sets count to the full 5.
            DataTable limited = DB.ChkLimitDataTable(dt, 2, ref count);
            Assert.Equal(2, limited.Rows.Count);
            Assert.Equal("r1", limited.Rows[1]["s"]);
            Assert.Equal(5, count);
            count = -1;
            // A limit of 0 returns the same table and leaves count untouched.
            Assert.Same(dt, DB.ChkLimitDataTable(dt, 0, ref count));
            Assert.Equal(-1, count);
        }
    }
}
