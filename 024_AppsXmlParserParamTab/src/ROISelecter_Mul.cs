/*
 * Multi-ROI selector. Its value-change command clears the ROISelecter_Extern named ExternRoiType
 * under the AlgorithmTabRoot, then hands a RoiType argument to DoRadioButton. After a successful
 * get or set, it turns off the box, uro box, sector ring and polygon flags and calls SelectIcon,
 * which has an empty body. GetExtendROIParam builds a cover ROI parameter tagged Mul for a
 * rectangle, circle or polygon.
 */
using System;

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
    public class ROISelecter_Mul : ROISelecter
    {
        /// <summary>
        /// Holds the selection text and is exposed with change notification through ROISelectionA.
        /// </summary>
        public string ROISelection;
        public string ROISelectionA
        {
            get
            {
                return ROISelection;
            }

            set
            {
                ROISelection = value;
                OnPropertyChanged("ROISelectionA");
            }
        }


        protected override void ValueChangedCmdExecute(object type)
        {
            // When unconnected, the method returns before anything is cleared, including the
            // external selector.
            if (IsUnConnect()) return;
            RoiType Type;
            AlgorithmTabRoot rootROI = GetTopBaseNode() as AlgorithmTabRoot;
            if (rootROI != null)
            {
                // The cast here is to ROISelecter_Extern, so a node of another type named
                // ExternRoiType gives null and is left alone.
                ROISelecter_Extern roiSelecter = rootROI.FindBaseNodeByName("ExternRoiType") as ROISelecter_Extern;
                if (roiSelecter != null)
                {
                    roiSelecter.SelectNone();
                }
            }
            // The external selector is already cleared by this point, so an argument that is not a
            // RoiType still has that effect and then does nothing more.
            if (!(type is RoiType))
                return;
            Type = (RoiType)type;
            // Type is passed by ref, so DoRadioButton may change it. The local is not read
            // afterwards.
            DoRadioButton(ref Type);
        }


        /// <summary>
        ///成功获取参数执行委托
        /// </summary>
        override protected void OnGetValueCompleted(bool success)
        {
            // The completion event fires before the shape flags are reset, so handlers see the
            // flags as they were.
            InvokeGetValueCompleted(success);
            if (success)
            {
                BoxA = false;
                UroBoxA = false;
                SectorRingA = false;
                SectorRing2A = false;
                PolygonA = false;
                SelectIcon();
            }
        }
        /// <summary>
        ///成功设置值执行委托
        /// </summary>
        override protected void OnSetValueCompleted(bool success)
        {

            InvokeSetValueCompleted(success);
            if (success)
            {
                BoxA = false;
                UroBoxA = false;
                SectorRingA = false;
                SectorRing2A = false;
                PolygonA = false;
                SelectIcon();
            }
        }
        private void SelectIcon()
        {
        }

        /// <summary>
        /// 构建叠加矩形ROI对象
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ROIType"></param>
        /// <returns></returns>
        private RoiParameter GetExtendROIParam(object sender, RoiUIType ROIType)
        {
            // Any other RoiUIType gets null.
            switch (ROIType)
            {
                case RoiUIType.Rect:
                    DorderixCoverRoiParameter roiHRect = new DorderixCoverRoiParameter();
                    roiHRect.Tag = CustomROITypeUIEnum.Mul;
                    return roiHRect;

                case RoiUIType.Circle:
                    DorderixCoverCircleRoiParameter circle2 = new DorderixCoverCircleRoiParameter();
                    circle2.Tag = CustomROITypeUIEnum.Mul;
                    return circle2;
                case RoiUIType.Polygon:
                    DorderixPolygonRoiParameter polygonROI = new DorderixPolygonRoiParameter();
                    polygonROI.Tag = CustomROITypeUIEnum.Mul;
                    return polygonROI;
            }
            return null;
        }

        override public void OnShownFinish()
        {
            base.OnShownFinish();

        }

        protected override void ROIValueChangedCmdExecute()
        {
        }

        /// <summary>
        /// 取消显示    【将UI上的选中状态的ROI标识为不可见】
        /// </summary>
        public void HiddenSelectedRoi()
        {
            // Turns off the enable flags for box, sector ring and polygon only.
            BoxEnable_ModuleEnableA = false;
            SectorRingEnable_ModuleEnableA = false;
            PolygonEnable_ModuleEnableA = false;
        }



        override public void SelectNone()
        {
            base.SelectNone();
        }
    }
}
