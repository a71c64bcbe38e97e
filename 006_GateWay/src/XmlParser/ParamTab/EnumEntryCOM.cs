/*
 * Offers a serial-port choice as a parameter item. The port list is read from the gateway SDK as a
 * ';'-separated "ComInfo" string for the item's module. The selection is kept as an index into
 * strComNameList, the name array built alongside that list, and each list built starts with a
 * localized placeholder at index 0. The Value property converts between that index and the port
 * name, and SelectedChangedCmdExecute pushes a changed selection through SetParamUnit.
 * GetAllWindowsCOM builds a similar list from the local machine's ports, but numbers its entries
 * by port number rather than by index.
 */
using Apps.BaseData;
using GateWay.Data;
using GateWayServer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using Apps.Localization;
using VeldeDor.Controls;
using Mvvm.Commands;

namespace GateWay.XmlParser.ParamTab
{
    public class EnumEntryCOM : NameValueItem
    {
        /// <summary>
        /// Port names in the same order as the built items; empty until GetAllLinuxCOM first runs,
        /// and replaced as a whole by each later run.
        /// </summary>
        private string[] strComNameList = new string[] { };
        public ObservableCollection<object> EnumEntrys;
        /// <summary>
        /// Selected index into strComNameList; Value prints it as a plain number when it falls
        /// outside the array.
        /// </summary>
        public int CurValue;

        public int DefaultValue;
        /// <summary>
        /// When set, GetParamValue loads EnumEntrys from the operation property of this name.
        /// </summary>
        public string EnumName;
        #region SelectedChangedCommand
        private DelegateCommand _SelectedChangedCommand = null;
        #endregion //SelectedChangedCommand
        #region EnumProperty

        /// <summary>
        /// Every read calls GetAllLinuxCOM, so each binding refresh queries the SDK again and also
        /// replaces strComNameList; the setter raises the change only for a new collection
        /// reference.
        /// </summary>
        public virtual ObservableCollection<object> EnumEntrysA
        {
            get
            {
                EnumEntrys = GetAllLinuxCOM();
                return EnumEntrys;
            }
            set
            {
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;
                    OnPropertyChanged("EnumEntrysA");
                }
            }
        }


