/*
 * A file-path parameter item. A click picks a file either with the Win32 dialog or, in
 * IsRemoteMode, through a reflected call into DirectoryBrowser.dll. The chosen path is stored in
 * CurValueA and then written through SetParamUnit, with a success or failure message, unless the
 * device is not connected or AccessModeA is "O". GetParamValue reads the path back as a string.
 */
using Apps.BaseData;
using Dorderix.Xml;
using GateWay.Data;
using VeldeDor.Controls;
using GateWay.Localization;
using Apps.Localization;
using Mvvm.Commands;
using GateWayCommonLib;
using System;
using System.IO;
using System.Windows.Input;
using Microsoft.Win32;

namespace GateWay.XmlParser.ParamTab
{
    //通过Xml配置文件，设置需要打开的文件目录
    public class OpenFileDialog : NameValueItem
    {
        #region 变量
        public string CommandName;//操作名称
        public DorderixFileOption FileOption;//过滤形式

        public string CurValue;
        public bool IsReadOnlyFlag = true; //是否只读
        #endregion

        #region 属性
        public bool IsReadOnlyFlagA
        {
            get => IsReadOnlyFlag;
            set
            {
                IsReadOnlyFlag = value;
                OnPropertyChanged("IsReadOnlyFlagA");
            }
        }

        public string CommandNameA
        {
            get => CommandName;

            set
            {
                CommandName = value;
                OnPropertyChanged("CommandNameA");
            }
        }

        public string CurValueA
        {
            get => CurValue;

            set
            {
                if(CurValue != value)
                {
                    CurValue = value;
                    OnPropertyChanged("CurValueA");
                }
            }
        }

        public override bool NeedInit //文件信息不需要初始化
        {
            get => false;
        }

        public override string Value
        {
            get => CurValueA;

            set
            {
                CurValue = value;
                OnPropertyChanged("CurValueA");
            }
        }
        #endregion

        #region 委托
        private DelegateCommand _ClickCommand = null;

        public ICommand ClickCommand =>
            _ClickCommand ?? (_ClickCommand = new DelegateCommand(ClickCommandCmdExecute)); 

        private void ClickCommandCmdExecute()
        {
            DoOpenFile();
        }

        //打开文件信息操作
        private void DoOpenFile()
        {
            bool? result = false;
            var filePath = "";
            if (!IsRemoteMode)
            {
                // The full name is needed because this class is itself named OpenFileDialog.
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.CheckFileExists = true;
                dlg.CheckPathExists = true;
                // FilterName must use the dialog's "label|pattern" filter format.
                dlg.Filter = FileOption.FilterName;
                result = dlg.ShowDialog();
                if (result == true)
                {
                    filePath = dlg.FileName;
                }
            }
            else
            {
                //使用颁布配置中的方法
                var op = new DirectoryInfo(CurrentPathHelper.Instance.GetCurrentPath());
                // The DLL is looked up in a myLibs folder under the parent of the current path.
                string path = op.Parent.FullName + "\\myLibs\\DirectoryBrowser.dll";
                var result1 = ReflectionFuncHelper.ExecuteFunc(path, "DirectoryBrowser.FileDlgHelper", "OpenFileDialog", new object[] { true, FileOption.FilterName });
                // Any non-null return from the reflected call counts as a selection.
                if (result1 != null)
                {
                    result = true;
                    filePath = result1 as string;
                }
            }
            try
            {
                // A cancelled local dialog leaves result false, so the value is not touched.
                if (result.HasValue && result.Value)
                {
                    CurValueA = null; //解决再次打开同一个文件不会触发通知的属性的问题
                    CurValueA = filePath;
                    ValueChangedCmdExecute();
                }
            }
            catch (Exception e)
            {
                DorderixMessageBox.Show(e.Message, MessageButtons.Normal, MessageIcons.Warning);
            }
        }
        private void ValueChangedCmdExecute()
        {
            // When the device is not connected or the access mode is "O", the new path is only
            // stored. No write is made and no message is shown.
            if(IsUnConnect() || AccessModeA == "O") //写入操作，跳过此处使用所有坚挺到的地址全部设置参数（写操作编号不可重复）
            {
                
            }else if (SetParamUnit() != 0)
            {
                DorderixMessageBox.Show("Lang_DrOpenFileFail", MessageButtons.Normal, MessageIcons.Warning);
                
            }
            else
                DorderixMessageBox.Show("Lang_DrOpenFileOk", MessageButtons.Normal, MessageIcons.Ok);
        }


        //获取参数值
        public override void GetParamValue()
        {
            MyItemState = ItemState.Normal;
            try
            {
                // A null property value is stored as null. A non-string value makes the cast
                // throw, which sets the Error state.
                CurValue = (string)Operation.GetPropertyValueByName(Name);
            }
            catch (Exception e)
            {
                MyItemState = ItemState.Error;
                OnGetValueCompleted(false);
                var lang = Apps.Localization.AppLocalizationService.GetLang("Lang_ParamGet");
                if (IsGetShowError)
                {
                    DorderixMessageBox.Show(lang + e.Message, MessageIcons.Warning);
                }
            }
        }

        /// <summary>
        /// The default false selects the local Win32 dialog.
        /// </summary>
        public bool IsRemoteMode = false; //是否使用远程模式
        #endregion
    }
}
