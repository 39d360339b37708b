using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Reflection;

namespace log4Alririo
{
    /// <summary>
    /// Log level priority, from the lowest (TRACE) to the highest (OFF)
    /// </summary>
    public enum LogLevel
    {
        TRACE,
        DEBUG,
        INFO,
        WARN,
        ERROR,
        FATAL,
        OFF
    }

    /// <summary>
    /// Result codes returned by Logger. Note that init reports any constructor failure as TIMEOUT.
    /// </summary>
    public enum Ret
    {
        SUCCEED,
        HAD_INIT,
        FILE_LOCKED,
        OUT_OF_MEMORY,
        TIMEOUT,
        FILENOTEXIST,
        TRANSCODEFAILED,
        NOT_INIT
    }

    /// <summary>
    /// Log recording
    /// </summary>
    public class Logger
    {
        protected static Logger g_objLogger = null;
        private FileStream m_objWriter;
        private Mutex m_muxLog;
        /// <summary>
        /// Record log level
        /// </summary>
        private LogLevel m_enumLevel = LogLevel.INFO;
        private int m_nTimeout = 5000;

        /// <summary>
        /// The default constructor
        /// </summary>
        /// <param name="strFileName">Record the log file name</param>
        /// <param name="level">Record log level</param>
        public Logger(string strFileName, LogLevel level)
        {
            // The mutex is unnamed, so it only serializes threads within this process that share
            // this Logger instance.
            m_muxLog = new Mutex();
            if (!m_muxLog.WaitOne(m_nTimeout, false))
            {
                throw new Exception("Mutex locked");
            }

            m_enumLevel = level;

            try
            {
                DateTime now = DateTime.Now;
                string strDateTime = now.ToString(@"yyyyMMddHHmmss");
                // CodeBase is a file URI, so it is converted to a local path first. A
                // timestamp with one-second resolution is inserted before the extension, so two
                // loggers created in the same second would target the same file name.
                string strFile = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath) + @"\" + Path.GetFileNameWithoutExtension(strFileName) + strDateTime + Path.GetExtension(strFileName);
                // File.Create truncates an existing file with the same name.
                m_objWriter = File.Create(strFile);
                if (m_objWriter == null)
                {
                    throw new Exception("Out of memory");
                }
            }
            catch (Exception e)
            {
                // Every creation failure is rethrown as "Out of memory" and the mutex is not
                // released. The caller init then reports this as TIMEOUT.
                throw new Exception("Out of memory", e);
            }

            m_muxLog.ReleaseMutex();
        }

        public Ret close()
        {
            // The wait result is ignored, so after a timeout ReleaseMutex throws because the mutex
            // was never acquired.
            m_muxLog.WaitOne(m_nTimeout, false);
            if (m_objWriter != null)
            {
                m_objWriter.Close();
            }
            m_muxLog.ReleaseMutex();

            return Ret.SUCCEED;
        }

        /// <summary>
        /// Record log
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="strFunction">Function name</param>
        /// <param name="strLog">Log Info</param>
        /// <returns>Success returns SUCCESS, error returns an enumeration error code</returns>
        public Ret Write(LogLevel level, string strFunction, string strLog)
        {
            if (m_objWriter == null)
            {
                return Ret.NOT_INIT;
            }

            // Filtered-out messages return SUCCEED without taking the mutex.
            if (level < m_enumLevel)
            {
                return Ret.SUCCEED;
            }

            if (!m_muxLog.WaitOne(m_nTimeout, false))
            {
                return Ret.TIMEOUT;
            }

            DateTime now = DateTime.Now;
            // The fields are not zero-padded, so 9:05:03 on 2 March is written as "2024\3\2
            // 9:5:3"-style text. The separators are backslashes.
            string strLine = now.Year + @"\" + now.Month + @"\" + now.Day + @" " + now.Hour + @":" + now.Minute + @":" + now.Second;
            strLine += "\t";

            string strThread = Thread.CurrentThread.Name;
            if (strThread == null || strThread.Length == 0)
            {
                strThread = Thread.CurrentThread.ManagedThreadId.ToString();
            }
            strLine += "[" + strThread + "]";
            strLine += "\t";

            strLine += level;
            strLine += "\t";
            strLine += strFunction;
            strLine += " - ";
            strLine += strLog;
            strLine += "\r\n";

            try
            {
                // Encoding.Default is the system ANSI code page, so characters outside it are
                // replaced when written.
                byte[] data = Encoding.Default.GetBytes(strLine);
                m_objWriter.Write(data, 0, data.Length);
            }
            catch (Exception)
            {
                return Ret.OUT_OF_MEMORY;
            }
            finally
            {
                // The release sits in finally, so a failed write never leaves the mutex held.
                m_muxLog.ReleaseMutex();
            }

            return Ret.SUCCEED;
        }
        /// <summary>
        /// Static method for initial assignment
        /// </summary>
        /// <param name="strFilename">Record the log file name</param>
        /// <param name="level">Record log level</param>
        /// <returns>Success returns SUCCESS, error returns an enumeration error code</returns>
        public static Ret init(string strFilename, LogLevel level)
        {
            // Only the first init takes effect, and later calls keep the original file and level.
            if (g_objLogger != null)
            {
                return Ret.HAD_INIT;
            }

            try
            {
                g_objLogger = new Logger(strFilename, level);
                if (g_objLogger != null)
                {
                    return Ret.SUCCEED;
                }
            }
            catch (Exception)
            {
                return Ret.TIMEOUT;
            }

            return Ret.OUT_OF_MEMORY;
        }
        /// <summary>
        /// Static method to close the log
        /// </summary>
        /// <returns>Success returns SUCCESS, error returns an enumeration error code</returns>
        public static Ret unInit()
        {
            if (g_objLogger == null)
            {
                return Ret.NOT_INIT;
            }

            // After close the static instance stays assigned, so init still returns HAD_INIT and
            // Write fails on the closed stream.
            return g_objLogger.close();
        }
        /// <summary>
        ///Static recording log
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="strName">Function name</param>
        /// <param name="strLog">Log Info</param>
        /// <returns>Success returns SUCCESS, error returns an enumeration error code</returns>
        public static Ret WriteLog(LogLevel level, string strName, string strLog)
        {
            if (g_objLogger == null)
            {
                return Ret.NOT_INIT;
            }

            return g_objLogger.Write(level, strName, strLog);
        }
        /// <summary>
        ///Static recording log
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="strName">Function name</param>
        /// <param name="strLog">Log Info</param>
        /// <returns>Success returns SUCCESS, error returns an enumeration error code</returns>
        public static Ret WriteLog(int level, string strName, string strLog)
        {
            if (g_objLogger == null)
            {
                return Ret.NOT_INIT;
            }

            // The int is cast without range checking, and values of 6 (OFF) or more are never
            // filtered out by Write.
            return g_objLogger.Write((LogLevel)level, strName, strLog);
        }
    }
}
