namespace Apps.XmlUI.ParamTabControl
{
	/// <summary>
	/// 图像尺寸控件接口
	/// </summary>
	interface IImageSizeControl
	{
		/// <summary>
		/// 图像宽
		/// </summary>
		int ImageWidth { get; set; }

		/// <summary>
		/// 图像高
		/// </summary>
		int ImageHeight { get; set; }
	}
}
