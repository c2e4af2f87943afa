/*
 * String helpers for HTML output: line breaks turned into <BR/>, escaping for JavaScript string
 * literals, color-to-hex conversion, tag stripping, and rendering a Web Forms control to its
 * markup. Each method is static and stands alone.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;

namespace BaseClass
{
    /// <summary>
    /// HTML函數集
    /// </summary>
    public class Html
    {
        /// <summary>
        /// 轉換 文字+</br>
        /// 將文字中的 換行、\n 轉換成 &lt;br/>
        /// </summary>
        public static string ConvertBR(string str)
        {
            StringBuilder sb = new StringBuilder(str);
            // CRLF is replaced first so that a Windows line break yields one <BR/>, not two. The
            // next line also turns the two-character text backslash-n into a break.
            sb.Replace("\r\n", "<BR/>");
            sb.Replace("\\n", "<BR/>");
            sb.Replace("\r", "<BR/>");
            sb.Replace("\n", "<BR/>");
            return sb.ToString();
        }

        /// <summary>
        /// 轉換 文字+換行+單引號
        /// </summary>
        public static string ConvertJSString(string str, bool inHtmlAttribute)
        {
            // Backslashes are doubled before any escape is added, so the escapes added afterwards
            // keep a single backslash. Any <BR/> produced by ConvertBR goes back to \n.
            str = str.Replace("\\", "\\\\").Replace("\r\n", "\\n").Replace("\r", "").Replace("\n", "\\n").Replace("<BR/>", "\\n");
            if (inHtmlAttribute) str = str.Replace("'", "\\'").Replace("\"", "&quot;");
            else str = str.Replace("'", "\\'").Replace("\"", "\\\"");
            return str;
        }

        /// <summary>
        /// 轉換 顏色為HTML顏色值
        /// <param name="color">色碼</param>
        /// </summary>
        public static string ConvertColor(Color color)
        {
            // An empty Color returns white rather than black.
            if (color.IsEmpty) { return "#FFFFFF"; }
            // Convert.ToString(byte, 16) gives one lowercase digit for values below 16; the "0"
            // prefix, Right and ToUpper turn 10 into "0A".
            string R = Text.Right("0" + System.Convert.ToString(color.R, 16), 2).ToUpper();
            string G = Text.Right("0" + System.Convert.ToString(color.G, 16), 2).ToUpper();
            string B = Text.Right("0" + System.Convert.ToString(color.B, 16), 2).ToUpper();
            return "#" + R + G + B;
        }

        /// <summary>
        /// 移除html標籤
        /// </summary>
        public static string RemoveTAG(string htmltext)
        {
            if (htmltext != "")
            {
                // Matches an opening or closing tag with optional attribute tokens, such as "<a
                // href=x>" or "</p>". Text between tags is kept.
                string sRegex = @"<\s*(?<Tag>/*\s*[^<^>^\s]+)(?<Para>(\s+[^<^>^\s]+)*)\s*>";
                htmltext = new Regex(sRegex, RegexOptions.IgnoreCase).Replace(htmltext, "");
            }
            return htmltext;
        }

        /// <summary>
        /// 控制項HTML
        /// <param name="ctrl">WEB控制項</param>
        /// </summary>
        public static string ControlToHTML(System.Web.UI.Control ctrl)
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
            // The control writes its markup into the StringWriter through the HtmlTextWriter, and
            // the StringWriter's text is returned.
            ctrl.RenderControl(htmlWriter);
            return stringWriter.ToString();
        }
    }
}
