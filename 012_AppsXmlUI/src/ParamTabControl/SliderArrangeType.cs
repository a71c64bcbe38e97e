namespace Apps.XmlUI.ParamTabControl
{
    /// <summary>
    /// 滑动块文本显示位置
    /// </summary>
    public enum SliderArrangeType
    {
        /// <summary>
        /// 最小值处。
        /// </summary>
        min2value,
        /// <summary>
        /// 最大值处。
        /// </summary>
        value2max,
        /// <summary>
        /// 介于值与值之间
        /// </summary>
        between,
        /// <summary>
        /// 值显示位置超出进度条。
        /// </summary>
        outside,
        /// <summary>
        /// 值在最小值处，最大值处分别显示
        /// </summary>
        bothWay
    };
}
