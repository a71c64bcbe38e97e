/*
 * ROI selector whose DisplayType always reads ROISelecter, whatever was set, and that leaves the
 * old ROI in place when a new one arrives.
 */
using Mvvm.Commands;
using Apps.Localization;
using Apps.Log;
using VM.Controls;
using LanvoTo.ImageView;
using VMControls.RenderInterface;
using System.Windows;
using VM.Core;

namespace Apps.XmlParser.ParamTab
{
    public class ROISelecter_Extern : ROISelecter
    {
        public override string DisplayType { get => "ROISelecter";  set => base.DisplayType = value; }
        protected override void ClearOldROI(IROI newROI   ) {   }
    }
}
