/*
 * Fills the parent name-value node with a choice list of the machine's serial ports. Operate reads
 * the port names from SerialPort.GetPortNames and puts a localized "please choose" entry with
 * value 0 first. It then adds one EnumEntry for each name containing COM, whose value is the
 * number after the first three characters, and writes the list to TargetName plus "A".
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Apps.Data;
using Apps.Interface;
using VMControls.Interface;


using System.Collections;
using System.IO.Ports;
using Apps.Localization;
using Apps.Log;

namespace Apps.XmlParser.ParamTab
{
    public class GetSerialPortListOperation : IOperation
    {
        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor { get; set; }

        public string TargetName = "";

        bool _Working = false;

        public GetSerialPortListOperation(string TName)
        {
            TargetName = TName;
        }

        #region IOperation 成员

        public void Operate(object[] Params, string[] ExtraParams)
        {
            try
            {
                string[] ports = SerialPort.GetPortNames();
                int count = ports.Count();
                System.Collections.ObjectModel.ObservableCollection<object> RetValueList = new System.Collections.ObjectModel.ObservableCollection<object>();
                string strPlzChoose = AppLocalizationService.GetLang("Lang_PlzChoose");    
                // Value 0 marks the placeholder entry.
                EnumEntry enumEntry  = new EnumEntry() { DisplayName = strPlzChoose, Value = 0 };
                RetValueList.Add(enumEntry);
                for(int i = 0; i < count; i ++)
                {
                    // The match ignores case, so names such as "com3" also qualify.
                    if(ports[i].ToUpper().Contains("COM"))
                    {
                        // Remove(0, 3) drops the first three characters, and the rest must parse
                        // as an integer: "COM12" gives 12. A name whose tail is not numeric makes
                        // Convert throw, and that is caught below.
                        EnumEntry enumEntryNew = new EnumEntry() { DisplayName = ports[i], Value = Convert.ToInt32(ports[i].Remove(0, 3)) };
                        RetValueList.Add(enumEntryNew);
                    }
                }
                IList list = RetValueList;
                NameValueItem node = Executor.GetParentNode<NameValueItem>();
                node.SetPropertyValueByNameNotrigger(TargetName + "A", list);
            }
            catch(Exception ex)
            {
                // The message is logged at debug level before being rethrown as a new Exception.
                LogHelper.objLog.Debug(ex.Message);
                throw new Exception(ex.Message);
            }
        }
        #endregion

        
        public void ReOperate()
        {
        }

        public void GetOriginalValue()
        {
        }
        
    }


}
