/*
 * Parameter item shown as a command; clicking it opens a modal window that hosts an object created
 * by reflection. ClickCommand runs ClickCommandCmdExecute. On the first click it splits Param,
 * loads the named assembly from the myLibs folder if the AppDomain does not have it yet, and
 * stores the created instance in CurValueA. DoOpenDialog then places that instance in a BaseWindow
 * as its content and blocks on ShowDialog. The instance stays in CurValueA, so later clicks reuse
 * it unless a subclass clears it in DeInite, which runs after the window closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Apps.Localization;
using Apps.Log;
using DirectoryBrowser;
using Mvvm.Commands;
using VM.Controls;
using VM.PlatformSDKCS;
using VM.Utility;
using Apps.Interface;
using System.Windows.Forms;
using VMControls.RenderInterface;
using Dorderix.Xml;
using Apps.ColorFun;

namespace Apps.XmlParser.ParamTab
{
    public class OpenDialog : NameValueItem
    {
        /// <summary>
        /// Starting window size; when the hosted object implements IFixSize, its FixSize replaces
        /// these values.
        /// </summary>
        public double DialogWidth;
        public double DialogHeight;
        /// <summary>
        /// The text before the first ';' is a type name, and its part before the last dot is taken
        /// as the assembly name; an optional second segment follows the ';'. For example,
        /// "Lib.Views.Panel;x" looks for assembly "Lib.Views".
        /// </summary>
        public String Param;

        /// <summary>
        /// Created dialog content; null until a click creates it successfully, then reused.
        /// </summary>
        private object CurValue;
        public override bool NeedInit
        {
            get
            {
                return false;
            }
        }
        public override string DisplayType
        {
            get
            {
                return "Command";
            }
        }

        /// <summary>
        /// The setter raises CurValueA change notification on every assignment, even when the value
        /// is unchanged.
        /// </summary>
        public object CurValueA
        {
            get
            {
                return CurValue;
            }
            set
            {
                this.CurValue = value;

                this.OnPropertyChanged("CurValueA");
            }
        }

        private DelegateCommand _ClickCommand = null;
        public ICommand ClickCommand
        {
            get
            {
                if (this._ClickCommand == null)
                    this._ClickCommand = new DelegateCommand(ClickCommandCmdExecute);
                return this._ClickCommand;
            }
        }

        private void ClickCommandCmdExecute()
        {
            // Creation is attempted only while nothing is cached; if an instance already exists,
            // the click goes straight to DoOpenDialog.
            if (this.CurValueA == null)
            {
                if (!string.IsNullOrEmpty(Param))
                {
                    try
                    {
                        string[] param = Param.Split(';');
                        // If the first segment has no dot, LastIndexOf returns -1, Remove throws,
                        // and control ends in the catch below.
                        string assemblyname = param[0].Remove(param[0].LastIndexOf('.'));
                        var result = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => string.Equals(p.GetName().Name, assemblyname));
                        if (result == null)//没加载dll
                        {
                            // The DLL path is relative, so it resolves against the process's
                            // current directory; if the file is missing, result stays null and no
                            // instance is created.
                            LogHelper.Info("dllpath="+string.Format("myLibs\\{0}.dll", assemblyname));
                            if (File.Exists(string.Format("myLibs\\{0}.dll", assemblyname)))
                            {
                                LogHelper.Info("dllpath Exists");
                                Dorderix.Util.ActivatorWrap.LoadAssembly(string.Format("myLibs\\{0}.dll", assemblyname), true);//加载
                                // The assembly is looked up again by simple name after loading, so
                                // a load that yields a differently named assembly still leaves
                                // result null.
                                result = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => string.Equals(p.GetName().Name, assemblyname));

                            }
                        }
                        if (result != null)
                        {
                            if (param.Length > 1)//dll中有构造函数
                            {
                                // With a second segment, the type name and that segment are passed
                                // separately; otherwise the whole Param string is passed.
                                this.CurValueA = Dorderix.Util.ActivatorWrap.CreateInstance(param[0], param[1]);
                            }
                            else
                            {
                                this.CurValueA = Dorderix.Util.ActivatorWrap.CreateInstance(Param);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the original message is logged; the caller gets a new exception
                        // whose text is built from the localized Name plus fixed localized words.
                        LogHelper.Error(ex.Message);
                        throw new Exception(AppLocalizationService.GetLang(Name) + AppLocalizationService.GetLang("生成") + AppLocalizationService.GetLang("Lang_Err"));
                    }
                }
            }
            // Runs even when creation was skipped or no assembly was found; in that case
            // DoOpenDialog does nothing because CurValueA is still null.
            DoOpenDialog();
        }

        private void DoOpenDialog()
        {
            if (this.CurValueA != null)
            {
                BaseWindow win = new BaseWindow();
                win.ShowInTaskbar = false;
                win.Width = DialogWidth;
                win.Height = DialogHeight;
                win.Title = AppLocalizationService.GetLang(DisplayNameA);
                win.FontSize = 14;
                win.FontWeight = FontWeights.Normal;
                win.MinButtonVisibility = System.Windows.Visibility.Collapsed;

                ColorThemesResourceDictionary.GetInstance(win);

                win.Content = this.CurValueA;
                // Optional interfaces give the content its host window and this parameter item;
                // content that implements neither is simply displayed.
                if (this.CurValueA is IOwner)
                    (this.CurValueA as IOwner).Owner = win;

                if (this.CurValueA is IParentNode)
                    (this.CurValueA as IParentNode).SetParentNode(this);

                if (this.CurValueA is IFixSize)
                {
                    win.Width = (this.CurValueA as IFixSize).FixSize.Width;
                    win.Height = (this.CurValueA as IFixSize).FixSize.Height;
                }

                // ShowDialog blocks until the window closes, so DeInite runs only after the dialog
                // ends.
                win.ShowDialog();
                DeInite();
            }
        }
        /// <summary>
        /// Hook called after each dialog closes; it is empty here, which keeps the created instance
        /// for the next click.
        /// </summary>
        protected virtual void DeInite()
        {

        }

        #region
        /// <summary>
        /// Both unit calls return 0 and do nothing else, so this item does not read or write a
        /// module parameter.
        /// </summary>
        public override int GetParamUnit()
        {
            return 0;
        }

        public override int SetParamUnit()
        {
            return 0;
        }

        #endregion
    }
}
