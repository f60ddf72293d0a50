/*
 * Lays out and draws vertical text through WPF. TextOutR joins the TextInfo runs into one string
 * and splits it into columns at line feeds and, for some alignments, at a height limit. It
 * measures each printable character with GDI+ and then draws each one through drawingContext, with
 * the columns placed from right to left. It makes three passes over the same text (column
 * breaking, per-column measuring, drawing). Each pass resets and replays the same font state, so
 * '\x000c' run separators and charset switches fall on the same characters every time. GetOffset
 * nudges small kana and punctuation within the column, and GetAngle picks the characters that are
 * turned by 90 degrees.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using FontStyle = System.Drawing.FontStyle;
using Size = System.Drawing.Size;

namespace JalvoRia.VBReport8.WPF
{
    public partial class WPFDraw
    {
        // 文字描画
        public void TextOutR(TextInfo[] textInfo, int count, Rectangle org, Rectangle rc, int alcO97, int alcV, int alcK,
            int alcH, int fSFit, int sIdnt, Rectangle clip, int angle)
        {
            // フォントスタイルのビット
            const int FS_BOLD = 1;
            const int FS_ITALIC = 2;
            const int FS_STRIKEOUT = 4;
            const int FS_SUPERSCRIPT = 8;
            const int FS_SUBSCRIPT = 16;

            // フォント情報の引継
            string fontName = !string.IsNullOrEmpty(textInfo[0].fontName) ? textInfo[0].fontName : this.fontName;
            // Each font attribute of the first run falls back to the instance default when it is
            // empty or zero, so a zero style or underline in a TextInfo never switches off a
            // non-zero default.
            double fontPoint = textInfo[0].fontPoint != 0 ? textInfo[0].fontPoint : this.fontPoint;
            int fontStyle = textInfo[0].fontStyle != 0 ? textInfo[0].fontStyle : this.fontStyle;
            int fontULine = textInfo[0].fontULine != 0 ? textInfo[0].fontULine : this.fontULine;
            double fontSizeSave;
            // fontChange tracks whether the current character is wide (code U+0100 or above, or a
            // backslash). It also selects charset byte 128 instead of 0 for every Font built
            // below, and it starts true, so the first font uses 128.
            bool fontChange = true;
            // charsetChange flags that the font must be rebuilt before the next printable
            // character.
            bool charsetChange = false;

            // Only the bold, italic and strikeout bits map to GDI+ FontStyle. The superscript and
            // subscript bits only shrink the size to two thirds further down, and underline is
            // drawn separately from fontULine.
            var fontStyleSave = FontStyle.Regular;
            if ((fontStyle & FS_BOLD) != 0)
            {
                fontStyleSave |= FontStyle.Bold;
            }

            if ((fontStyle & FS_ITALIC) != 0)
            {
                fontStyleSave |= FontStyle.Italic;
            }

            if ((fontStyle & FS_STRIKEOUT) != 0)
            {
                fontStyleSave |= FontStyle.Strikeout;
            }

            // Pixel size is dpi times zoom percent times points over 72, truncated. For example,
            // 96 dpi, zoom 100 and 12 pt give 16 px, and any result below 1 is clamped to 1 when
            // the Font is built.
            int fsz = (int) (dpiX * pageZoom / 100 * fontPoint / 72);
            var font = new Font(fontName, fsz > 0 ? fsz : 1, fontStyleSave, GraphicsUnit.Pixel, fontChange ? (byte)128 : (byte)0);

            // 行の高さ、文字の幅の計測
            var mchr = new CharacterRange[1];
            // The ten digits are measured as one range and averaged, giving the half-width advance
            // nHMax and the row height nHeightMax. The 65536 layout box is large enough that the
            // sample never wraps.
            mchr[0] = new CharacterRange(0, 10);
            var sf = new StringFormat() { FormatFlags = StringFormatFlags.MeasureTrailingSpaces };
            sf.SetMeasurableCharacterRanges(mchr);
            var layoutRect = new RectangleF(0, 0, 65536, 65536);
            var region = graphics.MeasureCharacterRanges("0123456789", font, layoutRect, sf);
            var rect = region[0].GetBounds(graphics);
            region[0].Dispose();
            // hSz is reused below as the scratch size of each character being measured or drawn.
            var hSz = new Size((int)rect.Width / 10, (int)rect.Height);
            int nHMax = hSz.Width; // 半角幅
            int nHeightMax = hSz.Height; // 行の高さ

            // 文字情報の初期化
            int lineCount = 0; // 行数
            // These per-column tables are all indexed by column number. lineSt is the start offset
            // in the joined string, lineHAbr the character count, lineFRow the summed character
            // height, lineFAbr the column width, lineVAbr the gap count for distributed spacing,
            // lineCh the printable character count and lineBreak the hard-break marks.
            var lineSt = new List<int>();
            var lineCh = new List<int>();
            var lineHAbr = new List<int>();
            var lineFRow = new List<int>();
            var lineFAbr = new List<int>();
            var lineVAbr = new List<int>();
            var lineBreak = new List<int>();
            // lineZen holds, per column, the measured size of each printable character in order.
            // The drawing pass reads it back by position, so the passes must count printable
            // characters the same way.
            var lineZen = new List<List<Size>>();
            var textColor = Color.Black;
            // nLineSpc is the horizontal gap added between adjacent columns, derived from 6 * dpiX
            // * zoom / 100 through Tools.Round9.
            var nLineSpc = Tools.Round9(6 * dpiX * zoom / 100, 300);
            int nRowSize = 0; // 1行の長さ
            int nChrs = 0; // 半角文字数
            int n1stSpc = 0; // 振り分け位置
            bool nWordStart = true;
            bool nNG_Zen = false;
            char zchr;
            // Column 0 starts at offset 0 with empty counters; each later column is appended when
            // a break is taken.
            lineSt.Add(0);
            lineHAbr.Add(0);
            lineBreak.Add(0);
            lineFRow.Add(0);
            int nPrvMode = 0;
            int nHeightLen = 0;
            int nHBasePoint = 0;
            int nLen;
            int nZenCount;

            // The indent is sIdnt times the font height in pixels; for example, 12 pt at 96 dpi
            // and zoom 100 gives 16 px per unit. It only shortens the column height limit and does
            // not move the drawn text.
            int nSIdnt = 0;
            if (sIdnt != 0)
                nSIdnt = (int)(fontPoint * dpiY * zoom / 100 / 72) * sIdnt;

            // org.Height and org.Y act as bottom and top edges here, just as rc and clip treat
            // Width and Height as right and bottom coordinates. The span is rescaled by
            // Tools.Round5 of the page zoom and then by zoom before the indent is subtracted.
            int nTateLimit = (org.Height - org.Y) * 100 / Tools.Round5(pageZoom * 100, 96);
            nTateLimit = nTateLimit * zoom / 100 - nSIdnt;

            // キャラクタポインタ設定
            int pInfo = 0;
            // The runs are joined with '\x000c' between them, and each pass treats that character
            // as the signal to step pInfo to the next TextInfo and apply its non-zero font
            // settings. Only count entries are joined, while the separator handlers bound pInfo by
            // textInfo.Length.
            string pChr = textInfo[pInfo].text;
            for (pInfo = 1; pInfo < count; pInfo++)
            {
                pChr += '\x000c';
                pChr += textInfo[pInfo].text;
            }

            // The font is rebuilt from the zoom-based size, with superscript or subscript reduced
            // to two thirds (12 pt becomes 8 pt). The digit metrics measured above stay in use
            // until the first charset change remeasures them.
            fontSizeSave = fontPoint;
            if ((fontStyle & (FS_SUPERSCRIPT | FS_SUBSCRIPT)) != 0)
                fontSizeSave = fontSizeSave * 2 / 3;
            fontStyleSave = FontStyle.Regular;
            if ((fontStyle & FS_BOLD) != 0)
            {
                fontStyleSave |= FontStyle.Bold;
            }

            if ((fontStyle & FS_ITALIC) != 0)
            {
                fontStyleSave |= FontStyle.Italic;
            }

            if ((fontStyle & FS_STRIKEOUT) != 0)
            {
                fontStyleSave |= FontStyle.Strikeout;
            }

            font.Dispose();
            fsz = (int) (dpiX * zoom / 100 * fontSizeSave / 72);
            font = new Font(fontName, fsz > 0 ? fsz : 1, fontStyleSave, GraphicsUnit.Pixel, fontChange ? (byte)128 : (byte)0);
            // pInfo restarts at the first run for the column-breaking pass.
            pInfo = 0;

            int parsedPos;
            for (parsedPos = 0; parsedPos < pChr.Length; parsedPos++)
            // 文字情報のセット
            {
                // A size list is opened the first time a column index is reached, so lineZen has a
                // list for every column the scan visits.
                if (lineCount == lineZen.Count)
                {
                    lineZen.Add(new List<Size>());
                }

                zchr = pChr[parsedPos];
                switch (zchr)
                {
                    // 制御文字の判定
                    case '\x0002':
                    // Characters 2, 3, 4 and 13 take no space and get no size entry in this pass;
                    // the drawing pass gives '\x0003' its own meaning.
                    case '\x0003':
                    case '\x0004':
                    case '\x000d':
                        {
                            break;
                        }

                    // '\x0001' turns a zero or negative horizontal alignment into 3. Since alcH is
                    // the parameter itself, the change also affects the checkLimit test below and
                    // the column placement in the drawing pass.
                    case '\x0001':
                        {
                            alcH = alcH > 0 ? alcH : 3; // 各文字長調整
                            break;
                        }

                    // '\x000b' is followed by one data character, which is skipped here without a
                    // size entry; the drawing pass reads it as a palette index.
                    case '\x000b':
                        {
                            parsedPos += 1;
                            break;
                        }

                    case '\x000c':
                        {
                            // A separator with no further TextInfo left is ignored, and the
                            // current font carries on.
                            if (textInfo.Length <= pInfo + 1)
                                break;
                            charsetChange = true;
                            pInfo += 1;
                            // Only a non-empty name and non-zero values override, so settings
                            // accumulate from run to run instead of resetting.
                            if (!string.IsNullOrEmpty(textInfo[pInfo].fontName)) fontName = textInfo[pInfo].fontName;
                            if (textInfo[pInfo].fontPoint != 0) fontPoint = textInfo[pInfo].fontPoint;
                            if (textInfo[pInfo].fontStyle != 0) fontStyle = textInfo[pInfo].fontStyle;
                            if (textInfo[pInfo].fontULine != 0) fontULine = textInfo[pInfo].fontULine;
                            fontSizeSave = fontPoint;
                            if ((fontStyle & (FS_SUPERSCRIPT | FS_SUBSCRIPT)) != 0)
                                fontSizeSave = fontSizeSave * 2 / 3;
                            fontStyleSave = FontStyle.Regular;
                            if ((fontStyle & FS_BOLD) != 0)
                            {
                                fontStyleSave |= FontStyle.Bold;
                            }

                            if ((fontStyle & FS_ITALIC) != 0)
                            {
                                fontStyleSave |= FontStyle.Italic;
                            }

                            if ((fontStyle & FS_STRIKEOUT) != 0)
                            {
                                fontStyleSave |= FontStyle.Strikeout;
                            }

                            font.Dispose();
                            fsz = (int) (dpiX * zoom / 100 * fontSizeSave / 72);
                            font = new Font(fontName, fsz > 0 ? fsz : 1, fontStyleSave, GraphicsUnit.Pixel, fontChange ? (byte)128 : (byte)0);
                            break;
                        }

                    default:
                        {
                            // コードページ指定
                            if (zchr >= '\x0100' || zchr == '\\')
                            {
                                // Crossing between narrow characters and wide ones (code U+0100 or
                                // above, or a backslash) raises charsetChange, because the font's
                                // charset byte follows fontChange. For example, "ab漢" rebuilds
                                // once at 'a' and again at '漢'.
                                if (!fontChange)
                                    charsetChange = true;
                                fontChange = true;
                            }
                            else
                            {
                                if (fontChange)
                                    charsetChange = true;
                                fontChange = false;
                            }

                            // On a switch the font is rebuilt and the digit sample remeasured, so
                            // wrapping continues with metrics of the new charset.
                            if (charsetChange)
                            {
                                charsetChange = false;
                                fontSizeSave = fontPoint;
                                if ((fontStyle & (FS_SUPERSCRIPT | FS_SUBSCRIPT)) != 0)
                                    fontSizeSave = fontSizeSave * 2 / 3;
                                fontStyleSave = FontStyle.Regular;
                                if ((fontStyle & FS_BOLD) != 0)
                                {
                                    fontStyleSave |= FontStyle.Bold;
                                }

                                if ((fontStyle & FS_ITALIC) != 0)
                                {
                                    fontStyleSave |= FontStyle.Italic;
                                }

                                if ((fontStyle & FS_STRIKEOUT) != 0)
                                {
                                    fontStyleSave |= FontStyle.Strikeout;
                                }

                                font.Dispose();
                                fsz = (int) (dpiX * zoom / 100 * fontSizeSave / 72);
                                font = new Font(fontName, fsz > 0 ? fsz : 1, fontStyleSave, GraphicsUnit.Pixel, fontChange ? (byte)128 : (byte)0);
                                mchr[0] = new CharacterRange(0, 10);
                                sf.SetMeasurableCharacterRanges(mchr);
                                region = graphics.MeasureCharacterRanges("0123456789", font, layoutRect, sf);
                                rect = region[0].GetBounds(graphics);
                                region[0].Dispose();
                                nHMax = (int) rect.Width / 10;
                                nHeightMax = (int) rect.Height;
                            }

                            // 全角判定
                            int zlen = zchr < 0x100 ? 0 : 1;
                            // zenJ marks a full-width character by code alone, so a backslash
                            // counts as narrow for wrapping even though it switches to the wide
                            // charset.
                            bool zenJ = zlen != 0;
                            int nCharLen = 1;

                            // 文字サイズ計測
                            if (zchr >= '0' && zchr <= '9')
                            {
                                // Digits reuse the averaged digit metrics. Any other character is
                                // measured on its own, a surrogate pair together with nCharLen 2,
                                // and a zero width or height falls back to the digit metrics.
                                hSz.Width = nHMax;
                                hSz.Height = nHeightMax;
                            }
                            else
                            {
                                string chars = zchr.ToString();
                                if (Char.IsSurrogate(zchr)) 
                                {
                                    chars = pChr.Substring(parsedPos, 2);
                                    nCharLen = 2;
                                }
                                mchr[0] = new CharacterRange(0, chars.Length);
                                sf.SetMeasurableCharacterRanges(mchr);
                                region = graphics.MeasureCharacterRanges(chars, font, layoutRect, sf);
                                rect = region[0].GetBounds(graphics);
                                region[0].Dispose();
                                hSz.Width = (int)rect.Width != 0 ? (int) rect.Width : nHMax;
                                hSz.Height = (int)rect.Height != 0 ? (int) rect.Height : nHeightMax;
                            }

                            // Heights get 10 percent extra spacing; for example, 20 becomes 22.
                            hSz.Height = hSz.Height * 11 / 10;

                            // 1行の長さに達した判定
                            nRowSize += hSz.Width;
                            // 改行判定
                            bool nRowOver = false;
                            bool checkLimit;
                            // Columns are broken by height only for alcH 5 or 7, or when alcV is 3
                            // or 4, or when alcK is non-zero. Otherwise only a line feed starts a
                            // new column.
                            switch (alcH)
                            {
                                case 5:
                                case 7:
                                    {
                                        checkLimit = true;
                                        break;
                                    }

                                default:
                                    {
                                        checkLimit = alcV == 3 || alcV == 4 || alcK != 0;
                                        break;
                                    }
                            }

                            // The test uses >=, so a character that would exactly reach nTateLimit
                            // already moves to the next column.
                            if (checkLimit && (nHeightLen + hSz.Height) >= nTateLimit)
                                nRowOver = true;
                            if (zchr == '\n') // 改行の場合
                                nRowOver = true;
                            // The non-short-circuit & operators evaluate every operand. A break is
                            // taken only once the column holds a character, and an ASCII or
                            // ideographic space that overflows stays in the current column instead
                            // of opening the next one.
                            if (nWordStart == false & nRowOver & zchr != ' ' & zchr != '　' )
                            {
                                // ワードラップ処理
                                if (zchr == '\n')
                                {
                                    // For a line feed the break point moves past it, so the '\n'
                                    // ends the current column's text. A 1 is appended to
                                    // lineBreak, which the alcV 3 spacing in the drawing pass
                                    // checks.
                                    lineBreak.Add(1);
                                    parsedPos++;
                                    n1stSpc = parsedPos;
                                }
                                else if (pChr[n1stSpc] == '\x000c' && pInfo > 0)
                                {
                                    // When the break point lands on a run separator, pInfo steps
                                    // back one, so the separator is applied again when the next
                                    // column is rescanned from there.
                                    pInfo--;
                                }
                                
                                // When the overflowing character is full-width and a break
                                // candidate is already fixed, the break moves to just before it.
                                // Everything already placed, including a half-width word after the
                                // last space, then stays in the current column.
                                if (zenJ)
                                {
                                    if (nNG_Zen)
                                    {
                                        // 前の文字が半角文字数以上の長さを持つ文字なら直前で改行に追い込む
                                        n1stSpc = parsedPos;
                                    }
                                }

                                // The finished column takes the text up to the break point. The
                                // scan restarts there, so characters after the break point are
                                // measured again for the new column.
                                lineHAbr[lineCount] = n1stSpc - lineSt[lineCount];
                                parsedPos = n1stSpc;
                                lineCount++; // 次の行へ
                                lineSt.Add(parsedPos); // 次の行の開始位置
                                lineHAbr.Add(0);
                                lineBreak.Add(0);
                                lineFRow.Add(0);
                                nHeightLen = 0;
                                // Step back one because the loop's increment brings parsedPos back
                                // to the break point.
                                parsedPos -= 1;
                                nWordStart = true;
                                nNG_Zen = false;
                            }
                            else
                            {
                                // ワードラップ用文字情報取得
                                if (zenJ == false)
                                {
                                    // For half-width text the break point follows each character
                                    // until a space is seen after at least one character. From
                                    // then on it moves only past later spaces, so words wrap at
                                    // the last space. For example, in "ab cd" an overflow at 'd'
                                    // breaks after the space, before 'c'.
                                    if (zchr == ' ')
                                    {
                                        if (nChrs != 0)
                                            nNG_Zen = true;
                                        n1stSpc = parsedPos + nCharLen;
                                    }
                                    else
                                    {
                                        nChrs++;
                                    }

                                    if (nNG_Zen == false)
                                        n1stSpc = parsedPos + nCharLen;
                                }
                                else
                                {
                                    // Each full-width character is its own break candidate, so the
                                    // break point sits right after it.
                                    nNG_Zen = true;
                                    n1stSpc = parsedPos + nCharLen;
                                }

                                // Pass-one widths are a running maximum per column; the measuring
                                // pass below resets lineFAbr and recomputes it.
                                if (lineFAbr.Count <= lineCount)
                                {
                                    lineFAbr.Add(hSz.Width);
                                }
                                else if (lineFAbr[lineCount] < hSz.Width)
                                {
                                    lineFAbr[lineCount] = hSz.Width;
                                }

                                // The padded size is stored in order, and nHeightLen sums the
                                // heights for the limit check.
                                lineZen[lineCount].Add(hSz);

                                nHeightLen += hSz.Height;

                                // A line feed met at the start of a column is recorded here and
                                // then stepped back over. The next iteration reads it again with
                                // nWordStart false and takes the break branch.
                                if (zchr == '\n')
                                    parsedPos--;

                                // Skips the low surrogate of a pair that was measured together.
                                parsedPos += (nCharLen - 1);
                                nWordStart = false;
                            }
                        }

                        break;
                }
            }

            // The last column runs to the end of the string; lineCount then holds the number of
            // columns.
            lineHAbr[lineCount] = parsedPos - lineSt[lineCount];
            lineCount += 1;

            // 再び初期化
            fontChange = true;
            // The same starting font state is replayed, with charsetChange set so the first
            // printable character builds a fresh font.
            charsetChange = true;
            fontName = this.fontName;
            fontPoint = this.fontPoint;
            fontStyle = this.fontStyle;
            fontULine = this.fontULine;
            pInfo = 0;
            if (!string.IsNullOrEmpty(textInfo[pInfo].fontName))
            {
                fontName = textInfo[pInfo].fontName;
            }

            if (textInfo[pInfo].fontPoint != 0)
            {
                fontPoint = textInfo[pInfo].fontPoint;
            }

            if (textInfo[pInfo].fontStyle != 0)
            {
                fontStyle = textInfo[pInfo].fontStyle;
            }

            if (textInfo[pInfo].fontULine != 0)
            {
                fontULine = textInfo[pInfo].fontULine;
            }

            // wSz keeps the width of "■" in the current font and is reused for every character
            // until the next rebuild.
            int wSz = 0;
            // 文字サイズ計測
            for (int lineNum = 0; lineNum < lineCount; lineNum++)
            {
                // Each column's tables are zeroed before they are summed, overwriting any pass-one
                // values.
                string ocs = pChr.Substring(lineSt[lineNum], lineHAbr[lineNum]);
                if (lineFRow.Count <= lineNum)
                    lineFRow.Add(0);
                else
                    lineFRow[lineNum] = 0;
                if (lineFAbr.Count <= lineNum)
                    lineFAbr.Add(0);
                else
                    lineFAbr[lineNum] = 0;
                if (lineVAbr.Count <= lineNum)
                    lineVAbr.Add(0);
                else
                    lineVAbr[lineNum] = 0;
                if (lineCh.Count <= lineNum)
                    lineCh.Add(0);
                else
                    lineCh[lineNum] = 0;

                if(ocs.Length > 0)
                {
                    nPrvMode = 0;
                    nZenCount = 0;
                    // The loop walks lineHAbr characters but stops early if the substring is
                    // shorter.
                    for (nLen = 0; nLen < lineHAbr[lineNum]; nLen++)
                    {
                        if (nLen >= ocs.Length)
                            break;
                        zchr = ocs[nLen];
                        switch (zchr)
                        {
                            // 制御文字判定
                            case '\x0001':

                            case '\x0002':

                            case '\x0003':

                            case '\x0004':

                            case '\x000d':
                                {
                                    break;
                                }

                            case '\x000c':
                                {
                                    if (textInfo.Length <= pInfo + 1)
                                        break;
                                    charsetChange = true;
                                    pInfo += 1;
                                    if (!string.IsNullOrEmpty(textInfo[pInfo].fontName))
                                        fontName = textInfo[pInfo].fontName;
                                    if (textInfo[pInfo].fontPoint != 0)
                                        fontPoint = textInfo[pInfo].fontPoint;
                                    if (textInfo[pInfo].fontStyle != 0)
                                        fontStyle = textInfo[pInfo].fontStyle;
                                    if (textInfo[pInfo].fontULine != 0)
                                        fontULine = textInfo[pInfo].fontULine;

                                    // The colour comes from the run's own textColor when set,
                                    // otherwise from the document palette by fontColor; it is
                                    // reset again before drawing starts.
                                    if (textInfo[pInfo].textColor != Color.Empty)
                                    {
                                        textColor = textInfo[pInfo].textColor;
                                    }
                                    else
                                        textColor = document.GetPalette(textInfo[pInfo].fontColor);
                                    break;
                                }

                            // The data character after '\x000b' is skipped, as in the first pass.
                            case '\x000b':
                                {
                                    nLen += 1;

                                    break;
                                }

                            default:
                                {
                                    // 半角全角判定
                                    if (zchr >= '\x0100' || zchr == '\\')
                                    {
                                        if (!fontChange)
                                            charsetChange = true;
                                        fontChange = true;
                                    }
                                    else
                                    {
                                        if (fontChange)
                                            charsetChange = true;
                                        fontChange = false;
                                    }

                                    // GetAngle returns 90 for brackets and similar marks, and a
                                    // change of angle between characters also forces a font
                                    // rebuild. The angle parameter only seeds the first
                                    // comparison.
                                    if (angle != this.GetAngle(zchr.ToString()))
                                    {
                                        angle = this.GetAngle(zchr.ToString());
                                        charsetChange = true;
                                    }

                                    if (charsetChange)
                                    {
                                        charsetChange = false;
                                        fontSizeSave = fontPoint;
                                        if ((fontStyle & (FS_SUPERSCRIPT | FS_SUBSCRIPT)) != 0)
                                            fontSizeSave = fontSizeSave * 2 / 3;
                                        fontStyleSave = FontStyle.Regular;
                                        if ((fontStyle & FS_BOLD) != 0)
                                        {
                                            fontStyleSave |= FontStyle.Bold;
                                        }

                                        if ((fontStyle & FS_ITALIC) != 0)
                                        {
                                            fontStyleSave |= FontStyle.Italic;
                                        }

                                        if ((fontStyle & FS_STRIKEOUT) != 0)
                                        {
                                            fontStyleSave |= FontStyle.Strikeout;
                                        }

                                        font.Dispose();
                                        fsz = (int) (dpiX * zoom / 100 * fontSizeSave / 72);
                                        font = new Font(fontName, fsz > 0 ? fsz : 1, fontStyleSave, GraphicsUnit.Pixel, fontChange ? (byte)128 : (byte)0);

                                        // The width of "■" serves as the column width. Half its
                                        // left bearing (rect.X / 2) becomes nHBasePoint, which
                                        // shifts every column left in the drawing pass.
                                        mchr[0] = new CharacterRange(0, 1);
                                        sf.SetMeasurableCharacterRanges(mchr);
                                        region = graphics.MeasureCharacterRanges("■", font, layoutRect, sf);
                                        rect = region[0].GetBounds(graphics);
                                        region[0].Dispose();
                                        wSz = (int) rect.Width;
                                        nHBasePoint = (int) (rect.X / 2f);
                                    }

                                    // 文字サイズ代入
                                    var list = lineZen[lineNum];
                                    // When the first pass left no size for this character, such as
                                    // a line feed that ended the column, the most recently
                                    // measured rect is appended so that every printable character
                                    // has an entry.
                                    if (list.Count <= nZenCount)
                                        list.Add(new Size((int)rect.Width, (int) rect.Height));
                                    
                                    hSz = list[nZenCount];
                                    // Line feeds take a size slot but do not count toward the
                                    // column height.
                                    if (zchr != '\n')
                                        lineFRow[lineNum] = lineFRow[lineNum] + hSz.Height;
                                    // The column width is the widest "■" among the fonts used in
                                    // that column.
                                    if (lineFAbr[lineNum] < wSz)
                                        lineFAbr[lineNum] = wSz;
                                    
                                    // 均等割付用の文字間数
                                    int nCharLen = 1;
                                    // nCharLen is always 1 here, so the test reduces to counting
                                    // characters above U+0100 that are not at position 0 of the
                                    // column. For example, "一二三" gives lineVAbr 2 and lineCh 3;
                                    // U+0100 itself is not counted because the comparison is
                                    // strict.
                                    if (nLen != 0 && zchr > '\x0100')
                                        nPrvMode = 2;
                                    lineCh[lineNum] = lineCh[lineNum] + 1;

                                    if (nPrvMode == 1 && nCharLen == 2
                                        || nPrvMode == 2 && nCharLen == 2
                                        || nPrvMode == 2 && nCharLen == 1)
                                        lineVAbr[lineNum] = lineVAbr[lineNum] + 1;
                                    nPrvMode = nCharLen;
                                    nLen += (nCharLen - 1);
                                    nZenCount++;
                                }

                                break;
                        }
                    }
                }
            }

            int x;
            int y = 0;
            int nWidthSum = 0;
            // nWidthSum is the full block width: all column widths plus one gap between each pair.
            // For example, three columns of 20 with a gap of 6 give 72.
            for (x = 0; x < lineCount; x++)
                nWidthSum += lineFAbr[x];
            if (lineCount > 1)
                nWidthSum += nLineSpc * (lineCount - 1);
            // State is replayed once more for drawing, now including the first run's colour.
            fontChange = true;
            charsetChange = true;
            fontName = this.fontName;
            fontPoint = this.fontPoint;
            fontStyle = this.fontStyle;
            fontULine = this.fontULine;
            pInfo = 0;
            if (!string.IsNullOrEmpty(textInfo[pInfo].fontName))
            {
                fontName = textInfo[pInfo].fontName;
            }

            if (textInfo[pInfo].fontPoint != 0)
            {
                fontPoint = textInfo[pInfo].fontPoint;
            }

            if (textInfo[pInfo].fontStyle != 0)
            {
                fontStyle = textInfo[pInfo].fontStyle;
            }

            if (textInfo[pInfo].fontULine != 0)
            {
                fontULine = textInfo[pInfo].fontULine;
            }

            if (textInfo[pInfo].textColor != Color.Empty)
            {
                textColor = textInfo[pInfo].textColor;
            }
            else
                textColor = document.GetPalette(textInfo[pInfo].fontColor);

            // 文字描画
            const int TBLLIMIT = 1000;
            // nResLimit is a scale in thousandths applied to heights, widths and the drawing font
            // size; it stays 1000 unless shrink-to-fit applies.
            int nResLimit = TBLLIMIT;
            // 行内の最大文字数をとり、その倍率を求める
            if (fSFit != 0)
            {
                // With fSFit set, the tallest column is compared with the limit. For example, a
                // limit of 500 and a column of 800 give 625, shrinking everything to 62.5 percent.
                int nMaxRow = 0;
                for (parsedPos = 0; parsedPos < lineCount; parsedPos++)
                {
                    if (nMaxRow < lineFRow[parsedPos])
                        nMaxRow = lineFRow[parsedPos];
                }

                // The scale only ever drops below 1000, so short text is never enlarged.
                if (nTateLimit < nMaxRow)
                {
                    charsetChange = true;
                    nResLimit = nTateLimit * TBLLIMIT / nMaxRow;
                }
            }

            for (parsedPos = 0; parsedPos < lineCount; parsedPos++)
            {
                string ocs = pChr.Substring(lineSt[parsedPos], lineHAbr[parsedPos]);
                if (parsedPos > 0)
                    y += lineFRow[parsedPos - 1] * nResLimit / TBLLIMIT + Tools.Round9(5 * dpiY * zoom / 100, 300);
                if(ocs.Length > 0)
                {
                    // nHeightSzx is this column's height after scaling.
                    int nHeightSzx = lineFRow[parsedPos] * nResLimit / TBLLIMIT;

                    // 横位置計算
                    x = rc.X - nHBasePoint;
                    // x starts at rc.X less the bearing offset, and each case adds the widths and
                    // gaps of all later columns, so column 0 sits furthest right. With three
                    // columns of 20 and a gap of 6, column 0 moves 52, column 1 moves 26 and
                    // column 2 stays put.
                    switch (alcH)
                    {
                        case 1:
                            {
                                for (nZenCount = parsedPos + 1; nZenCount < lineCount; nZenCount++)
                                    x += lineFAbr[nZenCount] + nLineSpc;
                                break;
                            }

                        // Alignments 0 and 2 centre the block in the span from rc.X to rc.Width,
                        // which is treated as the right edge.
                        case 0:
                        case 2:
                            {
                                x += (rc.Width - rc.X - nWidthSum) / 2; // センタリング
                                for (nZenCount = parsedPos + 1; nZenCount < lineCount; nZenCount++)
                                    x += lineFAbr[nZenCount] + nLineSpc;
                                break;
                            }

                        // Right alignment places the block so it ends at rc.Width, measuring from
                        // there instead of from rc.X.
                        case 3:
                            {
                                x = rc.Width - nWidthSum - nHBasePoint; // 右詰め
                                for (nZenCount = parsedPos + 1; nZenCount < lineCount; nZenCount++)
                                    x += lineFAbr[nZenCount] + nLineSpc;
                                break;
                            }

                        // With several columns, the spare space rc.Width - rc.X - nWidthSum is
                        // spread between them: column i gets spare * (lineCount - i - 1) /
                        // (lineCount - 1). For a spare of 90 and four columns this adds 90, 60, 30
                        // and 0, so the block fills the whole width.
                        case 5:
                            {
                                if (lineCount == 1)
                                {
                                    x = rc.Width - nWidthSum - nHBasePoint; // 右詰め
                                    for (nZenCount = parsedPos + 1; nZenCount < lineCount; nZenCount++)
                                        x += lineFAbr[nZenCount] + nLineSpc;
                                }
                                else
                                {
                                    for (nZenCount = parsedPos + 1; nZenCount < lineCount; nZenCount++)
                                        x += lineFAbr[nZenCount] + nLineSpc; // 行詰め
                                    x += (rc.Width - rc.X - nWidthSum) * (lineCount - parsedPos - 1) / (lineCount > 1 ? lineCount - 1 : 1);
                                }

                                break;
                            }

                        // Same as 5, except that a single column is centred instead of
                        // right-aligned.
                        case 7:
                            {
                                if (lineCount == 1)
                                {
                                    x += (rc.Width - rc.X - nWidthSum) / 2; // センタリング
                                    for (nZenCount = parsedPos + 1; nZenCount < lineCount; nZenCount++)
                                        x += lineFAbr[nZenCount] + nLineSpc;
                                }
                                else
                                {
                                    for (nZenCount = parsedPos + 1; nZenCount < lineCount; nZenCount++)
                                        x += lineFAbr[nZenCount] + nLineSpc; // 行詰め
                                    x += (rc.Width - rc.X - nWidthSum) * (lineCount - parsedPos - 1) / (lineCount > 1 ? lineCount - 1 : 1);
                                }

                                break;
                            }
                    }

                    // 縦位置計算
                    y = rc.Y;
                    // y restarts at rc.Y for every column. Case 1 centres by the scaled column
                    // height, case 2 puts the unscaled column bottom at rc.Height, case 4 centres
                    // only a column holding one character, and 0 or 3 leave the column at the top.
                    switch (alcV)
                    {
                        case 1:
                            {
                                y += (rc.Height - rc.Y - nHeightSzx) / 2; // センタリング
                                break;
                            }

                        case 2:
                            {
                                y = rc.Height - lineFRow[parsedPos]; // 下詰め
                                break;
                            }

                        case 4:
                            {
                                if (lineCh[parsedPos] == 1)
                                    y += (rc.Height - rc.Y - lineFRow[parsedPos]) / 2; // センタリング
                                break;
                            }

                        case 0:
                            {
                                // 上詰め
                                break;
                            }
                    }

                    // '\x0003' sets CompCtrlCode so the next printable character is not drawn,
                    // although its height still advances y; the flag clears after that character.
                    bool CompCtrlCode = false;
                    // 描画
                    int letterx = 0;
                    int lettery = 0;

                    System.Windows.Point[] linePoints = new System.Windows.Point[2];
                    // Int32.MaxValue marks that no underline segment has started in this column
                    // yet.
                    linePoints[0].X = linePoints[0].Y = linePoints[1].X = linePoints[1].Y = Int32.MaxValue;
                    // wFSzx is passed to PolylineEx and doubled for fontULine 2.
                    int wFSzx = lineFAbr[parsedPos] * 110;

                    nZenCount = 0;
                    for (nLen = 0; nLen < lineHAbr[parsedPos]; nLen++)
                    {
                        if (nLen >= ocs.Length)
                            break;
                        zchr = ocs[nLen];
                        switch (zchr)
                        {
                            case '\x0001':
                                {
                                    break;
                                }

                            case '\x0002':
                            case '\x0004':
                                {
                                    break;
                                }

                            case '\x000d':
                                {
                                    break;
                                }

                            case '\x0003':
                                {
                                    CompCtrlCode = true;
                                    break;
                                }

                            // The character after '\x000b' is read as a palette index and then
                            // skipped. Any exception from GetPalette is swallowed, and the colour
                            // stays as it was.
                            case '\x000b':
                                {
                                    if (ocs.Length > nLen + 1)
                                    {
                                        try
                                        {
                                            textColor = document.GetPalette(ocs[nLen + 1]);
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    nLen += 1;
                                    break;
                                }

                            // Applies the next run's settings and colour; the font itself is
                            // rebuilt at the next printable character because charsetChange is
                            // set.
                            case '\x000c':
                                {
                                    if (textInfo.Length <= pInfo + 1)
                                        break;
                                    charsetChange = true;
                                    pInfo += 1;
                                    if (!string.IsNullOrEmpty(textInfo[pInfo].fontName))
                                        fontName = textInfo[pInfo].fontName;
                                    if (textInfo[pInfo].fontPoint != 0)
                                        fontPoint = textInfo[pInfo].fontPoint;
                                    if (textInfo[pInfo].fontStyle != 0)
                                        fontStyle = textInfo[pInfo].fontStyle;
                                    if (textInfo[pInfo].fontULine != 0)
                                        fontULine = textInfo[pInfo].fontULine;
                                    if (textInfo[pInfo].textColor != Color.Empty)
                                    {
                                        textColor = textInfo[pInfo].textColor;
                                    }
                                    else
                                        textColor = document.GetPalette(textInfo[pInfo].fontColor);
                                    break;
                                }

                            default:
                                {
                                    // Uses the same narrow/wide and angle tests as the measuring
                                    // pass, so fonts are rebuilt at the same characters.
                                    if (zchr >= '\x0100' || zchr == '\\')
                                    {
                                        // 半角全角判別
                                        if (!fontChange)
                                            charsetChange = true;
                                        fontChange = true;
                                    }
                                    else
                                    {
                                        if (fontChange)
                                            charsetChange = true;
                                        fontChange = false;
                                    }

                                    if (angle != this.GetAngle(zchr.ToString()))
                                    {
                                        angle = this.GetAngle(zchr.ToString());
                                        charsetChange = true;
                                    }

                                    if (charsetChange)
                                    {
                                        charsetChange = false;
                                        fontSizeSave = fontPoint;
                                        if ((fontStyle & (FS_SUPERSCRIPT | FS_SUBSCRIPT)) != 0)
                                            fontSizeSave = fontSizeSave * 2 / 3;

                                        fontStyleSave = FontStyle.Regular;
                                        if ((fontStyle & FS_BOLD) != 0)
                                        {
                                            fontStyleSave |= FontStyle.Bold;
                                        }

                                        if ((fontStyle & FS_ITALIC) != 0)
                                        {
                                            fontStyleSave |= FontStyle.Italic;
                                        }

                                        if ((fontStyle & FS_STRIKEOUT) != 0)
                                        {
                                            fontStyleSave |= FontStyle.Strikeout;
                                        }

                                        font.Dispose();
                                        // The drawing font uses dpiY and is scaled by nResLimit;
                                        // for example, 16 px at a scale of 625 becomes 10 px.
                                        fsz = (int) (dpiY * zoom / 100 * fontSizeSave / 72 * nResLimit / TBLLIMIT);
                                        font = new Font(fontName, fsz > 0 ? fsz : 1, fontStyleSave, GraphicsUnit.Pixel, fontChange ? (byte)128 : (byte)0);
                                    }

                                    int nCharLen = 1;
                                    var szList = lineZen[parsedPos];
                                    // nZenCount indexes the sizes recorded for this column in
                                    // printable-character order.
                                    var szzen= szList[nZenCount];
                                    hSz.Width = szzen.Width * nResLimit / TBLLIMIT;
                                    hSz.Height = szzen.Height * nResLimit / TBLLIMIT;

                                    // 描画
                                    if (!CompCtrlCode)
                                    {
                                        // 半角の場合は半角位置にずらす
                                        int nCompX = (lineFAbr[parsedPos] - szzen.Width) / 2 * nResLimit / TBLLIMIT;
                                        // A glyph narrower than the column is centred in it, for
                                        // example 6 for a column of 24 and a glyph of 12 before
                                        // scaling. GetOffset adds its shift for small kana and
                                        // punctuation and also supplies the vertical shift.
                                        nCompX += GetOffset(zchr.ToString(), hSz).Width;
                                        var nCompY = GetOffset(zchr.ToString(), hSz).Height;

                                        // A glyph turned 90 degrees clockwise about its origin
                                        // extends to the left, so the horizontal offset is
                                        // replaced by 1.05 times its height to bring it back into
                                        // the column.
                                        if (angle != 0)
                                        {
                                            // 角度指定がある場合は高さを1.05倍する
                                            nCompX = hSz.Height * 105 / 100;
                                        }

                                        letterx = x + nCompX;
                                        lettery = y + nCompY;
                                        int setx = 0;
                                        int sety = 0;

                                        // A high surrogate takes the pair, and nLen skips the low
                                        // one.
                                        string monoStr = ocs.Substring(nLen, 1);
                                        if (Char.IsSurrogate(zchr))
                                        {
                                            monoStr = ocs.Substring(nLen++, 2);
                                        }

                                        // weigth and style
                                        FontWeight font_weight = FontWeights.Normal;
                                        System.Windows.FontStyle font_style = FontStyles.Normal;
                                        if ((fontStyle & FS_BOLD) != 0) {
                                            font_weight = FontWeights.Bold;
                                        }
                                        if ((fontStyle & FS_ITALIC) != 0) {
                                           
                                            font_style = FontStyles.Italic;
                                        }
                                        // clip
                                        System.Windows.Rect _clip = new System.Windows.Rect(clip.X, clip.Y, (clip.Width - clip.X) + 1, (clip.Height - clip.Y) + 1);
                                        // The clip rectangle is built from inclusive right and
                                        // bottom edge coordinates, hence the + 1. The typeface
                                        // lists EUDC after the font name as a fallback family, and
                                        // the GDI+ font's pixel size becomes the WPF em size.
                                        System.Windows.Media.FormattedText formatted_text = new System.Windows.Media.FormattedText(
                                            monoStr,
                                            new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentCulture.LCID),
                                            System.Windows.FlowDirection.LeftToRight,
                                            new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily(font.Name + ", EUDC"), font_style, font_weight, FontStretches.Normal),
                                            font.Size,
                                            // color
                                            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(textColor.A, textColor.R, textColor.G, textColor.B)));
                                                                   
                                        // Clip, translation and optional rotation are pushed in
                                        // that order and popped in reverse; the two or three Pop
                                        // calls must match the pushes.
                                        drawingContext.PushClip(new System.Windows.Media.RectangleGeometry(_clip));
                                        drawingContext.PushTransform(new System.Windows.Media.TranslateTransform(letterx + setx, lettery + sety));

                                        if (angle != 0)
                                        {
                                            drawingContext.PushTransform(new System.Windows.Media.RotateTransform(angle));
                                        }

                                        var point = new System.Windows.Point(0, 0);
                                        drawingContext.DrawText(formatted_text, point);

                                        if (angle != 0)
                                        {
                                            drawingContext.Pop();
                                        }
                                        
                                        drawingContext.Pop();
                                        drawingContext.Pop();

                                        // Underline is drawn as a vertical segment at the column's
                                        // right edge (x plus the scaled width), from the top of
                                        // each character to its scaled bottom. Each segment starts
                                        // where the previous one ended.
                                        if (fontULine != 0)
                                        {
                                            if (linePoints[0].X == Int32.MaxValue)
                                                linePoints[0] = new System.Windows.Point(x + lineFAbr[parsedPos] * nResLimit / TBLLIMIT, y);
                                            linePoints[1] = new System.Windows.Point(linePoints[0].X, y + hSz.Height);
                                            // fontULine 2 passes a doubled wFSzx and 0x21 to
                                            // PolylineEx; any other non-zero value passes wFSzx
                                            // and 1.
                                            if (fontULine == 2)
                                            {
                                                PolylineEx(linePoints, 2, wFSzx * 2, 0x21, textColor, Color.White, null);
                                            }
                                            else
                                            {
                                                PolylineEx(linePoints, 2, wFSzx, 1, textColor, Color.White, null);
                                            }

                                            linePoints[0] = linePoints[1];
                                        }
                                    }

                                    nZenCount++;
                                    // y always advances by the scaled height, so a character
                                    // hidden by '\x0003' still takes its place.
                                    y += hSz.Height;
                                    nLen += nCharLen - 1;

                                    // Distributed spacing adds spare / lineVAbr after every wide
                                    // or surrogate character; for example, a spare of 60 over 3
                                    // gaps adds 20 each time. Case 3 skips the last column and
                                    // columns flagged in lineBreak.
                                    switch (alcV)
                                    {
                                        case 3:
                                            {
                                                if (nCharLen == 2 | zchr >= '\x0100')
                                                {
                                                    if (parsedPos != lineCount - 1 && lineBreak[parsedPos] == 0)
                                                        y += (rc.Height - rc.Y - nHeightSzx) / (lineVAbr[parsedPos] <= 0 ? 1 : lineVAbr[parsedPos]);
                                                }

                                                break;
                                            }

                                        case 4:
                                            {
                                                if (nCharLen == 2 | zchr >= '\x0100')
                                                    y += (rc.Height - rc.Y - nHeightSzx) / (lineVAbr[parsedPos] <= 0 ? 1 : lineVAbr[parsedPos]);
                                                break;
                                            }
                                    }

                                    CompCtrlCode = false;
                                }

                                break;
                        }
                    }
                }
            }

            // Releases the last font and the StringFormat; each measured Region was disposed right
            // after use.
            font.Dispose();
            sf.Dispose();
        }

        /// <summary>
        /// Returns a shift within the column, looking only at the first character of s. '。' and '、'
        /// move right by two thirds of the width and up by half the height, giving (16, -11) for a
        /// 24 by 22 size. The listed small kana move right and up by one seventh, giving (3, -3)
        /// for the same size. Any other character gets no shift.
        /// </summary>
        private Size GetOffset(string s, Size size)
        {
            if (s[0] == '。' || s[0] == '、')
            {
                return new Size(size.Width * 2 / 3, -size.Height / 2);
            }
            if (s[0] == 'ぁ' || s[0] == 'ぃ' || s[0] == 'ぅ' || s[0] == 'ぇ' ||
                s[0] == 'ぉ' || s[0] == 'ゃ' || s[0] == 'ゅ' || s[0] == 'ょ' ||
                s[0] == 'っ' || s[0] == 'ァ' || s[0] == 'ィ' || s[0] == 'ゥ' ||
                s[0] == 'ェ' || s[0] == 'ォ' || s[0] == 'ャ' || s[0] == 'ュ' ||
                s[0] == 'ョ' || s[0] == 'ッ'
               )
            {
                return new Size(size.Width / 7, -size.Height / 7);
            }

            return new Size(0, 0);
        }

        /// <summary>
        /// Returns 90 when the first character of s is one of the listed full-width or half-width
        /// brackets, dashes, long marks or similar line-like marks, and the drawing pass then
        /// rotates it. Any other character gets 0.
        /// </summary>
        private int GetAngle(string s)
        {
            // カッコ類
            if (s[0] == '\uFF08' || s[0] == '\uFF09' || s[0] == '\uFF5C' || s[0] == '\u300C'
                || s[0] == '\u300D' || s[0] == '\u300E' || s[0] == '\u300F' || s[0] == '\uFF5B'
                || s[0] == '\uFF5D' || s[0] == '\uFF3B' || s[0] == '\uFF3D' || s[0] == '\u3014'
                || s[0] == '\u3015' || s[0] == '\u3008' || s[0] == '\u3009' || s[0] == '\u300A'
                || s[0] == '\u300B' || s[0] == '\u3010' || s[0] == '\u3011' || s[0] == '\uFF5E'
                || s[0] == '\uFF1D' || s[0] == '\u30FC' || s[0] == '\u2015' || s[0] == '\u2010'
                || s[0] == '\uFF3F' || s[0] == '\u2225' || s[0] == '\u2025' || s[0] == '\u2026'
                || s[0] == '\u3013'
                || s[0] == '(' || s[0] == ')' || s[0] == '{' || s[0] == '}'
                || s[0] == '\uFF62' || s[0] == '\uFF63' || s[0] == '[' || s[0] == ']'
                || s[0] == '<' || s[0] == '>' || s[0] == '\uFF70'
               )
            {
                return 90;
            }

            return 0;
        }
    }
}
