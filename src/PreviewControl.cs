/*
 * Renders one preview page. The owner pushes in the view, document, sheet data, page numbers,
 * zoom, dpi and overlay options through setters. OnRender then paints white paper scaled by zoom
 * and lets WPFView.OnPreview draw the page content. When those options are on, it also lays
 * translucent bands over the unprintable edges and dashed lines at the margins. IsDrawing is true
 * only while OnRender runs.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// プレビューの用紙を描画するコントロール
    /// </summary>
    public class PreviewControl : FrameworkElement
    {
        WPFView wpfView;
        Document document;
        ViewData viewData;
        int currentPage;            // 表示中のページ (全体のページ番号)
        int allPage;                // 全ページ数
        /// <summary>
        /// A percentage: 100 draws the paper at its layout size, and 150 at one and a half times
        /// that size.
        /// </summary>
        int zoom = 100;             // 内部倍率
        int dpiX = 96;
        int dpiY = 96;
        System.Drawing.Rectangle invalidArea;
        bool showInvalidArea;
        bool showMarginArea;
        // Read by the layout thread (ViewerControl.Run), so these stay plain fields.
        volatile bool isDrawing;

        #region プロパティ

        public WPFView WPFView
        {
            set { wpfView = value; }
        }

        public Document Document
        {
            set { document = value; }
        }

        public ViewData ViewData
        {
            set { viewData = value; }
        }

        public int CurrentPage
        {
            set { currentPage = value; }
        }

        public int AllPage
        {
            set { allPage = value; }
        }

        /// <summary>
        /// 内部倍率: スクロール範囲も用紙の大きさ × 倍率 / 100 にします。
        /// </summary>
        public int Zoom
        {
            set
            {
                zoom = value;
                // Setting ViewData does not resize the element, so ViewData has to be set before
                // Zoom for the size to follow.
                if (viewData != null)
                {
                    // For example, a paper width of 800 at zoom 150 gives Width 800 × 150 / 100 =
                    // 1200.
                    SetScrollInfo(viewData.paperWidth * zoom / 100d, viewData.paperHeight * zoom / 100d);
                }
            }
        }

        /// <summary>
        /// 印刷できない領域: X, Y は左と上, Width, Height は右と下の幅 (レイアウト ピクセル)
        /// </summary>
        public System.Drawing.Rectangle InvalidArea
        {
            set { invalidArea = value; }
        }

        /// <summary>
        /// 印刷できない領域を表示するかどうか
        /// </summary>
        public bool ShowInvalidArea
        {
            get { return showInvalidArea; }
            set { showInvalidArea = value; }
        }

        /// <summary>
        /// 余白の線を表示するかどうか
        /// </summary>
        public bool ShowMarginArea
        {
            get { return showMarginArea; }
            set { showMarginArea = value; }
        }

        /// <summary>
        /// 描画中かどうか
        /// </summary>
        public bool IsDrawing
        {
            get { return isDrawing; }
        }

        #endregion

        /// <summary>
        /// 倍率を掛けた用紙の大きさをスクロール範囲に設定します。
        /// </summary>
        public void SetScrollInfo(double width, double height)
        {
            // Width and Height are the element's layout size, so a scrolling parent sees the whole
            // scaled paper.
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The dpi is used only to turn margins from points into pixels.
        /// </summary>
        public void SetDpi(int dpiX, int dpiY)
        {
            this.dpiX = dpiX;
            this.dpiY = dpiY;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is drawn, not even the white paper, until every input is set, the sheet is
            // complete and a page from 1 up is chosen.
            if (wpfView == null || document == null || viewData == null || !viewData.isComplete ||
                !document.IsValid || currentPage < 1)
            {
                return;
            }
            // The finally block clears the flag even when OnPreview throws.
            isDrawing = true;
            try
            {
                double width = viewData.paperWidth * zoom / 100d;
                double height = viewData.paperHeight * zoom / 100d;
                drawingContext.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
                wpfView.OnPreview(drawingContext, viewData, currentPage, allPage);
                if (showInvalidArea)
                {
                    // The four bands outside the printable area, in layout pixels scaled by zoom. A
                    // display DC (no printer online) can give negative widths; those bands are empty.
                    Brush band = new SolidColorBrush(Color.FromArgb(64, 128, 128, 128));
                    // For example, an invalidArea.X of 20 at zoom 150 gives a left band 30 pixels
                    // wide.
                    double left = Math.Max(0, invalidArea.X * zoom / 100d), top = Math.Max(0, invalidArea.Y * zoom / 100d);
                    double right = Math.Max(0, invalidArea.Width * zoom / 100d), bottom = Math.Max(0, invalidArea.Height * zoom / 100d);
                    drawingContext.DrawRectangle(band, null, new Rect(0, 0, left, height));
                    drawingContext.DrawRectangle(band, null, new Rect(width - right, 0, right, height));
                    // The top and bottom bands run only between the side bands, so the translucent
                    // corners are not painted twice and keep the same shade. When left plus right
                    // is wider than the paper, their width is 0.
                    drawingContext.DrawRectangle(band, null, new Rect(left, 0, Math.Max(0, width - left - right), top));
                    drawingContext.DrawRectangle(band, null, new Rect(left, height - bottom, Math.Max(0, width - left - right), bottom));
                }
                if (showMarginArea)
                {
                    // Margins are in points: points * dpi / 72 gives layout pixels.
                    Pen pen = new Pen(Brushes.Blue, 1);
                    pen.DashStyle = DashStyles.Dash;
                    // For example, a 54-point left margin at 96 dpi and zoom 150 gives 54 × 96 /
                    // 72 = 72, then 72 × 150 / 100 = 108 pixels.
                    double left = viewData.leftMargin * dpiX / 72 * zoom / 100;
                    // The right and bottom lines are measured inward from the edges of the scaled
                    // paper.
                    double right = width - viewData.rightMargin * dpiX / 72 * zoom / 100;
                    double top = viewData.topMargin * dpiY / 72 * zoom / 100;
                    double bottom = height - viewData.bottomMargin * dpiY / 72 * zoom / 100;
                    drawingContext.DrawLine(pen, new Point(left, 0), new Point(left, height));
                    drawingContext.DrawLine(pen, new Point(right, 0), new Point(right, height));
                    drawingContext.DrawLine(pen, new Point(0, top), new Point(width, top));
                    drawingContext.DrawLine(pen, new Point(0, bottom), new Point(width, bottom));
                }
            }
            finally
            {
                isDrawing = false;
            }
        }
    }
}
