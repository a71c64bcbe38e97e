/*
 * Defines the view-model items behind a parameter tab, plus the operations that react to changes
 * in them. Each item class wraps one named value of a given kind: a folder path, escaped end
 * characters, an enumeration, a float, an integer, a min/max pair or an IP string. An item checks
 * what the UI writes into it, keeps the last sent text in OldValue, and pushes a change through
 * the inherited SetParamUnit only when IsUnConnect is false. GetParamValue reads the value back by
 * Name through Operation.GetPropertyValueByName. The IOperation classes are built by
 * OperationManager from a Setter's OperationName and its TargetName. They then show or hide their
 * target, hide enumeration entries, call a method by reflection or resend parameters.
 */
using Apps.BaseData;
using GateWay.Data;
using Apps.Localization;
using GateWay.Util;
using Dorderix.Util;
using GateWayCommonLib;
using Apps.Log;
using VeldeDor.Controls;
using Mvvm.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace GateWay.XmlParser.ParamTab
{    
    /// <summary>
    /// Holds a folder path chosen in a folder browser or typed in, and sends it on once it passes
    /// all checks.
    /// </summary>
    public class OpenFolderDialog : NameValueItem
    {
        /// <summary>
        /// Upper bound on the path length in characters. With 200, a path of 201 characters is
        /// refused with the length message and is not stored.
        /// </summary>
        public int MaxFileDirLength = 200;

        /// <summary>
        /// Raw backing field. Code that writes it directly (GetParamValue, the Value setter) skips
        /// every check in CurValueA and raises no change notification.
        /// </summary>
        public string CurValue;
        /// <summary>
        /// Starts true. Only writes through IsReadOnlyFlagA raise a change notification; writing
        /// the field does not.
        /// </summary>
        public bool IsReadOnlyFlag = true;
        #region My property
        public bool IsReadOnlyFlagA
        {
            get { return IsReadOnlyFlag; }
            set
            {
                IsReadOnlyFlag = value;
                OnPropertyChanged("IsReadOnlyFlagA");
            }
        }
        public string CurValueA
        {
            get
            {
                return CurValue;
            }
            // Checks run in a fixed order: empty, unchanged, format, length, drive root, create,
            // write probe. The first failure shows its localized message and returns, leaving
            // CurValue as it was. Because the empty check comes before the equality test, writing
            // a blank value always shows an error, even when the stored value is also blank.
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    DorderixMessageBox.Show("Lang_FilePathEptErr", MessageButtons.Normal, MessageIcons.Error);
                    return;
                }
                // Writing the value already stored does nothing: no message, no notification and
                // no send.
                if (CurValue != value)
                {
                    // Only drive-letter paths such as "D:\logs" pass IsCorrectDir, so UNC paths
                    // and relative paths stop here with the format message.
                    if (!IsCorrectDir(value))
                    {
                        DorderixMessageBox.Show("Lang_FilePathFmtErr", MessageButtons.Normal, MessageIcons.Error);
                        return;
                    }
                    if (value.Length > MaxFileDirLength)
                    {
                        DorderixMessageBox.Show("Lang_FilePathLenErr", MessageButtons.Normal, MessageIcons.Error);
                        return;
                    }
                    // Any path that passed the pattern is at least three characters long ("C:\").
                    // So for "D:\logs\out", driveRoot is "D:\". Testing the root first gives a
                    // missing drive its own message instead of a failure inside CreateDirectory.
                    if (value.Length >= 3)
                    {
                        string driveRoot = value.Substring(0, 3);
                        if (!Directory.Exists(driveRoot))
                        {
                            DorderixMessageBox.Show("Lang_FilePathErr", MessageButtons.Normal, MessageIcons.Error);
                            return;
                        }
                    }
                    // A missing folder is created at once. It stays on disk even if the write
                    // probe that follows refuses the path.
                    if (!Directory.Exists(value))
                    {
                        try
                        {
                            // Any exception from CreateDirectory is reported as a character error,
                            // whatever its real cause.
                            DirectoryInfo d = Directory.CreateDirectory(value);
                        }
                        catch
                        {
                            DorderixMessageBox.Show("Lang_FilePathCharErr", MessageButtons.Normal, MessageIcons.Error);
                            return;
                        }
                    }
                    // Passing false selects the write probe in IsHaveRWAccess, so a folder that
                    // can only be read is refused.
                    if (!IsHaveRWAccess(value, false))
                    {
                        DorderixMessageBox.Show("Lang_FileRdOnly", MessageButtons.Normal, MessageIcons.Error);
                        return;
                    }
                    // The value is stored only after every check has passed. Notification comes
                    // next, then the send, so the UI already shows the new path when the success
                    // or failure box appears.
                    CurValue = value;
                    OnPropertyChanged("CurValueA");
                    ValueChangedCmdExecute();
                }
            }
        }

        /// <summary>
        /// Fixed display-type key that this item reports for its kind.
        /// </summary>
        public override string DisplayType
        {
            get
            {
                return "OpenFileDialog";
            }
        }

        public override bool NeedInit
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The getter reads through CurValueA, but the setter writes the field directly. Values
        /// loaded this way skip validation, folder creation and the send, so no message boxes
        /// appear.
        /// </summary>
        public override string Value { get => CurValueA; set { CurValue = value; OnPropertyChanged("CurValueA"); } }
        /// <summary>
        /// Created on first use by the ClickCommand getter, so the same command instance is
        /// returned every time.
        /// </summary>
        private DelegateCommand _ClickCommand = null;
        public ICommand ClickCommand
        {
            get
            {
                if (_ClickCommand == null)
                    _ClickCommand = new DelegateCommand(new Action(ClickCommandCmdExecute));
                return _ClickCommand;
            }
        }

        private void ClickCommandCmdExecute()
        {
            DoOpenFile();
        }

        /// <summary>
        /// When the dialog ends with Cancel, the value is left alone. Any other result assigns the
        /// trimmed path through CurValueA, so a picked folder goes through the same checks as typed
        /// text. The dialog is disposed in finally on every path, and an exception is shown as a
        /// message box with its text.
        /// </summary>
        private void DoOpenFile()
        {
            FolderBrowserDialog ofd = new FolderBrowserDialog();
            try
            {
                 if(ofd.ShowDialog()!=System.Windows.Forms.DialogResult.Cancel)
                 {
                     CurValueA = ofd.SelectedPath.Trim();
                 }                
            }
            catch (Exception ex)
            {
                DorderixMessageBox.Show(ex.Message, MessageButtons.Normal, MessageIcons.Error);
            }
            finally { ofd.Dispose(); }
            
        }

        /// <summary>
        /// If IsUnConnect reports no connection, it returns silently, so the new path is kept
        /// locally without being sent. Otherwise only a SetParamUnit result of exactly 0 counts as
        /// success; any other number shows the failure message.
        /// </summary>
        private void ValueChangedCmdExecute()
        {
            if (IsUnConnect())
                return;
            int ret = SetParamUnit();
            if (ret != 0)
            {
                DorderixMessageBox.Show("Lang_DrOpenFail", MessageButtons.Normal, MessageIcons.Error);
                return;
            }
            DorderixMessageBox.Show("Lang_DrOpenSuc", MessageButtons.Normal, MessageIcons.Ok);
        }
        #endregion

        #region Private method

        /// <summary>
        /// ReadOrWrite false tests writing by creating and deleting a file; true tests reading by
        /// listing the folder.
        /// </summary>
        private bool IsHaveRWAccess(string dir,bool ReadOrWrite)
        {
            if (!ReadOrWrite)
            {
                try
                {
                    // A probe file with a unique name is created in the chosen folder and deleted again;
                    // only UnauthorizedAccessException counts as no access, so other I/O errors
                    // propagate to the caller.
                    string testFile = dir + "\\" + Guid.NewGuid().ToString("N") + ".tmp";
                    FileStream testFileStream = File.Create(testFile);
                    testFileStream.Close();
                    File.Delete(testFile);
                    return true;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
            else
            {
                // Listing the folder's files is the read test. As in the write branch, only
                // UnauthorizedAccessException maps to false.
                try
                {
                    string[] files = Directory.GetFiles(dir);
                    return true;

                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }          
            
        }

        /// <summary>
        /// 是否为合法的文件地址 Ignore case
        /// </summary>
        /// <param name="dir">文件地址</param>
        /// <returns></returns>
        private bool IsCorrectDir(string dir)
        {
            // One ASCII letter, a colon, a backslash, then any characters except form feed,
            // newline, carriage return, tab and vertical tab. "c:\a b" matches; "C:/x" and
            // "\\server\share" do not.
            string pattern = @"^[A-Za-z][:][\\][^\f\n\r\t\v]*$";
            Regex reg = new Regex(pattern);
            return reg.IsMatch(dir);
        } 
        #endregion

        #region Get params
        /// <summary>
        /// The state is reset to Normal first, so an error from an earlier read clears once a read
        /// succeeds. The value is cast to string, so a failed cast takes the same error path as a
        /// failed read: Error state, OnGetValueCompleted(false), and a message only when
        /// IsGetShowError is set. Only the field is written, so no change notification is raised.
        /// </summary>
        public override void GetParamValue()
        {
            MyItemState = ItemState.Normal;
            try
            {
                CurValue = (string)Operation.GetPropertyValueByName(Name);
            }
            catch (Exception ex)
            {
                MyItemState = ItemState.Error;
                OnGetValueCompleted(false);
                string msg = AppLocalizationService.GetLang("Lang_ParamGet");
                if (IsGetShowError)
                {
                    DorderixMessageBox.Show(msg + ex.Message, MessageIcons.Error);
                }
            }
        } 
        #endregion
    }    
    
    /// <summary>
    /// Text value in which carriage return and line feed are kept as the two-character escapes \r
    /// and \n, so they can be shown and edited as text. Value converts between the escaped form and
    /// the real control characters.
    /// </summary>
    public class EndChar : NameValueItem
    {
        public string CurValue;
        public string DefaultValue;
        public int Length;
        /// <summary>
        /// Limit in bytes, as counted by StringUtil.ByteCount, checked by the CurValueA setter;
        /// zero or less means no limit.
        /// </summary>
        public int MaxLen;

        #region My property

        public string CurValueA
        {
            get
            {
                return CurValue;
            }
            // There is no equality test, so every accepted write raises a change notification,
            // even when the text is unchanged.
            set
            {
                if (MaxLen > 0)
                {
                    // The limit is counted in UTF-8 bytes through StringUtil rather than in
                    // characters; a MaxLen of zero or less turns the check off.
                    if (StringUtil.ByteCount(value) > MaxLen)
                    {
                        DorderixMessageBox.Show("Lang_ParamErr", "Lang_ContentLong", MessageIcons.Warning);
                        return;
                    }
                }
                CurValue = value;
                OnPropertyChanged("CurValueA");
            }
        }


        public string DefaultValueA
        {
            get
            {
                return DefaultValue;
            }
            set
            {
                DefaultValue = value;
            }
        }

        public int LengthA
        {
            get
            {
                return Length;
            }
            set
            {
                Length = value;
            }
        }

        /// <summary>
        /// The getter turns the escapes into real characters and the setter turns them back. An
        /// input of CR LF is stored as the four characters \r\n. Since the setter goes through
        /// CurValueA, the byte limit counts that escaped form, so CR LF uses 4 of MaxLen.
        /// </summary>
        public override string Value
        {
            get
            {
                return CurValueA.Replace("\\r", "\r").Replace("\\n", "\n");
            }
            set { CurValueA = value.Replace("\r", "\\r").Replace("\n", "\\n"); }
        }

        private DelegateCommand<object> _clickCommand = null;

        public ICommand ClickCommand
        {
            get
            {
                if (_clickCommand == null)
                {
                    _clickCommand = new DelegateCommand<object>(ClickCommandExecute);
                }
                return _clickCommand;
            }

        }

        /// <summary>
        /// Appends the command parameter's string form to the current text. Because it goes through
        /// CurValueA, the byte limit still applies: with "ab" and a parameter of \n, the result is
        /// "ab\n" unless that is over MaxLen. A null parameter is ignored.
        /// </summary>
        private void ClickCommandExecute(object obj)
        {
            if (obj == null)
            {
                return;
            }
            CurValueA = CurValueA + obj.ToString();
        }
        private DelegateCommand _ValueChangedCommand = null;
        public ICommand ValueChangedCommand
        {
            get
            {
                if (_ValueChangedCommand == null)
                    _ValueChangedCommand = new DelegateCommand(new Action(ValueChangedCmdExecute));
                return _ValueChangedCommand;
            }
        }

        /// <summary>
        /// OldValue is compared with Value, which is the unescaped form. The SetParamUnit result is
        /// not checked, so OldValue moves on even when the send fails, and the same text is not
        /// resent until it changes again.
        /// </summary>
        private void ValueChangedCmdExecute()
        {
            if (IsUnConnect())
                return;
            if (OldValue != Value)
            {
                SetParamUnit();
                OldValue = Value;
            }           
        }
        #endregion

        #region Get params
        public override void GetParamValue()
        {
            MyItemState = ItemState.Normal;
            try
            {
                CurValue = (string)Operation.GetPropertyValueByName(Name);
            }
            catch (Exception ex)
            {
                MyItemState = ItemState.Error;
                OnGetValueCompleted(false);
                string msg = AppLocalizationService.GetLang("Lang_ParamGet");
                if (IsGetShowError)
                {
                    DorderixMessageBox.Show(msg + ex.Message, MessageIcons.Error);
                }
            }
        } 
        #endregion
    }   

    /// <summary>
    /// Integer selection shown through a list of display entries. When EnumName is set,
    /// GetParamValue loads that list from a second property.
    /// </summary>
    public class Enumeration : NameValueItem
    {
        public ObservableCollection<object> EnumEntrys;        //The display items
        public int CurValue;                            //Current value
        public int DefaultValue;
        
        public string EnumName;                        //  When assign the EnumEntrys property needs GetPropertyByName
        #region public property

        /// <summary>
        /// Raised after each actual change of CurValueA, after the property notification; a write
        /// that does not change the value does not raise it.
        /// </summary>
        public event SelectChangedHandler OnSelectChanged;
        public delegate void SelectChangedHandler();  //声明一个委托类型

        public virtual ObservableCollection<object> EnumEntrysA
        {
            get
            {
                return EnumEntrys;
            }
            set
            {
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;
                    OnPropertyChanged("EnumEntrysA");
                }
            }
        }

        public virtual int CurValueA
        {
            get
            {
                return CurValue;
            }
            // A write is acted on only when the value changes. For the item named
            // "Communicationmode", the change is sent straight from the setter before the
            // notification, and only once OldValue is non-null. For every other name, sending
            // waits for SelectedChangedCommand.
            set
            {
                if (CurValue != value)
                {
                    CurValue = value;
                    if (Name == "Communicationmode" && OldValue != null)
                    {
                        SelectedChangedCmdExecute();
                    }
                    OnPropertyChanged("CurValueA");
                    if(OnSelectChanged!=null)
                    OnSelectChanged();
                }
            }
        }


        public int DefaultValueA
        {
            get
            {
                return DefaultValue;
            }
            set
            {
                DefaultValue = value;
                OnPropertyChanged("DefaultValueA");
            }
        }

        public string AlgorithmIndexA
        {
            get
            {
                return AlgorithmIndex;
            }
            set
            {
                AlgorithmIndex = value;
                OnPropertyChanged("AlgorithmIndexA");
            }
        }

        /// <summary>
        /// Blank or whitespace text is ignored. Other text goes through int.Parse, so non-numeric
        /// input such as "abc" throws FormatException back to the caller.
        /// </summary>
        public override string Value
        {
            get
            {
                return CurValueA.ToString();
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;
                CurValueA = int.Parse(value);
            }
        }

        private DelegateCommand _SelectedChangedCommand = null;


        public ICommand SelectedChangedCommand
        {
            get
            {
                if (_SelectedChangedCommand == null)
                    _SelectedChangedCommand = new DelegateCommand(new Action(SelectedChangedCmdExecute));
                return _SelectedChangedCommand;
            }
            // The assigned command is cast to DelegateCommand, so any other ICommand
            // implementation throws InvalidCastException here.
            set
            {
                _SelectedChangedCommand = (DelegateCommand)value;
            }
        }

        /// <summary>
        /// Public, which lets the "Communicationmode" path in the setter and outside callers use
        /// it. OldValue is updated only when SetParamUnit returns 0 or more, so after a failed send
        /// the old text stays and the next change event sends again.
        /// </summary>
        public void SelectedChangedCmdExecute()
        {
            if (IsUnConnect())
                return;
            if (OldValue!= Value)
            {
                int ret = SetParamUnit();
                if (ret >= 0)
                {
                    OldValue = Value;
                }
            }
        } 
        #endregion

        #region Get params

        /// <summary>
        /// The entry list is loaded before the current value. If loading it throws, CurValue is not
        /// read and the item goes to the error state. Both fields are written directly, so no
        /// change notification is raised for either.
        /// </summary>
        public override void GetParamValue()
        {
            MyItemState = ItemState.Normal;
            try
            {
                if (!string.IsNullOrEmpty(EnumName))
                {
                    EnumEntrys = (ObservableCollection<object>)Operation.GetPropertyValueByName(EnumName);
                }
                CurValue = (int)Operation.GetPropertyValueByName(Name);
            }
            catch (Exception ex)
            {
                MyItemState = ItemState.Error;
                OnGetValueCompleted(false);
                string msg = AppLocalizationService.GetLang("Lang_ParamGet");
                if (IsGetShowError)
                {
                    DorderixMessageBox.Show(msg + ex.Message, MessageIcons.Error);
                }
            }
        }     
        #endregion
    }

    /// <summary>
    /// Adds nothing to Enumeration; only its type name differs.
    /// </summary>
    public class Enumeration_Sub : Enumeration
    {

    }    

    /// <summary>
    /// Floating-point item with bounds, step and number of shown decimals; sending is triggered by
    /// ValueChangedCommand.
    /// </summary>
    public class Float : NameValueItem
    {
        public double MinValue;
        public double MaxValue;
        public double CurValue;
        public double DefaultValue;

        public double IncValue = 1;         //是每步移动的步长
        public int DecimalDigits = 2;
        /// <summary>
        /// Exposed through NeedSliderA, whose setter raises no change notification.
        /// </summary>
        public bool NeedSlider = true;
        #region My property

        public bool NeedSliderA
        {
            get { return NeedSlider; }
            set { NeedSlider = value; }
        }

        /// <summary>
        /// The getter has a side effect: the first read while OldValue is empty records the current
        /// value as the baseline. If 1.5 was loaded and first shown, OldValue becomes "1.5"; a
        /// later edit to 2 makes Value "2", which differs, so the command sends.
        /// </summary>
        public virtual double CurValueA
        {
            get
            {
                if (string.IsNullOrEmpty(OldValue))
                {
                    OldValue = CurValue.ToString();
                }
                return CurValue;
            }
            set
            {
                if (CurValue != value)
                {
                    CurValue = value;
                    OnPropertyChanged("CurValueA");
                }
            }
        }


        public double DefaultValueA
        {
            get
            {
                return DefaultValue;
            }
            set
            {
                DefaultValue = value;
            }
        }

        public double MinValueA
        {
            get
            {
                return MinValue;
            }
            set
            {
                MinValue = value;
                OnPropertyChanged("MinValueA");
            }
        }

        public double MaxValueA
        {
            get
            {
                return MaxValue;
            }
            set
            {
                MaxValue = value;
                OnPropertyChanged("MaxValueA");
            }
        }

        public double IncValueA
        {
            get
            {
                return IncValue;
            }
            set
            {
                IncValue = value;
                OnPropertyChanged("IncValueA");
            }
        }

        public int DecimalDigitsA
        {
            get
            {
                return DecimalDigits;
            }
            set
            {
                DecimalDigits = value;
                OnPropertyChanged("DecimalDigitsA");
            }
        }

        /// <summary>
        /// ToString and double.Parse both use the current culture, so the round trip is consistent.
        /// Text that is not a number throws from the setter.
        /// </summary>
        public override string Value { get => CurValueA.ToString(); set { CurValueA = double.Parse(value); } }

        public string AlgorithmIndexA
        {
            get
            {
                return AlgorithmIndex;
            }
            set
            {
                AlgorithmIndex = value;
            }
        }

        private DelegateCommand _ValueChangedCommand = null;
        public virtual ICommand ValueChangedCommand
        {
            get
            {
                if (_ValueChangedCommand == null)
                    _ValueChangedCommand = new DelegateCommand(new Action(ValueChangedCmdExecute));
                return _ValueChangedCommand;
            }
        }

        /// <summary>
        /// Same flow as in Enumeration: no send while not connected, and OldValue advances only
        /// when SetParamUnit returns 0 or more. Marked virtual so subclasses can replace it.
        /// </summary>
        protected virtual void ValueChangedCmdExecute()
        {
            if (IsUnConnect())
                return;
            if (OldValue != Value)
            {
                int ret = SetParamUnit();
                if (ret >= 0)
                {
                    OldValue = Value;
                }
            }
           
        }

        /// <summary>
        /// Hands the text to RangeChecker together with MinValue and MaxValue as bounds and
        /// DisplayNameA for its messages.
        /// </summary>
        public override void Check(string value)
        {
            RangeChecker checker = new RangeChecker();
            checker.Check(new object[] { MinValue, MaxValue }, value, DisplayNameA);
        }

        /// <summary>
        /// Public entry point to the protected command body. Type.GetMethod with only a name finds
        /// public methods, so a method like this one is what ExcuteMethodOperation can call by
        /// name.
        /// </summary>
        public void ValueChangedExecute()
        {
            ValueChangedCmdExecute();
        }

        #endregion

        #region Get params

        /// <summary>
        /// The boxed result is unboxed as double. A value boxed as any other numeric type fails
        /// that cast and takes the error path.
        /// </summary>
        public override void GetParamValue()
        {
            MyItemState = ItemState.Normal;
            try
            {
                CurValue = (double)Operation.GetPropertyValueByName(Name);
            }
            catch (Exception ex)
            {

                MyItemState = ItemState.Error;
                OnGetValueCompleted(false);
                string msg = AppLocalizationService.GetLang("Lang_ParamGet");
                if (IsGetShowError)
                {
                    DorderixMessageBox.Show(msg + ex.Message, MessageIcons.Error);
                }
            }
        } 
        #endregion
    }
    
    
    /// <summary>
    /// Pairs two child items, held in Floats, as the lower and upper ends of a range. Sending and
    /// reading go to the first two children and nothing is sent for this item itself.
    /// </summary>
    public class FloatBettween : NameValueItem, ISubChild
    {
        public double MinValue;
        public double MaxValue;
        public double CurValue;
        public double DefaultValue;

        public double IncValue = 1;                 //每次移动的步长
        public int DecimalDigits = 2;                 //小数点的位数
        /// <summary>
        /// Only the entries at index 0 and 1 are sent or read; the full list is exposed as
        /// SubChildren.
        /// </summary>
        public List<object> Floats;
        #region My property

        public List<object> FloatsA
        {
            get
            {
                return Floats;
            }
            // Raises the notification even when the same list reference is assigned again.
            set
            {
                if (Floats != value)
                {
                    Floats = value;
                }
                OnPropertyChanged("FloatsA");
            }
        }

        public double CurValueA
        {
            get
            {
                return CurValue;
            }
            set
            {
                CurValue = value;
                OnPropertyChanged("CurValueA");
            }
        }


        public double DefaultValueA
        {
            get
            {
                return DefaultValue;
            }
            set
            {
                DefaultValue = value;
            }
        }

        public double MinValueA
        {
            get
            {
                return MinValue;
            }
            set
            {
                MinValue = value;
            }
        }

        public double MaxValueA
        {
            get
            {
                return MaxValue;
            }
            set
            {
                MaxValue = value;
            }
        }

        public double IncValueA
        {
            get
            {
                return IncValue;
            }
            set
            {
                IncValue = value;
                OnPropertyChanged("IncValueA");
            }
        }

        public int DecimalDigitsA
        {
            get
            {
                return DecimalDigits;
            }
            set
            {
                DecimalDigits = value;
                OnPropertyChanged("DecimalDigitsA");
            }
        }

        public override string Value { get => CurValueA.ToString(); set { CurValueA = double.Parse(value); } }

        #endregion

        #region Set Params
        /// <summary>
        /// The state is reset to Normal before the children are sent. With fewer than two entries
        /// it returns 0 without sending anything, and an entry that is not a NameValueItem is
        /// skipped. It stops at the first child that returns -1: if child 0 fails in state Error,
        /// this item takes that state, returns -1, and child 1 is never sent. Other negative
        /// results do not stop the loop.
        /// </summary>
        public override int SetParamUnit()
        {
            NameValueItem param;
            MyItemState = ItemState.Normal;
            if (Floats != null && Floats.Count > 1)
            {
                //只做FloatMim 和FloatMax 的设置， 不用单独设置menuItem
                for (int i = 0; i < 2; i++)
                {
                    param = Floats[i] as NameValueItem;
                    if (param != null)
                    {
                        int result = param.SetParamUnit();
                        if (result == -1)
                        {
                            SetChildState(param.MyItemState);
                            return result;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Only a non-Normal child state is copied up, so a child reporting Normal cannot clear an
        /// error on this item.
        /// </summary>
        private void SetChildState(ItemState itemState)
        {
            if (itemState != ItemState.Normal)
                this.MyItemState = itemState;

        }

        #endregion

        #region Get Params
        /// <summary>
        /// Same loop as SetParamUnit, except that MyItemState is not reset first. An error left by
        /// an earlier call stays until the next SetParamUnit.
        /// </summary>
        public override int GetParamUnit()
        {
            NameValueItem param;
            if (Floats != null && Floats.Count > 1)
            {
                //只做FloatMim 和FloatMax 的设置， 不用单独设置menuItem
                for (int i = 0; i < 2; i++)
                {
                    param = Floats[i] as NameValueItem;
                    if (param != null)
                    {
                        int result = param.GetParamUnit();
                        if (result == -1)
                        {
                            SetChildState(param.MyItemState);
                            return result;
                        }
                    }
                }
            }
            return 0;
        }

        #endregion



        /// <summary>
        /// Returns null for every name; the children are reached through SubChildren.
        /// </summary>
        public NameValueItem GetChildByName(string name)
        {
            return null;
        }

        public IList<object> SubChildren
        {
            get { return Floats; }
        }
    }

    /// <summary>
    /// Integer item whose value snaps to a grid of steps inside its range. After a successful send
    /// it reports the new and old values through OnValueChanged.
    /// </summary>
    public class Integer : NameValueItem
    {
        public int MinValue;
        public int MaxValue;
        public int CurValue;
        public int DefaultValue;
        public int IncValue = 1;           //每次加一

        /// <summary>
        /// Receives the new CurValueA and the value parsed from OldValue before the send, and is
        /// raised only when SetParamUnit returned 0 or more.
        /// </summary>
        public event ValueChangedHandler OnValueChanged;
        public delegate void ValueChangedHandler(int value,int oldValue);  //声明一个委托类型
        public string Unit;

        #region My property

        public int CurValueA
        {
            // As in Float, the first read while OldValue is empty records the baseline that later
            // sends compare against.
            get
            {
                if (string.IsNullOrEmpty(OldValue))
                {
                    OldValue = CurValue.ToString();
                }
                return CurValue;
            }
            // Inside [MinValue, MaxValue], the value is rounded down to MinValue plus a whole
            // number of IncValue steps. With Min 1, Inc 5 and a write of 13: j = 12 / 5 = 2, so
            // CurValue becomes 11. A value outside the range is stored as given, for Check to
            // report. Since value ≥ MinValue inside the range, integer division rounds down.
            set
            {
                if (CurValue != value)
                {
                    if (value > MaxValue || value < MinValue)
                    {
                        CurValue = value;
                    }
                    else
                    {
                        int j = (value - MinValue) / IncValue;
                        CurValue = j * IncValue + MinValue;
                    }
                    OnPropertyChanged("CurValueA");
                }
            }
        }

        public int DefaultValueA
        {
            get
            {
                return DefaultValue;
            }
            set
            {
                DefaultValue = value;
                OnPropertyChanged("DefaultValueA");
            }
        }

        public string AlgorithmIndexA
        {
            get
            {
                return AlgorithmIndex;
            }
            set
            {
                AlgorithmIndex = value;
                OnPropertyChanged("AlgorithmIndexA");
            }
        }

        public string UnitA
        {
            get
            {
                return Unit;
            }
            set
            {
                Unit = value;
                OnPropertyChanged("UnitA");
            }
        }

        public int MinValueA
        {
            get
            {
                return MinValue;
            }
            set
            {
                MinValue = value;
                OnPropertyChanged("MinValueA");
            }
        }

        public int MaxValueA
        {
            get
            {
                return MaxValue;
            }
            set
            {
                MaxValue = value;
                OnPropertyChanged("MaxValueA");
            }
        }

        public int IncValueA
        {
            get
            {
                return IncValue;
            }
            set
            {
                IncValue = value;
                OnPropertyChanged("IncValueA");
            }
        }

        /// <summary>
        /// Text that does not parse is logged and the value is left unchanged; no exception reaches
        /// the caller.
        /// </summary>
        public override string Value { get => CurValueA.ToString(); set { int result = 0; if (int.TryParse(value, out result)) { CurValueA = result; } else { LogHelper.objLog.Error("Int value tryparse is error:" + value); } } }

        #endregion
        private DelegateCommand _ValueChangedCommand = null;

        #region commands
        public ICommand ValueChangedCommand
        {
            get
            {
                if (_ValueChangedCommand == null)
                    _ValueChangedCommand = new DelegateCommand(new Action(ValueChangedCmdExecute));
                return _ValueChangedCommand;
            }
        }
        #endregion

        #region CommandExecute

        /// <summary>
        /// int.Parse needs OldValue to already hold an integer string. It runs before Value is
        /// read, and reading Value is what fills an empty OldValue through the CurValueA getter.
        /// The parsed old value is passed to OnValueChanged, and OldValue advances only when
        /// SetParamUnit returns 0 or more.
        /// </summary>
        protected void ValueChangedCmdExecute()
        {
            if (IsUnConnect())
                return;
            int oldVal = int.Parse(OldValue);
            if (OldValue != Value)
            {

                int ret = SetParamUnit();
                if (ret >= 0)
                {
                    if(OnValueChanged!=null)
                    OnValueChanged(this.CurValueA, oldVal);                
                    OldValue = Value;
                }
            }           
        }
        #endregion

        #region Check Param
        public override void Check(string value)
        {
            RangeChecker checker = new RangeChecker();
            checker.Check(new object[] { MinValue, MaxValue }, value, DisplayNameA);
        }
        #endregion

        #region Get Params
        /// <summary>
        /// Same read flow as the other items, but the value comes from GetIntParam instead of the
        /// Operation lookup.
        /// </summary>
        public override void GetParamValue()
        {
            MyItemState = ItemState.Normal;
            try
            {
                CurValue = GetIntParam();
            }
            catch (Exception ex)
            {

                MyItemState = ItemState.Error;
                OnGetValueCompleted(false);
                string msg = AppLocalizationService.GetLang("Lang_ParamGet");
                if (IsGetShowError)
                {
                    DorderixMessageBox.Show(msg + ex.Message, MessageIcons.Error);
                }
            }
        }
        #endregion

        /// <summary>
        /// Parses the text and sends it through SetIntParam. Any exception, from parsing or
        /// sending, sets the Error state and calls the same completion callback used for reads,
        /// with false; no message is shown.
        /// </summary>
        public override void SetParamValue(string value)
        {
            MyItemState = ItemState.Normal;
            try
            {
                SetIntParam(int.Parse(value));
            }
            catch (Exception)
            {
                MyItemState = ItemState.Error;
                OnGetValueCompleted(false);
            }
        }
    }

    /// <summary>
    /// Integer version of FloatBettween: the first two entries of Integers are the two ends of a
    /// range and are sent and read as children.
    /// </summary>
    public class IntegerBettween : NameValueItem, ISubChild
    {
        public int MinValue;
        public int MaxValue;
        public int IncValue = 1;
        public List<object> Integers;

        #region My property

        public List<object> IntegersA
        {
            get
            {
                return Integers;
            }
            set
            {
                if (Integers != value)
                {
                    Integers = value;
                }
                OnPropertyChanged("IntegersA");
            }
        }

        public int MinValueA
        {
            get
            {
                return MinValue;
            }
            set
            {
                MinValue = value;
                OnPropertyChanged("MinValueA");
            }
        }

        public int MaxValueA
        {
            get
            {
                return MaxValue;
            }
            set
            {
                MaxValue = value;
                OnPropertyChanged("MaxValueA");
            }
        }

        public int IncValueA
        {
            get
            {
                return IncValue;
            }
            set
            {
                IncValue = value;
                OnPropertyChanged("IncValueA");
            }
        }

        #endregion

        #region Set Params
        /// <summary>
        /// Same rules as FloatBettween.SetParamUnit: reset to Normal, need at least two entries,
        /// stop at the first -1 and take that child's non-Normal state.
        /// </summary>
        public override int SetParamUnit()
        {
            NameValueItem param;
            MyItemState = ItemState.Normal;
            if (Integers != null && Integers.Count > 1)
            {
                //只做intMim 和IntMax 的设置， 不用单独设置menuItem
                for (int i = 0; i < 2; i++)
                {
                    param = Integers[i] as NameValueItem;
                    if (param != null)
                    {
                        int result = param.SetParamUnit();
                        if (result == -1)
                        {
                            SetChildState(param.MyItemState);
                            return result;
                        }
                    }
                }
            }
            return 0;
        }

        private void SetChildState(ItemState itemState)
        {
            if (itemState != ItemState.Normal)
                this.MyItemState = itemState;

        } 
        #endregion

        #region Get Params
        /// <summary>
        /// Does not reset MyItemState before reading, so an earlier error stays until the next
        /// SetParamUnit.
        /// </summary>
        public override int GetParamUnit()
        {
            NameValueItem param;
            if (Integers != null && Integers.Count > 1)
            {
                //只做intMim 和IntMax 的设置， 不用单独设置menuItem
                for (int i = 0; i < 2; i++)
                {
                    param = Integers[i] as NameValueItem;
                    if (param != null)
                    {
                        int result = param.GetParamUnit();
                        if (result == -1)
                        {
                            SetChildState(param.MyItemState);
                            return result;
                        }
                    }
                }
            }
            return 0;
        }
        #endregion



        public NameValueItem GetChildByName(string name)
        {
            return null;
        }

        public IList<object> SubChildren
        {
            get { return Integers; }
        }
    }
    /// <summary>
    /// IP address text. When IsHostIP is set, it shows this machine's IPv4 address until the user
    /// edits the value.
    /// </summary>
    public class IPString : NameValueItem
    {
        public string CurValue;
        public string DefaultValue;
        /// <summary>
        /// Becomes true on the first write through CurValueA that changes the value. From then on
        /// the host address lookup stops and the stored text is shown as it is.
        /// </summary>
        private bool isModfied = false;
        public bool IsHostIP = false;
        #region My property

        public bool IsHostIPA
        {
            get
            {
                return IsHostIP;
            }
            set
            {
                IsHostIP = value;
            }
        }



        public string CurValueA
        {
            get
            {

                if (IsHostIP && !isModfied)
                {
                    string hostIp = GetHostIP();
                    if (!string.IsNullOrEmpty(hostIp))
                        CurValue = hostIp;
                }
                return CurValue;
            }
            set
            {
                if (CurValue != value)
                {
                    isModfied = true;
                    CurValue = value;
                    OnPropertyChanged("CurValueA");
                }
            }
        }


        public string DefaultValueA
        {
            get
            {
                return DefaultValue;
            }
            set
            {
                DefaultValue = value;
            }
        }

        /// <summary>
        /// Writes go through CurValueA, so a changed value set through Value also marks the item as
        /// modified.
        /// </summary>
        public override string Value { get => CurValueA; set { CurValueA = value; } }

        private DelegateCommand _ValueChangedCommand = null;
        public ICommand ValueChangedCommand
        {
            get
            {
                if (_ValueChangedCommand == null)
                    _ValueChangedCommand = new DelegateCommand(new Action(ValueChangedCmdExecute));
                return _ValueChangedCommand;
            }
        }


        /// <summary>
        /// SetParamUnit's result is not checked, so OldValue advances even when the send fails.
        /// </summary>
        private void ValueChangedCmdExecute()
        {
            if (IsUnConnect())
                return;
            if (OldValue != Value)
            {
                SetParamUnit();
                OldValue = Value;
            }            
        }
        #endregion

        /// <summary>
        /// Returns the first IPv4 address in the order the resolver gives them, or "" when there is
        /// none. Exceptions from the DNS calls reach the CurValueA getter.
        /// </summary>
        private string GetHostIP()
        {
            string hostIp = "";
            string hostName = System.Net.Dns.GetHostName();//得到主机名
            System.Net.IPAddress[] ipAddress = System.Net.Dns.GetHostAddresses(hostName);
            foreach (System.Net.IPAddress s in ipAddress)
            {
                if (s.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    hostIp = s.ToString();
                    return hostIp;
                }
            }
            return hostIp;
        }

    }
    /// <summary>
    /// Hides the entries named in ExtraParams on a target Enumeration found by TargetName, and
    /// moves the selection off a hidden entry.
    /// </summary>
    public class EnumVisibleOperation : IOperation
    {

        public bool OriginalValue { get; set; }

        #region IOperation 成员

        public bool Working
        {
            get
            {
                return _Working;
            }
        }

        public string TargetName = "";
        private object TargetObj = null;
        private NameValueItem OwnerObj = null;
        private bool _Working = false;

        public EnumVisibleOperation(string TName)
        {
            TargetName = TName;
        }

        /// <summary>
        /// Runs only when the executing Setter and its TargetObj are set, but the entries changed
        /// belong to the node found by TargetName, not to Executor.TargetObj. It does nothing while
        /// the owner item's IsInit is set. Example: entries A=0, B=1, C=2, ExtraParams ["B"],
        /// current value 1. B is hidden and CurValueA becomes 0. If every entry is hidden, it
        /// becomes 0.
        /// </summary>
        public void Operate(object[] Params, string[] ExtraParams)
        {
            if (Executor != null && Executor.TargetObj != null)
            {
                GetTargetObj();
                GetOwnerObj();
                //枚举项的target是枚举控件，枚举控件的target 或owner是某些模块，只对目标项目是枚举控件的情况作操作
                if (TargetObj == null)
                {
                    return;
                }
                if (OwnerObj != null && OwnerObj.IsInit)
                {
                    return;
                }
                Enumeration TargetEnuM = TargetObj as Enumeration;
                if (TargetEnuM != null)
                {
                    if (TargetEnuM.EnumEntrysA == null)
                    {
                        return;
                    }
                   List<EnumEntry> VisibleEntrys = new List<EnumEntry>();
                   bool NeedSetValue = false;
                   foreach(object obj in TargetEnuM.EnumEntrysA)
                   {
                       EnumEntry E = obj as EnumEntry;
                       if(E!=null)
                       {
                           // Used as a membership test: an entry is hidden when its name exactly
                           // equals one of ExtraParams, with case mattering.
                           string s = ExtraParams.FirstOrDefault(x => x == E.NameA);
                           E.IsVisibiltyA = s != null ? false : true;                            
                           if (E.IsVisibiltyA)
                           {
                               VisibleEntrys.Add(E);
                           }
                           if ((s != null) && (TargetEnuM.CurValueA == E.ValueA))
                           {
                               NeedSetValue = true;
                           }
                       }
                   }
                   if (NeedSetValue)
                   {
                       // Assigning through CurValueA raises the change notification and
                       // OnSelectChanged. For the item named "Communicationmode" it can also send
                       // the new value.
                       TargetEnuM.CurValueA = VisibleEntrys.Count > 0 ? VisibleEntrys[0].ValueA : 0;
                   }
                }
            }
        }

        /// <summary>
        /// 获取持有控制信息的控件所在对象
        /// </summary>
        private void GetOwnerObj()
        {
            if (Executor != null)
            {
                // The owner is two levels above the operation: the parent of the Setter's parent
                // node, taken as a NameValueItem, or null if it is another type.
                object SetOwner = Executor.GetParentNode();
                if (SetOwner != null)
                {
                    OwnerObj = (SetOwner as Dorderix.Xml.BaseNode).GetParentNode() as NameValueItem;
                }
            }
        }

        /// <summary>
        /// 获取 需要被控制 的目标项内容
        /// </summary>
        private void GetTargetObj()
        {
            if (!string.IsNullOrEmpty(TargetName))
            {
                // Looks the name up in the AlgorithmTabRoot instance returned by GetInstance, so
                // the target can be anywhere in that tree.
                TargetObj = AlgorithmTabRoot.GetInstance().FindBaseNodeByName(TargetName);
            }
        }
        #endregion

                #region IOperation 成员

        public Setter Executor
        {
            get;
            set;
        }

        /// <summary>
        /// Only clears _Working; entry visibility and the selection are left as Operate set them.
        /// </summary>
        public void ReOperate()
        {
            _Working = false;
        }

        public void GetOriginalValue()
        {
        }

        #endregion
    }

    /// <summary>
    /// Calls a parameterless public method, named by ExtraParams[0], on the nearest NameValueItem
    /// above the Setter.
    /// </summary>
    public class ExcuteMethodOperation:IOperation
    {
        #region IOperation 成员

        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor
        {
            get;
            set;
        }

        public string TargetName = "";

        private bool _Working = false;

        public ExcuteMethodOperation(string TName)
        {
            TargetName = TName;
        }

        /// <summary>
        /// GetMethod by name finds public methods only. If no match is found, Invoke is called on
        /// null; overloads make GetMethod throw AmbiguousMatchException; a method that takes
        /// parameters fails because Invoke gets null arguments. Each of these is rethrown as a
        /// plain Exception carrying only the message. An empty ExtraParams or a missing owner does
        /// nothing.
        /// </summary>
        public void Operate(object[] Params, string[] ExtraParams)
        {            
            NameValueItem Owner = Executor.GetParentNode<NameValueItem>();
            string MethodName = "";
            if (ExtraParams.Length > 0)
            {
                MethodName = ExtraParams[0]; //xml 中配置为方法名
            }
            if (Owner != null && !string.IsNullOrEmpty(MethodName))
            {
                Type t = Owner.GetType();
                try
                {
                    MethodInfo m = t.GetMethod(MethodName);
                    m.Invoke(Owner, null);
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
            }
        }

        public void ReOperate()
        {
        }

        public void GetOriginalValue()
        {
        }

        #endregion
    }
    /// <summary>
    /// Hides the Setter's target while working. ReOperate sets its visibility back to
    /// OriginalValue.
    /// </summary>
    public class HiddenOperation : IOperation
    {
        public bool OriginalValue { get; set; }
        #region IOperation 成员

        public bool Working
        {
            get
            {
                return _Working;
            }
        }

        public Setter Executor
        {
            get;
            set;
        }

        public string TargetName = "";
        private bool _Working = false;
        public HiddenOperation(string TName)
        {
            TargetName = TName;
        }

        /// <summary>
        /// Visibility goes back to OriginalValue, which GetOriginalValue sets to true. If
        /// GetOriginalValue was not called first, OriginalValue keeps its default of false and the
        /// target stays hidden.
        /// </summary>
        public void ReOperate()
        {
            //隐藏后再显示，显示为初始状态
            Executor.TargetObj.CustomVisibleA = OriginalValue;
            _Working = false;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            if (Executor != null && Executor.TargetObj != null)
            {
                Executor.TargetObj.CustomVisibleA = false;
                _Working = true;
            }
        }

        #endregion

                #region IOperation 成员


        public void GetOriginalValue()
        {
            OriginalValue = true;
        }

        #endregion
    }
    /// <summary>
    /// Resends other parameters by name when the Setter fires, so values that depend on this one
    /// are pushed again.
    /// </summary>
    public class InitParamOperation:IOperation
    {
        #region IOperation 成员

        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor
        {
            get;
            set;
        }

        public string TargetName = "";

        private bool _Working = false;

        public InitParamOperation(string  TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            // Names in ExtraParams are resent in listed order through the top root. A name that is
            // not found, or is not a NameValueItem, raises an exception that skips the remaining
            // names and is rethrown as a plain Exception with the message only. Without a root,
            // nothing is sent.
            NameValueItem Owner = Executor.GetParentNode<NameValueItem>();
            if (Owner != null && ExtraParams != null)
            {
                AlgorithmTabRoot Root = Owner.GetTopBaseNode() as AlgorithmTabRoot;
                try
                {
                    if (Root != null)
                    {
                        //注意要初始化控制那个参数，request那个参数
                        Array.ForEach(ExtraParams, x =>
                        {
                            Dorderix.Xml.BaseNode n = Root.FindBaseNodeByName(x);
                            (n as NameValueItem).SetParamUnit();
                        });
                    }
                }
                catch(Exception e)
                {
                    throw new Exception(e.Message); 
                }
            }
        }

        public void ReOperate()
        {
            
        }

        public void GetOriginalValue()
        {
        }

        #endregion
    }
    /// <summary>
    /// Builds a Setter's operation from its OperationName, which names a class in this namespace.
    /// </summary>
    public class OperationManager
    {

        /// <summary>
        /// The full type name is this namespace plus OperationName, e.g.
        /// "GateWay.XmlParser.ParamTab.HiddenOperation". It is created with TargetName as the
        /// single constructor argument, which is the one string constructor each operation class
        /// here has. The Executor back-link is what lets the operation reach TargetObj and parent
        /// nodes. An empty OperationName does nothing; an unknown name throws unless IgnoreUnknown
        /// is set.
        /// </summary>
        public static void CreatInstanceBySetter(Setter setter)
        {
            if (!string.IsNullOrEmpty(setter.OperationName))
            {
                object operInstance = null;
                string strWholeClassName = MethodBase.GetCurrentMethod().DeclaringType.Namespace + "." + setter.OperationName;
                if (ActivatorWrap.TypeTable.Contains(strWholeClassName))
                {
                    operInstance = ActivatorWrap.CreateInstance(strWholeClassName, new object[] { setter.TargetName });
                    setter.Operation = operInstance as IOperation;
                    setter.Operation.Executor = setter;
                }
                else
                {
                    if (!ActivatorWrap.IgnoreUnknown)
                        throw new Exception(strWholeClassName + "is unKnown");
                }
            }
        }

    }
    /// <summary>
    /// Counterpart of HiddenOperation: Operate shows the target, and ReOperate sets it back to
    /// OriginalValue, which GetOriginalValue sets to false, so the target ends up hidden again.
    /// </summary>
    public class VisibleOperation : IOperation
    {
        public bool OriginalValue { get; set; }
        #region IOperation 成员

        public bool Working
        {
            get
            {
                return _Working;
            }
        }

        public string TargetName = "";
        private object TargetObj = null;
        private bool _Working = false;

        public VisibleOperation(string TName)
        {
            TargetName = TName;
        }

        /// <summary>
        /// Acts only when both Executor and its TargetObj are set; otherwise _Working stays false.
        /// </summary>
        public void Operate(object[] Params, string[] ExtraParams)
        {
            if (Executor != null && Executor.TargetObj != null)
            {
                Executor.TargetObj.CustomVisibleA = true;
                _Working = true;
            }
        }

        private void GetTargetObj()
        {
            if (!string.IsNullOrEmpty(TargetName))
            {
                TargetObj =AlgorithmTabRoot.GetInstance().FindBaseNodeByName(TargetName);
            }
        }
        #endregion

                #region IOperation 成员

        public Setter Executor
        {
            get;
            set;
        }

        public void ReOperate()
        {
            //隐藏后再显示，显示为初始状态
            Executor.TargetObj.CustomVisibleA = OriginalValue;
            _Working = false;
        }


        public void GetOriginalValue()
        {
            OriginalValue = false;
        }

        #endregion
    }
}
