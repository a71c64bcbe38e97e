namespace Apps.XmlParser
{
    /// <summary>
    /// 所有对象类型
    /// </summary>
    public enum ObjectShapeTypeEnum
    {
        /// <summary>
        /// Numbered from 0 in declaration order, so reordering changes stored numbers. Values
        /// differ from ObjectTypeEnum members of the same name.
        /// </summary>
        rect,             //矩形
        point,            //点
        outlinepoint,     //轮廓点
        outline,          //轮廓
        text,             //文本
        line,             //直线
        circle,           //圆
        coordinate,       //坐标
        path,             //（标定）路径
        simplerect,       //【编辑中】矩形
        micropoint,       //brush点
        LineAngle,        //角度
        polygon,          //多边形
        annularsector,    //角环
        ellipse,          //椭圆
    }
}
