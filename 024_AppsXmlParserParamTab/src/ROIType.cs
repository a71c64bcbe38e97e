/*
 * Byte-backed ROI kinds numbered 0 (Avoid) to 11 (MatrixCircle); Default uses 255, the largest
 * byte value.
 */
namespace Apps.XmlParser.ParamTab
{
    public enum ROIType : byte
    {
        Avoid,
        FullScreen,
        Box,
        SectorRing,
        Polygon,
        LineCaliper,
        CircleCaliper,
        Point,
        Line,
        CircleMes,
        SectorCaliper,
        MatrixCircle,
        Default = 255
    }
}
