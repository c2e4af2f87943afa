using System;

namespace BaseClass.Data
{
    /// <summary>
    /// 提供 SqlDB 事件資料的類別
    /// </summary>
    public class DBEventArgs : EventArgs
    {
        /// <summary>
        /// DBEventArgs
        /// </summary>
        public DBEventArgs(string action, Exception ex, DBCmd lastCmd)
        {
            // No argument is checked, so ex and lastCmd may be null. All three values are fixed
            // once constructed because the setters are private.
            this.Action = action;
            this.Exception = ex;
            // This keeps a reference to the same DBCmd object that was passed in.
            this.LastDBCmd = lastCmd;
        }
        /// <summary>
        /// 在異常時，提示是在哪個動作。
        /// </summary>
        public string Action
        {
            get { return _Action; }
            private set { _Action = value; }
        }
        /// <summary>
        /// 做為提示用的變數
        /// </summary>
        private string _Action;

        /// <summary>
        /// 異常事件
        /// </summary>
        public Exception Exception
        {
            get { return _Exception; }
            private set { _Exception = value; }
        }
        /// <summary>
        /// 做為提示用的變數
        /// </summary>
        private Exception _Exception;

        /// <summary>
        /// 最後的 SQL 命令。
        /// </summary>
        public DBCmd LastDBCmd
        {
            get { return _LastDBCmd; }
            private set { _LastDBCmd = value; }
        }
        /// <summary>
        /// 做為提示用的變數
        /// </summary>
        private DBCmd _LastDBCmd;
    }
}
