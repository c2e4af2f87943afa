/*
 * Turns loosely typed values, such as strings, DateTime objects and raw cell values, into display
 * strings: AD and ROC dates and year-months, weekday names, times, grouped or rounded numbers,
 * byte sizes, and JSON to and from DataTable. ConvDate is the core date routine. It brings every
 * date input to a checked "yyyy/MM/dd" string, which ConvAdDate, ConvRocDate, ConvWeek and
 * ConvDateTimeString then reuse. Bad input mostly yields an empty string, zero or a default value
 * rather than an exception; ChangeType and ConvJSonToDt swallow exceptions outright. All members
 * are static and share no state, so calls can come in any order.
 */
using System;
using System.Data;
using System.Globalization;
using System.Web.Script.Serialization;

namespace BaseClass
{
    /// <summary>
    /// 轉換類型欄位 提供通用的方法轉換類型
    /// </summary>
    public class Convert
    {
        /// <summary>
        /// 轉換null值為空白字串
        /// </summary>
        /// <param name="check">轉換之物件</param>
        /// <returns>回傳字串</returns>
        public static string NullToEmpty(object check)
        {
            // System.Convert.ToString gives an empty string for null, so callers can call Trim on
            // the result without a null check.
            return System.Convert.ToString(check);
        }

        /// <summary>
        /// 轉換null值為零
        /// </summary>
        /// <param name="check">轉換之物件</param>
        /// <returns>回傳字串</returns>
        public static object NullToZero(object check)
        {
            // Null, empty and whitespace-only input all yield a boxed int 0; any other value is
            // returned unchanged, not converted to a number, so a string "12" stays a string.
            if (string.IsNullOrEmpty(System.Convert.ToString(check).Trim()))
            {
                return 0;
            }
            else
                return check;
        }

        /// <summary>
        /// 轉換型態
        /// </summary>
        /// <typeparam name="T">轉換之型別</typeparam>
        /// <param name="check">轉換前物件</param>
        /// <returns>回傳型別</returns>
        public static T ChangeType<T>(object check)
        {
            // The fallback is default(T), so a failed conversion to int gives 0 and a failed
            // conversion to a reference type gives null.
            return ChangeType(check, default(T));
        }

        /// <summary>
        /// 轉換型態，failed時傳回defaultValue
        /// </summary>
        /// <typeparam name="T">轉換之型別</typeparam>
        /// <param name="check">轉換前物件</param>
        /// <param name="defaultValue">轉換失敗時之傳回值</param>
        /// <returns>轉換後之物件</returns>
        public static T ChangeType<T>(object check, T defaultValue)
        {
            try
            {
                // System.Convert.ChangeType needs an IConvertible source; a null source for a
                // value type, an unparsable string or an out-of-range number all throw here.
                return (T)System.Convert.ChangeType(check, typeof(T));
            }
            catch
            {
                // Every exception is swallowed, including format and overflow errors, so callers
                // cannot tell a failed conversion from a real value equal to defaultValue.
                return defaultValue;
            }
        }

        /// <summary>
        /// 轉換西元日期 轉換之格式 YYYYMMDD轉為YYYY/MM/DD
        /// </summary>
        /// <param name="value">轉換前日期之物件</param>
        /// <returns>回傳字串</returns>
        public static string ConvAdDate(object value)
        {
            return ConvDate(value, Date.DateType.AD);
        }

        /// <summary>
        /// 轉換西元年月 轉換之格式 YYYMM轉為YYYY/MM
        /// </summary>
        /// <param name="value">轉換前之年月物件</param>
        /// <returns>回傳字串</returns>
        public static string ConvAdYM(object value)
        {
            return ConvYM(value, Date.DateType.AD);
        }

        /// <summary>
        /// 轉換民國日期 轉換之格式 yyyyMMdd轉換為 YYY/MM/DD
        /// </summary>
        /// <param name="value">轉換前之物件</param>
        /// <returns>回傳字串</returns>
        public static string ConvRocDate(object value)
        {
            return ConvDate(value, Date.DateType.ROC);
        }

