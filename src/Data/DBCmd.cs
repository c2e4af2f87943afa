/*
 * Holds one SQL command text with its parameter array, the unit that DBCmds collects and
 * DBEventArgs reports as the last command. The two-argument constructor runs the parameterless one
 * for defaults, then overwrites both fields.
 */
namespace BaseClass.Data
{
    /// <summary>
    /// SqlDB所使用的命令類別
    /// </summary>
    public class DBCmd
    {
        private DBParam[] m_Parameters;

        /// <summary>
        /// 宣告使用SqlDB所使用的命令類別
        /// </summary>
        public DBCmd()
        {
            m_Command = "";
            m_Parameters = null;
        }

        /// <summary>
        /// 宣告使用SqlDB所使用的命令類別
        /// </summary>
        /// <param name="command">命令內容</param>
        /// <param name="parameters">狀態物件</param>
        public DBCmd(string command, DBParam[] parameters)
            : this()
        {
            m_Command = command;
            Parameters = parameters;
        }

        /// <summary>
        /// 命令內容
        /// </summary>
        public string Command
        {
            get { return m_Command; }
            set { m_Command = value; }
        }
        private string m_Command;

        /// <summary>
        /// 狀態物件
        /// </summary>
        public DBParam[] Parameters
        {
            get { return m_Parameters; }
            // Stores a shallow copy, so later changes to the caller's array don't reach this
            // command, but the DBParam objects themselves are shared.
            set { m_Parameters = (value != null) ? (DBParam[])value.Clone() : null; }
        }
    }
}
