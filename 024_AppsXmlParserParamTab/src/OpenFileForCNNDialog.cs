/*
 * File parameter for a model file that signals each successful load by raising SetValueRisingEdgeA
 * to true. The constructor subscribes to this object's own SetValueCompleted and PropertyChanged
 * events. A non-empty CurValueA change that did not fail produces the edge, and so does a
 * SetValueCompleted with non-null arguments. Loading replaces the base apply step with one that
 * records failure in IsLoadModelFailed and shows no success message.
 */
using System;
using System.ComponentModel;
using Dorderix.Xml;
using VMControls.Interface;
using VM.Core;

namespace Apps.XmlParser.ParamTab
{
    public class OpenFileForCNNDialog : OpenFileDialog 
    {
        private bool SetValueRisingEdge;

        /// <summary>
        /// GetType returns the runtime type even when called through base, so for an
        /// OpenFileForCNNDialog this yields "OpenFileDialog"; the setter discards any value.
        /// </summary>
        public override string DisplayType
        {
            set
            {

            }
            get
            {
                return base.GetType().BaseType.Name;
            }
        }

        public bool SetValueRisingEdgeA
        {
            get
            {
                return SetValueRisingEdge;
            }
            set
            {
                if (SetValueRisingEdge != value)
                {
                    SetValueRisingEdge = value;
                    this.OnPropertyChanged("SetValueRisingEdgeA");
                }
            }
        }

        /// <summary>
        /// Read by the CurValueA handler to suppress the edge after a failed load.
        /// </summary>
        public bool IsLoadModelFailed;//判断模型加载是否失败
        public OpenFileForCNNDialog()
        {
            this.SetValueCompleted += new EventHandler(OpenFileForCNNDialog_SetValueCompleted);
            this.PropertyChanged += new PropertyChangedEventHandler(OpenFileForCNNDialog_PropertyChanged);
        }

        private void OpenFileForCNNDialog_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurValueA")
            {
                // The base setter runs ValueChangedCmdExecute before raising CurValueA, so a
                // failed load has already set IsLoadModelFailed when this check runs.
                // ValueChangedCmdExecute clears that flag before each load attempt.
                if (!string.IsNullOrEmpty(this.CurValueA) && !IsLoadModelFailed) 
                {
                    // Clearing the field without notification makes the next setter call see a
                    // change, so SetValueRisingEdgeA is raised as true even when it was already
                    // true.
                    SetValueRisingEdge = false;
                    SetValueRisingEdgeA = true;
                }
            }
        }


        private void OpenFileForCNNDialog_SetValueCompleted(object sender, EventArgs e)
        {
            if (e != null)
            {
                // Same edge pattern as for a CurValueA change; a null EventArgs produces no edge.
                SetValueRisingEdge = false;
                SetValueRisingEdgeA = true;
            }
            
        }

        /// <summary>
        /// Unlike the base, there is no IsUnConnect check, and a nonzero SetParamUnit result only
        /// sets IsLoadModelFailed, with no message shown.
        /// </summary>
        protected override void ValueChangedCmdExecute()
        {
            if (this.CurValueA == null)
                return;
                try
                {
                    IsLoadModelFailed = false;
                    if (this.SetParamUnit() != 0)//设置参数失败
                    {
                        IsLoadModelFailed = true;
                        return;
                    }
                    this.PreExecuteRun();
                }
                catch (Exception exception)
                {
                    IsLoadModelFailed = true;
                    String[] args = { Localization.AppLocalizationService.GetLang("Lang_SysErr"), ":", exception.Message };
                    VM.Controls.DorderixMessageBox.Show(Localization.AppLocalizationService.GetLang("Lang_FileOpenFail"), args, VM.Controls.MessageIcons.Error);
                }
         
        }


    }
}
