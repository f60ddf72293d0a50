/*
 * Draws a styled polyline into drawingContext: the outer call to PolylineEx, made with a null
 * linepat, turns the style bits into a dash table, and recursive calls that pass a table do the
 * actual drawing. The low four bits of style pick the dash shape. Bits 4–7 split the width into
 * parallel strokes, each drawn by a recursive call on offset points from MakePolyPoint with a
 * scaled width and scaled dash lengths. Bits 8–13 add a tiled bitmap pattern on top. The drawing
 * pass walks each segment in runs that alternate between drawn and blank, and renders each drawn
 * run as a filled quadrilateral, a thin line, circles or dots, with mitred joins. isCrossLine is a
 * side test used to order the vertices of a join.
 */
using JalvoRia.VBReport8.Shared;
using JalvoRia.VBReport8.Document;
using System;
using System.Windows;
using System.Windows.Media;
using JalvoRia.VBReport8.WPF.Properties;

namespace JalvoRia.VBReport8.WPF
{
    public partial class WPFDraw
    {
        /// <summary>
        /// With a null linepat, expands style into a dash table and recurses; otherwise draws
        /// pt[0..cnt-1] with linepat as alternating drawn and blank lengths, starting with drawn,
        /// in weight units and ended by a 0 entry (wrap) or a -1 entry (solid).
        /// </summary>
        public void PolylineEx(System.Windows.Point[] pt, int cnt, int weight,
            uint style, System.Drawing.Color foreColor, System.Drawing.Color backColor, Int32[] linepat)
        {
            // zoom scaled by 96/pageZoom, so it is 96 when zoom equals pageZoom; it is used only
            // for the pattern tile scale.
            int zoom96 = (zoom * 96) / pageZoom;
            // A null table marks an outer call that still has to interpret the style bits. The
            // wavy branch below recurses with linepat still null, so those calls are expanded
            // again with their new style.
            if (linepat == null)
            {
                // The wavy branch makes two passes. The first redraws the whole path with the low
                // nibble set to NODRAW_POINTS, which draws circles at run ends. The second draws
                // every segment as its own two-point polyline with the low nibble cleared, so no
                // pattern or join carries across vertices.
                if ((style & 0xf) == (uint)LineStyle.STANDARD_WAVY)
                {
                    style &= 0xfffffff0;
                    PolylineEx(pt, cnt, weight, style | (uint)LineStyle.NODRAW_POINTS, foreColor, backColor, linepat);
                    for (int lp = 0; lp < cnt - 1; lp++)
                    {
                        System.Windows.Point[] pt1 = new System.Windows.Point[2];
                        pt1[0] = pt[lp];
                        pt1[1] = pt[lp + 1];
                        PolylineEx(pt1, 2, weight, style, foreColor, backColor, linepat);
                    }
                    return;
                }
                // Both tables have ten zero-filled slots, and at most six are written. The drawing
                // pass treats the first 0 after the used entries as the point where the pattern
                // wraps back to entry 0.
                int[] lpnts = new Int32[10];
                Int32[] lpnts2 = new Int32[10];
                int pat_cnt = 0;

                // Raises thin lines to 3175, a quarter of the 12700 divisor used for the overlay
                // width. The clamp comes before the dash lengths, so they also use the clamped
                // value.
                if (weight < 3175)
                {
                    weight = 3175;
                }

                // Each case fills drawn and blank lengths in weight units and sets pat_cnt to the
                // number used. For example, DASH_DOT at weight 6350 gives 25400 drawn, then 19050
                // blank, then the 0 terminator.
                switch ((LineStyle)(style & 0xf))
                {
                    case LineStyle.DASH:
                        lpnts[0] = weight;
                        lpnts[1] = weight;
                        pat_cnt = 2;
                        break;
                    case LineStyle.DOT:
                        // DOT has a single entry, which is the spacing between dot centres: 12700
                        // up to weight 6350, and twice the weight above that.
                        lpnts[0] = weight <= 6350 ? 12700 : weight * 2;
                        pat_cnt = 1;
                        break;
                    case LineStyle.DASH_DOT:
                        lpnts[0] = weight * 4;
                        lpnts[1] = weight * 3;
                        pat_cnt = 2;
                        break;
                    case LineStyle.DASH_DOT_DOT:
                        lpnts[0] = weight * 4;
                        lpnts[1] = weight * 3;
                        lpnts[2] = weight;
                        lpnts[3] = weight * 3;
                        pat_cnt = 4;
                        break;
                    case LineStyle.LONG_DASH:
                        lpnts[0] = weight * 8;
                        lpnts[1] = weight * 3;
                        pat_cnt = 2;
                        break;
                    case LineStyle.LONG_DASH_DOT:
                        lpnts[0] = weight * 8;
                        lpnts[1] = weight * 3;
                        lpnts[2] = weight;
                        lpnts[3] = weight * 3;
                        pat_cnt = 4;
                        break;
                    case LineStyle.LONG_DASH_DOT_DOT:
                        lpnts[0] = weight * 8;
                        lpnts[1] = weight * 3;
                        lpnts[2] = weight;
                        lpnts[3] = weight * 3;
                        lpnts[4] = weight;
                        lpnts[5] = weight * 3;
                        pat_cnt = 6;
                        break;
                    default:
                        // -1 is one unbounded drawn run, so the line comes out solid.
                        lpnts[0] = -1;
                        pat_cnt = 1;
                        break;
                }

                System.Windows.Point[] _pt;
                int cnt2;
                // Bits 4–7 decide how the full width is shared among parallel strokes; the strokes
                // and gaps together always span the original width.
                switch ((LineStyle)(style & 0xf0))
                {
                    case LineStyle.TRIPLE:
                        for (int ll = 0; ll < pat_cnt; ll++)
                        {
                            lpnts2[ll] = lpnts[ll];
                        }
                        // Scaling stops at a 0 or -1 entry, so the solid marker survives. Slots
                        // past pat_cnt are never written and stay 0, which keeps the terminator.
                        for (int ll = 0; lpnts2[ll] != 0 && lpnts2[ll] != -1 && ll < pat_cnt; ll++)
                        {
                            lpnts2[ll] = lpnts2[ll] / 3;
                        }
                        // MakePolyPoint may change the count through ref, so cnt2 is reset before
                        // each call and its returned value goes to the recursive call.
                        cnt2 = cnt;
                        // This style makes two strokes, each a third of the weight wide, offset a
                        // third of the weight to each side. At weight 9000 each is 3000 wide,
                        // centred 3000 out, covering 1500 to 4500 on each side and leaving a 3000
                        // gap in the middle.
                        _pt = MakePolyPoint(pt, ref cnt2, true, ConvertValue((uint)weight / 3), false);
                        PolylineEx(_pt, cnt2, weight / 3, style, foreColor, backColor, lpnts2);
                        for (int ll = 0; ll < pat_cnt; ll++)
                        {
                            lpnts2[ll] = lpnts[ll];
                        }
                        for (int ll = 0; lpnts2[ll] != 0 && lpnts2[ll] != -1 && ll < pat_cnt; ll++)
                        {
                            lpnts2[ll] = lpnts2[ll] / 3;
                        }
                        cnt2 = cnt;
                        _pt = MakePolyPoint(pt, ref cnt2, false, ConvertValue((uint)weight / 3), false);
                        PolylineEx(_pt, cnt2, weight / 3, style, foreColor, backColor, lpnts2);
                        break;
                    // A stroke a fifth of the weight wide sits 2/5 out on one side, covering -w/2
                    // to -3w/10. A 3/5-wide stroke sits w/5 out on the other side, covering -w/10
                    // to w/2, so a w/5 gap lies between them. The dashes of each stroke are scaled
                    // like its width.
                    case LineStyle.EXT_TRIPLE_RL:
                        for (int ll = 0; ll < pat_cnt; ll++)
                        {
                            lpnts2[ll] = lpnts[ll];
                        }
                        for (int ll = 0; lpnts2[ll] != 0 && lpnts2[ll] != -1 && ll < pat_cnt; ll++)
                        {
                            lpnts2[ll] = lpnts2[ll] / 5;
                        }
                        cnt2 = cnt;
                        _pt = MakePolyPoint(pt, ref cnt2, false, ConvertValue((uint)weight * 2 / 5), false);
                        PolylineEx(_pt, cnt2, weight / 5, style, foreColor, backColor, lpnts2);
                        for (int ll = 0; ll < pat_cnt; ll++)
                        {
                            lpnts2[ll] = lpnts[ll];
                        }
                        for (int ll = 0; lpnts2[ll] != 0 && lpnts2[ll] != -1 && ll < pat_cnt; ll++)
                        {
                            lpnts2[ll] = lpnts2[ll] * 3 / 5;
                        }
                        cnt2 = cnt;
                        _pt = MakePolyPoint(pt, ref cnt2, true, ConvertValue((uint)weight / 5), false);
                        PolylineEx(_pt, cnt2, weight * 3 / 5, style, foreColor, backColor, lpnts2);
                        break;
                    // This is the mirror of the previous case: the thin stroke and the wide stroke
                    // swap sides by flipping the side flag given to MakePolyPoint.
                    case LineStyle.EXT_TRIPLE_LR:
                        for (int ll = 0; ll < pat_cnt; ll++)
                        {
                            lpnts2[ll] = lpnts[ll];
                        }
                        for (int ll = 0; lpnts2[ll] != 0 && lpnts2[ll] != -1 && ll < pat_cnt; ll++)
                        {
                            lpnts2[ll] = lpnts2[ll] / 5;
                        }
                        cnt2 = cnt;
                        _pt = MakePolyPoint(pt, ref cnt2, true, ConvertValue((uint)weight * 2 / 5), false);
                        PolylineEx(_pt, cnt2, weight / 5, style, foreColor, backColor, lpnts2);
                        for (int ll = 0; ll < pat_cnt; ll++)
                        {
                            lpnts2[ll] = lpnts[ll];
                        }
                        for (int ll = 0; lpnts2[ll] != 0 && lpnts2[ll] != -1 && ll < pat_cnt; ll++)
                        {
                            lpnts2[ll] = lpnts2[ll] * 3 / 5;
                        }
                        cnt2 = cnt;
                        _pt = MakePolyPoint(pt, ref cnt2, false, ConvertValue((uint)weight / 5), false);
                        PolylineEx(_pt, cnt2, weight * 3 / 5, style, foreColor, backColor, lpnts2);
                        break;
                    // Two outer strokes, each w/6 wide, sit 5w/12 out on each side and cover w/3
                    // to w/2. A w/3 middle stroke is drawn on the original points. This leaves w/6
                    // gaps between them.
                    case LineStyle.EXT_TRIPLE_LRL:
                        for (int ll = 0; ll < pat_cnt; ll++)
                        {
                            lpnts2[ll] = lpnts[ll];
                        }
                        for (int ll = 0; lpnts2[ll] != 0 && lpnts2[ll] != -1 && ll < pat_cnt; ll++)
                        {
                            lpnts2[ll] = lpnts2[ll] / 6;
                        }
                        cnt2 = cnt;
                        _pt = MakePolyPoint(pt, ref cnt2, false, ConvertValue((uint)weight * 5 / 12), false);
                        PolylineEx(_pt, cnt2, weight / 6, style, foreColor, backColor, lpnts2);
                        for (int ll = 0; ll < pat_cnt; ll++)
                        {
                            lpnts2[ll] = lpnts[ll];
                        }
                        for (int ll = 0; lpnts2[ll] != 0 && lpnts2[ll] != -1 && ll < pat_cnt; ll++)
                        {
                            lpnts2[ll] = lpnts2[ll] / 6;
                        }
                        cnt2 = cnt;
                        _pt = MakePolyPoint(pt, ref cnt2, true, ConvertValue((uint)weight * 5 / 12), false);
                        PolylineEx(_pt, cnt2, weight / 6, style, foreColor, backColor, lpnts2);
                        for (int ll = 0; ll < pat_cnt; ll++)
                        {
                            lpnts2[ll] = lpnts[ll];
                        }
                        for (int ll = 0; lpnts2[ll] != 0 && lpnts2[ll] != -1 && ll < pat_cnt; ll++)
                        {
                            lpnts2[ll] = lpnts2[ll] / 3;
                        }
                        PolylineEx(pt, cnt, weight / 3, style, foreColor, backColor, lpnts2);
                        break;
                    default:
                        // A single stroke draws the original points at the full weight with the
                        // unscaled table.
                        PolylineEx(pt, cnt, weight, style, foreColor, backColor, lpnts);
                        break;
                }
                // The bitmap overlay is drawn after the strokes, so it lies on top of them. It
                // follows the original points at the full clamped weight.
                if (((style & 0x3F00) >> 8) != 0)
                {
                    // This is the pattern tile scale in whole units and is never allowed below 1.
                    // With 96 dpi and zoom96 96 it gives 9216/100/75 = 1.
                    int pat_siz = dpiX * zoom96 / 100 / 75;
                    if (pat_siz == 0) pat_siz = 1;
                    // noDraw only gates the overlay; the strokes above have already gone through
                    // the recursive calls.
                    if (noDraw == false)
                    {
                        System.Drawing.Bitmap bitmap = null;
                        // A field value k from 1 to 48 selects Resources.LineK.
                        switch (((style & 0x3F00) >> 8) - 1)
                        {
                            case 0:
                                bitmap = Resources.Line01;
                                break;
                            case 1:
                                bitmap = Resources.Line02;
                                break;
                            case 2:
                                bitmap = Resources.Line03;
                                break;
                            case 3:
                                bitmap = Resources.Line04;
                                break;
                            case 4:
                                bitmap = Resources.Line05;
                                break;
                            case 5:
                                bitmap = Resources.Line06;
                                break;
                            case 6:
                                bitmap = Resources.Line07;
                                break;
                            case 7:
                                bitmap = Resources.Line08;
                                break;
                            case 8:
                                bitmap = Resources.Line09;
                                break;
                            case 9:
                                bitmap = Resources.Line10;
                                break;
                            case 10:
                                bitmap = Resources.Line11;
                                break;
                            case 11:
                                bitmap = Resources.Line12;
                                break;
                            case 12:
                                bitmap = Resources.Line13;
                                break;
                            case 13:
                                bitmap = Resources.Line14;
                                break;
                            case 14:
                                bitmap = Resources.Line15;
                                break;
                            case 15:
                                bitmap = Resources.Line16;
                                break;
                            case 16:
                                bitmap = Resources.Line17;
                                break;
                            case 17:
                                bitmap = Resources.Line18;
                                break;
                            case 18:
                                bitmap = Resources.Line19;
                                break;
                            case 19:
                                bitmap = Resources.Line20;
                                break;
                            case 20:
                                bitmap = Resources.Line21;
                                break;
                            case 21:
                                bitmap = Resources.Line22;
                                break;
                            case 22:
                                bitmap = Resources.Line23;
                                break;
                            case 23:
                                bitmap = Resources.Line24;
                                break;
                            case 24:
                                bitmap = Resources.Line25;
                                break;
                            case 25:
                                bitmap = Resources.Line26;
                                break;
                            case 26:
                                bitmap = Resources.Line27;
                                break;
                            case 27:
                                bitmap = Resources.Line28;
                                break;
                            case 28:
                                bitmap = Resources.Line29;
                                break;
                            case 29:
                                bitmap = Resources.Line30;
                                break;
                            case 30:
                                bitmap = Resources.Line31;
                                break;
                            case 31:
                                bitmap = Resources.Line32;
                                break;
                            case 32:
                                bitmap = Resources.Line33;
                                break;
                            case 33:
                                bitmap = Resources.Line34;
                                break;
                            case 34:
                                bitmap = Resources.Line35;
                                break;
                            case 35:
                                bitmap = Resources.Line36;
                                break;
                            case 36:
                                bitmap = Resources.Line37;
                                break;
                            case 37:
                                bitmap = Resources.Line38;
                                break;
                            case 38:
                                bitmap = Resources.Line39;
                                break;
                            case 39:
                                bitmap = Resources.Line40;
                                break;
                            case 40:
                                bitmap = Resources.Line41;
                                break;
                            case 41:
                                bitmap = Resources.Line42;
                                break;
                            case 42:
                                bitmap = Resources.Line43;
                                break;
                            case 43:
                                bitmap = Resources.Line44;
                                break;
                            case 44:
                                bitmap = Resources.Line45;
                                break;
                            case 45:
                                bitmap = Resources.Line46;
                                break;
                            case 46:
                                bitmap = Resources.Line47;
                                break;
                            case 47:
                                bitmap = Resources.Line48;
                                break;
                        }
                        // CreatePattern receives the tile scale and both colours, which builds the
                        // tile image for the brush.
                        var pattern = CreatePattern(bitmap, pat_siz, foreColor, backColor, false);
                        ImageBrush brush = new ImageBrush(pattern);
                        brush.TileMode = TileMode.Tile;
                        // Sets the tile size to the bitmap's pixel size scaled by zoom/100 and
                        // dpi/96, per axis. Absolute viewport units anchor tiles to drawing
                        // coordinates, so they are not stretched to each shape's bounds.
                        brush.Viewport = new Rect(0, 0, (bitmap.Width * zoom * dpiX / 96.0 / 100.0), (bitmap.Height * zoom * dpiY / 96.0 / 100.0));
                        // The bitmap is disposed only after its Width and Height have been read
                        // for the viewport.
                        bitmap.Dispose();
                        brush.ViewportUnits = BrushMappingMode.Absolute;
                        // The overlay width is weight/12700.0. For example, the minimum weight
                        // 3175 gives 0.25.
                        DrawPatternLine(brush, pt, weight / 12700.0);
                    }
                }
                return;
            }
            double θ;
            // This is half of dblPai, added to and subtracted from θ to reach the two sides of the
            // stroke.
            double PI90 = 180 * dblPai / 360;
            int llen;
            double px, py;
            // idx is true while the current run is a drawn one. It starts true because every table
            // starts with a drawn length.
            bool idx = true;
            bool start;
            bool skip = false;
            bool clearside;
            // brk marks the NODRAW_POINTS pass, which draws circles at run ends instead of filled
            // bodies.
            bool brk = ((style & 0xf) == (uint)LineStyle.NODRAW_POINTS);
            bool dot = ((style & 0xf) == (uint)LineStyle.DOT);
            // ofs is the stroke width in drawing units, at least 1. o1 and o2 are the half-widths
            // on each side of the centre line.
            double ofs = ConvertValue(weight);
            if (ofs == 0)
            {
                ofs = 1;
            }
            double o1 = ofs / 2;
            double o2 = o1;
            int[] pattn = linepat;
            int p;
            p = 0;
            // len2 is the length still left in the current pattern run. It carries across segment
            // boundaries, so dashes continue around vertices.
            int len2 = ConvertValue((uint)pattn[p]);
            if (pattn[p] == -1)
            {
                // The value is large enough that a -1 run never ends inside a segment.
                len2 = 0x1FFFFFFF;
            }
            if (len2 == 0)
            {
                // A run of 0 would leave len1 where it is and loop forever, so it is raised to 1.
                len2 = 1;
            }
            int pl, n;
            // p1 holds the outline of one piece. Entries 0 and 1 are the two sides at its start,
            // entries 2 and 3 the two sides at its end, and entry 4 repeats entry 0 to close the
            // figure. c_pt holds three consecutive vertices for the join computation.
            Point[] p1 = new Point[5];
            Point[] c_pt = new Point[5];
            var brush2 = new SolidColorBrush(Color.FromArgb(foreColor.A, foreColor.R, foreColor.G, foreColor.B));
            for (int l = 0; l < cnt - 1; l++)
            {
                θ = GetRadian360(pt[l].X, pt[l].Y, pt[l + 1].X, pt[l + 1].Y);
                {
                    double dx = Math.Abs(pt[l].X - pt[l + 1].X);
                    double dy = Math.Abs(pt[l].Y - pt[l + 1].Y);
                    // The segment length is rounded to the nearest integer and bounds the run
                    // loop.
                    llen = (int)(Math.Sqrt((dx * dx) + (dy * dy)) + 0.5);
                }
                // len1 is the distance from the segment start to the current run. For a 110-long
                // segment with runs of 30 drawn and 20 blank, pieces 0–30, 50–80 and 100–110 are
                // drawn, and 20 of the last run carries into the next segment.
                for (int len1 = 0; len1 < llen;)
                {
                    // start is true when the remaining run passes the segment end. The piece is
                    // then cut to pl = llen - len1.
                    start = (len1 + len2 > llen);

                    pl = start ? (llen - len1) : len2;
                    // Every path through this body ends in break, so it runs at most once, and
                    // only for drawn runs. Blank runs fall straight through to the advance step.
                    while (idx)
                    {
                        // skip is set after a join is drawn, so the next piece starts from the
                        // mitre points already stored in p1[0] and p1[1] instead of a square
                        // start.
                        if (skip)
                            skip = false;
                        else
                        {
                            clearside = false;
                            // The start point is truncated to whole units before the segment
                            // origin is added.
                            px = ((int)(Math.Cos(θ) * len1)) + pt[l].X;
                            py = ((int)(Math.Sin(θ) * len1)) + pt[l].Y;
                            // Each dot is a circle with a radius of half the width at the run
                            // start. idx is cleared so a dot cut by a segment end is not drawn
                            // again on the next segment.
                            if (dot)
                            {
                                Circle((int)px, (int)py, (int)o1, foreColor);
                                idx = false;
                                break;
                            }
                            if (((((style & 0x3F00) >> 8) != 0) || (o1 > 1)) && (brk == true))
                            {
                                Circle((int)px, (int)py, (int)o1, foreColor);
                            }
                            // For a closed path whose width is over 2 units or that has a bitmap
                            // overlay, the first piece starts at the mitre between the last
                            // segment and the first. This mitre is computed from pt[cnt-2], pt[0]
                            // and pt[1].
                            if (((((style & 0x3F00) >> 8) != 0) || (o1 > 1)) && (clearside == false) && (brk == false) &&
                                (l == 0) && (pt[0].X == pt[cnt - 1].X) && (len1 == 0) && (pt[0].Y == pt[cnt - 1].Y))
                            {
                                Point[] ret;
                                c_pt[0] = pt[cnt - 2];
                                c_pt[1] = pt[l];
                                c_pt[2] = pt[l + 1];
                                n = 3;
                                ret = MakePolyPoint(c_pt, ref n, true, (int)o2, false);
                                // The mitre is used only when MakePolyPoint keeps all three points
                                // on both sides. The middle returned point is the corner on that
                                // side.
                                if (n == 3)
                                {
                                    p1[1] = ret[1];
                                    n = 3;
                                    ret = MakePolyPoint(c_pt, ref n, false, (int)o1, false);
                                    if (n == 3)
                                    {
                                        p1[0] = ret[1];
                                        clearside = true;
                                    }
                                }
                            }
                            // Without a mitre, the start is square: two points at a distance of o1
                            // and o2 perpendicular to the segment.
                            if (!clearside)
                            {
                                p1[0].X = (Math.Cos(θ - PI90) * o1) + px;
                                p1[0].Y = (Math.Sin(θ - PI90) * o1) + py;
                                p1[1].X = (Math.Cos(θ + PI90) * o2) + px;
                                p1[1].Y = (Math.Sin(θ + PI90) * o2) + py;
                            }
                        }
                        clearside = false;
                        // When a wide piece reaches the segment end, it is closed with a mitre
                        // toward the next segment. On the last segment this happens only if the
                        // path is closed with more than two points, and it wraps to pt[1].
                        if (((((style & 0x3F00) >> 8) != 0) || (o1 > 1)) && (start == true) && (brk == false))
                        {
                            bool corner = false;
                            if (l == (cnt - 2))
                            {
                                if (cnt > 2 && (pt[0].X == pt[cnt - 1].X) && (pt[0].Y == pt[cnt - 1].Y))
                                {
                                    c_pt[0] = pt[l];
                                    c_pt[1] = pt[l + 1];
                                    c_pt[2] = pt[1];
                                    corner = true;
                                }
                            }
                            else
                            {
                                c_pt[0] = pt[l];
                                c_pt[1] = pt[l + 1];
                                c_pt[2] = pt[l + 2];
                                corner = true;
                            }
                            if (corner)
                            {
                                Point[] ret;
                                Point[] p4 = new Point[2];
                                n = 3;
                                ret = MakePolyPoint(c_pt, ref n, true, (int)o2, false);
                                if (n == 3)
                                {
                                    p4[1] = p1[2] = ret[1];
                                    n = 3;
                                    ret = MakePolyPoint(c_pt, ref n, false, (int)o1, false);
                                    if (n == 3)
                                    {
                                        p4[0] = p1[3] = ret[1];
                                        // The quadrilateral runs from the start sides to the mitre
                                        // points on both sides.
                                        p1[4] = p1[0];

                                        PathGeometry pg = new PathGeometry();
                                        PathFigure pf1 = new PathFigure();
                                        pf1.StartPoint = p1[0];
                                        pf1.Segments.Add(new LineSegment(p1[1], isStroked: false));
                                        // When p1[1] and p1[2] lie on opposite sides of the line
                                        // through p1[0] and p1[3], or on it, the last two vertices
                                        // are visited in swapped order.
                                        if (isCrossLine(p1[0], p1[3], p1[1], p1[2]))
                                        {
                                            pf1.Segments.Add(new LineSegment(p1[3], isStroked: false));
                                            pf1.Segments.Add(new LineSegment(p1[2], isStroked: false));
                                        }
                                        else
                                        {
                                            pf1.Segments.Add(new LineSegment(p1[2], isStroked: false));
                                            pf1.Segments.Add(new LineSegment(p1[3], isStroked: false));
                                        }
                                        pf1.Segments.Add(new LineSegment(p1[4], isStroked: false));
                                        pg.Figures.Add(pf1);
                                        drawingContext.DrawGeometry(brush2, null, pg);
                                        // The mitre points become the start of the next segment's
                                        // first piece. clearside then leaves the loop before the
                                        // square end is drawn.
                                        p1[0] = p4[0];
                                        p1[1] = p4[1];
                                        clearside = skip = true;
                                    }
                                }
                            }
                        }
                        if (clearside)
                        {
                            break;
                        }
                        // The end point is not truncated, unlike the start point.
                        px = (Math.Cos(θ) * (len1 + pl)) + pt[l].X;
                        py = (Math.Sin(θ) * (len1 + pl)) + pt[l].Y;
                        p1[3].X = (Math.Cos(θ - PI90) * o1) + px;
                        p1[3].Y = (Math.Sin(θ - PI90) * o1) + py;
                        p1[2].X = (Math.Cos(θ + PI90) * o2) + px;
                        p1[2].Y = (Math.Sin(θ + PI90) * o2) + py;
                        p1[4] = p1[0];
                        // Wide lines, bitmap-overlay styles and the circle pass use outlines. Thin
                        // solid pieces fall through to the stroked line below.
                        if ((((style & 0x3F00) >> 8) != 0) || (o1 > 1) || (brk == true))
                        {
                            // If both ends collapse to a point, one side is moved by 1 in X so the
                            // filled figure still has area.
                            if (p1[0].X == p1[1].X && p1[0].Y == p1[1].Y && p1[2].X == p1[3].X && p1[2].Y == p1[3].Y)
                            {
                                p1[1].X += 1;
                                p1[2].X += 1;
                            }
                            if (brk == true)
                            {
                                Circle((int)px, (int)py, (int)o1, foreColor);
                                break;
                            }
                            PathGeometry pg = new PathGeometry();
                            PathFigure pf = new PathFigure();
                            for (int ii = 0; ii < p1.Length; ii++)
                            {
                                if (ii == 0)
                                {
                                    pf.StartPoint = p1[ii];
                                }
                                else
                                {
                                    pf.Segments.Add(new LineSegment(p1[ii], isStroked: false));
                                }
                            }
                            pg.Figures.Add(pf);
                            drawingContext.DrawGeometry(brush2, null, pg);
                            break;
                        }
                        if (pl == llen)
                        {
                            p1[1] = pt[l];
                            p1[2] = pt[l + 1];
                        }
                        // A thin piece is stroked at width ofs between p1[1] and p1[2]. When the
                        // piece covers the whole segment, these are replaced by the exact vertices
                        // to avoid rounding drift.
                        drawingContext.DrawLine(new Pen(brush2, ofs), p1[1], p1[2]);
                        break;
                    }
                    {
                        // This adds the whole run, not pl, so a run cut at the segment end moves
                        // len1 past llen and ends the loop.
                        len1 += len2;
                        // A run that ends inside the segment moves to the next entry. For dashes,
                        // idx is also flipped between drawn and blank.
                        if (!start)
                        {
                            if (!dot)
                                idx = !idx;
                            if (pattn[p] == -1)
                            {
                                len2 = 0x1fffffff;
                            }
                            else
                            {
                                ++p;
                                // A 0 entry wraps the pattern back to its first entry.
                                if (pattn[p] == 0)
                                {
                                    p = 0;
                                }
                                len2 = ConvertValue((uint)pattn[p]);
                                if (len2 == 0)
                                {
                                    len2 = 1;
                                }
                                // Dots keep idx true so every step places a dot; each spacing step
                                // is one full run.
                                if (dot)
                                    idx = true;
                            }
                        }
                        else
                        {
                            // The uncovered part of the run carries to the next segment with idx
                            // unchanged, so a drawn run continues drawn and a blank one continues
                            // blank.
                            len2 -= pl;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true unless p3 and p4 lie strictly on the same side of the line through p1 and
        /// p2. It compares the signs of two cross products, and a zero product also counts as true.
        /// </summary>
        private bool isCrossLine(Point p1, Point p2, Point p3, Point p4)
        {
            // o is the cross product of p1-p2 and p3-p1. For p1=(0,0), p2=(10,0), p3=(0,5) and
            // p4=(0,-5), o is -50 and oo is 50, so their product is negative and the result is
            // true.
            double o = (p1.X - p2.X) * (p3.Y - p1.Y) + (p1.Y - p2.Y) * (p1.X - p3.X);
            double oo = (p1.X - p2.X) * (p4.Y - p1.Y) + (p1.Y - p2.Y) * (p1.X - p4.X);
            return !(o * oo > 0);
        }
    }
}
