using System;

namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// 共通の計算処理
    /// </summary>
    internal static class Tools
    {
        /// <summary>
        /// 標準の用紙の種類の最大値: これより大きい種類はユーザー定義用紙です。
        /// </summary>
        public const int MaxPaper = 118;

        /// <summary>
        /// value / divisor を四捨五入します。
        /// </summary>
        public static int Round5(double value, double divisor)
        {
            return (int)Math.Floor(value / divisor + 0.5);
        }

        /// <summary>
        /// value / divisor を切り上げます。
        /// </summary>
        public static int Round9(double value, double divisor)
        {
            return (int)Math.Ceiling(value / divisor);
        }
    }
}
