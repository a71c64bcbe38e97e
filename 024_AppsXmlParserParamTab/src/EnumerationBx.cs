/*
 * An enumeration item that mirrors a module parameter. GetParamUnit reads the '$'-separated reply,
 * shows only the entries whose values appear in it and selects the first piece.
 * SelectedChangedCmdExecute writes the user's choice back and calls PreExecuteRun. The flag
 * isTriggerSelectChange links the two, muting the selection command while a read updates the
 * selection.
 */
using Apps.Data;
using Apps.Log;
using Mvvm.Commands;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using VM.Controls;
using VM.Core;
using VM.PlatformSDKCS;

namespace Apps.XmlParser.ParamTab
{
    public class EnumerationBx : Enumeration
    {
        /// <summary>
        /// 获取算法参数值
        /// </summary>
        /// <returns></returns>
        public override int GetParamUnit()
        {
            // State is reset to Normal before every read. A failed read sets Error and returns -1,
            // and a missing module also returns -1.
            MyItemState = ItemState.Normal;

            VmModule module = GetVmModule();
            if (module != null)
            {
                string paramValue = string.Empty;

                try
                {
                    VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mModuleManager.GetParamValue(module.ID, Name, ref paramValue, false);
                }
                catch (Exception)
                {
                    MyItemState = ItemState.Error;
                    return -1;
                }

                string[] strInfoList = paramValue.Split('$');

                if (strInfoList.Length >= 1)
                {

                    // The update runs synchronously on the UI dispatcher. Exceptions inside it,
                    // such as a non-numeric first piece, are swallowed, and the finally block
                    // re-enables the selection command either way.
                    try
                    {
                        ((GateWayCommonLib.CurrentUIHelper.Instance)).Dispatcher.Invoke(new Action(() =>
                        {
                            // 关闭触发事件
                            isTriggerSelectChange = false;
                            int tmpValue;
                            // "NULL" hides every entry and selects -1.
                            if (strInfoList[0] == "NULL")
                            {
                                strInfoList[0] = "-1";
                                for (int a = EnumEntrys.Count - 1; a >= 0; a--)
                                {
                                    (EnumEntrys[a] as EnumEntry).IsVisibleA = false;
                                }
                            }
                            else
                            {
                                // Visibility means membership in the whole reply, the first piece
                                // included. "2$0$2$3" selects 2, shows entries 0, 2 and 3, and
                                // hides an entry 1.
                                for (int j = EnumEntrys.Count - 1; j >= 0; j--)
                                {
                                    if (-1 == Array.IndexOf<string>(strInfoList, (EnumEntrys[j] as EnumEntry).Value.ToString()))
                                        (EnumEntrys[j] as EnumEntry).IsVisibleA = false;
                                    else
                                        (EnumEntrys[j] as EnumEntry).IsVisibleA = true;
                                }
                            }

                            tmpValue = Convert.ToInt32(strInfoList[0]);
                            // OldValue is updated only on an actual change, so a later
                            // SelectedChangedCmdExecute sees no difference from the module's
                            // value.
                            if (CurValueA != tmpValue)
                            {
                                CurValueA = tmpValue;
                                OldValue = strInfoList[0];
                            }
                        }));
                    } 
                    catch (Exception) { } 
                    finally
                    {
                        isTriggerSelectChange = true;
                    }
                }

                return 0;
            }

            return -1;
        }

        private bool isTriggerSelectChange = true;

        private ICommand _SelectedChangedCommand = null;
        public ICommand SelectedChangedCommand
        {
            get
            {
                if (_SelectedChangedCommand == null)
                    _SelectedChangedCommand = new DelegateCommand<object>(SelectedChangedCmdExecute);
                return _SelectedChangedCommand;
            }
            set { _SelectedChangedCommand = (Mvvm.Commands.DelegateCommand)value; }
        }

        /// <summary>
        /// 选项变化命令
        /// </summary>
        /// <param name="data"></param>
        public void SelectedChangedCmdExecute(object data)
        {
            // The parameter must be a boxed int. Null, a negative index, a disconnected item and
            // calls during GetParamUnit's update are all ignored.
            if (data == null) return;

            int index = (int)data;
            if (index < 0) return;

            if (IsUnConnect() || !isTriggerSelectChange) { return; }
            // Writes only when Value differs from the last known module value and is not "-1".
            // PreExecuteRun follows a successful write only if an old value existed or IsSetValue
            // is true. OldValue takes the new value even when the write fails.
            if (OldValue != this.Value && this.Value != "-1")
            {
                string oldvalue = OldValue;
                int iRet = SetParamUnit();
                if (iRet >= 0)
                {
                    if (oldvalue != null || this.IsSetValue)
                    {
                        PreExecuteRun();
                    }
                }

                OldValue = this.Value;
            }
        }
        /// <summary>
        /// 暂时废弃 通信性能优化
        /// </summary>
        /// <param name="EnumEntrys1"></param>
        /// <param name="EnumEntrys2"></param>
        /// <returns></returns>
        public bool IsEnumEntrysEqual(ObservableCollection<object> EnumEntrys1, ObservableCollection<object> EnumEntrys2)
        {
            // Compares the counts, then DisplayName position by position; pairs containing a null
            // entry are skipped rather than counted as different.
            if (EnumEntrys1.Count != EnumEntrys2.Count)
            {
                return false;
            }

            for (int i = 0; i < EnumEntrys1.Count; i++)
            {
                EnumEntry entry1 = (EnumEntry)EnumEntrys1[i];
                EnumEntry entry2 = (EnumEntry)EnumEntrys2[i];
                if (entry1 != null && entry2 != null)
                {
                    if (entry1.DisplayName != entry2.DisplayName)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
