using System.Windows;

namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// 印刷設定ダイアログ（部数・印刷範囲・Excel を使用した印刷）
    /// </summary>
    public partial class PrintSetDialog : Window
    {
        private ViewerControl viewerControl;
        private int copyCount = 1;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="viewerControl">プリンタの選択に使用するビューア</param>
        public PrintSetDialog(ViewerControl viewerControl)
        {
            InitializeComponent();
            this.viewerControl = viewerControl;
            printerNameTextBlock.Text = viewerControl.PrinterName;
        }

        /// <summary>
        /// 印刷部数を取得・設定します。
        /// </summary>
        public int CopyCount
        {
            get { return copyCount; }
            set
            {
                copyCount = value > 0 ? value : 1;
                copyCountTextBox.Text = copyCount.ToString();
            }
        }

        /// <summary>
        /// Excel を使用して印刷するかどうかを取得・設定します。
        /// </summary>
        public bool ExcelMode
        {
            get { return excelModeCheckBox.IsChecked == true; }
            set { excelModeCheckBox.IsChecked = value; }
        }

        /// <summary>
        /// 印刷の種類を設定します。
        /// </summary>
        public PrintType PrintType { private get; set; }

        /// <summary>
        /// 「Excel を使用して印刷する」チェックボックスを表示するかどうかを設定します。
        /// </summary>
        public bool ShowUseExcelPrint
        {
            set { excelModeCheckBox.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// 印刷範囲（例: "1-5,7"）を取得します。空文字列は表示中のページを表します。
        /// </summary>
        public string PrintPage
        {
            get { return printPageTextBox.Text.Trim(); }
        }

        private void printerButton_Click(object sender, RoutedEventArgs e)
        {
            // The printer dialog may also change the copy count through the ticket.
            if (viewerControl.SetPrinter(true, "", true) == true)
            {
                CopyCount = viewerControl.CopyCount;
            }
            printerNameTextBlock.Text = viewerControl.PrinterName;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // An invalid or non-positive entry keeps the previous copy count.
            int count;
            if (int.TryParse(copyCountTextBox.Text.Trim(), out count) == true && count > 0)
            {
                copyCount = count;
            }
            DialogResult = true;
        }
    }
}
