/*
 * A user control that hosts the gateway configuration views, binds each one to a singleton
 * manager, and passes the managers' change notifications on through its own public events. Callers
 * set up data contexts and dialog registrations with InitSource, may start the SDK through the
 * overload that takes parameters or through InitSDK, and release it with Dispose. Permission to
 * edit comes from two inputs: the static flag set by SetTechOperate and the IsRuning dependency
 * property. It is pushed to all four managers whenever either input changes. On load the control
 * merges a colour-style dictionary into the application resources, overriding its theme brushes
 * with ColorTheme and LightColorTheme when these are given.
 */
using Apps.Localization;
using GateWayCommonLib;
using Apps.Log;
using GateWayServer;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media;

namespace GateWayFramework
{ 
    /// <summary>
    /// MainArea.xaml 的交互逻辑
    /// </summary>
    public partial class MainArea : UserControl,IDisposable
    {
        /// <summary>
        /// The Extern properties hold content, a header template, an item, a title and a visibility
        /// flag given by the host; the code here only stores them.
        /// </summary>
        public static readonly DependencyProperty ExternContentProperty =
            DependencyProperty.Register("ExternContent", typeof(object), typeof(MainArea), new PropertyMetadata(null));
        public object ExternContent
        {
            get { return GetValue(ExternContentProperty); }
            set { SetValue(ExternContentProperty, value); }
        }

        public static readonly DependencyProperty ExternHeaderTemplateProperty =
            DependencyProperty.Register("ExternHeaderTemplate", typeof(object), typeof(MainArea), new PropertyMetadata(null));
        public object ExternHeaderTemplate
        {
            get { return GetValue(ExternHeaderTemplateProperty); }
            set { SetValue(ExternHeaderTemplateProperty, value); }
        }

        public static readonly DependencyProperty ExternContentItemProperty =
            DependencyProperty.Register("ExternContentItem", typeof(object), typeof(MainArea), new PropertyMetadata(null));
        public object ExternContentItem
        {
            get { return GetValue(ExternContentItemProperty); }
            set { SetValue(ExternContentItemProperty, value); }
        }

        public static readonly DependencyProperty ExternTitleProperty =
           DependencyProperty.Register("ExternTitle", typeof(object), typeof(MainArea), new PropertyMetadata(""));
        public string ExternTitle
        {
            set { SetValue(ExternTitleProperty, value); }
            get { return (string)GetValue(ExternTitleProperty); }
        }
        public static readonly DependencyProperty ExternVisiableProperty =
           DependencyProperty.Register("ExternVisiable", typeof(object), typeof(MainArea), new PropertyMetadata(false));
        public bool ExternVisiable
        {
            set { SetValue(ExternVisiableProperty, value); }
            get { return (bool)GetValue(ExternVisiableProperty); }
        }

        /// <summary>
        /// Changing this property runs OnRunStatusChanged, which works out CanOperate again for
        /// every manager.
        /// </summary>
        public static readonly DependencyProperty IsRuningProperty =
           DependencyProperty.Register("IsRuning", typeof(object), typeof(MainArea), new PropertyMetadata(false,OnRunStatusChanged));
        public bool IsRuning
        {
            set { SetValue(IsRuningProperty, value); }
            get { return (bool)GetValue(IsRuningProperty); }
        }
        /// <summary>
        /// Brushes written over the ColTheme and ColThemeLight keys on load. A null brush leaves
        /// the dictionary's own brush in effect.
        /// </summary>
        public static readonly DependencyProperty ColorThemeProperty =
           DependencyProperty.Register("ColorTheme", typeof(SolidColorBrush), typeof(MainArea), new PropertyMetadata(null));
        public SolidColorBrush ColorTheme
        {
            set { SetValue(ColorThemeProperty, value); }
            get { return (SolidColorBrush)GetValue(ColorThemeProperty); }
        }

        public static readonly DependencyProperty LightColorThemeProperty =
             DependencyProperty.Register("LightColorTheme", typeof(SolidColorBrush), typeof(MainArea), new PropertyMetadata(null));
        public SolidColorBrush LightColorTheme
        {
            set { SetValue(LightColorThemeProperty, value); }
            get { return (SolidColorBrush)GetValue(LightColorThemeProperty); }
        }

        /// <summary>
        /// Each of these events is raised only by forwarding a manager's notification unchanged,
        /// and nothing happens when no one has subscribed.
        /// </summary>
        public event UpdateCommDeviceDelegate UpdateCommDeviceEvent;
        public event UpdateEventParamDelegate EventParamChangeCallBack;
        public event Action<bool> ParamsStateChangeCallBack;

        #region 构造函数和析构函数
        /// <summary>
        /// The last language applied by UpdateLanguage. It starts empty, so the first non-empty
        /// name is always applied.
        /// </summary>
        string curLange = "";
        /// <summary>
        /// 构造函数
        /// </summary>
        public MainArea()
        {
            InitializeComponent();
            // Theme resources are set on Loaded rather than here, so values given to ColorTheme
            // and LightColorTheme after construction are still used.
            Loaded += MainArea_Loaded;
        }

