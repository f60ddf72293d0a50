// Stand-in for the report engine's sheet data (the engine is not part of this library).
// A sheet is a grid of rows and columns in points, with cells and shapes on it; View.MakeItem
// fills the layout fields and splits the grid into pages.
using System.Collections.Generic;
using JalvoRia.VBReport8.Document;

namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// 1 シート分の帳票データとレイアウト情報
    /// </summary>
    public class ViewData
    {
        #region 用紙・レイアウト情報

        public int paperWidth;              // 用紙の幅 (レイアウト ピクセル)
        public int paperHeight;             // 用紙の高さ (レイアウト ピクセル)
        public bool isComplete;             // レイアウト完了
        public short orientation = 2;       // 0: 横, それ以外: 縦
        public int paperKind = 9;           // 用紙の種類 (9: A4)
        public bool userPaper;              // ユーザー定義用紙
        public string paperName = "A4";     // 用紙名
        public PaperInfo paperInfo = new PaperInfo();
        public string sheetName = "";
        public int paperWidthOrg = 2100;    // 元の用紙の幅 (0.1 mm)
        public int paperHeightOrg = 2970;   // 元の用紙の高さ (0.1 mm)
        public int scale = 100;             // 印刷倍率 (%)
        public int pageRectCount;           // ページ数
        /// <summary>
        /// ページごとのセル範囲: X = 先頭列, Y = 先頭行, Width = 列数, Height = 行数
        /// </summary>
        public List<System.Drawing.Rectangle> pageRect = new List<System.Drawing.Rectangle>();
        public string defFontName = "ＭＳ Ｐゴシック";
        public double defFontPoint = 11;
        public int defFontStyle;
        public int defFontULine;

        // 余白 (ポイント)
        public double leftMargin = 54;
        public double topMargin = 54;
        public double rightMargin = 54;
        public double bottomMargin = 54;

        #endregion

        #region シートの内容

        public List<double> rowHeight = new List<double>();     // 行の高さ (ポイント)
        public List<double> columnWidth = new List<double>();   // 列の幅 (ポイント)
        public List<CellInfo> cells = new List<CellInfo>();
        public List<ShapeInfo> shapes = new List<ShapeInfo>();

        #endregion

        public ViewData(string sheetName)
        {
            this.sheetName = sheetName;
            paperInfo.Kind = paperKind;
            paperInfo.Width = paperWidthOrg;
            paperInfo.Height = paperHeightOrg;
            paperInfo.PaperName = paperName;
        }
    }

    /// <summary>
    /// 全体ページとシート内ページの対応
    /// </summary>
    public class PageData
    {
        public int sheetNo;     // シート番号 (0 から)
        public int pageNo;      // シート内のページ番号 (1 から)
    }

    /// <summary>
    /// 用紙情報 (サイズは 0.1 mm 単位)
    /// </summary>
    public class PaperInfo
    {
        public int Kind;
        public int Width;
        public int Height;
        public string PaperName = "";
    }

    /// <summary>
    /// シートごとの出力情報
    /// </summary>
    public class ReportInfo
    {
        public bool isSaved;                    // 一時ファイルに保存済み
        public bool isReload;                   // Excel から読み直し済み
        public string fileName = "";            // 一時ファイル名
        public int realPageCount;               // ページ数
        public string pageInfo = "1-99999999";  // 出力するページ範囲
    }
}
