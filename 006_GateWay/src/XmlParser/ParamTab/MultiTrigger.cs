/*
 * A trigger rule whose several conditions are combined by LogicCondition ("and" when empty, or
 * "or") before its setters run. Init creates each setter's operation after base loading.
 * CheckProperty says whether a changed property name concerns any condition. OnTrigger evaluates
 * the conditions against the changed item or a named item in the same Tab, then runs the setters.
 * ReOnTrigger repeats the operations still marked as working.
 */
using Dorderix.Xml;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace GateWay.XmlParser.ParamTab
{
    public class MultiTrigger : BaseNode, INotifyPropertyChanged, ITrigger
    {
        /// <summary>
        /// Compared case-insensitively; any text other than "and" or "or" matches neither branch in
        /// OnTrigger.
        /// </summary>
        public string LogicCondition;
        public ObservableCollection<object> Conditions;
        public ObservableCollection<object> Setters;
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string proName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(proName));
            }
        }
        //设置属性
        public ObservableCollection<object> ConditionsA
        {
            get { return Conditions; }
            set
            {
                Conditions = value;
                OnPropertyChanged("ConditionsA");
            }
        }
        //设置属性
        public ObservableCollection<object> SettersA
        {
            get { return Setters; }
            set
            {
                Setters = value;
                OnPropertyChanged("SettersA");
            }
        }
        #region
        /// <summary>
        /// Returns a new list, empty when Setters is null, so callers cannot change Setters through
        /// it.
        /// </summary>
        public List<object> GetSetters()
        {

            List<object> objects = new List<object>();
            if (Setters != null)
            {
                objects.AddRange(Setters);
            }
            return objects;
        }
        #endregion
        public override BaseNode Init(System.Xml.XmlNode node)
        {
            // Operations are created only after base.Init has filled Setters from the node.
            base.Init(node);
            //加载 Setters 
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
        /// Condition properties are compared with "A" appended because change names use the
        /// A-suffixed wrappers, so "Mode" matches "ModeA".
        /// </summary>
        public bool CheckProperty(string proName)
        {
            if (Conditions != null)
            {
                foreach (Condition condition in Conditions)
                {
                    if (condition.Property + "A" == proName) return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Only operations whose Working flag is set are run again.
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
        /// Ignores anything that is not a NameValueItem; when Conditions is null, no setter runs
        /// either.
        /// </summary>
        public void OnTrigger(object obj)
        {
            NameValueItem tempitem = obj as NameValueItem;
            if (tempitem == null) return;
            if (Conditions != null)
            {
                bool orCondition = false;
                foreach (Condition condition in Conditions)
                {
                    object value = null;
                    if (condition != null)
                    {
                        // "Other.Prop" reads PropA from the item named Other in the parent Tab,
                        // and a missing item ends the whole trigger; a plain "Prop" reads from the
                        // changed item; three or more parts leave value null.
                        string[] strconditions = condition.Property.Split('.');
                        string Nodename = string.Empty;
                        if (2 == strconditions.Length)
                        {
                            Nodename = strconditions[0];
                            var nameValueItem = GetNameValueItemByPropertyName(Nodename);
                            if (nameValueItem == null)
                                return;
                            else
                                value = nameValueItem.GetPropertyValueByName(strconditions[1] + "A");
                        }
                        else if (1 == strconditions.Length)
                        {
                            value = tempitem.GetPropertyValueByName(condition.Property + "A");
                        }
                        object tvalue = null;
                        // A null value skips the condition: it neither fails "and" nor satisfies
                        // "or".
                        if (value != null)
                        {
                            //get Comparison 
                            if (condition.Value != null)
                            {
                                // The condition text is converted to the value's type, and both
                                // sides are compared as printed text, so an int 3 matches "3"; a
                                // missing condition value or a null conversion ends the trigger.
                                Trigger.GetValue(ref tvalue, value, condition.Value);

                                if (tvalue != null)
                                {
                                    // With "and", the first mismatch returns, so the setters run
                                    // only when every evaluated condition matched, including when
                                    // all were skipped.
                                    if (string.IsNullOrEmpty(LogicCondition) || LogicCondition.ToLower() == "and")
                                    {
                                        if (tvalue.ToString() != value.ToString())
                                        {
                                            return;
                                        }
                                    }
                                    else if (!string.IsNullOrEmpty(LogicCondition) && LogicCondition.ToLower() == "or")
                                    {
                                        // With "or", the first match stops the loop.
                                        if (tvalue.ToString() == value.ToString())
                                        {
                                            orCondition = true;
                                            break;
                                        }
                                    }
                                }
                                else
                                    return;
                            }
                            else
                                return;
                        }
                    }
                }
                // "or" with no match stops here; other LogicCondition texts fall through and run
                // the setters.
                if (!string.IsNullOrEmpty(LogicCondition) && LogicCondition.ToLower() == "or" && !orCondition)
                {
                    return;
                }
                // Each setter receives the changed item, and passing true lets setter failures
                // propagate to the caller.
                foreach (Setter setter in Setters)
                {
                    setter.Operate(new object[] { obj }, true);
                }
            }
        }
        //根据属性serachName(name),查找符合条件的NameValueItem 控件
        private NameValueItem GetNameValueItemByPropertyName(string nodeName)
        {
            // Looks the name up in the enclosing Tab's name index, which InitCollection fills, so
            // nothing is found before that has run.
            if (string.IsNullOrWhiteSpace(nodeName)) return null;
            Tab parentNode = GetParentNode<Tab>();
            BaseNode node = parentNode.FindBaseNodeByName(nodeName);
            if (node != null)
            {
                return node as NameValueItem;
            }
            else
                return null;
        }
    }
}