        /// <summary>
        /// 轉換民國年月 格式轉換 YYYYMM轉換為YYY/MM
        /// </summary>
        /// <param name="value">轉換前之民國年月</param>
        /// <returns>轉換後之字串</returns>
        public static string ConvRocYM(object value)
        {
            return ConvYM(value, Date.DateType.ROC);
        }

        /// <summary>
        /// 傳回星期名稱
        /// </summary>
        /// <param name="value">取得星期名稱之日期</param>
        /// <param name="type">星期名稱配置代碼</param>
        /// <returns>回傳字串</returns>
        public static string ConvWeek(object value, string type)
        {
            // ConvDate returns "" for any input it rejects, so an empty result here means no
            // weekday can be computed.
            if (ConvDate(value, Date.DateType.AD) == "") {
                return "";
            }
            else {
                // ConvDate's AD form is always "yyyy/MM/dd" when non-empty, so splitting on '/'
                // gives year, month and day in slots 0, 1 and 2.
                return CaculateWeekDay(
                        ChangeType<int>(ConvDate(value, Date.DateType.AD).Split('/')[0], 0),    //year
                        ChangeType<int>(ConvDate(value, Date.DateType.AD).Split('/')[1], 0),    //month
                        ChangeType<int>(ConvDate(value, Date.DateType.AD).Split('/')[2], 0),    //day
                        type);
            }
        }

