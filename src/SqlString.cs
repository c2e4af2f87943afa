/*
 * Builds T-SQL CASE expressions that turn an integer ROC date column (yyyMMdd) into display text.
 * Values that aren't 5 to 7 digits long, or aren't positive, become an empty string, and a
 * non-blank column name becomes a bracketed alias.
 */
using System;

namespace BaseClass
{
    /// <summary>
    /// 回傳可使用於SQL語法之函數
    /// </summary>
    public class SqlString
    {
        /// <summary>
        /// XXXMMDD轉為XXX/MM/DD。
        /// </summary>
        public static string IntToRocDate(string sColumn, string sColumnName)
        {
            // A '2' is prefixed to the seven-digit padded value so that it parses as a date, and
            // right(…, 9) drops that digit again: 990105 becomes '20990105', then '2099-01-05',
            // then '099/01/05'.
            return
            @" case " +
            " when len(" + sColumn + ")>=5 and len(" + sColumn + ")<=7 and " + sColumn + " >0 then " +
            @"replace(right(convert(date, '2'+right('000'+cast (" + sColumn + @" as varchar) ,7),102),9),'-','/')" +
            @"else '' end" + (sColumnName.Trim() == "" ? "" : @" as [" + sColumnName + @"]");
        }

        /// <summary>
        /// XXXMMDD轉為西元XXXX/MM/DD。
        /// </summary>
        public static string IntToAdDate(string sColumn, string sColumnName)
        {
            // With an integer column, col/10000 keeps only the ROC year: 1130105 gives 113 + 1911
            // = 2024, which is joined with '0105' and becomes '2024/01/05'.
            return
            @" case " +
            " when len(" + sColumn + ")>=5 and len(" + sColumn + ")<=7 and " + sColumn + " >0 then " +
            @"replace(convert(date, cast(" + sColumn + @"/10000+1911 as varchar)+right(cast(" + sColumn + @" as varchar),4),102),'-','/') " +
            @"else '' end" + (sColumnName.Trim() == "" ? "" : @" as [" + sColumnName + @"]");
        }
    }
}