        private void MainArea_Loaded(object sender, RoutedEventArgs e)
        {
            if (Application.Current == null) return;
            ResourceDictionary resourceDictionary = new ResourceDictionary
            {
                Source = new System.Uri("/GateWay.Xml;Component/Styles/ColorStyle/ColorStyle.xaml", System.UriKind.RelativeOrAbsolute)
            };
            // A brush goes into the application's own resources only when the dictionary defines
            // that key as a SolidColorBrush and a theme brush was given. Keys in
            // Application.Current.Resources are found before those in merged dictionaries, so the
            // override wins.
            if (resourceDictionary["ColTheme"] is SolidColorBrush && ColorTheme != null)
            {
                Application.Current.Resources["ColTheme"] = ColorTheme;
            }
            if (resourceDictionary["ColThemeLight"] is SolidColorBrush && LightColorTheme != null)
            {
                Application.Current.Resources["ColThemeLight"] = LightColorTheme;
            }
            // The dictionary is merged after the overrides are written, which makes every other
            // key in it available to the application.
            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
        }
        #endregion

     

        /// <summary>
        /// gateWayParams must not be null, because its fields are read without a check.
        /// </summary>
        public void InitSource(GateWayParams gateWayParams)
        {
            LogHelper.objLog.Info("InitSource start");
            InitSource();
            // These static flags are only ever set to true here and never cleared. IsVM is set
            // before InitSdk so the SDK receives it.
            if (gateWayParams.ThirdOwnr == 1)
            {
                CommunicationDeviceMgr.IsVM = true;
            }
            if (gateWayParams.RemoteMode == 1)
            {
                CommunicationDeviceMgr.IsRemoteMode = true;
            }
            var nValue = MainWindowData.GetInstance().InitSdk(gateWayParams.SdkPort, gateWayParams.SdkIP, CommunicationDeviceMgr.IsVM);
            // Any non-zero code from InitSdk aborts with an exception whose message is that code,
            // and the end log line is then not written.
            if (nValue != 0)
            {                
                throw new Exception(nValue.ToString());
            }
            LogHelper.objLog.Info("InitSource end");
        }

        public void InitSource()
        {
            // Each configuration view binds to its singleton manager. The receive and send
            // managers are both EventDataItemMgr types and are told apart by EventType.
            communicateConfig.DataContext = CommunicationDeviceMgr.Instance;
            ReceiveDataItemMgr.Instance.EventType = EventDataItemMgr.eventType.recieve;
            receiveEventConfig.DataContext = ReceiveDataItemMgr.Instance;
            SendDataItemMgr.Instance.EventType = EventDataItemMgr.eventType.send;
            sendEventConfig.DataContext = SendDataItemMgr.Instance;
            heartBeatConfig.DataContext = HeartBeatMgr.Instance;
            // Each dialog type is registered with its own class name as the key.
            this.Register<AddCommunicationDeviceDlg>("AddCommunicationDeviceDlg");
            this.Register<AddCommunicationAddressDlg>("AddCommunicationAddressDlg");
            this.Register<ModifyCommunicationDeviceDlg>("ModifyCommunicationDeviceDlg");
            this.Register<AddEventDlg>("AddEventDlg");
            this.Register<ModifyEventDlg>("ModifyEventDlg");
            this.Register<AddressSendDataDlg>("AddressSendDataDlg");
            this.Register<AddressRecvRecordDlg>("AddressRecvRecordDlg");
            // Handlers are removed before they are added, so repeated calls to InitSource leave
            // exactly one subscription each. The send and receive managers feed the same handler.
            CommunicationDeviceMgr.Instance.UpdateCommDeviceDlg -= Instance_UpdateCommDeviceDlg;
            SendDataItemMgr.Instance.EventParamChangeCallBack -= Instance_EventParamChangeCallBack;
            ReceiveDataItemMgr.Instance.EventParamChangeCallBack -= Instance_EventParamChangeCallBack;

            CommunicationDeviceMgr.Instance.UpdateCommDeviceDlg += Instance_UpdateCommDeviceDlg;
            SendDataItemMgr.Instance.EventParamChangeCallBack += Instance_EventParamChangeCallBack;
            ReceiveDataItemMgr.Instance.EventParamChangeCallBack += Instance_EventParamChangeCallBack;

            GatewaySdkManager.Instance.ParamsStateChanged -= Instance_ParamsStateChanged;
            GatewaySdkManager.Instance.ParamsStateChanged += Instance_ParamsStateChanged;
        }

