/*
 * Shows a description, a "count / total" figure and a progress bar while the viewer prints or
 * saves, and records cancellation in State. The cancel button, closing the window and setting
 * State to true all leave State true. The window is closed at most once.
 */
using System;
using System.Windows;

namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// 印刷・保存中の進捗ダイアログ
    /// </summary>
    public partial class ProgressDialog : Window
    {
        private bool state;
        /// <summary>
        /// Set in OnClosed, so that State does not call Close on a window that is already closed.
        /// </summary>
        private bool closed;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProgressDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 中止状態を取得・設定します。true を設定するとダイアログを閉じます。
        /// </summary>
        public bool State
        {
            get { return state; }
            set
            {
                state = value;
                if (state == true && closed == false)
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// 説明文を表示します。null のときは何も表示しません。
        /// </summary>
        /// <param name="description">説明文（1 要素 1 行）</param>
        public void ShowDescription(string[] description)
        {
            descriptionTextBlock.Text = description == null ? "" : string.Join(Environment.NewLine, description);
        }

        /// <summary>
        /// 進捗を表示します。
        /// </summary>
        /// <param name="total">総数</param>
        /// <param name="count">処理済みの数</param>
        public void SetPage(int total, int count)
        {
            pageTextBlock.Text = count.ToString() + " / " + total.ToString();
            // A total of 0 or less uses 1 as the maximum.
            progressBar.Maximum = total > 0 ? total : 1;
            // The value is clamped from 0 up to Maximum, so a count of 7 with a total of 5 shows
            // "7 / 5" and a full bar.
            progressBar.Value = Math.Min(Math.Max(count, 0), progressBar.Maximum);
        }

        /// <summary>
        /// 閉じるボタンもキャンセルとして扱う
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            closed = true;
            state = true;
            base.OnClosed(e);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            State = true;
        }
    }
}
