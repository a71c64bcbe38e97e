/*
 * Parameter item that is either edited directly or subscribed to another module's output. The
 * chosen mode is stored in the module's UserData under "@" + ComName as UTF-8 boolean text. IsSubA
 * restores that mode on its first read, and SetInit makes it read again and drops the cached
 * selector. SubData lazily builds a read-only ButtonSelecter. Opening it lists candidates filtered
 * by ComType, a CurValue trigger writes the binding, and an initer reads the binding back.
 * Unsubscribing, or hiding the item where allowed, clears the binding and reloads the value from
 * the module. ValueChangedCommand writes edited values.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Mvvm.Commands;
using VMControls.Interface;
using Apps.Localization;
using System;

namespace Apps.XmlParser.ParamTab
{
    public class ValueBase : NameValueItem, ISubInfo,IGroupRunParam
    {
        /// <summary>
        /// True once the subscription mode has been read from UserData, including after a failed
        /// read. Reset by SetInit.
        /// </summary>
        private bool isInit;
        private bool IsSub = false;
        private ButtonSelecter _SubData = null;
        /// <summary>
        /// The getter runs InitIsSub first, so the first read reflects the stored mode rather than
        /// the default false.
        /// </summary>
        public bool IsSubA
        {
            get
            {
                InitIsSub();
            
                return IsSub;
            }
            // Setting the current mode does nothing. Otherwise the switch is logged. When a module
            // is found, subscribing runs SubData's first initer to load the existing binding, and
            // unsubscribing clears any binding and reloads the value. The new mode is then saved
            // to UserData. Exceptions are logged, and the change is still notified.
            set
            {
                if (IsSub != value)
                {
                    IsSub = value;

                    if (IsSub)
                    {
                        logManager?.LogCreate("信息", string.Format(@"{0}", AppLocalizationService.GetLang("Lang_SwitchSubscribe")), true);
                    }
                    else
                    {
                        logManager?.LogCreate("信息", string.Format(@"{0}", AppLocalizationService.GetLang("Lang_SwitchEdit")), true);
                    }

                    try
                    {
                       var vmModule = GetVmModule();
                       if (vmModule != null)
                        {
                            if (IsSub)
                            {
                                (this.SubData.InitersA[0] as Setter).Operate(new object[] { this.SubData },false);
                            }
                            else
                            {
                                if (_SubData != null && !string.IsNullOrEmpty(_SubData.CurValueA))
                                {
                                    _SubData.CurValueA = null;
                                    // IsGetFromModule is held true only for the duration of this
                                    // GetParamUnit reload and reset right after.
                                    IsGetFromModule = true;
                                    GetParamUnit();
                                    IsGetFromModule = false;
                                }
                            }
                            // Stores "True" or "False" under the same key that InitIsSub reads
                            // back.
                            vmModule.UserData["@" + ComName] = Dorderix.Util.StringUtil.UTF8GetBytesPadZero(IsSub.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.LogHelper.Error(ex.Message);
                    }

                    OnPropertyChanged("IsSubA");
                }
            }
        }
        /// <summary>
        /// Runs once per init cycle. A missing key, text that is not a boolean, or an exception
        /// leaves IsSub unchanged. A parsed value is applied through IsSubA, so the setter's
        /// logging, binding load and save run too. isInit is set even after a failure, so nothing
        /// is retried until SetInit.
        /// </summary>
        private void InitIsSub()
        {
            if (!isInit)
            {
                try
                {
                    var vmModule = GetVmModule();
                    if (vmModule != null)
                    {
                        var v = vmModule.UserData["@" + ComName];
                        if (v != null)
                        {
                            var sstr = Dorderix.Util.StringUtil.UTF8GetString(v);
                            bool sb = false;
                            if (bool.TryParse(sstr, out sb))
                            {
                                IsSubA = sb;
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    Log.LogHelper.Error(ex.Message);
                }
                isInit = true;
            }
        }
        /// <summary>
        /// Makes the next IsSubA read reload the stored mode, and makes the next SubData read
        /// rebuild the selector.
        /// </summary>
        public void SetInit()
        {
            isInit = false;
            _SubData = null;
        }
        DelegateCommand _TypeChangeCommand = null;

        public System.Windows.Input.ICommand TypeChangeCommand
        {
            get { return _TypeChangeCommand ?? (_TypeChangeCommand = new DelegateCommand(TypeChangeExecute)); }
        }
        void TypeChangeExecute()
        {
        }

        /// <summary>
        /// Type filter passed to the drop-open candidate lookup and to DelModuleParamBinding.
        /// Defaults to "int" and can be overridden.
        /// </summary>
        public virtual string ComType { get; set; } = "int";

        /// <summary>
        /// The first read builds the selector. A drop-open setter fetches candidates of ComType
        /// into EnumEntrys. A trigger on CurValue runs the bind setter with ComName, and an initer
        /// reads the binding into CurValue. Parent links connect setter, trigger, selector and this
        /// item. The current binding is then copied in without firing triggers, so the bind setter
        /// does not run again. If the item is subscribed but the binding is empty, the binding for
        /// ComName and ComType is deleted.
        /// </summary>
        public ButtonSelecter SubData
        {
            get
            {
                if (_SubData == null)
                {
                    _SubData = new ButtonSelecter();
                    _SubData.ReadOnlyA = true;
                    _SubData.DropOpenSetter = new Setter() { TargetName = "EnumEntrys", OperationName = "GetFrontFilterTreeOperation", OperationParams = ComType };
                    _SubData.DropOpenSetter.SetParentNode(_SubData);

                    _SubData.Triggers = new ObservableCollection<object>();
                    Trigger t = new Trigger() { Property = "CurValue" };
                    Setter s = new Setter() { OperationName = "SetModuleParamBindOperation", OperationParams = ComName};
                    s.CreatOperateInstance();

                    t.Setters = new ObservableCollection<object>();
                    t.Setters.Add(s);
                    s.SetParentNode(t);

                    _SubData.Triggers.Add(t);
                    t.SetParentNode(_SubData);

                    _SubData.Initers = new ObservableCollection<object>();
                    Setter s2 = new Setter() { TargetName = "CurValue", OperationName = "GetModuleParamBindOperation", OperationParams = ComName };
                    s2.CreatOperateInstance();

                    _SubData.Initers.Add(s2);
                    _SubData.SetParentNode(this);

                    var vmModule = GetVmModule();
                    if(vmModule != null)
                    {
                        string value = vmModule.ParamSubManager.GetModuleParamBinding(ComName);
                        _SubData.SetPropertyValueByNameNotrigger("CurValueA", value);
                        if (IsSub && string.IsNullOrEmpty(value)) // 修复存储缺陷导致的bug
                        {
                            vmModule.ParamSubManager.DelModuleParamBinding(ComName, ComType);
                        }
                    }
                }
                else // 添加对退订后存在残留无效订阅的处理 20220615
                {
                    // Later reads check the cached value. Its first space-separated token is
                    // parsed as an integer ID. Only for ID 13000, the module with that ID is
                    // looked up in the solution. If none of that module's outputs has a
                    // ModulePathName contained in the value, the subscription is cleared. Other
                    // IDs are left as they are.
                    var curValue = _SubData.CurValueA;
                    if (!string.IsNullOrEmpty(curValue))
                    {
                        var names = curValue.Split(' ');
                        if (names.Length > 0)
                        {
                            var name = names[0];
                            int nId = int.Parse(name);
                            if (nId == 13000)
                            {
                                var module = (VM.Core.VmSolution.Instance as VM.Core.VmModuleSet).Modules.FirstOrDefault(x => x.ID == nId);
                                if (module != null)
                                {
                                    var io = module.Outputs.FirstOrDefault(x => curValue.Contains(x.ModulePathName));
                                    if (io == null)// 订阅无效
                                    {
                                        _SubData.CurValueA = null;
                                    }
                                }
                            }
                        }

                    }
                }
                return _SubData;
            }
        }

        /// <summary>
        /// Setting the same visibility does nothing. Hiding the item clears any subscription and
        /// reloads the value from the module, but only when deletion is allowed.
        /// </summary>
        public override bool CustomVisibleA
        {
            get
            {
                return this.CustomVisible;
            }
            set
            {
                if (this.CustomVisible != value)
                {
                    base.CustomVisible = value;

                    bool deleteSubscribe = true;
                    Category category;
                    // Deletion needs the parent Category's IsDeleteSubscribeA and then this item's
                    // own flag. Without a Category parent, deletion is always allowed.
                    if ((category = this.parentNode as Category) != null)
                    {
                        deleteSubscribe = category.IsDeleteSubscribeA;
                        if (deleteSubscribe)
                        {
                            deleteSubscribe = this.IsDeleteSubscribeA;
                        }
                    }
                    if (!base.CustomVisible && deleteSubscribe)
                    {
                        if (_SubData != null && !string.IsNullOrEmpty(_SubData.CurValueA))
                        {
                            _SubData.CurValueA = null;
                            this.IsGetFromModule = true;
                            this.GetParamUnit();
                            this.IsGetFromModule = false;
                        }
                    }
                    this.OnPropertyChanged("CustomVisibleA");
                }
            }
        }

        public System.Windows.Input.ICommand ValueChangedCommand
        {
            get { return this._ValueChangedCommand ?? (this._ValueChangedCommand = new DelegateCommand(this.ValueChangedCmdExecute)); }
        }

        DelegateCommand _ValueChangedCommand = null;
        /// <summary>
        /// Default change test: a write is due when Value differs from OldValue. Subclasses can
        /// override it.
        /// </summary>
        protected virtual bool CheckBeforSet()
        {
            return OldValue != Value;
        }
        /// <summary>
        /// When the parent is an ISubChild, such as a range holder, the write goes through the
        /// SetParamUnit overload that takes that parent. OldValue is updated and PreExecuteRun is
        /// called only when nRet is non-negative, so a failed write is tried again on the next
        /// change.
        /// </summary>
        protected virtual void ValueChangedCmdExecute()
        {
            if (IsUnConnect())
            {
                return;
            }
            if (CheckBeforSet())
            {
                int nRet = 0;
                ISubChild subChild;
                if ((subChild = GetParentNode() as ISubChild) != null)
                {
                    nRet = SetParamUnit(subChild as NameValueItem);
                }
                else
                {
                    nRet = SetParamUnit();
                }

                if (nRet >= 0)
                {
                    OldValue = Value;
                    PreExecuteRun();
                }
            }
        }

        /// <summary>
        /// Both group-run display hooks return null for this item.
        /// </summary>
        string IGroupRunParam.DisplayForGroupType => null;

        IDecorate IGroupRunParam.SupportDisplayForGroupData() => null;
    }
}
