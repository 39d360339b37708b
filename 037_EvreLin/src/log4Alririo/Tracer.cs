namespace log4Alririo
{
    /// <summary>
    /// Method entrance exit records
    /// </summary>
    public class Tracer
    {
        private string m_strFunctionName;

        /// <summary>
        /// The default constructor
        /// </summary>
        /// <param name="strName">Method name</param>
        public Tracer(string strName)
        {
            m_strFunctionName = strName;
            // Trace for function enter
            Logger.WriteLog(LogLevel.TRACE, m_strFunctionName, "Enter:" + m_strFunctionName);
        }

        public void Disposed()
        {
            // Trace for function exit
            Logger.WriteLog(LogLevel.TRACE, m_strFunctionName, "Exit:" + m_strFunctionName);
        }
    }
}
