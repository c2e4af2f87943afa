/*
 * Describes one named command parameter: a name, a value and a DbType. Every constructor chains to
 * the parameterless one, so an unspecified type stays AnsiString, and every value passes through
 * the Value setter.
 */
using System.Data;

namespace BaseClass.Data
{
    /// <summary>
    /// SqlDB所使用的狀態物件類別
    /// </summary>
    public class DBParam
    {
        private object m_Value;

        /// <summary>
        /// 宣告使用SqlDB所使用的狀態物件類別
        /// </summary>
        public DBParam()
        {
            m_Name = "";
            // Goes through the setter, so m_Value starts as an empty string, not null.
            Value = null;
            m_DbType = DbType.AnsiString;
        }

        /// <summary>
        /// 宣告使用SqlDB所使用的狀態物件類別
        /// </summary>
        /// <param name="name">名稱</param>
        /// <param name="value">數值</param>
        public DBParam(string name, object value)
            : this()
        {
            m_Name = name;
            Value = value;
        }

        /// <summary>
        /// 宣告使用SqlDB所使用的狀態物件類別
        /// </summary>
        /// <param name="name">名稱</param>
        /// <param name="value">數值</param>
        /// <param name="type">資料型態</param>
        public DBParam(string name, object value, DbType type)
            : this()
        {
            m_Name = name;
            Value = value;
            m_DbType = type;
        }

        /// <summary>
        /// 狀態物件名稱
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        private string m_Name;

        /// <summary>
        /// 數值
        /// </summary>
        public object Value
        {
            get { return m_Value; }
            set
            {
                // Null is replaced by an empty string, so Value never reads back null; new
                // DBParam("@id", null) holds "" with type AnsiString. Other values, DBNull.Value
                // included, are kept as given.
                if (value == null) { value = ""; }
                m_Value = value;
            }
        }

        /// <summary>
        /// 資料型態
        /// </summary>
        public DbType DbType
        {
            get { return m_DbType; }
            set { m_DbType = value; }
        }
        private DbType m_DbType;
    }
}
