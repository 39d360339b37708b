/*
 * Writes leveled, timestamped log lines to a new file beside the executing assembly, and forwards
 * level-typed messages to the TelriRen Log. init creates one shared Logger, the int-level WriteLog
 * writes through it, and unInit closes its file. Each instance guards its FileStream with its own
 * Mutex and waits up to m_nTimeout milliseconds for it. The LogLevel-typed WriteLog never touches
 * the file: it converts the level with TraceLevelConverter and calls Log.WriteLog instead.
 */
namespace log4Alririo
{
    using System;
    using System.Threading;
    using System.Text;
    using System.Reflection;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Diagnostics;
    using TelriRen;

    /// <summary>
    /// Order matters: Write drops any level numerically below the threshold, so TRACE is the lowest
    /// level and OFF the highest.
    /// </summary>
    public enum LogLevel
    {
        TRACE = 0,

        DEBUG,

        INFO,

        WARN,

        ERROR,

        FATAL,

        OFF,
    }
    /// <summary>
    /// These status codes are returned instead of thrown, and the names are used loosely; for
    /// example, init reports any constructor exception as TIMEOUT.
    /// </summary>
    public enum Ret
    {
        SUCCEED = 0,
        HAD_INIT,
        FILE_LOCKED,
        OUT_OF_MEMORY,
        TIMEOUT,
        FILENOTEXIST,
        TRANSCODEFAILED,
        NOT_INIT
    }
    public class Logger
    {
        /// <summary>
        /// Set once by init and never cleared, so it stays non-null after unInit.
        /// </summary>
        protected static Logger g_objLogger;

        private FileStream m_objWriter = null;

        private Mutex m_muxLog = null;

        private LogLevel m_enumLevel = LogLevel.INFO;

        /// <summary>
        /// Milliseconds to wait for m_muxLog in the constructor, in close and in Write.
        /// </summary>
        private int m_nTimeout = 5000;

        public Logger(string strFileName, LogLevel level)
        {
            // The mutex is unnamed and created per instance, so it orders only threads that use
            // this Logger object, not other processes.
            m_muxLog = new Mutex();

            if (!m_muxLog.WaitOne(m_nTimeout, false))
            {
                throw new Exception("Mutex locked");
            }
            m_enumLevel = level;
            try
            {
                DateTime dtNow = DateTime.Now;
                string strDateTime = dtNow.ToString("yyyyMMddHHmmss");
                // For example, "app.log" becomes the assembly directory, a backslash, "app", a
                // 14-digit local timestamp and ".log", so each run starts a new file.
                string strFullFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\" + Path.GetFileNameWithoutExtension(strFileName) + strDateTime + Path.GetExtension(strFileName);
                m_objWriter = File.Create(strFullFileName);
                if (m_objWriter == null)
                {
                    throw new Exception("Out of memory");
                }                
            }
            catch (Exception e)
            {
                // Any failure from File.Create, such as a missing directory or denied access, is
                // rethrown as "Out of memory" with the original exception as its InnerException.
                throw new Exception("Out of memory", e);
            }
            m_muxLog.ReleaseMutex();
        }

        public Ret close()
        {
            m_muxLog.WaitOne(m_nTimeout, false);
            // The stream is closed but m_objWriter stays non-null. A later Write therefore passes
            // the null check, fails on the closed stream and returns OUT_OF_MEMORY.
            if (m_objWriter != null)
            {
                m_objWriter.Close();
            }
            m_muxLog.ReleaseMutex();

            return Ret.SUCCEED;
        }

