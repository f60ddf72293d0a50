using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// Gradient fill built by WPFDraw.DrawGradation: a type whose low 3 bits give the direction,
    /// and colour stops at 0 to 100 percent.
    /// </summary>
    internal class WPFGradation
    {
        private int type;
        private readonly GradientStopCollection stops = new GradientStopCollection();

        internal void SetType(int type)
        {
            this.type = type;
        }

        internal void Add(int position, System.Drawing.Color color)
        {
            stops.Add(new GradientStop(Color.FromRgb(color.R, color.G, color.B), position / 100.0));
        }

        /// <summary>
        /// Fills the polygon pt with the gradient laid over the area at (rcX, rcY) of size rcWidth
        /// by rcHeight. type &amp; 7: 1 top to bottom, 2 left to right, 3 top-left to bottom-right,
        /// 4 bottom-left to top-right, 5 from the top-left corner outwards, 6 and 7 from the centre
        /// outwards; any other value as 1. Nothing is drawn without stops.
        /// </summary>
        internal void Draw(WPFDraw draw, double rcX, double rcY, double rcWidth, double rcHeight, Point[] pt)
        {
            if (stops.Count == 0)
            {
                return;
            }
            GradientBrush brush;
            switch (type & 0x07)
            {
                case 2:
                    brush = new LinearGradientBrush(stops, new Point(rcX, rcY), new Point(rcX + rcWidth, rcY));
                    break;
                case 3:
                    brush = new LinearGradientBrush(stops, new Point(rcX, rcY), new Point(rcX + rcWidth, rcY + rcHeight));
                    break;
                case 4:
                    brush = new LinearGradientBrush(stops, new Point(rcX, rcY + rcHeight), new Point(rcX + rcWidth, rcY));
                    break;
                case 5:
                case 6:
                case 7:
                    // The ellipse of the last stop passes through the farthest corner of the area.
                    bool fromCorner = (type & 0x07) == 5;
                    var centre = fromCorner ? new Point(rcX, rcY) : new Point(rcX + rcWidth / 2, rcY + rcHeight / 2);
                    double reach = fromCorner ? Math.Sqrt(2) : 1 / Math.Sqrt(2);
                    brush = new RadialGradientBrush(stops)
                    {
                        Center = centre,
                        GradientOrigin = centre,
                        RadiusX = rcWidth * reach,
                        RadiusY = rcHeight * reach
                    };
                    break;
                default:
                    brush = new LinearGradientBrush(stops, new Point(rcX, rcY), new Point(rcX, rcY + rcHeight));
                    break;
            }
            brush.MappingMode = BrushMappingMode.Absolute;
            var figure = new PathFigure(pt[0], new[] { new PolyLineSegment(pt.Skip(1), false) }, true);
            draw.drawingContext.DrawGeometry(brush, null, new PathGeometry(new[] { figure }));
        }
    }
}
