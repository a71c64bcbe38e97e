/*
 * Backs the drop-down that links an output parameter to an input parameter of the same value type
 * in the same event. Opening the drop-down rebuilds the choices. Picking an input records the
 * relation on the owning event and stores the input's raw name in CurValueA. Picking a none entry
 * deletes the relation and clears the value. Each value change calls back into the owning
 * ParamObject, and ReceiveByte later reads this value to decide where each output gets its data.
 */
using GateWay.Data.Common;
using Apps.Localization;
using Mvvm.Commands;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace GateWayFramework
{
    public class RelationSelector : GateWay.Data.NotifyPropertyChangedBaseNode
    {
        private const int MaxLength = 32;
        private bool isDropDownOpen;
        private ParamObject paramObject;

        /// <summary>
        /// An empty value means no relation; ReceiveByte sends this as an invalid data source.
        /// </summary>
        public string CurValue = "";
        private bool readOnly = false;
        private ICommand _dropDownCommand = null;
        private DelegateCommand<ObjectEventArgs> _clickCommand = null;

        public int LengthA
        {
            get
            {
                return MaxLength;
            }
        }

        public string CurValueA
        {
            get
            {
                return CurValue;
            }
            set
            {
                if (CurValue != value)
                {
                    CurValue = value;
                    OnPropertyChanged("CurValueA");
                    // Lets the owning parameter react to the new link; nothing happens when no
                    // parent ParamObject is found.
                    CurrParamObject?.ValueChangeExecute();
                }
            }
        }

        public bool IsDropDownOpen
        {
            get
            {
                return isDropDownOpen;
            }
            set
            {
                if (isDropDownOpen != value)
                {
                    isDropDownOpen = value;
                    OnPropertyChanged("IsDropDownOpen");
                }
            }
        }

        public ParamObject CurrParamObject
        {
            get
            {
                // The parent lookup is repeated until it finds one, and the result is then cached.
                if (paramObject == null)
                {
                    paramObject = GetParentNode<ParamObject>();
                }
                return paramObject;
            }
        }

        public bool ReadOnlyA
        {
            get
            {
                return readOnly;
            }
            set
            {
                readOnly = value;
                OnPropertyChanged("ReadOnlyA");
            }
        }

        /// <summary>
        /// Rebuilt on every read. The none entry always comes first, followed by inputs whose value
        /// type matches this parameter's exactly. Each entry shows the localized name and keeps the
        /// input object in HolderTarget.
        /// </summary>
        public object EnumEntrysA
        {
            get
            {
                List<SubTreeNode> entries = new List<SubTreeNode>();
                SubTreeNode noneNode = new SubTreeNode();
                noneNode.DisplayNameA = AppLocalizationService.GetLang("RunParam_None");
                entries.Add(noneNode);
                if (CurrParamObject != null)
                {
                    EventDataItem eventItem = CurrParamObject.GetParentNode<EventDataItem>();
                    if (eventItem != null)
                    {
                        foreach (ParamObject inputParam in eventItem.InputParams)
                        {
                            if (inputParam.ValueTypeA.Equals(CurrParamObject.ValueTypeA))
                            {
                                SubTreeNode node = new SubTreeNode();
                                node.DisplayNameA = AppLocalizationService.GetLang(inputParam.NameA);
                                node.HolderTarget = inputParam;
                                entries.Add(node);
                            }
                        }
                    }
                }
                return entries;
            }
        }

        public ICommand DropDownCommand
        {
            get
            {
                return _dropDownCommand ?? (_dropDownCommand = new DelegateCommand(new Action(DropDownCommandCmdExecute)));
            }
        }

        /// <summary>
        /// Announcing EnumEntrysA makes bound views read it again, so the choices reflect the
        /// current inputs when the drop-down opens.
        /// </summary>
        private void DropDownCommandCmdExecute()
        {
            OnPropertyChanged("EnumEntrysA");
        }

        public ICommand ClickCommand
        {
            get
            {
                return _clickCommand ?? (_clickCommand = new DelegateCommand<ObjectEventArgs>(new Action<ObjectEventArgs>(ClickCommandCmdExecute)));
            }
        }

        private void ClickCommandCmdExecute(ObjectEventArgs e)
        {
            string displayName = (e.Param as SubTreeNode).DisplayNameA;
            // Clearing is decided by display text: the none entry's own text, or a none label in
            // either language.
            if (displayName == AppLocalizationService.GetLang("RunParam_None") || displayName == "无" || displayName.ToLower() == "none" || displayName == "订阅通讯输入" || displayName == "Subscription communication input")
            {
                DeleteRelation();
                IsDropDownOpen = false;
            }
            else
            {
                // Only output parameters can be linked. For an input parameter, a pick just closes
                // the drop-down.
                if (!CurrParamObject.IsInput)
                {
                    ParamObject target = (e.Param as SubTreeNode).HolderTarget as ParamObject;
                    if (target != null)
                    {
                        CurrParamObject.CurEventDataItem.AddRelation(CurrParamObject.NameA, target.NameA);
                        // Stores the raw NameA rather than the displayed text, because ReceiveByte
                        // matches relations by NameA.
                        CurValueA = target.NameA;
                    }
                }
                IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// Removes the relation kept under this parameter's name, then clears the value, which also
        /// runs the parent's value-change handling.
        /// </summary>
        public void DeleteRelation()
        {
            CurrParamObject.CurEventDataItem.DeleteRelation(CurrParamObject.NameA);
            CurValueA = "";
        }
    }
}
