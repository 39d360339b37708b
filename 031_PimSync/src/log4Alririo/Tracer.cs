/*
 * Logs a TRACE "Enter" line on construction and an "Exit" line when Disposed is called. Since
 * Tracer does not implement IDisposable, callers must call Disposed themselves.
 */
namespace log4Alririo
{ 
    public class Tracer
    { 
        private string m_strFunctionName;
        public Tracer(string strName)
        {
            m_strFunctionName = strName;
            Logger.WriteLog(LogLevel.TRACE, m_strFunctionName, "Enter:"+m_strFunctionName);
        }

        public void Disposed() 
        {
            Logger.WriteLog(LogLevel.TRACE, m_strFunctionName, "Exit:"+m_strFunctionName);
        }
    }
}
