/*
 * Holds ROI shapes as structs whose fields follow the byte layout of a serialized ROI block, and
 * converts them to and from the render layer's ROI models. Each struct's GetIROI builds a new
 * model and multiplies coordinates by the image width or height it is given. GetNormalizeIROI
 * calls it with 1 and 1, so stored values pass through unchanged. UpdateIROI instead copies the
 * stored values, unscaled, into a model that already exists. RoiParamExtern goes the other way:
 * each GetNormalizeParseBytes overload writes a type byte, a version or flag byte, then the
 * shape's values, in the same order as the matching struct's fields. The box and sector-ring
 * structs use that second byte, and for sector rings also equal angles, to choose among several
 * models on the way back.
 */
using VMControls.RenderInterface;
using System;
using Apps.Data;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// ROI数据交换类
    /// </summary>
    class ROIDataStore
    {   /// <summary>
        /// 切成ROI区域后的图像数据指针 
        /// </summary>
        public byte[] Data;
        /// <summary>
        /// 存放图像ROI区域的宽度
        /// </summary>
        public int ImageWidth;
        /// <summary>
        /// 存放图像ROI区域的高度
        /// </summary>
        public int ImageHeight;
        public string SeqStr;
    }

    //Region
    /// <summary>
    /// 矩形ROI结构体
    /// </summary>
    public struct ROIBox : ROIStructInterface
    {
        /// <summary>
        /// 矩形中心点横坐标
        /// </summary>
        public float CenterX;
        /// <summary>
        /// 矩形中心点纵坐标
        /// </summary>
        public float CenterY;
        /// <summary>
        /// 矩形宽
        /// </summary>
        public float Width;
        /// <summary>
        /// 矩形高
        /// </summary>
        public float Height;
        /// <summary>
        /// 矩形角度
        /// </summary>
        public float Angle;
        /// <summary>
        /// 不可旋转矩形标志位
        /// </summary>
        internal const byte UnRotatable = 0x01;

        /// <summary>
        /// 输出IROI
        /// </summary>
        /// <param name="version">版本</param>
        /// <param name="curImageWidth">当前图像宽</param>
        /// <param name="curImageHeight">当前图像高</param>
        /// <param name="isLineRect">是否为线扫描矩形ROI</param>
        /// <param name="isSeqRect">是否为序列图片矩形ROI</param>
        /// <returns></returns>
        internal IROI GetIROI(byte version, int curImageWidth, int curImageHeight, bool isLineRect, bool isSeqRect)
        {
            // The version byte is tested before either flag, so a block marked 0x01 becomes an
            // unrotatable rectangle even when isLineRect or isSeqRect is true. The IRectROI writer
            // sets exactly this byte for an IUroRectROI, which is how the unrotatable kind
            // survives a write and read.
            if (version == UnRotatable)
            {
                // The unrotatable model receives no Angle, and its centre and size are copied
                // without using curImageWidth or curImageHeight. Any angle stored in the block is
                // dropped on this path.
                return new NormalizedUroRectROIModel()
                {
                    Width = Width,
                    Height = Height,
                    CenterPoint = new System.Windows.Point(CenterX, CenterY),
                };
            }
            else if (isLineRect)
            {
                // Line-scan rectangles scale X values by the width and Y values by the height. For
                // example, CenterX 0.5 with curImageWidth 1000 gives a centre X of 500, and Width
                // 0.2 gives 200. Angle passes through unscaled.
                return new NormalizedLineRectROIModel()
                {
                    Width = Width * curImageWidth,
                    Height = Height * curImageHeight,
                    CenterPoint = new System.Windows.Point(CenterX * curImageWidth, CenterY * curImageHeight),
                    Angle = Angle,
                };
            }
            else if (isSeqRect)
            {
                // This uses the same scaling as the line-scan branch but is reached only when
                // isLineRect is false. A block with both flags set therefore becomes a line-scan
                // rectangle.
                return new NormalizedSeqRectROIModel()
                {
                    Width = Width * curImageWidth,
                    Height = Height * curImageHeight,
                    CenterPoint = new System.Windows.Point(CenterX * curImageWidth, CenterY * curImageHeight),
                    Angle = Angle,
                };
            }
            else
            {
                // The plain rotatable rectangle, like the unrotatable one, ignores the image size
                // and copies the stored values as they are, angle included.
                return new NormalizedRectROIModel()
                {
                    Width = Width,
                    Height = Height,
                    CenterPoint = new System.Windows.Point(CenterX, CenterY),
                    Angle = Angle,
                };
            }
        }

        /// <summary>
        /// 更新IROI
        /// </summary>
        /// <param name="roi">ROI对象</param>
        internal void UpdateIROI(IRectROI roi)
        {
            // The values are written straight into the existing model with no scaling. This
            // matches what GetNormalizeIROI produces, since it scales by 1.
            roi.Width = Width;
            roi.Height = Height;
            roi.CenterPoint = new System.Windows.Point(CenterX, CenterY);
            roi.Angle = Angle;
        }

        /// <summary>
        /// 输出IROI
        /// </summary>
        /// <param name="rOISelecter">ROI选择控件</param>
        /// <param name="version">ROI版本</param>
        /// <returns></returns>
        public IROI GetNormalizeIROI(ROISelecter rOISelecter, byte version, bool isSingleRec)
        {
            // With scale factors of 1, only the choice of model depends on the arguments here. The
            // line-scan flag is set when ROISelectionA contains the name of RoiType.LineBox. The
            // sequence flag also needs isSingleRec, so a SeqBox selection with isSingleRec false
            // falls through to the plain rectangle.
            return GetIROI(version, 1, 1, rOISelecter.ROISelectionA.Contains(RoiType.LineBox.ToString()), isSingleRec && rOISelecter.ROISelectionA.Contains(RoiType.SeqBox.ToString()));
        }
    }

    /// <summary>
    /// 环形扇ROI结构体
    /// </summary>
    public struct ROISectorRing : ROIStructInterface
    {
        /// <summary>
        /// 扇形圆环中心点横坐标
        /// </summary>
        public float CenterX;
        /// <summary>
        /// 扇形圆环中心点纵坐标
        /// </summary>
        public float CenterY;
        /// <summary>
        /// 圆环半径
        /// </summary>
        public float MinRadius;
        /// <summary>
        /// 圆环半径
        /// </summary>
        public float MaxRadius;
        /// <summary>
        /// 扇形开始角度
        /// </summary>
        public float StartAngle;
        /// <summary>
        /// 扇形结束角度
        /// </summary>
        public float EndAngle;

        /// <summary>
        /// 转换为Normalize的IROI
        /// </summary>
        /// <returns></returns>
        internal IROI GetIROI(int curImageWidth, int curImageHeight, byte version)
        {
            // Equal start and end angles mark a full circle, and the circle writer stores 0 and 0
            // for them. The test comes before the version check, so a version 1 block with equal
            // angles also becomes a circle. An over-sector written with start 0 and range 0 is an
            // example, and so is one written as -0 and 0, because -0 == 0 holds for floats.
            if (StartAngle == EndAngle)
            {
                // Both radii are multiplied by the image width only. On a 1000 by 500 image, a
                // normalized radius of 0.1 becomes 100, with no separate vertical scale.
                return new NormalizedCircleROIModel()
                {
                    CenterX = CenterX * curImageWidth,
                    CenterY = CenterY * curImageHeight,
                    Radius = MaxRadius * curImageWidth,
                    MinRadius = MinRadius * curImageWidth,
                };
            }
            else if (version == (byte)1)
            {
                // Version 1 is the over-sector layout: EndAngle holds the angle range as stored,
                // and the start angle is made non-negative. Dividing 1 by StartAngle tells +0
                // (positive infinity) from -0 (negative infinity), which a plain comparison with
                // zero cannot. For example, a stored start of -30 gives _StartAngle 30 and
                // IsClockwise false, and a stored +0 gives clockwise.
                return new NormalizedOverSectorROIModel()
                {
                    CenterX = CenterX * curImageWidth,
                    CenterY = CenterY * curImageHeight,
                    Radius = MaxRadius * curImageWidth,
                    MinRadius = MinRadius * curImageWidth,
                    _StartAngle = Math.Abs(StartAngle),
                    _AngleRange = EndAngle,
                    IsClockwise = 1 / StartAngle > 0,
                };
            }
            else
            {
                // Any other version with differing angles becomes a normal sector. The start and
                // end angles are copied as stored, and only the centre and radii are scaled.
                return new NormalizedSectorROIModel()
                {
                    CenterX = CenterX * curImageWidth,
                    CenterY = CenterY * curImageHeight,
                    Radius = MaxRadius * curImageWidth,
                    MinRadius = MinRadius * curImageWidth,
                    StartAngle = StartAngle,
                    EndAngle = EndAngle,
                };
            }
        }

        /// <summary>
        /// 更新IROI
        /// </summary>
        /// <param name="roi">ROI对象</param>
        internal void UpdateIROI(IROI roi)
        {
            // These locals receive the results of the as casts inside the conditions, so each
            // branch works through the interface it matched.
            ICircleROI circleROI;
            ISectorROI sectorROI;
            IOverSectorROI overSectorROI;
            // The first interface that matches wins, circle before sector. An over-sector model is
            // also an ISectorROI, so the sector branch leaves it to its own branch below.
            if ((circleROI = roi as ICircleROI) != null)
            {
                // A circle model takes only the centre and the two radii; StartAngle and EndAngle
                // are not applied on this branch.
                circleROI.CenterPoint = new System.Windows.Point(CenterX, CenterY);
                circleROI.Radius = MaxRadius;
                circleROI.MinRadius = MinRadius;
            }
            else if ((sectorROI = roi as ISectorROI) != null && !(roi is IOverSectorROI))
            {
                // A normal sector takes both angles exactly as stored, with no sign handling.
                sectorROI.CenterPoint = new System.Windows.Point(CenterX, CenterY);
                sectorROI.Radius = MaxRadius;
                sectorROI.MinRadius = MinRadius;
                sectorROI.StartAngle = StartAngle;
                sectorROI.EndAngle = EndAngle;
            }
          
            else if ((overSectorROI = roi as IOverSectorROI) != null)
            {
                overSectorROI.CenterPoint = new System.Windows.Point(CenterX, CenterY);
                overSectorROI.Radius = MaxRadius;
                overSectorROI.MinRadius = MinRadius;
                overSectorROI.StartAngle = Math.Abs(StartAngle);
                // The serializer puts the direction into the sign of the start angle, not into the
                // range. The range is forced non-negative here, and the direction is taken from the
                // sign of the start angle (a negative zero also means counter-clockwise).
                overSectorROI.AngleRange = Math.Abs(EndAngle);
                overSectorROI.IsClockwise = 1 / StartAngle > 0;
            }
        }

        public IROI GetNormalizeIROI(ROISelecter rOISelecter, byte version, bool isSingleRec)
        {
            // Only version reaches GetIROI, because a sector ring picks its model from the version
            // and its angles. The scale of 1 keeps the stored values.
            return GetIROI(1, 1, version);
        }
    }

    /// <summary>
    /// 多边形ROI结构体
    /// </summary>
    public struct ROIPolygon : ROIStructInterface
    {
        /// <summary>
        /// 顶点数量
        /// </summary>
        public uint Num;
        /// <summary>
        /// 多边形顶点坐标
        /// </summary>
        public FloatPoint[] Points;

        /// <summary>
        /// This sizes Points from num so the values that follow can be stored by index. The default
        /// struct value, by contrast, leaves Points null and Num 0.
        /// </summary>
        public ROIPolygon(uint num)
        {
            Num = num;
            Points = new FloatPoint[Num];
        }

        /// <summary>
        /// 转换为Normalize的IROI
        /// </summary>
        /// <returns></returns>
        internal IROI GetIROI(ROISelecter rOISelecter, int curImageWidth, int curImageHeight)
        {
            IPolygonROI roi = null;
            // A Mask selection produces the mask variant of the polygon model, and any other
            // SelectType produces the plain one. The same points are added to either.
            if (rOISelecter.SelectType == VMControls.RenderInterface.ROIUseType.Mask)
            {
                roi = new NormalizedPolygonMaskROIModel();
            }
            else
            {
                roi = new NormalizedPolygonROIModel();
            }
            // Only the first Num entries of Points are read, so Points must hold at least Num
            // items. Each point is scaled, X by the width and Y by the height, and appended in
            // order. For example, (0.1, 0.2) on a 1000 by 500 image becomes (100, 100).
            for (int i = 0; i < Num; i++)
            {
                FloatPoint point = Points[i];
                roi.PolygonPoints.Add(new System.Windows.Point()
                {
                    X = point.X * curImageWidth,
                    Y = point.Y * curImageHeight,
                });
            }

            return roi;
        }

        /// <summary>
        /// 更新IROI
        /// </summary>
        /// <param name="roi">ROI对象</param>
        internal void UpdateIROI(IPolygonROI roi)
        {
            // Points are written by index into the existing list. None is added or removed, so the
            // target must already hold at least Num points, and any points beyond Num keep their
            // old values.
            for (int i = 0; i < Num; i++)
            {
                FloatPoint point = Points[i];
                roi.PolygonPoints[i] = new System.Windows.Point()
                {
                    X = point.X,
                    Y = point.Y,
                };
            }
        }

        public IROI GetNormalizeIROI(ROISelecter rOISelecter, byte version, bool isSingleRec)
        {
            // The selector is passed on because it decides between the mask and plain polygon
            // models.
            return GetIROI(rOISelecter, 1, 1);
        }
    }

    /// <summary>
    /// 圆卡尺ROI结构体
    /// </summary>
    public struct ROICircleCaliper : ROIStructInterface
    {
        /// <summary>
        /// 圆心点横坐标
        /// </summary>
        public float CenterX;
        /// <summary>
        /// 圆心点纵坐标
        /// </summary>
        public float CenterY;
        /// <summary>
        /// 圆半径
        /// </summary>
        public float MaxRadius;
        /// <summary>
        /// 开始角度
        /// </summary>
        public float StartAngle;
        /// <summary>
        /// 结束角度
        /// </summary>
        public float EndAngle;
        /// <summary>
        /// 测量区域的高度
        /// </summary>
        public float CaliperHeight;
        /// <summary>
        /// 测量区域的宽度
        /// </summary>
        public float CaliperWidth;
        /// <summary>
        /// 卡尺测量线数
        /// </summary>
        public uint CaliperNum;

        /// <summary>
        /// 转换为Normalize的IROI
        /// </summary>
        /// <returns></returns>
        internal IROI GetIROI(int curImageWidth, int curImageHeight)
        {
            // Centre X follows the width and centre Y the height. The radius and caliper height
            // are multiplied by the width, while the caliper width is multiplied by the height.
            // The model gets StartAngle only; the writer fills the end-angle slot with zero.
            return new NormalizedCircleCaliperROIModel()
            {
                CenterX = CenterX * curImageWidth,
                CenterY = CenterY * curImageHeight,
                Radius = MaxRadius * curImageWidth,
                CaliperWidth = CaliperWidth * curImageHeight,
                CaliperHeight = CaliperHeight * curImageWidth,
                CaliperNum = CaliperNum,
                StartAngle = StartAngle,
            };
        }

        /// <summary>
        /// 更新IROI
        /// </summary>
        /// <param name="roi">ROI对象</param>
        internal void UpdateIROI(ICircleCaliperROI roi)
        {
            // This copies without scaling, in the same units that GetNormalizeIROI produces with
            // its factors of 1.
            roi.CenterPoint = new System.Windows.Point(CenterX, CenterY);
            roi.Radius = MaxRadius;
            roi.CaliperWidth = CaliperWidth;
            roi.CaliperHeight = CaliperHeight;
            roi.CaliperNum = CaliperNum;
            roi.StartAngle = StartAngle;
        }

        public IROI GetNormalizeIROI(ROISelecter rOISelecter, byte version, bool isSingleRec)
        {
            return GetIROI(1, 1);
        }
    }

    /// <summary>
    /// 线卡尺ROI结构体
    /// </summary>
    public struct ROILineCaliper : ROIStructInterface
    {
        /// <summary>
        /// 线段开始点横坐标
        /// </summary>
        public float StartX;
        /// <summary>
        /// 线段开始点纵坐标
        /// </summary>
        public float StartY;
        /// <summary>
        /// 线段结束点横坐标
        /// </summary>
        public float EndX;
        /// <summary>
        /// 线段结束点纵坐标
        /// </summary>
        public float EndY;
        /// <summary>
        /// 测量区域的宽度
        /// </summary>
        public float CaliperWidth;
        /// <summary>
        /// 测量区域的高度
        /// </summary>
        public float CaliperHeight;
        /// <summary>
        /// 卡尺测量区域的旋转角度
        /// </summary>
        public float CaliperAngle;

        /// <summary>
        /// 卡尺测量线数
        /// </summary>
        public uint CaliperNum;

        /// <summary>
        /// 转换为Normalize的IROI
        /// </summary>
        /// <returns></returns>
        internal IROI GetIROI(int curImageWidth, int curImageHeight)
        {
            // Start and end points scale X by the width and Y by the height. Caliper width follows
            // the width and caliper height the height. CaliperNum and the rotate angle pass
            // through unchanged.
            return new NormalizedLineCaliperROIModel()
            {
                StartPoint = new System.Windows.Point(StartX * curImageWidth, StartY * curImageHeight),
                EndPoint = new System.Windows.Point(EndX * curImageWidth, EndY * curImageHeight),
                CaliperWidth = CaliperWidth * curImageWidth,
                CaliperHeight = CaliperHeight * curImageHeight,
                CaliperNum = CaliperNum,
                CaliperRotateAngle = CaliperAngle,
            };
        }

        /// <summary>
        /// 更新IROI
        /// </summary>
        /// <param name="roi">ROI对象</param>
        internal void UpdateIROI(ILineCaliperROI roi)
        {
            // CaliperAngle maps to CaliperRotateAngle, the same value the writer puts in the angle
            // slot. Nothing is scaled here.
            roi.StartPoint = new System.Windows.Point(StartX, StartY);
            roi.EndPoint = new System.Windows.Point(EndX, EndY);
            roi.CaliperWidth = CaliperWidth;
            roi.CaliperHeight = CaliperHeight;
            roi.CaliperNum = CaliperNum;
            roi.CaliperRotateAngle = CaliperAngle;
        }

        public IROI GetNormalizeIROI(ROISelecter rOISelecter, byte version, bool isSingleRec)
        {
            return GetIROI(1, 1);
        }
    }

    /// <summary>
    /// 圆弧卡尺ROI结构体
    /// </summary>
    public struct ROISectorCaliper : ROIStructInterface
    {
        /// <summary>
        /// 内外侧矩形在起始点方向上的边的中点横坐标
        /// </summary>
        public float StartX;
        /// <summary>
        /// 内外侧矩形在起始点方向上的边的中点纵坐标
        /// </summary>
        public float StartY;
        /// <summary>
        /// 内外侧矩形在终点方向上的边的中点横坐标
        /// </summary>
        public float EndX;
        /// <summary>
        /// 内外侧矩形在终点方向上的边的中点纵坐标
        /// </summary>
        public float EndY;
        /// <summary>
        /// 矩形径向长度
        /// </summary>
        public float Radius;
        /// <summary>
        /// 卡尺测量区域的高度
        /// </summary>
        public float CaliperHeight;
        /// <summary>
        /// 卡尺测量区域的宽度
        /// </summary>
        public float CaliperWidth;
        /// <summary>
        /// 卡尺测量线数
        /// </summary>
        public uint CaliperNum;
        /// <summary>
        /// 是否大弧度
        /// </summary>
        public uint IsLargeArc;
        /// <summary>
        /// 是否顺时针
        /// </summary>
        public uint IsClockwise;

        /// <summary>
        /// 转换为Normalize的IROI
        /// </summary>
        /// <returns></returns>
        internal IROI GetIROI(int curImageWidth, int curImageHeight)
        {
            // The endpoints scale per axis. Radius and caliper height use the width, and caliper
            // width uses the height. The uint flags become true only when equal to exactly 1, so a
            // stored 2 reads as false.
            return new NormalizedSectorCaliperROIModel()
            {
                StartPoint = new System.Windows.Point(StartX * curImageWidth, StartY * curImageHeight),
                EndPoint = new System.Windows.Point(EndX * curImageWidth, EndY * curImageHeight),
                Radius = Radius * curImageWidth,
                CaliperWidth = CaliperWidth * curImageHeight,
                CaliperHeight = CaliperHeight * curImageWidth,
                CaliperNum = CaliperNum,
                IsLargeArc = IsLargeArc == 1 ? true : false,
                IsClockwise = IsClockwise == 1 ? true : false,
            };
        }

        /// <summary>
        /// 更新IROI
        /// </summary>
        /// <param name="roi">ROI对象</param>
        internal void UpdateIROI(ISectorCaliperROI roi)
        {
            // The same rule that only 1 means true applies here, with all values copied unscaled.
            roi.StartPoint = new System.Windows.Point(StartX, StartY);
            roi.EndPoint = new System.Windows.Point(EndX, EndY);
            roi.Radius = Radius;
            roi.CaliperWidth = CaliperWidth;
            roi.CaliperHeight = CaliperHeight;
            roi.CaliperNum = CaliperNum;
            roi.IsLargeArc = IsLargeArc == 1 ? true : false;
            roi.IsClockwise = IsClockwise == 1 ? true : false;
        }

        public IROI GetNormalizeIROI(ROISelecter rOISelecter, byte version, bool isSingleRec)
        {
            return GetIROI(1, 1);
        }
    }

    /// <summary>
    /// 点ROI结构体
    /// </summary>
    public struct ROIPoint : ROIStructInterface
    {
        /// <summary>
        /// 点的横坐标
        /// </summary>
        public float X;
        /// <summary>
        /// 点的纵坐标
        /// </summary>
        public float Y;

        /// <summary>
        /// 转换为Normalize的IROI
        /// </summary>
        /// <returns></returns>
        internal IROI GetIROI(int curImageWidth, int curImageHeight)
        {
            // The point is scaled X by width and Y by height. For example, (0.25, 0.5) on an 800
            // by 600 image gives (200, 300).
            return new NormalizedPointROIModel()
            {
                CenterPoint = new System.Windows.Point(X * curImageWidth, Y * curImageHeight),
            };
        }

        /// <summary>
        /// 更新IROI
        /// </summary>
        /// <param name="roi">ROI对象</param>
        internal void UpdateIROI(IPointROI roi)
        {
            // The point is copied without scaling.
            roi.CenterPoint = new System.Windows.Point(X, Y);
        }

        public IROI GetNormalizeIROI(ROISelecter rOISelecter, byte version, bool isSingleRec)
        {
            return GetIROI(1, 1);
        }
    }

    /// <summary>
    /// 线段ROI结构体
    /// </summary>
    public struct ROILine : ROIStructInterface
    {
        /// <summary>
        /// 线段开始点横坐标
        /// </summary>
        public float StartX;
        /// <summary>
        /// 线段开始点纵坐标
        /// </summary>
        public float StartY;
        /// <summary>
        /// 线段结束点横坐标
        /// </summary>
        public float EndX;
        /// <summary>
        /// 线段结束点纵坐标
        /// </summary>
        public float EndY;

        /// <summary>
        /// 转换为Normalize的IROI
        /// </summary>
        /// <returns></returns>
        internal IROI GetIROI(int curImageWidth, int curImageHeight)
        {
            // Both endpoints are scaled per axis, X by width and Y by height.
            return new NormalizedLineROIModel()
            {
                StartPoint = new System.Windows.Point(StartX * curImageWidth, StartY * curImageHeight),
                EndPoint = new System.Windows.Point(EndX * curImageWidth, EndY * curImageHeight),
            };
        }

        /// <summary>
        /// 更新IROI
        /// </summary>
        /// <param name="roi">ROI对象</param>
        internal void UpdateIROI(ILineROI roi)
        {
            // Both endpoints are copied as stored, with no scaling.
            roi.StartPoint = new System.Windows.Point(StartX, StartY);
            roi.EndPoint = new System.Windows.Point(EndX, EndY);
        }

        public IROI GetNormalizeIROI(ROISelecter rOISelecter, byte version, bool isSingleRec)
        {
            return GetIROI(1, 1);
        }
    }

    /// <summary>
    /// 圆ROI结构体
    /// </summary>
    public struct ROICicleMes : ROIStructInterface
    {
        /// <summary>
        /// 中心点横坐标
        /// </summary>
        public float CenterX;
        /// <summary>
        /// 中心点纵坐标
        /// </summary>
        public float CenterY;
        /// <summary>
        /// 半径
        /// </summary>
        public float Radius;

        /// <summary>
        /// 转换为Normalize的IROI
        /// </summary>
        /// <returns></returns>
        internal IROI GetIROI(int curImageWidth, int curImageHeight)
        {
            // The centre is scaled per axis, while the radius uses the width only.
            return new NormalizedCircleMesROIModel()
            {
                CenterPoint = new System.Windows.Point(CenterX * curImageWidth, CenterY * curImageHeight),
                Radius = Radius * curImageWidth,
            };
        }

        /// <summary>
        /// 更新IROI
        /// </summary>
        /// <param name="roi">ROI对象</param>
        internal void UpdateIROI(ICircleMesROI roi)
        {
            // This copies the centre and the single radius unscaled.
            roi.CenterPoint = new System.Windows.Point(CenterX, CenterY);
            roi.Radius = Radius;
        }


        public IROI GetNormalizeIROI(ROISelecter rOISelecter, byte version, bool isSingleRec)
        {
            return GetIROI(1, 1);
        }
    }

    /// <summary>
    /// 矩阵圆ROI
    /// </summary>
    public struct ROIMatrixCircle : ROIStructInterface
    {
        /// <summary>
        /// 矩形中心点横坐标
        /// </summary>
        public float CenterX;
        /// <summary>
        /// 矩形中心点纵坐标
        /// </summary>
        public float CenterY;
        /// <summary>
        /// 矩形宽
        /// </summary>
        public float Width;
        /// <summary>
        /// 矩形高
        /// </summary>
        public float Height;
        /// <summary>
        /// 矩形角度
        /// </summary>
        public float Angle;
        /// <summary>
        /// 宽度方向上的圆个数
        /// </summary>
        public uint M;
        /// <summary>
        /// 高度方向上的圆个数
        /// </summary>
        public uint N;
        /// <summary>
        /// 大圆的半径
        /// </summary>
        public float MaxRadius;
        /// <summary>
        /// 小圆半径
        /// </summary>
        public float MinRadius;

        /// <summary>
        /// 转换为Normalize的IROI
        /// </summary>
        /// <returns></returns>
        internal IROI GetIROI(int curImageWidth, int curImageHeight)
        {
            // Centre, width and both radii follow the width scale, and height follows the height
            // scale. The M and N counts pass through unchanged. Angle is multiplied by
            // curImageHeight; through GetNormalizeIROI that factor is 1.
            NormalizedMatrixCircleROIModel roi = new NormalizedMatrixCircleROIModel()
            {
                CenterPoint = new System.Windows.Point(CenterX * curImageWidth, CenterY * curImageHeight),
                Width = Width * curImageWidth,
                Height = Height * curImageHeight,
                Angle = Angle * curImageHeight,
                Radius = MaxRadius * curImageWidth,
                MinRadius = MinRadius * curImageWidth,
                M = M,
                N = N,
            };

            return roi;
        }

        /// <summary>
        /// 更新IROI
        /// </summary>
        /// <param name="roi">ROI对象</param>
        internal void UpdateIROI(IMatrixCircleROI roi)
        {
            // MaxRadius goes to Radius and MinRadius to MinRadius, all copied unscaled.
            roi.CenterPoint = new System.Windows.Point(CenterX, CenterY);
            roi.Height = Height;
            roi.Width = Width;
            roi.Angle = Angle;

            roi.M = M;
            roi.N = N;
            roi.Radius = MaxRadius;
            roi.MinRadius = MinRadius;
        }

        public IROI GetNormalizeIROI(ROISelecter rOISelecter, byte version, bool isSingleRec)
        {
            return GetIROI(1, 1);
        }
    }

    /// <summary>
    /// ROI读写扩展类
    /// </summary>
    public static class RoiParamExtern
    {
        /// <summary>
        /// ROI版本
        /// </summary>
        public const byte VERSION = 0;

        /// <summary>
        /// ROI读写扩展类
        /// </summary>
        /// <param name="roi"></param>
        /// <returns></returns>
        public static byte[] GetNormalizeParseBytes(this IRectROI roi)
        {
            // The second byte is 0 for a rotatable rectangle and ROIBox.UnRotatable for an
            // IUroRectROI. ROIBox.GetIROI reads that byte back as its version to pick the model.
            byte type = 0;
            if (roi is IUroRectROI)
            {
                type = ROIBox.UnRotatable;
            }

            // The layout is a type byte, a flag byte, then five little-endian floats for centre X,
            // centre Y, width, height and angle: 22 bytes in ROIBox's field order. Values are
            // narrowed to float, so any precision beyond single is lost.
            using (var stream = new System.IO.MemoryStream())
            {
                var writer = new System.IO.BinaryWriter(stream);
                writer.Write((byte)ROIType.Box);
                writer.Write(type);
                writer.Write((float)roi.CenterPoint.X);
                writer.Write((float)roi.CenterPoint.Y);
                writer.Write((float)roi.Width);
                writer.Write((float)roi.Height);
                // Angle is written for an unrotatable rectangle too, but ROIBox.GetIROI ignores it
                // for that kind.
                writer.Write((float)roi.Angle);
                return stream.ToArray();
            }
        }
        public static byte[] GetNormalizeParseBytes(this IPolygonROI roi)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                var writer = new System.IO.BinaryWriter(stream);
                // The layout is a type byte, version 0, a uint count, then an X and a Y float for
                // each point: 2 + 4 + 8n bytes, so a triangle takes 30 bytes. This mirrors
                // ROIPolygon, whose constructor sizes Points from Num.
                writer.Write((byte)ROIType.Polygon);
                writer.Write((byte)0);
                writer.Write((uint)roi.PolygonPoints.Count);

                for (int i = 0; i < roi.PolygonPoints.Count; i++)
                {
                    writer.Write((float)roi.PolygonPoints[i].X);
                    writer.Write((float)roi.PolygonPoints[i].Y);
                }
                return stream.ToArray();
            }
        }
        /// <summary>
        /// A circle shares the SectorRing type and version 0 with ISectorROI. Only the zero start and
        /// end angles tell it apart, which is the case GetIROI turns back into a circle.
        /// </summary>
        public static byte[] GetNormalizeParseBytes(this ICircleROI roi)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                var writer = new System.IO.BinaryWriter(stream);
                // The layout is 26 bytes: the type byte, version 0, centre X and Y, min radius,
                // max radius, and two zero angles, in ROISectorRing's field order.
                writer.Write((byte)ROIType.SectorRing);
                writer.Write((byte)0);
                writer.Write((float)roi.CenterPoint.X);
                writer.Write((float)roi.CenterPoint.Y);
                writer.Write((float)roi.MinRadius);    // min radius
                writer.Write((float)roi.Radius);  // max radius
                writer.Write((float)0.0);  // start angle
                writer.Write((float)0.0);  // end angle
                return stream.ToArray();
            }
        }

        public static byte[] GetNormalizeParseBytes(this OverSectorROIModel roi)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                var writer = new System.IO.BinaryWriter(stream);
                // Version 1 tells ROISectorRing.GetIROI to build an over-sector model instead of a
                // normal sector.
                writer.Write((byte)ROIType.SectorRing);
                writer.Write((byte)1);
                writer.Write((float)roi.CenterPoint.X);
                writer.Write((float)roi.CenterPoint.Y);
                writer.Write((float)roi.MinRadius);    // min radius
                writer.Write((float)roi.Radius);  // max radius
                // The direction goes into the sign of the start angle: a clockwise start of 30 is
                // written as 30 and a counter-clockwise one as -30. A counter-clockwise start of 0
                // becomes -0, which keeps the direction because the reader divides 1 by
                // StartAngle.
                writer.Write((float)roi.StartAngle * (roi.IsClockwise ? 1 : -1));      // start angle
                // The raw range goes into the end-angle slot. The reader uses it as the range, not
                // as a second angle.
                writer.Write((float)roi._AngleRange);          // end angle
                return stream.ToArray();
            }
        }

        public static byte[] GetNormalizeParseBytes(this ISectorROI roi)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                var writer = new System.IO.BinaryWriter(stream);
                // Version 0 is written with both angles as stored. If they are equal,
                // ROISectorRing.GetIROI reads the block back as a circle instead of a sector.
                writer.Write((byte)ROIType.SectorRing);
                writer.Write((byte)0);
                writer.Write((float)roi.CenterPoint.X);
                writer.Write((float)roi.CenterPoint.Y);
                writer.Write((float)roi.MinRadius);    // min radius
                writer.Write((float)roi.Radius);  // max radius
                writer.Write((float)roi.StartAngle);  // start angle
                writer.Write((float)roi.EndAngle);    // end angle
                return stream.ToArray();
            }
        }

        public static byte[] GetNormalizeParseBytes(this ILineCaliperROI roi)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                var writer = new System.IO.BinaryWriter(stream);
                // The field order matches ROILineCaliper: the points, caliper width, caliper
                // height and rotate angle. The count comes last, written without a cast, so its
                // width in bytes follows the type of CaliperNum.
                writer.Write((byte)ROIType.LineCaliper);
                writer.Write((byte)0);
                writer.Write((float)roi.StartPoint.X);
                writer.Write((float)roi.StartPoint.Y);
                writer.Write((float)roi.EndPoint.X);
                writer.Write((float)roi.EndPoint.Y);
                writer.Write((float)roi.CaliperWidth);
                writer.Write((float)roi.CaliperHeight);
                writer.Write((float)roi.CaliperRotateAngle);
                writer.Write(roi.CaliperNum);
                return stream.ToArray();
            }
        }
        public static byte[] GetNormalizeParseBytes(this ICircleCaliperROI roi)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                var writer = new System.IO.BinaryWriter(stream);
                // The layout is the type byte, version 0, centre, radius, the angle pair, caliper
                // height and width, then a uint count: 34 bytes in ROICircleCaliper's field order.
                writer.Write((byte)ROIType.CircleCaliper);
                writer.Write((byte)0);
                writer.Write((float)roi.CenterPoint.X);
                writer.Write((float)roi.CenterPoint.Y);
                writer.Write((float)roi.Radius);
                // The start angle comes next, then an end angle slot that is always zero, so a
                // reader finds the caliper height 8 bytes after the radius.
                writer.Write((float)roi.StartAngle);
                writer.Write((float)0.0);
                writer.Write((float)roi.CaliperHeight);
                writer.Write((float)roi.CaliperWidth);
                writer.Write((uint)roi.CaliperNum);
                return stream.ToArray();
            }
        }
        public static byte[] GetNormalizeParseBytes(this ISectorCaliperROI roi)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                var writer = new System.IO.BinaryWriter(stream);
                // The field order matches ROISectorCaliper. The two booleans go out as uint 1 or
                // 0, which the struct turns back into true only for 1.
                writer.Write((byte)ROIType.SectorCaliper);
                writer.Write((byte)0);
                writer.Write((float)roi.StartPoint.X);
                writer.Write((float)roi.StartPoint.Y);
                writer.Write((float)roi.EndPoint.X);
                writer.Write((float)roi.EndPoint.Y);
                writer.Write((float)roi.Radius);
                writer.Write((float)roi.CaliperHeight);
                writer.Write((float)roi.CaliperWidth);
                // The count is written without a cast, so its byte width follows the type of
                // CaliperNum.
                writer.Write(roi.CaliperNum);
                writer.Write((uint)(roi.IsLargeArc ? 1 : 0));
                writer.Write((uint)(roi.IsClockwise ? 1 : 0));
                return stream.ToArray();
            }
        }

        public static byte[] GetNormalizeParseBytes(this IMatrixCircleROI roi)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                var writer = new System.IO.BinaryWriter(stream);
                // The matrix-circle block is tagged with the MatrixCircle type. Its layout is the
                // rectangle fields, then M and N, then the large and small radii.
                writer.Write((byte)ROIType.MatrixCircle);
                writer.Write((byte)0);
                writer.Write((float)roi.CenterPoint.X);
                writer.Write((float)roi.CenterPoint.Y);
                writer.Write((float)roi.Width);
                writer.Write((float)roi.Height);
                writer.Write((float)roi.Angle);

                // M and N are written without casts, so their widths follow their types on the
                // interface; ROIMatrixCircle holds them as uint.
                writer.Write(roi.M);
                writer.Write(roi.N);
                writer.Write((float)roi.Radius);
                writer.Write((float)roi.MinRadius);

                return stream.ToArray();
            }
        }

        public static byte[] GetNormalizeParseBytes(this IPointROI roi)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                var writer = new System.IO.BinaryWriter(stream);
                // The point block is the type byte, version 0, then X and Y as floats: 10 bytes.
                writer.Write((byte)ROIType.Point);
                writer.Write((byte)0);
                writer.Write((float)roi.CenterPoint.X);
                writer.Write((float)roi.CenterPoint.Y);

                return stream.ToArray();
            }
        }

        public static byte[] GetNormalizeParseBytes(this ILineROI roi)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                var writer = new System.IO.BinaryWriter(stream);
                // The line block is the type byte, version 0, then the start and end points as
                // four floats: 18 bytes.
                writer.Write((byte)ROIType.Line);
                writer.Write((byte)0);
                writer.Write((float)roi.StartPoint.X);
                writer.Write((float)roi.StartPoint.Y);
                writer.Write((float)roi.EndPoint.X);
                writer.Write((float)roi.EndPoint.Y);

                return stream.ToArray();
            }
        }

        public static byte[] GetNormalizeParseBytes(this ICircleMesROI roi)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                var writer = new System.IO.BinaryWriter(stream);
                // Unlike ICircleROI, this circle uses the CircleMes type and stores a single radius,
                // giving 2 + 3 × 4 = 14 bytes.
                writer.Write((byte)ROIType.CircleMes);
                writer.Write((byte)0);
                writer.Write((float)roi.CenterPoint.X);
                writer.Write((float)roi.CenterPoint.Y);
                writer.Write((float)roi.Radius);

                return stream.ToArray();
            }
        }
    }
    //EndRegion
}
