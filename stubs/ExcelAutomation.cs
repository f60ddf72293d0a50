// Stand-in for Excel: Excel itself is not driven. Workbooks are written and read with NPOI, and
// printing through Excel only reports its progress.
using System;
using System.Collections.Generic;
using System.IO;
using JalvoRia.VBReport8.Document;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// Excel 自動化 (代替): ブックの読み書きは NPOI で行います。
    /// </summary>
    public class ExcelAutomation : IDisposable
    {
        /// <summary>
        /// 代替の Excel のメジャー バージョン (16: Excel 2016 以降)
        /// </summary>
        internal const int AppVersion = 16;

        /// <summary>
        /// 進捗の通知: true を返すと処理を中止します。
        /// </summary>
        public delegate bool AutomationProgressEventHandler(object sender, AutomationProgressEventArgs e);

        /// <summary>
        /// 保存と印刷の進捗
        /// </summary>
        public event AutomationProgressEventHandler AutomationProgress;

        /// <summary>
        /// Excel がインストールされているかどうか (代替は常に使えます)
        /// </summary>
        public static bool IsInstalled
        {
            get { return true; }
        }

        /// <summary>
        /// Excel のメジャー バージョンを返します。
        /// </summary>
        public int Version()
        {
            return AppVersion;
        }

        /// <summary>
        /// Excel を解放します (進捗の通知先を外します)。
        /// </summary>
        public void Dispose()
        {
            AutomationProgress = null;
        }

        /// <summary>
        /// AutomationProgress を発生させ、中止するかどうかを返します。
        /// </summary>
        internal bool OnAutomationProgress(ProgressType type, int count, int total)
        {
            AutomationProgressEventHandler handler = AutomationProgress;
            return handler != null && handler(this, new AutomationProgressEventArgs(type, count, total));
        }

        #region ブックの読み書き (NPOI)

        /// <summary>
        /// シートのセルの文字列、列幅、行の高さ、結合をブックに書き込みます。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="sheets">シート</param>
        /// <param name="xlsx">true: xlsx, false: xls</param>
        /// <param name="automation">シートごとに進捗を通知する先 (null は通知なし)</param>
        /// <returns>false: 進捗の通知先が中止した (ファイルは書きません)</returns>
        internal static bool WriteWorkbook(string fileName, IList<ViewData> sheets, bool xlsx, ExcelAutomation automation)
        {
            IWorkbook workbook = xlsx ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            for (int i = 0; i < sheets.Count; i++)
            {
                ViewData viewData = sheets[i];
                // Sheet names are unique (ignoring case) and at most 31 characters long.
                string baseName = WorkbookUtil.CreateSafeSheetName(viewData.sheetName.Length != 0 ? viewData.sheetName : "Sheet" + (i + 1));
                string name = baseName;
                for (int n = 2; workbook.GetSheetIndex(name) >= 0; n++)
                {
                    name = baseName.Substring(0, Math.Min(baseName.Length, 24)) + " (" + n + ")";
                }
                ISheet sheet = workbook.CreateSheet(name);
                // Excel column widths are in 1/256 of a character of the standard font, which is
                // 7 pixels at 96 dpi.
                for (int column = 0; column < viewData.columnWidth.Count; column++)
                {
                    sheet.SetColumnWidth(column, Math.Min(255 * 256, (int)(viewData.columnWidth[column] * 96 / 72 / 7 * 256)));
                }
                for (int row = 0; row < viewData.rowHeight.Count; row++)
                {
                    GetRow(sheet, row).HeightInPoints = (float)viewData.rowHeight[row];
                }
                foreach (CellInfo cellInfo in viewData.cells)
                {
                    GetRow(sheet, cellInfo.row).CreateCell(cellInfo.column).SetCellValue(View.CellText(cellInfo));
                    if (cellInfo.rowSpan > 1 || cellInfo.columnSpan > 1)
                    {
                        sheet.AddMergedRegion(new CellRangeAddress(cellInfo.row, cellInfo.row + cellInfo.rowSpan - 1,
                            cellInfo.column, cellInfo.column + cellInfo.columnSpan - 1));
                    }
                }
                if (automation != null && automation.OnAutomationProgress(ProgressType.Saving, i + 1, sheets.Count))
                {
                    workbook.Close();
                    return false;
                }
            }
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(stream);
            }
            workbook.Close();
            return true;
        }

        /// <summary>
        /// ブックの先頭シートからセルの文字列を読み、変わったセルの文字列を置き換えます。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="viewData">読み込み先のシート</param>
        internal static void ReadWorkbook(string fileName, ViewData viewData)
        {
            IWorkbook workbook;
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                workbook = WorkbookFactory.Create(stream);
            }
            ISheet sheet = workbook.GetSheetAt(0);
            DataFormatter formatter = new DataFormatter();
            foreach (CellInfo cellInfo in viewData.cells)
            {
                IRow row = sheet.GetRow(cellInfo.row);
                ICell cell = row != null ? row.GetCell(cellInfo.column) : null;
                string text = cell != null ? formatter.FormatCellValue(cell) : "";
                // A changed cell keeps the format of its first run, which takes the whole text.
                if (text != View.CellText(cellInfo))
                {
                    TextInfo textInfo = cellInfo.textInfo != null && cellInfo.textInfo.Length != 0 ? cellInfo.textInfo[0] : new TextInfo();
                    textInfo.text = text;
                    cellInfo.textInfo = new TextInfo[] { textInfo };
                }
            }
            workbook.Close();
        }

        private static IRow GetRow(ISheet sheet, int row)
        {
            return sheet.GetRow(row) ?? sheet.CreateRow(row);
        }

        #endregion
    }

    /// <summary>
    /// Excel 自動化の進捗
    /// </summary>
    public class AutomationProgressEventArgs : EventArgs
    {
        ProgressType type;
        int count;
        int total;

        public AutomationProgressEventArgs(ProgressType type, int count, int total)
        {
            this.type = type;
            this.count = count;
            this.total = total;
        }

        /// <summary>
        /// 進捗の種類
        /// </summary>
        public ProgressType Type
        {
            get { return type; }
        }

        /// <summary>
        /// 処理済みの数
        /// </summary>
        public int Count
        {
            get { return count; }
        }

        /// <summary>
        /// 全体の数
        /// </summary>
        public int Total
        {
            get { return total; }
        }
    }
}
