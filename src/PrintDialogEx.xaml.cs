/*
 * Lets the user pick one of the local or connected print queues and, when the Properties button is
 * enabled, edit its settings through the system PrintDialog. The caller sets PrintQueue,
 * PrintTicket and isEnableProperty before the window loads. editTicket follows the selection: it
 * holds the caller's ticket for the caller's queue, the ticket from Properties after an edit, or
 * null. When it is null, OK merges the report settings into the chosen printer's own ticket. Only
 * OK writes PrintQueue and PrintTicket back and sets Result.
 */
using System.Collections.Generic;
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// プリンタ選択ダイアログ
    /// </summary>
    public partial class PrintDialogEx : Window
    {
        /// <summary>
        /// 「プロパティ」ボタンを有効にするかどうか
        /// </summary>
        public bool isEnableProperty;

        /// <summary>
        /// Stays false when the window is closed in any way other than OK.
        /// </summary>
        private bool result;
        private PrintTicket editTicket;       // 選択中のプリンタ用のチケット（未編集で別のプリンタを選んだときは null）

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PrintDialogEx()
        {
            InitializeComponent();
        }

        /// <summary>
        /// プリンタを取得・設定します。
        /// </summary>
        public PrintQueue PrintQueue { get; set; }

        /// <summary>
        /// プリントチケットを取得・設定します。
        /// </summary>
        public PrintTicket PrintTicket { get; set; }

        /// <summary>
        /// OK で閉じたときは true、キャンセルのときは false を返します。
        /// </summary>
        public bool Result
        {
            get { return result; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // isEnableProperty is set after construction, so it is read here.
            propertyButton.IsEnabled = isEnableProperty;
            LocalPrintServer localPrintServer = new LocalPrintServer();
            List<PrintQueue> queues = new List<PrintQueue>();
            // Remains -1 when PrintQueue is null or not among the listed queues, which leaves
            // nothing selected.
            int selected = -1;
            foreach (PrintQueue queue in localPrintServer.GetPrintQueues(
                new EnumeratedPrintQueueTypes[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections }))
            {
                // The current queue object itself is kept, so that an unchanged choice returns it.
                if (PrintQueue != null && string.Compare(queue.FullName, PrintQueue.FullName, true) == 0)
                {
                    // The index is taken before Add, so it points at the caller's queue.
                    selected = queues.Count;
                    queues.Add(PrintQueue);
                }
                else
                {
                    queues.Add(queue);
                }
            }
            printerComboBox.ItemsSource = queues;
            printerComboBox.SelectedIndex = selected;
            editTicket = PrintTicket;
        }

        private void printerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The reference test works because Window_Loaded listed the caller's own object.
            // Moving to another printer and back restores the caller's ticket, which drops any
            // Properties edits.
            editTicket = printerComboBox.SelectedItem == PrintQueue ? PrintTicket : null;
        }

        private void propertyButton_Click(object sender, RoutedEventArgs e)
        {
            PrintQueue queue = printerComboBox.SelectedItem as PrintQueue;
            if (queue == null)
            {
                return;
            }
            System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
            printDialog.PrintQueue = queue;
            // A printer with no edited ticket starts from the merged ticket.
            printDialog.PrintTicket = editTicket ?? MergeTicket(queue);
            if (printDialog.ShowDialog() == true)
            {
                // The system dialog may switch the printer as well; the list follows it.
                foreach (PrintQueue item in printerComboBox.Items)
                {
                    if (string.Compare(item.FullName, printDialog.PrintQueue.FullName, true) == 0)
                    {
                        printerComboBox.SelectedItem = item;
                        break;
                    }
                }
                // This is set after the loop because choosing the item fires SelectionChanged,
                // which would otherwise overwrite this ticket.
                editTicket = printDialog.PrintTicket;
            }
        }

        /// <summary>
        /// 別のプリンタのチケット: そのプリンタのチケットに帳票の設定 (PrintTicket) を重ね、
        /// そのプリンタにある設定だけを引き継ぎます。
        /// </summary>
        private PrintTicket MergeTicket(PrintQueue queue)
        {
            // The printer's user ticket is the base when there is one; otherwise its default
            // ticket is used.
            return queue.MergeAndValidatePrintTicket(queue.UserPrintTicket ?? queue.DefaultPrintTicket, PrintTicket).ValidatedPrintTicket;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            PrintQueue queue = printerComboBox.SelectedItem as PrintQueue;
            // With nothing selected, OK does nothing and the window stays open.
            if (queue == null)
            {
                return;
            }
            PrintQueue = queue;
            PrintTicket = editTicket ?? MergeTicket(queue);
            result = true;
            // Setting DialogResult closes the window when it was shown with ShowDialog.
            DialogResult = true;
        }
    }
}
