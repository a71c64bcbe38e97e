/*
 * Enumerates the object kinds, each with a name in a Display attribute; the names mix English
 * words and Chinese text.
 */
using System.ComponentModel.DataAnnotations;


namespace Apps.XmlParser
{
    /// <summary>
    /// 所有对象类型
    /// </summary>
    public enum ObjectTypeEnum
    {
        /// <summary>
        /// image is pinned to 0 and each later member takes the next integer, so inserting or
        /// moving a member renumbers every member after it.
        /// </summary>
        [Display(Name = "OutputImage")]
        image = 0,

        [Display(Name = "Circle")]
        circle,

        [Display(Name = "Point")]
        point,

        /// <summary>
        /// 点集
        /// </summary>
        [Display(Name = "Lang_PointSet")]
        micropoint,

        [Display(Name = "Rect")]
        rect,

        [Display(Name = "直线")]
        line,

        /// <summary>
        /// 轮廓点
        /// </summary>
        [Display(Name = "轮廓点")]
        outlinepoint,

        [Display(Name = "文本")]
        text,

        [Display(Name = "Angle")]
        LineAngle,

        [Display(Name = "coordinate")]
        coordinate,

        /// <summary>
        /// 分割的图像
        /// </summary>
        [Display(Name = "Seg_image")]
        pixelinfoimage,

        [Display(Name = "polygon")]
        polygon,

        /// <summary>
        /// 角环（圆环扇形）
        /// </summary>
        [Display(Name = "annularsector")]
        annularsector,

        /// <summary>
        /// path is 13 here but 8 in ObjectShapeTypeEnum because the two enums order their members
        /// differently, so values cannot be cast between them by number.
        /// </summary>
        [Display(Name = "CalibPath")]
        path,

        [Display(Name = "Ellipse")]
        ellipse,


    }
}
