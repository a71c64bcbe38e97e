/*
 * A boolean parameter whose value is copied into IsDeleteSubscribeA on every item reached through
 * its trigger setters. Setting CurValueA walks TriggersA recursively to collect the target items,
 * sets their flag, then stores the value and notifies. Value converts the state to and from a bool
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorderix.Xml;
using Apps.Interface;
using Mvvm.Commands;
using VM.Controls;
using Apps.Localization;
using VM.Utility;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// check box 实现参数的互相禁用,应该说最终解析为boolean
    /// </summary>
    public class Expand : NameValueItem
    {
        /// <summary>
        /// 当前数值
        /// </summary>
        public bool CurValue = false;

        /// <summary>
        /// 得到当前数值
        /// </summary>
        public bool CurValueA
        {
            get
            {
                return CurValue;
            }
            set
            {
                //显示或不显示子参数
                List<NameValueItem> list = new List<NameValueItem>();
                // Targets are collected again on every set, before the new value is stored, even
                // when the value is unchanged.
                GetSubscribeItem(this, list);
                foreach (var item in list)
                {
                    item.IsDeleteSubscribeA = value;
                }

                CurValue = value;
                OnPropertyChanged("CurValueA");

            }
        }

        /// <summary>
        /// 获取订阅列表，禁用元素被放置到参数List中
        /// </summary>
        private void GetSubscribeItem(NameValueItem item, List<NameValueItem> paramList)
        {
            if (null == item || null == paramList) return;
            // Items without triggers add nothing and end this branch of the recursion.
            if (null == item.TriggersA || 0 == item.TriggersA.Count) return;

            foreach (var p in item.TriggersA)
            {
                ITrigger trig = p as ITrigger;
                if (trig != null)
                {

                    List<object> list = trig.GetSetters();
                    if (list != null && list.Count > 0)
                    {
                        foreach (var lp in list)
                        {

                            Setter setter = lp as Setter;
                            // For each setter target: an ISubInfo target is added itself, while
                            // for an ISubChild target only its NameValueItem sub-children are
                            // added. The walk then recurses into the target's own triggers, so
                            // nested subscribers are collected too; an item reached twice is added
                            // twice.
                            if (setter != null && setter.TargetObj != null)
                            {

                                if (setter.TargetObj is ISubInfo)
                                {
                                    paramList.Add(setter.TargetObj);
                                }
                                else
                                {
                                    //将订阅的列表也加入
                                    ISubChild isc = setter.TargetObj as ISubChild;
                                    if (isc != null)
                                    {
                                        // ToList takes a snapshot of SubChildren before looping
                                        // over it.
                                        foreach (var lp1 in isc.SubChildren.ToList())
                                        {
                                            NameValueItem nvitem = lp1 as NameValueItem;
                                            if (nvitem != null)
                                            {
                                                paramList.Add(nvitem);
                                            }
                                        }
                                    }

                                }

                                //递归
                                GetSubscribeItem(setter.TargetObj, paramList);
                            }
                        }
                    }

                }
            }
        }


        public override string Value
        {
            get
            {

                // Produces "True" or "False".
                return CurValueA.ToString();
            }

            set
            {
                // bool.Parse accepts "true" or "false" in any letter case and throws
                // FormatException for anything else.
                CurValueA = bool.Parse(value);
            }
        }
    }
}
