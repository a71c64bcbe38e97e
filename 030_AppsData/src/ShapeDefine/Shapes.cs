using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VMControls.RenderInterface;

// The shapes a module's results are drawn as (024's display model fills them from the result
// values of the same names). Coordinates are image pixels, angles degrees.
namespace Apps.Data.ShapeDefine
{
    public class Shape
    {
        public string Tips { get; set; }
        public float CenterX { get; set; }
        public float CenterY { get; set; }
        /// <summary>The indexes of the parts drawn highlighted.</summary>
        public string HighLightIndex { get; set; }
        public double Opacity { get; set; }
        public double StrokeThickness { get; set; }
        public string Color { get; set; }
        public string FillColor { get; set; }
    }

    public class Point : Shape
    {
    }

    public class Micropoint : Shape
    {
    }

    public class PointSet : Shape
    {
    }

    /// <summary>A line through points in order, with arrows between them.</summary>
    public class Path : Shape
    {
        public List<System.Windows.Point> PathPoints { get; } = new List<System.Windows.Point>();

        /// <summary>The arrow path of a path result: through the centres of its shapes in order, in the first shape's colour.</summary>
        public static Path GetArrowPath(List<object> shapes)
        {
            var points = shapes.OfType<Shape>().ToList();
            var path = new Path();
            path.PathPoints.AddRange(points.Select(p => new System.Windows.Point(p.CenterX, p.CenterY)));
            if (points.Count > 0)
            {
                path.Color = points[0].Color;
                path.Opacity = points[0].Opacity;
                path.StrokeThickness = points[0].StrokeThickness;
            }
            return path;
        }
    }

    /// <summary>The one holder per drawing of the outline points, micro points and rectangles of its results.</summary>
    public class MultiPoint : Shape, IMultiPoint
    {
        public ObservableCollection<IOutlinePoint> OutlinePoints { get; set; }
        public ObservableCollection<IMicroPoint> MicroPoints { get; set; }
        public ObservableCollection<IRectangle> Rectangles { get; set; }
    }

    /// <summary>Outline points, drawn in Color where they pass and NgColorA where they fail.</summary>
    public class Outlinepoint : Shape
    {
        /// <summary>The outline as the platform hands it over (a QUALAVEX_MODULE_CHUNK_VALUE_EX_Data).</summary>
        public object OutLineInfo { get; set; }
        public string NgColorA { get; set; }
    }

    public class Circle : Shape
    {
        public float MajorRadius { get; set; }
        public float MinorRadius { get; set; }
    }

    public class Ellipse : Circle
    {
        public float Angle { get; set; }
    }

    public class Arc : Ellipse
    {
        public float StartAngle { get; set; }
        public float EndAngle { get; set; }
    }

    public class AnnularSector : Shape
    {
        public float OuterRadius { get; set; }
        public float InnerRadius { get; set; }
        public float StartAngle { get; set; }
        public float AngleRange { get; set; }
    }

    public class SimpleRect : Shape
    {
        public float Width { get; set; }
        public float Height { get; set; }
        public float Angle { get; set; }
    }

    public class Rect : SimpleRect
    {
        public float SkewAngleX { get; set; }
    }

    public class Line : Shape
    {
        public float StartLineX { get; set; }
        public float StartLineY { get; set; }
        public float EndLineX { get; set; }
        public float EndLineY { get; set; }
        /// <summary>Drawn across the whole image rather than between its two ends.</summary>
        public bool IsThroughLine { get; set; }
    }

    /// <summary>Two lines and the angle between them at their intersection.</summary>
    public class LineAngle : Shape
    {
        public float StartLine1X { get; set; }
        public float StartLine1Y { get; set; }
        public float EndLine1X { get; set; }
        public float EndLine1Y { get; set; }
        public float IntersectionX { get; set; }
        public float IntersectionY { get; set; }
        public float StartLine2X { get; set; }
        public float StartLine2Y { get; set; }
        public float EndLine2X { get; set; }
        public float EndLine2Y { get; set; }
        public float Angle { get; set; }
    }

    /// <summary>A coordinate system at the centre, given by the vectors of its X and Y axes.</summary>
    public class Coordinate : Shape
    {
        public float CoorDXVecX { get; set; }
        public float CoorDXVecY { get; set; }
        public float CoorDYVecX { get; set; }
        public float CoorDYVecY { get; set; }
    }

    public class Polygon : Shape
    {
        public int PointNum { get; set; }
        public System.Array PointXArray { get; set; }
        public System.Array PointYArray { get; set; }
        public List<System.Windows.Point> PolygonPoints { get; } = new List<System.Windows.Point>();
    }

    /// <summary>A shape numbered among the shapes of one result (from 1).</summary>
    public interface IIndex
    {
        int Index { get; set; }
    }

    public class Text : Shape, IIndex
    {
        public int Index { get; set; }
        public string Content { get; set; }
        public float PositionX { get; set; }
        public float PositionY { get; set; }
        public int FontSize { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }

    public class ImageTitle : Shape
    {
        public string Content { get; set; }
    }

    /// <summary>A line of text in the result record.</summary>
    public class DataRecord : Shape
    {
        public string Content { get; set; }
    }

    /// <summary>A row of the result list, one value per column.</summary>
    public class DataList : Shape
    {
        public object[] Colume { get; set; }
    }

    public class Datachart : Shape
    {
        public float VerticalAxis { get; set; }
    }

    /// <summary>The hue, saturation and intensity of the model against the sample.</summary>
    public class HsiList : Shape
    {
        public float ModelHData { get; set; }
        public float ModelSData { get; set; }
        public float ModelIData { get; set; }
        public float SampleHData { get; set; }
        public float SampleSData { get; set; }
        public float SampleIData { get; set; }
    }
}
