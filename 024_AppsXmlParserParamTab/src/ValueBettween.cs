/*
 * Range parameter made of two child items, start then end, which a subclass supplies through
 * GetSubChildren. Visibility is passed to every child. Reading and writing the parameter unit
 * handle only the first two children, in order, and stop at the first one that returns -1. For
 * group runs, GetAllData and SetAllData move both ends through a ValueBettweenStore whose start
 * and end are filled and used by virtual hooks.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using Dorderix.Xml;
using Mvvm.Commands;
using VMControls.Interface;

namespace Apps.XmlParser.ParamTab
{
    public partial class ValueBettween : NameValueItem, ISubChild, ISubInfoCollection,IGroupRunParam,IGroupRunParamWithMultiParams
    {
        /// <summary>
        /// Passes the new visibility to each NameValueItem child through its own CustomVisibleA
        /// setter, so both ends show or hide together.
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
                    this.CustomVisible = value;
                    foreach (var item in this.SubChildren.OfType<NameValueItem>())
                    {
                        item.CustomVisibleA = value;
                    }
                    this.OnPropertyChanged("CustomVisibleA");
                }

            }
        }

        /// <summary>
        /// Calls GetSubChildren on every access. The base returns null, which makes GetParamUnit
        /// and SetParamUnit return 0 without doing anything.
        /// </summary>
        public IList<object> SubChildren
        {
            get
            {
                return GetSubChildren();
            }
        }


        /// <summary>
        /// Needs at least two children and reads only indices 0 and 1, skipping entries that are
        /// not NameValueItem. When the source is an IVmModuleSet and Name starts with "%", each
        /// child reads through the overload that is given this range. A -1 from the start child
        /// stops the loop before the end is read, copies the child's state and returns -1.
        /// Otherwise the result is 0.
        /// </summary>
        public override int GetParamUnit()
        {
            NameValueItem subItem = null;
            if (SubChildren!=null&& SubChildren.Count > 1)
            {
               
                bool isUiControl = ParamsSource is VMControls.Interface.IVmModuleSet && Name.StartsWith("%");
                for (int i = 0; i < 2; i++)
                {
                    subItem = SubChildren[i] as NameValueItem;
                    if (subItem != null)
                    {
                        int ret = 0;
                        if (isUiControl)
                        {
                            ret = subItem.GetParamUnit(this);
                        }
                        else
                        {
                            ret = subItem.GetParamUnit();
                        }
                        if (ret == -1)
                        {
                            SetChildState(subItem.MyItemState);
                            return ret;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// MyItemState is reset to None first, so a success leaves no earlier error state. Then
        /// start and end are written in that order.
        /// </summary>
        public override int SetParamUnit()
        {
            NameValueItem subItem = null;
            MyItemState = Apps.Data.ItemState.None;
            if (SubChildren!=null && SubChildren.Count > 1)
            {
               
                for (int i = 0; i < 2; i++)
                {
                    subItem = SubChildren[i] as NameValueItem;
                    if (subItem != null)
                    {
                        int ret = subItem.SetParamUnit();
                        if (ret == -1)
                        {
                            SetChildState(subItem.MyItemState);
                            return ret;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// A None state is not copied, so the state keeps its current value.
        /// </summary>
        private void SetChildState(Apps.Data.ItemState itemState)
        {
            if (itemState != Apps.Data.ItemState.None)
                MyItemState = itemState;
        }
        string IGroupRunParam.DisplayForGroupType => null;

        IDecorate IGroupRunParam.SupportDisplayForGroupData() => null;

        internal class ValueBettweenStore
        {
            public object start;
            public object end;
        }

        internal virtual void SetValueToStore(ValueBettweenStore valueBettweenStore)
        {
        }
        internal virtual void GetValueToStore(ValueBettweenStore valueBettweenStore)
        {
        }

        /// <summary>
        /// Refreshes both ends with GetParamValue, then lets the subclass copy them into the store.
        /// With the base hooks, start and end stay null.
        /// </summary>
        object IGroupRunParamWithMultiParams.GetAllData()
        {
            ValueBettweenStore valueBettweenStore = new ValueBettweenStore();
            this.GetParamValue();
            this.SetValueToStore(valueBettweenStore);

            return valueBettweenStore;
        }

        /// <summary>
        /// Data of any other type is ignored. After the subclass hook runs, start and end are
        /// written as text to the first and second children, matched by their Name.
        /// </summary>
        void IGroupRunParamWithMultiParams.SetAllData(object data)
        {
            if (data is ValueBettweenStore valueBettweenStore)
            {
                this.GetValueToStore(valueBettweenStore);
                InnerSetStringParamValue((this.SubChildren[0] as NameValueItem).Name, valueBettweenStore.start.ToString());
                InnerSetStringParamValue((this.SubChildren[1] as NameValueItem).Name, valueBettweenStore.end.ToString());
            }
        }

        void IGroupRunParamWithMultiParams.Clear()
        {
           
        }

        /// <summary>The two ends of the range, start then end; each subclass gives its items.</summary>
        public virtual IList<object> GetSubChildren()
        {
            return null;
        }

        /// <summary>
        /// Returns the first child whose Name matches, or null when there are no children or no
        /// match.
        /// </summary>
        public NameValueItem GetChildByName(string name)
        {
            return SubChildren?.OfType<NameValueItem>().FirstOrDefault(p => p.Name == name);
        }
    }
}
