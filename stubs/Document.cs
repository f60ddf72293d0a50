// Stand-in for the report engine's document: the sheets of a finished report, their output state
// and the steps that go through Excel (done by the ExcelAutomation stand-in with NPOI).
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.Util;

namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// 帳票ドキュメント: シート (ViewData) とシートごとの出力情報 (ReportInfo)
    /// </summary>
    public class Document
    {
        /// <summary>
        /// 共有の Excel 自動化オブジェクト (ビューワが受け渡して再利用します)
        /// </summary>
        public ExcelAutomation excelAutomation;

        List<ViewData> viewData = new List<ViewData>();
        List<ReportInfo> reportInfo = new List<ReportInfo>();

        #region プロパティ

        /// <summary>
        /// シートの帳票データ
        /// </summary>
        public List<ViewData> ViewData
        {
            get { return viewData; }
        }

        /// <summary>
        /// シートごとの出力情報
        /// </summary>
        public List<ReportInfo> ReportInfo
        {
            get { return reportInfo; }
        }

        /// <summary>
        /// ビューワに表示中かどうか (1 つのドキュメントは 1 つのビューワにだけ表示できます)
        /// </summary>
        public bool IsViewing { get; set; }

        /// <summary>
        /// Excel を通して出力するかどうか
        /// </summary>
        public bool ExcelMode { get; set; }

        /// <summary>
        /// 帳票の Excel ファイル形式
        /// </summary>
        public ExcelFileType ExcelFileType { get; set; } = ExcelFileType.Excel2007;

        /// <summary>
        /// ドキュメントが使えるかどうか (代替のドキュメントは作成済みで常に使えます)
        /// </summary>
        public bool IsValid { get; } = true;

        /// <summary>
        /// 帳票の作成中かどうか (代替のドキュメントは作成済みです)
        /// </summary>
        public bool IsOpen { get; } = false;

        /// <summary>
        /// 印刷または保存の処理中かどうか
        /// </summary>
        public bool IsProcessing { get; set; }

        /// <summary>
        /// プリンタがないときの描画の解像度 (dpi)
        /// </summary>
        public int PDFQuality { get; set; } = 600;

        /// <summary>
        /// Excel で印刷するときの全ページ数
        /// </summary>
        public int AllPage { get; set; }

        /// <summary>
        /// Excel で印刷するときのプリンタ名
        /// </summary>
        public string PrinterName { get; set; } = "";

        /// <summary>
        /// 使用中の Excel 自動化オブジェクト
        /// </summary>
        public ExcelAutomation ExcelAutomation
        {
            get { return excelAutomation; }
        }

        #endregion

        /// <summary>
        /// シートを追加します。
        /// </summary>
        /// <param name="sheetName">シート名</param>
        /// <returns>追加したシートの帳票データ</returns>
        public ViewData AddSheet(string sheetName)
        {
            ViewData sheet = new ViewData(sheetName);
            viewData.Add(sheet);
            reportInfo.Add(new ReportInfo());
            return sheet;
        }

        /// <summary>
        /// インストールされている Excel のメジャー バージョンを返します。
        /// </summary>
        public static int GetExcelAppVersion()
        {
            return ExcelAutomation.AppVersion;
        }

        /// <summary>
        /// エラー番号のメッセージを返します。
        /// </summary>
        public static string GetErrorMessage(ErrorNo errorNo)
        {
            switch (errorNo)
            {
                case ErrorNo.Success: return "正常に終了しました。";
                case ErrorNo.DocumentIsNull: return "帳票ドキュメントが設定されていません。";
                case ErrorNo.DocumentBusy: return "帳票ドキュメントは使用中です。";
                case ErrorNo.DocumentNotFound: return "出力する帳票がありません。";
                case ErrorNo.ExcelNotInstall: return "Excel がインストールされていません。";
                case ErrorNo.Excel2007NotInstalled: return "Excel 2007 以降がインストールされていません。";
                case ErrorNo.FileSaveError: return "ファイルを保存できませんでした。";
                case ErrorNo.NoPrinter: return "プリンタがありません。";
                case ErrorNo.NoReportData: return "帳票データがありません。";
                case ErrorNo.ProcessingInProgress: return "ほかの処理を実行中です。";
                case ErrorNo.PrintAbort: return "出力を中止しました。";
                case ErrorNo.PrintError: return "印刷できませんでした。";
                case ErrorNo.PrintEnd: return "印刷が終了しました。";
                case ErrorNo.PrintOver: return "印刷するページはもうありません。";
                default: return "不明なエラーです (" + (int)errorNo + ")。";
            }
        }

        /// <summary>
        /// Excel の既定のパレットの色を返します。1 から 7 は 9 から 15 と同じ色、65 (ウィンドウの背景) は白、
        /// パレットにない番号 (64: 自動など) は黒です。
        /// </summary>
        /// <param name="index">パレット番号 (1 から 65)</param>
        public System.Drawing.Color GetPalette(int index)
        {
            if (index >= 1 && index <= 7)
            {
                index += 8;
            }
            else if (index == 65)
            {
                return System.Drawing.Color.White;
            }
            HSSFColor color;
            if (HSSFColor.GetIndexHash().TryGetValue(index, out color))
            {
                byte[] triplet = color.GetTriplet();
                return System.Drawing.Color.FromArgb(triplet[0], triplet[1], triplet[2]);
            }
            return System.Drawing.Color.Black;
        }

        #region Excel 自動化

        /// <summary>
        /// Excel 自動化を始めます。excelAutomation が空のときだけ作成します。
        /// </summary>
        public void InitExcelAutomation()
        {
            if (excelAutomation == null)
            {
                excelAutomation = new ExcelAutomation();
            }
        }

        /// <summary>
        /// Excel 自動化を終えます。読み直しの済んだシートの一時ファイルを削除し、
        /// excelAutomation は再利用できるように残します。
        /// </summary>
        public void CloseExcelAutomation()
        {
            foreach (ReportInfo info in reportInfo)
            {
                if (info.isReload && info.fileName.Length != 0)
                {
                    File.Delete(info.fileName);
                    info.fileName = "";
                }
            }
        }

        /// <summary>
        /// シートを一時ファイル (ブック) に保存します。
        /// </summary>
        /// <param name="sheetNo">シート番号 (0 から)</param>
        public void Save(int sheetNo)
        {
            string fileName = reportInfo[sheetNo].fileName;
            if (fileName.Length == 0)
            {
                fileName = Path.Combine(Path.GetTempPath(),
                    Guid.NewGuid().ToString("N") + (ExcelFileType == ExcelFileType.Excel2007 ? ".xlsx" : ".xls"));
            }
            Save(fileName, viewData[sheetNo]);
        }

        /// <summary>
        /// シートをブックに書き込みます。ドキュメントのシートなら、その出力情報にファイル名を記録します。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="viewData">シートの帳票データ</param>
        public void Save(string fileName, ViewData viewData)
        {
            ExcelAutomation.WriteWorkbook(fileName, new ViewData[] { viewData }, ExcelFileType == ExcelFileType.Excel2007, null);
            int sheetNo = this.viewData.IndexOf(viewData);
            if (sheetNo >= 0)
            {
                reportInfo[sheetNo].fileName = fileName;
                reportInfo[sheetNo].isSaved = true;
                reportInfo[sheetNo].isReload = false;
            }
        }

        /// <summary>
        /// 一時ファイルからシートのセルの文字列を読み直します。
        /// </summary>
        /// <param name="sheetNo">シート番号 (0 から)</param>
        public void ReadData(int sheetNo)
        {
            ExcelAutomation.ReadWorkbook(reportInfo[sheetNo].fileName, viewData[sheetNo]);
            reportInfo[sheetNo].isReload = true;
        }

        /// <summary>
        /// 全シートを Excel ファイルとして保存します。シートごとに AutomationProgress を発生させます。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="version">Excel2003: xls, Excel2007: xlsx</param>
        /// <returns>エラー番号 (中止は PrintAbort)</returns>
        public ErrorNo SaveAs(string fileName, ExcelVersion version)
        {
            try
            {
                if (!ExcelAutomation.WriteWorkbook(fileName, viewData, version == ExcelVersion.Excel2007, excelAutomation))
                {
                    return ErrorNo.PrintAbort;
                }
            }
            catch (IOException)
            {
                return ErrorNo.FileSaveError;
            }
            catch (UnauthorizedAccessException)
            {
                return ErrorNo.FileSaveError;
            }
            return ErrorNo.Success;
        }

        /// <summary>
        /// Excel で印刷します。印刷そのものは Excel の仕事で、代替は範囲内のページごとに進捗を通知します。
        /// </summary>
        /// <param name="pageInfo">ページ範囲 ("1-5,7" など)</param>
        /// <param name="copies">部数</param>
        /// <returns>エラー番号 (中止は PrintAbort)</returns>
        public ErrorNo PrintOut(string pageInfo, int copies)
        {
            FromTo fromTo = new FromTo(pageInfo);
            int pages = 0;
            for (int pageNo = 1; pageNo <= AllPage; pageNo++)
            {
                if (fromTo.Check(pageNo))
                {
                    pages++;
                }
            }
            int total = pages * Math.Max(copies, 1);
            int count = 0;
            for (int copy = 0; copy < Math.Max(copies, 1); copy++)
            {
                fromTo.First();
                for (int pageNo = 1; pageNo <= AllPage; pageNo++)
                {
                    if (fromTo.Check(pageNo) && excelAutomation.OnAutomationProgress(ProgressType.Printing, ++count, total))
                    {
                        return ErrorNo.PrintAbort;
                    }
                }
            }
            return ErrorNo.Success;
        }

        #endregion
    }
}
