/*
 * Pins the static Convert helpers, imported as C, with xUnit facts grouped by topic: nulls and
 * type changes, ROC and AD dates, weekdays, times, date-time strings, numbers, table comparison,
 * JSON and enums. Each fact feeds literal input and compares the result, so bad input is expected
 * to give an empty string, zero or a default date rather than an exception. People builds the
 * keyed tables that the comparison and JSON facts share.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;
using Xunit;
using C = BaseClass.Convert;

namespace BaseClass.Tests
{
    public class ConvertTests
    {
        [Fact]
        public void NullsAndChangeType()
        {
            Assert.Equal("", C.NullToEmpty(null));
            // A blank string gives the number 0, but "5" comes back as the string itself, so the
            // result is untyped.
            Assert.Equal(0, C.NullToZero(" "));
            Assert.Equal("5", C.NullToZero("5"));
            Assert.Equal(12, C.ChangeType<int>("12"));
            // Unparsable text yields default(int), while the two-argument overload returns the
            // given fallback.
            Assert.Equal(0, C.ChangeType<int>("x"));
            Assert.Equal(-1, C.ChangeType("x", -1));
        }

        [Fact]
        public void Dates()
        {
            // ROC years add 1911: "10105" is year 1 giving 1912, "990105" is 99 giving 2010,
            // "1130105" is 113 giving 2024; eight digits are already AD and are only reformatted.
            Assert.Equal("1912/01/05", C.ConvAdDate("10105"));
            Assert.Equal("2010/01/05", C.ConvAdDate("990105"));
            Assert.Equal("2024/01/05", C.ConvAdDate("1130105"));
            Assert.Equal("2024/01/05", C.ConvAdDate("20240105"));
            Assert.Equal("113/01/05", C.ConvRocDate(new DateTime(2024, 1, 5)));
            // The reverse subtracts 1911 and pads to three digits, so 2010 becomes "099".
            Assert.Equal("099/01/05", C.ConvRocDate("20100105"));
            Assert.Equal("", C.ConvAdDate("1130231"));
            Assert.Equal("", C.ConvAdDate("123"));
            Assert.Equal("1912/01", C.ConvAdYM("101"));
            Assert.Equal("2024/01", C.ConvAdYM("11301"));
            Assert.Equal("113/01", C.ConvRocYM("202401"));
            Assert.Equal("", C.ConvRocYM("11313"));
            // Seven digits are too long for a year-month and are rejected, not truncated.
            Assert.Equal("", C.ConvAdYM("1130101"));
        }

        [Fact]
        public void Weekdays()
        {
            // The second argument picks the style: "1" one Chinese character, "2" the full Chinese
            // name, "3" English; 2024-01-05 is a Friday and 1130106 is Saturday 2024-01-06.
            Assert.Equal("五", C.ConvWeek("20240105", "1"));
            Assert.Equal("星期六", C.ConvWeek("1130106", "2"));
            Assert.Equal("Sunday", C.ConvWeek(new DateTime(2024, 1, 7), "3"));
            Assert.Equal("", C.ConvWeek("20240105", "4"));
            Assert.Equal("", C.ConvWeek("abc", "1"));
        }

        [Fact]
        public void Times()
        {
            // Three digits read as Hmm, so "930" becomes 09:30; hour 25 in "2560" fails.
            Assert.Equal("09:30", C.ConvTime("930"));
            Assert.Equal("", C.ConvTime("2560"));
            Assert.Equal("", C.ConvTime("ab"));
            Assert.Equal("", C.ConvShortTime(""));
            Assert.Equal("23:05", C.ConvShortTime(2305));
            Assert.Equal("09:30:00", C.ConvLongTime("93000"));
            Assert.Equal("", C.ConvLongTime("x"));
        }

        [Fact]
        public void DateTimeStrings()
        {
            Assert.Equal("2024/01/05 09:30:00", C.ConvDateTimeString(new DateTime(2024, 1, 5, 9, 30, 0)));
            Assert.Equal("2024/01/05 00:00:00", C.ConvDateTimeString("1130105"));
            Assert.Equal("2024/01/05 00:00:00", C.ConvDateTimeString("20240105"));
            // Eleven digits are a seven-digit ROC date plus HHmm, and twelve are an AD date plus
            // HHmm; date-only input gets midnight.
            Assert.Equal("2024/01/05 09:30:00", C.ConvDateTimeString("11301050930"));
            Assert.Equal("2024/01/05 23:59:00", C.ConvDateTimeString("202401052359"));
            Assert.Equal("0001/01/01 00:00:00", C.ConvDateTimeString("11301052560"));
            // A month 13 is no date: the default, not a FormatException.
            Assert.Equal("0001/01/01 00:00:00", C.ConvDateTimeString("1131305"));
            Assert.Equal("0001/01/01 00:00:00", C.ConvDateTimeString("20241305"));
            Assert.Equal("0001/01/01 00:00:00", C.ConvDateTimeString("11313050930"));
            Assert.Equal("0001/01/01 00:00:00", C.ConvDateTimeString("abc"));
        }

        [Fact]
        public void Numbers()
        {
            // Fixing the culture keeps "," and "." as the separators in the expected strings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal("1,234.5", C.ConvNumeric("1234.5", 1));
            Assert.Equal("1,235", C.ConvNumeric(1234.5));
            Assert.Equal("0", C.ConvNumeric("abc"));
            // Halves round away from zero, 2.5 to 3 and -2.5 to -3, not to the even neighbour.
            Assert.Equal("3", C.Conv45Num("2.5", 0));
            Assert.Equal("-3", C.Conv45Num(-2.5, 0));
            Assert.Equal("0", C.Conv45Num("x", 2));
            Assert.Equal("abc<br/>def<br/>g", C.ConvBrStr("abcdefg", 3));
            // A break follows each full chunk, so a length that divides evenly ends with <br/>;
            // width 0 leaves the text alone.
            Assert.Equal("abc<br/>def<br/>", C.ConvBrStr("abcdef", 3));
            Assert.Equal("abc", C.ConvBrStr("abc", 0));
            // 1024 still shows as bytes, and larger sizes are cut to whole units: 1536 is 1.5 KB
            // shown as "1 KB".
            Assert.Equal("1024 B", C.ConvSize(1024));
            Assert.Equal("1 KB", C.ConvSize(1536));
            Assert.Equal("3 MB", C.ConvSize(3L << 20));
            Assert.Equal("2 GB", C.ConvSize(2L << 30 | 1));
            Assert.Equal("3 TB", C.ConvSize(3L << 40));
        }

        /// <summary>
        /// Takes rows as flat id, name pairs and makes id the primary key.
        /// </summary>
        static DataTable People(params object[] rows)
        {
            DataTable dt = new DataTable("T");
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("name", typeof(string));
            dt.PrimaryKey = new[] { dt.Columns[0] };
            for (int i = 0; i < rows.Length; i += 2) dt.Rows.Add(rows[i], rows[i + 1]);
            return dt;
        }

        [Fact]
        public void CompareTwoDataTable_ReturnsChangedAndMissingRows()
        {
            // Id 1 differs only by a trailing space and is not reported, id 2 changed, id 3 is
            // missing from the second table, and id 4, found only in the second, is not returned.
            DataTable changed = C.CompareTwoDataTable(People(1, "a", 2, "b", 3, "c"), People(1, "a ", 2, "x", 4, "d"));
            Assert.Equal(new object[] { 2, 3 }, new object[] { changed.Rows[0]["id"], changed.Rows[1]["id"] });
            Assert.Equal(2, changed.Rows.Count);
        }

        [Fact]
        public void JSonRoundTrips()
        {
            DataTable dt = People(1, "a", 2, "");
            DataTable back = C.ConvJSonToDt(C.ConvDtToJSon(dt));
            Assert.Equal(typeof(int), back.Columns["id"].DataType);
            Assert.Equal(2, back.Rows[1]["id"]);
            Assert.Equal("a", back.Rows[0]["name"]);

            // With false every value is written as a string, and reading back with false gives
            // string columns.
            string plain = C.ConvDtToJSon(dt, false);
            Assert.Equal("[{\"id\":\"1\",\"name\":\"a\"},{\"id\":\"2\",\"name\":\"\"}]", plain);
            back = C.ConvJSonToDt(plain, false);
            Assert.Equal(typeof(string), back.Columns["id"].DataType);
            Assert.Equal("2", back.Rows[1]["id"]);

            Assert.Null(C.ConvJSonToDt("not json"));
        }

        [Fact]
        public void ConvEnum()
        {
            // "5" maps to Friday; unparsable text gives default(DayOfWeek), Sunday.
            Assert.Equal(DayOfWeek.Friday, C.ConvEnum<DayOfWeek>("5"));
            Assert.Equal(DayOfWeek.Sunday, C.ConvEnum<DayOfWeek>("x"));
        }
    }
}
