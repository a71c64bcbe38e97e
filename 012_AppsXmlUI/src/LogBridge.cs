/*
 * Routes UI log messages both to log4net and to an in-memory list for display. A single, eagerly
 * created LogUIBridge owns a LogBindingModel, whose LogInfoShow collection holds LogContect rows.
 * logCreate can translate the text first. It then writes the text at a log level chosen from the
 * type string, appends a timestamped row, and trims the oldest rows so at most MAXLOGITEM remain.
 * GetShowLogList hands out that same collection, so any code holding it sees every later addition
 * and trimming.
 */
using System;
using System.Collections.ObjectModel;
using VMControls.Interface;
using VM.Controls;
using System.ComponentModel;
using Apps.Log;
using Apps.Data;
using Apps.Localization;
using Apps.XmlParser;
using log4net;

namespace Apps.XmlUI
{
    /// <summary>
    /// 日志桥接器
    /// </summary>
    public class LogUIBridge : ILogManager
    {
        /// <summary>
        /// Created during type initialization, so every caller of GetInstance shares one model and
        /// one display list.
        /// </summary>
        private static LogUIBridge _logBridgeInstance = new LogUIBridge();
        /// <summary>
        /// 系统日志的最大保留数量
        /// </summary>
        const int MAXLOGITEM = 100;
        /// <summary>
        /// Lives as long as the singleton; its collection is the one returned by GetShowLogList.
        /// </summary>
        private  LogBindingModel model;
        
        private LogUIBridge()
        {
            model = new LogBindingModel();
        }

        public static LogUIBridge GetInstance()
        {
            return _logBridgeInstance;
        }

        /// <summary>
        /// 日志写入实现接口
        /// </summary>
        /// <param name="logtype"></param>
        /// <param name="logevent"></param>
        /// <param name="ifLang"></param>
        public int LogCreate(string logtype, string logevent, bool ifLang = true)
        {
            return logCreate(logtype, logevent, ifLang);
        }

        public ObservableCollection<LogContect> GetShowLogList()
        {
            return model.LogInfoShow;
        }
       
        /// <summary>
        /// The type is compared literally against the three strings in the switch, and anything
        /// else, including null, is logged at Debug level. The row stores the translated text when
        /// ifLang is true, while LogType keeps the original type string. Always returns 0.
        /// </summary>
        public int logCreate(string logtype, string logevent, bool ifLang = true)
        {
            if (ifLang)
            {
                logevent = AppLocalizationService.GetLang(logevent);
            }
            switch (logtype)
            {
                case "信息":
                    LogHelper.pageCreateLog.Info(logevent);
                    break;
                case "错误":
                    LogHelper.pageCreateLog.Error(logevent);
                    break;
                case "警告":
                    LogHelper.pageCreateLog.Warn(logevent);
                    break;
                default:
                    LogHelper.pageCreateLog.Debug(logevent);
                    break;
            }
            //构造一条日志
            LogContect logContect = new LogContect();
            // Time is taken when the row is built, at second precision, in the layout that
            // GetLogFromFile's pattern expects at the start of file lines.
            logContect.LogInfoTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            logContect.LogType = logtype;
            logContect.LogEvent = logevent;
            //写日志

            model.LogInfoShow.Add(logContect);
            //移除第一个
            if (model.LogInfoShow.Count > MAXLOGITEM)
            {
                // Trims from the front so the newest rows stay; with 101 rows, delect is 1 and
                // only index 0 is removed.
                int delect = model.LogInfoShow.Count - MAXLOGITEM;
                for (int i = 0; i < delect; i++)
                {
                    //日志控件中移除数据
                    model.LogInfoShow.RemoveAt(0);
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Setting LogInfoShow raises PropertyChanged so bindings switch to the new collection, but
    /// writing the public _logInfoShow field directly raises nothing.
    /// </summary>
    public class LogBindingModel :INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public ObservableCollection<LogContect> LogInfoShow
        {
            get
            {
                return _logInfoShow;
            }
            set
            {
                _logInfoShow = value;
                NotifyPropertyChanged("LogInfoShow");
            }
        }
        /// <summary>
        /// Starts as a LockObservableCollection even though the declared type is the plain
        /// ObservableCollection.
        /// </summary>
        public ObservableCollection<LogContect> _logInfoShow = new LockObservableCollection<LogContect>();
}

    public class LogContect : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// 时间属性
        /// </summary>
        private string _loginfotime = "";
        /// <summary>
        /// 时间属性
        /// </summary>
        public string LogInfoTime
        {
            get
            {
                return _loginfotime;
            }
            set
            {
                // The equality test only guards the assignment; PropertyChanged is raised on every
                // set, even when the value is unchanged, and the same holds for LogType and
                // LogEvent.
                if (_loginfotime != value)
                    _loginfotime = value;

                NotifyPropertyChanged("LogInfoTime");
            }
        }
        /// <summary>
        /// 类型
        /// </summary>
        private string _logtype = "";
        /// <summary>
        /// 类型
        /// </summary>
        public string LogType
        {
            get
            {
                return _logtype;
            }
            set
            {
                if (_logtype != value)
                    _logtype = value;

                NotifyPropertyChanged("LogType");
            }
        }

        /// <summary>
        /// 事件
        /// </summary>
        private string _logevent = "";

        /// <summary>
        /// 事件
        /// </summary>
        public string LogEvent
        {
            get
            {
                return _logevent;
            }
            set
            {
                if (_logevent != value)
                    _logevent = value;

                NotifyPropertyChanged("LogEvent");
            }
        }
    }
}
