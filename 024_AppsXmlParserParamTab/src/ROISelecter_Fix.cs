/*
 * ROI selector whose DisplayType always reads ROISelecter. On a value change, it clears the
 * selection of the node named ExternRoiType under the AlgorithmTabRoot, then clears its own
 * selection and applies its defaults.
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
    public class ROISelecter_Fix : ROISelecter
    {
        public override string DisplayType { get => "ROISelecter";   set => base.DisplayType = value; }
        protected override void ValueChangedCmdExecute(object type)
        {
            AlgorithmTabRoot rootROI = GetTopBaseNode() as AlgorithmTabRoot;            
            //美化：外接图像选中时取消固定图像
            if (rootROI != null)
            {
                // The cast is to the base ROISelecter, so a selector of any derived type with that
                // name is cleared.
                ROISelecter roiSelecter = rootROI.FindBaseNodeByName("ExternRoiType") as ROISelecter;
                if (roiSelecter != null)
                {
                    roiSelecter.SelectNone();
                }
            }            
            //点击颜色执行设置ROI动作            
            SelectNone();    //【圆和方形ROI】状态改变            
            SetDefault();
        }
    }
}
