/*
 * Lets a receive event be driven by a Python script chosen in a file dialog. When a non-empty path
 * is picked, it is sent to the gateway SDK. The SDK can return output rules, which then replace
 * the event's output parameter list. When the SDK fails, the error is shown and the output list is
 * emptied.
 */
using System;
using System.Linq;
using Dorderix.Xml;
using GateWay.Data.Common;
using GateWay.XmlParser.ParamTab;
using static GateWayServer.GatewaySdkDefine;
using GateWayServer;
using VeldeDor.Controls;
using System.Windows;
using Apps.Localization;
using GateWayCommonLib;
using Apps.ErrorCode;

namespace GateWayFramework
{
    public class ReceiveScript : ReceiveEventDataItem
    {
        private OpenFileDialog _shellFileDialog;

        /// <summary>
        /// Created on first read. The remote-mode flag is copied from CommunicationDeviceMgr at
        /// that moment and is not updated later.
        /// </summary>
        public OpenFileDialog ShellFileDialog
        {
            get
            {
                if (_shellFileDialog == null)
                {
                    _shellFileDialog = new OpenFileDialog
                    {
                        DisplayName = AppLocalizationService.GetLang("Lang_FilePath"),
                        Description = AppLocalizationService.GetLang("Lang_FilePath"),
                        AccessMode = "O",
                    };
                    _shellFileDialog.FileOption = new DorderixFileOption() { FilterName = "Script|*.py" };
                    _shellFileDialog.IsRemoteMode = CommunicationDeviceMgr.IsRemoteMode;
                    _shellFileDialog.OnCurValueChanged += FileName_OnCurValueChanged;
                }
                return _shellFileDialog;
            }

        }

        void FileName_OnCurValueChanged(object sender, EventArgs e)
        {
            if (sender != null)
            {
                RECV_EVENT_OUTPUT_TEXT_RULE[] outputRules = null;
                string filePath = ((sender as OpenFileDialog).CurValueA);
                // Clearing the path sends nothing and leaves the current outputs as they are.
                if (string.IsNullOrEmpty(filePath))
                {
                    return;
                }
                int result = GatewaySdkManager.Instance.GW_SetRecvScript(this.NodeID, (sender as OpenFileDialog).CurValueA, ref outputRules);
                // On failure the outputs are cleared, so the list never describes a script the SDK
                // rejected.
                if (result != 0)
                {
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_SetScriptError") + " ErrorCode:" + ErrorCodeInfo.GetErrorInfo(result));
                    if (this.OutputParams.Count > 0)
                    {
                        this.OutputParams.Clear();
                    }
                    return;
                }
                // A successful call that returns no rules keeps the existing outputs.
                if (outputRules != null && outputRules.Length > 0)
                {
                    if (this.OutputParams.Count > 0)
                    {
                        this.OutputParams.Clear();
                    }
                    for (int i = 0; i < outputRules.Length; i++)
                    {
                        ParamObject param = new ParamObject();
                        if (outputRules[i].byParamName != null)
                        {
                            param.NameA = CommonTool.GeStringByByte(outputRules[i].byParamName);
                        }
                        // Looks up the type name from the field type by searching the dictionary's
                        // values. If nothing matches, the default pair has a null Key and
                        // ValueTypeA is left at its default.
                        var match = ValueTypeDict.FirstOrDefault(x => x.Value == outputRules[i].eFieldType);
                        if (!string.IsNullOrEmpty(match.Key))
                        {
                            param.ValueTypeA = match.Key;
                        }
                        // Indexes are 1-based, in the order the SDK returned the rules.
                        param.index = i + 1;
                        this.OutputParams.Add(param);
                    }
                }
            }
        }
    }
}