        public void UpdateLanguage(string LanguageName)
        {
            // A null or empty name, or the one already applied, is ignored, so repeated calls do
            // not redo the culture switch.
            if(string.IsNullOrEmpty(LanguageName) || LanguageName == curLange)
            {
                return;
            }
            // The culture is set before ChangeLanguage, and curLange is updated only after both
            // calls succeed. An unknown culture name makes GetCultureInfo throw and leaves
            // curLange unchanged.
            AppLocalizationService.CurLanguageDefine = System.Globalization.CultureInfo.GetCultureInfo(LanguageName);
            AppLocalizationService.ChangeLanguage(LanguageName);
            curLange = LanguageName;
            // The heartbeat manager and the shared application widths are told only after the
            // switch has been made.
            HeartBeatMgr.Instance.LangChanged(LanguageName);
            GateWayCommonLib.ApplicationWidth.Instance.UpdateWidth();
        }


        internal string GetLangType()
        {
            // Returns the text of the first LangCurType element in MenuItems.xml, which sits
            // beside this assembly. It falls back to "zh-cn" when the element is missing or
            // loading fails for any reason.
            string typeNS = "zh-cn";
            try
            {
                string fileName = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\MenuItems.xml";
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.Load(fileName);
                System.Xml.XmlNode root = doc.SelectSingleNode(@"//LangCurType");
                if (root == null)
                {
                    return typeNS;
                }
                typeNS = root.InnerText;
                return typeNS;
            }
            catch (Exception)
            {
                return typeNS;
            }
        }
        #region 构造函数和析构函数
        public void InitSDK(int nPort, bool isVM)
        {
            // Always connects to the loopback address. Here IsVM is set after InitSdk, which
            // receives isVM directly.
            MainWindowData.GetInstance().InitSdk(nPort,"127.0.0.1",isVM);
            if(isVM)
            {
                CommunicationDeviceMgr.IsVM = true;
            }
        }

        //释放SDK资源
        public void Dispose()
        {
            // Releases the SDK through the shared MainWindowData instance.
            MainWindowData.GetInstance().DeInitSdk();
        }
        #endregion
        /// <summary>
        /// Static, so it is shared by every MainArea and can be read by the static
        /// OnRunStatusChanged.
        /// </summary>
        static bool IsCanOperate = true; //是否可操作
        /// <summary>
        /// 设置管理员或者技术员
        /// </summary>
        /// <param name="canOperate"></param>
        public void SetTechOperate(bool canOperate)
        {
            // The argument is inverted: SetTechOperate(true) turns editing off, and false allows
            // it while nothing is running. For example, SetTechOperate(false) with IsRuning false
            // gives CanOperate true on all four managers.
            IsCanOperate = !canOperate;
            CommunicationDeviceMgr.Instance.CanOperate = IsCanOperate && !IsRuning;
            SendDataItemMgr.Instance.CanOperate = IsCanOperate && !IsRuning;
            ReceiveDataItemMgr.Instance.CanOperate = IsCanOperate && !IsRuning;
            HeartBeatMgr.Instance.CanOperate = IsCanOperate && !IsRuning;
        }

        /// <summary>
        /// Static callback: it reads the static IsCanOperate, not state on d, so it affects the
        /// singletons whichever MainArea changed.
        /// </summary>
        private static void OnRunStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {           
            bool canOperate = !(bool)e.NewValue;
            CommunicationDeviceMgr.Instance.IsRuning = canOperate;
            SendDataItemMgr.Instance.IsRuning = canOperate;
            ReceiveDataItemMgr.Instance.IsRuning = canOperate;
            HeartBeatMgr.Instance.IsRuning = canOperate;

            // With IsRuning true, tempCanOperate is false whatever IsCanOperate holds; with
            // IsRuning false it equals IsCanOperate.
            bool tempCanOperate = IsCanOperate && canOperate;
            CommunicationDeviceMgr.Instance.CanOperate = tempCanOperate;
            SendDataItemMgr.Instance.CanOperate = tempCanOperate;
            ReceiveDataItemMgr.Instance.CanOperate = tempCanOperate;
            HeartBeatMgr.Instance.CanOperate = tempCanOperate;            
        }

        public void ResetParamFlag()
        {
            // Only this flag on the shared GatewaySdkManager is cleared; nothing else is reset.
            GatewaySdkManager.Instance.ParamSeted = false;
        }

        private void Instance_UpdateCommDeviceDlg(int commId, int addressId, CommDeviceOperate deviceOperate)
        {
            UpdateCommDeviceEvent?.Invoke(commId, addressId, deviceOperate);
        }

        private void Instance_EventParamChangeCallBack(OperateParams operateParams)
        {
            EventParamChangeCallBack?.Invoke(operateParams);
        }

        private void Instance_ParamsStateChanged(bool obj)
        {
            // Notifications that arrive before TitleMenueItemData reports that getting the
            // parameters is complete are dropped, not queued.
            if(TitleMenueItemData.IsGetParamComplete)
            {
                ParamsStateChangeCallBack?.Invoke(obj);
            }
        }
    }
}
