/*
 * Runs a set of Setters when several Conditions on parameter items hold together. For each
 * condition, OnTrigger reads the property from the item passed in, or from another item named
 * before a dot. It converts the condition's text with Trigger.GetValue to that property's type,
 * compares the two by their string forms, and combines the results through LogicCondition as and
 * or or. Init builds each setter's operation once the node has been read, and ReOnTrigger repeats
 * operations that report Working.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Dorderix.Xml;
using Apps.Interface;
using Apps.Localization;
using System.Xml;
using Apps.XmlParser.ParamTab;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 触发器: 与Trigger基本一致, 只是可以同时设置多个传值控件
    /// </summary>
    public class MultiTrigger : BaseNode, ITrigger, INotifyPropertyChanged
    {
        #region xml属性成员
        /// <summary>
        /// Empty or "and", in any letter case, requires every evaluated condition to match, and
        /// "or" needs one match. Any other text skips the comparisons, so the setters run unless a
        /// condition aborts first.
        /// </summary>
        public string LogicCondition;
        public ObservableCollection<object> Conditions;
        public ObservableCollection<object> Setters;
        #endregion

        #region notify
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string proName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(proName));
            }
        }
        #endregion

        #region 属性
        public ObservableCollection<object> ConditionsA
        {
            get { return Conditions; }
            set
            {
                Conditions = value;
                OnPropertyChanged("ConditionsA");
            }
        }
        public ObservableCollection<object> SettersA
        {
            get { return Setters; }
            set
            {
                Setters = value;
                OnPropertyChanged("SettersA");
            }
        }
        #endregion

        public List<object> GetSetters()
        {
            List<object> objs = new List<object>();
            if (Setters != null)
            {
                objs.AddRange(Setters);
            }
            return objs;
        }

        /// <summary>
        /// Setters must be non-null after base.Init and hold only Setter objects, since each one is
        /// cast and asked to create its operation.
        /// </summary>
        public override BaseNode Init(XmlNode node)
        {
            base.Init(node);
            if (Setters.Count > 0)
            {
                foreach (Setter setter in Setters)
                {
                    setter.CreatOperateInstance();
                }
            }
            return this;
        }

        /// <summary>
        /// Appends A to each condition's Property before comparing, so a dotted property such as
        /// X.Mode yields X.ModeA and only matches a name in that same dotted form.
        /// </summary>
        public bool CheckProperty(string proName)
        {
            if (Conditions != null)
            {
                foreach (Condition condition in Conditions)
                {
                    if (condition.Property + "A" == proName)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only setters whose operation exists and reports Working are re-run; Setters must be
        /// non-null.
        /// </summary>
        public void ReOnTrigger()
        {
            foreach (Setter setter in Setters)
            {
                if (setter.Operation != null)
                {
                    if (setter.Operation.Working)
                    {
                        setter.Operation.ReOperate();
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless obj is a NameValueItem and Conditions is non-null. When all checks
        /// pass, each setter gets obj as its only parameter and may throw out of this call.
        /// </summary>
        public void OnTrigger(object obj)
        {
            NameValueItem nameValueItem = obj as NameValueItem;
            if (nameValueItem == null) return;
            if (Conditions != null)
            {
                bool hasOr = false;
                foreach (Condition condition in Conditions)
                {
                    object OriginalValue = null;
                    if (condition != null)
                    {
                        // A property with one dot reads from another item; for example, Other.Mode
                        // reads ModeA of the item named Other. With no dot it reads from obj, and
                        // any other dot count leaves the value null.
                        string[] propertys = condition.Property.Split('.');
                        string otherNodeName = "";
                        if (propertys.Length == 2)
                        {
                            otherNodeName = propertys[0];
                            NameValueItem otherNameValueItem = GetNameValueItemByPropertyName(otherNodeName);
                            // A missing referenced item aborts the whole trigger, not only this
                            // condition.
                            if (otherNameValueItem == null)
                                return;
                            OriginalValue = otherNameValueItem.GetPropertyValueByName(propertys[1] + "A");
                        }
                        else if (propertys.Length == 1)
                        {
                            OriginalValue = nameValueItem.GetPropertyValueByName(condition.Property + "A");
                        }

                        object tValue = null;
                        // A null property value skips the condition, so it neither blocks an and
                        // nor satisfies an or. A null condition Value, or a type GetValue does not
                        // handle, aborts the trigger.
                        if (OriginalValue != null)
                        {
                            if (condition.Value != null)
                            {
                                Trigger.GetValue(ref tValue, OriginalValue, condition.Value);
                                if (tValue != null)
                                {
                                    // Comparison is by text after conversion; for example, Value
                                    // "TRUE" on a Boolean property becomes True, whose text
                                    // matches a property that is True.
                                    if (string.IsNullOrEmpty(LogicCondition) || LogicCondition.ToLower() == "and")
                                    {
                                        if (tValue.ToString() != OriginalValue.ToString())
                                        {
                                            return;
                                        }
                                    }
                                    else if (!string.IsNullOrEmpty(LogicCondition) && LogicCondition.ToLower() == "or")
                                    {
                                        if (tValue.ToString() == OriginalValue.ToString())
                                        {
                                            hasOr = true;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    return;
                                }
                            }
                            else return;
                        }
                    }
                }

                // In or mode with no matching condition the setters do not run; this also covers a
                // list in which every condition was skipped.
                if (!string.IsNullOrEmpty(LogicCondition) && LogicCondition.ToLower() == "or" && !hasOr)
                {
                    return;
                }
                foreach (Setter setter in Setters)
                {
                    setter.Operate(new object[] { obj }, true);
                }
            }
        }

        /// <summary>
        /// NameValueItem 相同父节点
        /// </summary>
        private NameValueItem GetNameValueItemByPropertyName(string nodeName)
        {
            if (string.IsNullOrWhiteSpace(nodeName))
                return null;
            BaseNode b = null;
            // Looks the name up across the whole AlgorithmTabRoot when this node sits under one,
            // and otherwise only in the enclosing Tab. A blank name, no match, or a match that is
            // not a NameValueItem gives null.
            AlgorithmTabRoot root = this.GetTopBaseNode() as AlgorithmTabRoot;
            if (root != null)
            {
                b = root.FindBaseNodeByName(nodeName);
            }
            else
            {
                Tab t = GetParentNode<Tab>();
                b = t?.FindBaseNodeByName(nodeName);
            }
            if (b != null)
            {
                return b as NameValueItem;
            }
            return null;
        }


    }
}
