/*
 * Tracer logs an Enter line at TRACE level when constructed and an Exit line when Disposed is
 * called, both tagged with the given name.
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

        public void Disposed()
        {
            Logger.WriteLog(LogLevel.TRACE, m_strFunctionName, "Exit:" + m_strFunctionName);
        }
    }
}
