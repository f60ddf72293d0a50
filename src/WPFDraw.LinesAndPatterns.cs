/*
 * Supplies geometry and brush helpers that the WPF renderer uses for shapes and lines: point lists
 * for rounded rectangles and elliptical arcs, segment directions, unit conversion, tiled
 * fill-pattern brushes, and patterned line drawing. Line styles are the static double arrays,
 * which LineOut2 walks to paint each dash as a filled quadrilateral on drawingContext. Colours
 * arrive either as packed RGB integers for Xlsx files or as palette indices resolved through
 * document.GetPalette, chosen by excelFileType. All scaling reads the shared dpiX, dpiY, zoom and
 * pageZoom fields, which these methods never set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using JalvoRia.VBReport8.WPF.Properties;

namespace JalvoRia.VBReport8.WPF
{
    public partial class WPFDraw
    {
        #region description line slender thick, etc...

        /// <summary>
        /// Line style layout read by LineOut2. Element 0 holds flags: value 1 draws a double line
        /// and value 2 tilts the dash ends. Element 1 is the thickness. After that, dash and gap
        /// lengths alternate. A trailing 0 repeats the dash/gap cycle, and -1 in the dash slot
        /// means one solid stroke. Lengths are scaled by dpiX * zoom / 96 / 600 when drawn.
        /// </summary>
        private static double[] lineSlender = { 0.0, 1.75, -1.0 };
        private static double[] lineThick = { 0.0, 16, -1.0 };
        /// <summary>
        /// Thickness 7, dash 24, gap 8, then 0 to repeat. At 96 dpi and zoom 100 the dash is 4
        /// units, and the 1.33 gap is raised to the 2-unit minimum.
        /// </summary>
        private static double[] lineBroken = { 0.0, 7, 24, 8, 0.0 };
        private static double[] lineDot = { 0.0, 7, 8, 8, 0.0 };
        private static double[] lineThick2 = { 0.0, 24, -1.0 };
        /// <summary>
        /// Flag 1 makes LineOut2 draw two parallel lines instead of one, each with thickness 6.
        /// </summary>
        private static double[] lineDouble = { 1.0, 6, -1.0 };
        private static double[] lineNormal = { 0, 7.0, -1.0 };
        private static double[] lineMidBroken = { 0, 16.0, 72.0, 24.0, 0.0 };
        private static double[] lineSlnChain1 = { 0.0, 8, 24, 24, 72, 24, 0.0 };
        private static double[] lineMidChain1 = { 0.0, 16, 24, 24, 72, 24, 0.0 };
        private static double[] lineSlnChain2 = { 0.0, 8, 24, 24, 24, 24, 72, 24, 0.0 };
        private static double[] lineMidChain2 = { 0.0, 16, 24, 24, 24, 24, 72, 24, 0.0 };
        /// <summary>
        /// Flag 2 makes LineOut2 tilt each dash's ends by PI135 instead of squaring them.
        /// </summary>
        private static double[] lineMidChains = { 2, 20, 24, 24, 72, 24, 0.0 };
        /// <summary>
        /// Integer arrays in the same flag, thickness, -1 shape as the solid double patterns, with
        /// thicknesses 6, 3, 2 and 1.
        /// </summary>
        private static int[] line1 = { 0, 6, -1 };
        private static int[] line2 = { 0, 3, -1 };
        private static int[] line3 = { 0, 2, -1 };
        private static int[] line4 = { 0, 1, -1 };

        #endregion

        #region Common graphics functions

        /// <summary>
        /// Builds a closed polyline for a rounded rectangle, treating rc.Width and rc.Height as the
        /// right and bottom coordinates rather than sizes. The outline starts on the left edge at
        /// (X, Y + r) and runs top-left arc, top edge, top-right arc, right edge, bottom-right arc,
        /// bottom edge, bottom-left arc. pcnt returns the point count, equal to the array length.
        /// Example: r = 20 gives step 10 and 8 points per arc, so 40 points, plus a closing copy
        /// unless Y + r equals Height - r.
        /// </summary>
        internal Point[] MakeRoundRect(System.Drawing.Rectangle rc, int r, ref int pcnt)
        {
            int angle;
            var pt = new List<Point>();

            pcnt = 0;

            Point s;
            int step = 5;

            // Radii up to 90 use 10-degree steps; larger radii use 5 degrees, giving twice as many
            // arc points.
            if (r <= 90) step = 10;

            s = new Point(rc.X, rc.Y + r);
            pt.Add(s);
            pcnt++;

            angle = 180 + step;
            // Each arc skips its end angles because the straight-edge points already cover them.
            // Coordinates are truncated to int, and the degree value is scaled by dblPai / 180
            // before Math.Cos and Math.Sin.
            while (angle < 270)
            {
                s = new Point(
                    (int)(Math.Cos(angle * 2 * dblPai / 360) * r) + rc.X + r,
                    (int)(Math.Sin(angle * 2 * dblPai / 360) * r) + rc.Y + r);
                pt.Add(s);
                angle += step;
                pcnt++;
            }

            s = new Point(rc.X + r, rc.Y);
            pt.Add(s);
            pcnt++;

            s = new Point(rc.Width - r, rc.Y);
            pt.Add(s);
            pcnt++;

            angle = 270 + step;
            while (angle < 360)
            {
                s = new Point(
                    (int)(Math.Cos(angle * 2 * dblPai / 360) * r) + rc.Width - r,
                    (int)(Math.Sin(angle * 2 * dblPai / 360) * r) + rc.Y + r);
                pt.Add(s);
                angle += step;
                pcnt++;
            }

            s = new Point(rc.Width, rc.Y + r);
            pt.Add(s);
            pcnt++;

            s = new Point(rc.Width, rc.Height - r);
            pt.Add(s);
            pcnt++;

            angle = step;
            while (angle < 90)
            {
                s = new Point(
                    (int)(Math.Cos(angle * 2 * dblPai / 360) * r) + rc.Width - r,
                    (int)(Math.Sin(angle * 2 * dblPai / 360) * r) + rc.Height - r);
                pt.Add(s);
                angle += step;
                pcnt++;
            }

            s = new Point(rc.Width - r, rc.Height);
            pt.Add(s);
            pcnt++;

            s = new Point(rc.X + r, rc.Height);
            pt.Add(s);
            pcnt++;

            angle = 90 + step;
            while (angle < 180)
            {
                s = new Point(
                    (int)(Math.Cos(angle * 2 * dblPai / 360) * r) + rc.X + r,
                    (int)(Math.Sin(angle * 2 * dblPai / 360) * r) + rc.Height - r);
                pt.Add(s);
                angle += step;
                pcnt++;
            }

            s = new Point(rc.X, rc.Height - r);
            pt.Add(s);
            pcnt++;

            Point start = pt[0];
            Point end = pt[pcnt - 1];
            // Repeat the first point when the last one differs, so the outline closes.
            if (start.X != end.X || start.Y != end.Y)
            {
                pt.Add(start);
                pcnt++;
            }

            var rt = new Point[pt.Count]; // Array of points returned
            // angle is reused here as the copy index.
            for (angle = 0; angle < pt.Count; angle++)
            {
                rt[angle] = pt[angle];
            }
            return rt;
        }

        /// <summary>
        /// Writes points of the ellipse inscribed in rc into pt from index 0, one per step from
        /// angleS to angleE inclusive. pt therefore needs at least (angleE - angleS) / step + 1
        /// slots. cnt is passed by value and serves only as the write index. rc.Width and rc.Height
        /// act as the opposite corner, and Math.Abs, Math.Min and Math.Max let either corner come
        /// first.
        /// </summary>
        internal void MakeCircleArc(Point[] pt, System.Drawing.Rectangle rc, int cnt, int angleS, int angleE)
        {
            cnt = 0;

            int X = Math.Abs(rc.Width - rc.X) / 2;
            int Y = Math.Abs(rc.Height - rc.Y) / 2;
            // The larger half-axis picks the step, with the same 90 threshold as MakeRoundRect.
            int r = Math.Max(X, Y);
            int step = 5;
            int cx = Math.Min(rc.X, rc.Width);
            int cy = Math.Min(rc.Y, rc.Height);
            if (r <= 90) step = 10;

            for (int angle = angleS; angle <= angleE; angle += step, cnt++)
            {
                // Exact quarter angles take the box edge directly, with no rounding. Example: rc
                // (0, 0, 100, 60) gives X = 50, Y = 30 and step 10, so angle 0 maps to (100, 30)
                // and angle 90 to (50, 60). Y grows downward, so rising angles run clockwise on
                // screen.
                switch (angle % 360)
                {
                    case 0: pt[cnt] = new Point(Math.Max(rc.Width, rc.X), cy + Y); break;
                    case 90: pt[cnt] = new Point(cx + X, Math.Max(rc.Height, rc.Y)); break;
                    case 180: pt[cnt] = new Point(cx, cy + Y); break;
                    case 270: pt[cnt] = new Point(cx + X, cy); break;
                    default:
                        pt[cnt] = new Point(
                            (int)(Math.Cos(angle * 2 * dblPai / 360) * X) + cx + X,
                            (int)(Math.Sin(angle * 2 * dblPai / 360) * Y) + cy + Y);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the direction of the segment from pt[index] to pt[index + 1], in the range [0,
        /// 2π). PI90 is π/2. Screen Y grows downward, so PI90 points straight down and PI90 * 3
        /// points up. For example, (0,0) to (0,5) gives π/2.
        /// </summary>
        internal double GetRadian(System.Drawing.Point[] pt, int index)
        {
            double rt;
            double PI90 = 180 * dblPai / 360;
            // index -1 or the last index gives -1 for the missing endpoint's coordinates instead
            // of reading outside the array.
            int sx = index < 0 ? -1 : pt[index].X;
            int sy = index < 0 ? -1 : pt[index].Y;
            int ex = index == pt.Length - 1 ? -1 : pt[index + 1].X;
            int ey = index == pt.Length - 1 ? -1 : pt[index + 1].Y;

            // Vertical segments; two equal points also land here and return PI90.
            if (sx == ex)
            {
                if (ey < sy)
                {
                    rt = PI90 * 3;
                }
                else
                {
                    rt = PI90;
                }
            }
            else if (sy == ey)
            {
                if (ex < sx)
                {
                    rt = PI90 * 2;
                }
                else
                {
                    rt = 0;
                }
            }
            else if (sy <= ey)
            {
                if (sx <= ex)
                {
                    // Down-right quadrant: Atan of dy/dx gives 0 up to PI90, e.g. (0,0) to (10,10)
                    // gives π/4.
                    rt = Math.Atan((double)(ey - sy) / (double)(ex - sx));
                }
                else
                {
                    // Down-left quadrant: the angle is measured from the downward axis and PI90 is
                    // added, giving PI90 to PI90 * 2.
                    rt = Math.Atan((double)(sx - ex) / (double)(ey - sy)) + PI90;
                }
            }
            else
            {
                if (sx <= ex)
                {
                    // Up-right quadrant: the angle is measured from the upward axis and PI90 * 3
                    // is added.
                    rt = Math.Atan((double)(ex - sx) / (double)(sy - ey)) + PI90 * 3;
                }
                else
                {
                    // Up-left quadrant: the result lies between PI90 * 2 and PI90 * 3.
                    rt = Math.Atan((double)(sy - ey) / (double)(sx - ex)) + PI90 * 2;
                }
            }
            return rt;
        }

        /// <summary>
        /// Same quadrant logic as the System.Drawing overload, for WPF points with double
        /// coordinates. The comparisons are exact, so a nearly vertical segment goes through Atan
        /// rather than the axis branches.
        /// </summary>
        internal double GetRadian(Point[] pt, int index)
        {
            double rt;
            double PI90 = 180 * dblPai / 360;
            double sx = index < 0 ? -1 : pt[index].X;
            double sy = index < 0 ? -1 : pt[index].Y;
            double ex = index == pt.Length - 1 ? -1 : pt[index + 1].X;
            double ey = index == pt.Length - 1 ? -1 : pt[index + 1].Y;

            if (sx == ex)
            {
                if (ey < sy)
                {
                    rt = PI90 * 3;
                }
                else
                {
                    rt = PI90;
                }
            }
            else if (sy == ey)
            {
                if (ex < sx)
                {
                    rt = PI90 * 2;
                }
                else
                {
                    rt = 0;
                }
            }
            else if (sy <= ey)
            {
                if (sx <= ex)
                {
                    rt = Math.Atan((double)(ey - sy) / (double)(ex - sx));
                }
                else
                {
                    rt = Math.Atan((double)(sx - ex) / (double)(ey - sy)) + PI90;
                }
            }
            else
            {
                if (sx <= ex)
                {
                    rt = Math.Atan((double)(ex - sx) / (double)(sy - ey)) + PI90 * 3;
                }
                else
                {
                    rt = Math.Atan((double)(sy - ey) / (double)(sx - ex)) + PI90 * 2;
                }
            }
            return rt;
        }

        /// <summary>
        /// The Draw shape
        /// </summary>
        /// <param name="rc">Drawing area</param>
        /// <param name="shapeInfo">Shape info</param>
        /// <param name="flg">True=LineEndPoints False=Line</param>
        internal void DrawShape(System.Drawing.Rectangle rc, ShapeInfo shapeInfo, bool flg)
        {
            this.wpfDrawShape.Draw(rc, shapeInfo, flg);
        }

        /// <summary>
        /// Divides by 72, scales by dpiX and by zoom as a percentage, then divides by 12700,
        /// truncating at every division. Example: 914400 at dpiX 96 and zoom 100 passes through
        /// 12700, 1219200, 12192 and 1219200, then returns 96.
        /// </summary>
        internal int ConvertValue(uint value)
        {
            var lstOf = (uint)((value / 72 * (uint)this.dpiX) / 100 * (uint)this.zoom);
            var l = lstOf / (uint)12700;
            return (int)l;
        }

        /// <summary>
        /// Same formula in double arithmetic, so nothing is truncated. 914400 still gives 96.0, but
        /// 100 returns about 0.01 here, where the uint overload returns 0.
        /// </summary>
        internal double ConvertValue(double value)
        {
            double d = value / 72 * (uint)this.dpiX / 100 * (uint)this.zoom;
            double d2 = d / 12700;
            return d2;
        }

        #endregion

        #region Create patterns

        /// <summary>
        /// Create Line Pattern
        /// </summary>
        /// <param name="pattern"> Type pattern</param>
        /// <param name="foreColor">Genuine color patterns</param>
        /// <param name="backColor">Ground color pattern</param>
        /// <returns></returns>
        private Brush GetPattern(short pattern, int foreColor, int backColor)
        {
            // Effective zoom relative to pageZoom, read only when sizing pattern 9.
            int zoom = this.zoom * 96 / this.pageZoom;

            if (pattern == (short)PatternType.PatternNull)
            {
                // Empty Pattern The
                return null;
            }

            if (pattern == (short)PatternType.PatternColor)
            {
                // Color The Pattern
                if (this.excelFileType == ExcelFileType.Xlsx)
                {
                    // Xlsx colours are packed with red in the low byte, green in the next and blue
                    // in the third; other files pass a palette index.
                    return new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, (byte)(backColor & 0xFF), (byte)((backColor & 0xFF00) >> 8), (byte)((backColor & 0xFF0000) >> 16)));
                }
                System.Drawing.Color c = document.GetPalette(backColor); //Palette
                return new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, c.R, c.G, c.B));
            }

            int nSide = 8;


            //Transparent <-> Full color
            switch (pattern)
            {
                // Four enum values are remapped onto resource numbers 1 to 4; every other value is
                // used directly as a resource number.
                case (int)PatternType.Pattern2: pattern = 2;
                    break;
                case (int)PatternType.Pattern3: pattern = 1;
                    break;
                case (int)PatternType.Pattern4: pattern = 3;
                    break;
                case (int)PatternType.Pattern17: pattern = 4;
                    break;
            }

            //04 heavy wine is drawn in the resolution of the display pattern 
            if (pattern == 9)
            {
                // At dpiX 96 and effective zoom 100 the integer expression is 8 * 1 = 8. The
                // result goes through Tools.Round5, is multiplied by 8 and is raised to at least
                // 8. Every other pattern keeps nSide 8, so nSide / 8 passed to CreatePattern is 1.
                nSide = 8 * (dpiX * zoom / 100 / 96);
                nSide = Tools.Round5(nSide, 16) * 8;
                if (nSide < 8) nSide = 8;
            }

            System.Drawing.Bitmap sDraw = null;

            // Values 1 to 20 pick bitmaps pat01 to pat20; anything else, including 0 and
            // negatives, yields no brush.
            switch (pattern - 1)
            {
                case 0: sDraw = Properties.Resources.pat01; break;
                case 1: sDraw = Properties.Resources.pat02; break;
                case 2: sDraw = Properties.Resources.pat03; break;
                case 3: sDraw = Properties.Resources.pat04; break;
                case 4: sDraw = Properties.Resources.pat05; break;
                case 5: sDraw = Properties.Resources.pat06; break;
                case 6: sDraw = Properties.Resources.pat07; break;
                case 7: sDraw = Properties.Resources.pat08; break;
                case 8: sDraw = Properties.Resources.pat09; break;
                case 9: sDraw = Properties.Resources.pat10; break;
                case 10: sDraw = Properties.Resources.pat11; break;
                case 11: sDraw = Properties.Resources.pat12; break;
                case 12: sDraw = Properties.Resources.pat13; break;
                case 13: sDraw = Properties.Resources.pat14; break;
                case 14: sDraw = Properties.Resources.pat15; break;
                case 15: sDraw = Properties.Resources.pat16; break;
                case 16: sDraw = Properties.Resources.pat17; break;
                case 17: sDraw = Properties.Resources.pat18; break;
                case 18: sDraw = Properties.Resources.pat19; break;
                case 19: sDraw = Properties.Resources.pat20; break;
                default: return null;
            }

            System.Windows.Media.Imaging.BitmapSource bs = null;
            if (this.excelFileType == ExcelFileType.Xlsx)
            {
                // Unpack the Xlsx colours the same way as the solid-colour case.
                var excelFgColor = System.Drawing.Color.FromArgb(foreColor & 0xFF, (foreColor & 0xFF00) >> 8, (foreColor & 0xFF0000) >> 16);
                var excelBgColor = System.Drawing.Color.FromArgb(backColor & 0xFF, (backColor & 0xFF00) >> 8, (backColor & 0xFF0000) >> 16);
                bs = CreatePattern(sDraw, nSide / 8, excelFgColor, excelBgColor, false);
            }
            else
            {
                bs = CreatePattern(sDraw, nSide / 8, document.GetPalette(foreColor), document.GetPalette(backColor), false);
            }

            var img = new System.Windows.Media.ImageBrush(bs);
            img.TileMode = TileMode.Tile;
            // The tile is the bitmap's pixel size scaled by zoom / 100 and dpi / 96 in absolute
            // units. An 8 x 8 bitmap at zoom 100 and 192 dpi tiles every 16 units.
            img.Viewport = new Rect(0, 0, sDraw.Width * this.zoom * dpiX / 96d / 100d, sDraw.Height * this.zoom * dpiY / 96d / 100d);
            // sDraw is disposed only after its Width and Height have been read for the viewport.
            sDraw.Dispose();
            img.ViewportUnits = BrushMappingMode.Absolute;
            return img;
        }

        #endregion

        #region LineOut

        /// <summary>
        /// LineOut
        /// </summary>
        /// <param name="sx">Start pixel position X</param>
        /// <param name="sy">Start pixel position Y</param>
        /// <param name="ex">End pixel position X</param>
        /// <param name="ey">End pixel position Y</param>
        /// <param name="color">Color pattern</param>
        /// <param name="line">Line type</param>
        /// <param name="flg">LineEndPoints True=TransSlaseLine</param>
        private void LineOut2(double sx, double sy, double ex, double ey, 
            int color, double[] line, bool flg)
        {

            //PRINT &display drawing also in slender
            if (this.noDraw) line = lineSlender;

            double theta;
            // Work on a copy because the loops below rewrite entries: the cleared double-line
            // flag, a shortened first dash and the shifted repeat. The shared static arrays stay
            // unchanged.
            double[] Line = new double[line.Length];
            int i;
            for (i = 0; i < line.Length; i++)
            {
                Line[i] = line[i];
            }

            // Atan2 gives the direction in (-π, π], where positive angles turn clockwise because Y
            // grows downward. PI90 and PI135 come out as π/2 and 3π/4.
            theta = GetRadian360(sx, sy, ex, ey);
            double PI90 = GetRadian360(0, 0, 0, 1);
            double PI135 = GetRadian360(0, 0, -1, 1);

            if (theta == PI90 * 3) theta = PI90;
            if (theta == PI90 * 2) theta = 0;

            int zoom = this.zoom;
            double dist = Math.Sqrt(Math.Pow(sx - ex, 2d) + Math.Pow(sy - ey, 2d));

            // Other pattern
            if (((int)line[0] & 1) != 0)
            {
                // Clearing Line[0] makes the two recursive calls draw single lines. Example at
                // dpiX 96, zoom 100: size is 2.33, raised to 3, so ls1 = ls2 = 1.5.
                Line[0] = 0.0;
                double size = 14 * dpiX * zoom / 96d / 600d;
                if (size < 3) size = 3;
                double ls1 = size / 2;
                double ls2 = size - ls1;
                // The offsets rotate (ls1, ±ls2) by theta + PI90. The first copy sits ls1 to one
                // side and the second ls2 to the other, and both extend ls2 past each end. For a
                // rightward line they run from sx - ls2 to ex + ls2 at sy + ls1 and sy - ls2.
                LineOut2(sx + ls1 * Math.Cos(theta + PI90) - ls2 * Math.Sin(theta + PI90), sy + ls1 * Math.Sin(theta + PI90) + ls2 * Math.Cos(theta + PI90), 
                    ex + ls1 * Math.Cos(theta + PI90) - (-ls2) * Math.Sin(theta + PI90), ey + ls1 * Math.Sin(theta + PI90) + (-ls2) * Math.Cos(theta + PI90), color, Line, true);
                LineOut2(sx + (-ls2) * Math.Cos(theta + PI90) - ls2 * Math.Sin(theta + PI90), sy + (-ls2) * Math.Sin(theta + PI90) + ls2 * Math.Cos(theta + PI90),
                    ex + (-ls2) * Math.Cos(theta + PI90) - (-ls2) * Math.Sin(theta + PI90), ey + (-ls2) * Math.Sin(theta + PI90) + (-ls2) * Math.Cos(theta + PI90), color, Line, true);
                return;
            }

            double angle = PI90;
            // Flag value 2 tilts the dash ends by PI135.
            if (((int)line[0] & 2) != 0) angle = PI135;

            // A thickness of -1 is treated as 0 before scaling; 7 at 96 dpi and zoom 100 becomes 7
            // * 96 * 100 / 96 / 600 = 1.17.
            var thickness = line[1];
            if (thickness == -1) thickness = 0;

            thickness = thickness * dpiX * zoom / 96 / 600;

            if (thickness < 0) thickness = 0;

            // Half the thickness goes to each side of the centre line.
            double ls11 = thickness / 2;
            double ls22 = thickness - ls11;

            double lshift = 0;
            int shno = 2;
            // Axis-aligned lines start partway into the pattern. It is walked from 0 for wLen
            // units, so the dash phase depends on the start coordinate. A solid pattern skips the
            // walk by setting lshift to wLen.
            if (sy == ey || sx == ex)
            {
                double wLen = sy;
                if (flg && sy == ey) wLen = sx;

                if (Line[shno] == -1)
                {
                    lshift = wLen;
                }

                while (lshift < wLen)
                {
                    double wEP = Line[shno] * dpiX * zoom / 96 / 600;
                    // Each scaled dash or gap is at least 2 units long at any zoom.
                    if (wEP < 2) wEP = 2;
                    lshift += wEP;
                    // A dash that overruns wLen is cut. Its unused part is converted back to
                    // pattern units and stored in Line[shno], so the first drawn dash is just that
                    // remainder.
                    if (lshift > wLen)
                    {
                        Line[shno] = (lshift - wLen) * 600 / dpiX / zoom * 96;
                        lshift = wLen;
                        break;
                    }
                    shno++; // SP pin
                    wEP = Line[shno] * dpiX * zoom / 96 / 600;
                    if (wEP < 2) wEP = 2;
                    lshift += wEP;
                    shno++; // EP pin
                    // A 0 terminator restarts the cycle at index 2 here, since Line has not been
                    // shifted yet.
                    if (Line[shno] == 0)
                    {
                        shno = 2;
                    }
                }
                // lshift ends at 0 after a cut dash, or at the unfinished part of a gap, which
                // delays the first dash.
                lshift -= wLen;
            }

            // Each pass draws one dash starting at lshift, then advances past it and the following
            // gap until dist is reached. A solid pattern (-1) jumps straight to dist and draws one
            // quadrilateral for the whole line.
            while (lshift < dist)
            {
                GetPattern(1, color, color);

                Point[] pt = new Point[4];
                double xs = sx + lshift * Math.Cos(theta);
                double ys = sy + lshift * Math.Sin(theta);
                if (Line[shno] == -1)
                {
                    lshift += dist;
                }
                else
                {
                    double wEP = Line[shno] * dpiX * zoom / 96 / 600;
                    if (wEP < 2) wEP = 2;
                    lshift += wEP; //ep
                    shno++; // with EP
                }
                

                // Clip the last dash to the line's end.
                if (lshift > dist) lshift = dist;
                double xe = sx + lshift * Math.Cos(theta);
                double ye = sy + lshift * Math.Sin(theta);

                // Each dash is a quadrilateral around the centre line, split ls11 / ls22 across
                // the two sides. Tilting by PI135 instead of PI90 gives slanted ends.
                pt[0].X = xs + ls11 * Math.Cos(theta + angle);
                pt[0].Y = ys + ls11 * Math.Sin(theta + angle);
                pt[1].X = xe + ls11 * Math.Cos(theta + angle);
                pt[1].Y = ye + ls11 * Math.Sin(theta + angle);
                pt[2].X = xe + (-ls22) * Math.Cos(theta + angle);
                pt[2].Y = ye + (-ls22) * Math.Sin(theta + angle);
                pt[3].X = xs + (-ls22) * Math.Cos(theta + angle);
                pt[3].Y = ys + (-ls22) * Math.Sin(theta + angle);

                if (Line[shno] != -1)
                {
                    double wEPP = Line[shno] * dpiX * zoom / 96 / 600;
                    if (wEPP < 2) wEPP = 2;
                    lshift += wEPP; //sp
                    shno++; // SP pin
                }

                // On the 0 terminator, the entries from index 2 of the original array are copied
                // to index 0 and shno restarts at 0, which also drops any shortened first dash.
                if (Line[shno] == 0)
                {
                    for (i = 0; i < line.Length - 2; i++)
                    {
                        Line[i] = line[i + 2];
                    }
                    shno = 0;
                }

                var c1 = new SolidColorBrush();

                // Same colour decoding as GetPattern: packed RGB for Xlsx, palette index
                // otherwise.
                if (this.excelFileType == ExcelFileType.Xlsx)
                {
                    c1.Color = System.Windows.Media.Color.FromArgb(255, (byte)(color & 0xFF), (byte)((color & 0xFF00) >> 8), (byte)((color & 0xFF0000) >> 16));
                }
                else
                {
                    System.Drawing.Color c = document.GetPalette(color); //Palette
                    c1.Color = System.Windows.Media.Color.FromArgb(255, c.R, c.G, c.B);
                }

                // An axis-aligned quadrilateral is drawn as a rectangle. rOutLine first gathers
                // the minimum X/Y in X and Y and the maximum X/Y in Width and Height, then the
                // maxima are turned into sizes.
                if ((pt[0].X == pt[1].X && pt[2].X == pt[3].X && pt[0].Y == pt[3].Y && pt[1].Y == pt[2].Y)
                    || (pt[0].Y == pt[1].Y && pt[2].Y == pt[3].Y && pt[0].X == pt[3].X && pt[1].X == pt[2].X))
                {
                    Rect rOutLine = new System.Windows.Rect(int.MaxValue, int.MaxValue, 0, 0);

                    for (i = 0; i < 4; i++)
                    {
                        if (rOutLine.Left > pt[i].X) rOutLine.X = pt[i].X;
                        if (rOutLine.Width < pt[i].X) rOutLine.Width = pt[i].X;
                        if (rOutLine.Top > pt[i].Y) rOutLine.Y = pt[i].Y;
                        if (rOutLine.Height < pt[i].Y) rOutLine.Height = pt[i].Y;
                    }

                    this.drawingContext.DrawRectangle(c1, null, new Rect(rOutLine.X, rOutLine.Y, rOutLine.Width - rOutLine.X, rOutLine.Height - rOutLine.Y));
                }
                else
                {
                    // Otherwise the four corners become an unstroked path, and with no pen only
                    // its fill is painted.
                    PathGeometry pg = new PathGeometry();
                    PathFigure pf = new PathFigure();
                    pf.StartPoint = pt[3];
                    pf.Segments.Add(new LineSegment(pt[2], false));
                    pf.Segments.Add(new LineSegment(pt[1], false));
                    pf.Segments.Add(new LineSegment(pt[0], false));
                    pg.Figures.Add(pf);

                    this.drawingContext.DrawGeometry(c1, null, pg);
                }
            }
        }

        /// <summary>
        /// Direction from start to end in radians via Math.Atan2, in the range (-π, π].
        /// </summary>
        private double GetRadian360(double sx, double sy, double ex, double ey)
        {
            double rt;

            rt = Math.Atan2(ey - sy, ex - sx);

            return rt;
        }

        #endregion
    }
}
