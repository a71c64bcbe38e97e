/*
 * Parameter-tab items that bind UI controls to module parameters. They include a colour picker
 * that sends a reformatted colour string, numeric and image-view settings exposed as notifying
 * properties, and a text box and selector that splice a picked module output path into their text.
 * A button that resets a module's algorithm parameters completes the set. The editing items follow
 * one sequence: the focus command scans the text around the caret, stores the caret in
 * curSelectionStart and runs an index setter to fill the candidate list. A later index-click
 * command uses that stored caret to replace what lies between the surrounding brackets. Selector
 * values live in CurValue and change through CurValueA, which logs and reports edits between
 * non-null values.
 */
using Apps.Data;
using Apps.BaseData;
using Apps.Localization;
using Apps.Log;
using Apps.UIHelper.Extern;
using Dorderix.Util;
using log4net.Core;
using Mvvm.Commands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using VM.Controls;
using VM.Core;
using VM.PlatformSDKCS;
using Apps.BaseData;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// [xmlbridge]
    /// 自定义下拉框选项卡
    /// </summary>
    public class ColorConfigEx : BridgeItemBase
    {
        private DelegateCommand<object> _ValueChangedCommand = null;

        /// <summary>
        /// Created on the first read and then reused, so every binding receives the same command
        /// instance.
        /// </summary>
        public ICommand ValueChangedCommand
        {
            get
            {
                if (_ValueChangedCommand == null)
                    _ValueChangedCommand = new DelegateCommand<object>(ValueChangedCmdExecute);
                return _ValueChangedCommand;
            }
        }

        /// <summary>
        /// Does nothing while IsUnConnect reports true, or when the parameter is not a
        /// ColorConfigEx whose BridgeObjA is an Object. The colour is read from the parameter but
        /// written into this item's Value.
        /// </summary>
        void ValueChangedCmdExecute(object obj)
        {
            if (IsUnConnect()) return;

            if (obj is ColorConfigEx)
            {
                if (((ColorConfigEx)obj).BridgeObjA is Object)
                {
                    var bridgeObj = ((ColorConfigEx)obj).BridgeObjA as Object;
                    string curValuestr = "#";

                    // Keeps okcolorA from index 3 onwards behind a new '#', so "abc123456" becomes
                    // "#123456". okcolorA therefore needs at least three characters.
                    curValuestr += bridgeObj.okcolorA.Substring(3);
 
                    // Only a colour that differs from the last one sent goes any further.
                    if (OldValue != curValuestr)
                    {
                        Value = curValuestr;
                        int api_status = SetParamUnit();

                        // OldValue takes the new string whether or not the set succeeded, so
                        // picking the same colour again afterwards sends nothing. PreExecuteRun is
                        // called only when the status is zero or more.
                        OldValue = curValuestr;
                        if (api_status >= 0)
                        {
                            PreExecuteRun();
                        }
                    }

                }
            }

        }

        /// <summary>
        /// 获取算法参数值
        /// </summary>
        /// <returns></returns>
        public override int GetParamUnit()
        {
            // Delegates to the base helper GetParamUnitByZmq with no conversion here.
            return GetParamUnitByZmq();
        }
        /// <summary>
        /// 更新算法参数
        /// </summary>
        /// <returns>成功：0；失败：小于0</returns>
        public override int SetParamUnit()
        {
            // Value is passed through unchanged, so the '#'-prefixed string built by
            // ValueChangedCmdExecute is what gets sent.
            string strParams = this.Value;

            return SetParamUnitByZmq(strParams);
        }
    }

    /// <summary>
    /// 浮点型
    /// </summary>
    public class FloatConfig : BridgeItemBase
    {
        /// <summary>
        /// The public fields hold the raw numbers and the A-suffixed properties wrap them, raising
        /// PropertyChanged. Only writes through the properties reach bound controls. Both limits
        /// start at 0.
        /// </summary>
        public double MinValue = 0.000;
        public double MaxValue = 0.000;

        public double MinValueA
        {
            get { return MinValue; }
            set
            {
                MinValue = value;
                OnPropertyChanged("MinValueA");
            }
        }
        public double MaxValueA
        {
            get { return MaxValue; }
            set
            {
                MaxValue = value;
                OnPropertyChanged("MaxValueA");
            }
        }

        public int DecimalDigits = 3;

        /// <summary>
        /// The default of 3 comes from the field above; writing the field directly skips the
        /// notification.
        /// </summary>
        public int DecimalDigitsA
        {
            get { return DecimalDigits; }
            set
            {
                DecimalDigits = value;
                OnPropertyChanged("DecimalDigitsA");
            }
        }


        /// <summary>
        /// The step defaults to 1. IncValueA is the notifying wrapper, as with the limits.
        /// </summary>
        public double IncValue = 1;

        public double IncValueA
        {
            get { return IncValue; }
            set
            {
                IncValue = value;
                OnPropertyChanged("IncValueA");
            }
        }
    }

    public class ImageViewConfig : BridgeItemBase
    {
        /// <summary>
        /// Starts as true; PanVisibleA is the notifying wrapper used by bindings.
        /// </summary>
        public bool PanVisible = true;

        public bool PanVisibleA
        {
            get { return PanVisible; }
            set
            {
                PanVisible = value;
                OnPropertyChanged("PanVisibleA");
            }
        }
    }

    /// <summary>
    /// [xmlbridge]
    /// 字符串选项卡
    /// </summary>
    public class StringConfig : BridgeItemBase
    {

        /// <summary>
        /// 选项卡的最大长度
        /// </summary>
        public int Length;

        /// <summary>
        /// Unlike the other wrappers, LengthA raises no PropertyChanged, so a new length reaches a
        /// bound control only when that control reads the property again.
        /// </summary>
        public int LengthA
        {
            get { return Length; }
            set { Length = value; }
        }

        private IList EnumEntrys = null;

        /// <summary>
        /// The list is replaced only when a different reference is passed, and no PropertyChanged
        /// is raised either way.
        /// </summary>
        public IList EnumEntrysA
        {
            get { return EnumEntrys; }
            set
            {
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;
                }
            }
        }

        ICommand _IndexClickCommand = null;
        /// <summary>
        /// [xmlbridge]
        /// 选中列表下拉框中的选项后，执行该命令
        /// </summary>
        public ICommand IndexClickCommand
        {
            get
            {
                if (_IndexClickCommand == null)
                    _IndexClickCommand = new DelegateCommand<ObjectEventArgs>(IndexClickCommandExecute);
                return _IndexClickCommand;
            }
        }

        /// <summary>
        /// Accepts only a VmIO; any other parameter is ignored. The bound text is fetched through
        /// ItemsHelper.GetBindingProperty, and the callback rewrites it around curSelectionStart,
        /// the caret that FocusedCommandExecute recorded when it opened the list.
        /// </summary>
        private void IndexClickCommandExecute(ObjectEventArgs e)
        {
            if (e.Param is VmIO)
            {
                //模糊搜索没输入ESC时按回车会崩溃
                Action<object> backaction = (object o) =>
                {
                    try
                    {
                        string strText = o.ToString();

                        // The caret must lie strictly inside the text, so a caret at the very end
                        // is logged as out of range. Example: with "a{bc}d" and caret 3, the
                        // reversed prefix "b{a" has '{' at 1, giving start 2. "c}d" has '}' at 1,
                        // giving end 4. Removing two characters leaves "a{}d", and path P is
                        // inserted to give "a{P}d".
                        if (curSelectionStart >= 0 && curSelectionStart < strText.Length)
                        {
                            //寻找光标之前的{
                            int iNextFrontStart = curSelectionStart - strText.Substring(0, curSelectionStart).Reverse().ToList().IndexOf('{');

                            //寻找光标之后的}
                            int iNextSelfEnd = curSelectionStart + strText.Substring(curSelectionStart).IndexOf('}');

                            //找出前一个{到后一个}的字符串，删除
                            strText = strText.Remove(iNextFrontStart, iNextSelfEnd - iNextFrontStart);
                            // The start sits one past the '{'. It becomes the new caret so the
                            // path lands inside the now empty braces.
                            curSelectionStart = iNextFrontStart;

                            string strNext = (e.Param as VmIO).ModulePathName;
                            // The result is written back through the binding path rather than to a
                            // field, so it reaches whatever property BindingPathA names.
                            ItemsHelper.SetBindingProperty(this, BindingPathA, strText.Insert(curSelectionStart, strNext));
                        }
                        else
                        {
                            LogHelper.Error($"StringConfig IndexClickCommandExecute failed:curSelectionStart[{curSelectionStart}] out of range[{strText.Length}]");
                        }

                        // Runs after either branch, but an exception thrown above skips it and
                        // leaves the list open.
                        this.IsTextDropDownOpen = false;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("StringConfig IndexClickCommandExecute failed:" + ex.Message + ex.StackTrace);
                    }
                };

                //获取之前的输出
                ItemsHelper.GetBindingProperty(this, BindingPathA, backaction);
            }
        }

        ICommand _FocusedCommand = null;
        /// <summary>
        /// [xmlbridge]
        /// 文本框获得焦点和失去焦点相关
        /// </summary>
        public ICommand FocusedCommand
        {
            get
            {
                if (_FocusedCommand == null)
                    _FocusedCommand = new DelegateCommand<TextBoxFocusEventArgs>(FocusedCommandExecute);
                return _FocusedCommand;
            }
        }

        /// <summary>
        /// Losing focus always closes the list. On focus, text of at least two characters is
        /// scanned in two passes. Going backwards from the character before the caret, a '{' must
        /// come before any '}' or the start. Then, going forwards from the caret, a '}' must come
        /// before any '{' or the end. Example: "a{b}" with caret 2 finds '{' at 1 and '}' at 3, so
        /// the list opens.
        /// </summary>
        private void FocusedCommandExecute(TextBoxFocusEventArgs e)
        {
            if (!e.IsFocus)
            {
                IsTextDropDownOpen = false;
            }
            else
            {
                // ReadOnly is always false in this class, so this check never blocks.
                if (!ReadOnly)
                {
                    if (e.Text.Length > 1)
                    {
                        bool bOpen = false;

                        // A caret at 0 skips this loop and leaves bOpen false. A '{' at index 0
                        // still counts because it is tested before the start-of-text condition.
                        for (int iEnter = e.SelectionStart - 1; iEnter >= 0; iEnter--)
                        {
                            if (e.Text[iEnter].Equals('{'))
                            {
                                bOpen = true;
                                break;
                            }
                            if (e.Text[iEnter].Equals('}') || iEnter == 0)
                            {
                                bOpen = false;
                                break;
                            }
                        }
                        if (bOpen)
                        {
                            // Reset so that a caret at the end of the text, where the forward loop
                            // does not run, keeps the list closed.
                            bOpen = false;
                            // <=e.SelectionStart代表光标切换输入模块也可以弹出下拉框，所以就直接去掉关联判断了
                            for (int iLeave = e.SelectionStart; iLeave < e.Text.Length; iLeave++)
                            {
                                if (e.Text[iLeave].Equals('}'))
                                {
                                    bOpen = true;
                                    break;
                                }
                                // The '}' test comes first, so a '}' in the last position still
                                // counts as closing.
                                if (e.Text[iLeave].Equals('{') || iLeave == e.Text.Length - 1)
                                {
                                    bOpen = false;
                                    break;
                                }
                            }
                        }
                        if (bOpen)
                        {
                            // The operation instance is created once and reused, but the parent is
                            // set to this item on every open.
                            if (IndexOpenSetter.Operation == null)
                            {
                                IndexOpenSetter.CreatOperateInstance();
                            }

                            IndexOpenSetter.SetParentNode(this);
                            if (IndexOpenSetter.Operation != null)
                            {
                                IndexOpenSetter.Operate(null, false);
                            }
                            // Recorded for IndexClickCommandExecute, which rewrites the braces
                            // around this position.
                            curSelectionStart = e.SelectionStart;
                        }
                        // Also closes a list that was open when the caret has moved outside a pair
                        // of braces.
                        IsTextDropDownOpen = bOpen;
                    }
                }
            }
        }

        private bool _IsTextDropDownOpen = false;
        /// <summary>
        /// [xmlbridge]
        /// 是否打开下拉列表
        /// </summary>
        public bool IsTextDropDownOpen
        {
            get { return _IsTextDropDownOpen; }
            set
            {
                _IsTextDropDownOpen = value;
                OnPropertyChanged("IsTextDropDownOpen");
            }
        }

        public bool ReadOnly
        {
            get
            {
                // Fixed at false; StringConfig has no setter for it, unlike ButtonSelecter's
                // ReadOnlyA.
                return false;
            }
        }
        /// <summary>
        /// 获取字符中当前输入的前后{}标注
        /// </summary>
        private Setter IndexOpenSetter = new Setter()
        {
            TargetName = "EnumEntrys",
            OperationName = "GetFrontAndSelfFilterWithoutTSTreeOperation",
            OperationParams = "int;float;string",
        };
        /// <summary>
        /// Shared caret state between FocusedCommandExecute and the index-click callback. It keeps
        /// its last value until the next qualifying focus or replacement.
        /// </summary>
        int curSelectionStart = 0;
    }

    public class ButtonSelecter : NameValueItem
    {
        /// <summary>
        /// Set only when a global variable is picked in ClickCommandExecute, to the chosen output's
        /// TypeName. SelectedFilterType exposes it read-only.
        /// </summary>
        public string selectedFilterType;
        /// <summary>
        /// HolderTarget text that the click handlers treat as clearing the value to null.
        /// </summary>
        public const string NullSymbol = "null";
        public const string AllSymbol = "全部";
        /// <summary>
        /// Looked up once, when the class is initialised.
        /// </summary>
        public static string strChoice = AppLocalizationService.GetLang("Lang_PlzChoose");
        public Setter DropOpenSetter;

        ///当前值算法参数底层内存，其他都是显示层；Bridge中可赋值给NameValueItem
        public string CurValue;

        private IList EnumEntrys = null;
        public string ButtonParam;

        public int Type { get; set; } = 0;//代表的是按钮选择框，一种是0，一种是没有按钮的选择框1

        /// <summary>
        /// Leaves DropOpenSetter, triggers and initers unset, so DropDownCommand does nothing for
        /// an item built this way.
        /// </summary>
        public ButtonSelecter()
        {
        }

        /// <summary>
        /// Wires three setters, each parented to this item. DropOpenSetter runs
        /// GetFrontFilterTreeOperation with the given type, aimed at EnumEntrys. A trigger on the
        /// CurValue property runs SetFilterSourceOperation with relateInput. An initer runs
        /// GetSelectedFilterOperation with relateInput, aimed at CurValue.
        /// </summary>
        public ButtonSelecter(object parent, string type, string relateInput)
        {
            SetParentNode(parent);
            DropOpenSetterA = new Setter
            {
                TargetNameA = "EnumEntrys",
                OperationNameA = "GetFrontFilterTreeOperation",
                OperationParams = type,

            };

            DropOpenSetterA.SetParentNode(this);

            Setter setter1 = new Setter
            {
                OperationNameA = "SetFilterSourceOperation",
                OperationParams = relateInput,

            };
            setter1.SetParentNode(this);

            Trigger trigger1 = new Trigger
            {
                Property = "CurValue",
                SettersA = new ObservableCollection<object>
                {
                    setter1
                }

            };
            trigger1.SetParentNode(this);
            TriggersA = new ObservableCollection<object>()
            {
                trigger1
            };

            Setter setter2 = new Setter
            {
                TargetNameA = "CurValue",
                OperationNameA = "GetSelectedFilterOperation",
                OperationParams = relateInput,

            };
            setter2.SetParentNode(this);
            InitersA = new ObservableCollection<object>()
            {
                setter2
            };
        }

        public virtual string SelectedFilterType
        {
            get { return selectedFilterType; }
        }

        public Setter DropOpenSetterA
        {
            get
            {
                return DropOpenSetter;
            }
            set
            {
                DropOpenSetter = value;
                OnPropertyChanged("DropOpenSetterA");
            }
        }

        public override bool NeedInit
        {
            get { return false; }
        }

        /// <summary>
        /// Only the getter is overridden, and it always mirrors CurValueA.
        /// </summary>
        public override string Value
        {
            get
            {
                return this.CurValueA;
            }
        }

        /// <summary>
        /// Holds the value from before the most recent change made through CurValueA.
        /// </summary>
        public string OldCurValue { get; set; }
        /// <summary>
        /// 选项卡中的当前值
        /// </summary>
        public virtual string CurValueA
        {
            get { return CurValue; }
            set
            {
                // Equal values are ignored entirely. A change is logged and passed to
                // InvokeOnParamValueChanged only when both the old and the new value are non-null.
                // Setting or clearing to null, as Delete and the null symbol do, therefore
                // notifies bindings without a log entry.
                if (CurValue != value)
                {
                    OldCurValue = CurValue;
                    CurValue = value;
                    if (OldCurValue != null && CurValue != null)
                    {
                        logManager?.LogCreate("信息", string.Format("{0} {1}{2}{3}{4}", this.FullDisplayName, AppLocalizationService.GetLang("参数修改"), OldCurValue, AppLocalizationService.GetLang("新值"), CurValue));
                        InvokeOnParamValueChanged(OldCurValue, CurValue);
                    }

                    // If raising PropertyChanged throws, the previous value is written back by
                    // name.
                    try
                    {
                        OnPropertyChanged("CurValueA");
                    }
                    catch (Exception)
                    { 
                        // 比如连续关闭和打开，参数绑定被关闭，当前的CruValueA就没有了
                        this.SetPropertyValueByName("CurValueA", this.OldCurValue);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike StringConfig's list, this wrapper raises PropertyChanged on every assignment,
        /// even of the same list.
        /// </summary>
        public IList EnumEntrysA
        {
            get { return EnumEntrys; }
            set
            {
                EnumEntrys = value;
                OnPropertyChanged("EnumEntrysA");
            }
        }

        DelegateCommand _DropDownCommand = null;
        public ICommand DropDownCommand
        {
            get
            {
                if (_DropDownCommand == null)
                    _DropDownCommand = new DelegateCommand(DropDownCommandExecute);
                return _DropDownCommand;
            }
        }

        /// <summary>
        /// Needs DropOpenSetter from the three-argument constructor. The operation instance is
        /// created lazily, and Operate runs only if that creation produced one.
        /// </summary>
        private void DropDownCommandExecute()
        {
            if (DropOpenSetter != null)
            {

                if (DropOpenSetter.Operation == null)
                {
                    DropOpenSetter.CreatOperateInstance();

                }

                if (DropOpenSetter.Operation != null)
                {
                    DropOpenSetter.Operate(null, false);
                }

            }

        }

        DelegateCommand<ObjectEventArgs> _ClickCommand = null;
        public ICommand ClickCommand
        {
            get
            {
                if (_ClickCommand == null)
                    _ClickCommand = new DelegateCommand<ObjectEventArgs>(ClickCommandExecute);
                return _ClickCommand;
            }
        }

        /// <summary>
        /// Virtual so that ButtonSelecter_Edit_DisplayObject can replace the selection rules. Any
        /// non-null parameter closes the list at the end, even when no branch matched.
        /// </summary>
        protected virtual void ClickCommandExecute(ObjectEventArgs e)
        {
            if (e.Param != null)
            {
                if (e.Param is VmIO)
                {
                    var strNext = (e.Param as VmIO).ModulePathName;

                    // Keeps an existing '[...]' suffix and swaps only the part before it. CurValue
                    // "A.Out[2]" with path "B.Img" becomes "B.Img[2]"; a null value, or one
                    // without '[', becomes "B.Img[]".
                    if (CurValue != null && CurValue.Contains('['))
                    {
                        string tmp = this.CurValue.Remove(0, this.CurValue.IndexOf('['));
                        this.CurValueA = tmp.Insert(0, strNext);
                    }
                    else
                    {
                        this.CurValueA = strNext + "[" + "" + "]";
                    }
                }
                else if (e.Param is Holder && (e.Param as Holder).HolderTarget != null && (e.Param as Holder).HolderTarget.ToString() == NullSymbol)
                {
                    //holder === null存在表示选择全部
                    this.CurValueA = null;
                }
                else if (e.Param is Holder && (e.Param as Holder).HolderTarget != null && (e.Param as Holder).HolderTarget.ToString() != NullSymbol)
                {

                    // A Holder whose display name is the Lang_GlobalVariable key opens the
                    // global-variable dialog. Any other Holder with an Object target stores that
                    // object's localized FullName, split on '.'.
                    var holder = (e.Param as Holder).DisplayNameA;

                    if (holder.Equals("Lang_GlobalVariable"))
                    {
                        //直接是从宏变量打开，使用默认方式生成Lang_GlobalVariable时
                        VmIO vmIO = GetSubFilteFromGlobalVariable(e.Param);
                        if (vmIO != null)
                        {
                            string strNext = vmIO.ModulePathName;
                            selectedFilterType = vmIO == null ? "" : vmIO.TypeName;

                            // Same suffix rule as in the VmIO branch above.
                            if (CurValue != null && CurValue.Contains('['))
                            {
                                string tmp = this.CurValue.Remove(0, this.CurValue.IndexOf('['));
                                this.CurValueA = tmp.Insert(0, strNext);
                            }
                            else
                            {
                                this.CurValueA = strNext + "[" + "" + "]";
                            }
                        }
                    }
                    else if (((e.Param as Holder).HolderTarget is Object))
                    {
                        Object tmp;
                        if ((tmp = (e.Param as Holder).HolderTarget as Object) != null)
                        {
                            CurValueA = AppLocalizationService.GetLangSet((tmp).FullName, '.');
                        }
                    }
                }

                this.IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// Returns null unless the Holder's target is a string array. An empty array falls back to
        /// the filter types int, float and string. A non-null dialog result is taken as an output
        /// name and looked up among the outputs of the solution module with ID 13000u. Null comes
        /// back if that module or a matching output is missing.
        /// </summary>
        protected VmIO GetSubFilteFromGlobalVariable(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            //当hodler中target是宏变量时候，生成宏变量选择窗体
            if ((obj as Holder).HolderTarget is string[] && (obj as Holder).HolderTarget != null)
            {
                object _globalVarHelper = ActivatorWrap.CreateInstance("Apps.XmlUI.ParamTab.GlobalVarDlgHelper");
                string[] strtmp = (obj as Holder).HolderTarget as string[];
                string[] strFilterType = null;
                if (strtmp.Length != 0)
                {
                    strFilterType = strtmp;
                }
                else
                {
                    strFilterType = new string[] { "int", "float", "string" };
                }

                // ShowGlobalVarSelectDlg is called by name through reflection, so its signature is
                // only checked at run time.
                object returnObj = _globalVarHelper.GetType().InvokeMember("ShowGlobalVarSelectDlg", BindingFlags.InvokeMethod, null, _globalVarHelper, new object[] { true, strFilterType });

                if (returnObj != null)
                {
                    VmModule vmModule = ((VmModuleSet)VmSolution.Instance).Modules.FirstOrDefault(x => x.ID == 13000u);
                    if(vmModule != null)
                    {
                        return vmModule.Outputs.FirstOrDefault(x => x.Name == (string)returnObj);
                    }
                }
            }

            return null;
        }

        ICommand _IndexClickCommand = null;
        /// <summary>
        /// [xmlbridge]
        /// 选中列表下拉框中的选项后，执行该命令
        /// </summary>
        public ICommand IndexClickCommand
        {
            get
            {
                if (_IndexClickCommand == null)
                    _IndexClickCommand = new DelegateCommand<ObjectEventArgs>(IndexClickCommandExecute);
                return _IndexClickCommand;
            }
        }

        /// <summary>
        /// Unlike ClickCommandExecute, which swaps the text before '[', this replaces only what
        /// lies between the brackets around curSelectionStart, the caret recorded by
        /// FocusedCommandExecute.
        /// </summary>
        private void IndexClickCommandExecute(ObjectEventArgs e)
        {
            if (e.Param is VmIO)
            {
                //相当于选中一个
                ClearBetweenBracket();
                var strNext = (e.Param as VmIO).ModulePathName.ToString();
                // Nothing is inserted if CurValueA is null or shorter than the recorded caret,
                // because ClearBetweenBracket returns early then.
                if (CurValueA != null && curSelectionStart <= CurValueA.Length)
                    CurValueA = CurValueA.Insert(curSelectionStart, strNext);
            }
            else if (e.Param is Holder && (e.Param as Holder).HolderTarget != null && (e.Param as Holder).HolderTarget.ToString() == NullSymbol)
            {
                // The null symbol empties the brackets and assigns through the notifying setter,
                // since nothing is inserted afterwards.
                ClearBetweenBracket(true);
            }
            else if (e.Param is Holder && (e.Param as Holder).HolderTarget != null && (e.Param as Holder).HolderTarget.ToString() != NullSymbol)
            {
                var holder = (e.Param as Holder).DisplayNameA;

                if (holder.Equals("Lang_GlobalVariable"))
                {
                    VmIO vmIO = GetSubFilteFromGlobalVariable(e.Param);
                    if (vmIO != null)
                    {
                        var strNext = vmIO.ModulePathName;

                        ClearBetweenBracket();
                        //相当于选中一个
                        if (CurValueA != null && curSelectionStart <= CurValueA.Length)
                            this.CurValueA = CurValueA.Insert(curSelectionStart, strNext);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the characters between the '[' before curSelectionStart and the ']' after it,
        /// keeping both brackets, and moves the caret to just after the '['. Example: "Out[abc]"
        /// with caret 5 gives start 4 and end 7, leaving "Out[]" with caret 4, so a following
        /// Insert of X produces "Out[X]". isTriger chooses the CurValueA setter; otherwise the text
        /// is written by SetPropertyValueByNameNotrigger and the caller's Insert performs the
        /// setter assignment. Exceptions are swallowed.
        /// </summary>
        private void ClearBetweenBracket(bool isTriger = false)
        {
            try
            {
                //如果直接使用VmIO插入，就要先判断，如果选择的ValueA为NULL或者长度不足，强制置0
                if (CurValueA == null || CurValueA.Length < curSelectionStart)
                    return;

                //寻找光标之前的[
                int iNextFrontStart = curSelectionStart - CurValueA.Substring(0, curSelectionStart).Reverse().ToList().IndexOf('[');
                //寻找光标之后的]
                int iNextSelfEnd = curSelectionStart + CurValueA.Substring(curSelectionStart).IndexOf(']');
                // Both indices must fall inside the text; otherwise nothing changes and the caret
                // keeps its old value.
                if (CurValueA.Length > iNextFrontStart && CurValueA.Length > iNextSelfEnd)
                {
                    //找出前一个[到后一个]的字符串，删除
                    string strSurplus = CurValueA.Remove(iNextFrontStart, iNextSelfEnd - iNextFrontStart);

                    if (isTriger)
                    {
                        CurValueA = strSurplus;
                    }
                    else
                    {
                        SetPropertyValueByNameNotrigger("CurValueA", strSurplus);
                    }
                    curSelectionStart = iNextFrontStart;
                }
            }
            catch
            {
                //异常不处理
            }
        }
        ICommand _FocusedCommand = null;
        /// <summary>
        /// [xmlbridge]
        /// 文本框获得焦点和失去焦点相关
        /// </summary>
        public ICommand FocusedCommand
        {
            get
            {
                if (_FocusedCommand == null)
                    _FocusedCommand = new DelegateCommand<TextBoxFocusEventArgs>(FocusedCommandExecute);
                return _FocusedCommand;
            }
        }

        /// <summary>
        /// Same two-pass scan as StringConfig's focus handler, but with '[' and ']' and the
        /// settable ReadOnly field, so a read-only item never opens the list.
        /// </summary>
        private void FocusedCommandExecute(TextBoxFocusEventArgs e)
        {
            if (!e.IsFocus)
            {
                IsTextDropDownOpen = false;
            }
            else
            {
                if (!ReadOnly)
                {
                    if (e.Text.Length > 1)
                    {
                        bool bOpen = false;

                        for (int iEnter = e.SelectionStart - 1; iEnter >= 0; iEnter--)
                        {
                            if (e.Text[iEnter].Equals('['))
                            {
                                bOpen = true;
                                break;
                            }
                            if (e.Text[iEnter].Equals(']') || iEnter == 0)
                            {
                                bOpen = false;
                                break;
                            }
                        }
                        if (bOpen)
                        {
                            bOpen = false;
                            // <=e.SelectionStart代表光标切换输入模块也可以弹出下拉框，所以就直接去掉关联判断了
                            for (int iLeave = e.SelectionStart; iLeave < e.Text.Length; iLeave++)
                            {
                                if (e.Text[iLeave].Equals(']'))
                                {
                                    bOpen = true;
                                    break;
                                }
                                if (e.Text[iLeave].Equals('[') || iLeave == e.Text.Length - 1)
                                {
                                    bOpen = false;
                                    break;
                                }
                            }
                        }
                        if (bOpen)
                        {
                            if (IndexOpenSetter.Operation == null)
                            {
                                IndexOpenSetter.CreatOperateInstance();
                            }
                            // The parent is attached only once, unlike StringConfig, which sets it
                            // again on every open.
                            if (IndexOpenSetter.GetParentNode() == null)
                            {
                                IndexOpenSetter.SetParentNode(this);
                            }

                            if (IndexOpenSetter.Operation != null)
                            {
                                IndexOpenSetter.Operate(null, false);
                            }
                            // Consumed by IndexClickCommandExecute and ClearBetweenBracket.
                            curSelectionStart = e.SelectionStart;
                        }
                        IsTextDropDownOpen = bOpen;
                    }
                }
            }
        }

        private bool _IsTextDropDownOpen = false;
        /// <summary>
        /// [xmlbridge]
        /// 是否打开下拉列表
        /// </summary>
        public bool IsTextDropDownOpen
        {
            get { return _IsTextDropDownOpen; }
            set
            {
                _IsTextDropDownOpen = value;
                OnPropertyChanged("IsTextDropDownOpen");
            }
        }

        /// <summary>
        /// ReadOnlyA is the notifying wrapper, while the focus handler reads this field directly.
        /// </summary>
        public bool ReadOnly = false;

        public virtual bool ReadOnlyA
        {
            get { return ReadOnly; }
            set
            {
                ReadOnly = value;
                OnPropertyChanged("ReadOnlyA");
            }
        }
        /// <summary>
        /// Separate from IsTextDropDownOpen. The click handlers close this list, while the focus
        /// handler drives the text-box list.
        /// </summary>
        bool _IsDropDownOpen = false;
        /// <summary>
        /// [xmlbridge]
        /// 是否打开下拉列表
        /// </summary>
        public bool IsDropDownOpen
        {
            get { return _IsDropDownOpen; }
            set
            {
                _IsDropDownOpen = value;
                OnPropertyChanged("IsDropDownOpen");
            }
        }

        /// <summary>
        /// 获取算法参数值
        /// </summary>
        /// <returns></returns>
        public override int GetParamUnit()
        {
            // Returns 0 without contacting the module; the selection stays in CurValue.
            return 0;
        }
        /// <summary>
        /// 更新算法参数
        /// </summary>
        /// <returns>成功：0；失败：小于0</returns>
        public override int SetParamUnit()
        {
            // Also reports success without writing anything.
            return 0;
        }
        /// <summary>
        /// 获取字符中当前输入的前后[]标注相关宏变量内容设置
        /// </summary>
        private Setter IndexOpenSetter = new Setter()
        {
            TargetName = "EnumEntrys",
            OperationName = "GetFrontFilterTreeOperation",
            OperationParams = "int",
        };
        /// <summary>
        /// Shared caret state between the focus handler, ClearBetweenBracket and
        /// IndexClickCommandExecute.
        /// </summary>
        int curSelectionStart = 0;
    }
    public class ButtonSelecter_Edit_DisplayObject : ButtonSelecter, Apps.Interface.IDelete
    {
        /// <summary>
        /// Replaces the base rules. A BaseParamNode stores its DisplayFullNameA, read by name. A
        /// Holder with the null symbol clears the value. A Holder wrapping a VmModule stores the
        /// module's FullName. No '[...]' suffix is kept. Other Holder targets change nothing, yet
        /// the list still closes.
        /// </summary>
        protected override void ClickCommandExecute(ObjectEventArgs e)
        {
            if (e.Param != null)
            {
                if (e.Param is BaseParamNode)
                {
                    var strNext = ((e.Param as BaseParamNode).GetPropertyValueByName("DisplayFullNameA")).ToString();

                    this.CurValueA = strNext;
                }
                else if (e.Param is Holder && (e.Param as Holder).HolderTarget != null)
                {
                    if ((e.Param as Holder).HolderTarget.ToString() == NullSymbol)
                    {
                        //holder === null存在表示选择全部
                        this.CurValueA = null;
                    }
                    else if ((e.Param as Holder).HolderTarget is VmModule)
                    {
                        //从算法器中选中算法模块
                        string strNext = (((e.Param as Holder).HolderTarget as VmModule) as VmFrameTreeBase).FullName;

                        this.CurValueA = strNext;
                    }
                }

                this.IsDropDownOpen = false;
            }
        }

        public void Delete()
        {
            // Goes through CurValueA, so bindings are notified. Because the new value is null, no
            // log entry or InvokeOnParamValueChanged call follows.
            CurValueA = null;
        }
    }

    /// <summary>
    /// [xmlbridge]
    /// 下拉框选项卡
    /// </summary>
    public class ButtonSelecter_ImageList : NameValueItem
    {


        ///当前值算法参数底层内存，其他都是显示层；Bridge中可赋值给NameValueItem
        public string CurValue;
        public string CurValueA
        {
            get
            {
                // Reading never yields null: a null field is replaced in place by an empty string,
                // so Value also returns "" for an unset item.
                if (this.CurValue == null)
                    this.CurValue = "";
                return this.CurValue;
            }
            set
            {
                // PropertyChanged is raised only on a real change; there is no logging or
                // old-value tracking here.
                if (this.CurValue != value)
                {
                    this.CurValue = value;

                    OnPropertyChanged("CurValueA");
                }
            }
        }

        public override string Value
        {
            get
            {
                return CurValueA;
            }
            set
            {

                CurValueA = value;
            }
        }


        private bool selectEnable;

        public bool SelectEnable
        {
            get
            {
                return this.selectEnable;
            }
            set
            {
                // Notifies only when the flag actually changes.
                if (this.selectEnable != value)
                {
                    this.selectEnable = value;

                    OnPropertyChanged("SelectEnable");
                }
            }

        }


    }

    public class Button_ResetAlgoParams : NameValueItem
    {
        private DelegateCommand _clickCommand;
        public ICommand ClickCommand
        {
            get
            {
                return _clickCommand ?? (_clickCommand = new DelegateCommand(ClickCommandCmdExecute));
            }
        }

        /// <summary>
        /// Stops silently if the top node is not an AlgorithmTabRoot or its Owner is not a
        /// VmModule. It shows an error for the modules listed in IsUnSupportedAlgoResetModule and
        /// asks for confirmation before changing anything.
        /// </summary>
        void ClickCommandCmdExecute()
        {
            AlgorithmTabRoot currAlgoParams = GetTopBaseNode() as AlgorithmTabRoot;
            if (currAlgoParams == null)
            {
                return;
            }

            VmModule curModule = currAlgoParams.Owner as VmModule;
            if (curModule == null)
            {
                return;
            }

            if (IsUnSupportedAlgoResetModule(curModule.StrModuleName))
            {
                var message = AppLocalizationService.GetLang("Lang_UnSupportAlgoParamReset") + "!";
                DorderixMessageBox.Show(message, MessageButtons.OK, MessageIcons.Error);
                return;
            }

            if (DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_Sure"), AppLocalizationService.GetLang("Lang_ResetAlgoParamTips") + "?", MessageButtons.OKCancel, MessageIcons.Question, false) != DialogResult.OK)
            {
                return;
            }
            try
            {
                // Run-parameter bindings are reset before the module's own parameters. If either
                // call throws, the localized exception message is shown and logged, and the
                // refresh below is skipped.
                currAlgoParams.ResetRunParamBind();
                curModule.ResetParam();
            }
            catch (Exception ex)
            {
                var errorMsg = AppLocalizationService.GetLang(ex.Message);
                DorderixMessageBox.Show(errorMsg, MessageIcons.Error, false);
                LogHelper.objLog.Error(errorMsg);
                return;
            }
            // The flag is set only for the duration of the GetItemsValueUnit call on the tab root.
            _IsResetAlgoParamsing = true;
            currAlgoParams.GetItemsValueUnit();
            _IsResetAlgoParamsing = false;
            DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_ResetAlgoParamSuccess"), MessageButtons.OK, MessageIcons.Information);
        }

        /// <summary>
        /// Exact, case-sensitive comparison against three module names; any other name returns
        /// false.
        /// </summary>
        internal bool IsUnSupportedAlgoResetModule(string strModuleName)
        {
            if (strModuleName == "QUALAVEXEdgeInspGroupModu" || strModuleName == "QUALAVEXEdgePairInspGroupModu" || strModuleName == "QUALAVEXImageCombineProcessModu")
            {
                return true;
            }
            return false;
        }
    }
}
