using Apps.BaseData;
using Apps.XmlParser.ParamTab;
using VMControls.RenderInterface;

namespace Apps.XmlParser.ItemInterface
{
    /// <summary>
    /// 是否具备ROI行为
    /// </summary>
    public interface IROISelecter
    {
        /// <summary>
        /// 当前的图像宽度
        /// </summary>
        int CurImageWidth { get; set; }
        /// <summary>
        /// 当前的图像高度
        /// </summary>
        int CurImageHeight { get; set; }
        /// <summary>
        /// 状态为画ROI状态
        /// </summary>
        bool IsStateForDrawROI { get; set; }
        /// <summary>
        /// 取消ROI的所有选择状态
        /// </summary>
        void SelectNone();
        /// <summary>
        /// 父级别中的ROI信息列表
        /// </summary>
        ObservableRangeCollection<IROI> ROIList { get; }


        /// <summary>
        /// 从页面中选中ROI
        /// </summary>
        /// <param name="roi">页面中选中的ROI</param>
        void DoRoiSelect(IROI roi);
        /// <summary>
        /// 页面端删除
        /// </summary>
        /// <param name="roi">被删除的ROI</param>
        void DoRoiDeleted(IROI roi);
        /// <summary>
        /// 页面端复制
        /// </summary>
        /// <param name="roi">被复制的ROI</param>
        void DoRoiPaste(IROI roi);
        /// <summary>
        /// 当前选中的ROI对象
        /// </summary>
        IROI CurROIData { get; set; }

        /// <summary>
        /// 允许更新ROI选中状态，页面使用
        /// </summary>
        bool CanUpdateROI { get; set; }
        /// <summary>
        /// 可更新ROI
        /// </summary>
        void UpdateROI();
        /// <summary>
        /// 删除动作是否允许
        /// </summary>
        bool CanDeleted(IROI roi);
        /// <summary>
        /// 复制动作是否允许
        /// </summary>
        bool CanCopy(IROI roi);
    }
}
