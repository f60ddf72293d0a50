// Stand-in for the report engine's content types (the engine is not part of this library):
// a cell, one text run of it, and a shape.
using System.Drawing;

namespace JalvoRia.VBReport8.Document
{
    /// <summary>
    /// 1 セルの内容と書式
    /// </summary>
    public class CellInfo
    {
        public int row;                 // 行 (0 から)
        public int column;              // 列 (0 から)
        public int rowSpan = 1;         // 結合行数
        public int columnSpan = 1;      // 結合列数
        public JalvoRia.VBReport8.WPF.TextInfo[] textInfo;
        public int alignH;              // 横位置 (0: 標準, 1: 左, 2: 中央, 3: 右)
        public int alignV = 2;          // 縦位置 (0: 上, 1: 中央, 2: 下)
        /// <summary>
        /// 罫線の種類 (上, 左, 下, 右): Excel の罫線コード 0 (なし) から 13 (斜め一点鎖線)
        /// </summary>
        public int[] borderStyle = new int[4];
        public int[] borderColor = new int[4];   // 罫線の色 (パレット番号, xlsx は 0xBBGGRR)
        public short pattern;                    // 塗りつぶしパターン (PatternType)
        public int patternForeColor;
        public int patternBackColor;
        public uint gradationStyle;              // グラデーションの種類 (0: なし)
        public Color gradationColor1;
        public Color gradationColor2;
    }
}

namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// 文字列の 1 区間とその書式
    /// </summary>
    public class TextInfo
    {
        public string text = "";
        public string fontName;             // 空は既定のフォント
        public double fontPoint;            // 0 は既定のサイズ
        public int fontStyle;               // 1: 太字, 2: 斜体, 4: 取消線, 8: 上付き, 16: 下付き
        public int fontULine;               // 1: 下線, 2: 二重下線
        public int type;                    // 1: 数値 (右寄せ)
        public Color textColor = Color.Empty;
        public int fontColor;               // パレット番号
    }

    /// <summary>
    /// 図形の種類
    /// </summary>
    public enum ShapeKind
    {
        Rectangle,
        RoundRectangle,
        Ellipse,
        Arc,
        Line
    }

    /// <summary>
    /// 1 図形の位置と書式 (位置はシート左上からのポイント)
    /// </summary>
    public class ShapeInfo
    {
        public ShapeKind kind;
        public double left;
        public double top;
        public double width;
        public double height;
        public int rotation;                // 回転角度 (度)
        public int angleStart;              // 円弧の開始角度 (度)
        public int angleEnd = 360;          // 円弧の終了角度 (度)
        public double radius;               // 角丸四角形の角の半径 (ポイント)
        public int lineWeight = 12700;      // 線の太さ (1 ポイント = 12700)
        public uint lineStyle;              // 線の種類 (LineStyle のビット)
        public Color lineColor = Color.Black;   // Empty は線なし
        public Color fillColor = Color.Empty;   // Empty は塗りつぶしなし
        public uint gradationType;          // DrawGradation2 の種類 1 から 9 (0: なし)
        public int gradationPer1;
        public int gradationPer2 = 100;
        public Color gradationColor1;
        public Color gradationColor2;
    }
}
