/*
 * ROI selector that leaves the previous ROI in place when a new one is set, and refuses to copy
 * any ROI.
 */
using Mvvm.Commands;
using Apps.Localization;
using Apps.Log;
using VM.Controls;
using LanvoTo.ImageView;
using System.Windows;
using VM.Core;
using VMControls.RenderInterface;

namespace Apps.XmlParser.ParamTab
{
    public class ROISelecter_Com : ROISelecter
    {
        protected override void ClearOldROI(IROI newROI) { }

        protected override bool CanCopy(IROI roi)
        {
            return false;
        }
    }
}
