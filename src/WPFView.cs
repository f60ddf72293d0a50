/*
 * Draws one page of a sheet onto a WPF DrawingContext, for printing or preview. The setters and
 * SetDpi, SetZoom and SetDefaultFont only store settings. DrawPage copies them into the single
 * WPFDraw and computes the pixel edges of the page's columns and rows, reusing them while sheet,
 * page and zoom stay the same. It then draws cell fills, the preview frame, borders, texts and
 * shapes in that order, clipped to the page grid. Document must be set before any drawing, and
 * View before ShowReportFrame or a preview.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using JalvoRia.VBReport8.Document;

namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// 1 ページ分の帳票を WPFDraw で描画します (プレビューと印刷)。
    /// </summary>
    public class WPFView
    {
        /// <summary>
        /// One WPFDraw serves every page; DrawPage overwrites its settings each time, so nothing
        /// carries over from an earlier call.
        /// </summary>
        WPFDraw wpfDraw = new WPFDraw();
        View view;
        Document document;
        System.Drawing.Graphics graphics;
        int dpiX = 96;              // レイアウトの解像度 (両方向)
        int displayDpiX = 96;       // 画面の解像度
        int displayDpiY = 96;
        int zoom = 100;             // 内部倍率
        int scale = 100;            // シートの印刷倍率
        int viewPage = 1;           // シート内のページ番号
        /// <summary>
        /// Offset is added to the margins only when the edges are computed, so a new offset shows
        /// at the next recomputation.
        /// </summary>
        System.Drawing.Point offset;
        System.Drawing.Rectangle invalidArea;
        string fontName = "";
        double fontPoint = 11;
        int fontStyle;
        int fontULine;
        int charWidth;

        // Pixel edges of the columns and rows of the page, kept until ReCalc or another sheet.
        bool reCalc = true;
        /// <summary>
        /// Cache key for columnX and rowY: the sheet, page and zoom times scale they were computed
        /// for.
        /// </summary>
        ViewData calcViewData;
        int calcPage;
        int calcZoom;
        double[] columnX;
        double[] rowY;

        #region プロパティ

        public View View
        {
            set { view = value; }
        }

        public Document Document
        {
            set { document = value; }
        }

        /// <summary>
        /// 帳票の枠組みの表示: View が保持し、描画のたびに View から読みます。
        /// </summary>
        public int ShowReportFrame
        {
            // Writes through to view, so View must already be set.
            set { view.ShowReportFrame = value; }
        }

        public bool ReCalc
        {
            // True forces the edges to be recomputed at the next draw; DrawPage clears it again.
            set { reCalc = value; }
        }

        public int ViewPage
        {
            // One-based page within the sheet; a value outside 1 to pageRect.Count draws nothing.
            set { viewPage = value; }
        }

        public System.Drawing.Point Offset
        {
            set { offset = value; }
        }

        public System.Drawing.Rectangle InvalidArea
        {
            set { invalidArea = value; }
        }

        /// <summary>
        /// 計測に使うデバイスの Graphics: WPFDraw は描画ピクセルで計測するため、単位を Pixel にします。
        /// </summary>
        public System.Drawing.Graphics Graphics
        {
            set
            {
                graphics = value;
                // Pixel units make measurements on this device match the pixels WPFDraw draws in.
                graphics.PageUnit = System.Drawing.GraphicsUnit.Pixel;
            }
        }

        #endregion

        public void SetDisplayDpi(int dpiX, int dpiY)
        {
            displayDpiX = dpiX;
            displayDpiY = dpiY;
        }

        /// <summary>
        /// レイアウトの解像度: セルも文字も両方向とも dpiX で置くため、dpiY は使いません。
        /// </summary>
        public void SetDpi(int dpiX, int dpiY)
        {
            this.dpiX = dpiX;
        }

        public void SetZoom(int zoom, int scale)
        {
            this.zoom = zoom;
            // Both are percentages and multiply: zoom 150 with scale 50 gives an effective 75
            // percent.
            this.scale = scale;
        }

        public void SetDefaultFont(string fontName, double fontPoint, int fontStyle, int fontULine, int charWidth)
        {
            this.fontName = fontName;
            this.fontPoint = fontPoint;
            this.fontStyle = fontStyle;
            this.fontULine = fontULine;
            this.charWidth = charWidth;
        }

        /// <summary>
        /// 印刷用に ViewPage のページを描画します。
        /// </summary>
        public void OnPrint(DrawingContext drawingContext, ViewData viewData, int pageNo, int allPage)
        {
            DrawPage(drawingContext, viewData, false);
        }

        /// <summary>
        /// プレビュー用に ViewPage のページを描画します。帳票の枠組みはプレビューにだけ描きます。
        /// </summary>
        internal void OnPreview(DrawingContext drawingContext, ViewData viewData, int pageNo, int allPage)
        {
            DrawPage(drawingContext, viewData, true);
        }

        private void DrawPage(DrawingContext drawingContext, ViewData viewData, bool preview)
        {
            // Missing data or a page out of range returns before the clip is pushed, so nothing
            // has to be popped.
            if (viewData == null || viewPage < 1 || viewPage > viewData.pageRect.Count)
            {
                return;
            }
            // Everything WPFDraw reads is handed over before each page.
            wpfDraw.drawingContext = drawingContext;
            wpfDraw.graphics = graphics;
            wpfDraw.document = document;
            // Read on every call, so a null document fails here.
            wpfDraw.excelFileType = document.ExcelFileType;
            wpfDraw.dpiX = dpiX;
            // Cells are placed with dpiX on both axes, so text and patterns use it too.
            wpfDraw.dpiY = dpiX;
            wpfDraw.zoom = zoom;
            // Integer percentage, at least 1: zoom 1 with scale 50 gives 50 / 100 = 0, raised to
            // 1, while dblpageZoom keeps 0.5.
            wpfDraw.pageZoom = Math.Max(1, zoom * scale / 100);
            wpfDraw.dblpageZoom = zoom * scale / 100d;
            wpfDraw.fontName = fontName;
            wpfDraw.fontPoint = fontPoint;
            wpfDraw.fontStyle = fontStyle;
            wpfDraw.fontULine = fontULine;
            wpfDraw.noDraw = false;

            System.Drawing.Rectangle page = viewData.pageRect[viewPage - 1];
            // One point of the sheet is dpiX / 72 layout pixels, drawn at zoom and the sheet's
            // scale. The same factor serves both axes, so a print with dpiY != dpiX is not
            // stretched.
            double unit = dpiX / 72d * zoom / 100d;
            double cell = unit * scale / 100d;
            if (reCalc || calcViewData != viewData || calcPage != viewPage || calcZoom != zoom * scale)
            {
                // Each array holds one more edge than the page has columns or rows, so the far
                // edge of the last one is included.
                columnX = GetEdges(viewData.columnWidth, page.X, page.Width, viewData.leftMargin * unit + offset.X, cell);
                rowY = GetEdges(viewData.rowHeight, page.Y, page.Height, viewData.topMargin * unit + offset.Y, cell);
                calcViewData = viewData;
                calcPage = viewPage;
                calcZoom = zoom * scale;
                reCalc = false;
            }
            double right = columnX[columnX.Length - 1], bottom = rowY[rowY.Length - 1];
            // Everything below, shapes included, is cut to the page grid; the Pop at the end
            // removes this clip.
            drawingContext.PushClip(new RectangleGeometry(new Rect(columnX[0], rowY[0], right - columnX[0], bottom - rowY[0])));

            // A cell is kept by its top-left position; GetCellRect cuts a span that runs past the
            // page.
            List<CellInfo> cells = new List<CellInfo>();
            foreach (CellInfo cellInfo in viewData.cells)
            {
                if (cellInfo.row >= page.Y && cellInfo.row < page.Y + page.Height &&
                    cellInfo.column >= page.X && cellInfo.column < page.X + page.Width)
                {
                    cells.Add(cellInfo);
                }
            }
            // Fills first, then the frame, borders and texts on top of them.
            foreach (CellInfo cellInfo in cells)
            {
                Rect rect = GetCellRect(cellInfo, page);
                // A gradient wins over a pattern; a cell with neither is left unfilled.
                if (cellInfo.gradationStyle != 0)
                {
                    wpfDraw.FillGradation(rect, cellInfo.gradationStyle, cellInfo.gradationColor1, cellInfo.gradationColor2);
                }
                else if (cellInfo.pattern != 0)
                {
                    wpfDraw.FillPattern(rect, cellInfo.pattern, cellInfo.patternForeColor, cellInfo.patternBackColor);
                }
            }
            // view is read only when previewing, so printing needs no View.
            if (preview && view.ShowReportFrame != 0)
            {
                // Thin grey lines on every column and row edge, drawn over the fills but under
                // borders and text.
                Pen pen = new Pen(Brushes.LightGray, 0.5);
                foreach (double x in columnX)
                {
                    drawingContext.DrawLine(pen, new Point(x, rowY[0]), new Point(x, bottom));
                }
                foreach (double y in rowY)
                {
                    drawingContext.DrawLine(pen, new Point(columnX[0], y), new Point(right, y));
                }
            }
            foreach (CellInfo cellInfo in cells)
            {
                Rect r = GetCellRect(cellInfo, page);
                // Borders come after all fills so a neighbour's fill can't cover them; index 0 to
                // 3 is top, left, bottom, right.
                wpfDraw.DrawCellBorder(r.Left, r.Top, r.Right, r.Top, cellInfo.borderColor[0], cellInfo.borderStyle[0]);
                wpfDraw.DrawCellBorder(r.Left, r.Top, r.Left, r.Bottom, cellInfo.borderColor[1], cellInfo.borderStyle[1]);
                wpfDraw.DrawCellBorder(r.Left, r.Bottom, r.Right, r.Bottom, cellInfo.borderColor[2], cellInfo.borderStyle[2]);
                wpfDraw.DrawCellBorder(r.Right, r.Top, r.Right, r.Bottom, cellInfo.borderColor[3], cellInfo.borderStyle[3]);
            }
            foreach (CellInfo cellInfo in cells)
            {
                // Cells without text runs are skipped.
                if (cellInfo.textInfo == null || cellInfo.textInfo.Length == 0)
                {
                    continue;
                }
                Rect r = GetCellRect(cellInfo, page);
                // WPFDraw rectangles carry the right and bottom edges in Width and Height.
                System.Drawing.Rectangle rc = new System.Drawing.Rectangle((int)r.Left, (int)r.Top, (int)r.Right, (int)r.Bottom);
                wpfDraw.TextOut(cellInfo.textInfo, cellInfo.textInfo.Length, rc, rc, 0, cellInfo.alignV, 0, cellInfo.alignH,
                    0, 0, rc, 0, false);
            }
            // Shapes are placed in points from the sheet's origin; the page starts at its first
            // column and row.
            double originX = columnX[0] - Sum(viewData.columnWidth, page.X) * cell;
            double originY = rowY[0] - Sum(viewData.rowHeight, page.Y) * cell;
            // Every shape of the sheet is drawn, not only this page's; the clip removes what lies
            // outside.
            foreach (ShapeInfo shapeInfo in viewData.shapes)
            {
                // As with text, the rectangle's Width and Height carry the right and bottom edges.
                int x = (int)(originX + shapeInfo.left * cell), y = (int)(originY + shapeInfo.top * cell);
                System.Drawing.Rectangle rc = new System.Drawing.Rectangle(x, y,
                    (int)(originX + (shapeInfo.left + shapeInfo.width) * cell), (int)(originY + (shapeInfo.top + shapeInfo.height) * cell));
                wpfDraw.DrawShape(rc, shapeInfo, shapeInfo.kind == ShapeKind.Line);
            }
            drawingContext.Pop();
        }

        /// <summary>
        /// セルの矩形を返します。結合セルはページの端で切ります。
        /// </summary>
        private Rect GetCellRect(CellInfo cellInfo, System.Drawing.Rectangle page)
        {
            // Indexes relative to the page, used directly into columnX and rowY.
            int column = cellInfo.column - page.X, row = cellInfo.row - page.Y;
            // A span below 1 counts as 1, and the end is capped at the page width: column 3 with
            // span 4 on a page 5 wide ends at edge 5, the last valid index.
            int columnEnd = Math.Min(column + Math.Max(1, cellInfo.columnSpan), page.Width);
            int rowEnd = Math.Min(row + Math.Max(1, cellInfo.rowSpan), page.Height);
            return new Rect(new Point(columnX[column], rowY[row]), new Point(columnX[columnEnd], rowY[rowEnd]));
        }

        /// <summary>
        /// count 本の列 (行) の端の位置を start から順に返します。
        /// </summary>
        private static double[] GetEdges(List<double> sizes, int first, int count, double start, double cell)
        {
            // Example: sizes [10, 20], first 1, count 2, start 5, cell 2 gives 5, 45, 45.
            double[] edges = new double[count + 1];
            edges[0] = start;
            for (int i = 0; i < count; i++)
            {
                // Columns or rows past the end of the list add zero width.
                edges[i + 1] = edges[i] + (first + i < sizes.Count ? sizes[first + i] : 0) * cell;
            }
            return edges;
        }

        private static double Sum(List<double> sizes, int count)
        {
            double sum = 0;
            // Adds the first count sizes, stopping early at the end of the list.
            for (int i = 0; i < count && i < sizes.Count; i++)
            {
                sum += sizes[i];
            }
            return sum;
        }
    }
}
