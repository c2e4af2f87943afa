/*
 * Date helpers that work on strings in two calendars: AD dates as yyyyMMdd, and ROC dates whose
 * year is the AD year minus 1911, written as three digits. The current-date methods read
 * DateTime.Now and build their text from GetCurrentRocYear plus two-digit fields. GetNextMonth and
 * GetPrevMonth shift year-month strings by one month. GetAddDays and GetDayDiff pass their input
 * to the Convert helpers to get AD text, then parse it with the invariant culture.
 */
using System;
using System.Globalization;

namespace BaseClass
{
    /// <summary>
    /// 時間函數
    /// </summary>
    public class Date
    {
        /// <summary>
        /// 取得目前西元年月日　格式yyyyMMdd
        /// </summary>
        public static string GetCurrentAdDate()
        {
            return DateTime.Now.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// 取得目前西元年月日時分　格式yyyyMMddHHmm
        /// </summary>
        public static string GetCurrentAdDateTime()
        {
            return DateTime.Now.ToString("yyyyMMddHHmm", DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// 取得目前西元年月　格式yyyyMM
        /// </summary>
        public static string GetCurrentAdYM()
        {
            return DateTime.Now.ToString("yyyyMM", DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// 取得目前民國年月日　格式yyyMMdd
        /// </summary>
        public static string GetCurrentRocDate()
        {
            // Joins the three-digit ROC year with zero-padded month and day into seven characters,
            // such as "1130105".
            return Date.GetCurrentRocYear() + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00");
        }

        /// <summary>
        /// 取得目前民國年月日時分　格式yyyMMddHHmm
        /// </summary>
        public static string GetCurrentRocDateTime()
        {
            return Date.GetCurrentRocDate() + DateTime.Now.Hour.ToString("00") + DateTime.Now.Minute.ToString("00");
        }

        /// <summary>
        /// 取得目前民國年月　格式yyyMM
        /// </summary>
        public static string GetCurrentRocYM()
        {
            return Date.GetCurrentRocYear() + DateTime.Now.Month.ToString("00");
        }

        /// <summary>
        /// 取得目前民國年
        /// </summary>
        public static string GetCurrentRocYear()
        {
            // Subtracts 1911 from the AD year and pads to three digits: AD 2024 gives "113", and
            // AD 2010 gives 99, padded to "099".
            return (DateTime.Now.Year - 1911).ToString("000");
        }

        /// <summary>
        /// 取得目前民國年月第一天
        /// </summary>
        public static string GetCurrentRocFirstDate()
        {
            return GetCurrentRocYM() + "01";
        }

        /// <summary>
        /// 取得目前民國年月最後一天
        /// </summary>
        public static string GetCurrentRocLastDate()
        {
            string Year = Date.GetCurrentRocYear();
            string Month = DateTime.Now.Month.ToString("00");
            // GetMonthLastDay sees a three-character year and adds 1911 back, so the last day
            // follows the AD calendar, leap years included.
            return Year + Month + Date.GetMonthLastDay(Year, Month);
        }

        /// <summary>
        /// 取得目前時間　格式HHmm
        /// </summary>
        public static string GetCurrentTime()
        {
            return DateTime.Now.Hour.ToString("00") + DateTime.Now.Minute.ToString("00");
        }

        /// <summary>
        /// 取得下個月日期
        /// <param name="strYM">字串</param>
        /// </summary>
        public static string GetNextMonth(string strYM)
        {
            string sDate = strYM.Trim();
            int Year;
            int Month;
            // The trimmed length picks the year width: 4 means a two-digit year, 5 a three-digit
            // ROC year and 6 a four-digit AD year. The last two characters are always the month,
            // and any other length returns "". Non-digits make Int32.Parse throw.
            switch (sDate.Length)
            {
                case 4:
                    Year = Int32.Parse(Text.Left(sDate, 2));
                    Month = Int32.Parse(Text.Right(sDate, 2));
                    break;
                case 5:
                    Year = Int32.Parse(Text.Left(sDate, 3));
                    Month = Int32.Parse(Text.Right(sDate, 2));
                    break;
                case 6:
                    Year = Int32.Parse(Text.Left(sDate, 4));
                    Month = Int32.Parse(Text.Right(sDate, 2));
                    break;
                default:
                    return "";
            }
            // Month 12 rolls over to month 1 of the next year: "11312" becomes year 114, month 1,
            // giving "11401".
            Month += 1;
            if (Month >= 13)
            {
                Year += 1;
                Month = 1;
            }
            // The year is written without padding, so the output can be shorter than the input:
            // "09905" returns "9906".
            return Year.ToString().Trim() + Text.Right("00" + Month.ToString().Trim(), 2);
        }

        /// <summary>
        /// 取得上個月日期
        /// <param name="strYM">字串</param>
        /// </summary>
        public static string GetPrevMonth(string strYM)
        {
            string sDate = strYM.Trim();
            int Year;
            int Month;
            switch (sDate.Length)
            {
                case 4:
                    Year = Int32.Parse(Text.Left(sDate, 2));
                    Month = Int32.Parse(Text.Right(sDate, 2));
                    break;
                case 5:
                    Year = Int32.Parse(Text.Left(sDate, 3));
                    Month = Int32.Parse(Text.Right(sDate, 2));
                    break;
                case 6:
                    Year = Int32.Parse(Text.Left(sDate, 4));
                    Month = Int32.Parse(Text.Right(sDate, 2));
                    break;
                default:
                    return "";
            }
            // Month 1 rolls back to month 12 of the previous year: "11301" gives "11212".
            Month -= 1;
            if (Month <= 0)
            {
                Year -= 1;
                Month = 12;
            }
            return Year.ToString().Trim() + Text.Right("00" + Month.ToString().Trim(), 2);
        }

        /// <summary>
        /// 取得月底
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// </summary>
        public static int GetMonthLastDay(string year, string month)
        {
            int iYear = Int32.Parse(year);
            int iMonth = Int32.Parse(month);
            // An out-of-range month returns 0 instead of reaching DateTime.DaysInMonth, which
            // would throw.
            if ((iMonth < 1) || (iMonth > 12))
            {
                return 0;
            }
            else
            {
                // Years shorter than four characters are read as ROC years: ("113", "02") becomes
                // AD 2024 and returns 29.
                if (year.Length < 4) { iYear += 1911; }
                return DateTime.DaysInMonth(iYear, iMonth);
            }
        }

        /// <summary>
        /// 加日期
        /// <param name="startDate">起始日期</param>
        /// <param name="days">增加天數</param>
        /// </summary>
        public static string GetAddDays(object startDate, int days)
        {
            DateTime dStart;
            DateType tp;
            // The input length fixes both the calendar assumed for the input and the calendar of
            // the result: 6 or 7 characters mean ROC, 8 mean AD, and any other length returns an
            // empty string.
            switch (Convert.NullToEmpty(startDate).Length)
            {
                case 6:
                case 7:
                    tp = DateType.ROC;
                    break;
                case 8:
                    tp = DateType.AD;
                    break;
                default: return "";
            }
            if (!DateTime.TryParse(Convert.ConvAdDate(startDate), DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dStart)) { return ""; }
            dStart = dStart.AddDays(days);
            // The day count may be negative. The shifted date is formatted in the input's calendar
            // by Convert.ConvDate, and its slashes are removed.
            return Convert.ConvDate(dStart, tp).Replace("/", "");
        }

        /// <summary>
        /// 日期差異天數
        /// <param name="startDate">起始日期</param>
        /// <param name="endDate">結束日期</param>
        /// </summary>
        public static int GetDayDiff(object startDate, object endDate)
        {
            DateTime dStart;
            // If either date fails to parse, the result is 0, the same value as for two equal
            // dates.
            if (!DateTime.TryParse(Convert.ConvAdDate(startDate), DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dStart)) { return 0; }
            DateTime dEnd;
            if (!DateTime.TryParse(Convert.ConvAdDate(endDate), DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dEnd)) { return 0; }
            // TimeSpan.Days counts whole days and is negative when the end date precedes the
            // start.
            return (dEnd - dStart).Days;
        }

        /// <summary>
        /// Tells Convert.ConvDate which calendar GetAddDays should write its result in.
        /// </summary>
        internal enum DateType
        {
            AD = 1, ROC = 2
        }
    }
}
