/*
 * Bottom command whose only addition is a Solution property that returns VmSolution.Instance, read
 * again on each access.
 */
using System;
using VM.Core;
using Apps.Localization;
using VM.Utility.SingleInstance;
using System.Windows;
using VM.Controls;
using VM.PlatformSDKCS;
using VM.Utility;
using Apps.Log;
using Apps.ErrorCode;
using VMControls.Interface;

namespace Apps.XmlParser.ParamTab
{
    public class StopExecuteBottomCommand:BottomCommand
    {
        public object Solution
        {
            get { return VmSolution.Instance; }
        }
    }
}
