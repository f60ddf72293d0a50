/*
 * Hosts a WPF report preview control with a toolbar and status bar, and drives printing, PDF
 * saving and Excel-based saving or printing of a Document. Setting Document starts Run on a
 * background thread, which lays out each sheet's pages into pageArray and allPage; meanwhile a 10
 * ms UI timer polls that progress and refreshes the page box, zoom and buttons until the shown
 * sheet is complete. Navigation and zoom go through SetPage and SetZoom, which call
 * SetInternalPage and SetInternalZoom to push the chosen sheet, page and internal zoom into view,
 * wpfView and previewControl. Output methods first wait in SyncOutputBefore, then switch
 * viewerStatus, show a progress dialog and pump messages with DoEvents; printing parks the preview
 * state in the save fields and restores it afterwards. Printer settings live in printTicket,
 * dpiX/dpiY and paperInfos, which are refreshed by GetDefaultPrinterInfo, SetPrinter and
 * ChangeDevice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Xps;
using System.Windows.Threading;
using System.Printing;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// ViewerControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ViewerControl : UserControl
    {
        /// <summary>
        /// view builds the page items (MakeItem), writes PDFs and raises PDFPageSaved, while
        /// wpfView draws through SetZoom and OnPrint. The constructor links wpfView.View to view,
        /// and most page, zoom and recalculation changes are written to both objects so that they
        /// stay in step.
        /// </summary>
        private View view;
        private WPFView wpfView;
        /// <summary>
        /// Graphics built from hdc's device context, for the current printer or for the empty-name
        /// Hdc when no printer can be used. ChangeDevice and SetPrinter dispose and rebuild it
        /// whenever the printer changes, and ChangeDevice hands it to view and wpfView.
        /// </summary>
        private System.Drawing.Graphics graphics;

        Document document;        // 表示中の Document オブジェクト
        ViewData viewData;             // 表示中のシートの ViewData オブジェクト
        
        ExcelAutomation excelAutomation; // Excel 自動化オブジェクト

        /// <summary>
        /// Created once in the constructor with this control and exposed through the Printer
        /// property.
        /// </summary>
        Printer printer;
        /// <summary>
        /// printQueue and printTicket start as the default queue and its UserPrintTicket.
        /// SetPrinter replaces them, and SetPrinterInfo and the print loops write copies,
        /// duplexing, orientation and media into printTicket before each page.
        /// </summary>
        private LocalPrintServer localPrintServer;
        private PrintQueue printQueue;
        private PrintTicket printTicket;
        
        /// <summary>
        /// Number of print queues that GetDefaultPrinterInfo counted. Zero makes Run stop before
        /// building pages, timer_Tick skip its refresh, SetPrinter return false and ChangeDevice
        /// fall back to the empty-name device context.
        /// </summary>
        int printerCount = 0;
        /// <summary>
        /// These ticket settings are read from the printer's PrintTicket and written back by
        /// SetPrinterInfo. They are nullable because the matching PrintTicket properties can be
        /// unset.
        /// </summary>
        Duplexing? duplexing;
        PageResolution pageResolution;
        Collation? collation;
        OutputColor? outputColor;
        InputBin? inputBin;

        /// <summary>
        /// Full name of the queue in use. An empty value makes ChangeDevice and SetPrinter reload
        /// the default printer first.
        /// </summary>
        private string printerName = "";
        /// <summary>
        /// The CopyCount setter turns values below 1 into 1, and Clear resets the count to 1. The
        /// print methods overwrite it with the copy count of the job they run.
        /// </summary>
        int copyCount;    // 部数

        /// <summary>
        /// jobPages is the host's setting. internalJobPages is the batch size the print loops
        /// actually use, derived by SetInternalJobPages: 0 becomes one batch of 9999999 pages, and
        /// 1 becomes 2 under two-sided duplexing.
        /// </summary>
        int jobPages = 1;
        int internalJobPages = 1;

        /// <summary>
        /// 1-based page shown in the page box. Once Run has finished, SetPage keeps it within
        /// 1..allPage; while pages are still being built it may hold a page that does not exist
        /// yet.
        /// </summary>
        int viewPage = 1;
        /// <summary>
        /// Last value passed to SetZoom: either a percentage from 20 to 600, or -1, -2 or -3 for
        /// the fit modes. SetZoom maps a negative value to combo item -viewZoom - 1.
        /// </summary>
        int viewZoom = 100;
        /// <summary>
        /// Internal zoom that is given to wpfView and previewControl; scroll extents are paperWidth
        /// * zoom / 100. SetInternalZoom derives it from the percentage and dpiX, so 100 % at dpiX
        /// 600 gives 16.
        /// </summary>
        int zoom = 100;
        /// <summary>
        /// Page number inside the current sheet. It is taken from pageArray[currentPage - 1].pageNo
        /// and passed on as view.ViewPage.
        /// </summary>
        int nowPage = 0;
        int zoomRequest = 100;
        int displayZoom = 100;
        int fitZoom = 100;
        /// <summary>
        /// 1-based index into pageArray for the shown page. When a page is requested before it has
        /// been built, SetInternalPage stores the request here and returns.
        /// </summary>
        int currentPage = 0;
        /// <summary>
        /// Total page count. Run resets it to 0 and adds each sheet's count from view.MakeItem, so
        /// it grows while viewerStatus is Running.
        /// </summary>
        int allPage = 0;
        /// <summary>
        /// printMax is the number of pages in 1..allPage that the print range accepts. printPage
        /// counts the pages rendered so far; it feeds the progress display and sizes each
        /// FixedDocument batch.
        /// </summary>
        int printPage = 0;
        int printMax = 0;
        /// <summary>
        /// Preview state parked while printing. The print methods store currentPage and zoom here,
        /// and while viewerStatus is Printing, SetInternalPage and SetInternalZoom work on these
        /// copies instead of the live fields.
        /// </summary>
        int savePage = 0;
        int saveCurrentPage = 0;
        int saveZoom = 100;
        /// <summary>
        /// One entry per overall page, in order, holding sheetNo and pageNo. It is filled by
        /// view.MakeItem inside Run and indexed with the overall page number minus 1.
        /// </summary>
        List<PageData> pageArray = new List<PageData>();
        /// <summary>
        /// Page range of the running print. GetPrintPage parses it again on each call.
        /// </summary>
        string printPageInfo = "";

        /// <summary>
        /// Space left for the page after the toolbar, the status bar and the scroll margins are
        /// taken off. It is measured in PreviewControl_SizeChanged, and the fit modes in
        /// SetInternalZoom divide it by the paper size.
        /// </summary>
        Size bounds;
        /// <summary>
        /// Unprintable margins of the device. ChangeDevice computes them and passes them to view,
        /// wpfView and previewControl.
        /// </summary>
        System.Drawing.Rectangle invalidArea;
        /// <summary>
        /// Sheet data parked with the other save fields while printing.
        /// </summary>
        ViewData saveViewData;

        /// <summary>
        /// Filled by GetPaperInfo from the printer driver. SetPaperSize, SetPrinterInfo and
        /// GetPaperName search it, and a null value makes those searches find nothing.
        /// </summary>
        PaperInfo[] paperInfos;                     // 標準の用紙情報
        /// <summary>
        /// Takes the values Idling, Running (Run building pages), Printing or Saving. The Document
        /// setter and PDF saving accept new work only while it is Idling.
        /// </summary>
        ViewerStatus viewerStatus;                  // 表示窓の状態
        string[] progressDescription;               // 進捗ダイアログに表示する文字列

        /// <summary>
        /// timer_Tick sets this flag on entry and clears it on exit, so a tick delivered while an
        /// earlier tick is still running returns at once.
        /// </summary>
        bool timerLock = false;                     // タイマー処理用
        /// <summary>
        /// Set around Excel and output work. SyncOutputBefore waits until it is false, and
        /// SetInternalPage skips its Excel reload of a sheet while it is true.
        /// </summary>
        bool excelApplicationRun = false;           // Excel Automation の実行フラグ

        /// <summary>
        /// When this is false, progress goes to the Progress event instead of a ProgressDialog, and
        /// the print and save paths never touch progressDialog.
        /// </summary>
        bool showProgressDialog = true;

        /// <summary>
        /// Passed to PrintSetDialog when the print button opens it.
        /// </summary>
        bool showUseExcelPrint;

        private object syncLock = new object();

        ErrorNo errorNo = ErrorNo.Success;      // エラー番号
        /// <summary>
        /// Created anew by each InitialProgressDialog call. Its State property also serves as the
        /// cancel flag that SetProgress reads.
        /// </summary>
        ProgressDialog progressDialog;          // 印刷・保存中の進捗ダイアログ

        /// <summary>
        /// Set to true once SetFilter has built a filter for a document. PreviewControl_Loaded
        /// installs the PDF-only filter only while it is still false.
        /// </summary>
        bool setFilter = false;
        /// <summary>
        /// Requests a single repaint after a new document or printer is set. timer_Tick invalidates
        /// both controls once viewData is complete and then clears the flag.
        /// </summary>
        bool rePaint = false;

        /// <summary>
        /// Dialog owner set by the host. The Owner property falls back to the parent window while
        /// this is null.
        /// </summary>
        Window owner;
        /// <summary>
        /// Result of the current FixedDocument batch, changed by the writer event handlers. While
        /// it stays Success, the polling loop in PrintOutFixedDocument keeps waiting.
        /// </summary>
        ErrorNo printStatus;
        /// <summary>
        /// fixedDocument is the batch being written, printPageViewData is the sheet of the page
        /// fetched last, and fetchPageNo is the 0-based overall page fetched last (-1 before the
        /// first fetch).
        /// </summary>
        FixedDocument fixedDocument;
        ViewData printPageViewData;
        int fetchPageNo = -1;

        /// <summary>
        /// Outcome flags. They are reset when a document is set or cleared, and each is set to true
        /// only when the matching operation returns Success.
        /// </summary>
        bool isPrinted = false;
        bool isSaved = false;
        bool isPDFSaved = false;

        /// <summary>
        /// While this is true, SetPage, SetZoom, SetInternalPage and SetInternalZoom return at
        /// once, so UI events pumped during PDF saving cannot move the page or change the zoom.
        /// </summary>
        bool isPDFSaving = false;
        /// <summary>
        /// Suggested path for the save dialog. The save button splits it into the dialog's initial
        /// directory and its file name.
        /// </summary>
        string saveFileName = "";
        /// <summary>
        /// Shown in a message box after a successful Excel or PDF save, unless it is empty.
        /// </summary>
        string saveMessage = "";
        /// <summary>
        /// Default job description. GetPrintDocumentName falls back to it whenever a null or empty
        /// name is given.
        /// </summary>
        string printDocumentName = "VB-Report 8.0 for .NET Document";

        bool overFit;
        /// <summary>
        /// Chooses the formats SetFilter offers and the branch the save button takes.
        /// </summary>
        SaveKind saveKind = SaveKind.All;
        /// <summary>
        /// Kept for the lifetime of the control, so the filter built by SetFilter stays in place
        /// between clicks.
        /// </summary>
        SaveFileDialog saveFileDialog;
        /// <summary>
        /// Passed to PrintSetDialog. The print paths shown here do not branch on it.
        /// </summary>
        PrintType printType = PrintType.Normal;

        /// <summary>
        /// OnRender sets its background to dark gray while there is no complete page to show.
        /// </summary>
        Canvas paperCanvas = new Canvas();
        #region ツールバー・ステータスバー表示メンバ変数

        DrawingVisual drawingVisual;
        /// <summary>
        /// Pages rendered but not yet written in the current XPS batch of PrintOutExecute. The list
        /// is cleared after each flush.
        /// </summary>
        List<DrawingVisual> drawingVisuals = new List<DrawingVisual>();
        /// <summary>
        /// Number of pages currently waiting in drawingVisuals. Reaching internalJobPages flushes
        /// the batch.
        /// </summary>
        int printJobPageCounter = 0;

        /// <summary>
        /// Mirrors the ShowToolBar and ShowStatusBar settings. PreviewControl_SizeChanged and the
        /// ToolBarIcon setter read them to work out the layout.
        /// </summary>
        bool showToolBar = true;
        bool showStatusBar = true;

        /// <summary>
        /// These flags record what the host allowed. SetPage, SetZoom and timer_Tick turn a button
        /// on only when its flag is true, but they disable buttons regardless of it.
        /// </summary>
        bool enableSaveButton = true;
        bool enablePrintButton = true;
        bool enableFirstButton = true;
        bool enablePrevButton = true;
        bool enableNextButton = true;
        bool enableLastButton = true;
        bool enableZoomButton = true;
        bool enableAllButton = true;
        bool enableAsideButton = true;
        bool enableLengthButton = true;

        /// <summary>
        /// Its integer value scales the toolbar: the row height is 32 + value * 8 and a visible
        /// button is 24 + value * 8 wide.
        /// </summary>
        ToolBarIcon toolbarIcon = ToolBarIcon.MiddleIcon;

        #endregion

        // API
        #region DLL宣言

        [DllImport("gdi32.dll")]
        internal extern static int GetDeviceCaps(IntPtr hDC, int index);

        /// <summary>
        /// Win32 DeviceCapabilities from winspool. With a null output buffer it returns the number
        /// of entries, and GetPaperInfo uses that count to size its buffers.
        /// </summary>
        [DllImport("winspool.drv")]
        static extern int DeviceCapabilities(String device, string port, int capability, IntPtr outputBuffer, IntPtr deviceMode);

        /// <summary>
        /// Room for a scroll bar. PreviewControl_SizeChanged takes it from bounds in each
        /// direction, and the fit-zoom cases in SetInternalZoom take it again from the width or
        /// height they use.
        /// </summary>
        const int scrollMargin = 16;
        const int offsetX = 8;
        const int offsetY = 8;

        /// <summary>
        /// DeviceCapabilities queries: DC_PAPERS returns paper kinds as 16-bit values, DC_PAPERSIZE
        /// returns sizes as pairs of 32-bit values in tenths of a millimetre, and DC_PAPERNAMES
        /// returns names in 64-character slots.
        /// </summary>
        const int DC_PAPERS = 2;
        const int DC_PAPERSIZE = 3;
        const int DC_PAPERNAMES = 16;

        /// <summary>
        /// GetDeviceCaps indices. HORZRES and VERTRES give the printable size, the PHYSICAL values
        /// give the whole sheet and its offset, all in device pixels, and LOGPIXELS gives dots per
        /// inch.
        /// </summary>
        const int HORZRES = 8;
        const int VERTRES = 10;
        const int LOGPIXELSX = 88;
        const int LOGPIXELSY = 90;
        const int PHYSICALWIDTH = 110;
        const int PHYSICALHEIGHT = 111;
        const int PHYSICALOFFSETX = 112;
        const int PHYSICALOFFSETY = 113;
        #endregion


        /// <summary>
        /// Windows 形式ビューワコントロールクラス
        /// </summary>
        public ViewerControl()
        {
            // The XAML elements must exist before the next lines set previewControl.WPFView and
            // before later code touches the toolbar.
            InitializeComponent();
            this.view = new View();
            // PDF page progress from view reaches SetProgress through view_PDFPageSaved.
            this.view.PDFPageSaved += new View.PDFPageSavedEventHandler(view_PDFPageSaved);
            this.wpfView = new WPFView();
            this.wpfView.View = view;
            this.previewControl.WPFView = wpfView;
            printer = new Printer(this);
            saveFileDialog = new SaveFileDialog();

            // A Windows Forms timer raises Tick on the thread that created it, so timer_Tick can
            // touch the WPF elements while Run works on its own thread.
            this.timer = new System.Windows.Forms.Timer();
            this.timer.Interval = 10;
            this.timer.Tick += new System.EventHandler(timer_Tick);

            // Counts the printers, then reads the default queue's ticket settings and printer DPI
            // into the fields.
            GetDefaultPrinterInfo();

            // An Hdc with an empty name is the same fallback that ChangeDevice uses when no
            // printer can be used. Its LOGPIXELS values become the display DPI handed to wpfView,
            // and it is released and set to null at once, so hdc stays null until ChangeDevice or
            // SetPrinter creates one.
            hdc = new Hdc("");
            displayDpiX = GetDeviceCaps(hdc.HDC, LOGPIXELSX);
            displayDpiY = GetDeviceCaps(hdc.HDC, LOGPIXELSY);
            hdc.Release();
            hdc = null;
            GC.Collect();
            this.wpfView.SetDisplayDpi(displayDpiX, displayDpiY);
            // The control stays disabled until a Document is assigned, and Clear disables it
            // again.
            this.IsEnabled = false;
        }

        /// <summary>
        /// プリントコントロールを削除する
        /// </summary>
        public void Dispose()
        {
            // Releases the Excel automation object, the printer Graphics and the device context
            // held in hdc. Each of them is null when no document or printer has needed it.
            if (excelAutomation != null)
            {
                excelAutomation.Dispose();
            }
            if (graphics != null)
            {
                graphics.Dispose();
            }
            if (hdc != null)
            {
                hdc.Release();
            }
        }
        #region プロパティ

        /// <summary>
        /// Page range parser of the current print. GetPrintPage builds its own instances instead of
        /// using this one.
        /// </summary>
        FromTo fromTo;

        /// <summary>
        /// Resolution of the current printer, or PDFQuality when there is no printer.
        /// SetInternalZoom and the print paths divide by dpiX, and ChangeDevice never leaves it at
        /// or below 0 when a device context answers.
        /// </summary>
        int dpiX;          // X 方向の画面解像度
        int dpiY;          // Y 方向の画面解像度
        int displayDpiX;   // X 方向の画面解像度
        int displayDpiY;   // Y 方向の画面解像度

        /// <summary>
        /// Device context owned by the control, for the printer in use or the empty-name fallback.
        /// It is released before every replacement and in Dispose.
        /// </summary>
        Hdc hdc;
        System.Windows.Forms.Timer timer;

        #region ツールバー・ステータスバー表示プロパティ

        /// <summary>
        /// ツールバーを表示するかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーを表示するかどうかを設定します。")]
        public bool ShowToolBar
        {
            // The getter returns the stored flag rather than reading the grid row back.
            get { return this.showToolBar; }
            set
            {
                // toolStrip.IsEnabled follows the flag. Hiding the bar sets row 0's height to 0,
                // and showing it restores 32 + icon * 8, the same formula the ToolBarIcon setter
                // uses.
                this.showToolBar = toolStrip.IsEnabled = value;
                string height = value ? (32 + (int)this.toolbarIcon * 8).ToString() : "0";
                GridLengthConverter glc = new GridLengthConverter();
                LayoutRoot.RowDefinitions[0].Height = (GridLength)glc.ConvertFromString(height);
            }
        }

        /// <summary>
        /// ツールバーを表示するサイズを設定します。
        /// 既定値は中です。
        /// </summary>
        [Category("ツールバー")]
        [Description("ツールバーのアイコンのサイズを設定します")]
        [DefaultValue(ToolBarIcon.MiddleIcon)]
        public ToolBarIcon ToolBarIcon
        {
            // Stored size setting, applied to the buttons only by the setter below.
            get
            {
                return toolbarIcon;
            }
            set
            {
                // The new size is always stored, but the buttons are resized only while the
                // toolbar is shown.
                toolbarIcon = value;
                if (showToolBar)
                {
                    // Row 0 and the toolbar both get 32 + icon * 8, matching ShowToolBar and the
                    // room PreviewControl_SizeChanged sets aside.
                    string height = (32 + (int)this.toolbarIcon * 8).ToString();
                    GridLengthConverter glc = new GridLengthConverter();
                    LayoutRoot.RowDefinitions[0].Height = (GridLength)glc.ConvertFromString(height);

                    toolStrip.Height = 32 + (int)this.toolbarIcon * 8;
                    double top = 0;
                    double bottom = 0;

                    // Each case swaps in the 16, 24 or 32 pixel image set and makes the buttons
                    // 24, 32 or 40 square. The buttons and separators keep their top and bottom
                    // margins, which are read back first; only their left and right margins
                    // change.
                    switch (toolbarIcon)
                    {
                        // Small icons remove all horizontal margins so that the buttons sit next
                        // to one another.
                        case ToolBarIcon.SmallIcon:
                            toolStripSaveButton.Width = toolStripSaveButton.Height = 24;
                            toolStripSaveButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripSaveButton.Image16.png", UriKind.Absolute));
                            toolStripSaveButtonImage.Width = toolStripSaveButtonImage.Height = 16;
                            top = this.toolStripSaveButton.Margin.Top;
                            bottom = this.toolStripSaveButton.Margin.Bottom;
                            this.toolStripSaveButton.Margin = new Thickness(0, top, 0, bottom);
                            top = this.toolStripSeparator1.Margin.Top;
                            bottom = this.toolStripSeparator1.Margin.Bottom;
                            this.toolStripSeparator1.Margin = new Thickness(0, top, 0, bottom);

                            toolStripPrintButton.FontSize = 6;
                            toolStripPrintButton.Width = toolStripPrintButton.Height = 24;
                            toolStripPrintButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripSplitPrintButton.Image16.png", UriKind.Absolute));
                            toolStripPrintButtonImage.Width = toolStripPrintButtonImage.Height = 16;
                            top = this.toolStripPrintButton.Margin.Top;
                            bottom = this.toolStripPrintButton.Margin.Bottom;
                            this.toolStripPrintButton.Margin = new Thickness(0, top, 0, bottom);
                            top = this.toolStripSeparator2.Margin.Top;
                            bottom = this.toolStripSeparator2.Margin.Bottom;
                            this.toolStripSeparator2.Margin = new Thickness(0, top, 0, bottom);

                            toolStripFirstButton.Width = toolStripFirstButton.Height = 24;
                            toolStripFirstButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripFirstButton.Image16.png", UriKind.Absolute));
                            toolStripFirstButtonImage.Width = toolStripFirstButtonImage.Height = 16;
                            top = this.toolStripFirstButton.Margin.Top;
                            bottom = this.toolStripFirstButton.Margin.Bottom;
                            this.toolStripFirstButton.Margin = new Thickness(0, top, 0, bottom);

                            toolStripPrevButton.Width = toolStripPrevButton.Height = 24;
                            toolStripPrevButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripPrevButton.Image16.png", UriKind.Absolute));
                            toolStripPrevButtonImage.Width = toolStripPrevButtonImage.Height = 16;
                            top = this.toolStripPrevButton.Margin.Top;
                            bottom = this.toolStripPrevButton.Margin.Bottom;
                            this.toolStripPrevButton.Margin = new Thickness(0, top, 0, bottom);

                            // The page box, the total label and the zoom combo get fixed margins
                            // and font sizes here instead of keeping their old top and bottom
                            // margins.
                            toolStripPageTextBox.FontSize = 9;
                            toolStripPageTextBox.Width = 60;
                            top = this.toolStripPageTextBox.Margin.Top;
                            bottom = this.toolStripPageTextBox.Margin.Bottom;
                            this.toolStripPageTextBox.Margin = new Thickness(0, 2, 0, 2);

                            labelTotalPage.FontSize = 9;
                            labelTotalPage.Width = 65;
                            top = this.labelTotalPage.Margin.Top;
                            bottom = this.labelTotalPage.Margin.Bottom;
                            this.labelTotalPage.Margin = new Thickness(0, 2, 0, 2);

                            toolStripNextButton.Width = toolStripNextButton.Height = 24;
                            toolStripNextButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripNextButton.Image16.png", UriKind.Absolute));
                            toolStripNextButtonImage.Width = toolStripNextButtonImage.Height = 16;
                            top = this.toolStripNextButton.Margin.Top;
                            bottom = this.toolStripNextButton.Margin.Bottom;
                            this.toolStripNextButton.Margin = new Thickness(0, top, 0, bottom);

                            toolStripLastButton.Width = toolStripLastButton.Height = 24;
                            toolStripLastButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripLastButton.Image16.png", UriKind.Absolute));
                            toolStripLastButtonImage.Width = toolStripLastButtonImage.Height = 16;
                            top = this.toolStripLastButton.Margin.Top;
                            bottom = this.toolStripLastButton.Margin.Bottom;
                            this.toolStripLastButton.Margin = new Thickness(0, top, 0, bottom);
                            top = this.toolStripSeparator3.Margin.Top;
                            bottom = this.toolStripSeparator3.Margin.Bottom;
                            this.toolStripSeparator3.Margin = new Thickness(0, top, 0, bottom);

                            toolStripZoomOutButton.Width = toolStripZoomOutButton.Height = 24;
                            toolStripZoomOutButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripZoomOutButton.Image16.png", UriKind.Absolute));
                            toolStripZoomOutButtonImage.Width = toolStripZoomOutButtonImage.Height = 16;
                            top = this.toolStripZoomOutButton.Margin.Top;
                            bottom = this.toolStripZoomOutButton.Margin.Bottom;
                            this.toolStripZoomOutButton.Margin = new Thickness(0, top, 0, bottom);

                            this.toolStripZoomInButton.Width = this.toolStripZoomInButton.Height = 24;
                            toolStripZoomInButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripZoomInButton.Image16.png", UriKind.Absolute));
                            toolStripZoomInButtonImage.Width = toolStripZoomInButtonImage.Height = 16;
                            top = this.toolStripZoomInButton.Margin.Top;
                            bottom = this.toolStripZoomInButton.Margin.Bottom;
                            this.toolStripZoomInButton.Margin = new Thickness(0, top, 0, bottom);

                            toolStripZoomComboBox.FontSize = 9;
                            toolStripZoomComboBox.Width = 115;
                            top = this.toolStripZoomComboBox.Margin.Top;
                            bottom = this.toolStripZoomComboBox.Margin.Bottom;
                            this.toolStripZoomComboBox.Margin = new Thickness(0, 1, 0, 1);

                            toolStripAllButton.Width = toolStripAllButton.Height = 24;
                            toolStripAllButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripAllButton.Image16.png", UriKind.Absolute));
                            toolStripAllButtonImage.Width = toolStripAllButtonImage.Height = 16;
                            top = this.toolStripAllButton.Margin.Top;
                            bottom = this.toolStripAllButton.Margin.Bottom;
                            this.toolStripAllButton.Margin = new Thickness(0, top, 0, bottom);

                            toolStripAsideButton.Width = toolStripAsideButton.Height = 24;
                            toolStripAsideButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripAsideButton.Image16.png", UriKind.Absolute));
                            toolStripAsideButtonImage.Width = toolStripAsideButtonImage.Height = 16;
                            top = this.toolStripAsideButton.Margin.Top;
                            bottom = this.toolStripAsideButton.Margin.Bottom;
                            this.toolStripAsideButton.Margin = new Thickness(0, top, 0, bottom);

                            toolStripLengthButton.Width = toolStripLengthButton.Height = 24;
                            toolStripLengthButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripLengthButton.Image16.png", UriKind.Absolute));
                            toolStripLengthButtonImage.Width = toolStripLengthButtonImage.Height = 16;
                            top = this.toolStripLengthButton.Margin.Top;
                            bottom = this.toolStripLengthButton.Margin.Bottom;
                            this.toolStripLengthButton.Margin = new Thickness(0, top, 0, bottom);
                            break;
                        // The middle case is the declared default, with 32-unit buttons, 24-pixel
                        // images and text at font size 9.
                        case ToolBarIcon.MiddleIcon:
                            toolStripSaveButton.Width = toolStripSaveButton.Height = 32;
                            toolStripSaveButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripSaveButton.Image24.png", UriKind.Absolute));
                            toolStripSaveButtonImage.Width = toolStripSaveButtonImage.Height = 24;
                            top = this.toolStripSaveButton.Margin.Top;
                            bottom = this.toolStripSaveButton.Margin.Bottom;
                            this.toolStripSaveButton.Margin = new Thickness(0, top, 0, bottom);
                            top = this.toolStripSeparator1.Margin.Top;
                            bottom = this.toolStripSeparator1.Margin.Bottom;
                            this.toolStripSeparator1.Margin = new Thickness(0, top, 0, bottom);

                            toolStripPrintButton.Width = toolStripPrintButton.Height = 32;
                            toolStripPrintButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripSplitPrintButton.Image24.png", UriKind.Absolute));
                            toolStripPrintButtonImage.Width = toolStripPrintButtonImage.Height = 24;
                            top = this.toolStripPrintButton.Margin.Top;
                            bottom = this.toolStripPrintButton.Margin.Bottom;
                            this.toolStripPrintButton.Margin = new Thickness(0, top, 0, bottom);
                            top = this.toolStripSeparator2.Margin.Top;
                            bottom = this.toolStripSeparator2.Margin.Bottom;
                            this.toolStripSeparator2.Margin = new Thickness(0, top, 0, bottom);

                            toolStripFirstButton.Width = toolStripFirstButton.Height = 32;
                            toolStripFirstButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripFirstButton.Image24.png", UriKind.Absolute));
                            toolStripFirstButtonImage.Width = toolStripFirstButtonImage.Height = 24;
                            top = this.toolStripFirstButton.Margin.Top;
                            bottom = this.toolStripFirstButton.Margin.Bottom;
                            this.toolStripFirstButton.Margin = new Thickness(0, top, 0, bottom);

                            toolStripPrevButton.Width = toolStripPrevButton.Height = 32;
                            toolStripPrevButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripPrevButton.Image24.png", UriKind.Absolute));
                            toolStripPrevButtonImage.Width = toolStripPrevButtonImage.Height = 24;
                            top = this.toolStripPrevButton.Margin.Top;
                            bottom = this.toolStripPrevButton.Margin.Bottom;
                            this.toolStripPrevButton.Margin = new Thickness(0, top, 0, bottom);

                            toolStripPageTextBox.FontSize = 9;
                            toolStripPageTextBox.Width = 60;
                            top = this.toolStripPageTextBox.Margin.Top;
                            bottom = this.toolStripPageTextBox.Margin.Bottom;
                            this.toolStripPageTextBox.Margin = new Thickness(0, 5, 0, 5);

                            labelTotalPage.FontSize = 9;
                            labelTotalPage.Width = 65;
                            top = this.labelTotalPage.Margin.Top;
                            bottom = this.labelTotalPage.Margin.Bottom;
                            this.labelTotalPage.Margin = new Thickness(0, 5, 0, 5);

                            toolStripNextButton.Width = toolStripNextButton.Height = 32;
                            toolStripNextButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripNextButton.Image24.png", UriKind.Absolute));
                            toolStripNextButtonImage.Width = toolStripNextButtonImage.Height = 24;
                            top = this.toolStripNextButton.Margin.Top;
                            bottom = this.toolStripNextButton.Margin.Bottom;
                            this.toolStripNextButton.Margin = new Thickness(0, top, 0, bottom);

                            toolStripLastButton.Width = toolStripLastButton.Height = 32;
                            toolStripLastButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripLastButton.Image24.png", UriKind.Absolute));
                            toolStripLastButtonImage.Width = toolStripLastButtonImage.Height = 24;
                            top = this.toolStripLastButton.Margin.Top;
                            bottom = this.toolStripLastButton.Margin.Bottom;
                            this.toolStripLastButton.Margin = new Thickness(0, top, 0, bottom);
                            top = this.toolStripSeparator3.Margin.Top;
                            bottom = this.toolStripSeparator3.Margin.Bottom;
                            this.toolStripSeparator3.Margin = new Thickness(0, top, 0, bottom);

                            toolStripZoomOutButton.Width = toolStripZoomOutButton.Height = 32;
                            toolStripZoomOutButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripZoomOutButton.Image24.png", UriKind.Absolute));
                            toolStripZoomOutButtonImage.Width = toolStripZoomOutButtonImage.Height = 24;
                            top = this.toolStripZoomOutButton.Margin.Top;
                            bottom = this.toolStripZoomOutButton.Margin.Bottom;
                            this.toolStripZoomOutButton.Margin = new Thickness(0, top, 0, bottom);

                            this.toolStripZoomInButton.Width = this.toolStripZoomInButton.Height = 32;
                            toolStripZoomInButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripZoomInButton.Image24.png", UriKind.Absolute));
                            toolStripZoomInButtonImage.Width = toolStripZoomInButtonImage.Height = 24;
                            top = this.toolStripZoomInButton.Margin.Top;
                            bottom = this.toolStripZoomInButton.Margin.Bottom;
                            this.toolStripZoomInButton.Margin = new Thickness(0, top, 0, bottom);

                            toolStripZoomComboBox.FontSize = 9;
                            toolStripZoomComboBox.Width = 115;
                            top = this.toolStripZoomComboBox.Margin.Top;
                            bottom = this.toolStripZoomComboBox.Margin.Bottom;
                            this.toolStripZoomComboBox.Margin = new Thickness(0, 5, 0, 5);

                            toolStripAllButton.Width = toolStripAllButton.Height = 32;
                            toolStripAllButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripAllButton.Image24.png", UriKind.Absolute));
                            toolStripAllButtonImage.Width = toolStripAllButtonImage.Height = 24;
                            top = this.toolStripAllButton.Margin.Top;
                            bottom = this.toolStripAllButton.Margin.Bottom;
                            this.toolStripAllButton.Margin = new Thickness(0, top, 0, bottom);

                            toolStripAsideButton.Width = toolStripAsideButton.Height = 32;
                            toolStripAsideButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripAsideButton.Image24.png", UriKind.Absolute));
                            toolStripAsideButtonImage.Width = toolStripAsideButtonImage.Height = 24;
                            top = this.toolStripAsideButton.Margin.Top;
                            bottom = this.toolStripAsideButton.Margin.Bottom;
                            this.toolStripAsideButton.Margin = new Thickness(0, top, 0, bottom);

                            toolStripLengthButton.Width = toolStripLengthButton.Height = 32;
                            toolStripLengthButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripLengthButton.Image24.png", UriKind.Absolute));
                            toolStripLengthButtonImage.Width = toolStripLengthButtonImage.Height = 24;
                            top = this.toolStripLengthButton.Margin.Top;
                            bottom = this.toolStripLengthButton.Margin.Bottom;
                            this.toolStripLengthButton.Margin = new Thickness(0, top, 0, bottom);
                            break;
                        // Large icons add a left margin of 5 to each button, and a right margin of
                        // 5 to the save, print and separator elements.
                        case ToolBarIcon.LargeIcon:
                            toolStripSaveButton.Width = toolStripSaveButton.Height = 40;
                            toolStripSaveButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripSaveButton.Image32.png", UriKind.Absolute));
                            toolStripSaveButtonImage.Width = toolStripSaveButtonImage.Height = 32;
                            top = this.toolStripSaveButton.Margin.Top;
                            bottom = this.toolStripSaveButton.Margin.Bottom;
                            this.toolStripSaveButton.Margin = new Thickness(5, top, 5, bottom);
                            top = this.toolStripSeparator1.Margin.Top;
                            bottom = this.toolStripSeparator1.Margin.Bottom;
                            this.toolStripSeparator1.Margin = new Thickness(5, top, 5, bottom);

                            toolStripPrintButton.Width = toolStripPrintButton.Height = 40;
                            toolStripPrintButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripSplitPrintButton.Image32.png", UriKind.Absolute));
                            toolStripPrintButtonImage.Width = toolStripPrintButtonImage.Height = 32;
                            top = this.toolStripPrintButton.Margin.Top;
                            bottom = this.toolStripPrintButton.Margin.Bottom;
                            this.toolStripPrintButton.Margin = new Thickness(5, top, 5, bottom);
                            top = this.toolStripSeparator2.Margin.Top;
                            bottom = this.toolStripSeparator2.Margin.Bottom;
                            this.toolStripSeparator2.Margin = new Thickness(5, top, 5, bottom);

                            toolStripFirstButton.Width = toolStripFirstButton.Height = 40;
                            toolStripFirstButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripFirstButton.Image32.png", UriKind.Absolute));
                            toolStripFirstButtonImage.Width = toolStripFirstButtonImage.Height = 32;
                            top = this.toolStripFirstButton.Margin.Top;
                            bottom = this.toolStripFirstButton.Margin.Bottom;
                            this.toolStripFirstButton.Margin = new Thickness(5, top, 0, bottom);

                            toolStripPrevButton.Width = toolStripPrevButton.Height = 40;
                            toolStripPrevButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripPrevButton.Image32.png", UriKind.Absolute));
                            toolStripPrevButtonImage.Width = toolStripPrevButtonImage.Height = 32;
                            top = this.toolStripPrevButton.Margin.Top;
                            bottom = this.toolStripPrevButton.Margin.Bottom;
                            this.toolStripPrevButton.Margin = new Thickness(5, top, 0, bottom);

                            // The text elements grow with the icons: font size 15, and widths of
                            // 85, 105 and 155 for the page box, the total label and the zoom
                            // combo.
                            toolStripPageTextBox.FontSize = 15;
                            toolStripPageTextBox.Width = 85;
                            top = this.toolStripPageTextBox.Margin.Top;
                            bottom = this.toolStripPageTextBox.Margin.Bottom;
                            this.toolStripPageTextBox.Margin = new Thickness(10, 5, 0, 5);

                            labelTotalPage.FontSize = 15;
                            labelTotalPage.Width = 105;
                            top = this.labelTotalPage.Margin.Top;
                            bottom = this.labelTotalPage.Margin.Bottom;
                            this.labelTotalPage.Margin = new Thickness(5, 5, 0, 5);

                            toolStripNextButton.Width = toolStripNextButton.Height = 40;
                            toolStripNextButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripNextButton.Image32.png", UriKind.Absolute));
                            toolStripNextButtonImage.Width = toolStripNextButtonImage.Height = 32;
                            top = this.toolStripNextButton.Margin.Top;
                            bottom = this.toolStripNextButton.Margin.Bottom;
                            this.toolStripNextButton.Margin = new Thickness(5, top, 0, bottom);

                            toolStripLastButton.Width = toolStripLastButton.Height = 40;
                            toolStripLastButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripLastButton.Image32.png", UriKind.Absolute));
                            toolStripLastButtonImage.Width = toolStripLastButtonImage.Height = 32;
                            top = this.toolStripLastButton.Margin.Top;
                            bottom = this.toolStripLastButton.Margin.Bottom;
                            this.toolStripLastButton.Margin = new Thickness(5, top, 0, bottom);
                            top = this.toolStripSeparator3.Margin.Top;
                            bottom = this.toolStripSeparator3.Margin.Bottom;
                            this.toolStripSeparator3.Margin = new Thickness(5, top, 5, bottom);

                            toolStripZoomOutButton.Width = toolStripZoomOutButton.Height = 40;
                            toolStripZoomOutButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripZoomOutButton.Image32.png", UriKind.Absolute));
                            toolStripZoomOutButtonImage.Width = toolStripZoomOutButtonImage.Height = 32;
                            top = this.toolStripZoomOutButton.Margin.Top;
                            bottom = this.toolStripZoomOutButton.Margin.Bottom;
                            this.toolStripZoomOutButton.Margin = new Thickness(5, top, 0, bottom);

                            this.toolStripZoomInButton.Width = this.toolStripZoomInButton.Height = 40;
                            toolStripZoomInButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripZoomInButton.Image32.png", UriKind.Absolute));
                            toolStripZoomInButtonImage.Width = toolStripZoomInButtonImage.Height = 32;
                            top = this.toolStripZoomInButton.Margin.Top;
                            bottom = this.toolStripZoomInButton.Margin.Bottom;
                            this.toolStripZoomInButton.Margin = new Thickness(5, top, 0, bottom);

                            toolStripZoomComboBox.FontSize = 15;
                            toolStripZoomComboBox.Width = 155;
                            top = this.toolStripZoomComboBox.Margin.Top;
                            bottom = this.toolStripZoomComboBox.Margin.Bottom;
                            this.toolStripZoomComboBox.Margin = new Thickness(10, 5, 5, 5);

                            toolStripAllButton.Width = toolStripAllButton.Height = 40;
                            toolStripAllButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripAllButton.Image32.png", UriKind.Absolute));
                            toolStripAllButtonImage.Width = toolStripAllButtonImage.Height = 32;
                            top = this.toolStripAllButton.Margin.Top;
                            bottom = this.toolStripAllButton.Margin.Bottom;
                            this.toolStripAllButton.Margin = new Thickness(5, top, 0, bottom);

                            toolStripAsideButton.Width = toolStripAsideButton.Height = 40;
                            toolStripAsideButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripAsideButton.Image32.png", UriKind.Absolute));
                            toolStripAsideButtonImage.Width = toolStripAsideButtonImage.Height = 32;
                            top = this.toolStripAsideButton.Margin.Top;
                            bottom = this.toolStripAsideButton.Margin.Bottom;
                            this.toolStripAsideButton.Margin = new Thickness(5, top, 0, bottom);

                            toolStripLengthButton.Width = toolStripLengthButton.Height = 40;
                            toolStripLengthButtonImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/JalvoRia.VBReport8.WPF;component/Resources/toolStripLengthButton.Image32.png", UriKind.Absolute));
                            toolStripLengthButtonImage.Width = toolStripLengthButtonImage.Height = 32;
                            top = this.toolStripLengthButton.Margin.Top;
                            bottom = this.toolStripLengthButton.Margin.Bottom;
                            this.toolStripLengthButton.Margin = new Thickness(5, top, 0, bottom);
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// ツールバーの保存ボタンを表示するかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの保存ボタンを表示するかどうかを設定します。")]
        public bool ShowSaveButton
        {
            get
            {
                // Visibility is the only state; there is no backing field for this setting.
                return toolStripSaveButton.Visibility == Visibility.Visible;
            }

            set
            {
                // Hidden keeps the element's layout slot, so the width is also set to 0 to close
                // the gap. Showing restores 24 + icon * 8, e.g. 32 for an icon value of 1, and the
                // save separator follows the button.
                this.toolStripSaveButton.Visibility = this.toolStripSeparator1.Visibility =
                    value == true ? Visibility.Visible : Visibility.Hidden;
                toolStripSaveButton.Width = value == true ? 24 + (int)this.toolbarIcon * 8 : 0;
            }
        }

        /// <summary>
        /// ツールバーの保存ボタンを有効にするかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの保存ボタンを有効にするかどうかを設定します。")]
        public bool EnableSaveButton
        {
            get
            {
                // Reports the button's current state, which SetFilter, timer_Tick and the output
                // methods may also have changed.
                return toolStripSaveButton.IsEnabled;
            }

            set
            {
                // Writes both the button and enableSaveButton, so that timer_Tick does not switch
                // back on a button the host turned off.
                this.toolStripSaveButton.IsEnabled = this.enableSaveButton = value;
            }
        }

        /// <summary>
        /// ツールバーの印刷ボタンを表示するかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの印刷ボタンを表示するかどうかを設定します。")]
        public bool ShowPrintButton
        {
            get
            {
                return toolStripPrintButton.Visibility == Visibility.Visible;
            }

            set
            {
                // Separator 2 is hidden and shown together with the print button.
                this.toolStripPrintButton.Visibility = toolStripSeparator2.Visibility =
                    value == true ? Visibility.Visible : Visibility.Hidden;
                toolStripPrintButton.Width = value == true ? 24 + (int)this.toolbarIcon * 8 : 0;
            }
        }

        /// <summary>
        /// ツールバーの印刷ボタンを有効にするかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの印刷ボタンを有効にするかどうかを設定します。")]
        public bool EnablePrintButton
        {
            get
            {
                return toolStripPrintButton.IsEnabled;
            }

            set
            {
                // timer_Tick enables the print button again only while this flag is true and no
                // pages are still being built.
                this.toolStripPrintButton.IsEnabled = this.enablePrintButton = value;
            }
        }

        /// <summary>
        /// ツールバーの最初のページボタンを表示するかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの前ページボタンを表示するかどうかを設定します。")]
        public bool ShowFirstButton
        {
            get
            {
                return toolStripFirstButton.Visibility == Visibility.Visible;
            }

            set
            {
                // Same width rule as the other buttons: 0 when hidden so that no gap remains.
                this.toolStripFirstButton.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
                toolStripFirstButton.Width = value == true ? 24 + (int)this.toolbarIcon * 8 : 0;
            }
        }

        /// <summary>
        /// ツールバーの前ページボタンを表示するかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの前ページボタンを表示するかどうかを設定します。")]
        public bool ShowPrevButton
        {
            get
            {
                return toolStripPrevButton.Visibility == Visibility.Visible;
            }

            set
            {
                this.toolStripPrevButton.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
                toolStripPrevButton.Width = value == true ? 24 + (int)this.toolbarIcon * 8 : 0;
            }
        }

        /// <summary>
        /// ツールバーの最初のページボタンを有効にするかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの最初のページボタンを有効にするかどうかを設定します。")]
        public bool EnableFirstButton
        {
            get
            {
                return toolStripFirstButton.IsEnabled;
            }

            set
            {
                // SetPage also disables the button on page 1; the flag only decides whether
                // SetPage may enable it again.
                this.toolStripFirstButton.IsEnabled = this.enableFirstButton = value;
            }
        }

        /// <summary>
        /// ツールバーの前ページボタンを有効にするかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの前ページボタンを有効にするかどうかを設定します。")]
        public bool EnablePrevButton
        {
            get
            {
                return toolStripPrevButton.IsEnabled;
            }

            set
            {
                // Honoured by SetPage, which enables the button only when the page is above 1 and
                // this flag is set.
                this.toolStripPrevButton.IsEnabled = this.enablePrevButton = value;
            }
        }

        /// <summary>
        /// ツールバーの次ページボタンを表示するかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの次ページボタンを表示するかどうかを設定します。")]
        public bool ShowNextButton
        {
            get
            {
                return toolStripNextButton.Visibility == Visibility.Visible;
            }

            set
            {
                // Hidden buttons are collapsed to width 0 so that the following items move left.
                this.toolStripNextButton.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
                toolStripNextButton.Width = value == true ? 24 + (int)this.toolbarIcon * 8 : 0;
            }
        }

        /// <summary>
        /// ツールバーの次ページボタンを有効にするかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの次ページボタンを有効にするかどうかを設定します。")]
        public bool EnableNextButton
        {
            get
            {
                return toolStripNextButton.IsEnabled;
            }

            set
            {
                // SetPage disables the button at the last page once building has finished, and
                // enables it again only when this flag is set.
                this.toolStripNextButton.IsEnabled = this.enableNextButton = value;
            }
        }
        /// <summary>
        /// ツールバーの最後のページボタンを表示するかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの最後のページボタンを表示するかどうかを設定します。")]
        public bool ShowLastButton
        {
            get
            {
                return toolStripLastButton.Visibility == Visibility.Visible;
            }

            set
            {
                // Width follows the icon size while shown and is 0 while hidden.
                this.toolStripLastButton.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
                toolStripLastButton.Width = value == true ? 24 + (int)this.toolbarIcon * 8 : 0;
            }
        }

        /// <summary>
        /// ツールバーの最後のページボタンを有効にするかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの最後のページボタンを有効にするかどうかを設定します。")]
        public bool EnableLastButton
        {
            get
            {
                return toolStripLastButton.IsEnabled;
            }

            set
            {
                // Honoured by SetPage together with the next-page button.
                this.toolStripLastButton.IsEnabled = this.enableLastButton = value;
            }
        }

        /// <summary>
        /// ツールバーの倍率ボタンを表示するかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの倍率ボタンを表示するかどうかを設定します。")]
        public bool ShowZoomButton
        {
            get
            {
                // Only the zoom-in button's visibility is read back, because the setter always
                // changes both buttons together.
                return toolStripZoomInButton.Visibility == Visibility.Visible;
            }
            set
            {
                // The zoom-out and zoom-in buttons share this one setting.
                toolStripZoomInButton.Visibility = toolStripZoomOutButton.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
                toolStripZoomInButton.Width = value == true ? 24 + (int)this.toolbarIcon * 8 : 0;
                toolStripZoomOutButton.Width = value == true ? 24 + (int)this.toolbarIcon * 8 : 0;
            }
        }

        /// <summary>
        /// ツールバーの倍率ボタンを有効にするかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの倍率ボタンを有効にするかどうかを設定します。")]
        public bool EnableZoomButton
        {
            get
            {
                return toolStripZoomInButton.IsEnabled;
            }

            set
            {
                // Both zoom buttons share this flag. SetZoom still disables zoom-out at 20 % and
                // zoom-in at 600 % regardless of it.
                toolStripZoomInButton.IsEnabled = toolStripZoomOutButton.IsEnabled = this.enableZoomButton = value;
            }
        }

        /// <summary>
        /// ツールバーの全体を表示ボタンを表示するかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの全体を表示ボタンを表示するかどうかを設定します。")]
        public bool ShowAllButton
        {
            get
            {
                return toolStripAllButton.Visibility == Visibility.Visible;
            }

            set
            {
                // Same collapsing rule as the other toolbar buttons.
                this.toolStripAllButton.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
                toolStripAllButton.Width = value == true ? 24 + (int)this.toolbarIcon * 8 : 0;
            }
        }

        /// <summary>
        /// ツールバーの全体を表示ボタンを有効にするかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの全体を表示ボタンを有効にするかどうかを設定します。")]
        public bool EnableAllButton
        {
            get
            {
                return toolStripAllButton.IsEnabled;
            }

            set
            {
                // Only the button's state and the flag are stored; the button's handler checks
                // only for a shown sheet.
                this.toolStripAllButton.IsEnabled = this.enableAllButton = value;
            }
        }

        /// <summary>
        /// ツールバーの横に合わせるボタンを表示するかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの横に合わせるボタンを表示するかどうかを設定します。")]
        public bool ShowAsideButton
        {
            get
            {
                return toolStripAsideButton.Visibility == Visibility.Visible;
            }

            set
            {
                // Width 0 while hidden so that the toolbar closes up.
                this.toolStripAsideButton.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
                toolStripAsideButton.Width = value == true ? 24 + (int)this.toolbarIcon * 8 : 0;
            }
        }

        /// <summary>
        /// ツールバーの横に合わせるボタンを有効にするかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの横に合わせるボタンを有効にするかどうかを設定します。")]
        public bool EnableAsideButton
        {
            get
            {
                return toolStripAsideButton.IsEnabled;
            }

            set
            {
                // Stored alongside the button for symmetry with the other Enable properties.
                this.toolStripAsideButton.IsEnabled = this.enableAsideButton = value;
            }
        }

        /// <summary>
        /// ツールバーの縦に合わせるボタンを表示するかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの縦に合わせるボタンを表示するかどうかを設定します。")]
        public bool ShowLengthwiseButton
        {
            get
            {
                return toolStripLengthButton.Visibility == Visibility.Visible;
            }

            set
            {
                // Same collapsing rule as the other toolbar buttons.
                this.toolStripLengthButton.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
                toolStripLengthButton.Width = value == true ? 24 + (int)this.toolbarIcon * 8 : 0;
            }
        }

        /// <summary>
        /// ツールバーの縦に合わせるボタンを有効にするかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ツールバー")]
        [Description("ツールバーの縦に合わせるボタンを有効にするかどうかを設定します。")]
        public bool EnableLengthwiseButton
        {
            get
            {
                return toolStripLengthButton.IsEnabled;
            }

            set
            {
                // Writes the button and its flag together.
                this.toolStripLengthButton.IsEnabled = this.enableLengthButton = value;
            }
        }

        /// <summary>
        /// ステータスバーを表示するかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ステータスバー")]
        [Description("ステータスバーを表示するかどうかを設定します。")]
        public bool ShowStatusBar
        {
            get
            {
                // Returns the stored flag; the setter also changes row 2 and
                // statusStrip.IsEnabled.
                return this.showStatusBar;
            }
            set
            {
                // A height of 0 collapses the status bar row. SizeChanged subtracts 24 only while
                // the bar is shown.
                showStatusBar = statusStrip.IsEnabled = value;
                string height = value ? "24" : "0";
                GridLengthConverter glc = new GridLengthConverter();
                LayoutRoot.RowDefinitions[2].Height = (GridLength)glc.ConvertFromString(height);
            }
        }

        /// <summary>
        /// ステータスバーのシート名を表示するかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("ステータスバー")]
        [Description("ステータスバーのシート名を表示するかどうかを設定します。")]
        public bool ShowSheetName
        {
            get
            {
                // This label shows the sheet name that SetPage writes from viewData.sheetName.
                return toolStripStatusLabelStatus.Visibility == Visibility.Visible;
            }

            set
            {
                this.toolStripStatusLabelStatus.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
            }
        }


        #endregion

        #region プレビュー表示プロパティ

        /// <summary>
        /// 印字可能領域を表示するかどうかを設定します。
        /// 既定値は false です。
        /// </summary>
        [DefaultValue(false)]
        [Category("プレビュー")]
        [Description("印字可能領域を表示するかどうかを設定します。")]
        public bool ShowInvalidArea
        {
            get
            {
                // The setting lives in previewControl. Both controls are invalidated so that the
                // change shows at once.
                return previewControl.ShowInvalidArea;
            }

            set
            {
                previewControl.ShowInvalidArea = value;
                this.InvalidateVisual();
                previewControl.InvalidateVisual();
            }
        }

        /// <summary>
        /// 余白領域を表示するかどうかを設定します。
        /// 既定値は false です。
        /// </summary>
        [DefaultValue(false)]
        [Category("プレビュー")]
        [Description("余白領域を表示するかどうかを設定します。")]
        public bool ShowMarginArea
        {
            get
            {
                // Forwarded to previewControl in the same way as ShowInvalidArea.
                return previewControl.ShowMarginArea;
            }

            set
            {
                previewControl.ShowMarginArea = value;
                this.InvalidateVisual();
                previewControl.InvalidateVisual();
            }
        }

        /// <summary>
        /// プレビューするページを指定します。
        /// </summary>
        [Browsable(false)]
        [DefaultValue(1)]
        public int ViewPage
        {
            get
            {
                // Returns the stored page, which may point past the built pages while Run is still
                // working.
                return viewPage;
            }

            set
            {
                // SetPage clamps the value to at least 1, and to allPage once building has
                // finished. While Running, a higher page is kept as a request that timer_Tick
                // applies once the page exists.
                SetPage(value, false);
                this.InvalidateVisual();
                previewControl.InvalidateVisual();
            }
        }

        /// <summary>
        /// プレビューのズーム値を % で指定します。
        /// </summary>
        [Browsable(false)]
        [DefaultValue(100)]
        public int ViewZoom
        {
            get { return viewZoom; }

            set
            {
                // -1, -2 and -3 pass through as fit modes. Anything below -3, or from 0 to 19,
                // becomes 20, e.g. 0 gives 20 and -5 gives 20. Values of 20 and above go to
                // SetZoom, which caps them at 600.
                int zoom = value;

                if (zoom < -3 || zoom >= 0 && zoom < 20)
                {
                    zoom = 20;
                }
                SetZoom(zoom);
                this.InvalidateVisual();
                previewControl.InvalidateVisual();
            }
        }

        /// <summary>
        /// プレビューの内部ズーム値を取得します。
        /// </summary>
        [Browsable(false)]
        public int InternalViewZoom
        {
            // displayZoom is the percentage as displayed, so in a fit mode it holds the converted
            // value rather than the mode number.
            get { return displayZoom; }
        }

        /// <summary>
        /// プログレスダイアログを表示するかどうかを設定します。
        /// 既定値は true です。
        /// </summary>
        [DefaultValue(true)]
        [Category("プレビュー")]
        [Description("プログレスダイアログを表示するかどうかを設定します。")]
        public bool ShowProgressDialog
        {
            get
            {
                // Read by the print and save paths when they decide between the ProgressDialog and
                // the Progress event.
                return showProgressDialog;
            }

            set
            {
                showProgressDialog = value;
            }
        }

        /// <summary>
        /// 印刷ダイアログの「Excel を使用して印刷する」チェックボックスを表示するかどうかを設定します。
        /// 既定値は false です。
        /// </summary>
        [DefaultValue(false)]
        [Category("プレビュー")]
        [Description("印刷ダイアログの「Excel を使用して印刷する」チェックボックスを表示する、しないを設定します。")]
        public bool ShowUseExcelPrint
        {
            get
            {
                // Only stored here and passed to PrintSetDialog.
                return showUseExcelPrint;
            }

            set
            {
                showUseExcelPrint = value;
            }
        }


        /// <summary>
        /// ビューワウィンドウに帳票の枠組みを描画するかどうかを設定をします。
        /// </summary>
        [DefaultValue(true)]
        [Category("プレビュー")]
        [Description("帳票の枠組みを表示するかどうかを設定します。")]
        public ReportFrame ShowReportFrame
        {
            // The getter reads view.ShowReportFrame and the setter writes wpfView.ShowReportFrame;
            // the value is cast between ReportFrame and int in both directions.
            get { return (ReportFrame)view.ShowReportFrame; }
            set
            {
                wpfView.ShowReportFrame = (int)value;
                this.InvalidateVisual();
                previewControl.InvalidateVisual();
            }
        }

        /// <summary>
        /// OverFit 値を取得・設定します。
        /// </summary>
        [Browsable(false)]
        [DefaultValue(false)]
        public bool OverFit
        {
            get { return overFit; }
            set
            {
                overFit = value;
            }
        }
        #endregion

        #region 印刷プロパティー

        /// <summary>
        /// 保存するファイル名を指定します。
        /// </summary>
        [Browsable(false)]
        [DefaultValue("")]
        public string SaveFileName
        {
            get
            {
                // Read by the save button to seed the dialog.
                return saveFileName;
            }

            set
            {
                saveFileName = value;
            }
        }



        /// <summary>
        /// 保存ボタンを押されたときに保存する形式を指定します。
        /// </summary>
        [Browsable(false)]
        [DefaultValue(SaveKind.All)]
        public SaveKind SaveKind
        {
            get
            {
                return this.saveKind;
            }

            set
            {
                // The tooltip and the dialog filter are rebuilt at once, so the next save click
                // already offers the new formats.
                this.saveKind = value;
                SetToolStripMessage();
                SetFilter();
            }
        }

        /// <summary>
        /// 印刷の種類を設定します。
        /// 既定値は Normal です。
        /// </summary>
        [DefaultValue(PrintType.Normal)]
        [Browsable(false)]
        public PrintType PrintType
        {
            get { return printType; }
            set { printType = value; }
        }

        /// <summary>
        /// 保存が正常に終了したときに表示するメッセージを指定します。
        /// </summary>
        [Browsable(false)]
        public string SaveMessage
        {
            set
            {
                saveMessage = value;
            }
        }

        /// <summary>
        /// 印刷する時に印刷ダイアログに表示するドキュメント名を指定します。
        /// 未指定時・空文字列指定時は、VB-Report 8.0 for .NET Document となります。
        /// </summary>
        [Browsable(false)]
        public string PrintDocumentName
        {
            set
            {
                // A null or empty value keeps the current name, because GetPrintDocumentName
                // returns printDocumentName for it.
                printDocumentName = GetPrintDocumentName(value);
            }
        }

        /// <summary>
        /// プレビューする Document オブジェクトを設定します。
        /// </summary>
        [Browsable(false)]
        public Document Document
        {
            set
            {
                // A null document, a control that is not Idling, and a document already shown
                // elsewhere (IsViewing) are each rejected through SetError, and the current
                // document stays in place.
                if (value == null)
                {
                    SetError(ErrorNo.DocumentIsNull);
                    return;
                }
                if (viewerStatus != ViewerStatus.Idling)
                {
                    SetError(ErrorNo.DocumentBusy);
                    return;
                }
                if (value.IsViewing)
                {
                    SetError(ErrorNo.DocumentBusy);
                    return;
                }
                // errorNo is cleared directly instead of through SetError, so no Error event fires
                // for the reset.
                errorNo = ErrorNo.Success;
                // The same document goes to view, wpfView and previewControl, and ReCalc makes
                // both views lay out again.
                document = view.Document = wpfView.Document = previewControl.Document = value;
                view.ReCalc = wpfView.ReCalc = true;
                // IsViewing marks the document as taken by this control; Clear sets it back to
                // false.
                value.IsViewing = true;
                isPrinted = isSaved = isPDFSaved = false;
                rePaint = true;
                SetFilter();
                // Refreshes the printer DPI, the device context and the unprintable margins before
                // any page is laid out.
                ChangeDevice(true, true);
                if (document.ExcelMode)
                {
                    if (ExcelAutomation.IsInstalled == false)
                    {
                        SetError(ErrorNo.ExcelNotInstall);
                        return;
                    }
                    // Document here names the type, because the property of that name has no
                    // getter, so the static GetExcelAppVersion is called. Excel 12 or later is
                    // needed for Excel2007 files.
                    if (Document.GetExcelAppVersion() < 12 && document.ExcelFileType == ExcelFileType.Excel2007)
                    {
                        SetError(ErrorNo.Excel2007NotInstalled);
                        return;
                    }
                }
                // viewerStatus must be Running before Run starts. timer_Tick keeps ticking until
                // it sees a status other than Running together with a complete viewData, and Run
                // sets Idling when it finishes.
                viewerStatus = ViewerStatus.Running;
                this.IsEnabled = true;
                // Run lays out the pages on this worker thread while the timer refreshes the UI.
                Thread thread = new Thread(new ThreadStart(Run));
                thread.Start();
                timer.Start();
            }
        }

        /// <summary>
        /// Printer オブジェクトを取得します。
        /// </summary>
        [Browsable(false)]
        public Printer Printer
        {
            // The same Printer instance for the control's whole lifetime.
            get { return printer; }
        }

        /// <summary>
        /// 印刷が正常に終了したかどうかを取得します。
        /// </summary>
        [Browsable(false)]
        public bool IsPrinted
        {
            // Set only when the last print returned Success, and reset by a new document or Clear.
            get { return isPrinted; }
        }

        /// <summary>
        /// Excel ファイルの保存が正常に終了したかどうかを取得します。
        /// </summary>
        [Browsable(false)]
        public bool IsSaved
        {
            get { return isSaved; }
        }

        /// <summary>
        /// PDF ファイルの保存が正常に終了したかどうかを取得します。
        /// </summary>
        [Browsable(false)]
        public bool IsPDFSaved
        {
            get { return isPDFSaved; }
        }

        /// <summary>
        /// エラー番号を取得します。
        /// </summary>
        [Browsable(false)]
        public ErrorNo ErrorNo
        {
            // Last error stored by SetError, or Success after a successful operation or a new
            // document.
            get { return errorNo; }
        }

        /// <summary>
        /// エラーメッセージを取得します。
        /// </summary>
        [Browsable(false)]
        public string ErrorMessage
        {
            // Document names the type here as well; the message is looked up for the stored
            // errorNo.
            get { return Document.GetErrorMessage(errorNo); }
        }

        /// <summary>
        /// 使用中のプリンタ名を取得します。
        /// </summary>
        [Browsable(false)]
        public string PrinterName
        {
            // Empty until a printer has been found.
            get { return printerName; }
        }

        /// <summary>
        /// ダイアログのオーナーウィンドウを取得・設定します。
        /// 未設定時は親ウィンドウを返します。
        /// </summary>
        public Window Owner
        {
            get
            {
                if (owner == null)
                {
                    // as returns null when the parent is not a Window, so the dialogs then open
                    // without an owner.
                    return this.Parent as Window;
                }
                return owner;
            }
            set
            {
                owner = value;
            }
        }

        /// <summary>
        /// 表示窓の状態を取得します。
        /// </summary>
        [Browsable(false)]
        public ViewerStatus ViewerStatus
        {
            get { return viewerStatus; }
        }

        /// <summary>
        /// 進捗ダイアログに表示する文字列を取得・設定します。
        /// </summary>
        public string[] ProgressDescription
        {
            // Passed to each new ProgressDialog by InitialProgressDialog; Clear sets it back to
            // null.
            get { return progressDescription; }
            set { progressDescription = value; }
        }

        /// <summary>
        /// 総ページ数を取得します。ページ作成中は作成完了まで待機します。
        /// </summary>
        public int PageCount
        {
            get
            {
                // The wait happens only when a document is set and not open. The calling thread
                // then sleeps in 1 ms steps until Run sets another status; otherwise allPage is
                // returned at once.
                if (DocumentStatus() == ErrorNo.Success)
                {
                    while (viewerStatus == ViewerStatus.Running)
                    {
                        Thread.Sleep(1);
                    }
                }
                return allPage;
            }
        }

        #endregion

        #endregion

        #region プリント機能
 
        /// <summary>
        /// エラー時のイベントハンドラを指定します。
        /// </summary>
        public event ReportErrorEventHandler Error;

        /// <summary>
        /// エラー時のイベントを発生させます。
        /// </summary>
        /// <param name="e">PrintingErrorEventArgs</param>
        protected virtual void OnError(ReportErrorEventArgs e)
        {
            // Without subscribers the error is only kept in errorNo.
            if (Error != null)
            {
                Error(this, e);
            }
        }

        /// <summary>
        /// 進捗状態通知時のイベントハンドラを指定します。
        /// </summary>
        public event ReportProgressEventHandler Progress;

        /// <summary>
        /// 進捗状態通知時のイベントを発生させます。
        /// </summary>
        /// <param name="e">PrintingProgressEventArgs</param>
        protected virtual void OnProgress(ReportProgressEventArgs e)
        {
            // With the progress dialog off, this event is the only progress channel, and a handler
            // can request a stop through the Stop property of the event arguments.
            if (Progress != null)
            {
                Progress(this, e);
            }
        }
        #endregion

        #region イベント定義
        /// <summary>
        /// Runs when previewControl has loaded. It installs a PDF-only filter unless SetFilter has
        /// already built one for a document, and sets the save tooltip for the current SaveKind.
        /// </summary>
        private void PreviewControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!setFilter)
            {
                saveFileDialog.Filter = Properties.Resources.PDFFilter;
            }
            SetToolStripMessage();
        }

        /// <summary>
        /// Recomputes the viewport whenever previewControl changes size and refits or rescales the
        /// page in it.
        /// </summary>
        private void PreviewControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The first SetInternalZoom call uses the raw new size. bounds is reduced below and
            // the zoom is computed again, and the second result is the one that stays.
            bounds = e.NewSize;
            SetInternalZoom(GetResizeZoom());

            // This is the vertical space outside the scroll area: toolbar height (32 + icon size *
            // 8) plus the 24-high status bar. Hidden bars give their height back. The extra
            // scrollMargin in each direction leaves room for the scroll bars.
            int margin = 56 + (int)toolbarIcon * 8;
            if (!showToolBar)
            {
                margin -= 32 + (int)toolbarIcon * 8;
            }
            if (!showStatusBar)
            {
                margin -= 24;
            }
            this.bounds.Height -= margin;
            this.bounds.Width -= scrollMargin;
            this.bounds.Height -= scrollMargin;
            // Scroll extents use the current internal zoom, e.g. paperWidth 4960 at zoom 16 gives
            // 793.6.
            if (viewData != null)
            {
                previewControl.SetScrollInfo(viewData.paperWidth * zoom / 100d, viewData.paperHeight * zoom / 100d);
            }
            SetInternalZoom(GetResizeZoom());
        }
        /// <summary>
        /// Runs every 10 ms on the UI thread while pages are being built, showing the progress of
        /// Run: it re-applies the requested page and zoom and switches save and print on once
        /// building has finished.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            if (timerLock)
            {
                return;
            }
            timerLock = true;
            // Nothing is refreshed until the document has at least one sheet.
            if (document != null && document.ViewData.Count > 0)
            {
                // The timer stops once Run has finished and the shown sheet is complete. This tick
                // still completes its refresh.
                if (viewerStatus != ViewerStatus.Running && viewData != null && viewData.isComplete)
                {
                    timer.Stop();
                }

                if (printerCount != 0)
                {
                    // Re-applying viewPage picks up a page that was requested before it existed.
                    // SetPage then rewrites the total, adding a trailing '+' while Running, e.g. '
                    // / 12+'.
                    SetInternalPage(viewPage);
                    if (viewData != null)
                    {
                        previewControl.SetScrollInfo(viewData.paperWidth * zoom / 100d, viewData.paperHeight * zoom / 100d);
                    }
                    SetPage(viewPage, viewerStatus == ViewerStatus.Running);
                    // When viewZoom already equals the argument, SetZoom only refreshes the zoom
                    // buttons and the combo box here; it does not compute the zoom again.
                    SetZoom(viewZoom);
                    // Save and print stay disabled while pages are still being built. The save
                    // button also stays off while SetFilter has left an empty filter.
                    if (enableSaveButton && saveFileDialog.Filter != "")
                    {
                        toolStripSaveButton.IsEnabled = viewerStatus != ViewerStatus.Running;
                    }

                    if (enablePrintButton)
                    {
                        toolStripPrintButton.IsEnabled = viewerStatus != ViewerStatus.Running;
                    }
                    // The one-off repaint waits until the shown sheet is complete, so that a new
                    // document is not drawn half laid out.
                    if (rePaint && viewData != null && viewData.isComplete)
                    {
                        this.InvalidateVisual();
                        previewControl.InvalidateVisual();
                        rePaint = false;
                    }
                }
            }
            timerLock = false;
        }

        /// <summary>
        /// Opens the save dialog and sends the chosen file either to Excel saving or to PDF saving.
        /// </summary>
        private void toolStripSaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is saved until a sheet is shown, and a click during printing is ignored.
            if (viewData == null)
            {
                return;
            }
            if (viewerStatus == ViewerStatus.Printing)
            {
                return;
            }
            // A preset saveFileName seeds the dialog: 'out\a.pdf' gives the directory 'out' and
            // the file 'a.pdf', while a bare 'a.pdf' gives an empty initial directory.
            if (saveFileName.Length != 0)
            {
                string saveDir = System.IO.Path.GetDirectoryName(saveFileName);
                string saveFile = System.IO.Path.GetFileName(saveFileName);
                if (saveDir != "")
                {
                    saveFileDialog.InitialDirectory = saveDir;
                }
                else
                {
                    saveFileDialog.InitialDirectory = "";
                }
                saveFileDialog.FileName = saveFile;
            }

            if (saveFileDialog.ShowDialog() == true)
            {
                // The extension is compared in lower case, so '.PDF' also counts as PDF.
                string ext = System.IO.Path.GetExtension(saveFileDialog.FileName).ToLowerInvariant();
                // Excel output is chosen only when Excel is installed and SaveKind allows it, and
                // then only if the file is not '.pdf' or SaveKind is ExcelOnly; every other case
                // falls through to PDF.
                if (ExcelAutomation.IsInstalled && saveKind != SaveKind.PDFOnly)
                {
                    if (ext.Equals(".pdf") == false || saveKind == SaveKind.ExcelOnly)
                    {
                        // Excel2003_2007 documents are written in the Excel2003 format. Other
                        // types need Excel 12 or later for Excel2007; with an older Excel nothing
                        // is written and the method returns without a PDF either.
                        if (document.ExcelFileType == ExcelFileType.Excel2003_2007)
                        {
                            SaveAs(saveFileDialog.FileName, ExcelVersion.Excel2003);
                        }
                        else if (Document.GetExcelAppVersion() >= 12)
                        {
                            SaveAs(saveFileDialog.FileName, ExcelVersion.Excel2007);
                        }
                        return;
                    }
                }
                // The PDF path also covers a '.pdf' file under SaveKind.All when Excel is
                // installed.
                SavePDF(saveFileDialog.FileName);
                this.InvalidateVisual();
                previewControl.InvalidateVisual();
            }
        }

        /// <summary>
        /// Shows PrintSetDialog and prints the chosen range with the chosen copy count.
        /// </summary>
        private void toolStripPrintButton_Click(object sender, RoutedEventArgs e)
        {
            // As with saving, nothing happens without a shown sheet or while printing.
            if (viewData == null)
            {
                return;
            }
            if (viewerStatus == ViewerStatus.Printing)
            {
                return;
            }
            // The dialog starts from the current copies, Excel mode, print type and checkbox
            // setting.
            PrintSetDialog printSetDialog = new PrintSetDialog(this);
            printSetDialog.Owner = Owner;
            printSetDialog.CopyCount = copyCount;
            printSetDialog.ExcelMode = document.ExcelMode;
            printSetDialog.PrintType = printType;
            printSetDialog.ShowUseExcelPrint = showUseExcelPrint;
            if (printSetDialog.ShowDialog() == true)
            {
                copyCount = printSetDialog.CopyCount;
                // The dialog's Excel mode choice is written back to the document, so it also
                // affects later saves and prints.
                document.ExcelMode = printSetDialog.ExcelMode;
                // An empty range from the dialog prints only the current page, e.g. currentPage 3
                // gives '3'.
                string printPageInfo = printSetDialog.PrintPage.Length != 0 ? printSetDialog.PrintPage :
                    currentPage.ToString();
                PrintOut(printDocumentName, printPageInfo, printSetDialog.CopyCount);
            }
        }

        /// <summary>
        /// 先頭ページへ移動
        /// </summary>
        private void toolStripFirstButton_Click(object sender, RoutedEventArgs e)
        {
            if (viewData == null)
            {
                return;
            }
            // SetPage disables the first and previous buttons for page 1.
            SetPage(1, false);
            this.InvalidateVisual();
            previewControl.InvalidateVisual();
        }

        /// <summary>
        /// 前ページへ移動
        /// </summary>
        private void toolStripPrevButton_Click(object sender, RoutedEventArgs e)
        {
            if (viewData == null)
            {
                return;
            }
            // SetPage clamps the page to 1, so on page 1 this stays on page 1.
            SetPage(viewPage - 1, false);
            this.InvalidateVisual();
            previewControl.InvalidateVisual();
        }

        /// <summary>
        /// 次ページへ移動
        /// </summary>
        private void toolStripNextButton_Click(object sender, RoutedEventArgs e)
        {
            if (viewData == null)
            {
                return;
            }
            // After building, SetPage stops at allPage; while Running, the page can pass allPage
            // and waits as a request.
            SetPage(viewPage + 1, false);
            this.InvalidateVisual();
            previewControl.InvalidateVisual();
        }

        /// <summary>
        /// 最終ページへ移動
        /// </summary>
        private void toolStripLastButton_Click(object sender, RoutedEventArgs e)
        {
            if (viewData == null)
            {
                return;
            }
            // allPage is the count built so far, so during building this goes to the last page
            // that already exists.
            SetPage(allPage, false);
            this.InvalidateVisual();
            previewControl.InvalidateVisual();
        }

        /// <summary>
        /// プレビューを拡大します
        /// </summary>
        private void toolStripZoomInButton_Click(object sender, RoutedEventArgs e)
        {
            if (viewData == null)
            {
                return;
            }
            // displayZoom is the displayed percentage even in fit modes, so zooming in or out steps
            // by 10 from what is currently shown. For example, a fitted 231 % steps to 241 %. The
            // fallback to 100 applies only if displayZoom still holds a negative mode.
            int zoom = GetInternalZoom() >= 0 ? GetInternalZoom() : 100;
            SetZoom(zoom + 10);
            if (viewData != null)
            {
                // The scroll extent is updated from the new internal zoom (this.zoom), not from
                // the local percentage.
                previewControl.SetScrollInfo(viewData.paperWidth * this.zoom / 100d, viewData.paperHeight * this.zoom / 100d);
            }
            this.InvalidateVisual();
            previewControl.InvalidateVisual();
        }

        /// <summary>
        /// プレビューを縮小します
        /// </summary>
        private void toolStripZoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            if (viewData == null)
            {
                return;
            }
            // SetZoom clamps the result to 20, e.g. a shown 25 % minus 10 gives 15 and becomes 20,
            // with zoom-out disabled.
            int zoom = GetInternalZoom() >= 0 ? GetInternalZoom() : 100;
            SetZoom(zoom - 10);
            if (viewData != null)
            {
                previewControl.SetScrollInfo(viewData.paperWidth * this.zoom / 100d, viewData.paperHeight * this.zoom / 100d);
            }
            this.InvalidateVisual();
            previewControl.InvalidateVisual();
        }

        /// <summary>
        /// プレビュー全体が収まるように調整します
        /// </summary>
        private void toolStripAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (viewData == null)
            {
                return;
            }
            // -1 fits the whole page; SetZoom also selects combo item 0.
            SetZoom(-1);
            this.InvalidateVisual();
            previewControl.InvalidateVisual();
        }

        /// <summary>
        /// 用紙の幅に合うようにプレビュー画面を調整します
        /// </summary>
        private void toolStripAsideButton_Click(object sender, RoutedEventArgs e)
        {
            if (viewData == null)
            {
                return;
            }
            // -2 fits the paper width and selects combo item 1.
            SetZoom(-2);
            this.InvalidateVisual();
            previewControl.InvalidateVisual();
        }

        /// <summary>
        /// 用紙の高さに合うようにプレビュー画面を調整します
        /// </summary>
        private void toolStripLengthButton_Click(object sender, RoutedEventArgs e)
        {
            if (viewData == null)
            {
                return;
            }
            // -3 fits the paper height and selects combo item 2.
            SetZoom(-3);
            this.InvalidateVisual();
            previewControl.InvalidateVisual();
        }

        /// <summary>
        /// ページ番号フィールドの変更を処理します
        /// </summary>
        private void toolStripPageTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (viewData == null)
            {
                return;
            }
            // Empty or non-numeric text is ignored so that partial typing does not move the page,
            // and only pages 1..allPage are applied.
            if (toolStripPageTextBox.Text.Length == 0)
            {
                return;
            }
            string text = toolStripPageTextBox.Text;
            int page = 1;
            try
            {
                page = Convert.ToInt32(text);
            }
            catch
            {
                return;
            }
            if (page >= 1 && page <= allPage)
            {
                // While Running, SetPage adds the '+' to the total.
                SetPage(page, viewerStatus == ViewerStatus.Running);
                this.InvalidateVisual();
                previewControl.InvalidateVisual();
            }
        }

        /// <summary>
        /// 表示倍率フィールドの変更を処理します
        /// </summary>

        private void toolStripZoomComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (viewData == null)
            {
                return;
            }
            int index = toolStripZoomComboBox.SelectedIndex;
            // Items 0 to 2 are the fit modes -1, -2 and -3 (the reverse of SetZoom's -viewZoom -
            // 1); items 3 to 7 are fixed percentages.
            switch (index)
            {
                case 0:
                   SetZoom(-1);
                    break;
                case 1:
                    SetZoom(-2);
                    break;
                case 2:
                    SetZoom(-3);
                    break;
                case 3:
                    this.SetZoom(50);
                    break;
                case 4:
                    this.SetZoom(100);
                    break;
                case 5:
                    this.SetZoom(200);
                    break;
                case 6:
                    this.SetZoom(300);
                    break;
                case 7:
                    this.SetZoom(600);
                    break;
            }
            if (viewData != null)
            {
                // Scroll extents follow the new internal zoom.
                previewControl.SetScrollInfo(viewData.paperWidth * zoom / 100d, viewData.paperHeight * zoom / 100d);
            }
            this.InvalidateVisual();
            previewControl.InvalidateVisual();
        }

        /// <summary>
        /// Applies a typed zoom percentage as soon as a key is released, without waiting for focus
        /// to leave.
        /// </summary>
        private void toolStripZoomComboBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (viewData == null)
            {
                return;
            }
            if (toolStripZoomComboBox.Text.Length == 0)
            {
                return;
            }
            string text = toolStripZoomComboBox.Text;
            // '150 %' loses the '%' and then the trailing space (TrimEnd with no characters trims
            // white space), leaving '150'.
            string str = text.TrimEnd(new char[] { '%' });
            str = str.TrimEnd(new char[0]);
            int zoom = 100;
            try
            {
                zoom = Convert.ToInt32(str);
            }
            catch
            {
                return;
            }
            // Values outside 20..600 are not applied while typing; LostFocus puts the old value
            // back.
            if (zoom >= 20 && zoom <= 600)
            {
                SetZoom(zoom);
                if (viewData != null)
                {
                    previewControl.SetScrollInfo(viewData.paperWidth * this.zoom / 100d,
                        viewData.paperHeight * this.zoom / 100d);
                }
                this.InvalidateVisual();
                previewControl.InvalidateVisual();
            }
        }

        /// <summary>
        /// Restores the shown zoom when the text left behind is a number outside 20..600. Text that
        /// does not parse is left as typed.
        /// </summary>
        private void toolStripZoomComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
           if (toolStripZoomComboBox.Text.Length == 0)
            {
                return;
            }
            string text = toolStripZoomComboBox.Text;
            string str = text.TrimEnd(new char[] { '%' });
            str = str.TrimEnd(new char[0]);
            int zoom = 100;
            try
            {
                zoom = Convert.ToInt32(str);
            }
            catch
            {
                return;
            }
            if (zoom < 20 || zoom > 600)
            {
                // viewZoom is written without the ' %' that SetZoom adds.
                toolStripZoomComboBox.Text = viewZoom.ToString();
            }

        }
        #endregion
        /// <summary>
        /// Paints nothing itself. It grays the background while there is no complete page and
        /// resets the page display when the document has become invalid.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Checked each time the control renders: no sheet, an incomplete sheet or an invalid
            // document leaves the background gray.
            if (viewData == null || viewData.isComplete == false || document.IsValid == false)
            {
                paperCanvas.Background = Brushes.DarkGray;
                if (document != null && document.IsValid == false)
                {
                    // An invalid document drops viewData and resets the page box to '0/0'. The
                    // TextChanged handler is detached during the reset so that the new text does
                    // not try to navigate.
                    viewData = null;
                    viewPage = 1;
                    toolStripStatusLabelStatus.Content = "";
                    toolStripStatusLabelPaperName.Content = "";
                    toolStripPageTextBox.TextChanged -= this.toolStripPageTextBox_TextChanged;
                    toolStripPageTextBox.Text = "0/0";
                    toolStripPageTextBox.TextChanged += this.toolStripPageTextBox_TextChanged;
                }
                return;
            }
            #region PaperBackground
            // Each render sets both scroll bars to Hidden and then to Auto.
            this.scrollViewer.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
            this.scrollViewer.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
            this.scrollViewer.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
            this.scrollViewer.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
            #endregion
        }

        /// <summary>
        /// Filters key presses in the page box and jumps to the typed page on Return or Tab.
        /// </summary>
        private void toolStripPageTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return and Tab parse the box and jump to the page if it lies in 1..allPage. Handled
            // is left false, so Tab still moves focus.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                int page = 1;
                try
                {
                    page = Convert.ToInt32(((TextBox)sender).Text);
                }
                catch
                {
                    return;
                }
                if (page >= 1 && page <= allPage)
                {
                    SetPage(page, viewerStatus == ViewerStatus.Running);
                    this.InvalidateVisual();
                    previewControl.InvalidateVisual();
                }
                return;
            }
            // Digits, keypad digits, Backspace, Divide and Oem2 pass through. Every other key is
            // marked handled so that the text box does not process it.
            if (e.Key >= Key.D0 && e.Key <= Key.D9 ||
                    e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 ||
                    e.Key == Key.Back || e.Key == Key.Divide || e.Key == Key.Oem2)
            {
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// ファイル形式を保存フィルタに設定します
        /// </summary>
        private void SetFilter()
        {
            // Starts from a PDF-only filter, which is also what remains without a document or with
            // SaveKind.PDFOnly.
            string filter = Properties.Resources.PDFFilter;
            saveFileDialog.Filter = filter;
            if (document == null)
            {
                return;
            }
            // The leading '|' joins the PDF entry after the Excel entry that is prefixed below.
            filter = "|" + filter;
            if (ExcelAutomation.IsInstalled)
            {
                if (saveKind == SaveKind.ExcelOnly)
                {
                    // ExcelOnly drops the PDF part, so only the Excel entry is offered.
                    filter = "";
                }
                else if (saveKind == SaveKind.PDFOnly)
                {
                    // PDFOnly returns with the PDF-only filter already in place; setFilter stays
                    // false.
                    return;
                }
                if (document.ExcelFileType == ExcelFileType.Excel2003_2007)
                {
                    saveFileDialog.Filter = Properties.Resources.XlsFilter + filter;
                }
                else
                {
                    // For types other than Excel2003_2007, an Excel older than 12 offers PDF only;
                    // under ExcelOnly it offers nothing and disables the save button.
                    if (Document.GetExcelAppVersion() >= 12)
                    {
                        saveFileDialog.Filter = Properties.Resources.XlsxFilter + filter;
                    }
                    else if (saveKind == SaveKind.ExcelOnly)
                    {
                        saveFileDialog.Filter = "";
                        toolStripSaveButton.IsEnabled = false;
                    }
                }
            }
            // From here on PreviewControl_Loaded no longer replaces the filter.
            setFilter = true;
        }

        /// <summary>
        /// Sets the save button's tooltip to the resource text for the current SaveKind: Excel and
        /// PDF, PDF only, or Excel only.
        /// </summary>
        private void SetToolStripMessage()
        {
            if (saveKind == SaveKind.All)
            {
                toolStripSaveButton.ToolTip = Properties.Resources.ExcelPDFToolTip;
            }
            else if (saveKind == SaveKind.PDFOnly)
            {
                toolStripSaveButton.ToolTip = Properties.Resources.PDFToolTip;
            }
            else
            {
                toolStripSaveButton.ToolTip = Properties.Resources.ExcelToolTip;
            }
        }

        /// <summary>
        /// Finds the installed Excel version from the registry and returns 0 when none is found.
        /// </summary>
        private int GetExcelAppVersion()
        {
            var excelApp = 0;
            var regPath = @"Excel.Application\CurVer";

            string subKey = "";
            try
            {
                // CurVer's default value is a ProgID such as 'Excel.Application.16'; the third
                // dot-separated part, 16 here, becomes the version number.
                var cr = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(regPath);
                var ver = (string)cr.GetValue(subKey);
                cr.Close();
                var verAr = ver.Split('.');
                excelApp = Convert.ToInt32(verAr[2]);
                return excelApp;
            }
            catch { }
            // When CurVer is missing or cannot be parsed, the versioned keys are probed from 16
            // down to 8, and the first one present is returned.
            for (var i = 16; i >= 8; i--)
            {
                try
                {
                    regPath = @"Excel.Application." + i;
                    var cr = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(regPath);
                    if (cr != null)
                    {
                        cr.Close();
                        excelApp = i;
                        return excelApp;
                    }
                }
                catch { }
            }
            return 0;
        }

        /// <summary>
        /// 初期プリンター情報を取得
        /// </summary>
        private void GetDefaultPrinterInfo()
        {
            // Finds the printers and the default queue, then copies the default ticket's settings
            // and the printer resolution into the fields.
            try
            {
                localPrintServer = new LocalPrintServer();

                printerCount = 0;
                PrintQueueCollection printQueueCollection = localPrintServer.GetPrintQueues();

                // Counting the collection is the only check made here; any exception is reported
                // as NoPrinter too.
                foreach (PrintQueue queue in printQueueCollection)
                {
                    printerCount++;
                }
                // With no printers, printQueue and the settings stay unset and Error reports
                // NoPrinter.
                if (printerCount == 0)
                {
                    SetError(ErrorNo.NoPrinter);
                    return;
                }
            }
            catch
            {
                SetError(ErrorNo.NoPrinter);
                return;
            }


            // The default queue supplies the name and the user ticket whose settings are copied
            // below.
            printQueue = localPrintServer.DefaultPrintQueue;
            if (printQueue != null)
            {
                try
                {
                    printerName = printQueue.FullName;
                    printTicket = printQueue.UserPrintTicket;
                    duplexing = printTicket.Duplexing;
                    // The ticket's CopyCount is narrowed to 16 bits before it is stored.
                    copyCount = (Int16)printTicket.CopyCount;

                    collation = printTicket.Collation;
                    outputColor = printTicket.OutputColor;
                    inputBin = printTicket.InputBin;

                    pageResolution = printTicket.PageResolution;

                    // When the ticket carries no resolution, the printer's device context supplies
                    // LOGPIXELS instead.
                    if (pageResolution == null || pageResolution.X == null || pageResolution.Y == null)
                    {
                        Hdc hdc = new Hdc(printerName);
                        dpiX = GetDeviceCaps(hdc.HDC, LOGPIXELSX);
                        dpiY = GetDeviceCaps(hdc.HDC, LOGPIXELSY);
                        hdc.Release();
                    }
                    else
                    {

                        dpiX = (int)pageResolution.X;
                        dpiY = (int)pageResolution.Y;
                    }
                    // A missing vertical resolution copies the horizontal one.
                    if (dpiY == 0)
                    {
                        dpiY = dpiX;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 印刷部数、解像度等を printTicket の設定
        /// </summary>
        private void SetPrinterInfo()
        {
            // Pushes the stored settings onto printTicket before the paper is matched below.
            printTicket.Duplexing = duplexing;
            printTicket.Collation = collation;
            printTicket.CopyCount = copyCount;
            if (viewData != null)
            {
                // Orientation 0 means Landscape and anything else Portrait, matching SetPrinter,
                // which stores 0 for Landscape and 2 for Portrait.
                printTicket.PageOrientation = viewData.orientation == 0 ? PageOrientation.Landscape :
                    PageOrientation.Portrait;
            }
            printTicket.InputBin = inputBin;
            printTicket.PageResolution = pageResolution;
            // The paper list is read from the driver again on every call.
            GetPaperInfo();

            if (viewData == null)
            {
                return;
            }

            int count = paperInfos != null ? paperInfos.Length : 0;
            // The scan runs from the end of the list when the paper kind is above half the list
            // length. With count 40 and kind 70, start is 39 and the indices go 39, 38, ..., 0;
            // otherwise they go 0, 1, ..., 39.
            int start = viewData.paperKind > count / 2 ? count - 1 : 0;
            int number;
            PaperInfo paperInfo;
            if (viewData.userPaper)
            {
                for (int i = 0; i < count; i++)
                {
                    number = Math.Abs(start - i);
                    paperInfo = paperInfos[number];
                    // A user paper without a name must match the kind and the ticket's current
                    // media width and height truncated to int. There is no break, so a later match
                    // in the scan order replaces an earlier one.
                    if (viewData.paperName.Length == 0)
                    {
                        if (viewData.paperKind == paperInfo.Kind)
                        {
                            if (paperInfo.Width == (int)printTicket.PageMediaSize.Width)
                            {
                                if (paperInfo.Height == (int)printTicket.PageMediaSize.Height)
                                {
                                    viewData.paperName = paperInfo.PaperName;
                                    printTicket.PageMediaSize = GetPageMediaSize(paperInfo);
                                    viewData.paperInfo = paperInfo;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A named user paper takes the first entry with the same kind and an
                        // identical name.
                        if (viewData.paperKind == paperInfo.Kind)
                        {
                            if (paperInfo.PaperName.CompareTo(viewData.paperName) == 0)
                            {
                                printTicket.PageMediaSize = GetPageMediaSize(paperInfo);
                                viewData.paperInfo = paperInfo;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // A standard paper takes the first entry of its kind in scan order.
                for (int i = 0; i < count; i++)
                {
                    number = Math.Abs(start - i);
                    paperInfo = paperInfos[number];
                    if (viewData.paperKind == paperInfo.Kind)
                    {
                        printTicket.PageMediaSize = GetPageMediaSize(paperInfo);
                        viewData.paperInfo = paperInfo;
                        break;
                    }
                }
            }
        }

        #region ページ・倍率制御

        /// <summary>
        /// 表示ページを設定し、ツールバーとステータスバーを更新します
        /// </summary>
        private void SetPage(int pageNumber, bool over)
        {
            // Ignored entirely while a PDF is being saved.
            if (isPDFSaving)
            {
                return;
            }
            // Pages below 1 become 1, and the first and previous buttons are disabled.
            if (pageNumber <= 1)
            {
                toolStripPrevButton.IsEnabled = false;
                toolStripFirstButton.IsEnabled = false;
                pageNumber = 1;
            }
            else
            {
                if (enablePrevButton)
                {
                    toolStripPrevButton.IsEnabled = true;
                }
                if (enableFirstButton)
                {
                    toolStripFirstButton.IsEnabled = true;
                }
            }
            // The upper clamp applies only after building has finished, so a page past allPage
            // survives as a request while Running.
            if (allPage != 0 && pageNumber >= allPage && viewerStatus != ViewerStatus.Running)
            {
                toolStripNextButton.IsEnabled = false;
                toolStripLastButton.IsEnabled = false;
                pageNumber = allPage;
            }
            else
            {
                if (enableNextButton)
                {
                    toolStripNextButton.IsEnabled = true;
                }
                if (enableLastButton)
                {
                    toolStripLastButton.IsEnabled = true;
                }
            }
            // The internal page changes only when the number differs, so the timer's repeated
            // SetPage(viewPage) just refreshes the labels.
            if (pageNumber != viewPage)
            {
                SetInternalPage(pageNumber);
                viewPage = pageNumber;
            }
            // The total is written as ' / 12', with '+' appended while more pages may still come.
            string total = " / " + allPage.ToString();
            if (over)
            {
                total += "+";
            }
            labelTotalPage.Content = total;
            // TextChanged is detached while the box is rewritten; otherwise the handler would call
            // SetPage again.
            toolStripPageTextBox.TextChanged -= this.toolStripPageTextBox_TextChanged;
            // 0 is shown while no page exists, otherwise viewPage.
            toolStripPageTextBox.Text = allPage == 0 ? allPage.ToString() : viewPage.ToString();
            toolStripPageTextBox.TextChanged += this.toolStripPageTextBox_TextChanged;
            // The status bar shows the sheet name and paper, and the scroll extent follows the
            // sheet's paper size.
            if (viewData != null)
            {
                toolStripStatusLabelStatus.Content = viewData.sheetName;
                toolStripStatusLabelPaperName.Content = GetPaperName();
                previewControl.SetScrollInfo(viewData.paperWidth * zoom / 100d, viewData.paperHeight * zoom / 100d);
            }
        }

        /// <summary>
        /// 表示中のシートの用紙名を取得します
        /// </summary>
        private string GetPaperName()
        {
            // Builds the status bar paper text for the shown sheet from the printer's paper list.
            string paperName = "";
            if (viewData == null)
            {
                return paperName;
            }
            bool found = false;
            if (paperInfos == null)
            {
                return paperName;
            }
            int count = paperInfos.Length;
            // Same scan order as SetPrinterInfo: backwards from the end when the kind is above
            // half the count.
            int start = viewData.paperKind > count / 2 ? count - 1 : 0;
            // User papers are matched by name only; found records that an entry with that name
            // exists.
            if (viewData.userPaper)
            {
                for (int i = 0; i < count; i++)
                {
                    int number = Math.Abs(start - i);
                    PaperInfo paperInfo = paperInfos[number];
                    if (paperInfo.PaperName.CompareTo(viewData.paperName) == 0)
                    {
                        found = true;
                        paperName = paperInfo.PaperName;
                        break;
                    }
                }
            }
            else
            {
                // Standard papers are matched by kind number.
                for (int i = 0; i < count; i++)
                {
                    int number = Math.Abs(start - i);
                    PaperInfo paperInfo = paperInfos[number];
                    if (paperInfo.Kind == viewData.paperKind)
                    {
                        paperName = paperInfo.PaperName;
                        break;
                    }
                }
            }
            // Without a name, a paper never found becomes 'A4'. A found user paper with an empty
            // name becomes its size in tenths divided by 10, e.g. 1000 and 1480 give 'User 100 ×
            // 148'.
            if (string.IsNullOrEmpty(paperName))
            {
                if (!found)
                {
                    paperName = "A4";
                }
                else
                {
                    string format = "User {0:#} × {1:#}";
                    paperName = string.Format(format, viewData.paperWidthOrg / 10, viewData.paperHeightOrg / 10);
                }
            }
            // Orientation 0 appends the PaperInfoH resource and anything else PaperInfoV.
            if (viewData.orientation == 0)
            {
                paperName += Properties.Resources.PaperInfoH;
            }
            else
            {
                paperName += Properties.Resources.PaperInfoV;
            }
            return paperName;
        }

        /// <summary>
        /// 表示倍率を設定し、ツールバーを更新します
        /// </summary>
        private void SetZoom(int pageZoom)
        {
            // Ignored while a PDF is being saved.
            if (isPDFSaving)
            {
                return;
            }
            // Positive values are clamped to 20..600, and the matching button is disabled at
            // either limit. Negative fit modes skip this block.
            if (pageZoom > 0)
            {
                if (pageZoom <= 20)
                {
                    toolStripZoomOutButton.IsEnabled = false;
                    pageZoom = 20;
                }
                else if (enableZoomButton)
                {
                    toolStripZoomOutButton.IsEnabled = true;
                }
                if (pageZoom >= 600)
                {
                    toolStripZoomInButton.IsEnabled = false;
                    pageZoom = 600;
                }
                else if (enableZoomButton)
                {
                    toolStripZoomInButton.IsEnabled = true;
                }
            }
            // The zoom is recomputed only when the value changes; repeated calls just refresh the
            // toolbar.
            if (viewZoom != pageZoom)
            {
                SetInternalZoom(pageZoom);
                viewZoom = pageZoom;
            }
            // A fit mode selects combo item -viewZoom - 1, e.g. -2 selects 1. Setting
            // SelectedIndex raises SelectionChanged, which calls SetZoom with the same value;
            // viewZoom already matches, so that nested call changes nothing more.
            if (viewZoom < 0)
            {
                toolStripZoomComboBox.SelectedIndex = -viewZoom - 1;
                return;
            }
            // A percentage is written as e.g. '150 %', the format the combo handlers trim back.
            toolStripZoomComboBox.Text = string.Format("{0} %", pageZoom);
        }

        /// <summary>
        /// 内部ページを設定します
        /// </summary>
        private void SetInternalPage(int internalPage)
        {
            // Ignored while a PDF is being saved.
            if (isPDFSaving)
            {
                return;
            }
            int page = internalPage;
            // Before any page exists, or while Running with a page not built yet, only currentPage
            // records the request.
            if (allPage == 0 || viewerStatus == ViewerStatus.Running && page > allPage)
            {
                currentPage = page;
                return;
            }
            if (document.ViewData.Count == 0)
            {
                return;
            }
            int oldCurrentPage = currentPage;
            int oldNowPage = nowPage;
            int oldZoom = zoom;
            ViewData oldViewData = viewData;
            // While printing, the saved preview state is loaded here, worked on, and stored back
            // at the end, so that the print loop's own fields are left untouched.
            if (viewerStatus == ViewerStatus.Printing)
            {
                currentPage = saveCurrentPage;
                nowPage = savePage;
                zoom = saveZoom;
                viewData = saveViewData;
            }
            // The page is clamped to 1..allPage before it is looked up.
            if (page > allPage)
            {
                page = allPage;
            }
            if (page < 1)
            {
                page = 1;
            }
            currentPage = page;
            if (pageArray.Count < currentPage - 1)
            {
                return;
            }
            // The overall page is resolved into a sheet and a page inside it, and both are passed
            // to the preview and the views.
            nowPage = pageArray[currentPage - 1].pageNo;
            int sheetNo = pageArray[currentPage - 1].sheetNo;
            viewData = document.ViewData[sheetNo];
            previewControl.ViewData = viewData;
            previewControl.CurrentPage = currentPage;
            view.ViewPage = wpfView.ViewPage = nowPage;
            view.ReCalc = wpfView.ReCalc = true;
            // Replaying zoomRequest keeps a fit mode fitted when the new sheet has a different
            // paper size.
            SetInternalZoom(zoomRequest);
            if (viewerStatus == ViewerStatus.Printing)
            {
                saveCurrentPage = currentPage;
                currentPage = oldCurrentPage;
                savePage = nowPage;
                nowPage = oldNowPage;
                saveZoom = zoom;
                zoom = oldZoom;
                saveViewData = viewData;
                viewData = oldViewData;
            }
            // In Excel mode the shown sheet goes through Excel once: it is saved if it is not yet
            // saved, and when reportInfo.isReload is false it is written to its file and read back
            // with ReadData. excelApplicationRun stops a nested call from starting a second round.
            if (document.ExcelMode && ExcelAutomation.IsInstalled && !excelApplicationRun)
            {
                excelApplicationRun = true;
                if (Document.GetExcelAppVersion() < 12 && document.ExcelFileType == ExcelFileType.Excel2007)
                {
                    excelApplicationRun = false;
                    SetError(ErrorNo.Excel2007NotInstalled);
                    return;
                }
                ReportInfo reportInfo = document.ReportInfo[sheetNo];
                if (!reportInfo.isSaved)
                {
                    document.Save(sheetNo);
                }
                if (!reportInfo.isReload)
                {
                    if (excelAutomation != null)
                    {
                        // An existing automation object is handed back to the document instead of
                        // a new one being created.
                        document.excelAutomation = excelAutomation;
                    }
                    document.InitExcelAutomation();
                    excelAutomation = document.excelAutomation;
                    reportInfo = document.ReportInfo[sheetNo];
                    // With an Excel older than 12 and an Excel2007 file, the sheet's saved file is
                    // deleted, its name cleared and its state set to unsaved, and
                    // Excel2007NotInstalled is reported.
                    if (document.excelAutomation.Version() < 12 && document.ExcelFileType == ExcelFileType.Excel2007)
                    {
                        try
                        {
                            if (reportInfo.fileName != "")
                            {
                                File.Delete(reportInfo.fileName);
                                reportInfo.fileName = "";
                                reportInfo.isSaved = false;
                            }
                        }
                        catch
                        {
                        }
                        SetError(ErrorNo.Excel2007NotInstalled);
                    }
                    else
                    {
                        document.Save(reportInfo.fileName, document.ViewData[sheetNo]);
                        document.ReadData(sheetNo);
                        view.ReCalc = wpfView.ReCalc = true;
                    }
                    // When closing clears the document's object, the control disposes its own
                    // reference as well.
                    document.CloseExcelAutomation();
                    if (document.excelAutomation == null)
                    {
                        excelAutomation.Dispose();
                        excelAutomation = null;
                    }
                }
                excelApplicationRun = false;
            }
        }

        /// <summary>
        /// 内部倍率を設定します (-1: 全体, -2: 横に合わせる, -3: 縦に合わせる)
        /// </summary>
        private void SetInternalZoom(int internalZoom)
        {
            if (isPDFSaving)
            {
                return;
            }
            int newZoom = internalZoom;
            // All three zoom fields take the raw request first. Negative values are the fit modes
            // (-1 whole page, -2 fit width, -3 fit height). zoomRequest keeps that request so a
            // later page change or resize can replay it through SetInternalZoom(zoomRequest).
            // fitZoom stays negative only while a fit mode is active, and GetResizeZoom relies on
            // that.
            fitZoom = displayZoom = zoomRequest = newZoom;
            if (displayZoom > 600)
            {
                displayZoom = 600;
            }
            // Without a complete sheet and at least one page, only the request fields change; the
            // real zoom is computed on a later call from the timer, a page change or a resize.
            if (viewData == null)
            {
                return;
            }
            if (!viewData.isComplete)
            {
                return;
            }
            if (allPage == 0)
            {
                return;
            }
            int oldCurrentPage = currentPage;
            int oldNowPage = nowPage;
            int oldZoom = zoom;
            ViewData oldViewData = viewData;
            // While printing, the saved preview fields are swapped in and out as in
            // SetInternalPage.
            if (viewerStatus == ViewerStatus.Printing)
            {
                currentPage = saveCurrentPage;
                nowPage = savePage;
                zoom = saveZoom;
                if (saveViewData != null)
                {
                    viewData = saveViewData;
                }
            }
            Rect rect = new Rect(bounds);
            switch (newZoom)
            {
                // For example, with bounds 816 × 1000, paperWidth 4960 and paperHeight 7016: zoomX
                // = 800 * 100 / 4960 = 16 and zoomY = 984 * 100 / 7016 = 14, so the smaller 14 is
                // used.
                case -1:
                    int zoomX = (int)(rect.Width - scrollMargin) * 100 / viewData.paperWidth;
                    int zoomY = (int)(rect.Height - scrollMargin) * 100 / viewData.paperHeight;
                    if (zoomX < zoomY)
                    {
                        newZoom = zoomX;
                    }
                    else
                    {
                        newZoom = zoomY;
                    }
                    // 3 is the smallest internal zoom; the same floor is applied again below to
                    // fixed percentages.
                    if (newZoom < 3)
                    {
                        newZoom = 3;
                    }
                    // displayZoom converts the fitted value back into a screen-style percentage for
                    // the combo box and the zoom buttons. For example, 37 with dpiX 600 gives 37 *
                    // 600 / 96 = 231.
                    displayZoom = newZoom * dpiX / 96;
                    break;
                case -2:
                    // Fit to width uses only the horizontal space, so the page may scroll
                    // vertically.
                    newZoom = (int)(rect.Width - scrollMargin) * 100 / viewData.paperWidth;
                    if (newZoom < 3)
                    {
                        newZoom = 3;
                    }
                    displayZoom = newZoom * dpiX / 96;
                    break;
                case -3:
                    // Fit to height uses only the vertical space.
                    newZoom = (int)(rect.Height - scrollMargin) * 100 / viewData.paperHeight;
                    if (newZoom < 3)
                    {
                        newZoom = 3;
                    }
                    displayZoom = newZoom * dpiX / 96;
                    break;
                default:
                    // A fixed percentage is turned into the internal zoom, which is measured
                    // against the printer resolution dpiX rather than the 96-dpi screen. For
                    // example, 100 % with dpiX 600 gives 96 * 100 / 600 = 16. fitZoom takes the
                    // converted value, so it stops being negative and the fit mode is dropped.
                    fitZoom = newZoom = 96 * newZoom / dpiX;
                    break;
            }
            // A fixed percentage can fall below 3 at high resolutions, e.g. 20 % at dpiX 1200
            // gives 96 * 20 / 1200 = 1, which becomes 3.
            if (newZoom < 3)
            {
                newZoom = 3;
            }
            // Layout is recalculated only when the internal zoom actually changes.
            if (zoom != newZoom)
            {
                view.ReCalc = wpfView.ReCalc = true;
            }
            zoom = newZoom;
            // The view offset is reset to the origin on every zoom change.
            System.Drawing.Point offset = new System.Drawing.Point(0, 0);
            // wpfView receives the zoom together with the sheet's own scale.
            wpfView.SetZoom(zoom, viewData.scale);
            previewControl.Zoom = zoom;
            view.Offset = wpfView.Offset = offset;
            if (viewerStatus == ViewerStatus.Printing)
            {
                saveCurrentPage = currentPage;
                currentPage = oldCurrentPage;
                savePage = nowPage;
                nowPage = oldNowPage;
                saveZoom = zoom;
                zoom = oldZoom;
                saveViewData = viewData;
                viewData = oldViewData;
            }
        }

        /// <summary>
        /// Returns displayZoom, the percentage the zoom buttons step from.
        /// </summary>
        private int GetInternalZoom()
        {
            return displayZoom;
        }

        private int GetResizeZoom()
        {
            // While a fit mode is active (fitZoom negative), the mode itself is returned so that a
            // resize refits the page. Otherwise displayZoom, the percentage the user chose, is
            // returned.
            if (fitZoom >= 0)
            {
                return displayZoom;
            }
            return fitZoom;
        }

        #endregion

        #region 用紙情報

        /// <summary>
        /// 使用中のプリンタの用紙情報を取得します
        /// </summary>
        private void GetPaperInfo()
        {
            // Reads the paper names, kinds and sizes for printerName from the driver into a new
            // paperInfos array.
            int count = DeviceCapabilities(printerName, "", DC_PAPERNAMES, IntPtr.Zero, IntPtr.Zero);
            // A count of 0 or an error leaves the previous list (or null) in place.
            if (count <= 0)
            {
                return;
            }
            paperInfos = new PaperInfo[count];

            // Each name occupies a 64-byte slot and is read as an ANSI string.
            IntPtr nameBuffer = Marshal.AllocHGlobal(count * 64);
            DeviceCapabilities(printerName, "", DC_PAPERNAMES, nameBuffer, IntPtr.Zero);
            long address = nameBuffer.ToInt64();
            for (int i = 0; i < count; i++)
            {
                paperInfos[i] = new PaperInfo();
                paperInfos[i].PaperName = Marshal.PtrToStringAnsi(new IntPtr(address + i * 64));
            }
            Marshal.FreeHGlobal(nameBuffer);

            // Kinds are 16-bit values in the same order as the names.
            IntPtr kindBuffer = Marshal.AllocHGlobal(count * 2);
            DeviceCapabilities(printerName, "", DC_PAPERS, kindBuffer, IntPtr.Zero);
            address = kindBuffer.ToInt64();
            for (int i = 0; i < count; i++)
            {
                paperInfos[i].Kind = Marshal.ReadInt16(new IntPtr(address + i * 2));
            }
            Marshal.FreeHGlobal(kindBuffer);

            // Sizes are 8-byte pairs, width at offset 0 and height at offset 4, in tenths of a
            // millimetre.
            IntPtr sizeBuffer = Marshal.AllocHGlobal(count * 8);
            DeviceCapabilities(printerName, "", DC_PAPERSIZE, sizeBuffer, IntPtr.Zero);
            address = sizeBuffer.ToInt64();
            for (int i = 0; i < count; i++)
            {
                paperInfos[i].Width = Marshal.ReadInt32(new IntPtr(address + i * 8));
                paperInfos[i].Height = Marshal.ReadInt32(new IntPtr(address + i * 8), 4);
            }
            Marshal.FreeHGlobal(sizeBuffer);
        }

        /// <summary>
        /// PageMediaSize に該当する用紙情報を取得します
        /// </summary>
        private PaperInfo GetPaperInfo(PageMediaSize pageMediaSize)
        {
            // Finds the printer paper that matches a WPF media size, first by kind number,
            // otherwise by size.
            int kind = GetRawKind(pageMediaSize.PageMediaSizeName.Value);
            if (kind != 0)
            {
                // With a known kind, the first list entry of that kind wins. If none has it, the
                // size search below is skipped and a Kind 0 entry is built.
                foreach (PaperInfo info in paperInfos)
                {
                    if (info.Kind == kind)
                    {
                        return info;
                    }
                }
            }
            else
            {
                // Unknown names are matched by size, converting 1/96 inch to tenths of a
                // millimetre: 793.7 * 254 / 96 is about 2100. The tolerance is 0.1 tenth.
                foreach (PaperInfo info in paperInfos)
                {
                    if (Math.Abs(info.Height - pageMediaSize.Height.Value * 254.0 / 96.0) <= 0.1 &&
                        Math.Abs(info.Width - pageMediaSize.Width.Value * 254.0 / 96.0) <= 0.1)
                    {
                        return info;
                    }
                }
            }
            // No match yields a nameless Kind 0 paper with the converted size, truncated to int.
            PaperInfo paperInfo = new PaperInfo();
            paperInfo.Kind = 0;
            paperInfo.PaperName = "";
            paperInfo.Width = (int)(pageMediaSize.Width.Value * 254.0 / 96.0);
            paperInfo.Height = (int)(pageMediaSize.Height.Value * 254.0 / 96.0);
            return paperInfo;
        }

        /// <summary>
        /// PageMediaSizeName から用紙の種類番号を取得します
        /// </summary>
        private int GetRawKind(PageMediaSizeName pageMediaSizeName)
        {
            // Kind number for a WPF media name. Unlisted names, including Unknown, stay 0, which
            // GetPaperInfo treats as 'match by size'.
            int kind = 0;
            switch (pageMediaSizeName)
            {
                case PageMediaSizeName.ISOA2: kind = 66; break;
                case PageMediaSizeName.ISOA3: kind = 8; break;
                case PageMediaSizeName.ISOA3Rotated: kind = 76; break;
                case PageMediaSizeName.ISOA3Extra: kind = 63; break;
                case PageMediaSizeName.ISOA4: kind = 9; break;
                case PageMediaSizeName.ISOA4Rotated: kind = 77; break;
                case PageMediaSizeName.ISOA4Extra: kind = 53; break;
                case PageMediaSizeName.ISOA5: kind = 11; break;
                case PageMediaSizeName.ISOA5Rotated: kind = 78; break;
                case PageMediaSizeName.ISOA5Extra: kind = 64; break;
                case PageMediaSizeName.ISOA6: kind = 70; break;
                case PageMediaSizeName.ISOA6Rotated: kind = 83; break;
                case PageMediaSizeName.ISOB4: kind = 42; break;
                case PageMediaSizeName.ISOB4Envelope: kind = 33; break;
                case PageMediaSizeName.ISOB5Envelope: kind = 34; break;
                case PageMediaSizeName.ISOB5Extra: kind = 65; break;
                case PageMediaSizeName.ISOC3Envelope: kind = 29; break;
                case PageMediaSizeName.ISOC4Envelope: kind = 30; break;
                case PageMediaSizeName.ISOC5Envelope: kind = 28; break;
                case PageMediaSizeName.ISOC6Envelope: kind = 31; break;
                case PageMediaSizeName.ISOC6C5Envelope: kind = 32; break;
                case PageMediaSizeName.ISODLEnvelope: kind = 27; break;
                case PageMediaSizeName.JISB4: kind = 12; break;
                case PageMediaSizeName.JISB4Rotated: kind = 79; break;
                case PageMediaSizeName.JISB5: kind = 13; break;
                case PageMediaSizeName.JISB5Rotated: kind = 80; break;
                case PageMediaSizeName.JISB6: kind = 88; break;
                case PageMediaSizeName.JISB6Rotated: kind = 89; break;
                case PageMediaSizeName.JapanChou3Envelope: kind = 73; break;
                case PageMediaSizeName.JapanChou3EnvelopeRotated: kind = 86; break;
                case PageMediaSizeName.JapanChou4Envelope: kind = 74; break;
                case PageMediaSizeName.JapanChou4EnvelopeRotated: kind = 87; break;
                case PageMediaSizeName.JapanHagakiPostcard: kind = 43; break;
                case PageMediaSizeName.JapanHagakiPostcardRotated: kind = 81; break;
                case PageMediaSizeName.JapanKaku2Envelope: kind = 71; break;
                case PageMediaSizeName.JapanKaku2EnvelopeRotated: kind = 84; break;
                case PageMediaSizeName.JapanKaku3Envelope: kind = 72; break;
                case PageMediaSizeName.JapanKaku3EnvelopeRotated: kind = 85; break;
                case PageMediaSizeName.JapanYou4Envelope: kind = 91; break;
                case PageMediaSizeName.NorthAmerica10x11: kind = 45; break;
                case PageMediaSizeName.NorthAmerica10x14: kind = 16; break;
                case PageMediaSizeName.NorthAmerica11x17: kind = 17; break;
                case PageMediaSizeName.NorthAmerica9x11: kind = 44; break;
                case PageMediaSizeName.NorthAmericaCSheet: kind = 24; break;
                case PageMediaSizeName.NorthAmericaDSheet: kind = 25; break;
                case PageMediaSizeName.NorthAmericaESheet: kind = 26; break;
                case PageMediaSizeName.NorthAmericaExecutive: kind = 7; break;
                case PageMediaSizeName.NorthAmericaGermanLegalFanfold: kind = 41; break;
                case PageMediaSizeName.NorthAmericaGermanStandardFanfold: kind = 40; break;
                case PageMediaSizeName.NorthAmericaLegal: kind = 5; break;
                case PageMediaSizeName.NorthAmericaLegalExtra: kind = 51; break;
                case PageMediaSizeName.NorthAmericaLetter: kind = 1; break;
                case PageMediaSizeName.NorthAmericaLetterRotated: kind = 75; break;
                case PageMediaSizeName.NorthAmericaLetterExtra: kind = 50; break;
                case PageMediaSizeName.NorthAmericaLetterPlus: kind = 59; break;
                case PageMediaSizeName.NorthAmericaMonarchEnvelope: kind = 37; break;
                case PageMediaSizeName.NorthAmericaNote: kind = 18; break;
                case PageMediaSizeName.NorthAmericaNumber10Envelope: kind = 20; break;
                case PageMediaSizeName.NorthAmericaNumber9Envelope: kind = 19; break;
                case PageMediaSizeName.NorthAmericaNumber11Envelope: kind = 21; break;
                case PageMediaSizeName.NorthAmericaNumber12Envelope: kind = 22; break;
                case PageMediaSizeName.NorthAmericaNumber14Envelope: kind = 23; break;
                case PageMediaSizeName.NorthAmericaPersonalEnvelope: kind = 38; break;
                case PageMediaSizeName.NorthAmericaQuarto: kind = 15; break;
                case PageMediaSizeName.NorthAmericaStatement: kind = 6; break;
                case PageMediaSizeName.NorthAmericaSuperA: kind = 57; break;
                case PageMediaSizeName.NorthAmericaSuperB: kind = 58; break;
                case PageMediaSizeName.NorthAmericaTabloid: kind = 3; break;
                case PageMediaSizeName.NorthAmericaTabloidExtra: kind = 52; break;
                case PageMediaSizeName.OtherMetricA4Plus: kind = 60; break;
                case PageMediaSizeName.OtherMetricFolio: kind = 14; break;
                case PageMediaSizeName.OtherMetricInviteEnvelope: kind = 47; break;
                case PageMediaSizeName.OtherMetricItalianEnvelope: kind = 36; break;
                case PageMediaSizeName.PRC1Envelope: kind = 96; break;
                case PageMediaSizeName.PRC1EnvelopeRotated: kind = 109; break;
                case PageMediaSizeName.PRC10Envelope: kind = 105; break;
                case PageMediaSizeName.PRC10EnvelopeRotated: kind = 118; break;
                case PageMediaSizeName.PRC16K: kind = 93; break;
                case PageMediaSizeName.PRC16KRotated: kind = 106; break;
                case PageMediaSizeName.PRC2Envelope: kind = 97; break;
                case PageMediaSizeName.PRC2EnvelopeRotated: kind = 110; break;
                case PageMediaSizeName.PRC32K: kind = 94; break;
                case PageMediaSizeName.PRC32KRotated: kind = 107; break;
                case PageMediaSizeName.PRC32KBig: kind = 95; break;
                case PageMediaSizeName.PRC3Envelope: kind = 98; break;
                case PageMediaSizeName.PRC3EnvelopeRotated: kind = 111; break;
                case PageMediaSizeName.PRC4Envelope: kind = 99; break;
                case PageMediaSizeName.PRC4EnvelopeRotated: kind = 112; break;
                case PageMediaSizeName.PRC5Envelope: kind = 100; break;
                case PageMediaSizeName.PRC5EnvelopeRotated: kind = 113; break;
                case PageMediaSizeName.PRC6Envelope: kind = 101; break;
                case PageMediaSizeName.PRC6EnvelopeRotated: kind = 114; break;
                case PageMediaSizeName.PRC7Envelope: kind = 102; break;
                case PageMediaSizeName.PRC7EnvelopeRotated: kind = 115; break;
                case PageMediaSizeName.PRC8Envelope: kind = 103; break;
                case PageMediaSizeName.PRC8EnvelopeRotated: kind = 116; break;
                case PageMediaSizeName.PRC9Envelope: kind = 104; break;
                case PageMediaSizeName.PRC9EnvelopeRotated: kind = 117; break;
                case PageMediaSizeName.JapanDoubleHagakiPostcard: kind = 69; break;
                case PageMediaSizeName.JapanDoubleHagakiPostcardRotated: kind = 82; break;
            }
            return kind;
        }

        /// <summary>
        /// 用紙情報から PageMediaSize を作成します
        /// </summary>
        private PageMediaSize GetPageMediaSize(PaperInfo paperInfo)
        {
            // Builds a WPF media size from a printer paper: a named size when the kind is listed,
            // otherwise a custom one.
            PageMediaSizeName name = GetPageMediaSizeName(paperInfo.Kind);
            if (name == PageMediaSizeName.Unknown)
            {
                // An unknown kind without a size falls back to ISOA4.
                if (paperInfo.Width == 0 || paperInfo.Height == 0)
                {
                    return new PageMediaSize(PageMediaSizeName.ISOA4);
                }
                // Tenths of a millimetre become 1/96 inch, e.g. 2100 * 96 / 254 = 793.7.
                return new PageMediaSize(PageMediaSizeName.Unknown, paperInfo.Width * 96 / 254.0, paperInfo.Height * 96 / 254.0);
            }
            return new PageMediaSize(name);
        }

        /// <summary>
        /// 用紙の種類番号から PageMediaSizeName を取得します
        /// </summary>
        private PageMediaSizeName GetPageMediaSizeName(int rawKind)
        {
            // Kind numbers missing from this table give Unknown, which makes GetPageMediaSize use
            // the paper's size.
            switch (rawKind)
            {
                case 1: return PageMediaSizeName.NorthAmericaLetter;
                case 3: return PageMediaSizeName.NorthAmericaTabloid;
                case 5: return PageMediaSizeName.NorthAmericaLegal;
                case 6: return PageMediaSizeName.NorthAmericaStatement;
                case 7: return PageMediaSizeName.NorthAmericaExecutive;
                case 8: return PageMediaSizeName.ISOA3;
                case 9: return PageMediaSizeName.ISOA4;
                case 11: return PageMediaSizeName.ISOA5;
                case 12: return PageMediaSizeName.JISB4;
                case 13: return PageMediaSizeName.JISB5;
                case 14: return PageMediaSizeName.OtherMetricFolio;
                case 15: return PageMediaSizeName.NorthAmericaQuarto;
                case 16: return PageMediaSizeName.NorthAmerica10x14;
                case 17: return PageMediaSizeName.NorthAmerica11x17;
                case 18: return PageMediaSizeName.NorthAmericaNote;
                case 19: return PageMediaSizeName.NorthAmericaNumber9Envelope;
                case 20: return PageMediaSizeName.NorthAmericaNumber10Envelope;
                case 21: return PageMediaSizeName.NorthAmericaNumber11Envelope;
                case 22: return PageMediaSizeName.NorthAmericaNumber12Envelope;
                case 23: return PageMediaSizeName.NorthAmericaNumber14Envelope;
                case 24: return PageMediaSizeName.NorthAmericaCSheet;
                case 25: return PageMediaSizeName.NorthAmericaDSheet;
                case 26: return PageMediaSizeName.NorthAmericaESheet;
                case 27: return PageMediaSizeName.ISODLEnvelope;
                case 28: return PageMediaSizeName.ISOC5Envelope;
                case 29: return PageMediaSizeName.ISOC3Envelope;
                case 30: return PageMediaSizeName.ISOC4Envelope;
                case 31: return PageMediaSizeName.ISOC6Envelope;
                case 32: return PageMediaSizeName.ISOC6C5Envelope;
                case 33: return PageMediaSizeName.ISOB4Envelope;
                case 34: return PageMediaSizeName.ISOB5Envelope;
                case 36: return PageMediaSizeName.OtherMetricItalianEnvelope;
                case 37: return PageMediaSizeName.NorthAmericaMonarchEnvelope;
                case 38: return PageMediaSizeName.NorthAmericaPersonalEnvelope;
                case 40: return PageMediaSizeName.NorthAmericaGermanStandardFanfold;
                case 41: return PageMediaSizeName.NorthAmericaGermanLegalFanfold;
                case 42: return PageMediaSizeName.ISOB4;
                case 43: return PageMediaSizeName.JapanHagakiPostcard;
                case 44: return PageMediaSizeName.NorthAmerica9x11;
                case 45: return PageMediaSizeName.NorthAmerica10x11;
                case 47: return PageMediaSizeName.OtherMetricInviteEnvelope;
                case 50: return PageMediaSizeName.NorthAmericaLetterExtra;
                case 51: return PageMediaSizeName.NorthAmericaLegalExtra;
                case 52: return PageMediaSizeName.NorthAmericaTabloidExtra;
                case 53: return PageMediaSizeName.ISOA4Extra;
                case 57: return PageMediaSizeName.NorthAmericaSuperA;
                case 58: return PageMediaSizeName.NorthAmericaSuperB;
                case 59: return PageMediaSizeName.NorthAmericaLetterPlus;
                case 60: return PageMediaSizeName.OtherMetricA4Plus;
                case 63: return PageMediaSizeName.ISOA3Extra;
                case 64: return PageMediaSizeName.ISOA5Extra;
                case 65: return PageMediaSizeName.ISOB5Extra;
                case 66: return PageMediaSizeName.ISOA2;
                case 69: return PageMediaSizeName.JapanDoubleHagakiPostcard;
                case 70: return PageMediaSizeName.ISOA6;
                case 71: return PageMediaSizeName.JapanKaku2Envelope;
                case 72: return PageMediaSizeName.JapanKaku3Envelope;
                case 73: return PageMediaSizeName.JapanChou3Envelope;
                case 74: return PageMediaSizeName.JapanChou4Envelope;
                case 75: return PageMediaSizeName.NorthAmericaLetterRotated;
                case 76: return PageMediaSizeName.ISOA3Rotated;
                case 77: return PageMediaSizeName.ISOA4Rotated;
                case 78: return PageMediaSizeName.ISOA5Rotated;
                case 79: return PageMediaSizeName.JISB4Rotated;
                case 80: return PageMediaSizeName.JISB5Rotated;
                case 81: return PageMediaSizeName.JapanHagakiPostcardRotated;
                case 82: return PageMediaSizeName.JapanDoubleHagakiPostcardRotated;
                case 83: return PageMediaSizeName.ISOA6Rotated;
                case 84: return PageMediaSizeName.JapanKaku2EnvelopeRotated;
                case 85: return PageMediaSizeName.JapanKaku3EnvelopeRotated;
                case 86: return PageMediaSizeName.JapanChou3EnvelopeRotated;
                case 87: return PageMediaSizeName.JapanChou4EnvelopeRotated;
                case 88: return PageMediaSizeName.JISB6;
                case 89: return PageMediaSizeName.JISB6Rotated;
                case 91: return PageMediaSizeName.JapanYou4Envelope;
                case 93: return PageMediaSizeName.PRC16K;
                case 94: return PageMediaSizeName.PRC32K;
                case 95: return PageMediaSizeName.PRC32KBig;
                case 96: return PageMediaSizeName.PRC1Envelope;
                case 97: return PageMediaSizeName.PRC2Envelope;
                case 98: return PageMediaSizeName.PRC3Envelope;
                case 99: return PageMediaSizeName.PRC4Envelope;
                case 100: return PageMediaSizeName.PRC5Envelope;
                case 101: return PageMediaSizeName.PRC6Envelope;
                case 102: return PageMediaSizeName.PRC7Envelope;
                case 103: return PageMediaSizeName.PRC8Envelope;
                case 104: return PageMediaSizeName.PRC9Envelope;
                case 105: return PageMediaSizeName.PRC10Envelope;
                case 106: return PageMediaSizeName.PRC16KRotated;
                case 107: return PageMediaSizeName.PRC32KRotated;
                case 109: return PageMediaSizeName.PRC1EnvelopeRotated;
                case 110: return PageMediaSizeName.PRC2EnvelopeRotated;
                case 111: return PageMediaSizeName.PRC3EnvelopeRotated;
                case 112: return PageMediaSizeName.PRC4EnvelopeRotated;
                case 113: return PageMediaSizeName.PRC5EnvelopeRotated;
                case 114: return PageMediaSizeName.PRC6EnvelopeRotated;
                case 115: return PageMediaSizeName.PRC7EnvelopeRotated;
                case 116: return PageMediaSizeName.PRC8EnvelopeRotated;
                case 117: return PageMediaSizeName.PRC9EnvelopeRotated;
                case 118: return PageMediaSizeName.PRC10EnvelopeRotated;
                default: return PageMediaSizeName.Unknown;
            }
        }

        /// <summary>
        /// シートの用紙情報をプリンタの用紙情報から設定します
        /// </summary>
        private void SetPaperSize(ViewData vd)
        {
            // Chooses the printer paper for a sheet; when nothing matches, the A4 values set here
            // remain.
            vd.paperInfo = new PaperInfo();
            vd.paperInfo.Height = 2970;
            vd.paperInfo.Width = 2100;
            vd.paperInfo.Kind = 9;
            vd.paperInfo.PaperName = "A4";
            int index;
            int count = paperInfos != null ? paperInfos.Length : 0;
            // Same scan order as elsewhere: backwards from the end when the kind is above half the
            // count.
            int start = vd.paperKind > count / 2 ? count - 1 : 0;
            if (vd.userPaper)
            {
                int i;
                bool nameSpecified = false;
                bool sizeSpecified = false;
                index = -1;
                // An empty name or 'A4' counts as no name given.
                if (vd.paperName.Length != 0 && vd.paperName != "A4")
                {
                    nameSpecified = true;
                }
                // A size counts as given only when it is non-zero and not 2100 × 2970.
                if (vd.paperWidthOrg != 0)
                {
                    if (vd.paperWidthOrg != 2100 || vd.paperHeightOrg != 2970)
                    {
                        sizeSpecified = true;
                    }
                }
                // index first points at the first entry of the sheet's kind, or -1.
                for (i = 0; i < count; i++)
                {
                    int number = Math.Abs(start - i);
                    if (paperInfos[number].Kind == vd.paperKind)
                    {
                        index = number;
                        break;
                    }
                }
                // With a size given, the kind match is kept only if both its name and its size
                // agree.
                if (sizeSpecified)
                {
                    bool sameName = false;
                    bool sameSize = false;
                    bool found = false;
                    if (index != -1)
                    {
                        sameName = paperInfos[index].PaperName == vd.paperName;
                        sameSize = paperInfos[index].Height == vd.paperHeightOrg && paperInfos[index].Width == vd.paperWidthOrg;
                        found = sameName && sameSize;
                    }
                    // Next comes an entry with the same name and the same size.
                    if (!found && nameSpecified)
                    {
                        for (i = 0; i < count; i++)
                        {
                            int number = Math.Abs(start - i);
                            if (paperInfos[number].Height == vd.paperHeightOrg && paperInfos[number].Width == vd.paperWidthOrg &&
                                paperInfos[number].PaperName == vd.paperName)
                            {
                                index = number;
                                found = true;
                                break;
                            }
                        }
                    }
                    // Failing that, and unless the kind match already had the right name, an entry
                    // with the name alone is sought, and then one with the size alone unless the
                    // kind match already had that size.
                    if (!found && !sameName)
                    {
                        if (nameSpecified)
                        {
                            for (i = 0; i < count; i++)
                            {
                                int number = Math.Abs(start - i);
                                if (paperInfos[number].PaperName == vd.paperName)
                                {
                                    index = number;
                                    found = true;
                                    break;
                                }
                            }
                        }
                        if (!found && !sameSize)
                        {
                            for (i = 0; i < count; i++)
                            {
                                int number = Math.Abs(start - i);
                                if (paperInfos[number].Height == vd.paperHeightOrg && paperInfos[number].Width == vd.paperWidthOrg)
                                {
                                    index = number;
                                    found = true;
                                    break;
                                }
                            }
                            // No size match clears the index, so the A4 default stays.
                            if (!found)
                            {
                                index = -1;
                            }
                        }
                    }
                }
                else if (nameSpecified)
                {
                    for (i = 0; i < count; i++)
                    {
                        int number = Math.Abs(start - i);
                        if (paperInfos[number].PaperName == vd.paperName)
                        {
                            index = number;
                            break;
                        }
                    }
                    // The loop ran to the end without a name match, so the kind match is discarded
                    // as well.
                    if (i >= count)
                    {
                        index = -1;
                    }
                }
                // A found entry replaces the A4 default.
                if (index != -1)
                {
                    vd.paperInfo = paperInfos[index];
                    return;
                }
            }
            else
            {
                // Standard papers take the first entry of their kind; without one, A4 stays.
                for (index = 0; index < count; index++)
                {
                    int number = Math.Abs(start - index);
                    PaperInfo paperInfo = paperInfos[number];
                    if (paperInfo.Kind == vd.paperKind)
                    {
                        vd.paperInfo = paperInfo;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// 表示倍率での用紙サイズを取得します
        /// </summary>
        private System.Drawing.Size GetPaperSize()
        {
            // Size of the shown paper at the current internal zoom, or 0 × 0 without a sheet.
            if (viewData == null)
            {
                return new System.Drawing.Size(0, 0);
            }
            return new System.Drawing.Size(viewData.paperWidth * zoom / 100, viewData.paperHeight * zoom / 100);
        }

        #endregion

        #region 保存機能

        /// <summary>
        /// Excel ファイルとして保存します。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="version">Excel のバージョン</param>
        /// <returns>エラー番号</returns>
        public ErrorNo SaveAs(string fileName, ExcelVersion version)
        {
            // A missing or still-open document is rejected before anything waits.
            ErrorNo errorNo = DocumentStatus();
            if (errorNo != ErrorNo.Success)
            {
                SetError(errorNo);
                return errorNo;
            }
            // Blocks until Run has finished and no other Excel or output work is flagged.
            SyncOutputBefore();

            // The flag and the disabled control keep other output work and SetInternalPage's Excel
            // reload out while Excel saves.
            excelApplicationRun = true;
            IsEnabled = false;
            errorNo = SaveAsExecute(fileName, version);
            excelApplicationRun = false;
            IsEnabled = true;
            return errorNo;
        }

        /// <summary>
        /// Saves the document through Excel automation, reporting progress, and then records the
        /// result.
        /// </summary>
        private ErrorNo SaveAsExecute(string fileName, ExcelVersion version)
        {
            isSaved = false;
            // DoEvents lets pending UI messages run before the progress dialog appears.
            DoEvents();
            viewerStatus = ViewerStatus.Saving;
            document.IsProcessing = true;
            ErrorNo errorNo = ErrorNo.Success;
            InitialProgressDialog(showProgressDialog, Properties.Resources.SavingMessage);
            // The control's automation object is reused, and the document's possibly new one is
            // kept afterwards.
            if (excelAutomation != null)
            {
                document.excelAutomation = excelAutomation;
            }
            document.InitExcelAutomation();
            excelAutomation = document.excelAutomation;
            // Excel's progress goes to SetProgress, and a stop request there is returned to the
            // automation; the handler is removed right after the save.
            document.ExcelAutomation.AutomationProgress += new ExcelAutomation.AutomationProgressEventHandler(AutomationProgress);
            errorNo = document.SaveAs(fileName, version);
            document.ExcelAutomation.AutomationProgress -= new ExcelAutomation.AutomationProgressEventHandler(AutomationProgress);
            document.CloseExcelAutomation();
            // When closing clears the document's object, the control disposes its own reference as
            // well.
            if (document.excelAutomation == null)
            {
                excelAutomation.Dispose();
                excelAutomation = null;
            }
            if (showProgressDialog == true)
            {
                progressDialog.State = true;
            }
            viewerStatus = ViewerStatus.Idling;
            document.IsProcessing = false;
            isSaved = errorNo == ErrorNo.Success;
            // A Success result clears errorNo without raising Error.
            SetError(errorNo);
            if (errorNo == ErrorNo.Success && saveMessage.Length != 0)
            {
                MessageBox.Show(saveMessage);
            }
            return errorNo;
        }

        /// <summary>
        /// PDF ファイルとして保存します。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>エラー番号</returns>
        public ErrorNo SavePDF(string fileName)
        {
            // Opens the file and hands the stream to the stream overload, which closes it.
            ErrorNo errorNo = DocumentStatus();
            if (errorNo != ErrorNo.Success)
            {
                SetError(errorNo);
                return errorNo;
            }
            FileStream fileStream;
            try
            {
                // FileMode.Create creates the file or truncates an existing one; any failure
                // becomes FileSaveError.
                fileStream = new FileStream(fileName, FileMode.Create);
            }
            catch
            {
                errorNo = ErrorNo.FileSaveError;
                SetError(errorNo);
                return errorNo;
            }
            return SavePDF(fileStream);
        }

        /// <summary>
        /// PDF をストリームに保存します。
        /// </summary>
        /// <param name="fileStream">出力先ストリーム</param>
        /// <returns>エラー番号</returns>
        public ErrorNo SavePDF(Stream fileStream)
        {
            ErrorNo errorNo = DocumentStatus();
            if (errorNo != ErrorNo.Success)
            {
                SetError(errorNo);
                return errorNo;
            }
            // Waits for page building and other output work before the PDF is written.
            SyncOutputBefore();

            excelApplicationRun = true;
            IsEnabled = false;
            errorNo = SavePDFExecute(fileStream);
            excelApplicationRun = false;
            IsEnabled = true;
            return errorNo;
        }

        /// <summary>
        /// Writes every sheet to the stream as a PDF, passing the sheets through Excel first in
        /// Excel mode.
        /// </summary>
        private ErrorNo SavePDFExecute(Stream fileStream)
        {
            // The checks run in order and each returns its own error: no document, Excel missing,
            // no stream, a busy control, no sheets, then an Excel too old for Excel2007 files.
            ErrorNo errorNo = ErrorNo.Success;
            isPDFSaved = false;
            if (document == null)
            {
                errorNo = ErrorNo.DocumentNotFound;
                SetError(errorNo);
                return errorNo;
            }
            if (document.ExcelMode && ExcelAutomation.IsInstalled == false)
            {
                errorNo = ErrorNo.ExcelNotInstall;
                SetError(errorNo);
                return errorNo;
            }
            if (fileStream == null)
            {
                errorNo = ErrorNo.FileSaveError;
                SetError(errorNo);
                return errorNo;
            }
            if (viewerStatus != ViewerStatus.Idling)
            {
                errorNo = ErrorNo.ProcessingInProgress;
                SetError(errorNo);
                return errorNo;
            }
            if (document.ReportInfo.Count == 0)
            {
                errorNo = ErrorNo.NoReportData;
                SetError(errorNo);
                return errorNo;
            }
            if (document.ExcelMode && Document.GetExcelAppVersion() < 12 &&
                document.ExcelFileType == ExcelFileType.Excel2007)
            {
                errorNo = ErrorNo.Excel2007NotInstalled;
                SetError(errorNo);
                return errorNo;
            }
            // From here on the control reports Saving and the document is marked as processing.
            viewerStatus = ViewerStatus.Saving;
            document.IsProcessing = true;
            // Freezes page and zoom changes until the PDF has been written.
            isPDFSaving = true;
            InitialProgressDialog(showProgressDialog, Properties.Resources.SavingMessage);
            // In Excel mode each sheet is saved if needed and, when reportInfo.isReload is false,
            // written and read back through Excel, so that the PDF shows Excel's result.
            if (document.ExcelMode && ExcelAutomation.IsInstalled)
            {
                if (excelAutomation != null)
                {
                    document.excelAutomation = excelAutomation;
                }
                document.InitExcelAutomation();
                excelAutomation = document.excelAutomation;
                if (document.excelAutomation.Version() < 12 && document.ExcelFileType == ExcelFileType.Excel2007)
                {
                    errorNo = ErrorNo.Excel2007NotInstalled;
                    SetError(errorNo);
                }
                else
                {
                    if (showProgressDialog == true)
                    {
                        progressDialog.Title = Properties.Resources.ExcelAutomation;
                    }
                    // DoEvents after each sheet keeps the progress dialog responsive.
                    for (int i = 0; i < document.ReportInfo.Count; i++)
                    {
                        ReportInfo reportInfo = document.ReportInfo[i];
                        if (!reportInfo.isSaved)
                        {
                            document.Save(i);
                        }
                        if (!reportInfo.isReload)
                        {
                            reportInfo = document.ReportInfo[i];
                            document.Save(reportInfo.fileName, document.ViewData[i]);
                            document.ReadData(i);
                        }
                        Thread.Sleep(1);
                        DoEvents();
                    }
                }
                document.CloseExcelAutomation();
                if (document.excelAutomation == null)
                {
                    excelAutomation.Dispose();
                    excelAutomation = null;
                }
            }
            // The views are told to recalculate before the PDF is drawn.
            view.ReCalc = wpfView.ReCalc = true;
            if (showProgressDialog == true)
            {
                progressDialog.Title = Properties.Resources.SavingMessage;
            }
            // view writes one section per sheet and raises PDFPageSaved per page, which can stop
            // the save.
            errorNo = view.SavePDF(fileStream, document.ReportInfo.Count);
            // Page and zoom changes are allowed again before the result is handled.
            isPDFSaving = false;
            if (showProgressDialog == true)
            {
                progressDialog.State = true;
            }
            // The stream is closed on success and on a view error. A failure while closing becomes
            // FileSaveError.
            try
            {
                if (errorNo != ErrorNo.Success)
                {
                    fileStream.Close();
                    viewerStatus = ViewerStatus.Idling;
                    SetError(errorNo);
                    document.IsProcessing = false;
                    return errorNo;
                }
                fileStream.Close();
            }
            catch
            {
                viewerStatus = ViewerStatus.Idling;
                errorNo = ErrorNo.FileSaveError;
                document.IsProcessing = false;
                SetError(errorNo);
                return errorNo;
            }
            viewerStatus = ViewerStatus.Idling;
            document.IsProcessing = false;
            isPDFSaved = errorNo == ErrorNo.Success;
            if (errorNo == ErrorNo.Success && saveMessage.Length != 0)
            {
                MessageBox.Show(saveMessage);
            }
            // The preview zoom and page are re-applied, because the save may have reloaded sheets.
            SetInternalZoom(zoomRequest);
            SetPage(viewPage, false);
            return errorNo;
        }

        #endregion

        #region ボタンイベント
        /// <summary>
        /// 印刷ダイアログを表示して印刷する。
        /// プリンタダイアログに表示するドキュメント名は、
        /// PrintDocumentName プロパティのは最初に設定した値が使われる。
        /// </summary>
        /// <returns>エラー情報一覧参照</returns>
        /// <example>
        /// <code lang="VB.NET">
        /// Dim viewerControl1 As VBReport8.WPF.ViewerControl
        /// viewerControl1 = New VBReport8.WPF.ViewerControl
        /// 
        /// viewerControl1.PrintOut
        /// </code>
        /// <code lang="C#">
        /// VBReport8.WPF.ViewerControl viewerControl1;
        /// viewerControl1 = new VBReport8.WPF.ViewerControl();
        /// 
        /// viewerControl1.PrintOut();
        /// </code>
        /// </example>
        /// <seealso cref="Document.PrintOut"/>
        public ErrorNo PrintOut()
        {
            // Uses the default range '1-99999999', the stored copy count and the current document
            // name.
            return PrintOut(printDocumentName, "1-99999999", copyCount);
        }

        /// <summary>
        /// ドキュメント名を指定して、印刷ダイアログを表示して印刷を行います。
        /// </summary>
        /// <param name="documentName">ドキュメント名</param>
        /// <returns>エラー番号</returns>
        /// <example>
        /// <code lang="VB.NET">
        /// Dim viewerControl1 As VBReport8.WPF.ViewerControl
        /// viewerControl1 = New VBReport8.WPF.ViewerControl
        /// 
        /// viewerControl1.PrintOut("ドキュメント名")
        /// </code>
        /// <code lang="C#">
        /// VBReport8.WPF.ViewerControl viewerControl1;
        /// viewerControl1 = new VBReport8.WPF.ViewerControl();
        /// 
        /// viewerControl1.PrintOut("ドキュメント名");
        /// </code>
        /// </example>
        /// <seealso cref="Document.PrintOut(string)"/>
        public ErrorNo PrintOut(string documentName)
        {
            // Same defaults as PrintOut(), with a host-supplied document name.
            return PrintOut(documentName, "1-99999999", this.copyCount);
        }

        /// <summary>
        /// ドキュメント名、印刷ページ範囲を指定して、印刷ダイアログを表示して印刷を行います。
        /// </summary>
        /// <param name="documentName">ドキュメント名</param>
        /// <param name="pageInfo">印刷ページ範囲</param>
        /// <returns>エラー番号</returns>
        /// <example>
        /// <code lang="VB.NET">
        /// Dim viewerControl1 As VBReport8.WPF.ViewerControl
        /// viewerControl1 = New VBReport8.WPF.ViewerControl
        /// 
        /// viewerControl1.PrintOut("ドキュメント名", "1-5")
        /// </code>
        /// <code lang="C#">
        /// VBReport8.WPF.ViewerControl viewerControl1;
        /// viewerControl1 = new VBReport8.WPF.ViewerControl();
        /// 
        /// viewerControl1.PrintOut("ドキュメント名", "1-5");
        /// </code>
        /// </example>
        /// <seealso cref="Document.PrintOut(string,string)"/>
        public ErrorNo PrintOut(string documentName, string pageInfo)
        {
            // Uses the stored copy count.
            return PrintOut(documentName, pageInfo, this.copyCount);
        }

        /// <summary>
        /// ドキュメント名、印刷ページ範囲、印刷部数を指定して、印刷ダイアログを表示して印刷を行います。
        /// </summary>
        /// <param name="documentName">ドキュメント名</param>
        /// <param name="pageInfo">印刷ページ範囲</param>
        /// <param name="printCopies">印刷部数</param>
        /// <returns>エラー番号</returns>
        /// <example>
        /// <code lang="VB.NET">
        /// Dim viewerControl1 As VBReport8.WPF.ViewerControl
        /// viewerControl1 = New VBReport8.WPF.ViewerControl
        /// 
        /// viewerControl1.PrintOut("ドキュメント名", "1-5", 2)
        /// </code>
        /// <code lang="C#">
        /// VBReport8.WPF.ViewerControl viewerControl1;
        /// viewerControl1 = new VBReport8.WPF.ViewerControl();
        /// 
        /// viewerControl1.PrintOut("ドキュメント名", "1-5", 2);
        /// </code>
        /// </example>
        /// <seealso cref="Document.PrintOut(string,string,int)"/>
        public ErrorNo PrintOut(string documentName, string pageInfo, int printCopies)
        {
            // A missing or still-open document is rejected before anything waits.
            ErrorNo errorNo = DocumentStatus();
            if (errorNo != ErrorNo.Success)
            {
                SetError(errorNo);
                return errorNo;
            }
            // Blocks until page building and other output work have finished.
            SyncOutputBefore();

            excelApplicationRun = true;
            IsEnabled = false;
            errorNo = PrintOutExecute(documentName, pageInfo, printCopies);
            excelApplicationRun = false;
            IsEnabled = true;
            return errorNo;

        }

        /// <summary>
        /// Prints through Excel in Excel mode; otherwise it renders each page in range to a
        /// DrawingVisual and writes them to the queue in XPS batches.
        /// </summary>
        private ErrorNo PrintOutExecute(string documentName, string pageInfo, int printCopies)
        {
            DoEvents();

            ErrorNo errorNo = ErrorNo.Success;
            isPrinted = false;
            // Printing needs a document with at least one built page.
            if (document == null || allPage == 0)
            {
                errorNo = ErrorNo.DocumentNotFound;
                SetError(errorNo);
                return errorNo;
            }
            if (document.ExcelMode && ExcelAutomation.IsInstalled == false)
            {
                errorNo = ErrorNo.ExcelNotInstall;
                SetError(ErrorNo.ExcelNotInstall);
                return errorNo;
            }

            if (viewerStatus == ViewerStatus.Printing)
            {
                errorNo = ErrorNo.ProcessingInProgress;
                SetError(errorNo);
                return errorNo;
            }

            if (document.ExcelMode == true && Document.GetExcelAppVersion() < 12 &&
                document.ExcelFileType == ExcelFileType.Excel2007)
            {
                errorNo = ErrorNo.Excel2007NotInstalled;
                SetError(errorNo);
                return errorNo;
            }

            // A null or empty name falls back to printDocumentName, and a null or empty range to
            // all pages.
            documentName = GetPrintDocumentName(documentName);
            if (string.IsNullOrEmpty(pageInfo))
            {
                pageInfo = "1-99999999";
            }
            // printMax counts the pages in 1..allPage that the range accepts.
            fromTo = new FromTo(pageInfo);
            printMax = 0;
            for (int i = 0; i < allPage; i++)
            {
                if (fromTo.Check(i + 1))
                {
                    printMax = printMax + 1;
                }
            }
            // A range that accepts no page returns DocumentNotFound without raising Error.
            if (printMax == 0)
            {
                return ErrorNo.DocumentNotFound;
            }
            viewerStatus = ViewerStatus.Printing;
            document.IsProcessing = true;
            printPageInfo = pageInfo;


            // In Excel mode, Excel prints the range itself, and progress comes back through
            // AutomationProgress.
            if (document.ExcelMode == true && ExcelAutomation.IsInstalled)
            {
                InitialProgressDialog(showProgressDialog, Properties.Resources.PrintingMessage);
                document.AllPage = allPage;
                document.PrinterName = printerName;
                if (excelAutomation != null)
                {
                    document.excelAutomation = excelAutomation;
                }
                document.InitExcelAutomation();
                excelAutomation = document.excelAutomation;
                document.ExcelAutomation.AutomationProgress += new ExcelAutomation.AutomationProgressEventHandler(AutomationProgress);
                errorNo = document.PrintOut(printPageInfo, printCopies);
                document.ExcelAutomation.AutomationProgress -= new ExcelAutomation.AutomationProgressEventHandler(AutomationProgress);
                document.CloseExcelAutomation();
                if (document.excelAutomation == null)
                {
                    excelAutomation.Dispose();
                    excelAutomation = null;
                }

                if (showProgressDialog == true)
                {
                    progressDialog.State = true;
                }
                viewerStatus = ViewerStatus.Idling;
                document.IsProcessing = false;
                isPrinted = errorNo == ErrorNo.Success;

                SetError(errorNo);
                return errorNo;
            }
            // Batch state starts empty for this job.
            drawingVisuals.Clear();
            printJobPageCounter = 0;
            // The preview zoom and page are parked in the save fields so that SetInternalPage and
            // SetInternalZoom work on them during printing.
            saveZoom = zoom;
            zoom = 100;
            saveCurrentPage = currentPage;
            // The media of the pending batch. A4 and Unknown are only starting values; the first
            // page never compares against them because the batch is empty then.
            PageMediaSize oldPageMediaSize = new PageMediaSize(PageMediaSizeName.ISOA4);
            PageOrientation oldOrientation = PageOrientation.Unknown;

            int oldNowPage = nowPage;
            printPage = 0;
            copyCount = printCopies;
            if (pageInfo.Length == 0)
            {
                pageInfo = "1-999999";
            }

            // The stored collation, copies and duplexing go onto the ticket for every batch.
            printTicket.Collation = this.collation;
            printTicket.CopyCount = copyCount;
            printTicket.Duplexing = this.duplexing;
            InitialProgressDialog(showProgressDialog, Properties.Resources.PrintingMessage);
            // The range is parsed again and printMax recounted with the same result as above.
            fromTo = new FromTo(pageInfo);
            printMax = 0;
            for (int i = 0; i < allPage; i++)
            {
                if (fromTo.Check(i + 1))
                {
                    printMax = printMax + 1;
                }
            }


            // PageInfo 指定によって、start から end までの頁数を計算
            fromTo.First();
            // Walks every page and renders only those the range accepts.
            for (int pageNo = 0; pageNo < allPage; pageNo++)
            {
                if (fromTo.Check(pageNo + 1))
                {
                    printPage++;
                    // SetProgress returns true when the dialog's cancel was pressed or a Progress
                    // handler set Stop.
                    bool stop = SetProgress(ProgressType.Printing, printPage, printMax);
                    //進捗ダイアログの取り消しボタン押下
                    if (stop == true)
                    {
                        errorNo = ErrorNo.PrintAbort;
                        break;
                    }
                    // The overall page is resolved into a sheet and a page inside it.
                    nowPage = pageArray[pageNo].pageNo;
                    wpfView.ViewPage = nowPage;
                    ViewData vd = document.ViewData[pageArray[pageNo].sheetNo];

                    // When this page's media or orientation differs from the pending batch, that
                    // batch is flushed first. printTicket still holds the previous page's media at
                    // this point, so the pending pages print on their own paper.
                    if (printJobPageCounter > 0)
                    {
                        PageMediaSize pageMediaSize = GetPageMediaSize(vd.paperInfo);
                        PageOrientation orientation = vd.orientation == 0 ? PageOrientation.Landscape :
                            PageOrientation.Portrait;
                        if (oldOrientation != orientation || oldPageMediaSize.ToString() != pageMediaSize.ToString())
                        {
                            printQueue.CurrentJobSettings.Description = documentName;
                            XpsDocumentWriter xpsDocumentWriter = PrintQueue.CreateXpsDocumentWriter(printQueue);
                            VisualsToXpsDocument visualsToXpsDocument =
                                (VisualsToXpsDocument)xpsDocumentWriter.CreateVisualsCollator(printTicket, printTicket);
                            visualsToXpsDocument.BeginBatchWrite();
                            foreach (DrawingVisual drawingVisual in drawingVisuals)
                            {
                                visualsToXpsDocument.Write(drawingVisual, printTicket);
                                DoEvents();
                                Thread.Sleep(1);
                            }
                            visualsToXpsDocument.EndBatchWrite();
                            drawingVisuals.Clear();
                            printJobPageCounter = 0;
                        }
                    }
                    // SetPrinterInfo refreshes copies, duplexing, bin and resolution; the media
                    // and orientation are then overwritten from this page's own sheet vd.
                    SetPrinterInfo();
                    // 9600 / dpiX is the internal zoom for 100 %, e.g. 16 at dpiX 600.
                    wpfView.SetZoom(9600 / dpiX, vd.scale);

                    wpfView.ReCalc = true;

                    printTicket.PageMediaSize = GetPageMediaSize(vd.paperInfo);

                    printTicket.PageOrientation =
                        vd.orientation == 0 ? PageOrientation.Landscape : PageOrientation.Portrait;

                    // oldOrientation and oldPageMediaSize record the media of the pending batch, so
                    // that the next page's comparison can detect a change.
                    if( printTicket.PageOrientation != oldOrientation ||
                        printTicket.PageMediaSize.ToString() != oldPageMediaSize.ToString())
                    {
                        oldOrientation = printTicket.PageOrientation.Value;
                        oldPageMediaSize = printTicket.PageMediaSize;
                    }

                    try
                    {
                        // A rendering failure aborts the job; pages already flushed have been
                        // sent.
                        DrawingVisual drawingVisual = new DrawingVisual();
                        using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                        {
                            wpfView.SetDpi(dpiX, dpiY);
                            wpfView.OnPrint(drawingContext, vd, pageNo + 1, allPage);
                        }
                        drawingVisuals.Add(drawingVisual);
                    }
                    catch
                    {
                        errorNo = ErrorNo.PrintAbort;
                        break;
                    }
                    DoEvents();

                    printJobPageCounter++;
                    // A batch is flushed when it reaches internalJobPages or when the last page in
                    // range has been rendered.
                    if (printJobPageCounter >= internalJobPages || printPage >= printMax)
                    {
                        printQueue.CurrentJobSettings.Description = documentName;
                        XpsDocumentWriter xpsDocumentWriter = PrintQueue.CreateXpsDocumentWriter(printQueue);
                        VisualsToXpsDocument visualsToXpsDocument =
                            (VisualsToXpsDocument)xpsDocumentWriter.CreateVisualsCollator(printTicket, printTicket);
                        visualsToXpsDocument.BeginBatchWrite();
                        // A failed write stops the batch, and EndBatchWrite is then skipped.
                        bool printError = false;
                        foreach (DrawingVisual drawingVisual in drawingVisuals)
                        {
                            try
                            {
                                visualsToXpsDocument.Write(drawingVisual, printTicket);
                            }
                            catch
                            {
                                printError = true;
                            }
                            if (printError == true)
                            {
                                break;
                            }
                            DoEvents();
                            Thread.Sleep(1);
                        }
                        if (printError == true)
                        {
                            errorNo = ErrorNo.PrintAbort;
                        }
                        else
                        {
                            visualsToXpsDocument.EndBatchWrite();
                        }
                        drawingVisuals.Clear();
                        printJobPageCounter = 0;
                    }
                    Thread.Sleep(1);
                }
            }
            // A dialog State already true means a cancel, which turns the result into PrintAbort.
            if (showProgressDialog == true)
            {
                if (progressDialog.State == true)
                {
                    errorNo = ErrorNo.PrintAbort;
                }
                progressDialog.State = true;
            }
            // The parked preview zoom, page and view page come back.
            zoom = saveZoom;
            currentPage = saveCurrentPage;
            nowPage = oldNowPage;
            view.ViewPage = wpfView.ViewPage = nowPage;
            // The preview is re-zoomed with the scale of the sheet behind currentPage.
            wpfView.SetZoom(zoom, document.ViewData[pageArray[currentPage - 1].sheetNo].scale);
            SetPage(currentPage, false);
            this.InvalidateVisual();
            previewControl.InvalidateVisual();
            viewerStatus = ViewerStatus.Idling;
            document.IsProcessing = false;
            isPrinted = errorNo == ErrorNo.Success;
            SetError(errorNo);
            return errorNo;
        }

        /// <summary>
        /// FixedDocument の非同期書き込みで印刷を行います
        /// </summary>
        /// <returns>エラー番号</returns>
        private ErrorNo PrintOutFixedDocument(string documentName, string pageInfo, int printCopies)
        {
            // Prints by writing FixedDocument batches with WriteAsync and polling for completion;
            // Excel mode prints through Excel as in PrintOutExecute.
            DoEvents();

            ErrorNo errorNo = ErrorNo.Success;
            isPrinted = false;
            // The same checks as PrintOutExecute, except that Excel installation is not tested.
            if (document == null || allPage == 0)
            {
                errorNo = ErrorNo.DocumentNotFound;
                SetError(errorNo);
                return errorNo;
            }
            if (viewerStatus == ViewerStatus.Printing)
            {
                errorNo = ErrorNo.ProcessingInProgress;
                SetError(errorNo);
                return errorNo;
            }
            if (document.ExcelMode == true && Document.GetExcelAppVersion() < 12 &&
                document.ExcelFileType == ExcelFileType.Excel2007)
            {
                errorNo = ErrorNo.Excel2007NotInstalled;
                SetError(errorNo);
                return errorNo;
            }

            documentName = GetPrintDocumentName(documentName);
            if (string.IsNullOrEmpty(pageInfo))
            {
                pageInfo = "1-99999999";
            }
            fromTo = new FromTo(pageInfo);
            printMax = 0;
            for (int i = 0; i < allPage; i++)
            {
                if (fromTo.Check(i + 1))
                {
                    printMax = printMax + 1;
                }
            }
            // A range that accepts no page returns without raising Error.
            if (printMax == 0)
            {
                return ErrorNo.DocumentNotFound;
            }

            viewerStatus = ViewerStatus.Printing;
            document.IsProcessing = true;
            printPageInfo = pageInfo;
            // Excel mode hands the job to Excel, exactly as PrintOutExecute does.
            if (document.ExcelMode && ExcelAutomation.IsInstalled)
            {
                InitialProgressDialog(showProgressDialog, Properties.Resources.PrintingMessage);
                document.AllPage = allPage;
                document.PrinterName = printerName;
                if (excelAutomation != null)
                {
                    document.excelAutomation = excelAutomation;
                }
                document.InitExcelAutomation();
                excelAutomation = document.excelAutomation;
                document.ExcelAutomation.AutomationProgress += new ExcelAutomation.AutomationProgressEventHandler(AutomationProgress);
                errorNo = document.PrintOut(printPageInfo, printCopies);
                document.ExcelAutomation.AutomationProgress -= new ExcelAutomation.AutomationProgressEventHandler(AutomationProgress);
                document.CloseExcelAutomation();
                if (document.excelAutomation == null)
                {
                    excelAutomation.Dispose();
                    excelAutomation = null;
                }

                if (showProgressDialog == true)
                {
                    progressDialog.State = true;
                }
                viewerStatus = ViewerStatus.Idling;
                document.IsProcessing = false;
                isPrinted = errorNo == ErrorNo.Success;
                SetError(errorNo);
                return errorNo;
            }

            // The preview state is parked in the save fields for the duration.
            saveZoom = zoom;
            zoom = 100;
            saveCurrentPage = currentPage;

            int oldNowPage = nowPage;
            printPage = 0;
            copyCount = printCopies;
            if (pageInfo.Length == 0)
            {
                pageInfo = "1-999999";
            }

            printTicket.Collation = this.collation;
            printTicket.CopyCount = copyCount;
            printTicket.Duplexing = this.duplexing;
            InitialProgressDialog(showProgressDialog, Properties.Resources.PrintingMessage);
            // The page cursor starts before the first page, and no sheet has been fetched yet.
            fromTo.First();
            fetchPageNo = -1;
            printPageViewData = null;
            while (true)
            {
                // Each batch holds up to internalJobPages of the pages still to do, e.g. printMax
                // 5, printPage 4 and internalJobPages 2 gives 1.
                int pageCount = (printMax - printPage) > internalJobPages ? internalJobPages : (printMax - printPage);
                printStatus = ErrorNo.Success;
                if (pageCount > 0)
                {
                    // Empty PageContent placeholders give the writer the page count of the batch.
                    fixedDocument = new FixedDocument();
                    for (int i = 0; i < pageCount; i++)
                    {
                        fixedDocument.Pages.Add(new PageContent());
                    }
                    // The first page of the batch is prepared before WriteAsync. The remaining
                    // pages are fetched from xpsDocumentWriter_WritingProgressChanged as the
                    // writer reports progress.
                    printStatus = FetchPrintPage(0);
                    // The batch is written only when its first page was fetched.
                    if (printStatus == ErrorNo.Success)
                    {
                        // Each batch has its own writer, whose handlers detach themselves.
                        XpsDocumentWriter xpsDocumentWriter = System.Printing.PrintQueue.CreateXpsDocumentWriter(printQueue);
                        xpsDocumentWriter.WritingProgressChanged += new System.Windows.Documents.Serialization.WritingProgressChangedEventHandler(xpsDocumentWriter_WritingProgressChanged);
                        xpsDocumentWriter.WritingCompleted += new System.Windows.Documents.Serialization.WritingCompletedEventHandler(xpsDocumentWriter_WritingCompleted);
                        xpsDocumentWriter.WritingCancelled += new System.Windows.Documents.Serialization.WritingCancelledEventHandler(xpsDocumentWriter_WritingCancelled);
                        printQueue.CurrentJobSettings.Description = documentName;
                        try
                        {
                            // A synchronous failure of WriteAsync ends the wait loop at once.
                            xpsDocumentWriter.WriteAsync(fixedDocument, printTicket);
                        }
                        catch
                        {
                            printStatus = ErrorNo.PrintAbort;
                        }
                        DoEvents();
                        bool cancelled = false;
                        // The UI thread polls until a writer event changes printStatus: PrintEnd on
                        // completion, PrintAbort on cancel. DoEvents lets those events and the
                        // progress dialog run.
                        while (printStatus == ErrorNo.Success)
                        {
                            // A stop request detaches the progress handler and cancels the write.
                            // The loop keeps waiting for the cancel event, but does not check for
                            // stops again.
                            if (cancelled == false)
                            {
                                bool stop = SetProgress(ProgressType.Printing, printPage, printMax);
                                //進捗ダイアログの取り消しボタン押下
                                if (stop == true)
                                {
                                    xpsDocumentWriter.WritingProgressChanged -= new System.Windows.Documents.Serialization.WritingProgressChangedEventHandler(xpsDocumentWriter_WritingProgressChanged);
                                    xpsDocumentWriter.CancelAsync();
                                    cancelled = true;
                                }
                            }
                            // The loop polls twice a second, pumping messages so that the writer's
                            // events can run.
                            Thread.Sleep(500);
                            DoEvents();
                        }
                    }
                    fixedDocument = null;
                }

                // PrintEnd starts the next batch. Any other result ends printing with that error,
                // and an empty batch ends it with Success.
                if (pageCount >= 1)
                {
                    if (printStatus == ErrorNo.PrintEnd)
                    {
                        continue;
                    }
                    errorNo = printStatus;
                }
                break;
            }
            // A dialog State already true means a cancel, which turns the result into PrintAbort.
            if (showProgressDialog == true)
            {
                if (progressDialog.State == true)
                {
                    errorNo = ErrorNo.PrintAbort;
                }
                progressDialog.State = true;
            }
            zoom = saveZoom;
            currentPage = saveCurrentPage;
            nowPage = oldNowPage;
            view.ViewPage = wpfView.ViewPage = nowPage;
            // printPageViewData is null when no page was fetched, and then the zoom is not reset.
            if (printPageViewData != null)
            {
                wpfView.SetZoom(zoom, printPageViewData.scale);
            }
            SetPage(currentPage, false);
            this.InvalidateVisual();
            previewControl.InvalidateVisual();
            viewerStatus = ViewerStatus.Idling;
            document.IsProcessing = false;
            isPrinted = errorNo == ErrorNo.Success;
            SetError(errorNo);
            return errorNo;
        }
        /// <summary>
        /// Advances to the next page in range and renders it with the page's media settings applied
        /// to the ticket.
        /// </summary>
        private ErrorNo FetchPrintPage(int i)
        {
            while (true)
            {
                // fetchPageNo moves past pages the range rejects; running off the end returns
                // PrintOver.
                fetchPageNo++;
                if (fetchPageNo >= allPage)
                {
                    return ErrorNo.PrintOver;
                }
                if (fromTo.Check(fetchPageNo + 1))
                {
                    break;
                }
            }
            // printPage counts pages as they are fetched, which is what sizes the next batch.
            printPage++;
            nowPage = pageArray[fetchPageNo].pageNo;
            view.ViewPage = wpfView.ViewPage = nowPage;
            printPageViewData = document.ViewData[pageArray[fetchPageNo].sheetNo];

            // The ticket is refreshed, and media and orientation come from the page's own sheet.
            SetPrinterInfo();
            wpfView.SetZoom(9600 / dpiX, printPageViewData.scale);
            wpfView.ReCalc = true;
            printTicket.PageMediaSize = GetPageMediaSize(printPageViewData.paperInfo);
            printTicket.PageOrientation =
                printPageViewData.orientation == 0 ? PageOrientation.Landscape : PageOrientation.Portrait;
            // The page size in 1/96 inch uses the printing zoom of 100, e.g. paperWidth 4960 at
            // dpiX 600 gives 4960 * 96 / 600 = 793.6.
            double w = printPageViewData.paperWidth * zoom / 100 * 96.0 / dpiX;
            double h = printPageViewData.paperHeight * zoom / 100 * 96.0 / dpiY;
            fixedDocument.DocumentPaginator.PageSize = new Size(w, h);

            PageContent pageContent = new PageContent();
            FixedPage fixedPage = new FixedPage();
            Canvas printCanvas = new Canvas();

            printCanvas.Name = "printCanvas";
            printCanvas.Background = Brushes.Transparent;
            printCanvas.Width = w;
            printCanvas.Height = h;
            // The page is drawn through wpfView.OnPrint with the printer's DPI, and the context is
            // closed when it is done.
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            wpfView.SetDpi(dpiX, dpiY);
            wpfView.OnPrint(drawingContext, printPageViewData, nowPage, allPage);
            drawingContext.Close();
            return ErrorNo.Success;
        }
        /// <summary>
        /// Each handler detaches itself, because a new XpsDocumentWriter is created for every
        /// batch. printStatus ends the polling loop in PrintOutFixedDocument.
        /// </summary>
        private void xpsDocumentWriter_WritingCompleted(object sender, System.Windows.Documents.Serialization.WritingCompletedEventArgs e)
        {
            ((XpsDocumentWriter)sender).WritingCompleted -= new System.Windows.Documents.Serialization.WritingCompletedEventHandler(xpsDocumentWriter_WritingCompleted);
            // A completed but cancelled write counts as an abort; otherwise PrintEnd lets the next
            // batch start.
            if (e.Cancelled)
            {
                printStatus = ErrorNo.PrintAbort;
            }
            else
            {
                printStatus = ErrorNo.PrintEnd;
            }
        }
        /// <summary>
        /// Runs when the writer cancels: it detaches itself and sets printStatus to PrintAbort,
        /// which ends the polling loop.
        /// </summary>
        private void xpsDocumentWriter_WritingCancelled(object sender, System.Windows.Documents.Serialization.WritingCancelledEventArgs e)
        {
            ((XpsDocumentWriter)sender).WritingCancelled -= new System.Windows.Documents.Serialization.WritingCancelledEventHandler(xpsDocumentWriter_WritingCancelled);
            printStatus = ErrorNo.PrintAbort;
        }
        /// <summary>
        /// Runs each time the writer reports a written page. It drops the finished page's first
        /// child and fetches the next page while the batch has more, and it cancels the write if a
        /// fetch fails.
        /// </summary>
        private void xpsDocumentWriter_WritingProgressChanged(object sender, System.Windows.Documents.Serialization.WritingProgressChangedEventArgs e)
        {
            ErrorNo err = ErrorNo.PrintError;
            // After the end of the pages or of the batch, further reports are ignored.
            if (printStatus == ErrorNo.PrintOver || printStatus == ErrorNo.PrintEnd)
            {
                return;
            }
            // The first child of the page just reported is removed once it has been written.
            if (fixedDocument.Pages[e.Number - 1].Child.Children.Count > 0)
            {
                fixedDocument.Pages[e.Number - 1].Child.Children.RemoveAt(0);
            }

            // e.Number is 1-based, so pages remain while it is below the batch size; a fetch
            // failure detaches the handler and cancels the write.
            if (e.Number < fixedDocument.Pages.Count)
            {
                err = FetchPrintPage(e.Number);
                if (err != ErrorNo.Success)
                {
                    ((XpsDocumentWriter)sender).WritingProgressChanged -= new System.Windows.Documents.Serialization.WritingProgressChangedEventHandler(xpsDocumentWriter_WritingProgressChanged);
                    ((XpsDocumentWriter)sender).CancelAsync();
                }
            }
            else
            {
                ((XpsDocumentWriter)sender).WritingProgressChanged -= new System.Windows.Documents.Serialization.WritingProgressChangedEventHandler(xpsDocumentWriter_WritingProgressChanged);
            }
        }
        #endregion

        /// <summary>
        /// プリンタを指定して、該当プリンタの連携値を設定します。
        /// </summary>
        /// <param name="dialogMode">ダイアログを表示するかどうか指定します。</param>
        /// <param name="setPrinterName">プリンタ名を指定します。</param>
        /// <returns>設定できたかどうかを返します。</returns>
        /// <example>
        /// <code lang="VB.NET">
        /// Dim viewerControl1 As VBReport8.WPF.ViewerControl
        /// viewerControl1 = New VBReport8.WPF.ViewerControl
        /// 
        /// viewerControl1.SetPrinter(True, "xxxプリンタ")
        /// </code>
        /// <code lang="C#">
        /// VBReport8.WPF.ViewerControl viewerControl1;
        /// viewerControl1 = new VBReport8.WPF.ViewerControl();
        /// 
        /// viewerControl1.SetPrinter(True, "xxxプリンタ");
        /// </code>
        /// </example>
        public bool SetPrinter(bool dialogMode, string setPrinterName)
        {
            // Same as the three-argument overload with isEnableProperty false.
            return SetPrinter(dialogMode, setPrinterName, false);
        }

        /// <summary>
        /// プリンタを指定して、該当プリンタの連携値を設定します。
        /// </summary>
        /// <param name="dialogMode">ダイアログを表示するかどうか指定します。</param>
        /// <param name="setPrinterName">プリンタ名を指定します。</param>
        /// <param name="isEnableProperty">「プロパティ」ボタンの有効性を指定します。</param>
        /// <returns>設定できたかどうかを返します。</returns>
        /// <example>
        /// <code lang="VB.NET">
        /// Dim viewerControl1 As VBReport8.WPF.ViewerControl
        /// viewerControl1 = New VBReport8.WPF.ViewerControl
        /// 
        /// viewerControl1.SetPrinter(True, "xxxプリンタ" True)
        /// </code>
        /// <code lang="C#">
        /// VBReport8.WPF.ViewerControl viewerControl1;
        /// viewerControl1 = new VBReport8.WPF.ViewerControl();
        /// 
        /// viewerControl1.SetPrinter(True, "xxxプリンタ", true);
        /// </code>
        /// </example>
        internal bool SetPrinter(bool dialogMode, string setPrinterName, bool isEnableProperty)
        {
            // Nothing can be set without printers.
            if (printerCount == 0)
            {
                return false;
            }

            // An empty name means the current printer, loading the default first if none is known.
            if (setPrinterName.Length == 0)
            {
                if (printerName.Length == 0)
                {
                    GetDefaultPrinterInfo();
                }
                setPrinterName = printerName;
            }

            // An unknown name leaves the default queue unchanged and keeps the current printer
            // name.
            try
            {
                localPrintServer.DefaultPrintQueue = localPrintServer.GetPrintQueue(setPrinterName);
            }
            catch
            {
                setPrinterName = printerName;
            }

            // An offline queue fails without any further change.
            if (localPrintServer.DefaultPrintQueue.IsOffline == true)
            {
                return false;
            }

            // A different printer brings its own queue and ticket, and a fresh device context and
            // Graphics, compared without regard to case.
            if (string.Compare(setPrinterName, printerName, true) != 0)
            {
                printQueue = localPrintServer.DefaultPrintQueue;
                printTicket = printQueue.UserPrintTicket;
                printerName = setPrinterName;
                if (graphics != null)
                {
                    graphics.Dispose();
                }
                if (hdc != null)
                {
                    hdc.Release();
                }
                GC.Collect();
                hdc = new Hdc(printerName);
                graphics = System.Drawing.Graphics.FromHdc(hdc.HDC);
            }
            // Once pages exist, the ticket is aligned with the shown sheet before the dialog
            // opens.
            if (allPage != 0)
            {
                SetPrinterInfo();
            }

            // The dialog starts from the current queue and ticket; its property button is always
            // enabled.
            if (dialogMode == true)
            {
                PrintDialogEx printDialog = new PrintDialogEx();
                printDialog.PrintQueue = printQueue;
                printDialog.PrintTicket = printTicket;
                printDialog.Owner = Owner;
                printDialog.isEnableProperty = true;
                printDialog.ShowDialog();

                // A cancelled dialog returns false and keeps the queue and ticket chosen above.
                if (printDialog.Result == false)
                {
                    return false;
                }
                printQueue = printDialog.PrintQueue;
                printTicket = printDialog.PrintTicket;
                // A printer chosen in the dialog gets a new device context, Graphics and paper
                // list.
                if (string.Compare(printerName, printDialog.PrintQueue.FullName, true) != 0)
                {
                    printerName = printDialog.PrintQueue.FullName;
                    if (graphics != null)
                    {
                        graphics.Dispose();
                    }
                    if (hdc != null)
                    {
                        hdc.Release();
                    }
                    GC.Collect();
                    hdc = new Hdc(printerName);
                    graphics = System.Drawing.Graphics.FromHdc(hdc.HDC);
                    GetPaperInfo();
                }
                // The shown sheet takes over the dialog's paper and orientation.
                if (viewData != null)
                {
                    if (dialogMode == true)
                    {
                        viewData.paperInfo = GetPaperInfo(printTicket.PageMediaSize);
                        viewData.paperKind = viewData.paperInfo.Kind;
                        viewData.paperName = viewData.paperInfo.PaperName;
                        viewData.paperWidthOrg = viewData.paperInfo.Width;
                        viewData.paperHeightOrg = viewData.paperInfo.Height;
                        // A kind number above Tools.MaxPaper marks the paper as user defined.
                        viewData.userPaper = viewData.paperKind > Tools.MaxPaper;
                    }
                    // Landscape is stored as 0 and anything else as 2, the mapping SetPrinterInfo
                    // reads back.
                    viewData.orientation = ((printTicket.PageOrientation == PageOrientation.Landscape) ? (short)0 : (short)2);
                }
                // The dialog's duplexing, copies and resolution become the stored settings.
                duplexing = printTicket.Duplexing;
                copyCount = (int)printTicket.CopyCount;
                pageResolution = printTicket.PageResolution;
                // Resolution falls back to the device context's LOGPIXELS, and a missing vertical
                // value copies the horizontal one.
                if (pageResolution == null || pageResolution.X == null || pageResolution.Y == null)
                {
                    Hdc hdc = new Hdc(printerName);
                    dpiX = GetDeviceCaps(hdc.HDC, LOGPIXELSX);
                    dpiY = GetDeviceCaps(hdc.HDC, LOGPIXELSY);
                    hdc.Release();
                }
                else
                {

                    dpiX = (int)pageResolution.X;
                    dpiY = (int)pageResolution.Y;
                }
                if (dpiY == 0)
                {
                    dpiY = dpiX;
                }

                collation = printTicket.Collation;
                outputColor = printTicket.OutputColor;
                inputBin = printTicket.InputBin;
            }
            // With pages already built, the document is laid out again for the new printer: device
            // refresh, then a new Run thread and the timer.
            if (allPage != 0 && document != null && document.IsValid == true)
            {
                rePaint = true;
                ChangeDevice(true, true);
                viewerStatus = ViewerStatus.Running;
                Thread thread = new Thread(new ThreadStart(Run));
                thread.Start();
                timer.Start();
            }
            return true;
        }

        /// <summary>
        /// プレビュー画面をクリアします。
        /// </summary>
        /// <example>
        /// <code lang="VB.NET">
        /// Dim viewerControl1 As VBReport8.WPF.ViewerControl
        /// viewerControl1 = New VBReport8.WPF.ViewerControl
        /// 
        /// viewerControl1.Clear()
        /// </code>
        /// <code lang="C#">
        /// VBReport8.WPF.ViewerControl viewerControl1;
        /// viewerControl1 = new VBReport8.WPF.ViewerControl();
        /// 
        /// viewerControl1.Clear();
        /// </code>
        /// </example>
        public void Clear()
        {
            // Releases the document for other viewers, marks the shown sheet incomplete and resets
            // the page display; the document reference itself is kept.
            if (document != null)
            {
                document.IsViewing = false;
            }
            if (viewData != null)
            {
                viewData.isComplete = false;
            }
            isPrinted = isSaved = isPDFSaved = false;
            // The timer stops, and timerLock is cleared in case a tick was interrupted.
            timer.Stop();
            this.timerLock = false;
            this.viewPage = 1;
            this.toolStripStatusLabelStatus.Content = "";
            this.toolStripStatusLabelPaperName.Content = "";
            copyCount = 1;
            this.progressDescription = null;
            this.viewData = null;
            IsEnabled = false;
            // The batch size is recomputed from the current job pages and duplexing.
            SetInternalJobPages();
            // The page box shows '0' without triggering navigation.
            toolStripPageTextBox.TextChanged -= this.toolStripPageTextBox_TextChanged;
            toolStripPageTextBox.Text = "0";
            toolStripPageTextBox.TextChanged += this.toolStripPageTextBox_TextChanged;
            this.InvalidateVisual();
            previewControl.InvalidateVisual();
        }
        #region プロパティ(自動的に設定される)
        /// <summary>
        /// ダブルサイド印刷するか指定します
        /// </summary>
        internal Duplexing Duplexing
        {
            // Converts the nullable field, which GetDefaultPrinterInfo or SetPrinter fills from
            // the ticket.
            get
            {
                return (Duplexing)duplexing;
            }
            set
            {
                // Duplexing can change the batch size when JobPages is 1.
                duplexing = value;
                SetInternalJobPages();
            }
        }

        /// <summary>
        /// 印刷部数を取得/設定します。
        /// </summary>
        internal int CopyCount
        {
            get
            {
                return copyCount;
            }
            set
            {
                // Values of 0 or below become 1.
                copyCount = value > 0 ? value : 1;
            }
        }

        /// <summary>
        /// PageResolution を取得/設定します。
        /// </summary>
        internal PageResolution PageResolution
        {
            get
            {
                return pageResolution;
            }
            set
            {
                // Written back to the ticket by SetPrinterInfo.
                pageResolution = value;
            }
        }

        /// <summary>
        /// 給紙トレイを取得/設定します。
        /// </summary>
        internal InputBin InputBin
        {
            get
            {
                return (InputBin)inputBin;
            }
            set
            {
                inputBin = value;
            }
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// 分割印刷する時のページ数を設定します。
        /// </summary>
        internal int JobPages
        {
            get
            {
                return jobPages;
            }
            set
            {
                // Negative values become 0, which SetInternalJobPages turns into one batch of
                // 9999999 pages.
                if (value < 0)
                {
                    jobPages = 0;
                }
                else
                {
                    jobPages = value;
                }
                SetInternalJobPages();
            }
        }

        /// <summary>
        /// 該当ドキュメントの総ページ数を返します
        /// </summary>
        internal int AllPage
        {
            // Same count that the public PageCount returns, but without waiting for Run.
            get
            {
                return allPage;
            }
        }
        #endregion

        /// <summary>
        /// Refreshes the printer resolution, the device context, the Graphics and the unprintable
        /// area, and hands them to the views and the preview.
        /// </summary>
        internal void ChangeDevice(bool setPage, bool isPrinter)
        {
            // Loads the default printer when none is known yet.
            if (printerName.Length == 0)
            {
                GetDefaultPrinterInfo();
            }
            // An online printer supplies the ticket's resolution and its own device context;
            // otherwise the empty-name context is used.
            if (printerCount != 0 && !localPrintServer.DefaultPrintQueue.IsOffline)
            {
                if (printerName.Length != 0)
                {
                    SetPrinterInfo();
                }
                // A ticket without a resolution falls back to the printer's LOGPIXELS, and a
                // missing vertical value copies the horizontal one.
                if (printTicket.PageResolution == null ||
                    printTicket.PageResolution.X == null ||
                    printTicket.PageResolution.Y == null)
                {
                    Hdc hdc = new Hdc(printerName);
                    dpiX = GetDeviceCaps(hdc.HDC, LOGPIXELSX);
                    dpiY = GetDeviceCaps(hdc.HDC, LOGPIXELSY);
                    hdc.Release();
                }
                else
                {
                    dpiX = (int)printTicket.PageResolution.X;
                    dpiY = (int)printTicket.PageResolution.Y;
                }
                if (dpiY <= 0)
                {
                    dpiY = dpiX;
                }
                // The device context and Graphics are rebuilt only when there are none yet or when
                // the queue's name differs from printerName.
                if (graphics == null || printerName.CompareTo(printQueue.FullName) != 0)
                {
                    if (graphics != null)
                    {
                        graphics.Dispose();
                        GC.Collect();
                    }
                    if (hdc != null)
                    {
                        hdc.Release();
                    }
                    hdc = new Hdc(printerName);
                    graphics = System.Drawing.Graphics.FromHdc(hdc.HDC);
                }
            }
            else
            {
                if (graphics != null)
                {
                    graphics.Dispose();
                    GC.Collect();
                }
                if (hdc != null)
                {
                    hdc.Release();
                }
                hdc = new Hdc("");
                graphics = System.Drawing.Graphics.FromHdc(hdc.HDC);
            }
            // With no resolution at all, the device context's LOGPIXELS is used.
            if (dpiX <= 0)
            {
                dpiX = GetDeviceCaps(hdc.HDC, LOGPIXELSX);
                dpiY = GetDeviceCaps(hdc.HDC, LOGPIXELSY);
            }
            // windowsDpi is the device context's own DPI, used to scale the device offsets to dpiX
            // and dpiY.
            int windowsDpiX = GetDeviceCaps(hdc.HDC, LOGPIXELSX);
            int windowsDpiY = GetDeviceCaps(hdc.HDC, LOGPIXELSY);

            // Outside printing, both axes use the horizontal resolution.
            if (viewerStatus != ViewerStatus.Printing)
            {
                dpiY = dpiX;
                windowsDpiY = windowsDpiX;
            }
            // Without printers, the document's PDFQuality, when non-zero, replaces both
            // resolutions.
            if (printerCount == 0 && document.PDFQuality != 0)
            {
                dpiY = dpiX = document.PDFQuality;
                windowsDpiY = windowsDpiX = document.PDFQuality;
            }
            // X and Y are the left and top unprintable margins, while Width and Height hold the
            // right and bottom ones rather than a size. Each is scaled by dpi / windowsDpi, e.g. 1
            // when both are 600.
            invalidArea = new System.Drawing.Rectangle(
                GetDeviceCaps(hdc.HDC, PHYSICALOFFSETX) * dpiX / windowsDpiX,
                GetDeviceCaps(hdc.HDC, PHYSICALOFFSETY) * dpiY / windowsDpiY,
                (GetDeviceCaps(hdc.HDC, PHYSICALWIDTH) - GetDeviceCaps(hdc.HDC, HORZRES) -
                    GetDeviceCaps(hdc.HDC, PHYSICALOFFSETX)) * dpiX / windowsDpiX,
                (GetDeviceCaps(hdc.HDC, PHYSICALHEIGHT) - GetDeviceCaps(hdc.HDC, VERTRES) -
                    GetDeviceCaps(hdc.HDC, PHYSICALOFFSETY)) * dpiY / windowsDpiY);
            // isPrinter false forces equal axes.
            if (isPrinter == false)
            {
                dpiY = dpiX;
            }

            // The same margins, Graphics and DPI go to view, wpfView and previewControl.
            view.InvalidArea = wpfView.InvalidArea = previewControl.InvalidArea = invalidArea;
            ViewGraphics viewGraphics = new ViewGraphics(graphics, GraphicsMode.Compatible);
            view.ViewGraphics = viewGraphics;
            view.SetDpi(dpiX, dpiY);
            wpfView.Graphics = graphics;
            wpfView.SetDpi(dpiX, dpiY);
            previewControl.SetDpi(dpiX, dpiY);
        }

        /// <summary>
        /// Starting at pageNo, finds the next overall page in printPageInfo within sheet sheetNo
        /// and returns the matching page inside the sheet in from, to and startNo.
        /// </summary>
        internal bool GetPrintPage(int sheetNo, ref int pageNo, ref int startNo, ref int from, ref int to, ref int refCopies, int total)
        {
            // Copies always come from the stored count.
            refCopies = copyCount;
            bool required = false;
            while (true)
            {
                // pageNo advances through overall page numbers until one inside printPageInfo is
                // found. The search stops at allPage or at the end of sheet sheetNo, whose pages
                // start after the total pages counted before it.
                if (!((pageNo <= allPage) && (document.ReportInfo[sheetNo].realPageCount + total) >= pageNo))
                {
                    // The search stops at allPage or past the sheet's last overall page, which is
                    // total + realPageCount.
                    break;
                }
                FromTo fromTo = new FromTo(printPageInfo);
                required = fromTo.Check(pageNo);
                if (required)
                {
                    break;
                }
                pageNo++;
            }
            // sheetPage is the page's 1-based position within the sheet, e.g. overall page 12 with
            // 10 earlier pages gives 2.
            if (required)
            {
                // The sheet's own page list is walked until its sheetPage-th accepted number is
                // reached. If it accepts 3, 4 and 5 and sheetPage is 2, the scan stops at from =
                // 4.
                int sheetPage = pageNo - total;
                FromTo fromTo = new FromTo(document.ReportInfo[sheetNo].pageInfo);
                int position = 0;
                from = 1;
                while (true)
                {
                    if (fromTo.Check(from))
                    {
                        position++;
                    }
                    if (position == sheetPage)
                    {
                        break;
                    }
                    from++;
                }
                // startNo aligns the overall numbering with the sheet's numbering, e.g. pageNo 12
                // and from 4 give 9; only a single page is returned.
                startNo = pageNo - from + 1;
                to = from;
            }
            return required;
        }

        /// <summary>
        /// Reports progress either through the Progress event, when the dialog is off, or through
        /// the dialog, and returns whether a stop was asked for.
        /// </summary>
        internal bool SetProgress(ProgressType progressType, int count, int total)
        {
            bool stop = false;

            if (showProgressDialog == false)
            {
                ReportProgressEventArgs progressEventArgs = new ReportProgressEventArgs(progressType, count, total, stop);
                OnProgress(progressEventArgs);
                stop = progressEventArgs.Stop;
            }
            else
            {
                // The dialog's State is the cancel flag, and DoEvents lets a click on its cancel
                // button arrive.
                progressDialog.SetPage(total, count);
                stop = progressDialog.State;
                DoEvents();
            }
            return stop;
        }

        /// <summary>
        /// Passes Excel automation progress to SetProgress and returns its stop answer to the
        /// automation.
        /// </summary>
        private bool AutomationProgress(object sender, AutomationProgressEventArgs e)
        {
            return SetProgress(e.Type, e.Count, e.Total);
        }

        /// <summary>
        /// Runs on a worker thread: lays out the sheets one after another, adding their pages to
        /// pageArray and allPage, then sets Idling.
        /// </summary>
        private void Run()
        {
            allPage = 0;
            int sheetNo = 0;
            pageArray.Clear();
            ViewData getViewData = null;
            bool isValid = false;
            // GetViewData returns true with a null sheet while an open document has not supplied
            // the next sheet yet, so the loop waits for it.
            while (GetViewData(sheetNo, ref getViewData, ref isValid) == true)
            {
                // An invalid document or no printers stop building at once.
                if (isValid == false || printerCount == 0)
                {
                    break;
                }
                // While previewControl is drawing, the same sheet is tried again on the next pass.
                if (previewControl.IsDrawing == false)
                {
                    if (getViewData != null)
                    {
                        try
                        {
                            // The sheet's page rectangles are cleared before view.MakeItem lays it
                            // out again.
                            getViewData.pageRectCount = 0;
                            getViewData.pageRect.Clear();
                            SetPaperSize(getViewData);
                            // MakeItem appends the sheet's pages to pageArray and returns their
                            // count.
                            allPage += view.MakeItem(getViewData, sheetNo, ref pageArray);
                            wpfView.SetDefaultFont(getViewData.defFontName, getViewData.defFontPoint, getViewData.defFontStyle,
                                getViewData.defFontULine, view.CharWidth);
                            // A complete sheet lets the timer and SetInternalZoom use it, and
                            // realPageCount records its page count for GetPrintPage.
                            getViewData.isComplete = true;
                            ReportInfo reportInfo = document.ReportInfo[sheetNo];
                            reportInfo.realPageCount = getViewData.pageRectCount;
                        }
                        catch
                        {
                            // A sheet that throws is skipped and left incomplete.
                            sheetNo++;
                            continue;
                        }
                        sheetNo++;
                    }
                    Thread.Sleep(1);
                }
            }
            // The preview gets the final total, and Idling lets the timer stop and output start.
            previewControl.AllPage = allPage;
            viewerStatus = ViewerStatus.Idling;
        }

        /// <summary>
        /// Fetches sheet count for Run; the return value says whether to keep looping.
        /// </summary>
        private bool GetViewData(int count, ref ViewData getViewData, ref bool isValid)
        {
            getViewData = null;
            isValid = false;
            // A closed, invalid document, or a closed one without sheets, ends the loop.
            if (document.IsOpen == false && document.IsValid == false)
            {
                return false;
            }
            if (document.ViewData.Count == 0 && document.IsOpen == false)
            {
                return false;
            }

            isValid = true;
            // Past the last sheet, an open document keeps the loop going with no sheet, and a
            // closed one ends it.
            if (count >= document.ViewData.Count)
            {
                if (document.IsOpen == false)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            // The sheet is marked incomplete before it is laid out again.
            getViewData = document.ViewData[count];
            getViewData.isComplete = false;

            return true;
        }

        /// <summary>
        /// Measures the digit '9' with a font built from fontName and a pixel size of
        /// Tools.Round5(dpiY * fontPoint, 72). It returns the width and height, plus the font's
        /// Height divided by its Size.
        /// </summary>
        private double GetCharSize(string fontName, double fontPoint, ref int cWidth, ref int cHeight)
        {
            System.Drawing.Font f = new System.Drawing.Font(fontName, (float)Tools.Round5(dpiY * fontPoint, 72),
                System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, 0);
            System.Drawing.Size size = View.MeasureText(graphics, "9", f);
            cWidth = size.Width;
            cHeight = size.Height;
            double baseLine = (double)f.Height / (double)f.Size;
            f.Dispose();
            return baseLine;
        }

        /// <summary>
        /// Passes each saved PDF page to SetProgress and sets e.Stop when a stop is asked for.
        /// </summary>
        void view_PDFPageSaved(object sender, PDFPageSavedEventArgs e)
        {
            bool stop = SetProgress(ProgressType.Saving, e.PageNumber, e.TotalPage);
            //進捗ダイアログの取り消しボタン押下
            if (stop == true)
            {
                e.Stop = true;
            }
        }

        /// <summary>
        /// Stores the error, and raises Error only for values other than Success.
        /// </summary>
        private void SetError(ErrorNo err)
        {
            errorNo = err;
            if (errorNo != ErrorNo.Success)
            {
                ReportErrorEventArgs errorEventArgs = new ReportErrorEventArgs(errorNo);
                OnError(errorEventArgs);
            }
        }

        /// <summary>
        /// ジョブ分割の時の internalJobPages を設定 (ダプレク時などは自動で 1 or 2)
        /// </summary>
        private void SetInternalJobPages()
        {
            // 0 means no split (9999999 pages per batch). 1 means one page per batch, or two under
            // two-sided duplexing so that both sides of a sheet share a job. Any other value is
            // used as given.
            switch (jobPages)
            {
                case 0:
                    internalJobPages = 9999999;
                    break;
                case 1:
                    if (duplexing == Duplexing.TwoSidedLongEdge || duplexing == Duplexing.TwoSidedShortEdge)
                    {
                        internalJobPages = 2;
                        break;
                    }
                    internalJobPages = 1;
                    break;
                default:
                    internalJobPages = jobPages;
                    break;
            }
        }

        /// <summary>
        /// Document オブジェクトの状態を取得する
        /// </summary>
        /// <returns>エラー情報</returns>
        private ErrorNo DocumentStatus()
        {
            // An open document is still being built and counts as busy.
            if (document == null)
            {
                return ErrorNo.DocumentNotFound;
            }
            if (document.IsOpen)
            {
                return ErrorNo.DocumentBusy;
            }
            return ErrorNo.Success;
        }

        /// <summary>
        /// 出力をする前の同期を取る
        /// </summary>
        /// <returns>同期</returns>
        private bool SyncOutputBefore()
        {
            // Waits on the calling thread in 1 ms sleeps while Run is building or Excel or output
            // work is flagged.
            while (viewerStatus == ViewerStatus.Running || excelApplicationRun == true)
            {
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>
        /// プレビュー中の情報に基づいて進捗ダイアログの初期設定をする
        /// </summary>
        /// <param name="progress">進捗ダイアログを表示するかどうか</param>
        private void InitialProgressDialog(bool progress, string title)
        {
            // Opens a modeless progress dialog; centred on Owner when an owner was set and has a
            // size, otherwise owned by Owner.
            if (progress)
            {
                progressDialog = new ProgressDialog();
                progressDialog.ShowDescription(progressDescription);
                progressDialog.State = false;
                progressDialog.Title = title;
               
                double winWidth = progressDialog.Width;
                double winHeight = progressDialog.Height;
                System.Windows.Point point = new System.Windows.Point();
                // Only an explicit owner is centred over; Owner is read for its position and size.
                if (owner != null)
                {
                    Window win = Owner;
                    if (win.Width != 0 && win.Height != 0)
                    {
                        point.X = (win.Width - winWidth) / 2 + win.Left;
                        point.Y = (win.Height - winHeight) / 2 + win.Top;
                        progressDialog.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                        progressDialog.Left = point.X;
                        progressDialog.Top = point.Y;
                        progressDialog.Show();
                        return;
                    }
                }
                // Without a sized explicit owner, window ownership decides where the dialog
                // appears.
                progressDialog.Owner = Owner;
                progressDialog.Show();
            }
        }

        /// <summary>
        /// 印刷ドキュメント名を取得する
        /// </summary>
        /// <returns>ドキュメント名</returns>
        private string GetPrintDocumentName(string value)
        {
            // A null or empty name gives the stored printDocumentName.
            if (string.IsNullOrEmpty(value))
            {
                return printDocumentName;
            }
            return value;
        }

        /// <summary>
        /// Pumps the Windows Forms message loop so that dialogs, clicks and timer ticks are handled
        /// during long work on this thread.
        /// </summary>
        private void DoEvents()
        {
            System.Windows.Forms.Application.DoEvents();
        }
        /// <summary>
        /// Sets Continue to false on the DispatcherFrame passed in, ending that frame's message
        /// loop, and returns null.
        /// </summary>
        private object ExitFrames(object f)
        {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }

    }
}
