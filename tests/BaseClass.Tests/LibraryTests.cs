/*
 * Covers the smaller static helpers: Date, Html, IO, the numeric length extensions, SqlString,
 * Text with its Encryption part, and Validator, plus Chinese and width conversions in a second
 * block of the namespace. Each fact calls one helper with literal input; the current-date fact
 * compares against DateTime.Now, and the IO fact writes to a fresh temporary directory it deletes
 * afterwards. Invalid input is expected to give "", 0 or false.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Web.UI.WebControls;
using Xunit;

namespace BaseClass.Tests
{
    public class DateTests
    {
        [Fact]
        public void CurrentDates()
        {
            DateTime now = DateTime.Now;
            // ROC year is AD year minus 1911, padded to three digits.
            string rocYear = (now.Year - 1911).ToString("000");
            Assert.Equal(now.Year.ToString() + now.Month.ToString("00") + now.Day.ToString("00"), Date.GetCurrentAdDate());
            Assert.StartsWith(Date.GetCurrentAdDate(), Date.GetCurrentAdDateTime());
            Assert.Equal(now.ToString("yyyyMM"), Date.GetCurrentAdYM());
            Assert.Equal(rocYear, Date.GetCurrentRocYear());
            Assert.Equal(rocYear + now.ToString("MMdd"), Date.GetCurrentRocDate());
            // Eleven characters are a seven-digit ROC date plus HHmm.
            Assert.Equal(11, Date.GetCurrentRocDateTime().Length);
            Assert.Equal(rocYear + now.ToString("MM"), Date.GetCurrentRocYM());
            Assert.Equal(Date.GetCurrentRocYM() + "01", Date.GetCurrentRocFirstDate());
            Assert.Equal(Date.GetCurrentRocYM() + DateTime.DaysInMonth(now.Year, now.Month), Date.GetCurrentRocLastDate());
            Assert.Equal(4, Date.GetCurrentTime().Length);
        }

        [Fact]
        public void Months()
        {
            // Output keeps the input's form: "11312" rolls into ROC year 114, "9901" steps back to
            // "9812" with no padding, and six digits stay AD.
            Assert.Equal("11401", Date.GetNextMonth("11312"));
            Assert.Equal("202402", Date.GetNextMonth("202401"));
            Assert.Equal("9812", Date.GetPrevMonth("9901"));
            Assert.Equal("202311", Date.GetPrevMonth("202312"));
            // One digit and a full seven-digit date are both rejected.
            Assert.Equal("", Date.GetNextMonth("1"));
            Assert.Equal("", Date.GetPrevMonth("1130101"));
            // ROC 113 is 2024, a leap year, so February has 29 days; month 13 gives 0.
            Assert.Equal(29, Date.GetMonthLastDay("113", "02"));
            Assert.Equal(28, Date.GetMonthLastDay("2023", "02"));
            Assert.Equal(0, Date.GetMonthLastDay("2024", "13"));
        }

        [Fact]
        public void Days()
        {
            // 113 is 2024, so two days after 02-28 pass 02-29 and land on 03-01.
            Assert.Equal("1130301", Date.GetAddDays("1130228", 2));
            Assert.Equal("20240229", Date.GetAddDays("20240228", 1));
            Assert.Equal("", Date.GetAddDays("1", 1));
            Assert.Equal("", Date.GetAddDays("1131301", 1));
            // The two dates may mix forms: ROC 2024-01-01 to AD 2024-02-01 is 31 days.
            Assert.Equal(31, Date.GetDayDiff("1130101", "20240201"));
            Assert.Equal(0, Date.GetDayDiff("x", "20240201"));
        }
    }

    public class HtmlTests
    {
        [Fact]
        public void Conversions()
        {
            // \r\n, \n and \r each become one break.
            Assert.Equal("a<BR/>b<BR/>c<BR/>d", Html.ConvertBR("a\r\nb\nc\rd"));
            // Quotes and line breaks, including <BR/>, are escaped for a script string; with true
            // a double quote becomes &quot; instead.
            Assert.Equal("a\\'b\\\"c\\nd\\ne", Html.ConvertJSString("a'b\"c\r\nd<BR/>e", false));
            Assert.Equal("a\\'b&quot;c", Html.ConvertJSString("a'b\"c", true));
            // The backslash is doubled before the quote is escaped, so a\'b gives a, three
            // backslashes, quote, b.
            Assert.Equal("a\\\\\\'b", Html.ConvertJSString("a\\'b", false));
            Assert.Equal("#FF0AAB", Html.ConvertColor(Color.FromArgb(255, 10, 171)));
            // Color.Empty maps to white, not to its zero components.
            Assert.Equal("#FFFFFF", Html.ConvertColor(Color.Empty));
            Assert.Equal("Hi there", Html.RemoveTAG("<p class='x'>Hi <b>there</b></p>"));
            string unclosed = null;
            // On a background thread with a five-second Join, a backtracking pattern fails the
            // test instead of hanging the run.
            Thread remove = new Thread(() => unclosed = Html.RemoveTAG("<" + new string('a', 40))) { IsBackground = true };
            remove.Start();
            Assert.True(remove.Join(5000), "RemoveTAG backtracks on an unclosed tag");
            Assert.Equal("<" + new string('a', 40), unclosed);
        }

        [Fact]
        public void ControlToHTML()
        {
            // An ID or a style would start System.Web's configuration, which then reads web.config in place of App.config.
            Assert.Equal("<span>a &amp; b</span>", Html.ControlToHTML(new Label { Text = "a &amp; b" }));
        }
    }

    public class IOTests
    {
        [Fact]
        public void WriteTextFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string file = Path.Combine(dir, "sub", "log.txt");
            // The missing "sub" directory is created, and default writes append a decorated entry.
            Assert.True(IO.WriteTextFile(file, "one"));
            Assert.True(IO.WriteTextFile(file, "two"));
            string[] lines = File.ReadAllLines(file);
            // Two decorated entries give seven lines: a "-- " header with the date, the text
            // followed by 66 dashes, and the second text on the last line.
            Assert.Equal(7, lines.Length);
            Assert.StartsWith("-- " + DateTime.Now.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture), lines[1]);
            Assert.Equal("one" + new string('-', 66), lines[3]);
            Assert.Equal("two", lines[6]);

            // Create mode with false overwrites and writes the text alone.
            Assert.True(IO.WriteTextFile(file, "plain", FileMode.Create, false));
            Assert.Equal("plain", File.ReadAllText(file));

            // A path under an existing file fails and returns false instead of throwing.
            Assert.False(IO.WriteTextFile(Path.Combine(file, "x.txt"), "no"));
            Directory.Delete(dir, true);
        }
    }

    public class NumericAndSqlStringTests
    {
        [Fact]
        public void Lengths()
        {
            Assert.Equal(3, 123.IntegerLength());
            // IntegerLength counts digits before the point, DecimalLength those after, so 12m has
            // 0.
            Assert.Equal(2, 12.345m.IntegerLength());
            Assert.Equal(3, 12.345m.DecimalLength());
            Assert.Equal(0, 12m.DecimalLength());
        }

        [Fact]
        public void SqlDates()
        {
            // The exact T-SQL text is pinned; a blank alias, as in the next call, leaves out the
            // "as" clause.
            Assert.Equal(" case  when len(d)>=5 and len(d)<=7 and d >0 then replace(right(convert(date, '2'+right('000'+cast (d as varchar) ,7),102),9),'-','/')else '' end as [D]",
                SqlString.IntToRocDate("d", "D"));
            Assert.Equal(" case  when len(d)>=5 and len(d)<=7 and d >0 then replace(convert(date, cast(d/10000+1911 as varchar)+right(cast(d as varchar),4),102),'-','/') else '' end",
                SqlString.IntToAdDate("d", " "));
        }
    }

    public class TextTests
    {
        [Fact]
        public void Substrings()
        {
            Assert.Equal("abc", Text.Left("abc", 5));
            Assert.Equal("bc", Text.Right("abc", 2));
            Assert.Equal("abc", Text.Right("abc", 9));
            // Mid starts at a zero-based index and clamps the length, and a start past the end
            // gives "".
            Assert.Equal("cde", Text.Mid("abcdef", 2, 3));
            Assert.Equal("ef", Text.Mid("abcdef", 4, 9));
            Assert.Equal("", Text.Mid("abc", 5));
            // Single quotes are doubled and a space is put after "<".
            Assert.Equal("a''< %b", Text.SecureText("a'<%b"));
            Assert.Equal("", Text.SecureText(null));
            // Each Chinese character counts as 2: 2 + 2 + 1 = 5.
            Assert.Equal(5, Text.StrLength("中文a"));
        }

        [Fact]
        public void StrToUnicode()
        {
            // Decimal &#N; references become characters; "&#x;" has no number and stays as
            // written.
            Assert.Equal("x中y文z", Text.StrToUnicode("x&#20013;y&#25991;z"));
            Assert.Equal("中abc中", Text.StrToUnicode("&#20013;abc&#20013;"));
            Assert.Equal("AB", Text.StrToUnicode("&#65;&#66;"));
            Assert.Equal("a&#x;b", Text.StrToUnicode("a&#x;b"));
        }

        [Fact]
        public void Encryption()
        {
            string des = Text.Encryption.DESEncode("秘密 text", "key");
            Assert.NotEqual("秘密 text", des);
            // A wrong key gives "" rather than an exception, for DES and AES alike.
            Assert.Equal("秘密 text", Text.Encryption.DESDecode(des, "key"));
            Assert.Equal("", Text.Encryption.DESDecode(des, "other"));
            string aes = Text.Encryption.AESEncode("秘密 text", "a longer key");
            Assert.Equal("秘密 text", Text.Encryption.AESDecode(aes, "a longer key"));
            Assert.Equal("", Text.Encryption.AESDecode(aes, "wrong"));
            // The MD5 digest of "abc" in uppercase hex.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Text.Encryption.MD5Encode("abc"));
            Assert.Equal("", Text.Encryption.AESEncode("", "k"));
        }
    }

    public class ValidatorTests
    {
        [Fact]
        public void Formats()
        {
            Assert.True(Validator.CheckEmail("a.b@c.com.tw"));
            Assert.False(Validator.CheckEmail("abc"));
            Assert.True(Validator.CheckTime("23:59"));
            // A one-digit hour is accepted, and 24:00 is not.
            Assert.True(Validator.CheckTime("9:05"));
            Assert.False(Validator.CheckTime("24:00"));
            Assert.True(Validator.CheckUrl("http://x.com/a?b=1"));
            Assert.False(Validator.CheckUrl(""));
            Assert.False(Validator.CheckUrl("not a url"));
            // Exponent notation counts as numeric.
            Assert.True(Validator.IsNumeric("1e3"));
            Assert.False(Validator.IsNumeric("x"));
        }

        [Fact]
        public void Dates()
        {
            Assert.True(Validator.CheckRocYear("113"));
            Assert.False(Validator.CheckRocYear("1130"));
            Assert.False(Validator.CheckRocYear("abc"));
            Assert.True(Validator.CheckAdDate("20240229"));
            Assert.False(Validator.CheckAdDate("20230229"));
            // An empty AD date passes.
            Assert.True(Validator.CheckAdDate(""));
            Assert.True(Validator.CheckRocDate("1130229"));
            // ROC dates may have six digits; 1120229 is 2023-02-29, which does not exist.
            Assert.True(Validator.CheckRocDate("990105"));
            Assert.False(Validator.CheckRocDate("1120229"));
        }

        [Fact]
        public void Identities()
        {
            Assert.True(Validator.CheckRocID("A123456789"));
            // A letter and nine digits must match the check digit, so changing the last digit
            // fails, as do a leading digit, wrong length, a non-digit or a leading space.
            Assert.False(Validator.CheckRocID("A123456788"));
            Assert.False(Validator.CheckRocID("1123456789"));
            Assert.False(Validator.CheckRocID("A12345678"));
            Assert.False(Validator.CheckRocID("A12345678X"));
            Assert.False(Validator.CheckRocID(" A12345678"));
            Assert.True(Validator.CheckPID("AC01234567"));
            Assert.False(Validator.CheckPID("AC01234568"));
            // The second character must be a letter here.
            Assert.False(Validator.CheckPID("A101234567"));
            Assert.True(Validator.CheckCompanyNo("04595257"));
            // Eight digits with a passing check sum; "12345669" fails it.
            Assert.True(Validator.CheckCompanyNo("12345675"));
            Assert.False(Validator.CheckCompanyNo("12345669"));
            Assert.False(Validator.CheckCompanyNo("1234567"));
            Assert.False(Validator.CheckCompanyNo("1234567A"));
            Assert.Equal(65, Validator.Asc("A"));
            // Asc takes only a single character and throws ApplicationException otherwise.
            Assert.Throws<ApplicationException>(() => Validator.Asc("ab"));
        }
    }
}

namespace BaseClass.Tests
{
    public class TextConversionTests
    {
        [Fact]
        public void ChineseConversions()
        {
            // Traditional to simplified and back, by character.
            Assert.Equal("繁体中文", Text.Big5ToGb("繁體中文"));
            Assert.Equal("繁體中文", Text.GbToBig5("繁体中文"));
        }

        [Fact]
        public void WidthConversions()
        {
            // Full-width letters and digits, with the ideographic space for a blank.
            Assert.Equal("ａｂｃ　１２３", Text.StrTo2Char("abc 123"));
            Assert.Equal("abc 123", Text.StrToHalfChar("ａｂｃ　１２３"));
        }

        [Fact]
        public void EmptyInputComesBackUnchanged()
        {
            // null and "" both come back as "".
            Assert.Equal("", Text.Big5ToGb(null));
            Assert.Equal("", Text.GbToBig5(""));
            Assert.Equal("", Text.StrTo2Char(null));
            Assert.Equal("", Text.StrToHalfChar(""));
        }
    }
}