        public Ret Write(LogLevel level, string strFunction, string strLog)
        {
            // This check comes before the level filter, so a missing writer reports NOT_INIT even
            // for levels that would be dropped.
            if (m_objWriter == null)
            {
                return Ret.NOT_INIT;
            }
            // Messages below the threshold return SUCCEED without taking the mutex or writing
            // anything.
            if (level < m_enumLevel)
            {
                return Ret.SUCCEED;
            }
            if (!m_muxLog.WaitOne(m_nTimeout, false))
            {
                return Ret.TIMEOUT;
            }
            DateTime dtNow = DateTime.Now;
            // The date fields are separated by backslashes and no field is zero-padded, so a month
            // of 7 and a minute of 5 appear as 7 and 5, not 07 and 05.
            string strLogLine = dtNow.Year.ToString() + @"\" + dtNow.Month.ToString() + @"\" + dtNow.Day.ToString() + " " + dtNow.Hour.ToString() + ":" + dtNow.Minute.ToString() + ":" + dtNow.Second.ToString();
            strLogLine += "\t";
            // A thread with no name is labelled by its ManagedThreadId instead.
            string strThread = Thread.CurrentThread.Name;
            if (null == strThread || 0 == strThread.Length)
            {
                strThread = Thread.CurrentThread.ManagedThreadId.ToString();
            }
            strLogLine += "[" + strThread + "]";
            strLogLine += "\t";
            strLogLine += level.ToString();
            strLogLine += "\t";
            strLogLine += strFunction;
            strLogLine += " - ";
            strLogLine += strLog;
            strLogLine += "\r\n";
            try
            {
                // The line is encoded with the system default code page and flushed after every
                // write, so each entry reaches the file without waiting for close.
                byte [] bytes = Encoding.Default.GetBytes(strLogLine);
                m_objWriter.Write(bytes, 0, bytes.Length);
                m_objWriter.Flush();
            }
            catch (Exception)
            {
                // Any write or flush exception is reported as OUT_OF_MEMORY. The finally block
                // releases the mutex on both paths once the wait has succeeded.
                return Ret.OUT_OF_MEMORY;
            }
            finally
            {
                m_muxLog.ReleaseMutex();
            }

            return Ret.SUCCEED;
        }

        static public Ret init(string strFilename, LogLevel level)
        {
            // Returns HAD_INIT whenever g_objLogger is set, and that includes after unInit.
            if (null != g_objLogger)
            {
                return Ret.HAD_INIT;
            }
            try
            {
                g_objLogger = new Logger(strFilename, level);
                if (null != g_objLogger)
                {
                    return Ret.SUCCEED;
                }
            }
            catch (Exception)
            {
                // Any constructor exception, whether a mutex wait timeout or a file creation
                // failure, is reported as TIMEOUT and leaves g_objLogger null.
                return Ret.TIMEOUT;
            }

            return Ret.OUT_OF_MEMORY;
        }

		static public Ret unInit()
        {
            if (g_objLogger == null)
            {
                return Ret.NOT_INIT;
            }
            Ret ret = g_objLogger.close();
            return ret;
        }

        static public Ret WriteLog(int level, string strName, string strLog)
        {
            if (g_objLogger == null)
            {
                return Ret.NOT_INIT;
            }
            // The int is cast without a range check, so 4 becomes ERROR, while 7 passes every
            // threshold and is printed as "7".
            Ret ret = g_objLogger.Write((LogLevel)level, strName, strLog);
            return ret;
        }

        /// <summary>
        /// Despite sharing its name with the file-writing overload, this one bypasses the file
        /// logger and needs no init.
        /// </summary>
        static public void WriteLog(LogLevel level, string strName, string strLog)
        {
            Log.WriteLog(strName, TraceLevelConverter(level), strLog);
        }

        static public Level TraceLevelConverter(LogLevel level)
        {
            // Seven LogLevels collapse onto four Levels: TRACE and DEBUG become Debug, and FATAL,
            // OFF and any out-of-range value become Off.
            switch (level)
            {
                case LogLevel.TRACE:
                case LogLevel.DEBUG:
                    return Level.Debug;
                case LogLevel.INFO:
                    return Level.Info;
                case LogLevel.WARN:
                    return Level.Warning;
                case LogLevel.ERROR:
                    return Level.Error;
                case LogLevel.FATAL:
                case LogLevel.OFF:
                default:
                    return Level.Off;
            }

           
        }
    }
}
