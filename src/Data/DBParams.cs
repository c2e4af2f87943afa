/*
 * Ordered list of DBParam that can be copied into the array form that DBCmd takes.
 */
using System;

namespace BaseClass.Data
{
    /// <summary>
    /// SqlDB狀態物件清單
    /// </summary>
    public class DBParams : System.Collections.ObjectModel.Collection<DBParam>
    {
        /// <summary>
        /// 宣告SqlDB狀態物件清單
        /// </summary>
        public DBParams() : base() { }

        /// <summary>
        /// 建構 Array
        /// <returns>回應 Array</returns>
        /// </summary>
        public DBParam[] ToArray()
        {
            int cnt = this.Count;
            // An empty list yields null rather than a zero-length array, which matches DBCmd's
            // null Parameters default.
            if (cnt > 0)
            {
                DBParam[] rd = new DBParam[cnt];
                for (int i = 0; i <= cnt - 1; i++)
                {
                    rd[i] = this[i];
                }
                return rd;
            }
            else { return null; }
        }
    }
}
