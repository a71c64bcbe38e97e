/*
 * Queues formatted log messages from any thread and writes them through log4net on a low-priority
 * background thread. Debug, Info and Error stamp each message with the process ID, a time, the
 * calling thread ID and the caller's class and method. They then append it to a receive array
 * under a lock on the writer thread object. Once a second the writer thread swaps the receive and
 * send arrays under that same lock, then writes the send array's entries outside it, so callers
 * wait only for the swap. The static constructor finds and loads the log4net configuration and
 * starts the writer thread.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Text;
using log4net;
using log4net.Repository.Hierarchy;
using Microsoft.Win32;

namespace Apps.Log
{
    public class LogHelper
    {
        #region  #静态构造方法  
        static LogHelper() 
        {
            // The start time plus the stopwatch's elapsed time gives each message's timestamp, so
            // timestamps keep advancing from this start even if the system clock changes later.
            dt = DateTime.Now;
            sw.Start();

            string strLog4NetPath = GetLog4NetConfigPath();

            // ConfigureAndWatch also reloads the configuration whenever the file changes.
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new System.IO.FileInfo(strLog4NetPath));

            // These reassign the loggers already set by the field initializers, now after the
            // configuration has been loaded.
            objLog = LogManager.GetLogger("DefaultUI");
            pageCreateLog = LogManager.GetLogger("DefaultPageManager");
            resultLog = LogManager.GetLogger("ResultError");
            frontedLog = LogManager.GetLogger("FrontendUI");
            moduleLog = LogManager.GetLogger("ModuleUI");
            logWriterThread = new System.Threading.Thread(() =>
            {
                while (true)
                {
                    // Nothing is swapped or written when no messages were queued since the last
                    // pass.
                    if(dataNumForReceiveStore>0)
                    {
                        // The send array was emptied on the previous pass, so it becomes the new
                        // receive array. The swap and the count reset happen under the lock that
                        // Debug, Info and Error take, so no entry is added between them.
                        object[] objTemp = forSendStore;

                        lock (logWriterThread)
                        {
                            forSendStore = forReceiveStore;
                            dataNumForSendStore = dataNumForReceiveStore;
                            dataNumForReceiveStore = 0;
                            forReceiveStore = objTemp;
                        }

                        // Writing happens outside the lock so callers can keep queuing meanwhile;
                        // the stopwatch times the whole batch.
                        var beforeTime = sw.Elapsed;
                        for(int j=0;j< dataNumForSendStore; j++)
                        {
                            // Every entry goes to the DefaultUI logger, at the level named by
                            // Item1.
                            Tuple<string, string> tupleTemp = forSendStore[j] as Tuple<string, string>;

                            switch (tupleTemp.Item1)
                            {
                                case "Info":
                                    objLog.Info(tupleTemp.Item2);
                                    break;
                                case "Debug":
                                    objLog.Debug(tupleTemp.Item2);
                                    break;
                                case "Error":
                                    objLog.Error(tupleTemp.Item2);
                                    break;
                            }
                            // Clearing the slot releases the tuple and leaves the array empty for
                            // its next turn as the receive store.
                            forSendStore[j] = null;
                        }

                        dataNumForSendStore = 0;
                        var afterTime = sw.Elapsed;
                        // A batch taking longer than one second, the same as the sleep interval,
                        // is reported as an error through the same logger.
                        if ((afterTime - beforeTime).TotalMilliseconds>1000)
                        {
                            objLog.Error("Write log file over time!!!");
                        }
                    }
                    System.Threading.Thread.Sleep(1000);
                } 
            });
            // As a background thread it does not keep the process alive; entries still queued at
            // exit are not written.
            logWriterThread.IsBackground = true;
            logWriterThread.Priority = ThreadPriority.BelowNormal;
            logWriterThread.Start();
       }

        static string GetLog4NetConfigPath()
        {
            string strInstallPath = "";
            try
            {
                // Reads the default value of the key under HKEY_LOCAL_MACHINE; any exception
                // leaves the path empty.
                RegistryKey LMachine = Registry.LocalMachine;
                RegistryKey installPathKey = LMachine.OpenSubKey(registerkeyPathName);

                if (installPathKey != null)
                {
                    var keyValue = installPathKey.GetValue("");
                    if (keyValue != null && keyValue is string)
                    {
                        strInstallPath = keyValue as string;
                    }

                    installPathKey.Close();
                }

                LMachine.Close();
            }
            catch { }

            // An empty path means the key or a string default value was missing, so the
            // application base directory is used instead.
            strInstallPath = strInstallPath == "" ? AppDomain.CurrentDomain.BaseDirectory : strInstallPath;
            {
                string strRuntimeConfigPath = Path.Combine(strInstallPath, "3rdLib", "Log4Net", "log4Net.config");
                // If the file is not under the install path, the base directory path is returned
                // without checking that it exists.
                if(!File.Exists(strRuntimeConfigPath))
                {
                    strRuntimeConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "3rdLib", "Log4Net", "log4Net.config");
                }
                
                return strRuntimeConfigPath;
            }
        }
        #endregion


        /// <summary>  
        /// 实现例子  
        /// </summary>  
        public static readonly log4net.ILog objLog = LogManager.GetLogger("DefaultUI");

        public static readonly log4net.ILog pageCreateLog = LogManager.GetLogger("DefaultPageManager");

        public static readonly log4net.ILog resultLog = LogManager.GetLogger("ResultError");

        public static readonly log4net.ILog frontedLog = LogManager.GetLogger("FrontendUI");
        public static readonly log4net.ILog moduleLog = LogManager.GetLogger("ModuleUI");
        static Thread logWriterThread;

        /// <summary>
        /// Pending entry counts for each array. maxStoreLen caps the receive array at 10000
        /// messages; further messages are discarded until the writer swaps.
        /// </summary>
        static int dataNumForReceiveStore = 0;
        static int dataNumForSendStore = 0;
        static int maxStoreLen = 10000;
        static object[] forReceiveStore = new object[maxStoreLen];
        static object[] forSendStore = new object[maxStoreLen];

        /// <summary>
        /// Read once, so every message carries the same process ID.
        /// </summary>
        private static int _currentId = Process.GetCurrentProcess().Id;
        static DateTime dt=new DateTime();
        static Stopwatch sw = new Stopwatch();

        /// <summary>
        /// Registry key whose default value names the install directory that holds the 3rdLib
        /// folder.
        /// </summary>
        static readonly string registerkeyPathName = @"SOFTWARE\WOW6432Node\Microsoft\.NETFramework\v4.0.30319\AssemblyFoldersEx\VisionMaster";

        /// <summary>  
        /// Debug  
        /// </summary>  
        /// <param name="message"></param>  
        public static void Debug(object message)
        {
            // The milliseconds are appended as three digits after the seconds, e.g. 7 becomes
            // "007".
            var dtNow = dt+sw.Elapsed;
            string strTemp =string.Format("ProcessID-{0}-,{1}.{2} [{3}] [{4}] ",_currentId, dtNow.ToString("yyyy-MM-dd HH:mm:ss"), dtNow.Millisecond.ToString("000"), Thread.CurrentThread.ManagedThreadId, GetMethodName());

            string strMessage = strTemp + message;
            Tuple<string, string> tupleTemp = new Tuple<string, string>("Debug", strMessage);
            // The outer check skips locking when the array is full. The inner check, under the
            // lock, stops concurrent callers from writing past the end. A message arriving while
            // 10000 are pending is dropped without notice.
            if (dataNumForReceiveStore < maxStoreLen)
            {
                lock (logWriterThread)
                {
                    if (dataNumForReceiveStore < maxStoreLen)
                    {
                        forReceiveStore[dataNumForReceiveStore] = tupleTemp;
                        dataNumForReceiveStore++;
                    }
                }
            }
        }

        /// <summary>  
        /// Error  
        /// </summary>  
        /// <param name="message"></param>  
        public static void Error(object message)
        {
            // Same steps as Debug, tagged "Error" so the writer thread logs it at error level.
            var dtNow = dt + sw.Elapsed;
            string strTemp = string.Format("ProcessID-{0}-,{1}.{2} [{3}] [{4}] ", _currentId, dtNow.ToString("yyyy-MM-dd HH:mm:ss"), dtNow.Millisecond.ToString("000"), Thread.CurrentThread.ManagedThreadId, GetMethodName());

            string strMessage = strTemp + message;
            Tuple<string, string> tupleTemp = new Tuple<string, string>("Error", strMessage);
            if (dataNumForReceiveStore < maxStoreLen)
            {
                lock (logWriterThread)
                {
                    if (dataNumForReceiveStore < maxStoreLen)
                    {
                        forReceiveStore[dataNumForReceiveStore] = tupleTemp;
                        dataNumForReceiveStore++;
                    }
                }
            }
        }

        /// <summary>  
        /// Info  
        /// </summary>  
        /// <param name="message"></param>  
        public static void Info(object message)
        {
            // Same steps as Debug, tagged "Info" so the writer thread logs it at info level.
            var dtNow = dt + sw.Elapsed;
            string strTemp = string.Format("ProcessID-{0}-,{1}.{2} [{3}] [{4}] ", _currentId, dtNow.ToString("yyyy-MM-dd HH:mm:ss"), dtNow.Millisecond.ToString("000"), Thread.CurrentThread.ManagedThreadId, GetMethodName());

            string strMessage = strTemp + message;
            Tuple<string, string> tupleTemp = new Tuple<string, string>("Info", strMessage);
            if (dataNumForReceiveStore < maxStoreLen)
            {
                lock (logWriterThread)
                {
                    if (dataNumForReceiveStore < maxStoreLen)
                    {
                        forReceiveStore[dataNumForReceiveStore] = tupleTemp;
                        dataNumForReceiveStore++;
                    }
                }
            }
        }

        /// <summary>  
        /// GetMethodName  
        /// </summary>  
        /// <returns></returns>  
        private static string GetMethodName()
        {
            // Frame 0 is this method and frame 1 is Debug, Info or Error, so frame 2 is their
            // caller. A caller Foo.Bar yields "Foo::Bar". With no class, only "::Bar" is returned,
            // and with neither, an empty string.
            StackTrace trace = new StackTrace();
            StringBuilder sb = new StringBuilder();
            string strClassName = trace.GetFrame(2)?.GetMethod()?.DeclaringType?.Name;
            string strMethodName = trace.GetFrame(2)?.GetMethod()?.Name?.ToString();
            if (strClassName != null)
            {
                sb.Append(strClassName);
            }
            if(strMethodName!=null)
            {
                sb.Append("::");
                sb.Append(strMethodName);
            }
            return sb.ToString();
        }

        public static string GetLogPath(string name)
        {
            Logger log = (Logger)LogManager.GetLogger(name).Logger;
            // Only the logger's first appender is examined; null is returned when it is not a file
            // appender.
            log4net.Appender.FileAppender fileAppender = log.Appenders[0] as log4net.Appender.FileAppender;
            return fileAppender?.File;
        }
    }
}
