/*
 * Static text helpers. Left, Right and Mid take substrings with clamped lengths and are also used
 * by Date and Validator. Wrappers around the Win32 LCMapString call convert between traditional
 * and simplified Chinese and between half-width and full-width forms. Other helpers double quotes,
 * estimate byte length and decode decimal character references. The nested Encryption class
 * derives DES and AES keys from a string by padding with '@', uses fixed IVs, and exchanges
 * ciphertext as Base64.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace BaseClass
{
    /// <summary>
    /// 文字函式
    /// </summary>
    public class Text
    {
        #region 字串右邊之繁簡轉換，需要用到的參數定義
        /// <summary>
        /// 此地區為系統預設
        /// </summary>
        internal const int LOCALE_SYSTEM_DEFAULT = 0x0800;
        /// <summary>
        /// 簡體中文
        /// </summary>
        internal const int LCMAP_SIMPLIFIED_CHINESE = 0x02000000;
        /// <summary>
        /// 繁體中文
        /// </summary>
        internal const int LCMAP_TRADITIONAL_CHINESE = 0x04000000;
        /// <summary>
        /// 全型
        /// </summary>
        internal const int LCMAP_FULLWIDTH = 0x00800000;
        /// <summary>
        /// 半型
        /// </summary>
        internal const int LCMAP_HALFWIDTH = 0x00400000;
        #endregion
        /// <summary>
        /// 取得繁簡轉換內容
        /// </summary>
        [DllImport("kernel32", EntryPoint = "LCMapString", CharSet = CharSet.Unicode, SetLastError = true)]
        internal extern static int LCMapString(
            int Locale,
            int dwMapFlags,
                string lpSrcStr,
            int cchSrc,
                [Out] string lpDestStr,
            int cchDest);

        /// <summary>
        /// 取得字串左方Length長度的字串
        /// </summary>
        /// <param name="text">字串</param>
        /// <param name="length">長度</param>
        /// <returns></returns>
        public static string Left(string text, int length)
        {
            // A length larger than the text returns the whole text; a negative length makes
            // Substring throw.
            return text.Substring(0, length > text.Length ? text.Length : length);
        }

        /// <summary>
        /// 取得字串右方Length長度的字串
        /// </summary>
        /// <param name="text">字串</param>
        /// <param name="length">長度</param>
        /// <returns></returns>
        public static string Right(string text, int length)
        {
            // Takes the last length characters: Right("11312", 2) gives "12", and a length longer
            // than the text returns the whole text.
            return text.Substring(length > text.Length ? 0 : text.Length - length);
        }

        /// <summary>
        /// 取得字串中間startIndex之後的字串
        /// </summary>
        /// <param name="text">字串</param>
        /// <param name="startIndex">從第幾位起算</param>
        /// <returns></returns>
        public static string Mid(string text, int startIndex)
        {
            // Passing the full text length as the count reads to the end, because the
            // three-argument overload clamps the count.
            return Mid(text, startIndex, text.Length);
        }

        /// <summary>
        /// 取得字串中間startIndex之後，長度為length的字串
        /// </summary>
        /// <param name="text">字串</param>
        /// <param name="startIndex">從第幾位起算</param>
        /// <param name="length">長度</param>
        /// <returns></returns>
        public static string Mid(string text, int startIndex, int length)
        {
            int iStartIndex = startIndex > text.Length ? text.Length : startIndex;
            // startIndex is zero-based and clamped to the text length, and the count is cut at the
            // end: Mid("20240105", 4, 2) gives "01", and Mid("abc", 5, 2) gives "".
            return text.Substring(iStartIndex, iStartIndex + length > text.Length ? text.Length - iStartIndex : length);
        }

        /// <summary>
        /// 字串從繁字轉成簡字
        /// </summary>
        /// <param name="text">來源文字</param>
        /// <returns></returns>
        public static string Big5ToGb(object text)
        {
            // System.Convert.ToString turns null into an empty string, which the else branch
            // returns unchanged.
            string strText = System.Convert.ToString(text); //來源字串
            string strTemp = "";//定義目標字串
            if (!string.IsNullOrEmpty(strText))
            {
                // The destination is a space-filled string of the source length; it is handed to
                // LCMapString with the simplified-Chinese flag and then returned.
                strTemp = new string(' ', strText.Length);
                LCMapString(LOCALE_SYSTEM_DEFAULT, LCMAP_SIMPLIFIED_CHINESE, strText, strText.Length, strTemp, strText.Length);//做轉換

                return strTemp;
            }
            else
                return strText;
        }

        /// <summary>
        /// 字串從簡字轉成繁字
        /// </summary>
        /// <param name="text">來源文字</param>
        /// <returns></returns>
        public static string GbToBig5(object text)
        {
            string strText = System.Convert.ToString(text); //來源字串
            string strTemp = "";//定義目標字串
            if (!string.IsNullOrEmpty(strText))
            {
                //初始化目標字串
                strTemp = new string(' ', strText.Length);
                // Same steps as Big5ToGb, but with LCMAP_TRADITIONAL_CHINESE.
                LCMapString(LOCALE_SYSTEM_DEFAULT, LCMAP_TRADITIONAL_CHINESE, strText, strText.Length, strTemp, strText.Length);//做轉換

                return strTemp;
            }
            else
                return strText;
        }

        /// <summary>
        /// 字串從半型字轉成2形字
        /// </summary>
        /// <param name="text">來源文字</param>
        /// <returns></returns>
        public static string StrTo2Char(object text)
        {
            string strText = System.Convert.ToString(text); //來源字串
            string strTemp = "";//定義目標字串
            if (!string.IsNullOrEmpty(strText))
            {
                strTemp = new string(' ', strText.Length);
                // LCMAP_FULLWIDTH maps half-width characters, such as ASCII letters, to their
                // full-width forms, and the returned string keeps the source length.
                LCMapString(LOCALE_SYSTEM_DEFAULT, LCMAP_FULLWIDTH, strText, strText.Length, strTemp, strText.Length);//做轉換

                return strTemp;
            }
            else
                return strText;
        }

        /// <summary>
        /// 字串從2形字轉成半型字
        /// </summary>
        /// <param name="text">來源文字</param>
        /// <returns></returns>
        public static string StrToHalfChar(object text)
        {
            string strText = System.Convert.ToString(text); //來源字串
            string strTemp = "";//定義目標字串
            if (!string.IsNullOrEmpty(strText))
            {
                strTemp = new string(' ', strText.Length);
                // LCMAP_HALFWIDTH is the reverse mapping, into a buffer of the same length.
                LCMapString(LOCALE_SYSTEM_DEFAULT, LCMAP_HALFWIDTH, strText, strText.Length, strTemp, strText.Length);//做轉換

                return strTemp;
            }
            else
                return strText;
        }

        /// <summary>
        /// 安全字串
        /// </summary>
        /// <param name="text">來源文字</param>
        /// <returns></returns>
        public static string SecureText(object text)
        {
            string strText = System.Convert.ToString(text);
            if (!string.IsNullOrEmpty(strText))
            {
                // Single quotes are doubled as in SQL string literals, so it's becomes it''s, and
                // "<%" gets a space so that the two characters are no longer adjacent.
                strText = strText.Replace("'", "''");
                strText = strText.Replace("<%", "< %");
            }
            return strText;
        }

        /// <summary>
        /// 傳回字串之Byte數
        /// </summary>
        public static int StrLength(object text)
        {
            // Null becomes an empty string, giving 0.
            string strText = System.Convert.ToString(text);
            int iCnt = 0;
            for (int i = 0; i < strText.Length; i++)
            {
                // Code units from 0x3000 to 0x9FFF count as two bytes and all others as one, so
                // "ab" plus one character in that range gives 4. A character outside the BMP
                // counts as its two surrogate units, giving 2.
                if (strText[i] >= 0x3000 && strText[i] <= 0x9fff)
                {
                    iCnt += 2;
                }
                else
                {
                    iCnt += 1;
                }
            }
            return iCnt;
        }

        /// <summary>
        /// 將HTML中的ASCII Unicode碼取代成中文字元
        /// </summary>
        public static string StrToUnicode(object text)
        {
            string strText = System.Convert.ToString(text);
            string sASCII = "";
            string sText = "";
            int i = 0;
            int t = 0;
            // This first search only decides whether the loop runs at all; each pass searches
            // again from i.
            t = strText.IndexOf("&#", i);
            while (t != -1)
            {
                t = strText.IndexOf("&#", i);
                if (t != -1)
                {
                    // Up to eight characters are taken from "&#", which is enough for five digits
                    // and the ';'.
                    sASCII = Mid(strText, t, 8);
                    // The position of ';' gives the digit count: in "&#65;xyz" it is at index 4,
                    // so the two digits "65" are parsed and become "A". The digits must be
                    // decimal, or int.Parse throws.
                    switch (sASCII.IndexOf(";"))
                    {
                        case 7:
                            sText = Char.ConvertFromUtf32(int.Parse(Mid(sASCII, 2, 5)));
                            break;
                        case 6:
                            sText = Char.ConvertFromUtf32(int.Parse(Mid(sASCII, 2, 4)));
                            break;
                        case 5:
                            sText = Char.ConvertFromUtf32(int.Parse(Mid(sASCII, 2, 3)));
                            break;
                        case 4:
                            sText = Char.ConvertFromUtf32(int.Parse(Mid(sASCII, 2, 2)));
                            break;
                    }
                    if (sASCII.IndexOf(";") > 3)
                    {
                        // Every occurrence of that reference in the string is replaced at once. A
                        // reference with no ';' among its first eight characters, or with no
                        // digits, stays as it is.
                        strText = strText.Replace(Left(sASCII, sASCII.IndexOf(";") + 1), sText);
                    }
                    // Searching resumes one past this match, so the loop ends once no "&#" remains
                    // after i.
                    i = t + 1;
                }
            }
            return strText;
        }

        /// <summary>
        /// 資料的編碼解碼
        /// </summary>
        public class Encryption
        {
            /// <summary>
            /// DES 加密
            /// </summary>
            public static string DESEncode(string text, string encryptionKey)
            {
                // Null or empty input returns "" without encrypting.
                if (string.IsNullOrEmpty(text)) { return ""; }
                try
                {
                    byte[] rgbIV = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
                    byte[] inputByteArray = Encoding.UTF8.GetBytes(text);
                    // The key text is padded with '@' to at least 8 characters and cut to 8, so
                    // "abc" becomes "abc@@@@@". Non-ASCII characters can make more than 8 UTF-8
                    // bytes, which Array.Resize trims to the 8-byte DES key.
                    byte[] rgbKey = Encoding.UTF8.GetBytes(Text.Left(encryptionKey.PadRight(8, '@'), 8));
                    Array.Resize(ref rgbKey, 8);
                    System.Security.Cryptography.DESCryptoServiceProvider DCSP = new System.Security.Cryptography.DESCryptoServiceProvider();
                    System.IO.MemoryStream mStream = new System.IO.MemoryStream();
                    // Plaintext written through the CryptoStream lands encrypted in mStream, using
                    // the provider's defaults of CBC mode and PKCS7 padding.
                    System.Security.Cryptography.CryptoStream cStream = new System.Security.Cryptography.CryptoStream(mStream, DCSP.CreateEncryptor(rgbKey, rgbIV), System.Security.Cryptography.CryptoStreamMode.Write);
                    cStream.Write(inputByteArray, 0, inputByteArray.Length);
                    // FlushFinalBlock pads and writes the last block; without it, mStream would
                    // lack the final block.
                    cStream.FlushFinalBlock();
                    return System.Convert.ToBase64String(mStream.ToArray());
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }

            /// <summary>
            /// DES 解密，失敗時傳回空字串
            /// </summary>
            public static string DESDecode(string text, string encryptionKey)
            {
                if (string.IsNullOrEmpty(text)) { return ""; }
                try
                {
                    byte[] rgbIV = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
                    // The key must be derived exactly as in DESEncode, or the decrypted text won't
                    // match the original.
                    byte[] rgbKey = Encoding.UTF8.GetBytes(Text.Left(encryptionKey.PadRight(8, '@'), 8));
                    Array.Resize(ref rgbKey, 8);
                    System.Security.Cryptography.DESCryptoServiceProvider DCSP = new System.Security.Cryptography.DESCryptoServiceProvider();
                    // Invalid Base64 or a decryption error throws, and the catch turns any
                    // exception into "".
                    byte[] inputByteArray = System.Convert.FromBase64String(text);
                    System.IO.MemoryStream mStream = new System.IO.MemoryStream();
                    System.Security.Cryptography.CryptoStream cStream = new System.Security.Cryptography.CryptoStream(mStream, DCSP.CreateDecryptor(rgbKey, rgbIV), System.Security.Cryptography.CryptoStreamMode.Write);
                    cStream.Write(inputByteArray, 0, inputByteArray.Length);
                    cStream.FlushFinalBlock();
                    // The decrypted bytes are read back as UTF-8, the encoding DESEncode used for
                    // the plaintext.
                    return Encoding.UTF8.GetString(mStream.ToArray());
                }
                catch (Exception)
                {
                    return "";
                }
            }

            /// <summary>
            /// MD5 加密 32碼
            /// </summary>
            public static string MD5Encode(string text)
            {
                if (string.IsNullOrEmpty(text)) { return ""; }
                try
                {
                    System.Security.Cryptography.MD5CryptoServiceProvider MD5CSP = new System.Security.Cryptography.MD5CryptoServiceProvider();
                    byte[] OriginalBytes = MD5CSP.ComputeHash(Encoding.UTF8.GetBytes(text));
                    // An MD5 hash is 16 bytes. BitConverter writes them as dash-separated
                    // uppercase hex pairs, and removing the dashes leaves 32 characters.
                    return BitConverter.ToString(OriginalBytes).Replace("-", string.Empty);
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }

            /// <summary>
            /// AES 加密
            /// </summary>
            public static string AESEncode(string text, string encryptionKey)
            {
                if (string.IsNullOrEmpty(text)) { return ""; }
                try
                {
                    byte[] rgbIV = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF, 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
                    // Pads with '@' to 16 characters and keeps 16 without resizing, so the key
                    // length is their UTF-8 byte count. Sixteen ASCII characters give a 128-bit
                    // AES key; any other count must still be a valid AES key size, or setting Key
                    // throws.
                    byte[] rgbKey = Encoding.UTF8.GetBytes(Text.Left(encryptionKey.PadRight(16, '@'), 16));
                    byte[] inputByteArray = Encoding.UTF8.GetBytes(text);
                    System.Security.Cryptography.Aes ACSP = System.Security.Cryptography.Aes.Create();
                    ACSP.Key = rgbKey;
                    // The 16-byte IV matches AES's 128-bit block size, and Aes.Create defaults to
                    // CBC mode with PKCS7 padding.
                    ACSP.IV = rgbIV;
                    System.Security.Cryptography.ICryptoTransform ic = ACSP.CreateEncryptor(ACSP.Key, ACSP.IV);
                    System.IO.MemoryStream mStream = new System.IO.MemoryStream();
                    System.Security.Cryptography.CryptoStream cStream = new System.Security.Cryptography.CryptoStream(mStream, ic, System.Security.Cryptography.CryptoStreamMode.Write);
                    cStream.Write(inputByteArray, 0, inputByteArray.Length);
                    cStream.FlushFinalBlock();
                    // The ciphertext is returned as Base64, the form AESDecode expects.
                    return System.Convert.ToBase64String(mStream.ToArray());
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }

            /// <summary>
            /// AES 解密，失敗時傳回空字串
            /// </summary>
            public static string AESDecode(string text, string encryptionKey)
            {
                if (string.IsNullOrEmpty(text)) { return ""; }
                try
                {
                    byte[] rgbIV = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF, 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
                    byte[] rgbKey = Encoding.UTF8.GetBytes(Text.Left(encryptionKey.PadRight(16, '@'), 16));
                    // The key and IV must match AESEncode's. Any exception, including one from
                    // FromBase64String, returns "".
                    byte[] inputByteArray = System.Convert.FromBase64String(text);
                    System.Security.Cryptography.Aes ACSP = System.Security.Cryptography.Aes.Create();
                    ACSP.Key = rgbKey;
                    ACSP.IV = rgbIV;
                    System.Security.Cryptography.ICryptoTransform ic = ACSP.CreateDecryptor(ACSP.Key, ACSP.IV);
                    System.IO.MemoryStream mStream = new System.IO.MemoryStream();
                    System.Security.Cryptography.CryptoStream cStream = new System.Security.Cryptography.CryptoStream(mStream, ic, System.Security.Cryptography.CryptoStreamMode.Write);
                    cStream.Write(inputByteArray, 0, inputByteArray.Length);
                    cStream.FlushFinalBlock();
                    return Encoding.UTF8.GetString(mStream.ToArray());
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }
    }
}
