/*
 * Supplies the send-side choice lists for the add-event window. The processing types are text and
 * script only; for text, the event types are direct output and assembly output. The lists are
 * built lazily on first read. A processing-type change re-selects direct output, or hides the
 * event type for script, and every change refreshes the inherited explanation.
 */
using GateWay.XmlParser.ParamTab;
using System.Collections.ObjectModel;
using System;
using Apps.Localization;

namespace GateWayFramework
{
    /// <summary>
    /// 发送事件 ViewModel - 继承于AddEvent
    /// </summary>
    public class AddSendEvent : AddEvent
    {
        private Enumeration _dealWay = null;
        public override Enumeration DealWay
        {
            get
            {
                // Only two processing types are offered here, with no byte option. AddCmdExecute
                // builds SendScript for every non-text send.
                if (_dealWay == null)
                {
                    _dealWay = new Enumeration
                    {
                        DisplayNameA = AppLocalizationService.GetLang("Lang_DealMethod"),
                        DescriptionA = AppLocalizationService.GetLang("Lang_DealMethod"),
                        AccessModeA = "O",
                        CurValueA = 0
                    };
                    _dealWay.EnumEntrysA = new ObservableCollection<object>()
                    {
                         new EnumEntryStr
                        {
                              Description =  AppLocalizationService.GetLang("Lang_Text"),
                              DisplayName =  AppLocalizationService.GetLang("Lang_Text"),
                            Value = ((int)ProcessType.String).ToString(),
                        },
                        new EnumEntryStr
                        {
                            Description = AppLocalizationService.GetLang("Lang_Script"),                   
                            DisplayName = AppLocalizationService.GetLang("Lang_Script"),
                            Value = ((int)ProcessType.Script).ToString(),
                        },
                    };
                    // Subscribed after CurValueA 0 is set, so building the object never runs the
                    // handler.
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
            // A null or non-Enumeration sender is ignored, and the explanation is left as it was.
            if (sender == null)
            {
                return;
            }
            Enumeration enumentry = sender as Enumeration;
            if (enumentry != null)
            {
                int nVal = enumentry.CurValue;//选择值
                if (nVal == (int)ProcessType.String)//文本解析
                {
                    // Replaces the list with the two output types even if it already held them,
                    // reading through the EventType property each time.
                    EventType.EnumEntrysA = new ObservableCollection<object>()
                    {
                                            new EnumEntryStr
                    {
                        Description =  AppLocalizationService.GetLang("Lang_DirctOutput"),
                        DisplayName =  AppLocalizationService.GetLang("Lang_DirctOutput"),
                        Value = ((int)ProcessMethod.DirectOutput).ToString(),//2
                    },
                    new EnumEntryStr
                    {
                        Description = AppLocalizationService.GetLang("Lang_AssemblyOutput"),
                        DisplayName = AppLocalizationService.GetLang("Lang_AssemblyOutput"),
                        Value = ((int)ProcessMethod.AssemblyOutput).ToString(),//3
                    },
                    };
                    // Assigning -1 first makes the following assignment a real change, even when
                    // direct output was already selected.
                    EventType.CurValueA = -1;
                    EventType.CurValueA = (int)ProcessMethod.DirectOutput;//同时改变事件类型的值
                    IsEventType = true;
                }
                else if (nVal == (int)ProcessType.Script)//脚本解析
                {
                    // Script only hides the event type; its list and value stay as they were.
                    IsEventType = false;
                }
                //修改StrExplain说明
                SetEventExplain();
            }
        }
        #region 公共类
        private Enumeration _eventType = null;
        /// <summary>
        /// 事件类型
        /// </summary>
        public override Enumeration EventType
        {
            get
            {
                if (_eventType == null)
                {
                    _eventType = new Enumeration
                    {
                        DisplayNameA = AppLocalizationService.GetLang("Lang_EventType"),
                        DescriptionA =AppLocalizationService.GetLang("Lang_EventType"),
                        AccessModeA = "O",
                        CurValueA = -1
                    };
                    // These defaults match the text processing type that DealWay starts with.
                    _eventType.EnumEntrysA = new ObservableCollection<object>()
                    {
                        new EnumEntryStr
                        {
                            Description = AppLocalizationService.GetLang("Lang_DirctOutput"),
                            DisplayName = AppLocalizationService.GetLang("Lang_DirctOutput"),
                            Value = ((int)ProcessMethod.DirectOutput).ToString(),//2
                        },
                        new EnumEntryStr
                        {
                            Description =  AppLocalizationService.GetLang("Lang_AssemblyOutput"),
                            DisplayName =  AppLocalizationService.GetLang("Lang_AssemblyOutput"),
                            Value = ((int)ProcessMethod.AssemblyOutput).ToString(),//3
                        },
                    };
                    _eventType.OnCurValueChanged += _eventType_OnCurValueChanged;
                    // Assigned after subscribing so the explanation is computed for the default.
                    // _eventType is already set, so any re-entrant EventType read returns this
                    // object.
                    _eventType.CurValueA = (int)ProcessMethod.DirectOutput;//2
                }
                return _eventType;
            }
        }

        /// <summary>
        /// Any event-type selection, including -1, updates StrExplain.
        /// </summary>
        private void _eventType_OnCurValueChanged(object sender, EventArgs e)
        {
            //修改StrExplain说明显示
            SetEventExplain();
        }

        #endregion
    }
}
