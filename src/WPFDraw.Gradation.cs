/*
 * Builds a colour-stop list from a packed style word and two colours, then asks a WPFGradation
 * object to draw it into the given rectangle and point array on this WPFDraw instance. The bits
 * 0x18 of the style choose where the stops come from. They can be a ramp from color1 to color2, a
 * ramp from color1 to a lightened or darkened copy of itself, or one of 24 fixed palettes selected
 * by color2's integer value. The whole style word is passed to the gradation's SetType before any
 * stops are added. Stops use offsets from 0 to 100 and are added in ascending order in every
 * branch.
 */
using System;
using System.Linq;
using System.Windows;
using System.Drawing;

namespace JalvoRia.VBReport8.WPF {
    public partial class WPFDraw {
        /// <summary>
        /// The rectangle values and pt are not read here; they only go to WPFGradation.Draw at the
        /// end, so that method decides their meaning. In modes 8 and 16, color1 is the colour at
        /// offset 0; in mode 24 it is not read. Depending on style, color2 is an end colour, a
        /// brightness level or a preset selector.
        /// </summary>
        private void DrawGradation(double rcX, double  rcY, double rcWidth,double  rcHeight, System.Windows.Point[] pt, uint style, Color color1, Color color2) {
            // Base channels come from color1 and target channels from color2 after any adjustment.
            // They are held as int so that the weighted sums below can be formed and clamped
            // before becoming a Color.
            int baseColorR, baseColorG, baseColorB;
            int targetColorR, targetColorG, targetColorB;

            // Holds color2's raw ARGB integer, used only to select a preset in mode 24.
            int gradationType;

            // A new gradation is made on each call, so no stops carry over from an earlier
            // drawing.
            WPFGradation gradation = new WPFGradation();
            // The full style word is passed, including any bits outside the 0x18 mask that the
            // switch below tests.
            gradation.SetType((int)style);

            // Only the bits with values 8 and 16 choose the branch. A masked value of 0 matches no
            // case, so nothing is added and the gradation is drawn without stops.
            switch (style & 0x18) {
            case 8:
            case 16:
                // The base channels are read from color1 before color2 may be rewritten, because
                // the brightness formula below needs them.
                baseColorR = color1.R;
                baseColorG = color1.G;
                baseColorB = color1.B;

                // Mode 8 treats color2 as a brightness level rather than a colour, read from its
                // ARGB integer; mode 16 skips this and uses color2 as given.
                if ((style & 0x18) == 8) {
                    // A level of 500 means unchanged: below it each channel scales toward 0, above
                    // it toward 255. With a red channel of 200, level 250 gives 200*250/500 = 100.
                    // Level 750 gives 200 + 55*250/500 = 200 + 27 = 227 after integer truncation.
                    if (color2.ToArgb() < 500) {
                        // Levels 0 to 499 give channels from 0 up to just under the base value.
                        // Color.FromArgb throws ArgumentException for a channel outside 0–255. So
                        // a negative level, as ToArgb returns for any colour whose alpha is 128 or
                        // more, ends in that exception.
                        color2 = Color.FromArgb(baseColorR * color2.ToArgb() / 500, baseColorG * color2.ToArgb() / 500, baseColorB * color2.ToArgb() / 500);
                    } else {
                        // Level 1000 gives 255 in every channel, and levels above 1000 push
                        // channels past 255 so FromArgb throws. The rebuilt colour is opaque
                        // because the three-argument FromArgb sets alpha to 255.
                        color2 = Color.FromArgb(baseColorR + (255 - baseColorR) * (color2.ToArgb() - 500) / 500, baseColorG + (255 - baseColorG) * (color2.ToArgb() - 500) / 500, baseColorB + (255 - baseColorB) * (color2.ToArgb() - 500) / 500);
                    }
                }

                // Target channels are read from the possibly rewritten color2, so in mode 16 they
                // are simply color2's own channels.
                targetColorR = color2.R;
                targetColorG = color2.G;
                targetColorB = color2.B;

                // Offset 0 uses color1 as passed, alpha included, while the four inner stops below
                // are built opaque from RGB only.
                gradation.Add(0, color1);

                // a, b and c are the red, green and blue of one inner stop. i is the target weight
                // and j the base weight, both in percent.
                int a, b, c;

                int i;
                int j;
                // At offset 20 the mix is 10% target and 90% base. With base red 200 and target
                // red 100 this is 100*10/100 + 200*90/100 = 10 + 180 = 190. That is below the
                // larger end value 200, so it is kept.
                i = 10;
                j = 90;
                a = targetColorR * i / 100 + baseColorR * j / 100;
                // Each channel is clamped only from above, to the larger of its two end values. No
                // lower clamp is applied; with channels in 0–255 and positive weights, the sum
                // cannot go negative.
                if (a > Math.Max(baseColorR, targetColorR))
                    a = Math.Max(baseColorR, targetColorR);
                b = targetColorG * i / 100 + baseColorG * j / 100;
                if (b > Math.Max(baseColorG, targetColorG))
                    b = Math.Max(baseColorG, targetColorG);
                c = targetColorB * i / 100 + baseColorB * j / 100;
                if (c > Math.Max(baseColorB, targetColorB))
                    c = Math.Max(baseColorB, targetColorB);
                // The inner stops sit at offsets 20, 40, 60 and 80, but their target weights are
                // 10, 40, 70 and 90 percent. As a result, the stop colours do not follow a
                // straight line between the two ends.
                gradation.Add(20, Color.FromArgb(a, b, c));

                // These weights add to 110%, so the clamp can take effect. With both ends at red
                // 200, 200*40/100 + 200*70/100 = 80 + 140 = 220, which is cut to 200.
                i = 40;
                j = 70;
                a = targetColorR * i / 100 + baseColorR * j / 100;
                if (a > Math.Max(baseColorR, targetColorR))
                    a = Math.Max(baseColorR, targetColorR);
                b = targetColorG * i / 100 + baseColorG * j / 100;
                if (b > Math.Max(baseColorG, targetColorG))
                    b = Math.Max(baseColorG, targetColorG);
                c = targetColorB * i / 100 + baseColorB * j / 100;
                if (c > Math.Max(baseColorB, targetColorB))
                    c = Math.Max(baseColorB, targetColorB);
                gradation.Add(40, Color.FromArgb(a, b, c));

                // These weights also add to 110%, now leaning toward the target, so the same upper
                // clamp applies.
                i = 70;
                j = 40;
                a = targetColorR * i / 100 + baseColorR * j / 100;
                if (a > Math.Max(baseColorR, targetColorR))
                    a = Math.Max(baseColorR, targetColorR);
                b = targetColorG * i / 100 + baseColorG * j / 100;
                if (b > Math.Max(baseColorG, targetColorG))
                    b = Math.Max(baseColorG, targetColorG);
                c = targetColorB * i / 100 + baseColorB * j / 100;
                if (c > Math.Max(baseColorB, targetColorB))
                    c = Math.Max(baseColorB, targetColorB);
                gradation.Add(60, Color.FromArgb(a, b, c));

                // At offset 80 the weights return to a sum of 100%, with 90% target and 10% base.
                i = 90;
                j = 10;
                a = targetColorR * i / 100 + baseColorR * j / 100;
                if (a > Math.Max(baseColorR, targetColorR))
                    a = Math.Max(baseColorR, targetColorR);
                b = targetColorG * i / 100 + baseColorG * j / 100;
                if (b > Math.Max(baseColorG, targetColorG))
                    b = Math.Max(baseColorG, targetColorG);
                c = targetColorB * i / 100 + baseColorB * j / 100;
                if (c > Math.Max(baseColorB, targetColorB))
                    c = Math.Max(baseColorB, targetColorB);
                gradation.Add(80, Color.FromArgb(a, b, c));

                // Offset 100 is color2 itself: as passed in mode 16, alpha included, or the opaque
                // brightness-adjusted colour in mode 8.
                gradation.Add(100, color2);
                break;
            // Both mask bits set selects a fixed palette instead of a ramp built from the inputs.
            case 24: // 特殊グラデーション
                // The preset number travels in color2's integer value. Each case is n times
                // 256*256*256, meaning n in the alpha byte with red, green and blue all zero, for
                // n from 1 to 24. Any other value, including a colour with non-zero RGB, matches
                // no case and leaves the gradation without stops.
                gradationType = color2.ToArgb();
                switch (gradationType) {
                // Every preset ignores color1 and adds fixed literal colours at offsets rising
                // from 0 to 100.
                case 256 * 256 * 256:
                    // 赤紫→青紫→赤→オレンジ　飴色 
                    gradation.Add(0, Color.FromArgb(0x03, 0x00, 0x82));
                    gradation.Add(20, Color.FromArgb(0x45, 0x00, 0x8a));
                    gradation.Add(40, Color.FromArgb(0x7f, 0x00, 0x82));
                    gradation.Add(60, Color.FromArgb(0xae, 0x00, 0x6b));
                    gradation.Add(80, Color.FromArgb(0xe4, 0x00, 0x26));
                    gradation.Add(100, Color.FromArgb(0xff, 0x7f, 0x00));
                    break;
                case 256 * 256 * 256 * 2:
                    // 黒赤→オレンジくすみ
                    gradation.Add(0, Color.FromArgb(0x00, 0x00, 0x03));
                    gradation.Add(20, Color.FromArgb(0x01, 0x00, 0x40));
                    gradation.Add(40, Color.FromArgb(0x2a, 0x00, 0x40));
                    gradation.Add(60, Color.FromArgb(0x61, 0x00, 0x40));
                    gradation.Add(80, Color.FromArgb(0xb4, 0x2b, 0x27));
                    gradation.Add(100, Color.FromArgb(0xfe, 0xbc, 0x00));
                    break;
                case 256 * 256 * 256 * 3:
                    // 黒青→ビビッドかノーマル青
                    gradation.Add(0, Color.FromArgb(0x00, 0x00, 0x02));
                    gradation.Add(20, Color.FromArgb(0x05, 0x09, 0x46));
                    gradation.Add(40, Color.FromArgb(0x0a, 0x12, 0x8c));
                    gradation.Add(60, Color.FromArgb(0x13, 0x18, 0xb4));
                    gradation.Add(80, Color.FromArgb(0x4a, 0x0e, 0xce));
                    gradation.Add(100, Color.FromArgb(0x8b, 0x3C, 0x91));
                    break;
                case 256 * 256 * 256 * 4:
                    // 空と雲(水色の光と白い光)
                    gradation.Add(0, Color.FromArgb(0x5e, 0x9e, 0xff));
                    gradation.Add(20, Color.FromArgb(0x72, 0xb0, 0xff));
                    gradation.Add(40, Color.FromArgb(0x86, 0xc2, 0xfe));
                    gradation.Add(60, Color.FromArgb(0xb0, 0xcf, 0xf1));
                    gradation.Add(80, Color.FromArgb(0xd8, 0xdd, 0xf0));
                    gradation.Add(100, Color.FromArgb(0xfe, 0xfe, 0xf9));
                    break;
                case 256 * 256 * 256 * 5:
                    // ステンレス製味噌汁鍋くすみ反射
                    gradation.Add(0, Color.FromArgb(0xd2, 0xe3, 0xef));
                    // 07 is the decimal offset 7; C# has no octal integer literals, so the leading
                    // zero changes nothing.
                    gradation.Add(07, Color.FromArgb(0x8a, 0xac, 0xc7));
                    gradation.Add(14, Color.FromArgb(0x76, 0x8f, 0xb9));
                    gradation.Add(20, Color.FromArgb(0x81, 0xa4, 0xc1));
                    gradation.Add(40, Color.FromArgb(0xd0, 0xde, 0xe8));
                    gradation.Add(54, Color.FromArgb(0xf0, 0xe9, 0xe8));
                    // Stops at 54, 56 and 58 are only two offsets apart, placing three different
                    // colours within a narrow band.
                    gradation.Add(56, Color.FromArgb(0xa2, 0x6e, 0x6c));
                    gradation.Add(58, Color.FromArgb(0x81, 0x30, 0x2d));
                    gradation.Add(70, Color.FromArgb(0xc1, 0x56, 0x51));
                    gradation.Add(80, Color.FromArgb(0xd2, 0x8c, 0x87));
                    gradation.Add(94, Color.FromArgb(0xea, 0xd7, 0xd1));
                    gradation.Add(100, Color.FromArgb(0x57, 0x28, 0x1e));
                    break;
                case 256 * 256 * 256 * 6:
                    // ローズ
                    gradation.Add(0, Color.FromArgb(0xfb, 0x9f, 0xc6));
                    gradation.Add(10, Color.FromArgb(0xfa, 0xa7, 0x8d));
                    gradation.Add(20, Color.FromArgb(0xf8, 0xaf, 0x4a));
                    gradation.Add(40, Color.FromArgb(0xFA, 0xC9, 0x97));
                    gradation.Add(62, Color.FromArgb(0xfd, 0xe6, 0xf1));
                    // Offsets 62, 63, 66 and 67 pack four stops into five units.
                    gradation.Add(63, Color.FromArgb(0xfc, 0xc2, 0xdd));
                    gradation.Add(66, Color.FromArgb(0xf2, 0x48, 0x94));
                    gradation.Add(67, Color.FromArgb(0xc4, 0x08, 0x49));
                    gradation.Add(75, Color.FromArgb(0xbc, 0x23, 0x67));
                    gradation.Add(80, Color.FromArgb(0xb5, 0x39, 0x80));
                    gradation.Add(90, Color.FromArgb(0xD9, 0x7C, 0x64));
                    gradation.Add(100, Color.FromArgb(0xF7, 0xAF, 0x49));
                    break;
                case 256 * 256 * 256 * 7:
                    // グリーン
                    gradation.Add(0, Color.FromArgb(0x03, 0xd4, 0xa8));
                    gradation.Add(20, Color.FromArgb(0x1b, 0xd5, 0xd6));
                    gradation.Add(40, Color.FromArgb(0x16, 0xbe, 0xe1));
                    gradation.Add(60, Color.FromArgb(0x09, 0x9e, 0xe4));
                    gradation.Add(80, Color.FromArgb(0x00, 0x7c, 0xdc));
                    gradation.Add(100, Color.FromArgb(0x00, 0x5c, 0xbf));
                    break;
                case 256 * 256 * 256 * 8:
                    // パープル
                    gradation.Add(0, Color.FromArgb(0xc9, 0xcc, 0xff));
                    gradation.Add(17, Color.FromArgb(0x99, 0xcc, 0xff));
                    gradation.Add(27, Color.FromArgb(0x99, 0x66, 0xff));
                    gradation.Add(50, Color.FromArgb(0xb8, 0x85, 0xff));
                    gradation.Add(60, Color.FromArgb(0xcb, 0x98, 0xff));
                    gradation.Add(80, Color.FromArgb(0x9b, 0xc9, 0xff));
                    gradation.Add(100, Color.FromArgb(0xcb, 0xcc, 0xff));
                    break;
                case 256 * 256 * 256 * 9:
                    // 赤
                    gradation.Add(0, Color.FromArgb(0xff, 0xf1, 0x00));
                    gradation.Add(20, Color.FromArgb(0xff, 0xba, 0x00));
                    gradation.Add(40, Color.FromArgb(0xff, 0x84, 0x00));
                    gradation.Add(60, Color.FromArgb(0xff, 0x30, 0x00));
                    gradation.Add(70, Color.FromArgb(0xf7, 0x03, 0x00));
                    gradation.Add(80, Color.FromArgb(0xbe, 0x04, 0x02));
                    gradation.Add(100, Color.FromArgb(0x4e, 0x07, 0x07));
                    break;
                case 256 * 256 * 256 * 10:
                    //ブルー
                    gradation.Add(0, Color.FromArgb(0x84, 0x88, 0xc4));
                    gradation.Add(20, Color.FromArgb(0x97, 0x9c, 0xd2));
                    gradation.Add(40, Color.FromArgb(0xab, 0xb2, 0xe1));
                    gradation.Add(60, Color.FromArgb(0xbe, 0xc6, 0xee));
                    gradation.Add(80, Color.FromArgb(0xd0, 0xda, 0xfc));
                    gradation.Add(90, Color.FromArgb(0xb7, 0xc6, 0xcd));
                    gradation.Add(100, Color.FromArgb(0x97, 0xac, 0x96));
                    break;
                case 256 * 256 * 256 * 11:
                    // ライムグリーン
                    gradation.Add(0, Color.FromArgb(0xdb, 0xe9, 0xcc));
                    gradation.Add(20, Color.FromArgb(0xc2, 0xd5, 0xa6));
                    gradation.Add(40, Color.FromArgb(0xa8, 0xc1, 0x80));
                    gradation.Add(60, Color.FromArgb(0x80, 0xa8, 0x5b));
                    gradation.Add(80, Color.FromArgb(0x48, 0x88, 0x35));
                    gradation.Add(100, Color.FromArgb(0x15, 0x6b, 0x13));
                    break;
                case 256 * 256 * 256 * 12:
                    // レインボー青
                    gradation.Add(0, Color.FromArgb(0x30, 0x9b, 0xfc));
                    gradation.Add(10, Color.FromArgb(0x0f, 0xbc, 0xdb));
                    gradation.Add(16, Color.FromArgb(0x02, 0xcb, 0xcc));
                    gradation.Add(30, Color.FromArgb(0x4d, 0xb2, 0xe5));
                    gradation.Add(40, Color.FromArgb(0x78, 0xa3, 0xf4));
                    gradation.Add(47, Color.FromArgb(0x97, 0x98, 0xfd));
                    gradation.Add(56, Color.FromArgb(0x4f, 0x76, 0xb4));
                    gradation.Add(60, Color.FromArgb(0x2e, 0x67, 0x92));
                    gradation.Add(70, Color.FromArgb(0x32, 0x33, 0xcc));
                    gradation.Add(80, Color.FromArgb(0x10, 0x6f, 0xfd));
                    gradation.Add(90, Color.FromArgb(0x06, 0x69, 0xc0));
                    gradation.Add(100, Color.FromArgb(0x00, 0x66, 0x99));
                    break;
                case 256 * 256 * 256 * 13:
                    // ピーチ
                    gradation.Add(0, Color.FromArgb(0xfb, 0xe9, 0xc8));
                    gradation.Add(18, Color.FromArgb(0xfd, 0xe6, 0xef));
                    gradation.Add(33, Color.FromArgb(0xfa, 0xcb, 0x8e));
                    gradation.Add(50, Color.FromArgb(0xfa, 0xb5, 0x7D));
                    gradation.Add(60, Color.FromArgb(0xfa, 0xa9, 0x7D));
                    gradation.Add(80, Color.FromArgb(0xfb, 0xd0, 0x99));
                    gradation.Add(100, Color.FromArgb(0xfd, 0xe6, 0xf1));
                    break;
                case 256 * 256 * 256 * 14:
                    // ブラック
                    gradation.Add(0, Color.FromArgb(0xfd, 0xee, 0xd1));
                    gradation.Add(40, Color.FromArgb(0xf6, 0xec, 0xd3));
                    gradation.Add(60, Color.FromArgb(0xf0, 0xeb, 0xd4));
                    gradation.Add(100, Color.FromArgb(0xd5, 0xc9, 0xa7));
                    break;
                case 256 * 256 * 256 * 15:
                    // ブラウン
                    gradation.Add(0, Color.FromArgb(0xd5, 0xb0, 0x9b));
                    gradation.Add(20, Color.FromArgb(0xd4, 0xa4, 0x7b));
                    gradation.Add(40, Color.FromArgb(0xc7, 0x8a, 0x5a));
                    gradation.Add(60, Color.FromArgb(0xb0, 0x66, 0x38));
                    gradation.Add(80, Color.FromArgb(0x8f, 0x48, 0x20));
                    gradation.Add(100, Color.FromArgb(0x66, 0x30, 0x12));
                    break;
                case 256 * 256 * 256 * 16:
                    // ダーク
                    gradation.Add(0, Color.FromArgb(0xa2, 0x03, 0xad));
                    gradation.Add(10, Color.FromArgb(0x54, 0x0e, 0xd4));
                    gradation.Add(22, Color.FromArgb(0x09, 0x23, 0xea));
                    gradation.Add(25, Color.FromArgb(0x0d, 0x3e, 0xc1));
                    gradation.Add(40, Color.FromArgb(0x66, 0xb3, 0x2f));
                    gradation.Add(52, Color.FromArgb(0xfe, 0xfb, 0x00));
                    gradation.Add(60, Color.FromArgb(0xf7, 0xad, 0x09));
                    gradation.Add(70, Color.FromArgb(0xee, 0x47, 0x15));
                    gradation.Add(80, Color.FromArgb(0xea, 0x29, 0x40));
                    gradation.Add(90, Color.FromArgb(0xe4, 0x15, 0x69));
                    gradation.Add(100, Color.FromArgb(0xa6, 0x03, 0xaa));
                    break;
                case 256 * 256 * 256 * 17:
                    // ビビッド
                    gradation.Add(0, Color.FromArgb(0xff, 0x34, 0x95));
                    gradation.Add(20, Color.FromArgb(0xff, 0x5c, 0x45));
                    gradation.Add(40, Color.FromArgb(0xff, 0xc3, 0x13));
                    gradation.Add(50, Color.FromArgb(0xf9, 0xfD, 0x03));
                    gradation.Add(60, Color.FromArgb(0x93, 0xd9, 0x3c));
                    gradation.Add(80, Color.FromArgb(0x0C, 0x97, 0xa9));
                    gradation.Add(100, Color.FromArgb(0x32, 0x66, 0xfe));
                    break;
                case 256 * 256 * 256 * 18:
                    // シャボン玉
                    gradation.Add(0, Color.FromArgb(0xe6, 0xdb, 0xa9));
                    gradation.Add(10, Color.FromArgb(0xe6, 0xd7, 0x8d));
                    gradation.Add(20, Color.FromArgb(0xd6, 0xc2, 0x6b));
                    gradation.Add(30, Color.FromArgb(0xc7, 0xac, 0x4d));
                    gradation.Add(40, Color.FromArgb(0xdd, 0xca, 0x78));
                    gradation.Add(45, Color.FromArgb(0xe5, 0xd6, 0x89));
                    gradation.Add(50, Color.FromArgb(0xe1, 0xd0, 0x80));
                    gradation.Add(60, Color.FromArgb(0xd8, 0xc4, 0x6e));
                    gradation.Add(70, Color.FromArgb(0xce, 0xc0, 0x5b));
                    gradation.Add(80, Color.FromArgb(0xca, 0xb1, 0x56));
                    gradation.Add(90, Color.FromArgb(0xd7, 0xc5, 0x7e));
                    gradation.Add(100, Color.FromArgb(0xe5, 0xda, 0xa8));
                    break;
                case 256 * 256 * 256 * 19:
                    // ゴールド
                    gradation.Add(0, Color.FromArgb(0xf8, 0xe0, 0xa8));
                    gradation.Add(20, Color.FromArgb(0xbd, 0x93, 0x2b));
                    gradation.Add(40, Color.FromArgb(0xd9, 0xb8, 0x67));
                    gradation.Add(64, Color.FromArgb(0xf4, 0xda, 0x9f));
                    gradation.Add(68, Color.FromArgb(0xa1, 0x78, 0x20));
                    gradation.Add(70, Color.FromArgb(0x85, 0x61, 0x1a));
                    gradation.Add(80, Color.FromArgb(0x9e, 0x84, 0x43));
                    gradation.Add(100, Color.FromArgb(0xf8, 0xe1, 0xb5));
                    break;
                // This preset and number 24 both alternate two colours every 14 offsets. The last
                // interval is 16 wide so that the list still ends at 100.
                case 256 * 256 * 256 * 20:
                    // 斜線（オレンジ）
                    gradation.Add(0, Color.FromArgb(0x84, 0x57, 0x00));
                    gradation.Add(14, Color.FromArgb(0xfe, 0xa7, 0x00));
                    gradation.Add(28, Color.FromArgb(0x84, 0x57, 0x00));
                    gradation.Add(42, Color.FromArgb(0xfe, 0xa7, 0x00));
                    gradation.Add(56, Color.FromArgb(0x84, 0x57, 0x00));
                    gradation.Add(70, Color.FromArgb(0xfe, 0xa7, 0x00));
                    gradation.Add(84, Color.FromArgb(0x84, 0x57, 0x00));
                    gradation.Add(100, Color.FromArgb(0xfe, 0xa7, 0x00));
                    break;
                case 256 * 256 * 256 * 21:
                    // フレーム（白黒）
                    gradation.Add(0, Color.FromArgb(0xff, 0xff, 0xff));
                    // The stops at 16 and 18 go from dark grey to near white within two offsets.
                    gradation.Add(16, Color.FromArgb(0x20, 0x20, 0x20));
                    gradation.Add(18, Color.FromArgb(0xfe, 0xfe, 0xfe));
                    gradation.Add(42, Color.FromArgb(0x64, 0x64, 0x64));
                    gradation.Add(65, Color.FromArgb(0xc9, 0xc9, 0xc9));
                    gradation.Add(76, Color.FromArgb(0x20, 0x20, 0x20));
                    gradation.Add(80, Color.FromArgb(0xff, 0xff, 0xff));
                    gradation.Add(100, Color.FromArgb(0x83, 0x83, 0x83));
                    break;
                case 256 * 256 * 256 * 22:
                    // フレーム（灰黒）
                    gradation.Add(0, Color.FromArgb(0xc8, 0xc8, 0xc8));
                    gradation.Add(20, Color.FromArgb(0x5f, 0x5f, 0x5f));
                    gradation.Add(40, Color.FromArgb(0xab, 0xab, 0xab));
                    gradation.Add(64, Color.FromArgb(0xf1, 0xf1, 0xf1));
                    gradation.Add(69, Color.FromArgb(0x6f, 0x6f, 0x6f));
                    gradation.Add(71, Color.FromArgb(0x2a, 0x2a, 0x2a));
                    gradation.Add(80, Color.FromArgb(0x70, 0x70, 0x70));
                    gradation.Add(100, Color.FromArgb(0xe9, 0xe9, 0xe9));
                    break;
                case 256 * 256 * 256 * 23:
                    // ハイライト（黒）
                    gradation.Add(0, Color.FromArgb(0xFC, 0xFC, 0xFC));
                    gradation.Add(32, Color.FromArgb(0x7D, 0x84, 0x96));
                    gradation.Add(47, Color.FromArgb(0xE5, 0xE5, 0xE5));
                    gradation.Add(85, Color.FromArgb(0x7E, 0x85, 0x96));
                    gradation.Add(100, Color.FromArgb(0xE0, 0xE0, 0xE0));
                    break;
                case 256 * 256 * 256 * 24:
                    // 等高線（青）
                    gradation.Add(0, Color.FromArgb(0x00, 0x01, 0x84));
                    gradation.Add(14, Color.FromArgb(0x00, 0x46, 0xfd));
                    gradation.Add(28, Color.FromArgb(0x00, 0x01, 0x84));
                    gradation.Add(42, Color.FromArgb(0x00, 0x46, 0xfd));
                    gradation.Add(56, Color.FromArgb(0x00, 0x01, 0x84));
                    gradation.Add(70, Color.FromArgb(0x00, 0x46, 0xfd));
                    gradation.Add(84, Color.FromArgb(0x00, 0x01, 0x84));
                    gradation.Add(100, Color.FromArgb(0x00, 0x46, 0xfd));
                    break;
                }
                // Leaves the outer switch once the preset, if any matched, has been added.
                break;
            }
            // Drawing runs for every style, including the masked value 0 and an unmatched preset.
            // In those cases the gradation has only the type set above and no stops.
            gradation.Draw(this, rcX, rcY, rcWidth, rcHeight, pt);
        }
    }
}
