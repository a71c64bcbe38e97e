/*
 * Builds a choice list of all modules in the current solution whose module type matches the first
 * extra parameter, and stores it on the parent name-value node under TargetName plus "A".
 * GetModuleList asks the platform SDK's solution manager for every module. The list starts with a
 * placeholder "please choose" entry and gets one EnumEntry per matching module, keyed by its node
 * ID.
 */
using System;

using Apps.Data;
using Apps.Interface;
using VMControls.Interface;


using System.Collections.ObjectModel;
using Apps.BaseData;
using Apps.Localization;

namespace Apps.XmlParser.ParamTab
{
    public class GetGlobalModuleListOperation: IOperation
    {
        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor { get; set; }

        public string TargetName = "";

        /// <summary>
        /// Display key of the leading placeholder entry; it is assigned to DisplayName as is,
        /// without a GetLang call.
        /// </summary>
        public static string strChoice = "Lang_PlzChoose";

        bool _Working = false;

        public GetGlobalModuleListOperation(string TName)
        {
            TargetName = TName;
        }

        #region IOperation 成员

        public void Operate(object[] Params, string[] ExtraParams)
        {
            try
            {               
                string type = "";
                // The type is compared with each module's nModuleType rendered by ToString, so the
                // extra parameter must be written in that same text form.
                if(ExtraParams.Length != 0)
                    type = ExtraParams[0];
                NameValueItem node = Executor.GetParentNode<NameValueItem>();
                // Any failure, including a missing parent node, surfaces as a new Exception that
                // carries only the original message.
                node.SetPropertyValueByNameNotrigger(TargetName + "A", GetModuleList(type));
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        private ObservableCollection<object> GetModuleList(string type)
        {
            ObservableCollection<object> valueList = new ObservableCollection<object>();
            // Value -1 marks the placeholder; module entries use their node IDs as values.
            EnumEntry entry = new EnumEntry { DisplayName = strChoice, Value = -1 };
            valueList.Add(entry);
            var moduleList = VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mSolutionManager.GetAllModuleList();
            // A null result leaves only the placeholder. Otherwise, only the first nNum entries of
            // astModuleInfo are read.
            if (moduleList != null)
            {
                for (int i = 0; i < moduleList.Value.nNum; i++)
                {
                    var moduleInfo = moduleList.Value.astModuleInfo[i];
                    if(type == moduleInfo.nModuleType.ToString())
                    {
                        EnumEntry entry1 = new EnumEntry();
                        // The display text is the node ID, a space and the UTF-8 decoded display
                        // name, so ID 5 named Blob gives "5 Blob"; the description holds the name
                        // alone.
                        entry1.DisplayNameA = moduleInfo.nNodeID.ToString() + " " + Dorderix.Util.StringUtil.UTF8GetString(moduleInfo.strDisplayName);
                        entry1.DescriptionA = Dorderix.Util.StringUtil.UTF8GetString(moduleInfo.strDisplayName);
                        entry1.ValueA = (int)moduleInfo.nNodeID;
                        valueList.Add(entry1);
                    }
                }
            }
            return valueList;
        }

        public void ReOperate()
        {
        }

        public void GetOriginalValue()
        {
        }
       
        #endregion
    }

}
