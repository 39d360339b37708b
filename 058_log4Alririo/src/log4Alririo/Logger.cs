/*
 * Writes timestamped, level-filtered lines to a log file through one process-wide instance held in
 * g_objLogger. init must run first; until it does, WriteLog returns NOT_INIT and writes nothing.
 * Each Logger creates its own file in the assembly's folder with a timestamp in its name,
 * serialises writing and closing with a per-instance mutex, and flushes after every line.
 */
using System;
using System.Text;
using System.Threading;
using System.Reflection;
using System.IO;

namespace log4Alririo
{
    public class Logger
    {
        protected static Logger g_objLogger;

        FileStream m_objWriter;
        /// <summary>
        /// Unnamed, so it orders threads within this process only; held around file creation, each
        /// write and close.
        /// </summary>
        Mutex m_muxLog;
        /// <summary>
        /// Lines whose level compares below this value are dropped; the constructor sets it from
        /// the caller.
        /// </summary>
        LogLevel m_enumLevel = LogLevel.INFO;
        int m_nTimeout = 5000;

        public Logger(string strFileName, LogLevel level)
        {
            m_muxLog = new Mutex();
            if (!m_muxLog.WaitOne(m_nTimeout, false))
            {
                throw new Exception("Mutex locked");
            }

            m_enumLevel = level;

            try
            {
                DateTime dt = DateTime.Now;
                string dt_3 = dt.ToString("yyyyMMddHHmmss");
                // The timestamp goes between name and extension, e.g. "YoutubeSyncLog.txt" becomes
                // "YoutubeSyncLog", a 14-digit yyyyMMddHHmmss stamp, then ".txt", so each run gets
                // a new file.
                string strPathFile = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath) + "\\" + Path.GetFileNameWithoutExtension(strFileName) + dt_3 + Path.GetExtension(strFileName);
                m_objWriter = File.Create(strPathFile);
                if (m_objWriter == null)
                {
                    throw new Exception("Out of memory");
                }
            }
            catch (Exception e)
            {
                // Any failure creating the file surfaces as this exception, which init turns into
                // TIMEOUT.
                throw new Exception("Out of memory", e);
            }

            m_muxLog.ReleaseMutex();
        }

        public Ret close()
        {
            m_muxLog.WaitOne(m_nTimeout, false);

            if (m_objWriter != null)
                m_objWriter.Close();

            m_muxLog.ReleaseMutex();

            return Ret.SUCCEED;
        }

        public Ret Write(LogLevel level, string strFunction, string strLog)
        {
            if (m_objWriter == null)
            {
                return Ret.NOT_INIT;
            }

            if (level < m_enumLevel)
            {
                return Ret.SUCCEED;
            }

            if (!m_muxLog.WaitOne(m_nTimeout, false))
            {
                return Ret.TIMEOUT;
            }

            DateTime dt = DateTime.Now;
            // Parts are not zero-padded and the date uses backslashes, so single-digit months,
            // days, hours, minutes and seconds appear as one digit.
            string strTemp = dt.Year.ToString() + "\\" +
                dt.Month.ToString() + "\\" +
                dt.Day.ToString() + " " +
                dt.Hour.ToString() + ":" +
                dt.Minute.ToString() + ":" +
                dt.Second.ToString();
            strTemp += "\t";
            string strThreadName = Thread.CurrentThread.Name;
            // Unnamed threads are identified by their managed thread ID instead.
            if (strThreadName == null || strThreadName.Length == 0)
            {
                strThreadName = Thread.CurrentThread.ManagedThreadId.ToString();
            }

            strTemp += "[" + strThreadName + "]";
            strTemp += "\t";
            strTemp += level.ToString();
            strTemp += "\t";
            strTemp += strFunction;
            strTemp += " - ";
            strTemp += strLog;
            strTemp += "\r\n";

            try
            {
                // Encoded with the system default code page; any write error returns
                // OUT_OF_MEMORY, and finally releases the mutex on both paths.
                byte[] btContent = System.Text.Encoding.Default.GetBytes(strTemp);
                m_objWriter.Write(btContent, 0, btContent.Length);
                m_objWriter.Flush();
            }
            catch (Exception)
            {
                return Ret.OUT_OF_MEMORY;
            }
            finally
            {
                m_muxLog.ReleaseMutex();
            }

            return Ret.SUCCEED;
        }

        public static Ret init(string strFilename, LogLevel level)
        {
            // Only the first call creates the logger; later calls return HAD_INIT and keep the
            // original file and level.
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
        /// Closes the file but leaves g_objLogger set, so a later init still returns HAD_INIT.
        /// </summary>
        public static Ret unInit()
        {
            if (g_objLogger == null)
            {
                return Ret.NOT_INIT;
            }

            return g_objLogger.close();
        }

        public static Ret WriteLog(LogLevel level, string strName, string strLog)
        {
            if (g_objLogger == null)
            {
                return Ret.NOT_INIT;
            }

            return g_objLogger.Write(level, strName, strLog);
        }

        /// <summary>
        /// The int is cast to LogLevel without a range check.
        /// </summary>
        public static Ret WriteLog(int level, string strName, string strLog)
        {
            if (g_objLogger == null)
            {
                return Ret.NOT_INIT;
            }

            return g_objLogger.Write((LogLevel)level, strName, strLog);
        }
    }
}
