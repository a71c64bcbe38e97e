/*
 * Supplies the receive-side choice lists for the add-event window. The processing types are text,
 * byte and script; the event types offered depend on the chosen processing type. Both Enumeration
 * objects are built lazily on first read and wired to change handlers. A processing-type change
 * rebuilds the event-type list and selects its first entry, or hides the event type for script.
 * Either kind of change then refreshes the explanation through the inherited SetEventExplain.
 */
using GateWay.XmlParser.ParamTab;
using System.Collections.ObjectModel;
using System;
using Apps.Localization;

namespace GateWayFramework
{
    /// <summary>
    /// 接收事件 ViewModel - 继承于AddEvent 
    /// </summary>
    public class AddReceiveEvent : AddEvent
    {
        private Enumeration _dealWay = null;
        public override Enumeration DealWay
        {
            get
            {
                // Built once. CurValueA is set to 0 in the initializer before the handler is
                // subscribed, so the initial value never passes through
                // _dealWay_OnCurValueChanged.
                if (_dealWay == null)
                {
                    _dealWay = new Enumeration
                    {
                        DisplayNameA = AppLocalizationService.GetLang("Lang_DealMethod"),
                        DescriptionA = AppLocalizationService.GetLang("Lang_DealMethod"),
                        AccessModeA = "O",
                        CurValueA = 0
                    };
                    // Each entry's Value is the ProcessType integer as text, which matches how
                    // AddEvent looks up display names with CurValueA.ToString().
                    _dealWay.EnumEntrysA = new ObservableCollection<object>()
                    {
                        new EnumEntryStr
                        {
                            Description = AppLocalizationService.GetLang("Lang_Text"),
                            DisplayName = AppLocalizationService.GetLang("Lang_Text"),
                            Value = ((int)ProcessType.String).ToString(),
                        },
                        new EnumEntryStr
                        {
                            Description = AppLocalizationService.GetLang("Lang_ByteMatch"),                   
                            DisplayName =AppLocalizationService.GetLang("Lang_ByteMatch"),
                            Value = ((int)ProcessType.Byte).ToString(),
                        },
                        new EnumEntryStr
                        {
                            Description = AppLocalizationService.GetLang("Lang_Script"),                  
                            DisplayName = AppLocalizationService.GetLang("Lang_Script"),
                            Value = ((int)ProcessType.Script).ToString(),
                        },
                    };
                    _dealWay.OnCurValueChanged += _dealWay_OnCurValueChanged;

                }
                return _dealWay;
            }
        }

        /// <summary>
        /// 事件处理方式 处理事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _dealWay_OnCurValueChanged(object sender, EventArgs e)
        {
            // Only an Enumeration sender is handled; any other sender returns without updating the
            // explanation.
            if (sender == null)
            {
                return;
            }
            Enumeration enumentry = sender as Enumeration;
            if (enumentry != null)
            {
                int nVal = enumentry.CurValue;//选择值
                // Text processing offers the parse and assembly event types and selects parse.
                if (nVal == (int)ProcessType.String)//文本解析
                {
                    // Goes through EventType so the field is created if it has not been read yet.
                    EventType.EnumEntrysA = new ObservableCollection<object>()
                    {
                        new EnumEntryStr
                        {
                            Description = AppLocalizationService.GetLang("Lang_ProtocolParse"),
                            DisplayName = AppLocalizationService.GetLang("Lang_ProtocolParse"),
                            Value = ((int)ProcessMethod.ProtocolPrase).ToString(),//0
                        },
                        new EnumEntryStr
                        {
                            Description =  AppLocalizationService.GetLang("Lang_ProtocolAssembly"),
                            DisplayName =  AppLocalizationService.GetLang("Lang_ProtocolAssembly"),
                            Value = ((int)ProcessMethod.ProtocolAssembly).ToString(),//1
                        },
                    };
                    // _eventType is non-null here because the EventType read above created it.
                    // Assigning -1 first guarantees the next assignment differs from the current
                    // value, even when it already held ProtocolPrase.
                    _eventType.CurValueA = -1;
                    _eventType.CurValueA = (int)ProcessMethod.ProtocolPrase;//同时改变事件类型的值
                    IsEventType = true;
                }
                else if (nVal == (int)ProcessType.Byte)//字节解析
                {
                    // Byte matching allows only the assembly event type, so the list shrinks to
                    // that one entry and it is selected.
                    EventType.EnumEntrysA = new ObservableCollection<object>()
                    {
                        new EnumEntryStr
                        {
                            Description = AppLocalizationService.GetLang("Lang_ProtocolAssembly"),
                            DisplayName = AppLocalizationService.GetLang("Lang_ProtocolAssembly"),
                            Value = ((int)ProcessMethod.ProtocolAssembly).ToString(),//1
                        },
                    };
                    _eventType.CurValueA = -1;
                    _eventType.CurValueA = (int)ProcessMethod.ProtocolAssembly;//同时改变事件类型的值
                    IsEventType = true;
                }
                else if (nVal == (int)ProcessType.Script)//脚本解析
                {
                    // Script leaves the event-type list and value untouched and only hides them.
                    // AddCmdExecute then builds a ReceiveScript named from the processing type
                    // alone.
                    IsEventType = false;
                }
                //修改StrExplain说明
                SetEventExplain();
            }
        }
        private Enumeration _eventType = null;
        #region 公共类
        /// <summary>
        /// 事件类型
        /// </summary>
        public override Enumeration EventType
        {
            get
            {
                // Starts at -1 with the two text-processing entries, matching the initial DealWay
                // selection. The handler is subscribed before ProtocolPrase is selected.
                if (_eventType == null)
                {
                    _eventType = new Enumeration
                    {
                        DisplayNameA = AppLocalizationService.GetLang("Lang_EventType"),
                        DescriptionA = AppLocalizationService.GetLang("Lang_EventType"),
                        AccessModeA = "O",
                        CurValueA = -1
                    };
                    _eventType.EnumEntrysA = new ObservableCollection<object>()
                    {
                        new EnumEntryStr
                        {
                            Description = AppLocalizationService.GetLang("Lang_ProtocolParse"),
                            DisplayName = AppLocalizationService.GetLang("Lang_ProtocolParse"),
                            Value = ((int)ProcessMethod.ProtocolPrase).ToString(),//0
                        },
                        new EnumEntryStr
                        {
                            Description =  AppLocalizationService.GetLang("Lang_ProtocolAssembly"),
                            DisplayName =  AppLocalizationService.GetLang("Lang_ProtocolAssembly"),
                            Value = ((int)ProcessMethod.ProtocolAssembly).ToString(),//1
                        },
                    };
                    _eventType.OnCurValueChanged += _eventType_OnCurValueChanged;
                    // _eventType is already assigned at this point. If this assignment triggers
                    // SetEventExplain, its read of EventType returns this same object instead of
                    // building another.
                    _eventType.CurValueA = (int)ProcessMethod.ProtocolPrase;//0
                }
                return _eventType;
            }
        }

        /// <summary>
        /// Every event-type change recomputes StrExplain, including the -1 placeholder. For -1
        /// under text processing, the explanation is briefly empty.
        /// </summary>
        private void _eventType_OnCurValueChanged(object sender, EventArgs e)
        {
            //修改StrExplain说明显示
            SetEventExplain();
        }

        #endregion
    }
}
