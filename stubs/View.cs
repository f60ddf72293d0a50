// Stand-in for the report engine's view: page layout of a sheet (MakeItem), text measurement and
// PDF output of the laid-out pages (written with PDFsharp).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using JalvoRia.VBReport8.Document;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// 帳票のレイアウト (改ページ) と PDF 出力
    /// </summary>
    public class View
    {
        /// <summary>
        /// PDF の 1 ページを保存したときの通知
        /// </summary>
        public delegate void PDFPageSavedEventHandler(object sender, PDFPageSavedEventArgs e);

        /// <summary>
        /// PDF の 1 ページを保存したとき
        /// </summary>
        public event PDFPageSavedEventHandler PDFPageSaved;

        Document document;
        int dpiX = 96;              // レイアウトの解像度
        int dpiY = 96;
        int charWidth;

        // Border line widths in points and dash styles by Excel border code 0..13.
        static readonly double[] borderWidth = { 0, 0.5, 1, 0.5, 0.5, 1.5, 1.5, 0.25, 1, 0.5, 1, 0.5, 1, 1 };
        static readonly XDashStyle[] borderDash = { XDashStyle.Solid, XDashStyle.Solid, XDashStyle.Solid, XDashStyle.Dash,
            XDashStyle.Dot, XDashStyle.Solid, XDashStyle.Solid, XDashStyle.Solid, XDashStyle.Dash, XDashStyle.DashDot,
            XDashStyle.DashDot, XDashStyle.DashDotDot, XDashStyle.DashDotDot, XDashStyle.DashDot };
        // Shape dash styles by the low nibble of the LineStyle bits (0 and 1 are solid).
        static readonly XDashStyle[] shapeDash = { XDashStyle.Solid, XDashStyle.Solid, XDashStyle.Dash, XDashStyle.Dot,
            XDashStyle.DashDot, XDashStyle.DashDotDot, XDashStyle.Dash, XDashStyle.DashDot, XDashStyle.DashDotDot };

        #region プロパティ

        /// <summary>
        /// 帳票の枠組みの表示 (ReportFrame の値)
        /// </summary>
        public int ShowReportFrame { get; set; }

        public Document Document
        {
            get { return document; }
            set { document = value; }
        }

        /// <summary>
        /// 再計算が必要かどうか
        /// </summary>
        public bool ReCalc { get; set; }

        /// <summary>
        /// シート内のページ番号
        /// </summary>
        public int ViewPage { get; set; }

        /// <summary>
        /// 描画の原点
        /// </summary>
        public System.Drawing.Point Offset { get; set; }

        /// <summary>
        /// プリンタの印刷できない領域
        /// </summary>
        public System.Drawing.Rectangle InvalidArea { get; set; }

        /// <summary>
        /// レイアウトの計測に使うデバイス
        /// </summary>
        public ViewGraphics ViewGraphics { get; set; }

        /// <summary>
        /// 最後にレイアウトしたシートの既定のフォントの文字幅 ("9" の幅, ピクセル)
        /// </summary>
        public int CharWidth
        {
            get { return charWidth; }
        }

        #endregion

        /// <summary>
        /// レイアウトの解像度を設定します。
        /// </summary>
        public void SetDpi(int dpiX, int dpiY)
        {
            this.dpiX = dpiX;
            this.dpiY = dpiY;
        }

        #region レイアウト

        /// <summary>
        /// シートをページに分けます。用紙の大きさ (レイアウト ピクセル)、pageRect、pageRectCount を設定し、
        /// ページごとに PageData を追加します。
        /// </summary>
        /// <param name="viewData">シートの帳票データ</param>
        /// <param name="sheetNo">シート番号 (0 から)</param>
        /// <param name="pageArray">全体のページの一覧</param>
        /// <returns>シートのページ数</returns>
        public int MakeItem(ViewData viewData, int sheetNo, ref List<PageData> pageArray)
        {
            int width, height;
            GetPaperSize(viewData, out width, out height);
            viewData.paperWidth = Tools.Round5((double)width * dpiX, 254);
            viewData.paperHeight = Tools.Round5((double)height * dpiY, 254);
            double scale = viewData.scale / 100d;
            List<int[]> columnBands = GetBands(viewData.columnWidth,
                (viewData.paperWidth - (viewData.leftMargin + viewData.rightMargin) * dpiX / 72) / (dpiX / 72d * scale));
            List<int[]> rowBands = GetBands(viewData.rowHeight,
                (viewData.paperHeight - (viewData.topMargin + viewData.bottomMargin) * dpiY / 72) / (dpiY / 72d * scale));
            // Pages run down the sheet first, then across.
            viewData.pageRect.Clear();
            foreach (int[] columnBand in columnBands)
            {
                foreach (int[] rowBand in rowBands)
                {
                    viewData.pageRect.Add(new System.Drawing.Rectangle(columnBand[0], rowBand[0], columnBand[1], rowBand[1]));
                    pageArray.Add(new PageData { sheetNo = sheetNo, pageNo = viewData.pageRect.Count });
                }
            }
            viewData.pageRectCount = viewData.pageRect.Count;
            if (ViewGraphics != null)
            {
                using (System.Drawing.Font font = new System.Drawing.Font(viewData.defFontName, Tools.Round5(dpiY * viewData.defFontPoint, 72),
                    System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, 0))
                {
                    charWidth = MeasureText(ViewGraphics.Graphics, "9", font).Width;
                }
            }
            return viewData.pageRectCount;
        }

        /// <summary>
        /// 文字列の大きさを測ります。
        /// </summary>
        public static System.Drawing.Size MeasureText(System.Drawing.Graphics graphics, string text, System.Drawing.Font font)
        {
            return System.Windows.Forms.TextRenderer.MeasureText(graphics, text, font);
        }

        /// <summary>
        /// 用紙の大きさ (0.1 mm) を向きに合わせて返します。横 (0) は長い辺が幅です。
        /// </summary>
        private static void GetPaperSize(ViewData viewData, out int width, out int height)
        {
            int longSide = Math.Max(viewData.paperInfo.Width, viewData.paperInfo.Height);
            int shortSide = Math.Min(viewData.paperInfo.Width, viewData.paperInfo.Height);
            width = viewData.orientation == 0 ? longSide : shortSide;
            height = viewData.orientation == 0 ? shortSide : longSide;
        }

        /// <summary>
        /// 行または列を、limit (ポイント) に収まる組 { 先頭, 数 } に分けます。組には少なくとも 1 つ入り、
        /// 行または列がないときは { 0, 0 } の 1 組です。
        /// </summary>
        private static List<int[]> GetBands(List<double> sizes, double limit)
        {
            List<int[]> bands = new List<int[]>();
            int first = 0;
            double length = 0;
            for (int i = 0; i < sizes.Count; i++)
            {
                if (i > first && length + sizes[i] > limit)
                {
                    bands.Add(new int[] { first, i - first });
                    first = i;
                    length = 0;
                }
                length += sizes[i];
            }
            bands.Add(new int[] { first, sizes.Count - first });
            return bands;
        }

        /// <summary>
        /// sizes[first] から count 個の合計 (ポイント)。リストの外は 0 です。
        /// </summary>
        private static double Span(List<double> sizes, int first, int count)
        {
            double length = 0;
            for (int i = Math.Max(first, 0); i < first + count && i < sizes.Count; i++)
            {
                length += sizes[i];
            }
            return length;
        }

        /// <summary>
        /// セルの文字列: 文字列の区間をつなぎ、制御文字 (\x01 から \x0d) を除きます。
        /// </summary>
        internal static string CellText(CellInfo cell)
        {
            StringBuilder text = new StringBuilder();
            foreach (TextInfo textInfo in cell.textInfo ?? new TextInfo[0])
            {
                foreach (char c in textInfo.text ?? "")
                {
                    if (c < '\x01' || c > '\x0d')
                    {
                        text.Append(c);
                    }
                }
            }
            return text.ToString();
        }

        #endregion

        #region PDF 出力

        /// <summary>
        /// シート 0 から sheetCount - 1 までのページを PDF としてストリームに書き込みます
        /// (ストリームは閉じません)。ページごとに PDFPageSaved を発生させます。
        /// </summary>
        /// <param name="stream">書き込み先</param>
        /// <param name="sheetCount">シート数</param>
        /// <returns>エラー番号 (中止は PrintAbort)</returns>
        public ErrorNo SavePDF(Stream stream, int sheetCount)
        {
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new GdiFontResolver();
            }
            int totalPage = 0;
            for (int i = 0; i < sheetCount; i++)
            {
                totalPage += document.ViewData[i].pageRectCount;
            }
            if (totalPage == 0)
            {
                return ErrorNo.NoReportData;
            }
            PdfDocument pdfDocument = new PdfDocument();
            int pageNumber = 0;
            for (int i = 0; i < sheetCount; i++)
            {
                ViewData viewData = document.ViewData[i];
                int width, height;
                GetPaperSize(viewData, out width, out height);
                for (int k = 0; k < viewData.pageRectCount; k++)
                {
                    PdfPage page = pdfDocument.AddPage();
                    page.Width = XUnit.FromPoint(width * 72 / 254d);
                    page.Height = XUnit.FromPoint(height * 72 / 254d);
                    using (XGraphics graphics = XGraphics.FromPdfPage(page))
                    {
                        DrawPage(graphics, viewData, viewData.pageRect[k]);
                    }
                    PDFPageSavedEventArgs e = new PDFPageSavedEventArgs(++pageNumber, totalPage);
                    PDFPageSaved?.Invoke(this, e);
                    if (e.Stop)
                    {
                        return ErrorNo.PrintAbort;
                    }
                }
            }
            try
            {
                pdfDocument.Save(stream, false);
            }
            catch (IOException)
            {
                return ErrorNo.FileSaveError;
            }
            return ErrorNo.Success;
        }

        /// <summary>
        /// 1 ページを描画します: 余白の内側に、印刷倍率で、セルの塗りつぶし、文字列、罫線、図形の線の順。
        /// </summary>
        private void DrawPage(XGraphics graphics, ViewData viewData, System.Drawing.Rectangle pageRect)
        {
            double left = Span(viewData.columnWidth, 0, pageRect.X);
            double top = Span(viewData.rowHeight, 0, pageRect.Y);
            graphics.TranslateTransform(viewData.leftMargin, viewData.topMargin);
            graphics.ScaleTransform(viewData.scale / 100d);
            graphics.IntersectClip(new XRect(0, 0, Span(viewData.columnWidth, pageRect.X, pageRect.Width),
                Span(viewData.rowHeight, pageRect.Y, pageRect.Height)));
            for (int pass = 0; pass < 3; pass++)
            {
                foreach (CellInfo cell in viewData.cells)
                {
                    if (cell.row >= pageRect.Bottom || cell.row + cell.rowSpan <= pageRect.Y ||
                        cell.column >= pageRect.Right || cell.column + cell.columnSpan <= pageRect.X)
                    {
                        continue;
                    }
                    XRect rect = new XRect(Span(viewData.columnWidth, 0, cell.column) - left, Span(viewData.rowHeight, 0, cell.row) - top,
                        Span(viewData.columnWidth, cell.column, cell.columnSpan), Span(viewData.rowHeight, cell.row, cell.rowSpan));
                    switch (pass)
                    {
                        case 0: DrawFill(graphics, cell, rect); break;
                        case 1: DrawText(graphics, viewData, cell, rect); break;
                        case 2: DrawBorder(graphics, cell, rect); break;
                    }
                }
            }
            foreach (ShapeInfo shape in viewData.shapes)
            {
                DrawShape(graphics, shape, -left, -top);
            }
        }

        private void DrawFill(XGraphics graphics, CellInfo cell, XRect rect)
        {
            if (cell.gradationStyle != 0)
            {
                graphics.DrawRectangle(new XSolidBrush(ToXColor(cell.gradationColor1)), rect);
            }
            else if (cell.pattern != (short)PatternType.PatternNull)
            {
                graphics.DrawRectangle(new XSolidBrush(ToXColor(GetCellColor(cell.patternBackColor))), rect);
            }
        }

        private void DrawText(XGraphics graphics, ViewData viewData, CellInfo cell, XRect rect)
        {
            string text = CellText(cell);
            if (text.Length == 0)
            {
                return;
            }
            TextInfo textInfo = cell.textInfo[0];
            int fontStyle = textInfo.fontStyle != 0 ? textInfo.fontStyle : viewData.defFontStyle;
            XFontStyleEx style = ((fontStyle & 1) != 0 ? XFontStyleEx.Bold : 0) | ((fontStyle & 2) != 0 ? XFontStyleEx.Italic : 0) |
                ((fontStyle & 4) != 0 ? XFontStyleEx.Strikeout : 0) |
                ((textInfo.fontULine != 0 ? textInfo.fontULine : viewData.defFontULine) != 0 ? XFontStyleEx.Underline : 0);
            XFont font = new XFont(string.IsNullOrEmpty(textInfo.fontName) ? viewData.defFontName : textInfo.fontName,
                textInfo.fontPoint > 0 ? textInfo.fontPoint : viewData.defFontPoint, style);
            System.Drawing.Color color = textInfo.textColor != System.Drawing.Color.Empty ? textInfo.textColor : document.GetPalette((short)textInfo.fontColor);
            // Standard horizontal alignment puts numbers on the right and text on the left.
            int alignH = cell.alignH != 0 ? cell.alignH : (textInfo.type == 1 ? 3 : 1);
            XStringFormat format = new XStringFormat();
            format.Alignment = alignH == 2 ? XStringAlignment.Center : alignH == 3 ? XStringAlignment.Far : XStringAlignment.Near;
            format.LineAlignment = cell.alignV == 0 ? XLineAlignment.Near : cell.alignV == 1 ? XLineAlignment.Center : XLineAlignment.Far;
            graphics.DrawString(text, font, new XSolidBrush(ToXColor(color)),
                new XRect(rect.X + 2, rect.Y, Math.Max(rect.Width - 4, 0), rect.Height), format);
        }

        private void DrawBorder(XGraphics graphics, CellInfo cell, XRect rect)
        {
            // Corners: top-left, top-right, bottom-left, bottom-right; sides: top, left, bottom, right.
            XPoint[] corner = { rect.TopLeft, rect.TopRight, rect.BottomLeft, rect.BottomRight };
            int[] from = { 0, 0, 2, 1 };
            int[] to = { 1, 2, 3, 3 };
            for (int side = 0; side < 4; side++)
            {
                int style = cell.borderStyle[side];
                if (style > 0 && style < borderWidth.Length)
                {
                    XPen pen = new XPen(ToXColor(GetCellColor(cell.borderColor[side])), borderWidth[style]);
                    pen.DashStyle = borderDash[style];
                    graphics.DrawLine(pen, corner[from[side]], corner[to[side]]);
                }
            }
        }

        private void DrawShape(XGraphics graphics, ShapeInfo shape, double left, double top)
        {
            XPoint start = new XPoint(left + shape.left, top + shape.top);
            XPoint end = new XPoint(start.X + shape.width, start.Y + shape.height);
            XRect rect = new XRect(start, end);
            XSize corner = new XSize(shape.radius * 2, shape.radius * 2);
            XGraphicsState state = graphics.Save();
            graphics.RotateAtTransform(shape.rotation, new XPoint(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
            // As in the preview, closed shapes are filled before the outline: a gradient from top
            // to bottom, else the fill colour.
            XBrush brush = null;
            if (shape.gradationType != 0)
            {
                brush = new XLinearGradientBrush(rect, ToXColor(shape.gradationColor1), ToXColor(shape.gradationColor2), XLinearGradientMode.Vertical);
            }
            else if (!shape.fillColor.IsEmpty)
            {
                brush = new XSolidBrush(ToXColor(shape.fillColor));
            }
            if (brush != null)
            {
                switch (shape.kind)
                {
                    case ShapeKind.Rectangle: graphics.DrawRectangle(brush, rect); break;
                    case ShapeKind.RoundRectangle: graphics.DrawRoundedRectangle(brush, rect, corner); break;
                    case ShapeKind.Ellipse: graphics.DrawEllipse(brush, rect); break;
                }
            }
            if (!shape.lineColor.IsEmpty)
            {
                XPen pen = new XPen(ToXColor(shape.lineColor), shape.lineWeight / 12700d);
                pen.DashStyle = (shape.lineStyle & 0xf) < shapeDash.Length ? shapeDash[shape.lineStyle & 0xf] : XDashStyle.Solid;
                switch (shape.kind)
                {
                    case ShapeKind.Rectangle: graphics.DrawRectangle(pen, rect); break;
                    case ShapeKind.RoundRectangle: graphics.DrawRoundedRectangle(pen, rect, corner); break;
                    case ShapeKind.Ellipse: graphics.DrawEllipse(pen, rect); break;
                    case ShapeKind.Arc: graphics.DrawArc(pen, rect, shape.angleStart, shape.angleEnd - shape.angleStart); break;
                    case ShapeKind.Line: graphics.DrawLine(pen, start, end); break;
                }
            }
            graphics.Restore(state);
        }

        /// <summary>
        /// セルの色: xlsx は 0xBBGGRR、それ以外はパレット番号です。
        /// </summary>
        private System.Drawing.Color GetCellColor(int value)
        {
            if (document.ExcelFileType == ExcelFileType.Xlsx)
            {
                return System.Drawing.Color.FromArgb(value & 0xff, (value >> 8) & 0xff, (value >> 16) & 0xff);
            }
            return document.GetPalette(value);
        }

        private static XColor ToXColor(System.Drawing.Color color)
        {
            return XColor.FromArgb(color.R, color.G, color.B);
        }

        /// <summary>
        /// PDFsharp のフォントの解決: GDI が選ぶフォント (日本語名も、ない名前の代わりのフォントも) の
        /// データを使います。TrueType コレクションからは 1 つのフォントを取り出します。
        /// TrueType でないフォントの代わりは Arial です。
        /// </summary>
        private class GdiFontResolver : IFontResolver
        {
            const uint GDI_ERROR = 0xffffffff;
            const uint TtcfTag = 0x66637474;    // 'ttcf'
            Dictionary<string, byte[]> fonts = new Dictionary<string, byte[]>();

            [DllImport("gdi32.dll")]
            static extern IntPtr CreateCompatibleDC(IntPtr hdc);
            [DllImport("gdi32.dll")]
            static extern bool DeleteDC(IntPtr hdc);
            [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
            static extern IntPtr CreateFontW(int height, int width, int escapement, int orientation, int weight, uint italic,
                uint underline, uint strikeOut, uint charSet, uint outPrecision, uint clipPrecision, uint quality,
                uint pitchAndFamily, string faceName);
            [DllImport("gdi32.dll")]
            static extern IntPtr SelectObject(IntPtr hdc, IntPtr obj);
            [DllImport("gdi32.dll")]
            static extern bool DeleteObject(IntPtr obj);
            [DllImport("gdi32.dll")]
            static extern uint GetFontData(IntPtr hdc, uint table, uint offset, byte[] buffer, uint length);

            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            {
                string faceName = familyName + (bold ? "|b" : "|") + (italic ? "i" : "");
                lock (fonts)
                {
                    if (!fonts.ContainsKey(faceName))
                    {
                        fonts[faceName] = GetFontData(familyName, bold, italic) ?? GetFontData("Arial", bold, italic);
                    }
                    // The head table's macStyle tells whether the face is bold or italic itself.
                    byte[] data = fonts[faceName];
                    int macStyle = 0;
                    for (int i = 0; i < ReadInt(data, 4, 2); i++)
                    {
                        if (ReadInt(data, 12 + 16 * i, 4) == 0x68656164)    // 'head'
                        {
                            macStyle = ReadInt(data, ReadInt(data, 12 + 16 * i + 8, 4) + 44, 2);
                        }
                    }
                    return new FontResolverInfo(faceName, bold && (macStyle & 1) == 0, italic && (macStyle & 2) == 0);
                }
            }

            public byte[] GetFont(string faceName)
            {
                lock (fonts)
                {
                    return fonts[faceName];
                }
            }

            /// <summary>
            /// GDI が選んだフォントのデータ (TrueType でなければ null)
            /// </summary>
            private static byte[] GetFontData(string familyName, bool bold, bool italic)
            {
                // Any character set, TrueType preferred (OUT_TT_ONLY_PRECIS).
                IntPtr hdc = CreateCompatibleDC(IntPtr.Zero);
                IntPtr hfont = CreateFontW(-12, 0, 0, 0, bold ? 700 : 400, italic ? 1u : 0u, 0, 0, 1, 7, 0, 0, 0, familyName);
                IntPtr old = SelectObject(hdc, hfont);
                byte[] face = ReadTable(hdc, 0);
                byte[] collection = face != null ? ReadTable(hdc, TtcfTag) : null;
                SelectObject(hdc, old);
                DeleteObject(hfont);
                DeleteDC(hdc);
                return collection == null ? face : Extract(face, collection);
            }

            private static byte[] ReadTable(IntPtr hdc, uint table)
            {
                uint size = GetFontData(hdc, table, 0, null, 0);
                if (size == GDI_ERROR || size == 0)
                {
                    return null;
                }
                byte[] data = new byte[size];
                return GetFontData(hdc, table, 0, data, size) == size ? data : null;
            }

            /// <summary>
            /// TrueType コレクションから 1 つのフォントを取り出します。face はそのフォントの先頭からのデータで、
            /// テーブルの位置はコレクションの先頭からです。
            /// </summary>
            private static byte[] Extract(byte[] face, byte[] collection)
            {
                int count = ReadInt(face, 4, 2);
                int size = 12 + 16 * count;
                int total = size;
                for (int i = 0; i < count; i++)
                {
                    total += (ReadInt(face, 12 + 16 * i + 12, 4) + 3) & ~3;
                }
                byte[] data = new byte[total];
                Array.Copy(face, data, size);
                int offset = size;
                for (int i = 0; i < count; i++)
                {
                    int record = 12 + 16 * i;
                    int length = ReadInt(face, record + 12, 4);
                    Array.Copy(collection, ReadInt(face, record + 8, 4), data, offset, length);
                    for (int b = 0; b < 4; b++)
                    {
                        data[record + 8 + b] = (byte)(offset >> (24 - 8 * b));
                    }
                    offset += (length + 3) & ~3;
                }
                return data;
            }

            /// <summary>
            /// ビッグ エンディアンの整数を読みます。
            /// </summary>
            private static int ReadInt(byte[] data, int offset, int length)
            {
                int value = 0;
                for (int i = 0; i < length; i++)
                {
                    value = (value << 8) | data[offset + i];
                }
                return value;
            }
        }

        #endregion
    }

    /// <summary>
    /// PDF のページ保存の通知
    /// </summary>
    public class PDFPageSavedEventArgs : EventArgs
    {
        int pageNumber;
        int totalPage;

        public PDFPageSavedEventArgs(int pageNumber, int totalPage)
        {
            this.pageNumber = pageNumber;
            this.totalPage = totalPage;
        }

        /// <summary>
        /// 保存したページの番号 (全体で 1 から)
        /// </summary>
        public int PageNumber
        {
            get { return pageNumber; }
        }

        /// <summary>
        /// 保存するページ数
        /// </summary>
        public int TotalPage
        {
            get { return totalPage; }
        }

        /// <summary>
        /// true にすると保存を中止します。
        /// </summary>
        public bool Stop { get; set; }
    }
}