        public virtual int CurValueA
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
                }
            }
        }

        public int DefaultValueA
        {
            get { return DefaultValue; }
            set { DefaultValue = value; OnPropertyChanged("DefaultValueA"); }
        }

        public string AlgorithmIndexA
        {

            get
            {
                return AlgorithmIndex;
            }

            set
            {
                AlgorithmIndex = value;

                OnPropertyChanged("AlgorithmIndexA");
            }
        }
        #endregion //EnumProperty
        public override string Value
        {
            get
            {
                // With names placeholder, A, B, a CurValueA of 2 gives "B", while 5 gives "5".
                if ((CurValueA > -1) && (CurValueA < strComNameList.Length))
                {
                    return strComNameList[CurValueA];
                }
                else
                {
                    return CurValueA.ToString();
                }
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value)) return;
                // Builds the list only to fill strComNameList for the name lookup below; the
                // returned items are not kept.
                if(strComNameList.Length==0)
                {
                    GetAllLinuxCOM();
                }
                for (int i = 0; i < strComNameList.Length; i++)
                {
                    if(strComNameList[i]==value)
                    {
                        CurValueA = i;
                        return;
                    }
                }
                // A matching name takes precedence; otherwise numeric text such as "3" is taken as
                // the index itself, and any other text leaves the selection unchanged.
                int nValue = 0;
                if (Int32.TryParse(value, out nValue))
                {
                    CurValueA = nValue;
                }               
            }
        }

        #region SelectedChangedCommand

        public System.Windows.Input.ICommand SelectedChangedCommand
        {
            get
            {
                if (this._SelectedChangedCommand == null)
                    this._SelectedChangedCommand = new DelegateCommand(this.SelectedChangedCmdExecute);
                return this._SelectedChangedCommand;
            }
            set
            {
                this._SelectedChangedCommand = (DelegateCommand)value;
            }
        }

        /// <summary>
        /// Does nothing while unconnected; a selection equal to OldValue sends nothing, and
        /// OldValue is updated only after SetParamUnit has been called.
        /// </summary>
        public void SelectedChangedCmdExecute()
        {
            if (IsUnConnect())
            {
                return;
            }
            if(OldValue!=Value)
            {             
                this.SetParamUnit();
                OldValue = Value;
            }
        }
        #endregion //SelectedChangedCommand

        /// <summary>
        /// Resets the state to Normal, then reads the optional list and the current index from
        /// Operation; any failure, including an unboxing error when the stored value is not an int,
        /// marks the item Error, reports false through OnGetValueCompleted and shows a message only
        /// when IsGetShowError is set.
        /// </summary>
        public override void GetParamValue()
        {
            MyItemState = ItemState.Normal;
            try
            {
                if (!string.IsNullOrEmpty(EnumName))
                {
                    EnumEntrys = Operation.GetPropertyValueByName(EnumName) as ObservableCollection<object>; 
                }
                CurValue = (int)Operation.GetPropertyValueByName(Name);
            }
            catch (Exception ex)
            {
                MyItemState = ItemState.Error;
                OnGetValueCompleted(false);
                string strPromotion = AppLocalizationService.GetLang("Lang_ParamGet");
                if(IsGetShowError)
                {
                    DorderixMessageBox.Show(strPromotion + ex.Message, MessageIcons.Error);
                }                
            }
        }

        /// <summary>
        /// Reads the module's "ComInfo" text and turns it into display items plus the matching
        /// strComNameList; a missing module, a nonzero SDK result or empty text yields only the
        /// placeholder.
        /// </summary>
        public ObservableCollection<object> GetAllLinuxCOM()
        {
            try
            {
                string strComInfo = "";
                int iResult = -1;
                ModuleTagInfo  objModule = GetModuleTagInfo();
                if (null != objModule)
                {
                    // A negative parent ID means the module is queried by its own node ID with -1
                    // as the last argument; otherwise the parent is queried and the module's own
                    // ID is passed last.
                    if (objModule.nParentNodeID < 0)
                    {
                        iResult = GatewaySdkManager.Instance.GW_GetModuleParam(objModule.nNodeID, "ComInfo", ref strComInfo, -1);
                    }
                    else
                    {
                        iResult = GatewaySdkManager.Instance.GW_GetModuleParam(objModule.nParentNodeID, "ComInfo", ref strComInfo, objModule.nNodeID);
                    }
                }
                List<string> objListCom = new List<string>();

                ObservableCollection<object> Items = new ObservableCollection<object>();
                EnumEntry comtemp = new EnumEntry
                {
                    DisplayName = AppLocalizationService.GetLang("Lang_PlzChoose"),
                    Value = 0
                };
                Items.Add(comtemp);
                objListCom.Add(AppLocalizationService.GetLang("Lang_PlzChoose"));
                // iResult stays -1 when no module was found, so that case also ends here.
                if(iResult !=0 || string.IsNullOrEmpty(strComInfo))
                {
                    strComNameList = objListCom.ToArray();
                    return Items;
                }
                // Entries are separated by ';' and empty pieces are skipped. Item values follow
                // the packed name indexes. For "A;;B" the items get values 1 and 2, matching
                // strComNameList as placeholder, A, B at indexes 0, 1, 2.
                string[] strComList = strComInfo.Split(';');
                for (int i = 0; i < strComList.Length; i++)
                {
                    if (string.IsNullOrEmpty(strComList[i]))
                    {
                        continue;
                    }
                    EnumEntry objEnumEntry = new EnumEntry
                    {
                        DisplayName = strComList[i],
                        Value = objListCom.Count
                    };
                    objListCom.Add(strComList[i]);               
                    Items.Add(objEnumEntry);
                }
                // The name array is swapped only after the loop, so an exception while building
                // keeps the previous names.
                strComNameList = objListCom.ToArray();
                return Items;
            }
            catch (Exception ex)
            {
                // Logs the message and rethrows a plain Exception carrying only that message, so
                // the original exception type does not reach the caller.
                Apps.Log.LogHelper.objLog.Debug(ex.Message);
                throw new Exception(ex.Message);
            }
        }

       /// <summary>
       /// Item values here are port numbers taken after the first three characters, so "COM12"
       /// becomes 12; this list does not fill strComNameList, and its values are not indexes into
       /// it.
       /// </summary>
       public ObservableCollection<object> GetAllWindowsCOM()
       {
            try
            {
                string[] portNames = SerialPort.GetPortNames();
                int count = portNames.Count();
                ObservableCollection<object> Items = new ObservableCollection<object>();
                EnumEntry comtemp = new EnumEntry
                {
                    DisplayName = AppLocalizationService.GetLang("Lang_PlzChoose"),
                    Value = 0
                };
                Items.Add(comtemp);
                for (int i = 0; i < count; i++)
                {

                    if (portNames[i].ToUpper().Contains("COM"))
                    {
                        EnumEntry objEnumEntry = new EnumEntry
                        {
                            DisplayName = portNames[i],
                            Value = Convert.ToInt32(portNames[i].Remove(0, 3))
                        };
                        Items.Add(objEnumEntry);
                    }
                }
                return Items;
            }
            catch (Exception ex)
            {
                Apps.Log.LogHelper.objLog.Debug(ex.Message);
                throw new Exception(ex.Message);
            }
        }
    }
}
