/*
 * Fills a polygon with a banded colour gradient and builds point lists for rotated, offset and
 * elliptical-arc shapes, all on the WPFDraw partial class. DrawGradation2 turns a point array into
 * a clip path, measures the gradient span inside the bounding box, and paints that span as a
 * series of solid-colour bands through the shared drawingContext. PolyOffset rotates and shifts a
 * point array in place. MakePolyPoint returns a new point array whose outline runs parallel to a
 * polyline or polygon at a fixed distance. MakeCircleArc fills a caller-supplied array with points
 * on an ellipse, using dblPai for its degree conversion as the other helpers do.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace JalvoRia.VBReport8.WPF
{
    public partial class WPFDraw
    {
        /// <summary>
        /// rcX and rcY are the left and top edges, and rcWidth and rcHeight are used as the right
        /// and bottom coordinates, since every span is computed as rcWidth - rcX and rcHeight -
        /// rcY. per1 and per2 are the percentages of that span where the blend from color1 to
        /// color2 starts and ends. type selects one of nine band layouts. pto must hold at least
        /// one point, because pto[0] is read unconditionally.
        /// </summary>
        public void DrawGradation2(double rcX, double rcY, double rcWidth, double rcHeight,
                Point[] pto, uint type, int per1, int per2, System.Drawing.Color color1, System.Drawing.Color color2)
        {
            // Sets the number of bands from the shorter side and the gradient's share of it. For a
            // box 0,0,200,100 with per1 0 and per2 100 this gives 100. It is computed before the
            // type 3, 4 and 9 rescaling below, so that rescaling changes band thickness but not
            // band count. A zero result is replaced by 1 so the divisions that follow never divide
            // by zero.
            double dDiv = Math.Min(rcWidth - rcX, rcHeight - rcY) * (per2 - per1) / 100.0;
            if (dDiv == 0)
            {
                dDiv = 1;
            }
            int r1 = color1.R, g1 = color1.G, b1 = color1.B;
            int r2 = color2.R, g2 = color2.G, b2 = color2.B;
            // Builds the closed outline of pto that every band is clipped to. The segments are
            // created unstroked because this geometry is only ever pushed as a clip and never
            // drawn.
            PathFigure pathFigure = new PathFigure();
            pathFigure.IsClosed = true;
            pathFigure.StartPoint = new Point(pto[0].X, pto[0].Y);
            PathSegmentCollection psc = new PathSegmentCollection();
            for (int i = 1; i < pto.Length; i++)
            {
                LineSegment lseg = new LineSegment(pto[i], false);
                psc.Add(lseg);
            }
            pathFigure.Segments = psc;
            PathFigureCollection pfc = new PathFigureCollection();
            pfc.Add(pathFigure);
            PathGeometry pg = new PathGeometry();
            pg.Figures = pfc;

            // The diagonal layouts sweep a line from one corner. Doubling lets it reach the
            // opposite corner. With per 0..100 on a box drw by drh, the line at dPos = dpy2 runs
            // from (rcX, rcY + 2drh) to (rcX + 2drw, rcY), and that line passes through the far
            // corner (rcX + drw, rcY + drh).
            if (type == 3 || type == 4)
            {
                per1 = per1 * 2;
                per2 = per2 * 2;
            }
            // The concentric layout insets from both sides at once, so half the span already
            // reaches the centre. This is integer division, so an odd value drops its remainder:
            // 25 becomes 12.
            if (type == 9)
            {
                per1 = per1 / 2;
                per2 = per2 / 2;
            }

            double drw = (rcWidth - rcX);
            double drh = (rcHeight - rcY);
            
            // dpx1 and dpy1 are the distances from the edge to where the gradient begins, and dpx2
            // and dpy2 are its length. For example, drw 200 with per1 20 and per2 80 gives dpx1 =
            // 40 and dpx2 = 160 - 40 = 120.
            double dpx1 = drw * per1 / 100.0, dpx2 = drw * per2 / 100.0 - dpx1;
            double dpy1 = drh * per1 / 100.0, dpy2 = drh * per2 / 100.0 - dpy1;

            // Sets the thickness of each band. The floor of 1 keeps every loop advancing. With the
            // 0,0,200,100 box and per 0..100, dpy2 is 100 and dStep is 1. After type 3 doubling,
            // dpy2 is 200 and dStep is 2, so there are still 100 bands.
            double dStep = dpy2 / dDiv;
            if (dStep < 1)
            {
                dStep = 1;
            }

            // There is no default branch, so a type outside 1 to 9 draws nothing.
            switch (type)
            {
                case 1:
                    // When dpy2 is zero or negative (per2 not above per1), the loop draws nothing.
                    // The blend factor dPos / dpy2 stays in [0, 1), so each channel lies between
                    // the two endpoints and fits in a byte. The last band is therefore slightly
                    // short of color2.
                    for (double dPos = 0; dPos < dpy2; dPos += dStep)
                    {
                        // Each band pushes the polygon clip and pops it after drawing. Keeping
                        // these paired leaves drawingContext's push stack as it was found.
                        drawingContext.PushClip(pg);
                        Point[] pt = new Point[4];
                        PathGeometry myPathGeometry = new PathGeometry();
                        PathFigure myPathFigure = new PathFigure();

                        SolidColorBrush scb = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,
                        (byte)(r1 + ((r2 - r1) * dPos / dpy2)),
                        (byte)(g1 + ((g2 - g1) * dPos / dpy2)),
                        (byte)(b1 + ((b2 - b1) * dPos / dpy2))));

                        // Horizontal band across the full box width, dStep tall, starting dpy1
                        // below the top. The last band can run up to dStep past the gradient end,
                        // but the polygon clip still bounds it.
                        pt[0].X = rcX;             pt[0].Y = rcY + dpy1 + dPos;
                        pt[1].X = rcWidth;         pt[1].Y = rcY + dpy1 + dPos;
                        pt[2].X = rcWidth;         pt[2].Y = rcY + dpy1 + dPos + dStep;
                        pt[3].X = rcX;             pt[3].Y = rcY + dpy1 + dPos + dStep;

                        myPathFigure.StartPoint = pt[0];
                        myPathFigure.Segments.Add(new LineSegment(pt[1], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[2], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[3], false));

                        myPathGeometry.Figures.Add(myPathFigure);

                        // A null pen fills the band without an outline, so neighbouring bands meet
                        // without seams.
                        drawingContext.DrawGeometry(scb, null, myPathGeometry);
                        drawingContext.Pop();
                    }
                    break;
                case 2:
                    // Vertical bands run from left to right across the full height, and the colour
                    // is blended over dpx2 instead of dpy2. The step is recomputed for the x span,
                    // as type 9 does.
                    dStep = dpx2 / dDiv;
                    if (dStep < 1)
                    {
                        dStep = 1;
                    }
                    for (double dPos = 0; dPos < dpx2; dPos += dStep)
                    {
                        drawingContext.PushClip(pg);
                        Point[] pt = new Point[4];
                        PathGeometry myPathGeometry = new PathGeometry();
                        PathFigure myPathFigure = new PathFigure();
                        SolidColorBrush scb = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,
                            (byte)(r1 + ((r2 - r1) * dPos / dpx2)),
                            (byte)(g1 + ((g2 - g1) * dPos / dpx2)),
                            (byte)(b1 + ((b2 - b1) * dPos / dpx2))));

                        pt[0].X = rcX + dpx1 + dPos;        pt[0].Y = rcY;
                        pt[1].X = rcX + dpx1 + dPos + dStep;pt[1].Y = rcY;
                        pt[2].X = rcX + dpx1 + dPos + dStep;pt[2].Y = rcHeight;
                        pt[3].X = rcX + dpx1 + dPos;        pt[3].Y = rcHeight;

                        myPathFigure.StartPoint = pt[0];
                        myPathFigure.Segments.Add(new LineSegment(pt[1], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[2], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[3], false));
                        myPathGeometry.Figures.Add(myPathFigure);

                        drawingContext.DrawGeometry(scb, null, myPathGeometry);
                        drawingContext.Pop();
                    }
                    break;
                case 3://leftup
                    for (double dPos = 0; dPos < dpy2; dPos += dStep)
                    {
                        drawingContext.PushClip(pg);
                        Point[] pt = new Point[4];
                        PathGeometry myPathGeometry = new PathGeometry();
                        PathFigure myPathFigure = new PathFigure();

                        SolidColorBrush scb = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,
                        (byte)(r1 + ((r2 - r1) * dPos / dpy2)),
                        (byte)(g1 + ((g2 - g1) * dPos / dpy2)),
                        (byte)(b1 + ((b2 - b1) * dPos / dpy2))));

                        // Quad between two parallel diagonals. Each diagonal joins a point on the
                        // left edge at depth dpy1 + dPos to a point on the top edge at dpx1 + dpx2
                        // * dPos / dpy2, so both axes advance in proportion. With per doubled on a
                        // 200 by 100 box, dPos 100 gives the line from (rcX, rcY + 100) to (rcX +
                        // 200, rcY).
                        pt[0].X = rcX;                          pt[0].Y = rcY + dpy1 + dPos;
                        pt[1].X = rcX + dpx1 + dpx2 * dPos / dpy2;         pt[1].Y = rcY;
                        pt[2].X = rcX + dpx1 + dpx2 * (dPos + dStep) / dpy2;      pt[2].Y = rcY;
                        pt[3].X = rcX;                          pt[3].Y = rcY + dpy1 + dPos + dStep;

                        myPathFigure.StartPoint = pt[0];
                        myPathFigure.Segments.Add(new LineSegment(pt[1], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[2], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[3], false));

                        myPathGeometry.Figures.Add(myPathFigure);

                        drawingContext.DrawGeometry(scb, null, myPathGeometry);
                        drawingContext.Pop();
                    }
                    break;
                case 4://rightup
                    for (double dPos = 0; dPos < dpy2; dPos += dStep)
                    {
                        drawingContext.PushClip(pg);
                        Point[] pt = new Point[4];
                        PathGeometry myPathGeometry = new PathGeometry();
                        PathFigure myPathFigure = new PathFigure();

                        SolidColorBrush scb = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,
                        (byte)(r1 + ((r2 - r1) * dPos / dpy2)),
                        (byte)(g1 + ((g2 - g1) * dPos / dpy2)),
                        (byte)(b1 + ((b2 - b1) * dPos / dpy2))));

                        // Mirror of type 3 against the right edge: x is measured leftward from
                        // rcWidth, so the sweep starts at the top-right corner.
                        pt[0].X = rcWidth;                                      pt[0].Y = rcY + dpy1 + dPos;
                        pt[1].X = rcWidth - (dpx1 + dpx2 * dPos / dpy2);          pt[1].Y = rcY;
                        pt[2].X = rcWidth - (dpx1 + dpx2 * (dPos + dStep) / dpy2); pt[2].Y = rcY;
                        pt[3].X = rcWidth;                                      pt[3].Y = rcY + dpy1 + dPos + dStep;

                        myPathFigure.StartPoint = pt[0];
                        myPathFigure.Segments.Add(new LineSegment(pt[1], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[2], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[3], false));

                        myPathGeometry.Figures.Add(myPathFigure);

                        drawingContext.DrawGeometry(scb, null, myPathGeometry);
                        drawingContext.Pop();
                    }
                    break;
                case 5:
                    for (double dPos = 0; dPos < dpy2; dPos += dStep)
                    {
                        drawingContext.PushClip(pg);
                        Point[] pt = new Point[4];
                        PathGeometry myPathGeometry = new PathGeometry();
                        PathFigure myPathFigure = new PathFigure();

                        SolidColorBrush scb = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,
                        (byte)(r1 + ((r2 - r1) * dPos / dpy2)),
                        (byte)(g1 + ((g2 - g1) * dPos / dpy2)),
                        (byte)(b1 + ((b2 - b1) * dPos / dpy2))));

                        // Horizontal arm of an L-shaped band: it runs from the left edge to the
                        // current sweep x, at the band's depth. The second rectangle below is the
                        // vertical arm from the top edge. Together they trace a corner outline
                        // around the top-left that grows with dPos, and with per 0..100 it finally
                        // reaches the bottom-right corner.
                        pt[0].X = rcX;                                  pt[0].Y = rcY + dpy1 + dPos;
                        pt[1].X = rcX + dpx1 + dpx2 * dPos / dpy2;      pt[1].Y = rcY + dpy1 + dPos;
                        pt[2].X = rcX + dpx1 + dpx2 * dPos / dpy2;      pt[2].Y = rcY + dpy1 + dPos + dStep;
                        pt[3].X = rcX;                                  pt[3].Y = rcY + dpy1 + dPos + dStep;

                        myPathFigure.StartPoint = pt[0];
                        myPathFigure.Segments.Add(new LineSegment(pt[1], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[2], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[3], false));

                        myPathGeometry.Figures.Add(myPathFigure);
     
                        // The first arm is drawn while the clip is still pushed. The single Pop
                        // after the second arm matches the one PushClip for both draws.
                        drawingContext.DrawGeometry(scb, null, myPathGeometry);

                        // A fresh array, figure and geometry are built so the second arm is not
                        // appended to the geometry already drawn.
                        pt = new Point[4];
                        myPathGeometry = new PathGeometry();
                        myPathFigure = new PathFigure();

                        pt[0].X = rcX + dpx1 + (dpx2 * dPos / dpy2);      pt[0].Y = rcY;
                        pt[1].X = rcX + dpx1 + ((dpx2 * (dPos + dStep)) / dpy2); pt[1].Y = rcY;
                        pt[2].X = rcX + dpx1 + ((dpx2 * (dPos + dStep)) / dpy2); pt[2].Y = rcY + dpy1 + dPos + dStep;
                        pt[3].X = rcX + dpx1 + (dpx2 * dPos / dpy2);             pt[3].Y = rcY + dpy1 + dPos + dStep;

                        myPathFigure.StartPoint = pt[0];
                        myPathFigure.Segments.Add(new LineSegment(pt[1], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[2], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[3], false));

                        myPathGeometry.Figures.Add(myPathFigure);

                        drawingContext.DrawGeometry(scb, null, myPathGeometry);
                        drawingContext.Pop();
                    }
                    break;
                case 6:
                    for (double dPos = 0; dPos < dpy2; dPos += dStep)
                    {
                        drawingContext.PushClip(pg);
                        Point[] pt = new Point[4];
                        PathGeometry myPathGeometry = new PathGeometry();
                        PathFigure myPathFigure = new PathFigure();

                        SolidColorBrush scb = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,
                        (byte)(r1 + ((r2 - r1) * dPos / dpy2)),
                        (byte)(g1 + ((g2 - g1) * dPos / dpy2)),
                        (byte)(b1 + ((b2 - b1) * dPos / dpy2))));

                        // Vertical arm hanging from the top edge at x mirrored from rcWidth, one
                        // sweep step wide. The second rectangle is the horizontal arm running to
                        // the right edge. This forms the L around the top-right corner.
                        pt[0].X = rcWidth - (dpx1 + (dpx2 * (dPos + dStep) / dpy2));    pt[0].Y = rcY;
                        pt[1].X = rcWidth - (dpx1 + (dpx2 * dPos / dpy2));              pt[1].Y = rcY;
                        pt[2].X = rcWidth - (dpx1 + (dpx2 * dPos / dpy2));              pt[2].Y = rcY + dpy1 + dPos;
                        pt[3].X = rcWidth - (dpx1 + (dpx2 * (dPos + dStep) / dpy2));    pt[3].Y = rcY + dpy1 + dPos;

                        myPathFigure.StartPoint = pt[0];
                        myPathFigure.Segments.Add(new LineSegment(pt[1], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[2], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[3], false));
                        myPathGeometry.Figures.Add(myPathFigure);

                        drawingContext.DrawGeometry(scb, null, myPathGeometry);

                        pt = new Point[4];
                        myPathGeometry = new PathGeometry();
                        myPathFigure = new PathFigure();

                        pt[0].X = rcWidth - (dpx1 + ((dpx2 * (dPos + dStep)) / dpy2));  pt[0].Y = rcY + dpy1 + dPos;
                        pt[1].X = rcWidth;                                              pt[1].Y = rcY + dpy1 + dPos;
                        pt[2].X = rcWidth;                                              pt[2].Y = rcY + dpy1 + dPos + dStep;
                        pt[3].X = rcWidth - (dpx1 + ((dpx2 * (dPos + dStep)) / dpy2));  pt[3].Y = rcY + dpy1 + dPos + dStep;

                        myPathFigure.StartPoint = pt[0];
                        myPathFigure.Segments.Add(new LineSegment(pt[1], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[2], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[3], false));

                        myPathGeometry.Figures.Add(myPathFigure);

                        drawingContext.DrawGeometry(scb, null, myPathGeometry);
                        drawingContext.Pop();
                    }
                    break;
                case 7:
                    for (double dPos = 0; dPos < dpy2; dPos += dStep)
                    {
                        drawingContext.PushClip(pg);
                        Point[] pt = new Point[4];
                        PathGeometry myPathGeometry = new PathGeometry();
                        PathFigure myPathFigure = new PathFigure();

                        SolidColorBrush scb = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,
                        (byte)(r1 + ((r2 - r1) * dPos / dpy2)),
                        (byte)(g1 + ((g2 - g1) * dPos / dpy2)),
                        (byte)(b1 + ((b2 - b1) * dPos / dpy2))));

                        // Bottom-right corner L: y is measured upward from rcHeight. The vertical
                        // arm stands on the bottom edge, and the second rectangle reaches the
                        // right edge.
                        pt[0].X = rcWidth - (dpx1 + (dpx2 * (dPos + dStep) / dpy2));    pt[0].Y = rcHeight - (dpy1 + dPos);
                        pt[1].X = rcWidth - (dpx1 + (dpx2 * dPos / dpy2));              pt[1].Y = rcHeight - (dpy1 + dPos);
                        pt[2].X = rcWidth - (dpx1 + (dpx2 * dPos / dpy2));              pt[2].Y = rcHeight;
                        pt[3].X = rcWidth - (dpx1 + (dpx2 * (dPos + dStep) / dpy2));    pt[3].Y = rcHeight;

                        myPathFigure.StartPoint = pt[0];
                        myPathFigure.Segments.Add(new LineSegment(pt[1], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[2], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[3], false));
                        myPathGeometry.Figures.Add(myPathFigure);

                        drawingContext.DrawGeometry(scb, null, myPathGeometry);

                        pt = new Point[4];
                        myPathGeometry = new PathGeometry();
                        myPathFigure = new PathFigure();

                        pt[0].X = rcWidth - (dpx1 + (dpx2 * (dPos + dStep) / dpy2));    pt[0].Y = rcHeight - (dpy1 + dPos + dStep);
                        pt[1].X = rcWidth;                                              pt[1].Y = rcHeight - (dpy1 + dPos + dStep);
                        pt[2].X = rcWidth;                                              pt[2].Y = rcHeight - (dpy1 + dPos);
                        pt[3].X = rcWidth - (dpx1 + (dpx2 * (dPos + dStep) / dpy2));    pt[3].Y = rcHeight - (dpy1 + dPos);

                        myPathFigure.StartPoint = pt[0];
                        myPathFigure.Segments.Add(new LineSegment(pt[1], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[2], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[3], false));
                        myPathGeometry.Figures.Add(myPathFigure);

                        drawingContext.DrawGeometry(scb, null, myPathGeometry);
                        drawingContext.Pop();
                    }
                    break;
                case 8:
                    for (double dPos = 0; dPos < dpy2; dPos += dStep)
                    {
                        drawingContext.PushClip(pg);
                        Point[] pt = new Point[4];
                        PathGeometry myPathGeometry = new PathGeometry();
                        PathFigure myPathFigure = new PathFigure();

                        SolidColorBrush scb = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,
                        (byte)(r1 + ((r2 - r1) * dPos / dpy2)),
                        (byte)(g1 + ((g2 - g1) * dPos / dpy2)),
                        (byte)(b1 + ((b2 - b1) * dPos / dpy2))));

                        // Bottom-left corner L: the horizontal arm starts at the left edge above
                        // the band, and the second rectangle's vertical arm stands on the bottom
                        // edge.
                        pt[0].X = rcX;                                  pt[0].Y = rcHeight - (dpy1 + dPos + dStep);
                        pt[1].X = rcX + (dpx1 + (dpx2 * (dPos + dStep) / dpy2));        pt[1].Y = rcHeight - (dpy1 + dPos + dStep);
                        pt[2].X = rcX + (dpx1 + (dpx2 * (dPos + dStep) / dpy2));        pt[2].Y = rcHeight - (dpy1 + dPos);
                        pt[3].X = rcX;                                  pt[3].Y = rcHeight - (dpy1 + dPos);

                        myPathFigure.StartPoint = pt[0];
                        myPathFigure.Segments.Add(new LineSegment(pt[1], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[2], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[3], false));
                        myPathGeometry.Figures.Add(myPathFigure);

                        drawingContext.DrawGeometry(scb, null, myPathGeometry);

                        pt = new Point[4];
                        myPathGeometry = new PathGeometry();
                        myPathFigure = new PathFigure();

                        pt[0].X = rcX + (dpx1 + (dpx2 * dPos / dpy2));          pt[0].Y = rcHeight - (dpy1 + dPos);
                        pt[1].X = rcX + (dpx1 + ((dpx2 * (dPos + dStep)) / dpy2));     pt[1].Y = rcHeight - (dpy1 + dPos);
                        pt[2].X = rcX + (dpx1 + ((dpx2 * (dPos + dStep)) / dpy2));     pt[2].Y = rcHeight;
                        pt[3].X = rcX + (dpx1 + (dpx2 * dPos / dpy2));          pt[3].Y = rcHeight;

                        myPathFigure.StartPoint = pt[0];
                        myPathFigure.Segments.Add(new LineSegment(pt[1], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[2], false));
                        myPathFigure.Segments.Add(new LineSegment(pt[3], false));
                        myPathGeometry.Figures.Add(myPathFigure);

                        drawingContext.DrawGeometry(scb, null, myPathGeometry);
                        drawingContext.Pop();
                    }
                    break;
                case 9:

                    // Concentric rectangles. Because the same percentages apply to both axes, dpy2
                    // > dpx2 exactly when the box is taller than wide. The loop steps along the
                    // longer axis. Each rectangle is inset further and painted over the previous
                    // one, so only a frame of each stays visible and the innermost colour ends up
                    // on top. With per 0..100 halved to 0..50, the last inset reaches about half
                    // of each side, which is the centre.
                    if (dpy2 > dpx2)
                    {
                        for (double dPos = 0; dPos < dpy2; dPos += dStep)
                        {
                            drawingContext.PushClip(pg);
                            Point[] pt = new Point[4];
                            PathGeometry myPathGeometry = new PathGeometry();
                            PathFigure myPathFigure = new PathFigure();

                            SolidColorBrush scb = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,
                            (byte)(r1 + ((r2 - r1) * dPos / dpy2)),
                            (byte)(g1 + ((g2 - g1) * dPos / dpy2)),
                            (byte)(b1 + ((b2 - b1) * dPos / dpy2))));

                            // Horizontal inset grows in proportion to the vertical inset dpy1 +
                            // dPos, keeping the rectangles similar in shape. Both sides shrink
                            // symmetrically by mirroring against rcWidth and rcHeight.
                            pt[0].X = rcX + (dpx1 + (dpx2 * dPos / dpy2));  pt[0].Y = rcY + (dpy1 + dPos);
                            pt[1].X = rcWidth - (dpx1 + (dpx2 * dPos / dpy2)); pt[1].Y = rcY + (dpy1 + dPos);
                            pt[2].X = rcWidth - (dpx1 + (dpx2 * dPos / dpy2)); pt[2].Y = rcHeight - (dpy1 + dPos);
                            pt[3].X = rcX + (dpx1 + (dpx2 * dPos / dpy2));  pt[3].Y = rcHeight - (dpy1 + dPos);

                            myPathFigure.StartPoint = pt[0];
                            myPathFigure.Segments.Add(new LineSegment(pt[1], false));
                            myPathFigure.Segments.Add(new LineSegment(pt[2], false));
                            myPathFigure.Segments.Add(new LineSegment(pt[3], false));

                            myPathGeometry.Figures.Add(myPathFigure);

                            drawingContext.DrawGeometry(scb, null, myPathGeometry);
                            drawingContext.Pop();
                        }
                    }
                    else
                    {
                        // The x axis drives this branch, so the step is recomputed from dpx2 with
                        // the same floor of 1.
                        dStep = dpx2 / dDiv;
                        if (dStep < 1)
                        {
                            dStep = 1;                            
                        }
                        for (double dPos = 0; dPos < dpx2; dPos += dStep)
                        {
                            drawingContext.PushClip(pg);
                            Point[] pt = new Point[4];
                            PathGeometry myPathGeometry = new PathGeometry();
                            PathFigure myPathFigure = new PathFigure();

                            SolidColorBrush scb = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,
                            (byte)(r1 + ((r2 - r1) * dPos / dpx2)),
                            (byte)(g1 + ((g2 - g1) * dPos / dpx2)),
                            (byte)(b1 + ((b2 - b1) * dPos / dpx2))));

                            // Here x is inset directly by dPos, and y by the proportional amount
                            // dpy2 * dPos / dpx2.
                            pt[0].X = rcX + (dpx1 + dPos);     pt[0].Y = rcY + (dpy1 + (dpy2 * dPos / dpx2));
                            pt[1].X = rcWidth - (dpx1 + dPos); pt[1].Y = rcY + (dpy1 + (dpy2 * dPos / dpx2));
                            pt[2].X = rcWidth - (dpx1 + dPos); pt[2].Y = rcHeight - (dpy1 + (dpy2 * dPos / dpx2));
                            pt[3].X = rcX + (dpx1 + dPos);     pt[3].Y = rcHeight - (dpy1 + (dpy2 * dPos / dpx2));

                            myPathFigure.StartPoint = pt[0];
                            myPathFigure.Segments.Add(new LineSegment(pt[1], false));
                            myPathFigure.Segments.Add(new LineSegment(pt[2], false));
                            myPathFigure.Segments.Add(new LineSegment(pt[3], false));
                            myPathGeometry.Figures.Add(myPathFigure);

                            drawingContext.DrawGeometry(scb, null, myPathGeometry);
                            drawingContext.Pop();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Rotates the first count points of pt about the origin (0, 0) by angle degrees, then
        /// shifts them by offsetX and offsetY, overwriting the array. Callers that want rotation
        /// about another centre must pass points relative to that centre.
        /// </summary>
        internal void PolyOffset(double offsetX, double offsetY, int angle, Point[] pt, int count)
        {
            int tt2;
            double ds;
            // Converts degrees to the radians that Math.Cos and Math.Sin take, using dblPai with
            // the same 2 * dblPai / 360 scaling as MakeCircleArc.
            double dr = angle * 2 * dblPai / 360;

            for (tt2 = 0; tt2 < count; tt2++)
            {
                // An angle of 0 skips rotation, so coordinates pass through unchanged. Any other
                // angle truncates the rotated coordinates toward zero, so 2.9 becomes 2 and -2.9
                // becomes -2.
                if (angle != 0)
                {
                    // Atan2 keeps the quadrant, so points with a negative X or on the Y axis
                    // rotate the right way.
                    ds = Math.Atan2(pt[tt2].Y, pt[tt2].X) + dr;
                    // The distance from the origin is kept, and only the direction changes by dr.
                    double drr = Math.Sqrt(pt[tt2].X * pt[tt2].X + pt[tt2].Y * pt[tt2].Y);

                    pt[tt2].X = (int)(Math.Cos(ds) * drr);
                    pt[tt2].Y = (int)(Math.Sin(ds) * drr);
                }

                // The shift is applied after rotation, so it moves the rotated shape rather than
                // its centre of rotation.
                pt[tt2].X += offsetX;
                pt[tt2].Y += offsetY;
            }
        }

        /// <summary>
        /// Builds an outline parallel to pt at distance off. flg picks the side, and edge set to
        /// true disables the two-point treatment of very sharp corners. A path whose first and last
        /// points coincide is treated as closed, and its ends are joined through the neighbouring
        /// vertices. count must be at least 2, since pt[1] is always read. On return, count holds
        /// the number of points written.
        /// </summary>
        internal Point[] MakePolyPoint(Point[] pt, ref int count, bool flg, int off, bool edge)
        {
            // Zero offset returns a plain copy of the first count points and leaves count
            // unchanged.
            if (off == 0)
            {
                Point[] polypt1 = new Point[count];
                for (int tt1 = 0; tt1 < count; tt1++)
                {
                    polypt1[tt1] = pt[tt1];
                }
                return polypt1;
            }

            // Each vertex emits one point, or two at a sharp corner, so twice the input count is
            // the most that can be written.
            Point[] polypt = new Point[count * 2];

            // PI90 is the quarter turn: MakeCircleArc's conversion maps 90 degrees to this value.
            // PI90 * 2 is therefore a half turn and PI90 * 4 a full turn.
            double PI90 = 180 * dblPai / 360;
            double dr = 0, ds = 0;

            // sign records which way the path turns at the current vertex. It is set only in the
            // turning branch below, so an open end keeps the value left by the previous pass,
            // which is false on the first pass.
            bool sign = false;
            bool success = false;
            int polyCount = 0;
            Point[] ptt = new Point[3];

            // tt1 starts at -1 so the first vertex gets its own pass. polyCount counts the output
            // points and is also advanced inside the sharp-corner branch.
            for (int tt1 = -1; tt1 < count - 1; tt1++, polyCount++)
            {
                success = false;
                //first
                if (tt1 < 0)
                {
                    // On a closed path pt[count - 1] duplicates pt[0], so the real predecessor of
                    // the first vertex is pt[count - 2].
                    if (pt[0].X == pt[count - 1].X && pt[0].Y == pt[count - 1].Y)
                    {
                        ptt[0].X = pt[count - 2].X;
                        ptt[0].Y = pt[count - 2].Y;
                        ptt[1].X = pt[0].X;
                        ptt[1].Y = pt[0].Y;
                        ptt[2].X = pt[1].X;
                        ptt[2].Y = pt[1].Y;
                    }
                    else
                    {
                        // At an open end there is no neighbouring segment, so the direction of the
                        // single segment is used with the fixed half-angle PI90.
                        ds = GetRadian360(pt[0].X, pt[0].Y, pt[1].X, pt[1].Y);
                        // A straight continuation has a half-angle of PI90. For the first open end
                        // (sign false), d works out to off + 0.5, and d3 to ds + PI90 when flg is
                        // set or ds + 3 * PI90 otherwise, which is perpendicular to the first
                        // segment on the chosen side.
                        dr = PI90;
                        success = true;
                    }
                }
                else if (tt1 < count - 2)
                {
                    // Interior vertex tt1 + 1 with its two neighbours.
                    ptt[0].X = pt[tt1].X;
                    ptt[0].Y = pt[tt1].Y;
                    ptt[1].X = pt[tt1 + 1].X;
                    ptt[1].Y = pt[tt1 + 1].Y;
                    ptt[2].X = pt[tt1 + 2].X;
                    ptt[2].Y = pt[tt1 + 2].Y;
                }//last
                else
                {
                    // The closing vertex of a closed path uses the same neighbour triple as the
                    // first vertex, so its output point lands on the first output point and the
                    // outline closes.
                    if (pt[0].X == pt[count - 1].X && pt[0].Y == pt[count - 1].Y)
                    {
                        ptt[0].X = pt[count - 2].X;
                        ptt[0].Y = pt[count - 2].Y;
                        ptt[1].X = pt[count - 1].X;
                        ptt[1].Y = pt[count - 1].Y;
                        ptt[2].X = pt[1].X;
                        ptt[2].Y = pt[1].Y;
                    }
                    else
                    {
                        // At an open far end, the direction of the last segment is used with the
                        // fixed half-angle.
                        ds = GetRadian360(pt[tt1].X, pt[tt1].Y, pt[tt1 + 1].X, pt[tt1 + 1].Y);
                        dr = PI90;
                        success = true;
                    }
                }

                if (success == false)
                {
                    // dr is the incoming segment direction and ds the outgoing one, as returned by
                    // GetRadian360.
                    dr = GetRadian360(ptt[0].X, ptt[0].Y, ptt[1].X, ptt[1].Y);
                    ds = GetRadian360(ptt[1].X, ptt[1].Y, ptt[2].X, ptt[2].Y);

                    // The branches replace dr with the angle between the reversed incoming segment
                    // and the outgoing segment, which is the corner's interior angle. sign is
                    // false when the turn from dr to ds is less than a half turn
                    // counter-clockwise. For example, a 90-degree left turn gives an interior
                    // angle of PI90, and no turn gives PI90 * 2.
                    if (dr > PI90 * 2)
                    {
                        if (ds <= dr && ds >= dr - PI90 * 2)
                        {
                            dr = PI90 * 2 + ds - dr;
                            sign = true;
                        }
                        else
                        {
                            dr = ((ds > dr) ? dr + PI90 * 2 : dr - PI90 * 2) - ds;
                            sign = false;
                        }
                    }
                    else
                    {
                        if (ds >= dr && ds <= dr + PI90 * 2)
                        {
                            dr = PI90 * 2 - ds + dr;
                            sign = false;
                        }
                        else
                        {
                            dr = ((ds < dr) ? ds + PI90 * 4 : ds) - PI90 * 2 - dr;
                            sign = true;
                        }
                    }
                    // Halved to the angle between the bisector and either segment. A straight
                    // vertex gives PI90, and a right-angle corner gives PI90 / 2.
                    dr = dr / 2;
                }

                // d is the distance along the bisector that puts the point off away from both
                // adjacent segments, plus 0.5. For a right-angle corner with off 10, d is 10 /
                // sin(PI90 / 2) + 0.5, about 14.64. If the path doubles back, the half-angle is 0
                // and the point stays on the vertex.
                double d = (dr == 0 ? 0 : Math.Abs(off / Math.Sin(dr)) + 0.5);
                // d3 is the bisector direction measured from the outgoing direction ds. flg
                // selects the side, and sign decides whether the half-angle is added directly or
                // taken from the half turn, so the point lands on the same side whichever way the
                // path bends.
                double d3 = ds + (flg ? ((sign) ? (PI90 * 2 - dr) : dr) : ((sign) ? -dr : (PI90 * 2 + dr)));

                // d > off * 6 means the sine of the half-angle is below about 1/6, a half-angle
                // under roughly 9.6 degrees, where the bisector point would land far from the
                // vertex. With off 10 the threshold is d > 60. Only interior vertices on the outer
                // side of the turn take this path, and only when edge is false.
                if (tt1 > -1 && tt1 < count - 2 && !edge && d > off * 6)
                {
                    if (flg && sign != false || (!flg && !sign))
                    {
                        if (flg)
                        {
                            d3 = PI90;
                        }
                        else
                        {
                            d3 = -PI90;
                        }
                        // off_l is how far each replacement point sits along its segment from the
                        // vertex.
                        int off_l = off;
                        dr = GetRadian360(pt[tt1].X, pt[tt1].Y, pt[tt1 + 1].X, pt[tt1 + 1].Y);
                        // The first replacement point goes off_l beyond the vertex along the
                        // incoming direction, then off sideways, because d3 is now a quarter turn
                        // to the chosen side.
                        polypt[polyCount].X = Math.Cos(dr) * off_l + Math.Cos(dr + d3) * off + pt[tt1 + 1].X;
                        polypt[polyCount].Y = Math.Sin(dr) * off_l + Math.Sin(dr + d3) * off + pt[tt1 + 1].Y;
                        polyCount++;

                        // The second point goes off_l back from the vertex along the reversed
                        // outgoing direction, then off sideways from the outgoing segment. The two
                        // points cut the sharp tip short.
                        dr = GetRadian360(pt[tt1 + 1].X, pt[tt1 + 1].Y, pt[tt1 + 2].X, pt[tt1 + 2].Y);
                        polypt[polyCount].X = Math.Cos(dr + PI90 * 2) * off_l + Math.Cos(dr + d3) * off + pt[tt1 + 1].X;
                        polypt[polyCount].Y = Math.Sin(dr + PI90 * 2) * off_l + Math.Sin(dr + d3) * off + pt[tt1 + 1].Y;
                        // The loop increment advances polyCount again, so this corner uses two
                        // output slots.
                        continue;
                    }
                }
                // Normal case: one point at distance d from the vertex along the bisector
                // direction d3.
                polypt[polyCount].X = Math.Cos(d3) * d + pt[tt1 + 1].X;
                polypt[polyCount].Y = Math.Sin(d3) * d + pt[tt1 + 1].Y;
            }
            // This equals the input count unless sharp corners added extra points.
            count = polyCount;
            return polypt;
        }

        /// <summary>
        /// Forwards the rectangle's X, Y, Width and Height unchanged into rcX, rcY, rcWidth and
        /// rcHeight of the overload below.
        /// </summary>
        internal void MakeCircleArc(Point[] pt, System.Drawing.Rectangle rc, ref int pcnt, int angleS, int angleE)
        {
            MakeCircleArc(pt, rc.X, rc.Y, rc.Width, rc.Height, ref pcnt, angleS, angleE);
        }

        /// <summary>
        /// Writes points on the ellipse inscribed in the box whose corners are (rcX, rcY) and
        /// (rcWidth, rcHeight), every 5 degrees from angleS through angleE inclusive. pt must have
        /// room for (angleE - angleS) / 5 + 1 points. pcnt is reset and returns how many were
        /// written, and it stays 0 when angleE is below angleS.
        /// </summary>
        internal void MakeCircleArc(Point[] pt, double rcX, double rcY, double rcWidth, double rcHeight,
            ref int pcnt, int angleS, int angleE)
        {
            pcnt = 0;
            int tt;
            // w and h are the semi-axes. The Abs and Min calls let the two corners be given in
            // either order.
            double w = Math.Abs(rcWidth - rcX) / 2;
            double h = Math.Abs(rcHeight - rcY) / 2;
            // A 5-degree step: 0 to 90 yields 19 points, and a start that is not a multiple of 5
            // never lands on the exact quadrant cases.
            int offset = 5;
            double x = Math.Min(rcX, rcWidth);
            double y = Math.Min(rcY, rcHeight);
            for (tt = angleS; tt <= angleE; tt += offset)
            {
                // Multiples of 90 use exact edge midpoints instead of Cos and Sin, avoiding
                // rounding error at the extremes. Because y grows downward, 90 is the bottom
                // point. In C#, tt % 360 is negative for negative tt, so -90 falls to the general
                // formula.
                switch (tt % 360)
                {
                    case 0:
                        pt[pcnt] = new Point(Math.Max(rcWidth, rcX), y + h);
                        break;
                    case 90:
                        pt[pcnt] = new Point(x + w, Math.Max(rcHeight, rcY));
                        break;
                    case 180:
                        pt[pcnt] = new Point(x, y + h);
                        break;
                    case 270:
                        pt[pcnt] = new Point(x + w, y);
                        break;
                    default:
                        // The general point is the centre (x + w, y + h) plus the cosine and sine
                        // of the angle scaled by the semi-axes.
                        pt[pcnt] = new Point(Math.Cos(tt * 2 * dblPai / 360) * w + x + w, Math.Sin(tt * 2 * dblPai / 360) * h + y + h);
                        break;
                }
                pcnt++;
            }
        }

    }
}
