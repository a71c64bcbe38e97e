/*
 * One row of an AddList. It holds child items in EnumEntrys and offers a delete command. The
 * command calls Delete on every child that implements IDelete, then removes the row from its
 * parent AddList's EnumEntrysA. Both parameter-unit methods return 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Dorderix.Xml;
using Mvvm.Commands;
using System.Windows.Input;
using Apps.Interface;

namespace Apps.XmlParser.ParamTab
{
    public class SubData : NameValueItem
    {
        /// <summary>
        /// 枚举类型的解析 List
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<object> EnumEntrys;
        private DelegateCommand _DeleteCommand = null;

        public System.Collections.ObjectModel.ObservableCollection<object> EnumEntrysA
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

        public ICommand DeleteCommand
        {
            get
            {

                if (_DeleteCommand == null)
                    _DeleteCommand = new DelegateCommand(DeleteCommandCmdExecute);
                return _DeleteCommand;
            }
        }


        /// <summary>
        /// Does nothing unless the parent node is an AddList whose EnumEntrysA contains this row.
        /// Children are deleted before the row is removed from the list.
        /// </summary>
        protected virtual void DeleteCommandCmdExecute()
        {
            AddList item = parentNode as AddList;
            if (item != null && item.EnumEntrysA != null && item.EnumEntrysA.Contains(this))
            {
                if (EnumEntrys != null)
                {
                    foreach (var nd in EnumEntrys)
                    {
                        if (nd is IDelete)
                        {
                            (nd as IDelete).Delete();
                        }
                    }
                }

                item.EnumEntrysA.Remove(this);
            }
        }

        #region 参数

        public override int GetParamUnit()
        {

            return 0;
        }

        public override int SetParamUnit()
        {

            return 0;
        }
        #endregion

    }
}
