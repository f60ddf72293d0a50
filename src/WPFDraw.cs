/*
 * Lays out one or more text runs inside a box and draws them through the WPF drawing context.
 * System.Drawing fonts and Graphics.MeasureCharacterRanges are used only for measuring. The runs
 * are joined into one string with '\x0c' between them. A first pass breaks that string into lines
 * held in parallel arrays of 1024 entries; a second pass totals each line's width, height and gap
 * count; a third pass places and draws each character. The method reads the instance state
 * graphics, drawingContext, dpiX, dpiY, zoom, pageZoom, dblpageZoom, document and the default font
 * fields.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace JalvoRia.VBReport8.WPF
{
    public partial class WPFDraw
    {
        /// <summary>
        /// org, rc and clip keep left/top in X/Y and right/bottom in Width/Height, so a width is
        /// always computed as Width - X. alcO97 of 255 hands the call to TextOutR, 1..90 and
        /// 91..180 rotate the text, and other values leave it upright. fSFit non-zero shrinks every
        /// line by one factor when the widest line exceeds the usable width. sIdnt sets the indent
        /// in font-size steps. isComp sizes the per-line size tables at 1024 instead of the string
        /// length.
        /// </summary>
        public void TextOut(TextInfo[] textInfo, int count, System.Drawing.Rectangle org, System.Drawing.Rectangle rc, int alcO97, int alcV, int alcK, int alcH, int fSFit, int sIdnt, System.Drawing.Rectangle clip, int angle, bool isComp)
        {
            // Width and Height are right and bottom edges, so equal left and right, or equal top
            // and bottom, means an empty clip. The method then returns before any font is created
            // or any clip is pushed.
            if(clip.X == clip.Width || clip.Y == clip.Height)
                return;

            // With more than one run, every run's text must be non-null, because the loops below
            // read Length on each one.
            if (count == 0 || (count == 1 && (textInfo[0].text == null || textInfo[0].text.Length == 0))) return;
            // A run whose text starts with '\x04' turns alcO97 from 255 into 0. The fill handling
            // further down then runs here instead of TextOutR.
            for (int j = 0; j < count; j++) {
                if (textInfo[j].text.Length != 0 && textInfo[j].text[0] == '\x04' && alcO97 == 255) alcO97 = 0;
            }
            // TextOutR receives angle 0 and no isComp; nothing after this point runs for that
            // call.
            if (alcO97 == 255) {
                TextOutR(textInfo, count, org, rc, alcO97, alcV, alcK, alcH, fSFit, sIdnt, clip, 0);
                return;
            }

            // isSimpText lets the drawing pass emit the rest of a line as one FormattedText
            // instead of one character at a time. It needs a single run, no rotation, no
            // shrink-to-fit, no indent, alcH up to 3, alcV up to 2 and equal horizontal and
            // vertical DPI. A '\x03' met during layout clears it again.
            bool isSimpText = false;
            if (alcO97 == 0 && angle == 0 && alcK == 0 && alcH <= 3 && alcV <= 2 &&
                fSFit == 0 && sIdnt == 0 && count == 1 && isComp == false && dpiX == dpiY) {
                isSimpText = true;
            }

            // A run's value overrides the instance default only when it is non-empty or non-zero,
            // so a run cannot set any of these back to zero.
            string fontName = (textInfo[0].fontName != null && textInfo[0].fontName.Length != 0) ? textInfo[0].fontName : this.fontName;
            double fontPoint = (textInfo[0].fontPoint != 0) ? textInfo[0].fontPoint : this.fontPoint;
            int fontStyle = (textInfo[0].fontStyle != 0) ? textInfo[0].fontStyle : this.fontStyle;
            int fontULine = (textInfo[0].fontULine != 0) ? textInfo[0].fontULine : this.fontULine;
            double dblFont;

            // A code of 256 or more, or a backslash, starts in double-byte mode, and each Font
            // built below gets the charset byte for that mode. An empty first text gives '\0' and
            // therefore single-byte mode.
            char c = (textInfo[0].text.Length != 0) ? textInfo[0].text[0] : '\0';
            bool isDBCS = ((c < 256) && c != '\\') ? false : true;
            bool isFontChange = false;

            // For example, alcO97 45 gives angle -45 and alcO97 120 gives angle 30. The drawing
            // pass computes the same rotation again for its RotateTransform.
            if (alcO97 > 0 && alcO97 <= 90) {
                angle = -alcO97;
            }
            if (alcO97 > 90 && alcO97 <= 180) {
                angle = alcO97 - 90;
            }

            // Style bits 1, 2 and 4 map to bold, italic and strikeout. Bits 8 and 16 make the font
            // two thirds of its size, and the line heights are later raised by 3/2 to match.
            System.Drawing.FontStyle fontst = System.Drawing.FontStyle.Regular;
            if ((fontStyle & 1) != 0) fontst |= System.Drawing.FontStyle.Bold;
            if ((fontStyle & 2) != 0) fontst |= System.Drawing.FontStyle.Italic;
            if ((fontStyle & 4) != 0) fontst |= System.Drawing.FontStyle.Strikeout;

            // Pixel size is dpi × pageZoom% × points / 72; for example, 96 dpi, pageZoom 100 and
            // 12 pt give 16 px. A result under 1 is raised to 1, because Font rejects a size of
            // zero.
            int fontSmall = (int)(dpiX * pageZoom / 100 * fontPoint / 72.0f);
            System.Drawing.Font font = new System.Drawing.Font(fontName, (fontSmall > 0) ? fontSmall : 1, fontst,
                System.Drawing.GraphicsUnit.Pixel, (byte)((isDBCS) ? 128 : 0));

            // MeasureTrailingSpaces makes spaces at the end of a string count in every width
            // measured below. The 0x10000 layout rectangle leaves room for a whole line of text.
            System.Drawing.CharacterRange[] ranges = { new System.Drawing.CharacterRange(0, 10) };
            System.Drawing.StringFormat sFormat = new System.Drawing.StringFormat();
            sFormat.FormatFlags = System.Drawing.StringFormatFlags.MeasureTrailingSpaces;
            sFormat.SetMeasurableCharacterRanges(ranges);
            System.Drawing.RectangleF layoutRect = new System.Drawing.RectangleF(0, 0, 0x10000, 0x10000);
            
            // The ten digits are measured together and the width is divided by 10 to get an
            // average digit width. Every '0'..'9' later reuses that width instead of being
            // measured one by one.
            System.Drawing.Region[] regions = graphics.MeasureCharacterRanges("0123456789", font, layoutRect, sFormat);
            System.Drawing.RectangleF rect = regions[0].GetBounds(graphics);
            regions[0].Dispose();

            // For example, ten digits measuring 83 px wide give a digit width of 8 by integer
            // division.
            System.Drawing.Size sz = new System.Drawing.Size(((int)rect.Width) / 10, (int)rect.Height);

            // sz0w and sz0h keep the digit size for the current font. They are measured again
            // whenever the font switches between single-byte and double-byte mode.
            int sz0w = sz.Width, sz0h = sz.Height;
            int outCnt = 0;
            // These are per-line tables indexed by outCnt, so at most 1024 lines fit. outStart and
            // outLength locate a line in s; outLineWidth and outCtWidth hold its measured width
            // and left offset; outFixWidth sums the widths up to the last break point; outJanCount
            // counts the gaps used for spreading; outFlags marks lines ended by '\n'; outScript
            // keeps style bits 8 and 16.
            int[] outStart = new int[1024], outLength = new int[1024];
            int[] outLineWidth = new int[1024], outLineHeight = new int[1024];
            int[] outCtWidth = new int[1024], outCharWidth = new int[1024];
            int[] outJanCount = new int[1024], outFlags = new int[1024];
            int[] outFixWidth = new int[1024], outScript = new int[1024];
            // szArray keeps one size per laid-out character of each line, in order. The drawing
            // pass reads it back with its own cbCount, so both passes must skip the same control
            // characters.
            System.Drawing.Size[][] szArray = new System.Drawing.Size[1024][];

            System.Drawing.Color forecolor = System.Drawing.Color.Black;
            string s = "";
            // cnt sums the width of every character measured so far and is read only by the '\x04'
            // fill. x0 is the index just past the last non-space character. fixwidth is the index
            // where the current line may be broken.
            int cnt = 0, clcnt = 0;
            int x0 = 0;
            int extraSpace = 0, fixwidth = 0, cbCount = 0, sbCount = 0;
            bool b0 = true, bIncrement = false;
            int prevKind = 0;
            int indent = 0;
            int charWidth = 0;
            // xMarginMod is used as a percentage on the widths and heights of org. It comes from
            // Tools.Round9 applied to zoom and dblpageZoom.
            int xMarginMod = Tools.Round9(zoom * 100, Tools.Round9(dblpageZoom * 100, 96));

            // Each indent step is one font size wide. For example, 12 pt at 96 dpi, xMarginMod 100
            // and sIdnt 2 give 32 px.
            if (sIdnt != 0) {
                indent = (int)(fontPoint * dpiX * xMarginMod / 100 / 72.0f * sIdnt);
            }
            int lineWidth = 0;

            // xMax is the usable line length: the org width scaled by xMarginMod, less the indent.
            // alcH 7 subtracts the indent a second time, matching the 2 × indent removed when it
            // spreads characters.
            int xMax = (org.Width - org.X);
            xMax = xMax * xMarginMod / 100 - indent;
            if (alcH == 7) {
                xMax -= indent;
            }

            int clcnt0 = 0;
            int cnt0 = 0;
            // Joining the runs with '\x0c' lets one index walk all the text. Each '\x0c' later
            // switches to the next run's font and colour, in run order.
            s = textInfo[0].text;
            for (int j = 1; j < count; j++) {
                s += '\x0c';
                s += textInfo[j].text;
            }

            outStart[0] = 0;
            outLineHeight[0] = 0;
            outLength[0] = 0;
            outFlags[0] = 0;
            // Runs of type 1 turn alignment 0 into 3 and keep any other alignment.
            if (textInfo[0].type == 1) {
                alcH = (alcH != 0) ? alcH : 3;
            }

            dblFont = fontPoint;
            if ((fontStyle & (8 | 16)) != 0) {
                dblFont = dblFont * 2 / 3;
            }
            fontst = System.Drawing.FontStyle.Regular;
            if ((fontStyle & 1) != 0) fontst |= System.Drawing.FontStyle.Bold;
            if ((fontStyle & 2) != 0) fontst |= System.Drawing.FontStyle.Italic;
            if ((fontStyle & 4) != 0) fontst |= System.Drawing.FontStyle.Strikeout;
            font.Dispose();
            // From here on the fonts are sized with zoom, not pageZoom.
            fontSmall = (int)(dpiX * zoom / 100 * dblFont / 72.0f);
            font = new System.Drawing.Font(fontName, (fontSmall > 0) ? (fontSmall) : 1, fontst, System.Drawing.GraphicsUnit.Pixel,
                (byte)((isDBCS) ? 128 : 0));

            // Seeds outLineWidth and outCtWidth with each run's measured width and left offset,
            // indexed by run number. The breaking pass overwrites the entries it reaches. The
            // drawing pass still uses outLineWidth when the line count equals the run count.
            for (clcnt = 0; clcnt < count; clcnt++) {
                string fn = (textInfo[clcnt].fontName != null && textInfo[clcnt].fontName.Length != 0) ? textInfo[clcnt].fontName : fontName;
                double fp = (textInfo[clcnt].fontPoint != 0) ? textInfo[clcnt].fontPoint : fontPoint;
                int fs = (textInfo[clcnt].fontStyle != 0) ? textInfo[clcnt].fontStyle : fontStyle;
                fontst = System.Drawing.FontStyle.Regular;
                if ((fs & 1) != 0) fontst |= System.Drawing.FontStyle.Bold;
                if ((fs & 2) != 0) fontst |= System.Drawing.FontStyle.Italic;
                if ((fs & 4) != 0) fontst |= System.Drawing.FontStyle.Strikeout;
                if ((fs & (8 | 16)) != 0) {
                    fp = fp * 2 / 3;
                }
                fontSmall = (int)(dpiX * zoom / 100 * fp / 72.0f);
                System.Drawing.Font fonttmp = new System.Drawing.Font(fn, (fontSmall > 0) ? (fontSmall) : 1, fontst, System.Drawing.GraphicsUnit.Pixel,
                    (byte)((isDBCS) ? 128 : 0));

                ranges[0] = new System.Drawing.CharacterRange(0, textInfo[clcnt].text.Length);
                sFormat.SetMeasurableCharacterRanges(ranges);
                regions = graphics.MeasureCharacterRanges(textInfo[clcnt].text, fonttmp, layoutRect, sFormat);
                // An empty run gives no region and measures as nothing.
                rect = (regions.Length != 0) ? regions[0].GetBounds(graphics) : System.Drawing.RectangleF.Empty;
                // The run's temporary font is released right after measuring. The working font
                // kept in font is left as it is.
                if (regions.Length != 0) regions[0].Dispose();
                fonttmp.Dispose();

                outLineWidth[clcnt] = (int)rect.Width;
                outCtWidth[clcnt] = (int)rect.X;
            }

            // isFontChange is set so the first ordinary character rebuilds the font and the digit
            // size for its byte mode.
            isFontChange = true;
            clcnt0 = 0;
            cnt0 = 0;
            // This is the breaking pass. clcnt is also changed inside the loop: it restarts at 0
            // after a fill, goes back to a break point after a line is closed, and skips paired
            // characters. When the loop ends, outCnt is the index of the last line.
            for (clcnt = 0; clcnt < s.Length; clcnt++) {
                // Each line's size table is created the first time that line is reached. Its
                // length is s.Length, or 1024 with isComp.
                if (szArray[outCnt] == null) {
                    szArray[outCnt] = new System.Drawing.Size[(isComp) ? 1024 : s.Length];
                }
                c = s[clcnt];
                switch (c)
                {
                    // '\x01', '\x02' and '\x0d' take no width and no size slot in this pass.
                    case '\x01':
                        break;
                    case '\x02':
                        break;
                    case '\x0d':    // 改行
                        break;
                    // '\x03' changes how single characters are drawn later, so the whole-line
                    // shortcut is turned off.
                    case '\x03':
                        isSimpText = false;
                        break;
                    case '\x04':    // 右寄せの合図
                        // The fill needs a fill character and at least one more character after
                        // '\x04'; otherwise the marker is ignored.
                        if (s.Length <= (clcnt + 2)) {
                            break;
                        }
                        // ss1 is the text before the marker and ss2 is the text after the fill
                        // character.
                        string ss1 = s.Substring(0, clcnt);
                        string ss2 = s.Substring(clcnt + 2);
                        char cLeft = s[clcnt + 1];
                        // A digit fill reuses the digit width. Any other fill character is
                        // measured, and a surrogate is measured as a pair.
                        if (cLeft >= '0' && cLeft <= '9') {
                            sz.Width = sz0w;
                        }
                        else
                        {
                            string strtest = cLeft.ToString();
                            if (char.IsSurrogate(cLeft))
                                if (char.IsSurrogate(c)) {
                                    strtest = s.Substring(clcnt + 2, 2);
                                }
                                else {
                                    strtest = s.Substring(clcnt + 1, 2);
                                }
                            ranges[0] = new System.Drawing.CharacterRange(0, strtest.Length);
                            sFormat.SetMeasurableCharacterRanges(ranges);
                            regions = graphics.MeasureCharacterRanges(strtest, font, layoutRect, sFormat);
                            rect = regions[0].GetBounds(graphics);
                            regions[0].Dispose();
                            sz.Width = ((int)rect.Width);
                            sz.Height = ((int)rect.Height);
                        }
                        // num is the number of fill copies that fit in the space not yet used,
                        // xMax - cnt. For example, xMax 400, cnt 120 and a fill width 7 give 40
                        // copies. A fill width of zero is divided as 1.
                        int num = (xMax - cnt) / ((sz.Width != 0) ? sz.Width : 1);
                        // No room left means no fill, no recursive draw, and the marker is simply
                        // skipped.
                        if (num <= 0) break;
                        // The array holds num fill characters plus a '\0', and the appended string
                        // includes that '\0'.
                        char[] fillChars = new char[num + 1];
                        for (int k = 0; k < num; k++) fillChars[k] = cLeft;
                        fillChars[num] = '\0';
                        ss1 += new string(fillChars, 0, (num + 1));
                        // The prefix plus fill is written into run 0 of the caller's array and
                        // drawn left-aligned by a recursive call that handles one run. That call
                        // pushes and pops its own clip.
                        textInfo[0].text = ss1;
                        alcH = 1;
                        TextOut(textInfo, 1, org, rc, alcO97, alcV, alcK, alcH, fSFit, sIdnt, clip, angle, isComp);
                        // Nothing follows the fill character, so the font and format are released
                        // and the method ends here.
                        if (ss2.Length == 0) {
                            font.Dispose();
                            sFormat.Dispose();
                            return;
                        }
                        // The remainder becomes both s and run 0. clcnt of -1 turns into 0 at the
                        // loop increment, so layout starts over on the remainder. The remainder is
                        // then drawn right-aligned with alcH 3.
                        s = textInfo[0].text = ss2;
                        clcnt = -1;
                        clcnt0 = 0;
                        cnt0 = 0;
                        // The remainder is measured in one piece and becomes the width of slot 0.
                        // The current line's table entries are reset so the restart has an empty
                        // line.
                        ranges[0] = new System.Drawing.CharacterRange(0, s.Length);
                        sFormat.SetMeasurableCharacterRanges(ranges);
                        regions = graphics.MeasureCharacterRanges(s, font, layoutRect, sFormat);
                        rect = regions[0].GetBounds(graphics);
                        regions[0].Dispose();
                        outLineWidth[clcnt0] = (int)(rect.Width);
                        outCtWidth[clcnt0] = (int)rect.X;
                        alcH = 3;
                        cbCount = 0;

                        outStart[outCnt] = 0;
                        outLength[outCnt] = 0;
                        outFlags[outCnt] = 0;
                        outLineHeight[outCnt] = 0;
                        break;
                    // In this pass '\x0b' and the character after it take no width and no size
                    // slot.
                    case '\x0b':    // マルチバイト文字の記号コード抜け対策
                        clcnt++;
                        break;
                    case '\x0c':    // チェンジ
                        // A '\x0c' after the last run is ignored. Otherwise the next run's
                        // non-empty settings replace the current font values and the working font
                        // is rebuilt.
                        if (textInfo.Length <= (clcnt0 + 1)) {
                            break;
                        }
                        isFontChange = true;
                        clcnt0++;
                        // cnt0 moves to the next width slot only when the previous run has no
                        // '\n', or only one at its start. Runs that share a line therefore add
                        // their widths into the same outLineWidth entry.
                        if (clcnt0 > 0 && textInfo[clcnt0 - 1].text.IndexOf("\n") <= 0) {
                            cnt0++;
                        }
                        if (textInfo[clcnt0].fontName != null && textInfo[clcnt0].fontName.Length != 0) {
                            fontName = textInfo[clcnt0].fontName;
                        }
                        if (textInfo[clcnt0].fontPoint != 0) {
                            fontPoint = textInfo[clcnt0].fontPoint;
                        }
                        if (textInfo[clcnt0].fontStyle != 0) {
                            fontStyle = textInfo[clcnt0].fontStyle;
                        }
                        if (textInfo[clcnt0].fontULine != 0) {
                            fontULine = textInfo[clcnt0].fontULine;
                        }
                        // The font is rebuilt here for the new run in the current byte mode. The
                        // digit size is not measured again until the next mode change.
                        dblFont = fontPoint;
                        if ((fontStyle & (8 | 16)) != 0) {
                            dblFont = dblFont * 2 / 3;
                        }
                        fontst = System.Drawing.FontStyle.Regular;
                        if ((fontStyle & 1) != 0) fontst |= System.Drawing.FontStyle.Bold;
                        if ((fontStyle & 2) != 0) fontst |= System.Drawing.FontStyle.Italic;
                        if ((fontStyle & 4) != 0) fontst |= System.Drawing.FontStyle.Strikeout;
                        font.Dispose();
                        fontSmall = (int)(dpiX * zoom / 100 * (dblFont) / 72.0f);
                        font = new System.Drawing.Font(fontName, (fontSmall > 0) ? (fontSmall) : 1, fontst, System.Drawing.GraphicsUnit.Pixel,
                            (byte)((isDBCS) ? 128 : 0));
                        ranges[0] = new System.Drawing.CharacterRange(0, textInfo[clcnt0].text.Length);
                        sFormat.SetMeasurableCharacterRanges(ranges);
                        regions = graphics.MeasureCharacterRanges(textInfo[clcnt0].text, font, layoutRect, sFormat);
                        rect = (regions.Length != 0) ? regions[0].GetBounds(graphics) : System.Drawing.RectangleF.Empty;
                        if (regions.Length != 0) regions[0].Dispose();
                        // The run's width is added to the slot, and the left offset is replaced by
                        // the new run's offset.
                        outLineWidth[cnt0] += ((int)rect.Width);
                        outCtWidth[cnt0] = ((int)rect.X);
                        break;
                    default: // ２バイト文字の場合はフォントが変わる場合を考慮すること
                        // A switch between single-byte and double-byte characters flips isDBCS.
                        // The font is then rebuilt with the other charset and the digit size
                        // measured again.
                        if (c >= 256 || c == '\\') {
                            if (!isDBCS) isFontChange = true;
                            isDBCS = true;
                        }
                        else {
                            if (isDBCS) isFontChange = true;
                            isDBCS = false;
                        }
                        if (isFontChange) {
                            isFontChange = false;
                            dblFont = fontPoint;
                            if ((fontStyle & (8 | 16)) != 0) {
                                dblFont = dblFont * 2 / 3;
                            }
                            fontst = System.Drawing.FontStyle.Regular;
                            if ((fontStyle & 1) != 0) fontst |= System.Drawing.FontStyle.Bold;
                            if ((fontStyle & 2) != 0) fontst |= System.Drawing.FontStyle.Italic;
                            if ((fontStyle & 4) != 0) fontst |= System.Drawing.FontStyle.Strikeout;

                            font.Dispose();
                            fontSmall = (int)(dpiX * zoom / 100 * (dblFont) / 72.0f);
                            font = new System.Drawing.Font(fontName, (fontSmall > 0) ? (fontSmall) : 1, fontst, System.Drawing.GraphicsUnit.Pixel,
                                (byte)((isDBCS) ? 128 : 0));

                            // The digit size is measured again so digits in the new font or mode
                            // keep a correct width.
                            ranges[0] = new System.Drawing.CharacterRange(0, 10);
                            sFormat.SetMeasurableCharacterRanges(ranges);
                            regions = graphics.MeasureCharacterRanges("0123456789", font, layoutRect, sFormat);

                            rect = regions[0].GetBounds(graphics);
                            regions[0].Dispose();
                            sz0w = (int)(rect.Width) / 10; sz0h = (int)(rect.Height);
                        }

                        // isMB marks codes of 256 and above; these can end a line after any
                        // character, while single-byte characters break at spaces.
                        int sFlag;
                        if (c < 256) {
                            sFlag = 0;
                        }
                        else {
                            sFlag = 1;
                        }
                        bool isMB = (sFlag != 0);
                        // sw is the number of UTF-16 units this character uses: 2 for a surrogate
                        // pair, otherwise 1.
                        int sw = 1;
                        if ((c >= '0') && (c <= '9')) {
                            sz.Width = sz0w; sz.Height = sz0h;
                        }
                        else {
                            string strtest = c.ToString();
                            if (char.IsSurrogate(c)) {
                                strtest = s.Substring(clcnt, 2);
                                sw = 2;
                            }
                            ranges[0] = new System.Drawing.CharacterRange(0, strtest.Length);
                            sFormat.SetMeasurableCharacterRanges(ranges);
                            regions = graphics.MeasureCharacterRanges(strtest, font, layoutRect, sFormat);
                            rect = regions[0].GetBounds(graphics);
                            regions[0].Dispose();
                            // A measurement of zero width or height falls back to the digit size,
                            // so every stored size is non-zero.
                            sz.Width = ((int)(rect.Width) != 0) ? (int)(rect.Width) : sz0w; sz.Height = ((int)(rect.Height) != 0) ? (int)(rect.Height) : sz0h;
                        }
                        // The height is converted from horizontal to vertical pixels. For example,
                        // 20 px at 96 × 192 dpi gives 40.
                        cnt += sz.Width;
                        sz.Height = sz.Height * dpiY / dpiX;
                        bool isOut = false;

                        if (alcH == 5 || alcH == 7 || alcV == 3 || alcV == 4 || alcK != 0) {
                            if (((lineWidth + sz.Width) > xMax) || ((c == '\n') && (outCnt == 0))) {
                                // The line up to and including this character, with its low
                                // surrogate, is measured as one string. The break decision
                                // therefore uses the string's own width, not the sum of the
                                // character widths.
                                int myStart = (outCnt == 0) ? (0) : (outStart[outCnt]);
                                string tms = s.Substring(myStart, clcnt - myStart + 1);
                                tms = tms.TrimEnd('\n');
                                if (char.IsSurrogate(s[clcnt])) {
                                    tms = s.Substring(myStart, clcnt - myStart + 2);
                                }
                                if (tms.Length > 0) {
                                    ranges[0] = new System.Drawing.CharacterRange(0, tms.Length);
                                    sFormat.SetMeasurableCharacterRanges(ranges);
                                    regions = graphics.MeasureCharacterRanges(tms, font, layoutRect, sFormat);
                                    rect = regions[0].GetBounds(graphics);
                                    regions[0].Dispose();
                                    // On overflow or at a newline, a multibyte character or a
                                    // space becomes the new break point. An overflowing line is
                                    // then cut at fixwidth and measured again for its stored
                                    // width.
                                    if ((rect.Width >= xMax) || (c == '\n')) {
                                        if (isMB || c == ' ') {
                                            fixwidth = clcnt; outFixWidth[outCnt] += extraSpace; extraSpace = 0;
                                        }
                                        if (rect.Width >= xMax) {
                                            tms = s.Substring(myStart, fixwidth - myStart);
                                            if (tms.Length > 0) {
                                                if (char.IsSurrogate(s[fixwidth - 1])) {
                                                    tms = s.Substring(myStart, fixwidth - myStart + 1);
                                                }
                                                ranges[0] = new System.Drawing.CharacterRange(0, tms.Length);
                                                sFormat.SetMeasurableCharacterRanges(ranges);
                                                regions = graphics.MeasureCharacterRanges(tms, font, layoutRect, sFormat);
                                                rect = regions[0].GetBounds(graphics);
                                                regions[0].Dispose();
                                            }
                                        }
                                        // The measured width and left offset are stored for this
                                        // line, and isOut asks for the line to be closed below.
                                        outLineWidth[outCnt] = ((int)rect.Width);
                                        outCtWidth[outCnt] = ((int)rect.X);
                                        isOut = true;
                                    }
                                }
                            }
                        }
                        // '\n' always ends a line, including in modes that never wrap.
                        if (c == '\n') isOut = true;
                        // A line is closed only after it has at least one character (b0 false),
                        // and never on a space or ideographic space. A space that overflows goes
                        // through the else branch, stays on the line, and moves fixwidth past
                        // itself.
                        if (!b0 && ((isOut != false) && (c != ' ') && (c != '　'))) {
                            // A line ended by '\n' is flagged. The break point moves just past the
                            // newline, so the newline belongs to the closed line.
                            if (c == '\n') {
                                outFlags[outCnt] = 1; clcnt++; x0 = fixwidth = clcnt;
                                outFixWidth[outCnt] += extraSpace; extraSpace = 0;
                            }
                            else if (s[fixwidth] == '\x0c' && clcnt0 > 0) {
                                clcnt0--;
                            }
                            // A multibyte character, once bIncrement is set, moves the break to
                            // just before itself, so it starts the next line.
                            if (isMB) {
                                if (bIncrement) {
                                    x0 = fixwidth = clcnt;
                                    outFixWidth[outCnt] += extraSpace; extraSpace = 0;
                                }
                            }
                            // The line is closed at fixwidth. The clcnt-- below makes the loop
                            // increment land exactly on fixwidth, so the new line starts there.
                            outLength[outCnt] = fixwidth - outStart[outCnt];
                            clcnt = fixwidth;
                            outCnt++;
                            // The rest of the text, up to its next '\n' and keeping a surrogate
                            // pair whole, is measured as the new line's starting width.
                            if ((s.Length - fixwidth) > 0) {
                                string tms = s.Substring(fixwidth, s.Length - fixwidth);
                                int retStart = tms.IndexOf('\n');
                                if (retStart > 0) {
                                    tms = tms.Substring(0, retStart);
                                    if (char.IsSurrogate(tms[retStart - 1])) {
                                        tms = tms.Substring(0, (retStart + 1));
                                    }
                                }
                                ranges[0] = new System.Drawing.CharacterRange(0, tms.Length);
                                sFormat.SetMeasurableCharacterRanges(ranges);
                                regions = graphics.MeasureCharacterRanges(tms, font, layoutRect, sFormat);
                                rect = regions[0].GetBounds(graphics);
                                regions[0].Dispose();
                                outLineWidth[outCnt] = (int)(rect.Width);
                                outCtWidth[outCnt] = ((int)rect.X);
                            }
                            // The new line starts empty. b0 marks that it has no character yet and
                            // cbCount restarts its size table.
                            outStart[outCnt] = fixwidth;
                            outLength[outCnt] = 0;
                            outFlags[outCnt] = 0;
                            outLineHeight[outCnt] = 0;
                            lineWidth = 0;
                            clcnt--;
                            b0 = true;
                            bIncrement = false;
                            cbCount = 0;
                            extraSpace = 0;
                        }
                        else {
                            // Spaces do not move x0, so with alcK the last line's length can stop
                            // before trailing spaces.
                            switch (c) {
                                case ' ':
                                case '\u3000':
                                    break;
                                default:
                                    x0 = (clcnt + sw);
                                    break;
                            }

                            // extraSpace collects the widths since the last break point. It is
                            // moved into outFixWidth whenever fixwidth moves forward, so
                            // outFixWidth holds the width up to the break point.
                            extraSpace += sz.Width;
                            // Before the first space that follows a single-byte character, each
                            // character moves the break point forward. After that, bIncrement
                            // holds it so it only moves at later spaces, which keeps single-byte
                            // words together. sbCount is not reset per line.
                            if (!isMB) {
                                if (c == ' ') {
                                    if (sbCount != 0) {
                                        bIncrement = true;
                                    }
                                    fixwidth = (clcnt + sw); outFixWidth[outCnt] += extraSpace; extraSpace = 0;
                                }
                                else {
                                    sbCount++;
                                }
                                if (!bIncrement) {
                                    fixwidth = (clcnt + sw); outFixWidth[outCnt] += extraSpace; extraSpace = 0;
                                }
                            }
                            else {
                                // Every multibyte character is a break point of its own.
                                bIncrement = true;
                                fixwidth = (clcnt + sw); outFixWidth[outCnt] += extraSpace; extraSpace = 0;
                            }
                            // Heights of style 8 or 16 are raised by 3/2 to undo the two-thirds
                            // font. For example, 20 becomes 30. The tallest character sets the
                            // line height.
                            int szHeight = sz.Height;
                            if ((fontStyle & (8 | 16)) != 0) {
                                szHeight = szHeight * 3 / 2;
                            }
                            if (outLineHeight[outCnt] < szHeight) {
                                outLineHeight[outCnt] = szHeight;
                                // For rotated text the usable length is worked out again from the
                                // free height: (freeh − height × cos θ) / sin θ, where θ is
                                // converted with dblPai. The result depends on the tallest
                                // character seen so far.
                                int freeh = (org.Height - org.Y) * xMarginMod / 100;
                                if (alcO97 > 0 && alcO97 <= 90) {
                                    xMax = (int)((freeh - (sz.Height * Math.Cos(((alcO97 * 2) * dblPai / 360)))) / Math.Sin(((alcO97 * 2) * dblPai / 360)));
                                }
                                else if (alcO97 != 0) {
                                    xMax = (int)((freeh - (sz.Height * Math.Cos((((alcO97 - 90) * 2) * dblPai / 360)))) / Math.Sin((((alcO97 - 90) * 2) * dblPai / 360)));
                                }
                            }
                            // The size is stored in the order the characters are laid out, and the
                            // drawing pass reads it back in the same order.
                            szArray[outCnt][cbCount] = sz;
                            cbCount++;
                            // A '\n' at the start of a line gets a size slot. clcnt is then
                            // stepped back so the loop reads the same '\n' again with b0 false and
                            // takes the line-closing branch.
                            if (c == '\n') clcnt--;
                            lineWidth += sz.Width;
                            // This skips the low surrogate of a pair.
                            clcnt += sw - 1;
                            b0 = false;
                            // At the end of the string, widths still pending are added to the last
                            // line's fixed width.
                            if (((clcnt + 1) >= s.Length) && (extraSpace > 0)) {
                                outFixWidth[outCnt] += extraSpace; extraSpace = 0;
                            }
                        }
                        break;
                }	// switch(c)
            }
            // With alcK the last line ends at x0, which drops trailing spaces. Otherwise it runs
            // to the end of the string, since clcnt equals s.Length here.
            if (alcK != 0) outLength[outCnt] = Math.Min(s.Length, x0 - outStart[outCnt]);
            else outLength[outCnt] = Math.Min(s.Length, clcnt - outStart[outCnt]);

            // An empty last line takes the height of the line before it.
            if (outLineHeight[outCnt] == 0 && outCnt > 0) outLineHeight[outCnt] = outLineHeight[outCnt - 1];
            // From here on, outCnt is the number of lines.
            outCnt++;

            // Bottom alignment falls back to top when there are several lines and the first line's
            // height plus a third already fills the box.
            if (outCnt > 1 && alcV == 2 &&
                (outLineHeight[0] * 4 / 3) >= (rc.Height - rc.Y)) alcV = 0;

            // The font state is reset to the defaults and run 0 before the measuring pass.
            isDBCS = true;
            isFontChange = true;
            fontName = this.fontName;
            fontPoint = this.fontPoint;
            fontStyle = this.fontStyle;
            fontULine = this.fontULine;
            clcnt0 = 0;
            if (textInfo[clcnt0].fontName != null && textInfo[clcnt0].fontName.Length != 0) {
                fontName = textInfo[clcnt0].fontName;
            }
            if (textInfo[clcnt0].fontPoint != 0) {
                fontPoint = textInfo[clcnt0].fontPoint;
            }
            if (textInfo[clcnt0].fontStyle != 0) {
                fontStyle = textInfo[clcnt0].fontStyle;
            }
            if (textInfo[clcnt0].fontULine != 0) {
                fontULine = textInfo[clcnt0].fontULine;
            }

            // For each line this pass sums the stored character widths into outCharWidth and takes
            // the tallest stored height. It also counts the gaps in outJanCount.
            for (clcnt = 0; clcnt < outCnt; clcnt++) {
                bool isStyle8 = false, isStyle16 = false;
                string output = s.Substring(outStart[clcnt], outLength[clcnt]);
                // Empty lines keep the sizes from the breaking pass and get no gap count.
                if (output.Length == 0) continue;
                outCharWidth[clcnt] = 0;
                outLineHeight[clcnt] = 0;
                outJanCount[clcnt] = 0;
                prevKind = 0;
                isFontChange = true;
                cbCount = 0;
                // The characters skipped here also got no size slot during layout. cbCount
                // therefore stays in step with szArray.
                for (int pos = 0; pos < outLength[clcnt]; pos++) {
                    c = output[pos];
                    switch (c) {
                        case '\x01':
                        case '\x02':
                        case '\x03':
                        case '\x0c':
                        case '\x0d':
                            continue;
                        // '\x0b' is skipped together with the character after it.
                        case '\x0b':
                            pos++;
                            continue;
                    }
                    // fontStyle does not change in this pass, so style bits 8 and 16 come from run
                    // 0 for every line.
                    if ((fontStyle & 8) != 0) isStyle8 = true;
                    if ((fontStyle & 16) != 0) isStyle16 = true;
                    outCharWidth[clcnt] += szArray[clcnt][cbCount].Width;
                    int h = szArray[clcnt][cbCount].Height;
                    if ((fontStyle & (8 | 16)) != 0) {
                        h = h * 3 / 2;
                    }
                    if (outLineHeight[clcnt] < h) outLineHeight[clcnt] = h;
                    // A gap is counted before any character that follows a multibyte one, and
                    // before a multibyte character that follows a single-byte one. It is also
                    // counted between two single-byte characters when the second has bit 128 set.
                    // For example, "AあB" counts 2.
                    int kind = (c >= 256) ? 2 : 1;
                    if (c != '\n') {
                        if ((prevKind == 1 && kind == 2) || prevKind == 2) outJanCount[clcnt]++;
                        if (prevKind == 1 && kind == 1 && (c & 128) != 0) outJanCount[clcnt]++;
                        prevKind = kind;
                    }
                    cbCount++;
                }
                // Each of the style bits 8 and 16 adds 20% to the line height. For example, 30 px
                // becomes 36, or 42 with both bits.
                int extraH = outLineHeight[clcnt] * 2 / 10;
                outScript[clcnt] = 0;
                if (isStyle8) {
                    outScript[clcnt] |= 8;
                    outLineHeight[clcnt] += extraH;
                }
                if (isStyle16) {
                    outScript[clcnt] |= 16;
                    outLineHeight[clcnt] += extraH;
                }
            }

            // yTb is the offset across the box for the 90 and 180 rotations, and totalHeight is
            // the sum of the line heights.
            int yTb = 0;
            int totalHeight = 0;
            for (clcnt = 0; clcnt < outCnt; clcnt++) {
                totalHeight += outLineHeight[clcnt];
            }
            // One line gap, from Tools.Round9, is added between each pair of lines.
            if (outCnt > 1) {
                totalHeight += Tools.Round9(5 * dpiY * zoom / 100, 300) * (outCnt - 1);
            }
            // xTb is a scale in thousandths, where 1000 means no scaling. Every width, height and
            // font size drawn below is multiplied by it.
            int xTb = 1000;
            // The wider of each line's two width figures is not used; the narrower counts. If the
            // widest line is over xMax, xTb becomes xMax / maxW. For example, xMax 300 and maxW
            // 400 give 750.
            if (fSFit != 0) {
                int maxW = 0;
                for (clcnt = 0; clcnt < outCnt; clcnt++) {
                    int w = Math.Min(outCharWidth[clcnt], outLineWidth[clcnt]);
                    if (maxW < w) maxW = w;
                }
                if (xMax < maxW) {
                    isFontChange = true;
                    xTb = xMax * 1000 / maxW;
                }
            }
            // Centring falls back to top when several lines together are taller than the box.
            if (outCnt > 1 && alcV == 1 && totalHeight > rc.Height - rc.Y) alcV = 0;

            // Upright text is placed vertically: alcV 1 centres, 2 puts the bottom on rc.Height, 4
            // centres a single line. For example, rc.Y 100, rc.Height 300, totalHeight 80 and xTb
            // 1000 give (300 − 100 − 80) / 2 + 100 = 160.
            int yHei = 0;
            if (alcO97 == 0) {
                switch (alcV) {
                    case 1:
                        rc.Y = (rc.Height - rc.Y - totalHeight * xTb / 1000) / 2 + rc.Y;
                        break;
                    case 2:
                        rc.Y = rc.Height - totalHeight * xTb / 1000;
                        break;
                    case 4:
                        if (outCnt == 1) {
                            rc.Y = (rc.Height - rc.Y - totalHeight * xTb / 1000) / 2 + rc.Y;
                        }
                        break;
                }
                yHei = rc.Y;
            }

            // The font and colour are reset to run 0 for the drawing pass; later '\x0c' markers
            // walk the runs again.
            bool b_grout = false;
            isDBCS = true;
            fontName = this.fontName;
            fontPoint = this.fontPoint;
            fontStyle = this.fontStyle;
            fontULine = this.fontULine;
            clcnt0 = 0;
            if (textInfo[clcnt0].fontName != null && textInfo[clcnt0].fontName.Length != 0) {
                fontName = textInfo[clcnt0].fontName;
            }
            if (textInfo[clcnt0].fontPoint != 0) {
                fontPoint = textInfo[clcnt0].fontPoint;
            }
            if (textInfo[clcnt0].fontStyle != 0) {
                fontStyle = textInfo[clcnt0].fontStyle;
            }
            if (textInfo[clcnt0].fontULine != 0) {
                fontULine = textInfo[clcnt0].fontULine;
            }
            // An explicit textColor wins; otherwise the run's fontColor is looked up in the
            // document palette.
            if (textInfo[clcnt0].textColor != System.Drawing.Color.Empty) {
                forecolor = textInfo[clcnt0].textColor;
            }
            else {
                forecolor = document.GetPalette((int)(short)textInfo[clcnt0].fontColor);
            }

            // The clip is a closed rectangle from the clip's left/top and right/bottom corners,
            // built from unstroked segments. It stays pushed for all drawing and is popped after
            // the last line.
            PathFigure clipFigure = new PathFigure();
            clipFigure.IsClosed = true;
            System.Drawing.Point[] clipPts = new System.Drawing.Point[5];
            clipPts[0].X = clip.X;
            clipPts[0].Y = clip.Y;
            clipPts[1].X = clip.Width;
            clipPts[1].Y = clip.Y;
            clipPts[2].X = clip.Width;
            clipPts[2].Y = clip.Height;
            clipPts[3].X = clip.X;
            clipPts[3].Y = clip.Height;
            clipPts[4].X = clip.X;
            clipPts[4].Y = clip.Y;
            clipFigure.StartPoint = new Point(clipPts[0].X, clipPts[0].Y);
            PathSegmentCollection clipSegments = new PathSegmentCollection();
            for (int n = 1; n < clipPts.Length; n++) {
                clipSegments.Add(new LineSegment(new Point(clipPts[n].X, clipPts[n].Y), false));
            }
            clipFigure.Segments = clipSegments;
            PathFigureCollection clipFigures = new PathFigureCollection();
            clipFigures.Add(clipFigure);
            PathGeometry clipGeometry = new PathGeometry();
            clipGeometry.Figures = clipFigures;
            // The whole-line shortcut and each single character push their own clip inside this
            // one. Each is popped before the next character.
            drawingContext.PushClip(clipGeometry);

            // This is the drawing pass: one iteration per line, each drawing that line's
            // characters in order.
            for (clcnt = 0; clcnt < outCnt; clcnt++) {
                string output = s.Substring(outStart[clcnt], outLength[clcnt]);
                isFontChange = true;
                // yHei moves down by the previous line's scaled height plus the gap before empty
                // lines are skipped, so empty lines still take their space.
                if (clcnt > 0) {
                    yHei += outLineHeight[clcnt - 1] * xTb / 1000 + Tools.Round9(5 * dpiY * zoom / 100, 300);
                }
                if (output.Length == 0) continue;

                // margin is twice the first run's left offset.
                int margin = outCtWidth[0] * 2;
                int lineW;
                // When there is one line per run, the measured run width is used; otherwise the
                // summed character widths are used.
                if (outCnt != count) {
                    lineW = outCharWidth[clcnt] * xTb / 1000;
                }
                else {
                    lineW = outLineWidth[clcnt] * xTb / 1000;
                }
                // With fSFit, a line as wide as the box, or any line at 96 dpi, is summed again
                // from its scaled character sizes, stopping at the first empty slot. The margin is
                // folded into that sum and then set to zero.
                if (fSFit != 0) {
                    if (lineW >= rc.Width - rc.X || dpiX == 96) {
                        lineW = margin * xTb / 1000;
                        for (int n = 0; n < szArray[clcnt].Length; n++) {
                            if (szArray[clcnt][n].Width == 0) break;
                            lineW += szArray[clcnt][n].Width * xTb / 1000;
                        }
                        margin = 0;
                    }
                }

                int grnToX = 0;
                if (alcO97 == 0) {
                    // Justified vertical modes 3 and 4 spread the spare height evenly between the
                    // lines, when the lines fit.
                    if (clcnt != 0 && (alcV == 3 || alcV == 4)) {
                        if (rc.Height - rc.Y >= totalHeight) {
                            yHei += (rc.Height - rc.Y - totalHeight * xTb / 1000) / (outCnt - 1);
                        }
                    }
                    grnToX = rc.X + indent;
                    // 0 and 1 align left, shifted by half the margin. 2 and 6 centre: for example,
                    // rc.X 50, rc.Width 450, lineW 200 and margin 10 give 50 + 95 = 145. 3 aligns
                    // right. 7 centres only lines with no gaps; other lines start at the left and
                    // are spread while drawing. With alcK or fSFit, centring and right alignment
                    // never start left of rc.X.
                    switch (alcH) {
                        case 0:
                        case 1:
                            grnToX -= margin / 2;
                            break;
                        case 2:
                        case 6:
                            grnToX += (rc.Width - rc.X - lineW - margin) / 2;
                            if ((alcK != 0 || fSFit != 0) && grnToX < rc.X) grnToX = rc.X;
                            break;
                        case 3:
                            grnToX = rc.Width - lineW - margin / 2 - indent;
                            if ((alcK != 0 || fSFit != 0) && grnToX < rc.X) grnToX = rc.X;
                            break;
                        case 7:
                            if (outJanCount[clcnt] == 0) {
                                grnToX += (rc.Width - rc.X - lineW - margin / 2) / 2 - indent;
                            }
                            if ((alcK != 0 || fSFit != 0) && grnToX < rc.X) grnToX = rc.X;
                            break;
                    }
                }
                else {
                    // For rotated text, grnToX is the offset along the rotated baseline, taken
                    // from xMax and the line width according to alcV.
                    if (alcO97 > 0 && alcO97 <= 90) {
                        switch (alcV) {
                            case 0:
                                grnToX = xMax - lineW;
                                break;
                            case 1:
                            case 4:
                                grnToX = (xMax - lineW) / 2;
                                break;
                        }
                    }
                    else {
                        switch (alcV) {
                            case 1:
                            case 4:
                                grnToX = (xMax - lineW) / 2;
                                break;
                            case 2:
                                grnToX = xMax - lineW;
                                break;
                        }
                    }
                    // At 90 the lines stack across the box width through yTb. A single line in
                    // mode 5 or 7 is treated as 1 or 2.
                    if (alcO97 == 90) {
                        if (alcH == 5 && outCnt <= 1) alcH = 1;
                        if (alcH == 7 && outCnt <= 1) alcH = 2;
                        switch (alcH) {
                            case 0:
                            case 3:
                                // Each line moves by an even share of totalHeight, so lines of
                                // different heights are spaced equally.
                                yTb = rc.Width - rc.X - totalHeight + clcnt * (totalHeight / outCnt);
                                break;
                            case 1:
                                yTb = clcnt * (totalHeight / outCnt);
                                break;
                            case 2:
                                yTb = (rc.Width - rc.X) / 2 - totalHeight / 2 + clcnt * (totalHeight / outCnt);
                                break;
                            case 5:
                            case 7:
                                if (outCnt > 1) {
                                    yTb = (rc.Width - rc.X - totalHeight / outCnt) / (outCnt - 1) * clcnt;
                                }
                                break;
                        }
                    }
                    else if (alcO97 == 180) {
                        // At 180 the lines stack in reverse order across the box width. A single
                        // line in mode 5 or 7 is treated as 3 or 2.
                        if (alcH == 5 && outCnt <= 1) alcH = 3;
                        if (alcH == 7 && outCnt <= 1) alcH = 2;
                        switch (alcH) {
                            case 0:
                            case 1:
                                yTb = (outCnt - clcnt) * (totalHeight / outCnt);
                                break;
                            case 2:
                                yTb = (rc.Width - rc.X) / 2 - totalHeight / 2 + (outCnt - clcnt) * (totalHeight / outCnt);
                                break;
                            case 3:
                                yTb = rc.Width - rc.X - totalHeight + (outCnt - clcnt) * (totalHeight / outCnt);
                                break;
                            case 5:
                            case 7:
                                if (outCnt > 1) {
                                    yTb = rc.Width - rc.X - (rc.Width - rc.X - totalHeight / outCnt) / (outCnt - 1) * clcnt;
                                }
                                break;
                        }
                    }
                }

                // b_cross, set by '\x03', stops the next character from being drawn while still
                // moving the pen. P keeps the underline ends, with int.MaxValue marking a start
                // not yet set.
                bool b_cross = false;
                charWidth = 0;
                Point[] P = new Point[2];
                P[0].X = P[0].Y = P[1].X = P[1].Y = int.MaxValue;
                bool isOut = true;
                double kExSpace = 0;
                cbCount = 0;
                // kExSpace carries the fractional part of the spacing adjustment from one
                // character to the next within the line.
                for (int pos = 0; pos < outLength[clcnt]; pos++) {
                    c = output[pos];
                    switch (c) {
                        case '\x01':
                            // After '\x01', backslashes also select the double-byte font for the
                            // rest of the call.
                            b_grout = true;
                            break;
                        case '\x03':
                            b_cross = true;
                            break;
                        // '\x0b' uses the code of the next character as a palette index for the
                        // colour. An index that fails leaves the colour as it was, and that
                        // character is not drawn.
                        case '\x0b':
                            if (output.Length <= (pos + 1)) {
                                break;
                            }
                            // 記号表示コードを１文字見る
                            try {
                                forecolor = document.GetPalette((int)(short)output[pos + 1]);
                            }
                            catch { }
                            pos++;
                            break;
                        case '\x0c':
                            // 次のテキストのフォント・カラー定義をチェックする
                            if (textInfo.Length <= (clcnt0 + 1)) {
                                break;
                            }
                            // The same run switch as in layout, now also taking the run's colour.
                            // A '\x0c' after the last run changes nothing.
                            isFontChange = true;
                            clcnt0++;
                            if (textInfo[clcnt0].fontName != null && textInfo[clcnt0].fontName.Length != 0) {
                                fontName = textInfo[clcnt0].fontName;
                            }
                            if (textInfo[clcnt0].fontPoint != 0) {
                                fontPoint = textInfo[clcnt0].fontPoint;
                            }
                            if (textInfo[clcnt0].fontStyle != 0) {
                                fontStyle = textInfo[clcnt0].fontStyle;
                            }
                            if (textInfo[clcnt0].fontULine != 0) {
                                fontULine = textInfo[clcnt0].fontULine;
                            }
                            if (textInfo[clcnt0].textColor != System.Drawing.Color.Empty) {
                                forecolor = textInfo[clcnt0].textColor;
                            }
                            else {
                                forecolor = document.GetPalette((int)(short)textInfo[clcnt0].fontColor);
                            }
                            break;
                        case '\x02':
                            break;
                        case '\n':
                            break;
                        default:
                            // The same byte-mode switch as in layout. Here a backslash counts as
                            // double-byte only after '\x01'.
                            if ((c >= '\x100') || ((c == '\\') && (b_grout != false))) {
                                if (!isDBCS) isFontChange = true;
                                isDBCS = true;
                            }
                            else {
                                if (isDBCS) isFontChange = true;
                                isDBCS = false;
                            }
                            if (isFontChange) {
                                isFontChange = false;
                                dblFont = fontPoint;
                                if ((fontStyle & (8 | 16)) != 0) {
                                    dblFont = dblFont * 2 / 3;
                                }
                                fontst = System.Drawing.FontStyle.Regular;
                                if ((fontStyle & 1) != 0) fontst |= System.Drawing.FontStyle.Bold;
                                if ((fontStyle & 2) != 0) fontst |= System.Drawing.FontStyle.Italic;
                                if ((fontStyle & 4) != 0) fontst |= System.Drawing.FontStyle.Strikeout;
                                font.Dispose();
                                // The drawn font uses dpiY and the xTb scale. For example, 12 pt
                                // at 96 dpi, zoom 100 and xTb 750 give 12 px.
                                fontSmall = (int)(dpiY * zoom / 100 * (dblFont) / 72.0f * xTb / 1000.0);
                                font = new System.Drawing.Font(fontName, (fontSmall > 0) ? (fontSmall) : 1, fontst, System.Drawing.GraphicsUnit.Pixel,
                                    (byte)((isDBCS) ? 128 : 0));
                            }
                            // Sizes come from the breaking pass, scaled by xTb and at least 1.
                            sz.Width = szArray[clcnt][cbCount].Width * xTb / 1000;
                            sz.Height = szArray[clcnt][cbCount].Height * xTb / 1000;
                            if (sz.Width <= 0) sz.Width = 1;
                            if (sz.Height <= 0) sz.Height = 1;
                            cbCount++;
                            {
                                // charWidth is the downward offset in the line. Style bit 8 keeps
                                // the character at the top of the line. Otherwise its bottom meets
                                // the line bottom, less the 20% extra when the line has style 16
                                // but this character does not.
                                if ((fontStyle & 8) != 0) {
                                    charWidth = 0;
                                }
                                else {
                                    charWidth = outLineHeight[clcnt] * xTb / 1000 - sz.Height;
                                    if ((int)(fontStyle & 16) == 0 && (outScript[clcnt] & 16) != 0) {
                                        charWidth -= (outLineHeight[clcnt] * 2) / 10;
                                    }
                                }
                            }
                            // b_cross skips only this character's drawing. The pen still moves
                            // forward below.
                            if (b_cross == false) {
                                int rx;
                                int ry;
                                // For 1..89 the position is projected from yHei and grnToX onto
                                // the rotated axes, and 90 uses yTb instead. The underline ends
                                // are offset across the line by the line height.
                                if (alcO97 > 0 && alcO97 <= 90) {
                                    if (alcO97 == 90) {
                                        rx = rc.X + yTb;
                                    }
                                    else {
                                        rx = rc.X + (int)(yHei / Math.Sin(((alcO97 * 2) * dblPai / 360)));
                                        rx += (int)(Math.Cos(((alcO97 * 2) * dblPai / 360)) * (grnToX));
                                    }
                                    ry = rc.Height - (int)(outLineHeight[clcnt] * (Math.Cos(((alcO97 * 2) * dblPai / 360))));
                                    ry -= (int)(Math.Sin(((alcO97 * 2) * dblPai / 360)) * (grnToX));
                                    if (fontULine != 0) {
                                        if (P[0].X == int.MaxValue) {
                                            P[0] = new Point(rx + (int)(Math.Cos(((90 - alcO97) * 2) * dblPai / 360) * outLineHeight[clcnt]),
                                                                ry + (int)(Math.Sin(((90 - alcO97) * 2) * dblPai / 360) * outLineHeight[clcnt]));
                                        }
                                        P[1] = new Point(rx + (int)(Math.Cos(((-alcO97) * 2) * dblPai / 360) * sz.Width),
                                                            ry + (int)(Math.Sin(((-alcO97) * 2) * dblPai / 360) * sz.Width));
                                        P[1] = new Point(P[1].X + (int)(Math.Cos(((90 - alcO97) * 2) * dblPai / 360) * outLineHeight[clcnt]),
                                                            P[1].Y + (int)(Math.Sin(((90 - alcO97) * 2) * dblPai / 360) * outLineHeight[clcnt]));
                                    }
                                }
                                else if (alcO97 != 0) {
                                    // For 91..180 the position is measured back from the right and
                                    // bottom edges using xMax, with the same projection. 180 uses
                                    // yTb.
                                    if (alcO97 == 180) {
                                        rx = rc.X + yTb;
                                    }
                                    else {
                                        rx = rc.Width - (int)(xMax * Math.Sin(((180 - alcO97) * 2) * dblPai / 360));
                                        rx -= (int)((yHei * xTb / 1000) / Math.Cos(((180 - alcO97) * 2) * dblPai / 360));
                                        rx += (int)(Math.Sin(((180 - alcO97) * 2) * dblPai / 360) * (grnToX));
                                    }
                                    ry = rc.Height - (int)(xMax * Math.Cos(((180 - alcO97) * 2) * dblPai / 360));
                                    ry -= (int)((outLineHeight[clcnt] * xTb / 1000) * Math.Sin(((180 - alcO97) * 2) * dblPai / 360));
                                    ry += (int)(Math.Cos(((180 - alcO97) * 2) * dblPai / 360) * (grnToX));
                                    if (fontULine != 0) {
                                        if (P[0].X == int.MaxValue) {
                                            P[0] = new Point(rx + (int)(Math.Cos(((alcO97) * 2) * dblPai / 360) * outLineHeight[clcnt]),
                                                                ry + (int)(Math.Sin(((alcO97) * 2) * dblPai / 360) * outLineHeight[clcnt]));
                                        }
                                        P[1] = new Point(rx + (int)(Math.Cos(((alcO97 - 90) * 2) * dblPai / 360) * sz.Width),
                                                            ry + (int)(Math.Sin(((alcO97 - 90) * 2) * dblPai / 360) * sz.Width));
                                        P[1] = new Point(P[1].X + (int)(Math.Cos(((alcO97) * 2) * dblPai / 360) * outLineHeight[clcnt]),
                                                            P[1].Y + (int)(Math.Sin(((alcO97) * 2) * dblPai / 360) * outLineHeight[clcnt]));
                                    }
                                }
                                else if (angle != 0) {
                                    // For a free angle, the unrotated point is turned about the
                                    // box centre. GetRadian gives its starting angle from the
                                    // centre, the angle is added to it, and the point is placed
                                    // again at the same distance radR.
                                    Point[] tmpP = new Point[2];
                                    tmpP[0].X = (rc.Width - rc.X) / 2;
                                    tmpP[0].Y = (rc.Height - rc.Y) / 2;
                                    tmpP[1].X = grnToX - rc.X;
                                    tmpP[1].Y = (yHei + charWidth) - rc.Y;
                                    double radL = GetRadian(tmpP, 0);
                                    tmpP[1] = new Point(Math.Abs(tmpP[0].X - tmpP[1].X), Math.Abs(tmpP[0].Y - tmpP[1].Y));
                                    double radR = Math.Sqrt(tmpP[1].X * tmpP[1].X + tmpP[1].Y * tmpP[1].Y);
                                    rx = (int)(Math.Cos(radL + angle * 2 * dblPai / 360) * radR) + rc.X + (int)(tmpP[0].X);
                                    ry = (int)(Math.Sin(radL + angle * 2 * dblPai / 360) * radR) + rc.Y + (int)(tmpP[0].Y);
                                    if (fontULine != 0) {
                                        tmpP[1] = new Point(grnToX - rc.X, yHei - rc.Y);
                                        radL = GetRadian(tmpP, 0);
                                        tmpP[1] = new Point(Math.Abs(tmpP[0].X - tmpP[1].X), Math.Abs(tmpP[0].Y - tmpP[1].Y));
                                        radR = Math.Sqrt(tmpP[1].X * tmpP[1].X + tmpP[1].Y * tmpP[1].Y);
                                        int xr = (int)(Math.Cos(radL + angle * 2 * dblPai / 360) * radR) + rc.X + (int)(tmpP[0].X);
                                        int yr = (int)(Math.Sin(radL + angle * 2 * dblPai / 360) * radR) + rc.Y + (int)(tmpP[0].Y);
                                        if (P[0].X == int.MaxValue) {
                                            P[0] = new Point(xr + (int)(Math.Cos(((angle + 90) * 2) * dblPai / 360) * outLineHeight[clcnt]),
                                                                yr + (int)(Math.Sin(((angle + 90) * 2) * dblPai / 360) * outLineHeight[clcnt]));
                                        }
                                        P[1] = new Point(xr + (int)(Math.Cos(((angle) * 2) * dblPai / 360) * sz.Width),
                                                            yr + (int)(Math.Sin(((angle) * 2) * dblPai / 360) * sz.Width));
                                        P[1] = new Point(P[1].X + (int)(Math.Cos(((angle + 90) * 2) * dblPai / 360) * outLineHeight[clcnt]),
                                                            P[1].Y + (int)(Math.Sin(((angle + 90) * 2) * dblPai / 360) * outLineHeight[clcnt]));
                                    }
                                }
                                else {
                                    // Upright text is drawn at the pen with its vertical offset.
                                    // The underline runs along the line bottom, shifted by two
                                    // thirds of the current run's left offset.
                                    rx = grnToX;
                                    ry = yHei + charWidth;
                                    if (fontULine != 0) {
                                        int fontdot = outCtWidth[clcnt0] * 2 / 3;
                                        if (P[0].X == int.MaxValue) {
                                            P[0] = new Point(grnToX + fontdot, yHei + (outLineHeight[clcnt] * xTb / 1000));
                                        }
                                        P[1] = new Point(grnToX + sz.Width + fontdot, P[0].Y);
                                    }
                                }
                                // temp2 is the rotation passed to RotateTransform, mapped from
                                // alcO97 or angle in the same way as at the start.
                                int temp0 = 0;
                                int temp1 = 0;
                                int temp2;
                                Point pPrnt = new Point(rx, ry);
                                if (alcO97 > 0 && alcO97 <= 90) {
                                    temp2 = -alcO97;
                                }
                                else if (alcO97 != 0) {
                                    temp2 = alcO97 - 90;
                                }
                                else if (angle != 0) {
                                    temp2 = angle;
                                }
                                else {
                                    temp2 = 0;
                                }
                                System.Windows.FontWeight weight = System.Windows.FontWeights.Normal;
                                System.Windows.FontStyle style = System.Windows.FontStyles.Normal;
                                if ((fontStyle & 1) != 0) weight = System.Windows.FontWeights.Bold;
                                if ((fontStyle & 2) != 0) style = System.Windows.FontStyles.Italic;
                                // The clip edges include the right and bottom pixel, hence the +1
                                // on the width and height.
                                Rect r = new Rect(clip.X, clip.Y, clip.Width - clip.X + 1, clip.Height - clip.Y + 1);
                                // The shortcut draws the rest of the line from pos as one
                                // FormattedText, with EUDC as a fallback font family. isOut false
                                // then ends this line's character loop.
                                if (isSimpText && fontULine == 0) {
                                    FormattedText ft = new FormattedText(output.Substring(pos), new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentCulture.LCID), System.Windows.FlowDirection.LeftToRight,
                                        new Typeface(new FontFamily(font.Name + ", EUDC"), style, weight, FontStretches.Normal), font.Size, new SolidColorBrush(System.Windows.Media.Color.FromArgb(forecolor.A, forecolor.R, forecolor.G, forecolor.B)));
                                    // The pushes are clip, translate and then the optional rotate,
                                    // and the pops below undo them in reverse order.
                                    drawingContext.PushClip(new RectangleGeometry(r));
                                    drawingContext.PushTransform(new TranslateTransform(pPrnt.X + temp0, pPrnt.Y + temp1));
                                    System.Windows.Point pt = new System.Windows.Point(0, 0);
                                    if (temp2 != 0) {
                                        drawingContext.PushTransform(new RotateTransform(temp2));
                                    }
                                    drawingContext.DrawText(ft, pt);
                                    if (temp2 != 0) {
                                        drawingContext.Pop();
                                    }
                                    drawingContext.Pop();
                                    drawingContext.Pop();
                                    
                                    isOut = false;
                                    break;
                                }
                                // A surrogate is drawn as a pair, and the pos++ inside consumes
                                // its low half.
                                FormattedText ft2 = new FormattedText((char.IsSurrogate(c)) ? (output.Substring(pos++, 2)) : (output.Substring(pos, 1)),
                                    new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentCulture.LCID), System.Windows.FlowDirection.LeftToRight, new Typeface(new FontFamily(font.Name + ", EUDC"), style, weight, FontStretches.Normal), font.Size,
                                    new SolidColorBrush(System.Windows.Media.Color.FromArgb(forecolor.A, forecolor.R, forecolor.G, forecolor.B)));
                                drawingContext.PushClip(new RectangleGeometry(r));

                                // Centred modes 2 and 7 draw each character left by the first
                                // run's left offset.
                                int xSz;
                                switch (alcH) {
                                    case 2:
                                    case 7:
                                        xSz = -outCtWidth[0];
                                        break;

                                    default:
                                        xSz = 0;
                                        break;
                                }
                                drawingContext.PushTransform(new TranslateTransform(pPrnt.X + temp0 + xSz, pPrnt.Y + temp1));
                                Point pt2 = new Point(0, 0);
                                if (temp2 != 0) {
                                    drawingContext.PushTransform(new RotateTransform(temp2));
                                }
                                drawingContext.DrawText(ft2, pt2);
                                if (temp2 != 0) {
                                    drawingContext.Pop();
                                }
                                drawingContext.Pop();
                                drawingContext.Pop();

                                // The underline is drawn shifted left by 3/2 of the first run's
                                // offset and then shifted back. Its end becomes the next start, so
                                // the segments join into one line. Its width comes from the font
                                // point size and is doubled when fontULine is 2.
                                if (fontULine != 0) {
                                    int Xk = (int)(fontPoint * 12700 / 10.0);
                                    P[0].X -= (outCtWidth[0] * 3 / 2);
                                    P[1].X -= (outCtWidth[0] * 3 / 2);
                                    if (fontULine == 2) {
                                        PolylineEx(P, 2, Xk * 2, (uint)0x21, forecolor, System.Drawing.Color.White, null);
                                    }
                                    else {
                                        PolylineEx(P, 2, Xk, (uint)0x001, forecolor, System.Drawing.Color.White, null);
                                    }
                                    P[0].X += (outCtWidth[0] * 3 / 2);
                                    P[1].X += (outCtWidth[0] * 3 / 2);
                                    P[0] = P[1];
                                }
                            }
                            bool ck = false;
                            // The difference between the fixed width and the measured width is
                            // taken off the pen's movement, spread over the line's characters. The
                            // integer share applies to every character and the fractions build up
                            // in kExSpace. For example, 10 over 4 characters gives 2, 3, 2, 3.
                            int kanaExtraSpace = outFixWidth[clcnt] - outLineWidth[clcnt];
                            // The span is one less than the line length, and one less again when
                            // the line holds a '\n'.
                            int kanaSpanLength = (outLength[clcnt] != 0) ? outLength[clcnt] - 1 : s.Length - 1;
                            if (output.IndexOf('\n') != (-1)) kanaSpanLength--;

                            int cumulativeKanaSpace = 0;
                            if (kanaSpanLength != 0) {
                                kExSpace += (double)kanaExtraSpace / kanaSpanLength - kanaExtraSpace / kanaSpanLength;
                                cumulativeKanaSpace = (int)kExSpace;
                                kExSpace -= cumulativeKanaSpace;
                                cumulativeKanaSpace += kanaExtraSpace / kanaSpanLength;
                            }
                            // A negative adjustment is ignored, and any text made of several runs
                            // is not adjusted.
                            if (cumulativeKanaSpace < 0) cumulativeKanaSpace = 0;
                            if (count > 1) cumulativeKanaSpace = 0;

                            // The pen always moves at least 1 pixel, even when the adjustment
                            // takes up the whole character.
                            if ((sz.Width - cumulativeKanaSpace) > 0) grnToX += sz.Width - cumulativeKanaSpace;
                            else grnToX++;

                            // With fSFit the line stops being drawn once the pen passes the right
                            // edge of the box, or the bottom edge for angles of ±90.
                            if (fSFit != 0) {
                                if ((angle == -90) || (angle == 90)) {
                                    if (grnToX >= ((rc.Height))) isOut = false;
                                }
                                else {
                                    if (grnToX >= ((rc.Width))) isOut = false;
                                }
                                if (isOut == false) break;
                            }
                            // ck marks that this or the next character is multibyte; spreading
                            // only happens at such places.
                            if (c >= '\x100') ck = true;
                            if (((pos + 1) < output.Length) && (output[pos + 1] >= '\x100')) ck = true;
                            // Mode 5 shares the spare width equally among the line's gaps, but not
                            // on the last line or on lines ended by '\n'. For example, a 400 px
                            // box, a 300 px line and 4 gaps give 25 px each.
                            if (alcH == 5) {
                                if (ck && (clcnt != (outCnt - 1)) && (outFlags[clcnt] == 0)) {
                                    grnToX += ((rc.Width) - rc.X - lineW) / ((outJanCount[clcnt] <= 0) ? (1) : (outJanCount[clcnt]));
                                }
                            }
                            // Mode 7 spreads on every line, including the last. Its spare width
                            // also excludes the margin and the indent on both sides.
                            if (alcH == 7) {
                                if (ck) {
                                    grnToX += (((rc.Width) - rc.X - lineW - margin - 2 * indent) / ((outJanCount[clcnt] <= 0) ? (1) : (outJanCount[clcnt])));
                                }
                            }
                            b_cross = false;
                            break;
                    }
                    // This leaves the line when fSFit has reached the edge or the whole-line
                    // shortcut has drawn the rest.
                    if (isOut == false) break;
                }
            }
            // This pops the clip pushed before the drawing loop. Every per-character push has
            // already been popped.
            drawingContext.Pop();
            font.Dispose();
            sFormat.Dispose();
        }
    }
}
