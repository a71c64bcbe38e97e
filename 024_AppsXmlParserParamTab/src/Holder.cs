/*
 * A tree node that groups output entries for an output-selection tree. Its children in EnumEntrysA
 * are IOutputTree items such as other Holders or DynamicIO. When it has children, OutputEnabled
 * and CheckEnabled are computed from them, and setting either value pushes it down to the
 * children. Change notifications climb the ParentTree chain. While DynamicIO.overRun is set,
 * turning outputs on is refused with an error message. A Holder with no children keeps its own
 * flags, and these read as false when it has no parent.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Dorderix.Xml;
using System.Runtime.CompilerServices;
using Apps.Interface;
using VM.Controls;
using Apps.Localization;

namespace Apps.XmlParser.ParamTab
{
    public class Holder : IOutputTree, IPropertyChanged, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// 树目录节点显示的名称
        /// </summary>
        private string _DisplayName;

        /// <summary>
        /// 树目录节点显示的名称
        /// </summary>
        public string DisplayNameA
        {
            get
            {
                return _DisplayName;
            }
            set
            {
                _DisplayName = value;
            }
        }

        /// <summary>
        /// 树目录节点名称 同DisplayNameA
        /// </summary>
        public string Name
        {
            get
            {

                return DisplayNameA;
            }
        }

        private object _HolderTarget;

        public object HolderTarget
        {
            get
            {
                return _HolderTarget;
            }
            set
            {
                _HolderTarget = value;
            }
        }

        private IOutputTree _parentTree;
        public IOutputTree ParentTree
        {
            get
            {
                return _parentTree;
            }
            set
            {
                _parentTree = value;
            }
        }

        protected ObservableCollection<object> EnumEntrys = new ObservableCollection<object>();

        public virtual ObservableCollection<object> EnumEntrysA
        {
            get
            {
                return EnumEntrys;
            }
            set
            {
                // No change notification is raised.
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;
                }
            }
        }


        /// <summary>
        /// Climbs the tree: the parent raises the event, then repeats for its own parent. With two
        /// ancestors, both get the notification.
        /// </summary>
        public void OnPropertyChangedParentTree(string name)
        {
            if (ParentTree != null)
            {
                ParentTree.OnPropertyChanged(name);
                ParentTree.OnPropertyChangedParentTree(name);
            }
        }

        /// <summary>
        /// Returns false as soon as any item, or any item nested under a child Holder, is disabled.
        /// An empty collection gives true.
        /// </summary>
        public bool OutputNeedAdd(ObservableCollection<object> collection)
        {
            foreach (var item in collection)
            {
                if (!(item as IOutputTree).OutputEnabled)
                {
                    return false;
                }

                if (item is Holder)
                {
                    if (!OutputNeedAdd((item as Holder).EnumEntrysA))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        //控制是否允许在输出窗显示变量
        private bool outputEnabled;

        public bool OutputEnabled
        {
            get
            {
                if (EnumEntrysA.Count == 0)
                {
                    // A Holder with no children uses its stored flag, but reads as false while it
                    // has no parent.
                    return ParentTree != null ? outputEnabled : false;
                }
                else
                {
                    // With children, it is true if any child is enabled.
                    return EnumEntrysA.Any(p => (p as IOutputTree).OutputEnabled == true);
                }
            }
            set
            {

                if (EnumEntrysA.Count == 0)
                {
                    outputEnabled = value;
                    OnPropertyChanged("OutputEnabled");
                    OnPropertyChangedParentTree("OutputEnabled");
                }
                var lists = EnumEntrysA.OfType<IOutputTree>().ToList();
                foreach (var subItem in lists)
                {
                    if (subItem is DynamicIO)
                    {
                        // When the limit is exceeded and value is true, a message is shown and the
                        // loop stops. Children earlier in the list keep the new value and later
                        // ones are left as they were. Setting false is never blocked.
                        if (DynamicIO.overRun && value == true)
                        {
                            ///超限时，禁止所有勾选的操作
                            DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_SetCnfg"), AppLocalizationService.GetLang("超限"), MessageIcons.Error, false);
                            break;
                        }
                    }
                    if (subItem is Holder)
                    {
                        // A Holder child is blocked only if it directly contains a DynamicIO.
                        if (((subItem as Holder).EnumEntrysA.FirstOrDefault(p => p is DynamicIO)) != null)
                        {
                            if (DynamicIO.overRun && value == true)
                            {
                                ///超限时，禁止所有勾选的操作
                                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_SetCnfg"), AppLocalizationService.GetLang("超限"), MessageIcons.Error, false);
                                break;
                            }
                        }
                    }
                    subItem.OutputEnabled = value;
                    OnPropertyChanged("OutputEnabled");
                    OnPropertyChangedParentTree("OutputEnabled");
                }
            }
        }

        /// <summary>
        /// Nullable: null means the children are mixed.
        /// </summary>
        private bool? checkEnabled = false;
        public bool? CheckEnabled
        {
            get
            {
                if (EnumEntrysA.Count == 0)
                {
                    return ParentTree == null ? (bool?)false : checkEnabled;
                }
                else
                {
                    // Example: children false and true give null; all false give false; all true
                    // give true.
                    if (EnumEntrysA.All(p => (p as IOutputTree).CheckEnabled == false))
                    {
                        return false;
                    }
                    else if (EnumEntrysA.All(p => (p as IOutputTree).CheckEnabled == true))
                    {
                        return true;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            set
            {
                
                if (EnumEntrysA.Count == 0)
                {
                    checkEnabled = value;
                    // A null value counts as false for OutputEnabled.
                    OutputEnabled = value == true ? true : false;
                    OnPropertyChanged("CheckEnabled");
                    OnPropertyChangedParentTree("CheckEnabled");
                }

                var lists = EnumEntrysA.OfType<IOutputTree>().ToList();
                foreach (var subItem in lists)
                {
                    if (subItem is DynamicIO)
                    {
                        // DynamicIO children only get OutputEnabled set.
                        if (!DynamicIO.overRun || value.Equals(false))
                        {
                            subItem.OutputEnabled = value == true ? true : false;
                            OnPropertyChanged("CheckEnabled");
                            OnPropertyChangedParentTree("CheckEnabled");
                        }
                        else if (DynamicIO.overRun)
                        {
                            ///超限时，禁止所有勾选的操作
                            DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_SetCnfg"), AppLocalizationService.GetLang("超限"), MessageIcons.Error, false);
                            // The first DynamicIO met while over the limit ends the whole setter.
                            // Children handled before it keep the new value.
                            return;
                        }
                    }
                    else
                    {
                        // Other children get CheckEnabled, which recurses into their own children,
                        // and then OutputEnabled.
                        subItem.CheckEnabled = value;
                        subItem.OutputEnabled = value == true ? true : false;
                        OnPropertyChanged("CheckEnabled");
                        OnPropertyChangedParentTree("CheckEnabled");
                    }

                }

            }
        }

        public static string NullName = "RunParam_None";
    }
}
