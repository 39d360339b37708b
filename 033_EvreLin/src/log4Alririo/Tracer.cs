/*
 * Logs "Enter:" and "Exit:" messages for a named function through Logger's LogLevel overload,
 * which maps TRACE to Debug.
 */
namespace log4Alririo
{
    public class Tracer
    {
        private string m_strFunctionName;

        public Tracer(string strName)
        {
            m_strFunctionName = strName;
            Logger.WriteLog(LogLevel.TRACE, m_strFunctionName, "Enter:" + m_strFunctionName);
        }

        /// <summary>
        /// This is an ordinary method, not IDisposable.Dispose, so the exit message is logged only
        /// when a caller invokes it explicitly.
        /// </summary>
        public void Disposed()
        {
            Logger.WriteLog(LogLevel.TRACE, m_strFunctionName, "Exit:" + m_strFunctionName);
        }
    }
}
