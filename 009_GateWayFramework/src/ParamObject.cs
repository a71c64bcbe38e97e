/*
 * View model for one input or output parameter of an event item: its name, value type, compare
 * condition and its relation to an input parameter. It finds its owning EventDataItem through the
 * parent-node chain. Until SetParentNode has been called, name and type edits change only this
 * object. Renames, type changes and deletes rewrite the relations between output and input
 * parameters on the parent, report the operation through ModifyParams, and end in
 * ValueChangeExecute, which flags the parent's input or output configuration as modified. The
 * compare editors are built lazily, and their value-changed events feed the same
 * ValueChangeExecute path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using GateWay.Data;
using GateWay.XmlParser.ParamTab;
using Mvvm.Commands;
using System.Windows.Input;
using System.Windows;
using Dorderix.Xml;
using VeldeDor.Controls;
using Apps.Localization;

namespace GateWayFramework
{
    /// <summary>
    /// A pair of lower and upper bounds. ParamObject keeps two of these to set the limits of the
    /// integer range editors.
    /// </summary>
    public class MaxMinVlaue<T>
    {
        public T MinValue { get; set; }
        public T MaxValue { get; set; }
    }
    public class ParamObject : NotifyPropertyChangedBaseNode
    {
        #region InitMembers
        /// <summary>
        /// Returned by LengthA. CheckName does not read it; the length test is left to
        /// CommonTool.NameLengthCheck.
        /// </summary>
        private const int MaxLength = 32;
        /// <summary>
        /// The NameA setter sets this before validating, so it changes even when the new name is
        /// rejected.
        /// </summary>
        public string OldName;
        private string Name;
        public string ValueType;
        private FloatBettween _compareFloatValue;
        private IntegerBettween _compareIntValue;
        public Integer _compareIntChangeTo;
        private GateWay.XmlParser.ParamTab.String _compareStrValue;
        public string ParamResult;
        public RelationSelector relationSelector;
        private List<EnumEntry> compareStrValueType = null;
        private EventDataItem curEventItem;

        /// <summary>
        /// The CompareTypeA setter keeps CurrentCompareType in step with this integer.
        /// </summary>
        private int _compareType = 0;
        //源最大/小值
        public MaxMinVlaue<int> StartInterMinMax = new MaxMinVlaue<int> { MinValue = -999999999, MaxValue = 999999999 };
        //目标最大/小值
        public MaxMinVlaue<int> EndInterMinMax = new MaxMinVlaue<int> { MinValue = -999999999, MaxValue = 999999999 };

        /// <summary>
        /// One-based position in the parent's parameter list. The rule loaders and
        /// DelParamCommandExecute write it directly; IndexA raises the change notification.
        /// </summary>
        public int index = 0;
        #endregion
        #region Properties

        public string NameA
        {
            get { return Name; }
            set
            {
                if (Name != value)
                {
                    OldName = Name;

                    // A rejected name leaves Name unchanged and skips every relation update below.
                    // CheckName has already shown the error.
                    if (!CheckName(value))
                        return;
                    Name = value;
                    OnPropertyChanged("NameA");
                    if (null == CurEventDataItem)
                        return;
                    // Renaming an input must follow through to every output bound to it. Each such
                    // relation is removed and added again under the new input name, the output's
                    // selector is pointed at that name, and its result is cleared.
                    if (IsInput)
                    {
                        // The lookup uses OldName because the relations still carry the input's
                        // previous name.
                        var paramList = CurEventDataItem.GetSubOutputParamObject(OldName);
                        if (null != paramList)
                        {
                            paramList.ForEach(x =>
                            {
                                CurEventDataItem.DeleteRelation(x.NameA);
                                CurEventDataItem.AddRelation(x.NameA, Name);
                                x.RelationSelectorA.CurValueA = Name;
                                x.ParamResultA = "";
                            });
                        }
                    }
                    else
                    {
                        // Renaming an output matters only if a relation is keyed by its old name.
                        // That relation moves to the new key and keeps the same input target.
                        if (CurEventDataItem.IsExitRelation(OldName))
                        {
                            CurEventDataItem.DeleteRelation(OldName);
                            CurEventDataItem.AddRelation(Name, RelationSelectorA.CurValueA);
                            ParamResultA = "";
                        }
                    }
                    CurEventDataItem.ModifyParams(this, EventParamOperate.ChangeParamName);
                    ValueChangeExecute();
                }
            }
        }
        /// <summary>
        /// A new list is built on each read. The byte variant adds "byte", which IsStringType
        /// treats the same as "string".
        /// </summary>
        public List<string> SelectValueTypes
        {
            get
            {
                return new List<string> { "int", "float", "string" };
            }
        }
        public List<string> SelectValueByteTypes
        {
            get
            {
                return new List<string> { "int", "float", "string", "byte"};
            }
        }
        public List<string> SelectLogicTypes
        {
            get
            {
                return new List<string> { "&", "|" };
            }
        }
        public string ValueTypeA
        {
            get { return ValueType; }
            set
            {
                // A type change breaks every relation this parameter is part of. For an input, all
                // outputs bound to it lose their relation; for an output, its own relation is
                // removed. The Is*Type flags are raised again because they derive from ValueType.
                if (value != ValueType)
                {
                    ValueType = value;
                    OnPropertyChanged("ValueTypeA");
                    OnPropertyChanged("IsIntType");
                    OnPropertyChanged("IsIntTypeAndChange");
                    OnPropertyChanged("IsStringType");
                    OnPropertyChanged("IsFloatType");
                    // Virtual hook that runs before the relations are cleared. The base version
                    // does nothing.
                    ChangeCompareType();
                    ParamResultA = "";
                    if (null == CurEventDataItem)
                        return;
                    if (IsInput)
                    {
                        var paramList = CurEventDataItem.GetSubOutputParamObject(NameA);
                        if (null != paramList)
                        {
                            paramList.ForEach(x =>
                            {
                                x.RelationSelectorA.DeleteRelation();
                                x.ParamResultA = "";
                            });
                        }
                    }
                    else
                    {
                        RelationSelectorA.DeleteRelation();
                        ParamResultA = "";
                    }
                    CurEventDataItem.ModifyParams(this, EventParamOperate.ChangeParamType);
                    ValueChangeExecute();
                }
            }
        }
        public virtual void ChangeCompareType()
        { }

        public List<EnumEntry> CompareStrValueTypes
        {
            get
            {
                if (null == compareStrValueType)
                {
                    // Built once, on the first read, unless the setter replaces it. Values 0, 1
                    // and 2 map to the not-compare, equal and not-equal display keys.
                    compareStrValueType = new List<EnumEntry>()
                    { 
                        new EnumEntry(){DisplayNameA="Lang_NotCompare",ValueA = 0 },
                        new EnumEntry(){DisplayNameA="Lang_Equal",ValueA = 1 },
                        new EnumEntry(){DisplayNameA="Lang_NotEqual",ValueA = 2 }
                    };
                }
                return compareStrValueType;
            }
            set
            {
                if (compareStrValueType != value)
                {
                    compareStrValueType = value;
                    OnPropertyChanged("CompareStrValueTypes");
                }
            }
        }

        public CompareType CurrentCompareType
        {
            get;
            set;
        }

        public int CompareTypeA
        {
            get
            {
                return _compareType;
            }
            set
            {
                if (value != _compareType)
                {
                    _compareType = value;
                    // Enum.Parse on the number's text gives the CompareType. A number with no
                    // named member still parses and gives an unnamed enum value instead of
                    // throwing.
                    CurrentCompareType = (CompareType)Enum.Parse(typeof(CompareType), value.ToString());
                    OnPropertyChanged("CompareTypeA");
                    // The four visibility flags depend on the compare type through IsVisibleConfig
                    // and IsVisibleChangeToConfig, so they are raised again here.
                    OnPropertyChanged("IsIntType");
                    OnPropertyChanged("IsIntTypeAndChange");
                    OnPropertyChanged("IsStringType");
                    OnPropertyChanged("IsFloatType");
                    ValueChangeExecute();
                }
            }
        }

        public FloatBettween CompareFloatValue
        {
            get
            {
                // A two-bound range is created on first read. Floats[0] is the start (default 1)
                // and Floats[1] is the end (default 100), each limited to ±999999999.
                // GetMinMaxFloat reads them by position.
                if (null == _compareFloatValue)
                {
                    _compareFloatValue = new FloatBettween()
                    {
                        DisplayNameA = AppLocalizationService.GetLang("Lang_StringLength"),
                        DescriptionA = AppLocalizationService.GetLang("Lang_StringLength"),
                        MinValueA = -999999999d,
                        MaxValueA = 999999999d,
                        IncValueA = 1
                    };
                    _compareFloatValue.Floats = new List<object>();
                    Float start = new Float()
                    {
                        MinValueA = -999999999d,
                        MaxValueA = 999999999d,
                        CurValueA = 1,
                        IncValueA = 1
                    };
                    // Editing either bound reaches ValueChangeExecute and marks the parent's
                    // configuration as modified.
                    start.OnCurValueChanged += Params_OnCurValueChanged;
                    _compareFloatValue.FloatsA.Add(start);
                    Float end = new Float()
                    {
                        MinValueA = -999999999d,
                        MaxValueA = 999999999d,
                        CurValueA = 100,
                        IncValueA = 1
                    };
                    end.OnCurValueChanged += Params_OnCurValueChanged;
                    _compareFloatValue.FloatsA.Add(end);
                }
                return _compareFloatValue;
            }
        }

        public IntegerBettween CompareIntValue
        {
            get
            {
                // Same layout for integers: Integers[0] is the start (default 0) and Integers[1]
                // is the end (default 1). The outer limits come from StartInterMinMax, the start
                // bound's limits from EndInterMinMax, and the end bound uses fixed ±999999999.
                // Those fields are read only while the editor is being built, so changing them
                // later has no effect on an existing editor.
                if (null == _compareIntValue)
                {
                    _compareIntValue = new IntegerBettween()
                    {
                        DisplayNameA = AppLocalizationService.GetLang("Lang_StringLength"),
                        DescriptionA = AppLocalizationService.GetLang("Lang_StringLength"),
                        MinValueA = StartInterMinMax.MinValue,
                        MaxValueA = StartInterMinMax.MaxValue,
                        IncValueA = 1
                    };
                    _compareIntValue.Integers = new List<object>();
                    Integer start = new Integer()
                    {
                        MinValueA = EndInterMinMax.MinValue,
                        MaxValueA = EndInterMinMax.MaxValue,
                        CurValueA = 0,
                        IncValueA = 1
                    };
                    start.OnCurValueChanged += Params_OnCurValueChanged;
                    _compareIntValue.IntegersA.Add(start);
                    Integer end = new Integer()
                    {
                        MinValueA = -999999999,
                        MaxValueA = 999999999,
                        CurValueA = 1,
                        IncValueA = 1
                    };
                    end.OnCurValueChanged += Params_OnCurValueChanged;
                    _compareIntValue.IntegersA.Add(end);
                }
                return _compareIntValue;
            }
        }
        public Integer CompareIntChangeTo
        {
            get
            {
                // The single target value used when the compare type is ChangeTo. GetMinMaxInt
                // returns it in place of the range.
                if (null == _compareIntChangeTo)
                {
                    _compareIntChangeTo = new Integer()
                    {
                        DisplayNameA = "",
                        DescriptionA = AppLocalizationService.GetLang("Lang_StringLength")
                    };
                    _compareIntChangeTo.AccessMode = "O";
                    _compareIntChangeTo.MinValueA = -999999999;
                    _compareIntChangeTo.MaxValueA = 999999999;
                    _compareIntChangeTo.CurValueA = 1;
                    _compareIntChangeTo.IncValueA = 1;
                    _compareIntChangeTo.OnCurValueChanged += Params_OnCurValueChanged;
                }
                return _compareIntChangeTo;
            }
        }

        /// <summary>
        /// Returns {min, max} for the integer condition. For ChangeTo it returns {target, 0}, so a
        /// target of 5 gives {5, 0}. Otherwise it returns the two range bounds; with the defaults
        /// that is {0, 1}. Reading it creates the editors if they do not exist yet.
        /// </summary>
        public int[] GetMinMaxInt()
        {
            if (CompareTypeA == (int)CompareType.ChangeTo)
            {
                return new int[] { CompareIntChangeTo.CurValueA, 0 };
            }
            return new int[] { (CompareIntValue.Integers[0] as Integer).CurValueA, (CompareIntValue.Integers[1] as Integer).CurValueA };
        }
        /// <summary>
        /// The double bound values are narrowed to float. With the defaults this returns {1, 100}.
        /// </summary>
        public float[] GetMinMaxFloat()
        {
            return new float[] { (float)(CompareFloatValue.Floats[0] as Float).CurValueA, (float)(CompareFloatValue.Floats[1] as Float).CurValueA };
        }
        public GateWay.XmlParser.ParamTab.String CompareStrValue
        {
            get
            {
                // Created on first read as an empty value with a maximum length of 128. Edits go
                // through the shared value-changed handler.
                if (_compareStrValue == null)
                {
                    _compareStrValue = new GateWay.XmlParser.ParamTab.String()
                    {
                        DisplayName = "",
                        Description = "",
                        AccessMode = "O",
                        CurValue = "",
                        DefaultValue = "",
                        MaxLen = 128
                    };
                    _compareStrValue.OnCurValueChanged += Params_OnCurValueChanged;
                }
                return _compareStrValue;
            }
        }
        #region 比较条件类型、值类型可见属性
        /// <summary>
        /// Each type flag is true only when its type matches and IsVisibleConfig holds. At most one
        /// of the float, string and int editors can be visible at a time.
        /// </summary>
        public bool IsFloatType
        {
            get
            {
                return ValueType == "float" && IsVisibleConfig;
            }
        }

        public bool IsStringType
        {
            get
            {
                return (ValueType == "string"
                    || ValueType == "byte") && IsVisibleConfig;
            }
        }
        public bool IsIntType
        {
            get
            {
                return ValueType == "int" && IsVisibleConfig;
            }
        }

        /// <summary>
        /// 可变更比较类型界面控制
        /// </summary>
        public bool IsIntTypeAndChange
        {
            get
            {
                return ValueType == "int" && IsVisibleChangeToConfig;
            }
        }
        public bool IsVisibleConfig
        {
            get
            {
                // The up-trigger, down-trigger and ChangeTo compare types hide the range and value
                // editors. ChangeTo shows the int change-to editor instead.
                return CompareTypeA != (int)CompareType.UpTrigger
                    && CompareTypeA != (int)CompareType.DownTrigger
                    && CompareTypeA != (int)CompareType.ChangeTo;
            }
        }
        public bool IsVisibleChangeToConfig
        {
            get
            {
                return CompareTypeA == (int)CompareType.ChangeTo;
            }
        }
        #endregion
        /// <summary>
        /// Cleared to empty whenever this parameter's type or relation is changed or removed.
        /// </summary>
        public string ParamResultA
        {
            get { return ParamResult; }
            set
            {
                if (value != ParamResult)
                {
                    ParamResult = value;
                    OnPropertyChanged("ParamResultA");
                }
            }
        }
        public int LengthA
        {
            get { return MaxLength; }
        }

        public int IndexA
        {
            get
            {
                return index;
            }
            set
            {
                if (index != value)
                {
                    index = value;
                    OnPropertyChanged("IndexA");
                }
            }
        }

        public RelationSelector RelationSelectorA
        {
            get
            {
                // Created on first read and given this object as its parent. A selector assigned
                // through the setter is not given a parent here.
                if (null == relationSelector)
                {
                    relationSelector = new RelationSelector();
                    relationSelector.SetParentNode(this);
                }
                return relationSelector;
            }
            set
            {
                if (value != relationSelector)
                {
                    relationSelector = value;
                    OnPropertyChanged("RelationSelectorA");
                }
            }
        }

        public EventDataItem CurEventDataItem
        {
            get
            {
                // Cached after the first non-null lookup. While no parent is set it returns null,
                // and the lookup runs again on every read.
                if (null == curEventItem)
                    curEventItem = GetParentNode<EventDataItem>();
                return curEventItem;
            }
        }
        /// <summary>
        /// 检测参数名称合法性
        /// </summary>
        /// <param name="value"></param>
        private bool CheckName(string value)
        {
            // The checks run in order: empty, length, characters, then duplicates. Only the first
            // failure is reported.
            if (string.IsNullOrEmpty(value))
            {
                DorderixMessageBox.Show("In_NonameEmpty", MessageIcons.Error);
                return false;
            }
            if (CommonTool.NameLengthCheck(value) == false)
            {
                DorderixMessageBox.Show("Lang_LengthLimit32", MessageIcons.Error);
                return false;
            }
            if (CommonTool.NameCharCheck(value) == false)
            {
                DorderixMessageBox.Show("Lang_IlgChar", MessageIcons.Error);
                return false;
            }
            // Duplicates are looked for only in the list this parameter belongs to, inputs or
            // outputs, by comparing the Name field. The check is skipped when there is no parent.
            if (null != CurEventDataItem)
            {
                var paramList = IsInput ? CurEventDataItem.InputParams : CurEventDataItem.OutputParams;
                if (paramList.Any(p => p.Name == value))
                {
                    DorderixMessageBox.Show("In_NonameSame", MessageIcons.Error);
                    return false;
                }
            }
            return true;
        }
        #endregion
        #region DelParam
        DelegateCommand _DelParamCommand = null;
        public ICommand DeleteCommand
        {
            get
            {
                if (null == _DelParamCommand)
                    _DelParamCommand = new DelegateCommand(DelParamCommandExecute);
                return _DelParamCommand;
            }
        }
        /// <summary>
        /// Removes this parameter from its parent list and renumbers the rest from 1. Deleting the
        /// second of three leaves indices 1 and 2.
        /// </summary>
        void DelParamCommandExecute()
        {

            ObservableCollection<ParamObject> curParamList = new ObservableCollection<ParamObject>();
            if (null != CurEventDataItem)
            {
                curParamList = IsInput ? CurEventDataItem.InputParams : CurEventDataItem.OutputParams;
                curParamList.Remove(this);
                int index = 1;
                foreach (var item in curParamList)
                {
                    item.IndexA = index;
                    index++;
                }
                CurEventDataItem.ModifyParams(this, EventParamOperate.DeleteParam);
                
            }
            // After removal, relations are cleaned up. Outputs bound to a deleted input lose their
            // selection, and a deleted output drops the relation keyed by its own name.
            if (IsInput)
            {
                var paramList = CurEventDataItem.GetSubOutputParamObject(NameA);
                if (null != paramList)
                {
                    paramList.ForEach(x =>
                    {
                        x.RelationSelectorA.DeleteRelation();
                        x.ParamResultA = "";
                    });
                }
            }
            else
            {
                CurEventDataItem.DeleteRelation(NameA);
                ParamResultA = "";
            }
            ValueChangeExecute();
        }
        #endregion
        #region IsInput是否是输入参数
        /// <summary>
        /// 是否是输入参数
        /// </summary>
        public bool isInput;
        /// <summary>
        /// 是否是输入参数
        /// </summary>
        public bool IsInput
        {
            get
            {
                return isInput;
            }
            set
            {
                if (isInput != value)
                {
                    isInput = value;
                    OnPropertyChanged("IsInput");
                }
            }
        }
        #endregion
        /// <summary>
        /// Shared handler for the value-changed events of all compare editors and the string
        /// editor.
        /// </summary>
        public void Params_OnCurValueChanged(object sender, EventArgs e)
        {
            ValueChangeExecute();
        }
        /// <summary>
        /// Tells the parent that its input configuration (IsInput true) or its output configuration
        /// changed. Without a parent it does nothing.
        /// </summary>
        public void ValueChangeExecute()
        {
            if (null != CurEventDataItem)
            {
                CurEventDataItem.SetModifyConfigRule(IsInput);
            }
        }
    }
}
