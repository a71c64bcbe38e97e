/*
 * Shows system log entries in a paged grid. There are two row sources: the static logInfoShow
 * collection, shared with LogUIBridge and fed by logCreate, and sysytemLogList, parsed from
 * log/UI/SystemLog.log by GetLogFromFile. The radio-button filter narrows sysytemLogList into
 * tempLogList. UpdatePageData then recomputes the page count and picks a page, and setting
 * CurrentPageNum makes SetBindData copy that page's slice into BindItems. PageCount,
 * CurrentPageNum, ItemsTotalCount and totalPageNum are read and written across these methods, so
 * changing one by hand skips the others. Mouse-wheel handling scrolls scrollViewer unless the
 * pointer is over a ComboBox.
 */
using Apps.Data;
using Apps.Localization;
using Apps.Log;
using Apps.XmlParser;
using log4net;
using VM.Controls;
using VMControls.Interface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Apps.XmlUI
{
    /// <summary>
    /// 日志页面
    /// </summary>
    public partial class UILogManager : BaseWindow, ILogManager
    {
        /// <summary>
        /// 系统日志的最大保留数量
        /// </summary>
        const int MAXLOGITEM = 100;
        /// <summary>
        /// 系统日志显示List(静态化，当前页面无论是否存在，日志不会停止刷新)
        /// </summary>
        public static ObservableCollection<LogContect> logInfoShow = LogUIBridge.GetInstance().GetShowLogList();
        /// <summary>
        /// 临时加载的日志数据
        /// </summary>
        List<LogContect> tempLogList = new List<LogContect>();
        //系统日志数据
        List<LogContect> sysytemLogList = new List<LogContect>();
        /// <summary>
        /// 初始化日志页面
        /// </summary>
        public UILogManager(bool IsLoadLog = true)
        {
            LogHelper.Info("UILogManager构造----begin");
            this.InitializeComponent();
            LogHelper.Info("UILogManager构造----xaml初始化----end");
            DataGridType.Header = AppLocalizationService.GetLang("类别");
            DataGridTime.Header = AppLocalizationService.GetLang("Lang_Time");
            DataGridEvent.Header = AppLocalizationService.GetLang("事件");
            BindItems = new ObservableCollection<LogContect>();
            if (IsLoadLog)
            {
                GetLogFromFile();
            }
            LogHelper.Info("UILogManager构造----end");
        }
        /// <summary>
        /// 日志添加
        /// </summary>
        /// <param name="logtype">日志类型,"信息/错误/警告/调试"</param>
        /// <param name="logevent">日志内容</param>
        /// <param name="ifLang">是否翻译</param>
        public static int logCreate(string logtype, string logevent, bool ifLang = true)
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
            DateTime dtTmp = new DateTime();
            dtTmp = DateTime.Now;
            logContect.LogInfoTime = dtTmp.ToString("yyyy-MM-dd HH:mm:ss");
            logContect.LogType = logtype;
            logContect.LogEvent = logevent;
            //写日志
            logInfoShow.Add(logContect);
            //移除第一个
            if (logInfoShow.Count > MAXLOGITEM)
            {
                int delect = logInfoShow.Count - MAXLOGITEM;
                for (int i = 0; i < delect; i++)
                {
                    //日志控件中移除数据
                    logInfoShow.RemoveAt(0);
                }
            }
            return 0;
        }
        /// <summary>
        /// 日志分类选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            string addString = sender.ToString();
            // Returns early while logshow is null, leaving the current filter in place.
            if (logshow == null)
            {
                return;
            }
            switch ((sender as FrameworkElement).Name)
            {
                case "radio_allinfo":
                    //全部信息
                    tempLogList = sysytemLogList;
                    break;
                case "radio_err":
                    //错误信息
                    tempLogList = sysytemLogList.Where(p => p.LogType == "ERROR").ToList();
                    break;
                case "radio_warning":
                    //警告信息
                    tempLogList = sysytemLogList.Where(p => p.LogType == "WARN").ToList();
                    break;
                case "radio_info":
                    //普通信息
                    tempLogList = sysytemLogList.Where(p => p.LogType == "INFO").ToList();
                    break;
                default:
                    tempLogList = sysytemLogList;
                    break;
            }
            if (BindItems != null)
            {
                UpdatePageData(tempLogList);
                SetBindData(tempLogList);
            }
        }
        /// <summary>
        /// 从文件载入日志
        /// </summary>
        public void GetLogFromFile()
        {
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log/UI/SystemLog.log");
                if (File.Exists(path))
                {
                    sysytemLogList.Clear();
                    //创建读取文件流
                    string str;
                    //open file
                    using (StreamReader m_streamReader = new StreamReader(path))
                    {
                        //循环读取文件
                        while ((str = m_streamReader.ReadLine()) != null)
                        {
                            //每一条日志
                            LogContect logContect = new LogContect();
                            //满足日志格式,则增加到显示List
                            if (Regex.IsMatch(str, @"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}"))
                            {
                                logContect.LogInfoTime = str.Substring(0, 19);
                                // Skips the 19-character timestamp and one separator, collapses
                                // each double space to one, and splits on spaces. For "<timestamp>
                                // INFO  load done", the remainder "INFO  load done" becomes
                                // ["INFO","load","done"], giving type INFO and event "load done".
                                string[] content = str.Substring(20).Replace("  ", " ").Split(' ');
                                // A line with a single token after the timestamp still becomes a
                                // row, with empty type and event.
                                if (content.Count() > 1)
                                {
                                    logContect.LogType = content[0];
                                    List<string> eventSplit = new List<string>();
                                    for (int i = 1; i < content.Count(); i++)
                                    {
                                        eventSplit.Add(content[i]);
                                    }
                                    logContect.LogEvent = String.Join(" " ,eventSplit);
                                }
                                sysytemLogList.Add(logContect);
                            }
                        }
                    }
                    // With the default ImmediateChange, a changed count jumps to the last page,
                    // which holds the last lines of the file.
                    tempLogList = sysytemLogList;
                    UpdatePageData(sysytemLogList);
                }
            }
            catch (Exception error)
            {
                LogHelper.Error("读取Systemlog失败," + error.Message);
            }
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
        /// <summary>
        /// Returns null when no LogType resource is found or it is not a LogContect.
        /// </summary>
        private ICollectionView GetFamilyView()
        {
            var dataLogType = TryFindResource("LogType") as LogContect;
            return dataLogType == null ? null : CollectionViewSource.GetDefaultView(dataLogType);
        }
        /// <summary>
        /// Holds only the current page's rows; SetBindData clears and refills it on each page
        /// change.
        /// </summary>
        public ObservableCollection<LogContect> BindItems
        {
            get { return (ObservableCollection<LogContect>)GetValue(BindItemsProperty); }
            set { SetValue(BindItemsProperty, value); }
        }
        public static readonly DependencyProperty BindItemsProperty =
            DependencyProperty.Register("BindItems", typeof(ObservableCollection<LogContect>), typeof(UILogManager), new PropertyMetadata(null));


        /// <summary>
        /// Row count at the last recalculation. UpdatePageData compares against it to decide
        /// whether to recompute pages, so resetting it to 0 forces a recalculation.
        /// </summary>
        public int ItemsTotalCount
        {
            get { return (int)GetValue(ItemsTotalCountProperty); }
            set { SetValue(ItemsTotalCountProperty, value); }
        }
        public static readonly DependencyProperty ItemsTotalCountProperty =
            DependencyProperty.Register("ItemsTotalCount", typeof(int), typeof(UILogManager), new PropertyMetadata(0));

        /// <summary>
        /// 当前页面号
        /// </summary>
        private int _CurrentPageNum = 0;
        /// <summary>
        /// 总页数
        /// </summary>
        private int totalPageNum = 0;
        /// <summary>
        /// 当前页面号
        /// </summary>
        public int CurrentPageNum
        {
            get { return _CurrentPageNum; }
            set
            {
                if (_CurrentPageNum != value)
                {
                    _CurrentPageNum = value;
                    OnPropertyChanged("CurrentPageNum");
                    SetBindData(tempLogList);
                }
            }
        }
        /// <summary>
        /// 页面组件可见性显示
        /// </summary>
        public string _PageNumShowStatus = Visiable;
        /// <summary>
        /// 页面组件可见性显示
        /// </summary>
        public string PageNumShowStatus
        {
            get { return _PageNumShowStatus; }
            set
            {
                if (_PageNumShowStatus != value)
                {
                    _PageNumShowStatus = value;
                    OnPropertyChanged("PageNumShowStatus");
                }
            }
        }
        /// <summary>
        /// 设置单页页数
        /// </summary>
        private int _pageCount = 12;
        /// <summary>
        /// 设置单页页数
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                if (_pageCount != value)
                {
                    _pageCount = value;
                    OnPropertyChanged("PageCount");
                    CurrentPageNum = 0;
                    ItemsTotalCount = 0;
                    UpdatePageData(tempLogList);
                }
            }
        }
        /// <summary>
        /// 可见性
        /// </summary>
        private const string Visiable = "Visible";
        private const string Collapsed = "Collapsed";
        /// <summary>
        /// Chooses which page UpdatePageData selects after the row count changes.
        /// </summary>
        public enum PageShowType
        {
            /// <summary>
            /// 显示第一页
            /// </summary>
            ShowFirstPage = 0,
            /// <summary>
            /// 不变化
            /// </summary>
            NoChange = 1,
            /// <summary>
            /// 即时变化
            /// </summary>
            ImmediateChange = 2
        }
        /// <summary>
        /// 锁
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// 更新页面显示
        /// </summary>
        /// <param name="logContects"></param>
        private void UpdatePageData(List<LogContect> logContects, PageShowType type = PageShowType.ImmediateChange)
        {
            lock (_lock)
            {
                var nTotalCount = logContects.Count;

                if (nTotalCount > 0)//总数大于0进行页码显示
                {
                    PageNumShowStatus = Visiable;
                }
                else if (nTotalCount == 0)
                {
                    PageNumShowStatus = Collapsed;
                    BindItems.Clear();
                }

                if (ItemsTotalCount != nTotalCount)
                {
                    // This local shadows the field. It is copied to the field before
                    // CurrentPageNum changes because SetBindData, run by that setter, reads the
                    // field.
                    int totalPageNum = 0;
                    ItemsTotalCount = nTotalCount;
                    if (PageCount > 0)
                    {
                        if (ItemsTotalCount % PageCount > 0)
                        {
                            totalPageNum = ItemsTotalCount / PageCount + 1;
                        }
                        else
                        {
                            totalPageNum = ItemsTotalCount / PageCount;
                        }
                    }
                    this.totalPageNum = totalPageNum;
                    // If the chosen page equals the current one, the setter does nothing and
                    // BindItems keeps its old rows. ShowFirstPage with no pages falls through to
                    // the last branch and sets 0.
                    if (type == PageShowType.ShowFirstPage && totalPageNum > 0)//显示第一页
                    {
                        CurrentPageNum = 1;
                    }
                    else if (type == PageShowType.NoChange)//不变
                    {
                        //如果当前显示页数大于页总数,则设置显示最后一页数据
                        if (CurrentPageNum > totalPageNum)
                        {
                            CurrentPageNum = totalPageNum;
                        }
                    }
                    else
                    {
                        CurrentPageNum = totalPageNum;
                    }
                }
            }
        }
        /// <summary>
        /// 设置显示数据
        /// </summary>
        /// <param name="logContects"></param>
        private void SetBindData(List<LogContect> logContects)
        {
            if (CurrentPageNum <= 0)
            {
                return;
            }

            //计算起点下标
            var startIndex = (CurrentPageNum - 1) * PageCount;
            //计算尾部下标
            var endIndex = CurrentPageNum < totalPageNum
                ? startIndex + PageCount
                : logContects.Count;

            BindItems.Clear();
            for (int i = startIndex; i < endIndex; i++)
            {
                if (i < logContects.Count)
                {
                    BindItems.Add(logContects[i]);
                }
            }
        }

        /// <summary>
        /// Hit-tests at the pointer inside the sender, skipping adorner layers. If the walk reaches
        /// a ComboBox, the event is left unhandled so the combo box receives the wheel, and the
        /// result callback stops after the first hit.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var exit = false;
            {
                UIElement viewer = sender as UIElement;
                VisualTreeHelper.HitTest(viewer, target =>
                {
                    if (target is System.Windows.Documents.AdornerLayer)
                        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;

                    if (target is ComboBox)
                    {
                        exit = true;
                        return HitTestFilterBehavior.Stop;
                    }
                    return HitTestFilterBehavior.Continue;
                }, result => HitTestResultBehavior.Stop, new PointHitTestParameters(e.GetPosition(viewer)));
            }

            if (exit)// 如果鼠标焦点位于组合下拉内部，则直接返回
                return;

            var scr = this.scrollViewer;
            if (scr == null) return;

            // Moves half the wheel delta: a delta of 120 scrolls 60 units, clamped between 0 and
            // ScrollableHeight.
            var delta = Math.Abs(e.Delta / 2);
            double target = 0;
            if (e.Delta > 0)
            {
                target = Math.Max(0, scr.VerticalOffset - delta);
            }
            else
            {
                target = Math.Min(scr.ScrollableHeight, scr.VerticalOffset + delta);
            }

            // Marks the event handled only when the offset actually changes, so at either end the
            // wheel event passes on unhandled.
            if (target != scr.VerticalOffset)
            {
                scr.ScrollToVerticalOffset(target);
                e.Handled = true;
            }
        }
    }
}
