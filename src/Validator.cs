/*
 * Validators for form input: e-mail, time, URL, ROC year and date, AD date, and identity and
 * company numbers. The date checks treat an empty string as valid, confirm the digit count with
 * Numeric.IntegerLength, and then let DateTime.TryParse reject impossible days. The identity
 * checks map letters to numbers with the same letter table and require a weighted digit sum that
 * is a multiple of 10.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace BaseClass
{
    /// <summary>
    /// 資料驗證
    /// </summary>
    public class Validator
    {
        /// <summary>
        /// 電子郵件驗證
        /// </summary>
        public static bool CheckEmail(string check)
        {
            if (!string.IsNullOrEmpty(check))
            {
                string sRegex = @"^\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$";
                Regex oRegex = new Regex(sRegex, RegexOptions.IgnoreCase);
                if (oRegex.Match(check).Success)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 民國年驗證
        /// </summary>
        public static bool CheckRocYear(object sYear)
        {
            bool bCheck = false;
            int iRocYear;
            // Null makes ToString throw. A non-numeric value leaves iRocYear at 0, which still has
            // length 1, so bIsNumeric is what rejects it. "113" passes, and "1000" fails on
            // length.
            bool bIsNumeric = Int32.TryParse(sYear.ToString(), out iRocYear);
            int checkRocYearLength = Numeric.IntegerLength(iRocYear);
            bool bRocYear = (checkRocYearLength <= 3) && (checkRocYearLength != 0);
            if (bIsNumeric && bRocYear)
            {
                bCheck = true;
            }
            else
            {
                bCheck = false;
            }
            return bCheck;
        }

        /// <summary>
        /// 西元年月日驗證
        /// </summary>
        public static bool CheckAdDate(object sAdDate)
        {
            bool bCheck = false;
            int iAdDate;
            string sDate = sAdDate.ToString();
            // An empty value returns true before any other check.
            if (string.IsNullOrEmpty(sDate)) return true;
            bool bIsNumeric = Int32.TryParse(sDate, out iAdDate);
            // Int32.TryParse drops leading zeros, so the length check needs eight significant
            // digits.
            int checkAdDateLength = Numeric.IntegerLength(iAdDate);
            bool bAdDate = (checkAdDateLength == 8);
            if (bIsNumeric && bAdDate)
            {
                bCheck = true;
            }
            else
            {
                bCheck = false;
            }
            if (bCheck && checkAdDateLength == 8)
            {
                // Mid is zero-based: "20240230" becomes "2024/02/30", which TryParse rejects.
                string tempAdDate = Text.Left(sDate, 4) + "/" + Text.Mid(sDate, 4, 2) + "/" + Text.Right(sDate, 2);
                DateTime dtAdDate;
                bCheck = DateTime.TryParse(tempAdDate, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dtAdDate);
            }
            return bCheck;
        }

        /// <summary>
        /// 民國年月日驗證
        /// </summary>
        public static bool CheckRocDate(object sRocDate)
        {
            bool bCheck = false;
            int iRocDate;
            string sDate = sRocDate.ToString();
            if (string.IsNullOrEmpty(sDate)) return true;
            // A six-digit value gets a leading zero, so "990105" is handled as "0990105".
            if (sDate.Length == 6) sDate = "0" + sDate;
            bool bIsNumeric = Int32.TryParse(sDate, out iRocDate);
            int checkRocDateLength = Numeric.IntegerLength(iRocDate);
            bool bRocDate = (checkRocDateLength == 7) || (checkRocDateLength == 6 && sDate[0] == '0');
            if (bIsNumeric && bRocDate)
            {
                bCheck = true;
            }
            else
            {
                bCheck = false;
            }
            if (bCheck && checkRocDateLength == 7)
            {
                // The three-digit ROC year plus 1911 gives the AD year: "1130229" becomes
                // "2024/02/29", a valid leap day.
                string tempRocDate = (Int32.Parse(Text.Left(sDate, 3)) + 1911).ToString() + "/" + Text.Mid(sDate, 3, 2) + "/" + Text.Right(sDate, 2);
                DateTime dtRocDate;
                bCheck = DateTime.TryParse(tempRocDate, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dtRocDate);
            }
            return bCheck;
        }

        /// <summary>
        /// 時間驗證
        /// </summary>
        public static bool CheckTime(string check)
        {
            if (!string.IsNullOrEmpty(check))
            {
                // Accepts 00:00 to 23:59 with a two-digit hour, or a one-digit hour: "9:05"
                // passes, while "24:00" and "9:5" fail.
                string sRegex = @"^((([0-1]\d|2[0-3]):([0-5]\d))|([0-9]:([0-5]\d)))$";
                Regex oRegex = new Regex(sRegex, RegexOptions.IgnoreCase);
                if (oRegex.Match(check).Success)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 網址驗證
        /// </summary>
        public static bool CheckUrl(string check)
        {
            if (!string.IsNullOrEmpty(check))
            {
                // Matches an optional scheme ending in "://", a host of word characters, dots and
                // hyphens, an optional numeric port, and then slash-separated path segments.
                string sRegex = @"^(?<url>(\w+\://)?[\w\-\.]+(:\d+)?(/($|[\w\d\.\,\;\?\'\\\+&%\$#\=~_\-]+))*)$";
                Regex oRegex = new Regex(sRegex, RegexOptions.IgnoreCase);
                if (oRegex.Match(check).Success)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 身份證驗證
        /// </summary>
        public static bool CheckRocID(string check)
        {
            if (string.IsNullOrEmpty(check) || check.Length != 10)
                return false;
            string FirstStr = check.Substring(0, 1);
            if (FirstStr[0] < 'A' | FirstStr[0] > 'Z')
                return false;
            string SecondStr = check.Substring(1, 9);
            // A letter's position in this table plus 10 is its two-digit code. The order isn't
            // alphabetical, so 'I' maps to 34 and 'O' to 35.
            string FirstStr_Check = "ABCDEFGHJKLMNPQRSTUVXYWZIO";
            int AlphaBase = FirstStr_Check.IndexOf(FirstStr) + 10;
            if (AlphaBase < 10 || !Regex.IsMatch(SecondStr, @"^[0-9]*$"))
                return false;
            else
            {
                check = AlphaBase.ToString() + SecondStr;
                // The 11 digits are weighted 1, 9, 8, …, 1, 1 and summed, and the ID is valid when
                // the sum is a multiple of 10. "A123456789" becomes "10123456789" with a sum of
                // 130, so it passes.
                int checkSum = int.Parse(check.Substring(0, 1)) + int.Parse(check.Substring(10, 1));
                for (int i = 1; i <= 9; i++)
                    checkSum = checkSum + int.Parse(check.Substring(i, 1)) * (10 - i);
                checkSum = checkSum % 10;
                if (checkSum != 0)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// 字元驗證
        /// </summary>
        public static int Asc(string character)
        {
            if (character.Trim().Length == 1)
            {
                System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
                // Characters outside ASCII are encoded as '?', returning 63. A trimmed length
                // other than one throws ApplicationException.
                return asciiEncoding.GetBytes(character)[0];
            }
            else
            {
                throw new System.ApplicationException("Character is not valid.");
            }
        }

        /// <summary>
        /// 統一編號驗證
        /// </summary>
        public static bool CheckCompanyNo(string check)
        {
            int[] weight = { 1, 2, 1, 2, 1, 2, 4, 1 };
            double total = 0;
            // Null makes check.Length throw; otherwise exactly eight ASCII digits are required.
            if (check.Length != 8 || !Regex.IsMatch(check, @"^[0-9]*$")) return false;
            else
            {
                for (int i = 0; i < check.Length; i++)
                {
                    double val = int.Parse(check[i].ToString()) * weight[i];
                    // A two-digit product is reduced to the sum of its digits: 7 × 4 = 28
                    // contributes 2 + 8 = 10.
                    total += Math.Floor(val / 10) + val % 10;
                }
                // A 7 in the seventh place contributes 10 but may also count as 1. Accepting a
                // remainder of 9 is the same as counting it as 1, since 10 − 1 = 9.
                return (total % 10 == 0) || ((total % 10 == 9) && (check[6] == '7'));
            }
        }

        /// <summary>
        /// 身份證號碼驗證
        /// </summary>
        public static bool CheckPID(string check)
        {
            int[] weight = { 1, 9, 8, 7, 6, 5, 4, 3, 2, 1, 1 };
            double total = 0;
            // Requires ten characters: two uppercase letters followed by eight digits.
            if (check.Length != 10)
            {
                return false;
            }
            else if (!Regex.IsMatch(check.Substring(2, 8), @"^\d*$") || (check[0] < 'A' || check[0] > 'Z') || (check[1] < 'A' || check[1] > 'Z'))
            {
                return false;
            }

            // The first letter becomes its full two-digit code and the second letter only the
            // units digit of its code, giving 11 digits for the weights.
            string checkString = "ABCDEFGHJKLMNPQRSTUVXYWZIO";
            // 轉換n1n2為兩碼數字加入至check變數中
            check = (checkString.IndexOf(check[0]) + 10).ToString() + ((checkString.IndexOf(check[1]) + 10) % 10).ToString() + check.Substring(2, 8);

            // 此迴圈為"將轉換後文字陣列中第一個字元十進位化乘上第一個weight，而後依序至第11個字元"

            for (int i = 0; i < check.Length; i++)
            {
                double val = int.Parse(check[i].ToString()) * weight[i];
                total += val;
            }
            return total % 10 == 0;
        }

        /// <summary>
        /// 是否為數字
        /// </summary>
        public static bool IsNumeric(object Expression)
        {
            double retNum;
            // Null becomes an empty string and fails. NumberStyles.Any with the invariant culture
            // also accepts thousands separators, exponents, parentheses and the currency sign ¤,
            // so "1,234.5" and "(5)" both pass.
            return Double.TryParse(System.Convert.ToString(Expression), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out retNum);
        }
    }
}
