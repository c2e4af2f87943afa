namespace BaseClass.Data
{
    /// <summary>
    /// SqlDB命令清單
    /// </summary>
    public class DBCmds : System.Collections.ObjectModel.Collection<DBCmd>
    {
        /// <summary>
        /// 宣告SqlDB命令清單
        /// </summary>
        public DBCmds() : base() { }

        /// <summary>
        /// 加入
        /// <param name="strSql">SQL命令字串</param>
        /// <param name="parameters">狀態物件</param>
        /// </summary>
        public void Add(string strSql, DBParam[] parameters)
        {
            // Each added command gets its own copy of the parameter array through the DBCmd
            // constructor.
            base.Add(new DBCmd(strSql, parameters));
        }
    }
}