        /// <summary>
        /// 計算星期幾
        /// 公式 W = (D+2M+[3(M+1)/5]+Y+[Y/4]-[Y/100]+[Y/400]+1)%7
        ///  ----- 其中 y 、 m 、 d 分別為西元的年月日。 1 、 2 月看作上一年的 13 、 14 月。
        ///  ----- w 除 7 的餘數即為星期幾， 0 代表星期天。
        /// </summary>
        /// <param name="year">西元年</param>
        /// <param name="month">西元月</param>
        /// <param name="day">西元日</param>
        /// <param name="type">回傳之型態，1/2/3，決定為中文/中文(星期)/英文以文字回傳，其他則回傳空字串</param>
        /// <returns></returns>
        private static string CaculateWeekDay(int year, int month, int day, string type)
        {
            // In this formula, January and February count as months 13 and 14 of the previous
            // year, so the leap day falls at the end of the counted year.
            if (month == 1 || month == 2)
            {
                month += 12;
                year--;
            }
            // Example: year 2024, month 1, day 1 becomes month 13 of 2023, giving 1 + 26 + 8 +
            // 2023 + 505 - 20 + 5 + 1 = 2549, and 2549 % 7 = 1, which maps to Monday.
            int w = (day + 2 * month + 3 * (month + 1) / 5 + year + year / 4 - year / 100 + year / 400 + 1) % 7;
            // A type other than "1", "2" or "3" matches no case and leaves this empty string as
            // the result.
            string result = "";
            switch (type){
                case "1":
                    switch (w) {
                        case 0: result = "日"; break;
                        case 1: result = "一"; break;
                        case 2: result = "二"; break;
                        case 3: result = "三"; break;
                        case 4: result = "四"; break;
                        case 5: result = "五"; break;
                        case 6: result = "六"; break;
                    }
                    break;
                case "2":
                    switch (w) {
                        case 0: result = "星期日"; break;
                        case 1: result = "星期一"; break;
                        case 2: result = "星期二"; break;
                        case 3: result = "星期三"; break;
                        case 4: result = "星期四"; break;
                        case 5: result = "星期五"; break;
                        case 6: result = "星期六"; break;
                    }
                    break;
                case "3":
                    switch (w) {
                        case 0: result = "Sunday"; break;
                        case 1: result = "Monday"; break;
                        case 2: result = "Tuesday"; break;
                        case 3: result = "Wednesday"; break;
                        case 4: result = "Thursday"; break;
                        case 5: result = "Friday"; break;
                        case 6: result = "Saturday"; break;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Normalises a date to "yyyy/MM/dd" (AD) or "yyy/MM/dd" (ROC). It returns "" for
        /// non-numeric input, an unsupported length or a date that does not exist.
        /// </summary>
        internal static string ConvDate(object value, Date.DateType dateType)
        {
            // value 為時間格式則進行轉換，其他採用文字格式
            string sDate = "";
            if (value is DateTime)
            {
                // A DateTime is first rendered as eight digits, so it goes through the same
                // length-8 path as a "yyyyMMdd" string.
                sDate = System.Convert.ToDateTime(value).ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo);
            }
            else
            {
                sDate = NullToEmpty(value).Trim();
            }

            // The numeric check runs before int.Parse on the leading digits below.
            if (Validator.IsNumeric(sDate) == false) return "";


            switch (sDate.Length)
            {
                // Lengths 5, 6 and 7 are read as a ROC date whose year has 1, 2 or 3 digits,
                // followed by two-digit month and day; 1911 is added to get the AD year. Example:
                // "1130101" becomes 113 + 1911 = 2024, giving "2024/01/01".
                case 5:
                    sDate = (int.Parse(Text.Left(sDate, 1)) + 1911).ToString() + "/" + Text.Mid(sDate, 1, 2) + "/" + Text.Right(sDate, 2);
                    break;

                case 6:
                    sDate = (int.Parse(Text.Left(sDate, 2)) + 1911).ToString() + "/" + Text.Mid(sDate, 2, 2) + "/" + Text.Right(sDate, 2);
                    break;

                case 7:
                    sDate = (int.Parse(Text.Left(sDate, 3)) + 1911).ToString() + "/" + Text.Mid(sDate, 3, 2) + "/" + Text.Right(sDate, 2);
                    break;

                case 8:
                    // Eight digits are taken as an AD year, month and day, with no year offset.
                    sDate = Text.Left(sDate, 4) + "/" + Text.Mid(sDate, 4, 2) + "/" + Text.Right(sDate, 2);
                    break;

                default:
                    return "";
            }

            DateTime dt;

            // This parse is the only calendar check. A slashed string such as "2024/13/01" or
            // "2023/02/29" fails here and yields "", even though it passed the length switch.
            if (DateTime.TryParse(sDate, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dt) == false) return "";

            // The AD result is the slashed string that was just validated.
            if (dateType == Date.DateType.AD) return sDate;

            sDate = sDate.Replace("/", "");
            // The AD year minus 1911 gets a leading "0" and the last nine characters are kept, so
            // a two-digit ROC year is padded to three. Example: "2024/01/01" gives "0113/01/01",
            // trimmed to "113/01/01"; 1999 gives "088/…".
            return Text.Right("0" + (int.Parse(Text.Left(sDate, 4)) - 1911).ToString() + "/" + Text.Mid(sDate, 4, 2) + "/" + Text.Right(sDate, 2), 9);
        }

        /// <summary>
        /// 格式轉換 YYYMM轉換為YYY/MM 或 YYYY/MM 及驗證是否為年月
        /// </summary>
        /// <param name="value">轉換前之物件</param>
        /// <param name="dateType">轉換之型別</param>
        /// <returns>轉換後之時間字串</returns>
        private static string ConvYM(object value, Date.DateType dateType)
        {
            // Unlike ConvDate, this does not handle a DateTime object specially; the value goes
            // straight through its string form.
            string sDate = NullToEmpty(value).Trim();
            int iYear = 0;
            int iMon = 0;

            if (!Validator.IsNumeric(sDate))
                return "";

            // The last two digits are always the month. Lengths 3 to 5 carry a 1 to 3 digit ROC
            // year (plus 1911), and length 6 carries a four-digit AD year. Example: "11305" gives
            // year 2024 and month 5.
            switch (sDate.Length)
            {
                case 3:
                    iYear = int.Parse(Text.Left(sDate, 1)) + 1911;
                    iMon = int.Parse(Text.Right(sDate, 2));

                    break;

                case 4:
                    iYear = int.Parse(Text.Left(sDate, 2)) + 1911;
                    iMon = int.Parse(Text.Right(sDate, 2));

                    break;

                case 5:
                    iYear = int.Parse(Text.Left(sDate, 3)) + 1911;
                    iMon = int.Parse(Text.Right(sDate, 2));

                    break;

                case 6:
                    iYear = int.Parse(Text.Left(sDate, 4));
                    iMon = int.Parse(Text.Right(sDate, 2));

                    break;

                default:
                    return "";
            }


            // Only the month is range-checked; the year is not validated.
            if (iMon < 1 || iMon > 12)
                return "";

            // The AD year is zero-padded to four digits and the ROC year to three. For example,
            // year 2024 and month 5 become "2024/05" or "113/05".
            if (dateType == Date.DateType.AD)
                return Text.Right("000" + iYear.ToString().Trim(), 4) + "/" + Text.Right("0" + iMon.ToString().Trim(), 2);
            else
                return Text.Right("000" + (iYear - 1911).ToString(), 3) + "/" + Text.Right("0" + iMon.ToString().Trim(), 2);
        }

        /// <summary>
        /// 轉換為短時間格式
        /// </summary>
        /// <param name="value">需轉換的時間格式</param>
        /// <returns>回傳字串</returns>
        public static string ConvTime(object value)
        {
            // The value must be all digits, in HHmm form with leading zeros optional.
            string sTime = NullToEmpty(value).Trim();

            if (Validator.IsNumeric(sTime) == false) return "";

            // Zeros are padded on the left and only the last four characters are kept, so "930"
            // becomes "0930" and then "09:30".
            sTime = Text.Right("0000" + sTime, 4);

            string sConvTime = Text.Left(sTime, 2) + ":" + Text.Right(sTime, 2);

            // Validator.CheckTime has the final say on whether the "HH:mm" string is an acceptable
            // time; if it is not, the result is "".
            if (Validator.CheckTime(sConvTime) == false) return "";

            return sConvTime;
        }

        /// <summary>
        /// 轉換為短時間格式
        /// </summary>
        /// <param name="value">需轉換的時間格式</param>
        /// <returns>回傳字串</returns>
        public static string ConvShortTime(object value)
        {
            string sTime = NullToEmpty(value).Trim();

            if (sTime == "") return "";

            // The original value, not the trimmed string, is passed on, and ConvTime trims it
            // again itself.
            return ConvTime(value);
        }

        /// <summary>
        /// 轉換為長時間模式
        /// </summary>
        /// <param name="value">需轉換的時間格式</param>
        /// <returns>傳回字串</returns>
        public static string ConvLongTime(object value)
        {
            string sTime = NullToEmpty(value).Trim();

            if (sTime == "") return "";

            if (Validator.IsNumeric(sTime) == false) return "";

            // The input is padded to six digits as HHmmss, so "93000" becomes "093000".
            sTime = Text.Right("000000" + sTime, 6);

            // No hour, minute or second range check is made here, unlike ConvTime; any six digits
            // are split as given.
            string sConvTime = Text.Left(sTime, 2) + ":" + Text.Mid(sTime, 2, 2) + ":" + Text.Right(sTime, 2);

            return sConvTime;
        }

        /// <summary>
        /// 轉換為長日期時間
        /// </summary>
        /// <param name="value">需轉換之物件</param>
        /// <returns>回傳字串</returns>
        public static string ConvDateTimeString(object value)
        {
            // sValue stays null for a DateTime input. The numeric check below has to reject that
            // null so the DateTime is formatted directly, before sValue.Length is read.
            string sValue = null;
            long iLongDate = 0;
            long iLongTime = 0;
            TimeSpan tpTimeSpan = new TimeSpan();
            DateTime tDateTime = new DateTime();

            // A DateTime argument is kept as it is. Any other input starts from default(DateTime),
            // which is what comes back when nothing below replaces it.
            if (value is DateTime)
            {
                tDateTime = System.Convert.ToDateTime(value);
            }
            else
            {
                sValue = NullToEmpty(value).Trim();
            }

            // Non-numeric text returns the default DateTime, formatted as "0001/01/01 00:00:00",
            // instead of "".
            if (Validator.IsNumeric(sValue) == false)
            {
                return tDateTime.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
            }

            // The last four digits are read as HHmm and the rest as the date. Example:
            // "202401010930" gives date 20240101 and time 930, and the lost leading zero is
            // restored when ConvShortTime pads it.
            iLongDate = System.Convert.ToInt64(value) / 10000;
            iLongTime = System.Convert.ToInt64(value) % 10000;

            // Lengths without a case, and dates that ConvAdDate rejects ("" for an impossible
            // date such as month 13), leave tDateTime at its default value.
            switch (sValue.Length)
            {
                case 5:
                case 6:
                case 7:
                    if (ConvAdDate(sValue) != "")
                        tDateTime = System.Convert.ToDateTime(ConvAdDate(sValue), DateTimeFormatInfo.InvariantInfo);
                    break;

                // Unlike the ROC-length cases, this parse and the one for length 12 use the
                // current culture rather than InvariantInfo.
                case 8:
                    if (ConvAdDate(value) != "")
                        tDateTime = System.Convert.ToDateTime(ConvAdDate(value));
                    break;

                case 10:
                    // Lengths 10, 11 and 12 are a 6-digit ROC, 7-digit ROC or 8-digit AD date
                    // followed by four time digits. All three cases run the same steps.
                    sValue = ConvShortTime(iLongTime);

                    // ConvShortTime returns "" for an invalid time, and ConvAdDate "" for an
                    // impossible date. In either case the date is not applied and the default
                    // DateTime is returned.
                    if (sValue.Split(':').Length == 2 && ConvAdDate(iLongDate) != "")
                    {
                        // A valid "HH:mm" from ConvShortTime is turned into an offset of that many
                        // hours and minutes, which is then added to midnight of the parsed date.
                        tpTimeSpan = new TimeSpan(0, System.Convert.ToInt16(sValue.Split(':')[0]), System.Convert.ToInt16(sValue.Split(':')[1]), 0);

                        tDateTime = System.Convert.ToDateTime(ConvAdDate(iLongDate), DateTimeFormatInfo.InvariantInfo);

                        tDateTime = tDateTime + tpTimeSpan;
                    }

                    break;

                case 11:
                    sValue = ConvShortTime(iLongTime);

                    if (sValue.Split(':').Length == 2 && ConvAdDate(iLongDate) != "")
                    {
                        tpTimeSpan = new TimeSpan(0, System.Convert.ToInt16(sValue.Split(':')[0]), System.Convert.ToInt16(sValue.Split(':')[1]), 0);

                        tDateTime = System.Convert.ToDateTime(ConvAdDate(iLongDate), DateTimeFormatInfo.InvariantInfo);

                        tDateTime = tDateTime + tpTimeSpan;
                    }

                    break;

                case 12:
                    sValue = ConvShortTime(iLongTime);

                    if (sValue.Split(':').Length == 2 && ConvAdDate(iLongDate) != "")
                    {
                        tpTimeSpan = new TimeSpan(0, System.Convert.ToInt16(sValue.Split(':')[0]), System.Convert.ToInt16(sValue.Split(':')[1]), 0);

                        // This parse uses the current culture, whereas the length 10 and 11 cases
                        // parse with InvariantInfo.
                        tDateTime = System.Convert.ToDateTime(ConvAdDate(iLongDate));

                        tDateTime = tDateTime + tpTimeSpan;
                    }

                    break;
            }

            return tDateTime.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// 格式化為整數千分位字串
        /// </summary>
        /// <param name="value">格式轉換之物件</param>
        /// <returns>轉換後之字串</returns>
        public static string ConvNumeric(object value)
        {
            return ConvNumeric(value, 0);
        }

        /// <summary>
        /// 格式化數字
        /// </summary>
        /// <param name="value">轉換之物件</param>
        /// <param name="decimalLength">格式化之長度</param>
        /// <returns>回傳字串</returns>
        public static string ConvNumeric(object value, int decimalLength)
        {
            string m_value = NullToEmpty(value);
            if (!Validator.IsNumeric(m_value))
            {
                m_value = "0";
            }
            // The N format groups digits and shows decimalLength decimal places under the current
            // culture. Non-numeric input is shown as zero, for example "0" or "0.00". Example:
            // 1234567.891 with 2 becomes "1,234,567.89" in a culture that groups with commas.
            return string.Format("{0:N" + decimalLength + "}", double.Parse(m_value));
        }

        /// <summary>
        /// 數字四捨五入
        /// </summary>
        /// <param name="value">輸入數字(物件)</param>
        /// <param name="decimalLength">小數點後位數</param>
        /// <returns>輸出數字(字串)</returns>
        public static string Conv45Num(object value, int decimalLength)
        {
            string m_value = NullToEmpty(value);
            if (!Validator.IsNumeric(m_value))
            {
                m_value = "0";
            }
            // Midpoints round away from zero, so 2.5 becomes 3 and -2.5 becomes -3 at zero places.
            // The result is not padded, so 2.50 prints as "2.5". A decimalLength outside 0 to 15
            // makes Math.Round throw.
            return Math.Round(double.Parse(m_value), decimalLength, MidpointRounding.AwayFromZero).ToString();
        }

        /// <summary>
        /// 轉換為flexgrid可分行格式字串
        /// </summary>
        /// <param name="value">轉換之物件</param>
        /// <param name="iSplit">分行之長度</param>
        /// <returns>回傳字串</returns>
        public static string ConvBrStr(object value, int iSplit)
        {
            string sValue = NullToEmpty(value);
            string sRtn = "";

            // A zero width returns the text unchanged and avoids dividing by zero.
            if (iSplit != 0)
            {
                // iLength counts the full chunks and iElse the leftover characters. For "abcdefg"
                // with width 3, that is 2 full chunks and 1 leftover, giving "abc<br/>def<br/>g".
                int iLength = sValue.Length / iSplit;
                int iElse = sValue.Length - iLength * iSplit;

                // The loop runs one extra time for the leftover. When the length is an exact
                // multiple, that pass adds an empty substring, so "abcdef" with width 3 ends in
                // "<br/>".
                for (int i = 0; i <= iLength; i++)
                {
                    if (i != iLength)
                    {
                        sRtn += sValue.Substring(i * iSplit, iSplit) + "<br/>";
                    }
                    else
                    {
                        sRtn += sValue.Substring(i * iSplit, iElse);
                    }
                }
            }
            else
            {
                sRtn = sValue;
            }
            return sRtn;
        }

        /// <summary>
        /// 輸出檔案大小轉換
        /// </summary>
        /// <param name="count">檔案大小</param>
        /// <returns>輸出字串</returns>
        public static string ConvSize(long count)
        {
            string sReturn = "";
            // 1073741824 is 1024³, one GB, so lGB * 1024 is one TB.
            long lGB = 1073741824L;

            // Each threshold uses a strict "greater than" and integer division truncates. So
            // exactly 1024 prints as "1024 B", and 1536 prints as "1 KB".
            if (count > 1024)
            {
                if (count > 1048576)
                {
                    if (count > lGB)
                    {
                        if (count > lGB * 1024)
                            sReturn = (count / (lGB * 1024)) + " TB";//獲得TB
                        else
                            sReturn = (count / lGB) + " GB";//獲得GB
                    }
                    else
                    {
                        sReturn = (count / 1048576) + " MB";//獲得MB
                    }
                }
                else
                {
                    sReturn = (count / 1024) + " KB";//獲得KB
                }
            }
            else
            {
                sReturn = count + " B";//獲得Byte
            }
            return sReturn;
        }

        /// <summary>
        /// 比較兩個 DataTable 資料筆數與欄位內容是否一樣
        /// </summary>
        /// <param name="dt1">基本 Table</param>
        /// <param name="dt2">要 比較的 Table</param>
        /// <returns>不相同的資料列</returns>
        public static DataTable CompareTwoDataTable(DataTable dt1, DataTable dt2)
        {
            // The result has dt1's columns and holds copies of dt1 rows that either have no dt2
            // row with the same primary key or differ from it in some column. Rows that exist only
            // in dt2 are not reported.
            DataTable ChangeTable = dt1.Clone();
            foreach (DataRow dr in dt1.Rows)
            {
                // The key values are read from dt1's primary key columns. Rows.Find needs a
                // primary key on both tables and throws MissingPrimaryKeyException without one.
                object[] keys = new object[dt1.PrimaryKey.Length];
                for (int i = 0; i < dt1.PrimaryKey.Length; i++)
                {
                    keys[i] = dr[dt1.PrimaryKey[i].ColumnName];
                }
                // Looking the row up by its own key normally returns dr itself. A null result is
                // simply skipped.
                DataRow dr1 = dt1.Rows.Find(keys);
                DataRow dr2 = dt2.Rows.Find(keys);
                if (dr1 == null)
                {
                    continue;
                }
                // A dt1 row with no matching key in dt2 counts as changed.
                if (dr2 == null)
                {
                    ChangeTable.ImportRow(dr1);
                    continue;
                }
                // Columns are compared by position, so dt2 must have at least as many columns, in
                // the same order. Values are compared as trimmed strings, so "1 " equals "1" and
                // DBNull equals "".
                for (int i = 0; i < dt1.Columns.Count; i++)
                    if (dr1[i].ToString().Trim() != dr2[i].ToString().Trim())
                    {
                        ChangeTable.ImportRow(dr1);
                        break;
                    }
            }
            return ChangeTable;
        }

        /// <summary>
        /// Builds a list of column-name-to-string dictionaries, one per row. ConvJSonToDt reads
        /// back this same layout.
        /// </summary>
        public static string ConvDtToJSon(DataTable dt, bool bHeader)
        {
            System.Collections.Generic.List<object> oRows =
                new System.Collections.Generic.List<object>();

            if (bHeader)
            {
                System.Collections.Generic.Dictionary<string, string> m = new
                    System.Collections.Generic.Dictionary<string, string>();
                foreach (System.Data.DataColumn col in dt.Columns)
                {
                    // When bHeader is set, the first list entry maps each column to its type name,
                    // such as "System.Int32". ConvJSonToDt uses it to rebuild typed columns.
                    m.Add(col.ColumnName, col.DataType.ToString());
                }

                oRows.Add(m);
            }

            foreach (System.Data.DataRow dr in dt.Rows)
            {
                System.Collections.Generic.Dictionary<string, string> m = new
                System.Collections.Generic.Dictionary<string, string>();

                foreach (System.Data.DataColumn col in dt.Columns)
                {
                    // Every value is stored as its ToString text, so DBNull becomes "" and dates
                    // and numbers follow the current culture.
                    string val = dr[col.ColumnName].ToString();
                    m.Add(col.ColumnName, val);
                }
                oRows.Add(m);
            }

            System.Web.Script.Serialization.JavaScriptSerializer serializer =
                new System.Web.Script.Serialization.JavaScriptSerializer();

            // JavaScriptSerializer throws if the output would exceed its MaxJsonLength, which
            // defaults to 2,097,152 characters.
            return serializer.Serialize(oRows);
        }

        public static string ConvDtToJSon(DataTable dt)
        {
            return ConvDtToJSon(dt, true);
        }

        public static DataTable ConvJSonToDt(string sInput, bool bHeader)
        {
            System.Web.Script.Serialization.JavaScriptSerializer serializer =
                new System.Web.Script.Serialization.JavaScriptSerializer();

            DataTable oReturn = new DataTable();

            try
            {
                System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> oRowsList;
                // Every occurrence of "JSON" is removed from the whole input, including inside
                // values, before it is parsed as a list of string-to-string objects.
                oRowsList = serializer.Deserialize<System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>>>(sInput.Replace("JSON", ""));

                System.Collections.Generic.Dictionary<string, string> oRow = new System.Collections.Generic.Dictionary<string, string>();

                if (bHeader)
                {
                    // With a header, entry 0 is taken as the schema; an empty list throws here and
                    // the method returns null.
                    foreach (string sKey in oRowsList[0].Keys)
                    {
                        // Type.GetType resolves names such as "System.String" or "System.Int32".
                        // Type names from other assemblies may not resolve without an
                        // assembly-qualified name.
                        oReturn.Columns.Add(sKey, System.Type.GetType(oRowsList[0][sKey]));
                    }

                    if (oRowsList.Count > 1)
                    {
                        for (int i = 1; i < oRowsList.Count; i++)
                        {
                            oRow = oRowsList[i];
                            System.Collections.Generic.List<object> rowValue = new System.Collections.Generic.List<object>();

                            int j = 0;

                            foreach (string sRowValue in oRow.Values)
                            {
                                object oValue = sRowValue;
                                // A value containing ".aspx" and exactly one "@" keeps only the
                                // part before the "@".
                                if (sRowValue.Contains("@") && sRowValue.Contains(".aspx") && sRowValue.Split('@').Length == 2)
                                {
                                    oValue = sRowValue.Split('@')[0];
                                }
                                // Values are matched to columns by position j, so each row's keys
                                // must come in the header's order. An empty string in a non-string
                                // column is replaced by that column's DefaultValue, which is
                                // DBNull unless one was set.
                                if ((string)oValue == "" && oReturn.Columns[j].DataType != System.Type.GetType("System.String"))
                                {
                                    oValue = oReturn.Columns[j].DefaultValue;
                                }
                                rowValue.Add(oValue);
                                j += 1;
                            }
                            // Rows.Add converts each string to its column's type. A value that
                            // cannot be converted throws, and the method then returns null.
                            oReturn.Rows.Add(rowValue.ToArray());
                        }
                    }
                }
                else
                {
                    // Without a header, the first entry supplies both the column names and the
                    // first data row, and every column is a string.
                    if (oRowsList.Count > 0)
                    {
                        foreach (string sKey in oRowsList[0].Keys)
                        {
                            oReturn.Columns.Add(sKey);
                        }

                        for (int i = 0; i < oRowsList.Count; i++)
                        {
                            oRow = oRowsList[i];
                            System.Collections.Generic.List<string> rowValue = new System.Collections.Generic.List<string>();

                            foreach (string sRowValue in oRow.Values)
                            {
                                string sValue = sRowValue;
                                if (sRowValue.Contains("@") && sRowValue.Contains(".aspx") && sRowValue.Split('@').Length == 2)
                                {
                                    sValue = sRowValue.Split('@')[0];
                                }
                                rowValue.Add(sValue);
                            }
                            oReturn.Rows.Add(rowValue.ToArray());
                        }
                    }
                }
            }
            catch
            {
                // Any failure returns null, including a null input, invalid JSON or a bad value; a
                // valid but empty result is a table, not null.
                oReturn = null;
            }
            return oReturn;
        }

        public static DataTable ConvJSonToDt(string sInput)
        {
            return ConvJSonToDt(sInput, true);
        }

        /// <summary>
        /// 將Enum轉換為User能閱讀的格式
        /// </summary>
        /// <typeparam name="T">Enum Type</typeparam>
        /// <param name="value">Enum Obj. value</param>
        /// <returns></returns>
        public static T ConvEnum<T>(object value)
        {
            // Input that does not convert to int becomes 0, so it maps to the enum member whose
            // value is 0.
            int iEnumValue = ChangeType<int>(value);
            // Enum.Parse accepts a numeric string even when no member has that value, so undefined
            // numbers come back as raw enum values. It throws if T is not an enum type.
            return (T)Enum.Parse(typeof(T), iEnumValue.ToString());
        }

    }
}
