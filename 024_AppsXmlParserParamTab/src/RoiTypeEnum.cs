using System.Xml.Serialization;

namespace Apps.XmlParser.ParamTab
{/// <summary>
 /// 枚举roi的种类
 /// </summary>
    public enum RoiType
    {
        //默认值
        Default,
        //矩形
        Box,
        //双矩形
        DoubleBox,
        //4矩形
        QuadraBox,
        //矩形圆环、扇环
        SectorRing,
        //矩形圆环、扇环二期
        SectorRing2,
        //扇形
        Sector,
        //多边形
        Polygon,
        //视野范围
        FullScreen,
        //点
        Point,
        //线
        Line,
        //圆类测量
        CircleMes,
        //线卡尺
        LineCaliper,
        //圆卡尺
        CircleCaliper,
        //扇形卡尺
        SectorCaliper,
        //横线卡尺
        LineBox,
        //顺序框
        SeqBox,
        //UroBox
        UroBox,
        /// <summary>
        /// Numbers follow declaration order, so new kinds go at the end. Inserting one renumbers
        /// stored values.
        /// </summary>
        OverSector,
        /// <summary>
        /// Last kind in the list.
        /// </summary>
        MatrixCircle
    }

}
