using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace JalvoRia.VBReport8.WPF
{
    public partial class WPFDraw
    {
        #region Drawing state

        /// <summary>
        /// Device dpi. Drawing pixels are dpi * zoom / 100 per inch.
        /// </summary>
        internal int dpiX;
        internal int dpiY;

        /// <summary>
        /// The default font, used where a TextInfo leaves its own font empty.
        /// </summary>
        internal string fontName;
        internal double fontPoint;
        internal int fontStyle;
        internal int fontULine;

        /// <summary>
        /// The internal zoom (9600 / dpiX at 100 % on screen) and the page zoom, zoom * scale / 100.
        /// </summary>
        internal int zoom;
        internal int pageZoom;
        internal double dblpageZoom;
        internal double dblPai = Math.PI;

        /// <summary>
        /// The GDI+ Graphics used only to measure text.
        /// </summary>
        internal System.Drawing.Graphics graphics;
        internal Document document;
        internal DrawingContext drawingContext;

        /// <summary>
        /// When true, bitmap line patterns are skipped and cell borders are drawn slender.
        /// </summary>
        internal bool noDraw;

        /// <summary>
        /// Xlsx means that cell colours are packed 0x00BBGGRR values, not palette indices.
        /// </summary>
        internal ExcelFileType excelFileType;
        internal WPFDrawShape wpfDrawShape;

        public WPFDraw()
        {
            wpfDrawShape = new WPFDrawShape(this);
        }

        #endregion

        #region Drawing helpers

        /// <summary>
        /// Builds a pattern tile from a bitmap, enlarged scale times. Dark pixels take foreColor
        /// and light pixels backColor, or stay transparent when flag is true.
        /// </summary>
        internal BitmapSource CreatePattern(System.Drawing.Bitmap bitmap, int scale, System.Drawing.Color foreColor, System.Drawing.Color backColor, bool flag)
        {
            int width = bitmap.Width * scale;
            int height = bitmap.Height * scale;
            int fore = foreColor.ToArgb();
            int back = flag ? 0 : backColor.ToArgb();
            // ToArgb packs 0xAARRGGBB, which is Bgra32 in little-endian byte order.
            int[] pixels = new int[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    pixels[y * width + x] = bitmap.GetPixel(x / scale, y / scale).GetBrightness() < 0.5f ? fore : back;
                }
            }
            return BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, pixels, width * 4);
        }

        /// <summary>
        /// Strokes the polyline pt with a tiled pattern brush. width is in points and is converted
        /// to drawing pixels as ConvertValue does.
        /// </summary>
        internal void DrawPatternLine(Brush brush, Point[] pt, double width)
        {
            var figure = new PathFigure(pt[0], new[] { new PolyLineSegment(pt.Skip(1), true) }, false);
            drawingContext.DrawGeometry(null, new Pen(brush, ConvertValue(width * 12700.0)), new PathGeometry(new[] { figure }));
        }

        /// <summary>
        /// Fills a dot of radius r centred at (x, y); below 1 it is a one-pixel dot (radius 0.5).
        /// </summary>
        internal void Circle(int x, int y, int r, System.Drawing.Color color)
        {
            var brush = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
            double radius = r < 1 ? 0.5 : r;
            drawingContext.DrawEllipse(brush, null, new Point(x, y), radius, radius);
        }

        #endregion

        #region Cell drawing entry points

        /// <summary>
        /// Draws one cell border from (sx, sy) to (ex, ey) in drawing pixels. style is the Excel
        /// border code (1 thin to 13 slanted dash-dot); 0 or an unknown code draws nothing.
        /// </summary>
        internal void DrawCellBorder(double sx, double sy, double ex, double ey, int color, int style)
        {
            double[] line;
            switch (style)
            {
                case 1: line = lineNormal; break;
                case 2: line = lineThick; break;
                case 3: line = lineBroken; break;
                case 4: line = lineDot; break;
                case 5: line = lineThick2; break;
                case 6: line = lineDouble; break;
                case 7: line = lineSlender; break;
                case 8: line = lineMidBroken; break;
                case 9: line = lineSlnChain1; break;
                case 10: line = lineMidChain1; break;
                case 11: line = lineSlnChain2; break;
                case 12: line = lineMidChain2; break;
                case 13: line = lineMidChains; break;
                default: return;
            }
            LineOut2(sx, sy, ex, ey, color, line, false);
        }

        /// <summary>
        /// Paints rect with the cell pattern (PatternType or Excel pattern number).
        /// </summary>
        internal void FillPattern(Rect rect, short pattern, int foreColor, int backColor)
        {
            Brush brush = GetPattern(pattern, foreColor, backColor);
            if (brush != null)
            {
                drawingContext.DrawRectangle(brush, null, rect);
            }
        }

        /// <summary>
        /// Paints rect with the cell gradient of the given style and colours.
        /// </summary>
        internal void FillGradation(Rect rect, uint style, System.Drawing.Color color1, System.Drawing.Color color2)
        {
            DrawGradation(rect.X, rect.Y, rect.Width, rect.Height,
                new[] { rect.TopLeft, rect.TopRight, rect.BottomRight, rect.BottomLeft }, style, color1, color2);
        }

        #endregion
    }
}
