using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using JalvoRia.VBReport8.Shared;

namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// Draws a shape through WPFDraw: outline points, rotation, fill and line.
    /// </summary>
    internal class WPFDrawShape
    {
        private readonly WPFDraw draw;

        internal WPFDrawShape(WPFDraw draw)
        {
            this.draw = draw;
        }

        /// <summary>
        /// Draws the shape in rc, its unrotated box in drawing pixels whose Width and Height hold
        /// the right and bottom edges. flg true also puts round blobs at the line's points.
        /// </summary>
        internal void Draw(System.Drawing.Rectangle rc, ShapeInfo shapeInfo, bool flg)
        {
            Point[] pt;
            int n = 0;
            bool closed = true;
            switch (shapeInfo.kind)
            {
                case ShapeKind.RoundRectangle:
                    pt = draw.MakeRoundRect(rc, (int)draw.ConvertValue(shapeInfo.radius * 12700.0), ref n);
                    break;
                case ShapeKind.Ellipse:
                    pt = new Point[360 / 5 + 1];
                    draw.MakeCircleArc(pt, rc, ref n, 0, 360);
                    break;
                case ShapeKind.Arc:
                    // MakeCircleArc puts a point every 5 degrees, both ends included.
                    pt = new Point[Math.Max(0, shapeInfo.angleEnd - shapeInfo.angleStart) / 5 + 1];
                    draw.MakeCircleArc(pt, rc, ref n, shapeInfo.angleStart, shapeInfo.angleEnd);
                    closed = false;
                    break;
                case ShapeKind.Line:
                    pt = new[] { new Point(rc.X, rc.Y), new Point(rc.Width, rc.Height) };
                    n = 2;
                    closed = false;
                    break;
                default:
                    pt = new[] { new Point(rc.X, rc.Y), new Point(rc.Width, rc.Y), new Point(rc.Width, rc.Height), new Point(rc.X, rc.Height), new Point(rc.X, rc.Y) };
                    n = 5;
                    break;
            }
            if (n < 2)
            {
                return;
            }

            if (shapeInfo.rotation != 0)
            {
                // PolyOffset rotates about the origin, so the points are moved relative to the box
                // centre and the offset puts them back around it.
                double cx = (rc.X + rc.Width) / 2.0;
                double cy = (rc.Y + rc.Height) / 2.0;
                for (int i = 0; i < n; i++)
                {
                    pt[i].X -= cx;
                    pt[i].Y -= cy;
                }
                draw.PolyOffset(cx, cy, shapeInfo.rotation, pt, n);
            }

            if (closed)
            {
                if (shapeInfo.gradationType != 0)
                {
                    draw.DrawGradation2(pt.Min(p => p.X), pt.Min(p => p.Y), pt.Max(p => p.X), pt.Max(p => p.Y), pt,
                        shapeInfo.gradationType, shapeInfo.gradationPer1, shapeInfo.gradationPer2, shapeInfo.gradationColor1, shapeInfo.gradationColor2);
                }
                else if (!shapeInfo.fillColor.IsEmpty)
                {
                    System.Drawing.Color c = shapeInfo.fillColor;
                    var figure = new PathFigure(pt[0], new[] { new PolyLineSegment(pt.Skip(1), false) }, true);
                    draw.drawingContext.DrawGeometry(new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B)), null, new PathGeometry(new[] { figure }));
                }
            }

            if (!shapeInfo.lineColor.IsEmpty)
            {
                draw.PolylineEx(pt, n, shapeInfo.lineWeight, shapeInfo.lineStyle, shapeInfo.lineColor, System.Drawing.Color.White, null);
                if (flg)
                {
                    draw.PolylineEx(pt, n, shapeInfo.lineWeight, shapeInfo.lineStyle | (uint)LineStyle.NODRAW_POINTS, shapeInfo.lineColor, System.Drawing.Color.White, null);
                }
            }
        }
    }
}
