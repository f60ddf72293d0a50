/*
 * Builds a two-sheet report in code when the window loads and hands it to the viewer control. The
 * first sheet is a 40-row priced table with a gradient title, a patterned header and bordered item
 * cells. The second sheet holds four shapes. Every text cell comes from the static Cell helper, so
 * each starts with a single text run, vertical alignment 1 and one border style on all four sides.
 */
using System.Drawing;
using System.Windows;
using JalvoRia.VBReport8.Document;
using JalvoRia.VBReport8.WPF;

namespace ViewerExample
{
    /// <summary>
    /// 2 シートの帳票を作ってプレビューします。
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            JalvoRia.VBReport8.WPF.Document document = new JalvoRia.VBReport8.WPF.Document();
            document.ExcelFileType = ExcelFileType.Excel2003_2007;

            // Sheet 1: a small table with borders, a pattern fill and a gradient fill.
            ViewData sheet1 = document.AddSheet("見積書");
            sheet1.columnWidth.AddRange(new double[] { 60, 160, 80, 100 });
            for (int i = 0; i < 40; i++)
            {
                // Row 0 holds the 16-point title and gets a height of 36; rows 1 to 39 get 20
                // each.
                sheet1.rowHeight.Add(i == 0 ? 36 : 20);
            }
            sheet1.cells.Add(Cell(0, 0, "御見積書", 2, 16, 1));
            // Index 0 is the title because it was the first cell added; this makes it span all
            // four columns.
            sheet1.cells[0].columnSpan = 4;
            sheet1.cells[0].gradationStyle = 0x10 | 2;
            sheet1.cells[0].gradationColor1 = Color.White;
            sheet1.cells[0].gradationColor2 = Color.LightSteelBlue;
            string[] header = { "No.", "品名", "数量", "金額" };
            for (int column = 0; column < 4; column++)
            {
                CellInfo cell = Cell(1, column, header[column], 2, 0, 1);
                cell.pattern = 2;
                cell.patternForeColor = 22;
                cell.patternBackColor = 9;
                sheet1.cells.Add(cell);
                // Cells are added column by column: each header cell is followed by the 38 item
                // rows under it.
                for (int row = 2; row < 40; row++)
                {
                    // For row 2, column 0 shows "1", column 1 shows "品目 1", column 2 shows 2 × 3 ×
                    // 100 = 600 and column 3 shows 2 × 4 × 100 = 800. Column 1 takes alignH 1 and
                    // the others take 3. The last row, 39, takes border 6 instead of 7.
                    CellInfo item = Cell(row, column, column == 0 ? (row - 1).ToString() : column == 1 ? "品目 " + (row - 1) :
                        (row * (column + 1) * 100).ToString(), column == 1 ? 1 : 3, 0, row == 39 ? 6 : 7);
                    // Only the two numeric columns, 2 and 3, get text type 1.
                    item.textInfo[0].type = column >= 2 ? 1 : 0;
                    sheet1.cells.Add(item);
                }
            }

            // Sheet 2: landscape paper with shapes.
            ViewData sheet2 = document.AddSheet("図形");
            sheet2.orientation = 0;
            sheet2.columnWidth.AddRange(new double[] { 200, 200, 200 });
            sheet2.rowHeight.AddRange(new double[] { 30, 150, 150 });
            sheet2.cells.Add(Cell(0, 0, "図形の例", 1, 14, 2));
            // WPFDrawShape fills a closed shape with its gradient whenever gradationType is not 0,
            // so this rounded rectangle is shaded from light yellow to orange.
            sheet2.shapes.Add(new ShapeInfo { kind = ShapeKind.RoundRectangle, left = 20, top = 50, width = 160, height = 100,
                radius = 16, gradationType = 1, gradationColor1 = Color.LightYellow, gradationColor2 = Color.Orange });
            // The ellipse is turned 30 degrees about the centre of its box.
            sheet2.shapes.Add(new ShapeInfo { kind = ShapeKind.Ellipse, left = 220, top = 50, width = 160, height = 100,
                fillColor = Color.LightGreen, lineWeight = 25400, rotation = 30 });
            sheet2.shapes.Add(new ShapeInfo { kind = ShapeKind.Line, left = 420, top = 50, width = 160, height = 100,
                lineColor = Color.Red, lineWeight = 38100 });
            // WPFDrawShape builds this open arc from a point every 5 degrees: (360 - 180) / 5 + 1
            // = 37 points.
            sheet2.shapes.Add(new ShapeInfo { kind = ShapeKind.Arc, left = 20, top = 200, width = 160, height = 100,
                angleStart = 180, angleEnd = 360, lineColor = Color.Blue });

            // The document is assigned only after both sheets are filled.
            viewerControl.Document = document;
        }

        /// <summary>
        /// 1 つの文字列を持ち、4 辺に罫線を引いたセルを作ります。
        /// </summary>
        private static CellInfo Cell(int row, int column, string text, int alignH, double fontPoint, int border)
        {
            CellInfo cell = new CellInfo { row = row, column = column, alignH = alignH, alignV = 1 };
            cell.textInfo = new TextInfo[] { new TextInfo { text = text, fontPoint = fontPoint, fontStyle = fontPoint > 0 ? 1 : 0 } };
            for (int i = 0; i < 4; i++)
            {
                cell.borderStyle[i] = border;
                cell.borderColor[i] = 8;
            }
            return cell;
        }
    }
}
