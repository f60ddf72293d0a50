/*
 * Public enums, handler delegates and event data for the viewer. Error events carry an ErrorNo.
 * Progress events carry the progress type, a count and a total, plus a Stop flag that a handler
 * may change.
 */
using System;

namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// ツールバーのアイコンの大きさ
    /// </summary>
    public enum ToolBarIcon
    {
        SmallIcon = 0,
        MiddleIcon = 1,
        LargeIcon = 2
    }

    /// <summary>
    /// 表示窓の状態
    /// </summary>
    public enum ViewerStatus
    {
        Idling = 0,
        /// <summary>
        /// Running, Printing and Saving follow Idling as 1, 2 and 3.
        /// </summary>
        Running,
        Printing,
        Saving
    }

    /// <summary>
    /// 保存ボタンで保存できるファイルの種類
    /// </summary>
    public enum SaveKind
    {
        /// <summary>
        /// All is 0, PDFOnly is 1 and ExcelOnly is 2.
        /// </summary>
        All,
        PDFOnly,
        ExcelOnly
    }

    /// <summary>
    /// 印刷の種類
    /// </summary>
    public enum PrintType
    {
        Normal
    }

    /// <summary>
    /// 帳票の枠組みの表示
    /// </summary>
    public enum ReportFrame
    {
        Hide = 0,
        Show = 1
    }

    public delegate void ReportErrorEventHandler(object sender, ReportErrorEventArgs e);

    /// <summary>
    /// Error イベントのデータ
    /// </summary>
    public class ReportErrorEventArgs : EventArgs
    {
        public ReportErrorEventArgs(ErrorNo errorNo)
        {
            ErrorNo = errorNo;
        }

        /// <summary>
        /// Set only in the constructor, so handlers can read it but not change it.
        /// </summary>
        public ErrorNo ErrorNo { get; private set; }
    }

    public delegate void ReportProgressEventHandler(object sender, ReportProgressEventArgs e);

    /// <summary>
    /// Progress イベントのデータ: Stop を true にすると処理を中止します。
    /// </summary>
    public class ReportProgressEventArgs : EventArgs
    {
        public ReportProgressEventArgs(ProgressType progressType, int count, int total, bool stop)
        {
            ProgressType = progressType;
            Count = count;
            Total = total;
            Stop = stop;
        }

        public ProgressType ProgressType { get; private set; }
        public int Count { get; private set; }
        public int Total { get; private set; }
        /// <summary>
        /// Stop is the only property with a public setter, so it is the one value a handler can
        /// pass back.
        /// </summary>
        public bool Stop { get; set; }
    }
}
