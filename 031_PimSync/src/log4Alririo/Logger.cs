/*
 * Writes timestamped, level-filtered lines to a new log file in the executing assembly's
 * directory. The static init creates one shared Logger, and WriteLog returns NOT_INIT until init
 * has succeeded. Each write and the close take the instance's mutex with a 5000 ms timeout, and a
 * write returns TIMEOUT if it cannot get the mutex in time. Failures come back as Ret codes,
 * except in the constructor, which throws.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using System.Reflection;

namespace log4Alririo
{
    /// <summary>
    /// LOG Class
    /// </summary>
    public class Logger
    {
        protected static Logger g_objLogger = null;
        private FileStream m_objWriter = null;
        private Mutex m_muxLog = null;
        private LogLevel m_enumLevel = LogLevel.INFO;
        private int m_nTimeout = 5000;

        public Logger(string strFileName, LogLevel level)
        {
            // An unnamed mutex belongs only to this instance and is not shared with other
            // processes.
            m_muxLog = new Mutex();
            if (!m_muxLog.WaitOne(m_nTimeout, false))
            {
                throw new Exception("Mutex locked");
            }
            m_enumLevel = level;
            try
            {
                DateTime timeNow = DateTime.Now;
                string sTime = timeNow.ToString("yyyyMMddHHmmss");
                // For strFileName "sync.log" the name becomes "sync", then 14 timestamp digits,
                // then ".log". Two loggers created in the same second get the same name, and
                // File.Create overwrites an existing file.
                string strOut = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) 
                    + "\\" + Path.GetFileNameWithoutExtension(strFileName) 
                    + sTime 
                    +Path.GetExtension(strFileName);
                m_objWriter = File.Create(strOut);
                if (m_objWriter == null)
                {
                    throw new Exception("Out of memory");
                }
            }
            catch (System.Exception ex)
            {
                // Any creation failure is rethrown as "Out of memory" with the real exception as
                // inner.
                throw new Exception("Out of memory", ex);
            }
            m_muxLog.ReleaseMutex();
        }

        public Ret close()
        {
            m_muxLog.WaitOne(m_nTimeout, false);
            if (m_objWriter != null)
            {
                m_objWriter.Close();
            }
            m_muxLog.ReleaseMutex();
            return Ret.SUCCEED;
        }

        public Ret Write(LogLevel level, string strFunction, string strLog)
        {
            if (m_objWriter == null)
            {
                return Ret.NOT_INIT;
            }

            // Compares the enum's underlying values. Lines below the configured level are dropped
            // but still report SUCCEED.
            if (level < m_enumLevel)
            {
                return Ret.SUCCEED;
            }

            if (!m_muxLog.WaitOne(m_nTimeout, false))
            {
                return Ret.TIMEOUT;
            }
            DateTime now = DateTime.Now;
			// Fields are not zero-padded, so 9:05:03 is written as 9:5:3, and date parts are
			// joined by backslashes.
			string printStr = now.Year.ToString() + "\\" + now.Month.ToString() + "\\" + now.Day.ToString() + " " + now.Hour.ToString() + ":" + now.Minute.ToString() + ":" + now.Second.ToString();
            printStr += "\t";
			string strIdentity = Thread.CurrentThread.Name;
			if (null == strIdentity || 0 == strIdentity.Length)
			{
				strIdentity = Thread.CurrentThread.ManagedThreadId.ToString();
			}
			printStr += "[" + strIdentity + "]";
            printStr += "\t";
            printStr += level.ToString();
            printStr += "\t";
            printStr += strFunction;
            printStr += " - ";
            printStr += strLog;
            printStr += "\r\n";
            try
            {
                // Encoding.Default uses the platform's default code page. The FileStream may hold
                // the bytes in its buffer until close.
                byte[] dataToWrite = System.Text.Encoding.Default.GetBytes(printStr);
                m_objWriter.Write(dataToWrite, 0, dataToWrite.Length);
            }
            catch (System.Exception)
            {
                return Ret.OUT_OF_MEMORY;
            }
            finally
            {
                // Runs on both the success and the failure path, so a failed write does not leave
                // the mutex held.
                m_muxLog.ReleaseMutex();
            }
            
            return Ret.SUCCEED;
        }

        public static Ret init(string strFilename, LogLevel level)
        {
            // A second init keeps the first logger's file and level.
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
            catch (System.Exception)
            {
                // Any constructor exception, whether a mutex timeout or a file error, is reported
                // as TIMEOUT.
                return Ret.TIMEOUT;
            }
            return Ret.OUT_OF_MEMORY;
        }

        public static Ret unInit()
        {
            if(g_objLogger == null)
            {
                return Ret.NOT_INIT;
            }
            return g_objLogger.close();
        }

        public static Ret WriteLog(LogLevel level, string strName, string strLog)
        {
            if(g_objLogger == null)
            {
                return Ret.NOT_INIT;
            }
            return g_objLogger.Write(level, strName, strLog);
        }

        public static Ret WriteLog(int level, string strName, string strLog)
        {
            if(g_objLogger == null)
            {
                return Ret.NOT_INIT;
            }
            // The int is cast without a range check, so the level filter compares it as a raw
            // number.
            return g_objLogger.Write((LogLevel)level, strName, strLog);

        }
    }
}
