/*
 * A single shared view model for the main window: it loads the title menu from MenuItems.xml in
 * the application base directory on first read and passes SDK start-up and shut-down to
 * GatewaySdkManager. When the menu raises its language change event, Refresh drops the cached menu
 * and notifies, so the next read of MenuSource loads it again. SaveCommand writes the menu
 * configuration only if the menu has been loaded.
 */
using System;
using GateWay.Data;
using Mvvm.Commands;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using GateWayCommonLib;
using GateWay.Control;
using GateWayServer;
using GateWay.XmlParser;
using System.Windows.Threading;
using VeldeDor.Controls;
using Apps.Localization;

namespace GateWayFramework
{
    public class MainWindowData : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Private, so GetInstance is the only way to create the shared object.
        /// </summary>
        private MainWindowData()
            : base()
        {
        }

        public static MainWindowData Instance
        {
            get { return GetInstance(); }
        }


        private static object syncObj = new Object();
        private static volatile MainWindowData _MainWidowData = null;
        /// <summary>
        /// Double-checked lock: the volatile field lets readers skip the lock once it is set, and
        /// the second check inside the lock keeps two racing threads from both building an
        /// instance.
        /// </summary>
        public static MainWindowData GetInstance()
        {
            if (_MainWidowData == null)
            {
                lock (syncObj)
                {
                    if (_MainWidowData == null)
                    {
                        _MainWidowData = new MainWindowData();
                    }
                }
            }

            return _MainWidowData;
        }
        private TitleMenueItemData menuSource;
        public TitleMenueItemData MenuSource
        {
            get
            {
                if (menuSource == null)
                {
                    TitleMenueItemData source = new TitleMenueItemData();
                    string pathName = AppDomain.CurrentDomain.BaseDirectory + "\\" + "MenuItems.xml";
                    source.loadXml(pathName, false);
                    menuSource = source;

                    menuSource.LangPropertyChanged += new EventHandler(Refresh);
                }

                return menuSource;
            }
        }

        /// <summary>
        /// Unsubscribes before clearing the cache so the old menu no longer calls back; the
        /// notification makes bindings re-read MenuSource, which loads a new menu and subscribes
        /// again.
        /// </summary>
        public void Refresh(Object sender, EventArgs e)
        {
            menuSource.LangPropertyChanged -= Refresh;
            menuSource = null;
            OnPropertyChanged("MenuSource");
        }

        #region 保存命令
        DelegateCommand _saveCommand = null;
        public ICommand SaveCommand
        {
            get { return _saveCommand ?? (_saveCommand = new DelegateCommand(SaveCmdExecute)); }
        }

        /// <summary>
        /// Nothing is saved while the menu has not been loaded.
        /// </summary>
        private void SaveCmdExecute()
        {
            if (menuSource != null)
            {
                menuSource.SaveConfigure();
            }
        }
        #endregion
        #region//VM相关命令
        private DelegateCommand showVMCommand = null;
        public ICommand ShowVMCommand
        {
            get { return showVMCommand ?? (showVMCommand = new DelegateCommand(ShowVMCommandExecute)); }
        }

        private void ShowVMCommandExecute()
        {

        }
        #endregion

        /// <summary>
        /// Shuts the SDK down the same way DeInitSdk does, but discards the result.
        /// </summary>
        public void Dispose()
        {
            GatewaySdkManager.Instance.DeInitSDK();
        }

        /// <summary>
        /// Returns the SDK's status code unchanged.
        /// </summary>
        public int InitSdk(int nPort, string strIP, bool isVM)
        {
            return GatewaySdkManager.Instance.InitSDK(nPort, strIP, isVM);
        }

        public int DeInitSdk()
        {
            return GatewaySdkManager.Instance.DeInitSDK();
        }


    }






}
